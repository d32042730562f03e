/*
 * Brings the game folder in line with the manifest at the settings' update address. RunAsync
 * fetches the manifest, then picks the files to fetch: an OnlyIfMissing one only when it is absent,
 * any other when it is absent or its size differs and, on a full check, when its SHA-256 differs.
 * Each is downloaded to a temporary file, checked against the manifest's size and hash, and only
 * then put in place. When the running launcher's own exe is among them it is fetched alone,
 * swapped in and started, and RunAsync reports LauncherRestarting. Progress is raised from pool
 * threads with the status text and the fraction of bytes done, null while unknown; every failure
 * is thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace MuLauncher
{
    sealed class Updater
    {
        readonly Settings settings;

        public Updater(Settings settings)
        {
            this.settings = settings;
        }

        public event Action<string, double?> Progress;

        /// <summary>
        /// Null until RunAsync has fetched the manifest.
        /// </summary>
        public Manifest Manifest { get; private set; }

        public async Task<UpdateResult> RunAsync(bool fullCheck, CancellationToken token)
        {
            Uri manifestUri = new Uri(settings.ManifestUrl);
            using (HttpClient http = new HttpClient())
            {
                Report("Buscando actualizaciones...", null, token);
                using (HttpResponseMessage response = await http.GetAsync(manifestUri, token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    Manifest = Manifest.Read(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }

                Report(fullCheck ? "Verificando archivos..." : "Comprobando archivos...", null, token);
                List<ManifestEntry> pending = new List<ManifestEntry>();
                foreach (ManifestEntry entry in Manifest.Files)
                {
                    token.ThrowIfCancellationRequested();
                    if (NeedsFetch(entry, fullCheck)) pending.Add(entry);
                }
                // A new launcher is fetched alone; once restarted it brings the other files.
                ManifestEntry launcher = pending.FirstOrDefault(IsRunningLauncher);
                if (launcher != null) pending = new List<ManifestEntry> { launcher };

                long total = pending.Sum(e => e.Size);
                long done = 0;
                foreach (ManifestEntry entry in pending)
                {
                    done = await FetchAsync(http, new Uri(manifestUri, "files/" + string.Join("/", entry.Path.Split('/').Select(Uri.EscapeDataString))),
                        entry, done, total, token).ConfigureAwait(false);
                }

                if (launcher != null)
                {
                    Process.Start(new ProcessStartInfo(LocalPath(launcher)) { WorkingDirectory = settings.BaseDirectory, UseShellExecute = false });
                    return UpdateResult.LauncherRestarting;
                }
                Report("Archivos al día", 1, token);
                return UpdateResult.Completed;
            }
        }

        /// <summary>
        /// Once cancelled, as when the window closes, the run ends here instead of reporting to a
        /// form that is gone.
        /// </summary>
        void Report(string text, double? value, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            Progress?.Invoke(text, value);
        }

        string LocalPath(ManifestEntry entry)
        {
            return Path.Combine(settings.BaseDirectory, entry.Path.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The entry assembly is the launcher when it runs as MuLauncher.exe; under a test runner
        /// it lies outside the base folder and matches no entry.
        /// </summary>
        bool IsRunningLauncher(ManifestEntry entry)
        {
            Assembly running = Assembly.GetEntryAssembly();
            return running != null && string.Equals(Path.GetFullPath(LocalPath(entry)), running.Location, StringComparison.OrdinalIgnoreCase);
        }

        bool NeedsFetch(ManifestEntry entry, bool fullCheck)
        {
            FileInfo file = new FileInfo(LocalPath(entry));
            if (!file.Exists) return true;
            if (entry.OnlyIfMissing) return false;
            return !Matches(file.FullName, entry, fullCheck);
        }

        /// <summary>
        /// The size must match; the SHA-256 is compared, ignoring case, only when checkHash is set.
        /// </summary>
        static bool Matches(string path, ManifestEntry entry, bool checkHash)
        {
            if (new FileInfo(path).Length != entry.Size) return false;
            if (!checkHash) return true;
            using (SHA256 sha = SHA256.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return string.Equals(Manifest.ToHex(sha.ComputeHash(stream)), entry.Sha256, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Returns done plus the bytes received, so progress runs across all pending files.
        /// </summary>
        async Task<long> FetchAsync(HttpClient http, Uri uri, ManifestEntry entry, long done, long total, CancellationToken token)
        {
            string local = LocalPath(entry);
            string temp = local + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (HttpResponseMessage response = await http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (FileStream target = File.Create(temp))
                {
                    byte[] buffer = new byte[81920];
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
                        done += read;
                        Report("Descargando " + entry.Path, total == 0 ? 1 : (double)done / total, token);
                    }
                }
            }

            if (!Matches(temp, entry, true))
            {
                File.Delete(temp);
                throw new InvalidDataException("El archivo descargado " + entry.Path + " no coincide con el manifiesto.");
            }
            if (IsRunningLauncher(entry))
            {
                // A running exe can be renamed but not overwritten; Program removes the old copy
                // at the next start.
                File.Delete(local + ".old");
                File.Move(local, local + ".old");
            }
            else
            {
                File.Delete(local);
            }
            File.Move(temp, local);
            return done;
        }
    }
}
