/*
 * Stand-in for the game client (Main.exe): writes how the launcher started it (arguments, working
 * folder, MU_LAUNCH_TOKEN) and the options file into Main.log in its working folder, then exits.
 */
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        string folder = Environment.CurrentDirectory;
        string options = Path.Combine(folder, "options.txt");
        File.WriteAllText(Path.Combine(folder, "Main.log"),
            "Argumentos: " + string.Join(" ", args) + Environment.NewLine +
            "Carpeta: " + folder + Environment.NewLine +
            "MU_LAUNCH_TOKEN: " + Environment.GetEnvironmentVariable("MU_LAUNCH_TOKEN") + Environment.NewLine +
            (File.Exists(options) ? File.ReadAllText(options) : "(sin options.txt)" + Environment.NewLine));
    }
}
