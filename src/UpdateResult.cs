/*
 * How Updater.RunAsync ended when it did not throw.
 */
namespace MuLauncher
{
    enum UpdateResult
    {
        /// <summary>
        /// Every file matches the manifest.
        /// </summary>
        Completed,
        /// <summary>
        /// A new launcher exe was put in place and started; this one must close.
        /// </summary>
        LauncherRestarting
    }
}
