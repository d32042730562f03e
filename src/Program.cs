/*
 * Starts the launcher: loads the settings, runs the window and, when it closed by starting the
 * game, waits until the game ends.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace MuLauncher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Settings settings = Settings.Load();
            // A launcher replaced by a self-update was moved aside with .old; it may still be
            // closing, in which case it goes at a later start.
            try { File.Delete(typeof(Program).Assembly.Location + ".old"); }
            catch (Exception) { }

            LauncherForm form = new LauncherForm(settings);
            Application.Run(form);
            if (form.GameWatch != null) form.GameWatch.Wait();
        }
    }
}
