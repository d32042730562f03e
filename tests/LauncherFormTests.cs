/*
 * Runs LauncherForm on the shared UI thread against a local TestSite. One test opens a form from
 * the launcher's own config. The other lets the update fetch the client exe and a file, presses
 * JUGAR until the form closes, waits for the game, and checks the arguments and signed token that
 * the client logged in Main.log.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace MuLauncher.Tests
{
    public class LauncherFormTests
    {
        [Fact]
        public void LauncherOpensWithTheSettingsFromItsConfig()
        {
            Settings settings = Settings.Load();
            Assert.False(string.IsNullOrEmpty(settings.ServerName));
            Assert.False(string.IsNullOrEmpty(settings.ManifestUrl));
            using (TestSite site = new TestSite())
            {
                // The configured address is a placeholder; a failed update would stop on its
                // message box.
                settings.ManifestUrl = site.Url;
                TestSupport.RunUi(() =>
                {
                    using (LauncherForm form = new LauncherForm(settings))
                    {
                        // Painted once, then closed, which also cancels the update Shown started.
                        form.Shown += (s, e) => { form.Refresh(); form.Close(); };
                        Application.Run(form);
                    }
                });
            }
        }

        [Fact]
        public void PlayStartsTheGameWithServerArgumentsAndSignedTokenAndCloses()
        {
            string folder = TestSupport.NewFolder();
            GameWatch watch = null;
            using (TestSite site = new TestSite())
            {
                site.Manifest.Server = "127.0.0.1";
                // The port is only echoed back, and the log must show it after /p.
                site.Manifest.Port = TestSupport.FreePort();
                site.Add("Main.exe", File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Main.exe")));
                // The token's HMAC covers this file's SHA-256, so the test keeps its entry.
                ManifestEntry client = site.Add("d3d9cfg.dll", "config");
                Settings settings = new Settings { BaseDirectory = folder, ServerName = "MU", ManifestUrl = site.Url };

                TestSupport.RunUi(() =>
                {
                    using (LauncherForm form = new LauncherForm(settings))
                    using (Timer clicker = new Timer { Interval = 100 })
                    {
                        // JUGAR stays disabled, and clicks do nothing, until the update is done.
                        clicker.Tick += (s, e) => TestSupport.Click(form, form.ClientSize.Width / 1080f, 871, 486);
                        clicker.Start();
                        Application.Run(form);
                        // This is read after Run returns, which is after the form has closed; it
                        // stays null if the game was never started.
                        watch = form.GameWatch;
                    }
                });
                Assert.NotNull(watch);
                watch.Wait();

                string[] log = File.ReadAllLines(Path.Combine(folder, "Main.log"));
                Assert.Equal("Argumentos: /u127.0.0.1 /p" + site.Manifest.Port, log[0]);
                // With its 17-character prefix removed, the line splits at the colon into the Unix
                // seconds and the hex HMAC.
                string[] token = log.Single(l => l.StartsWith("MU_LAUNCH_TOKEN: ")).Substring(17).Split(':');
                using (HMACSHA256 hmac = new HMACSHA256(Encoding.ASCII.GetBytes("LAUNCH_TOKEN_SECRET_PLACEHOLDER")))
                {
                    Assert.Equal(Manifest.ToHex(hmac.ComputeHash(Encoding.ASCII.GetBytes(token[0] + "|" + client.Sha256))), token[1]);
                }
                // The timestamp must lie within the last 120 seconds.
                Assert.InRange(long.Parse(token[0]), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 120, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            }
        }
    }
}
