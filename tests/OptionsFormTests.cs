/*
 * Checks that GUARDAR writes options.txt, that a later dialog reads it back, and that the Close
 * button writes nothing. Clicks go straight to the form's mouse handlers at scale 1, so the points
 * are logical units.
 */
using System.IO;
using Xunit;

namespace MuLauncher.Tests
{
    public class OptionsFormTests
    {
        [Fact]
        public void SavedChoicesAreWhatTheNextDialogShowsAndClosingSavesNothing()
        {
            string folder = TestSupport.NewFolder();
            string file = Path.Combine(folder, "options.txt");
            TestSupport.RunUi(() =>
            {
                // Next twice, window mode and sound off, GUARDAR.
                using (OptionsForm options = new OptionsForm(folder, 1f))
                {
                    TestSupport.Click(options, 1f, 394, 100);
                    // With no file the dialog starts at index 1, 1024x768; two Next clicks give
                    // index 3, 1366x768.
                    TestSupport.Click(options, 1f, 394, 100);
                    TestSupport.Click(options, 1f, 376, 146);
                    TestSupport.Click(options, 1f, 376, 238);
                    TestSupport.Click(options, 1f, 230, 296);
                }
            });
            string saved = File.ReadAllText(file);
            // Music was not clicked, so it keeps its default of on.
            Assert.Equal("Resolution=1366x768\nWindowMode=0\nMusic=1\nSound=0\n", saved.Replace("\r\n", "\n"));

            TestSupport.RunUi(() =>
            {
                // GUARDAR straight away writes back what the dialog read.
                using (OptionsForm options = new OptionsForm(folder, 1f))
                {
                    TestSupport.Click(options, 1f, 230, 296);
                }
                // Previous, music off, then the Close button.
                using (OptionsForm options = new OptionsForm(folder, 1f))
                {
                    // Previous and music off would change the file if saved, so an unchanged file
                    // shows that Close at (431, 24) saved nothing.
                    TestSupport.Click(options, 1f, 260, 100);
                    TestSupport.Click(options, 1f, 376, 192);
                    TestSupport.Click(options, 1f, 431, 24);
                }
            });
            Assert.Equal(saved, File.ReadAllText(file));
        }
    }
}
