/*
 * The launcher's settings: the folder its exe runs from, the server name it shows and the address
 * of the update manifest. Load reads the last two from the appSettings of the launcher's own
 * config file (MuLauncher.exe.config beside the exe), whichever process loads the assembly.
 */
using System.Configuration;
using System.IO;

namespace MuLauncher
{
    sealed class Settings
    {
        public string BaseDirectory;
        public string ServerName;
        public string ManifestUrl;

        public static Settings Load()
        {
            string exe = typeof(Settings).Assembly.Location;
            KeyValueConfigurationCollection values = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;
            return new Settings
            {
                BaseDirectory = Path.GetDirectoryName(exe),
                ServerName = values["ServerName"]?.Value,
                ManifestUrl = values["ManifestUrl"]?.Value
            };
        }
    }
}
