/*
 * Holds the game's process once the launcher has started it, so Program can wait, after the
 * window has closed, until the game ends.
 */
using System.Diagnostics;

namespace MuLauncher
{
    sealed class GameWatch
    {
        readonly Process process;

        GameWatch(Process process)
        {
            this.process = process;
        }

        /// <summary>
        /// The settings carry nothing the watch needs; the start info already names the game's
        /// folder.
        /// </summary>
        public static GameWatch Start(ProcessStartInfo start, Settings settings)
        {
            return new GameWatch(Process.Start(start));
        }

        public void Wait()
        {
            process.WaitForExit();
        }
    }
}
