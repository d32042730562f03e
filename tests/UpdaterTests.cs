/*
 * Runs the updater end to end against a local TestSite and checks the files, progress values and
 * requests that result. Each test uses a fresh folder from TestSupport. The Update helper records
 * every progress fraction and asserts that the run completed and adopted the site's manifest
 * version. The tests cover a first fetch followed by an idle run, quick versus full checks, failed
 * runs, and news caching through News.Load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MuLauncher.Tests
{
    public class UpdaterTests
    {
        static async Task<List<double?>> Update(TestSite site, string folder, bool fullCheck)
        {
            List<double?> fractions = new List<double?>();
            Updater updater = new Updater(new Settings { BaseDirectory = folder, ManifestUrl = site.Url });
            // Additions are locked so that progress reports raised on different threads cannot
            // corrupt the shared list.
            updater.Progress += (text, value) => { lock (fractions) fractions.Add(value); };
            Assert.Equal(UpdateResult.Completed, await updater.RunAsync(fullCheck, CancellationToken.None));
            Assert.Equal(site.Manifest.Version, updater.Manifest.Version);
            return fractions;
        }

        [Fact]
        public async Task UpdateFetchesMissingFilesWithProgressAndThenNothing()
        {
            string folder = TestSupport.NewFolder();
            using (TestSite site = new TestSite())
            {
                site.Add("Data/Local/Text.txt", "textos");
                site.Add("Version.txt", "1.0");

                List<double?> fractions = await Update(site, folder, false);

                Assert.Equal("textos", File.ReadAllText(Path.Combine(folder, "Data", "Local", "Text.txt")));
                Assert.Equal("1.0", File.ReadAllText(Path.Combine(folder, "Version.txt")));
                // The first report has no fraction, the last is exactly 1.0, and at least one
                // report lies strictly between them.
                Assert.Null(fractions[0]);
                Assert.Equal(1.0, fractions[fractions.Count - 1]);
                Assert.Contains(fractions, f => f > 0 && f < 1);

                // Clearing the log shows that a second run against unchanged files requests only
                // the manifest.
                site.Requests.Clear();
                await Update(site, folder, false);
                Assert.Equal(new[] { "manifest.json" }, site.Requests);
            }
        }

        [Fact]
        public async Task SameSizeChangeIsFetchedOnlyByFullCheckAndOnlyIfMissingKeepsTheLocalFile()
        {
            string folder = TestSupport.NewFolder();
            using (TestSite site = new TestSite())
            {
                site.Add("Version.txt", "1.0");
                site.Add("options.txt", "Music=1", true);
                File.WriteAllText(Path.Combine(folder, "Version.txt"), "9.9");
                File.WriteAllText(Path.Combine(folder, "options.txt"), "Music=0 Sound=0");

                // The quick check leaves Version.txt at "9.9" even though its content differs,
                // because both versions are three bytes long.
                await Update(site, folder, false);
                Assert.Equal("9.9", File.ReadAllText(Path.Combine(folder, "Version.txt")));

                // The full check replaces Version.txt. options.txt, added with the flag set to
                // true, keeps its local content even though its size differs from the served file.
                await Update(site, folder, true);
                Assert.Equal("1.0", File.ReadAllText(Path.Combine(folder, "Version.txt")));
                Assert.Equal("Music=0 Sound=0", File.ReadAllText(Path.Combine(folder, "options.txt")));
            }
        }

        [Fact]
        public async Task FailuresThrowAndReplaceNothing()
        {
            string folder = TestSupport.NewFolder();
            using (TestSite site = new TestSite())
            {
                // The served bytes are not the ones the manifest describes.
                site.Add("Version.txt", "1.1").Sha256 = TestSupport.Hash(new byte[] { 1, 2, 3 });
                File.WriteAllText(Path.Combine(folder, "Version.txt"), "1.0");

                Updater updater = new Updater(new Settings { BaseDirectory = folder, ManifestUrl = site.Url });
                // The served bytes fail the manifest's hash, so the run throws.
                await Assert.ThrowsAsync<InvalidDataException>(() => updater.RunAsync(true, CancellationToken.None));
                // The folder still holds only Version.txt with its old content, so no partial or
                // temporary file is left behind.
                Assert.Equal(new[] { "Version.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName));
                Assert.Equal("1.0", File.ReadAllText(Path.Combine(folder, "Version.txt")));
            }

            // No site is started on this port, so any exception from the run is accepted.
            Updater unreachable = new Updater(new Settings { BaseDirectory = folder, ManifestUrl = "http://127.0.0.1:" + TestSupport.FreePort() + "/manifest.json" });
            await Assert.ThrowsAnyAsync<Exception>(() => unreachable.RunAsync(false, CancellationToken.None));
        }

        [Fact]
        public void NewsFromTheManifestIsCachedAndReadBackWithoutIt()
        {
            string folder = TestSupport.NewFolder();
            Assert.Empty(News.Load(folder, null));

            Manifest manifest = new Manifest { News = new List<NewsItem> { new NewsItem { Kind = "Evento", Date = "16/12", Title = "Invasión", Body = "Lorencia" } } };
            // Loading with a manifest writes its news to the folder, and a later load without a
            // manifest reads back all four fields unchanged.
            News.Load(folder, manifest);

            NewsItem cached = Assert.Single(News.Load(folder, null));
            Assert.Equal(new[] { "Evento", "16/12", "Invasión", "Lorencia" }, new[] { cached.Kind, cached.Date, cached.Title, cached.Body });
        }
    }
}
