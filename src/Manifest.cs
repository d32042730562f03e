/*
 * The update server's manifest.json: the client version, the game server and port, every game
 * file (see ManifestEntry) and the news items. Files are fetched from "files/<Path>" beside the
 * manifest's own address. Read uses the framework's JavaScriptSerializer, so the JSON names are
 * the field names.
 */
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;

namespace MuLauncher
{
    sealed class Manifest
    {
        public string Version;
        public string Server;
        public int Port;
        public List<ManifestEntry> Files;
        public List<NewsItem> News;

        public static Manifest Read(string json)
        {
            return new JavaScriptSerializer().Deserialize<Manifest>(json);
        }

        /// <summary>
        /// Lowercase hex, two digits a byte; hashes from the manifest are compared against it
        /// ignoring case.
        /// </summary>
        public static string ToHex(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hex.Append(b.ToString("x2"));
            }
            return hex.ToString();
        }
    }
}
