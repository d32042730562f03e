/*
 * The game server's state as the launcher shows it.
 */
namespace MuLauncher
{
    enum ServerState
    {
        /// <summary>
        /// The default: no check has completed yet.
        /// </summary>
        Checking,
        Online,
        Offline
    }
}
