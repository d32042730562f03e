/*
 * Modal options dialog drawn like the launcher: a borderless window at a fixed 460x360 logical
 * layout scaled by the launcher's own factor, a gold frame, one panel with the OPCIONES plaque and
 * a UiButtonSet of the same scale. The resolution steps through a fixed list with the Previous and
 * Next arrows; window mode, music and sound are toggles. The values live in options.txt in the base
 * folder as key=value lines, read when the dialog opens (defaults when there is none) and written
 * by GUARDAR; the Close button leaves the file as it was.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MuLauncher
{
    sealed class OptionsForm : Form
    {
        const int LayoutWidth = 460;
        const int LayoutHeight = 360;
        const string FileName = "options.txt";
        static readonly Rectangle Box = new Rectangle(24, 48, 412, 288);
        static readonly Rectangle ResolutionText = new Rectangle(274, 86, 106, 28);
        static readonly string[] Resolutions = { "800x600", "1024x768", "1280x1024", "1366x768", "1600x900", "1920x1080" };
        const int DefaultResolution = 1;

        readonly string path;
        readonly float scale;
        readonly UiButtonSet buttons;
        readonly UiButton windowMode;
        readonly UiButton music;
        readonly UiButton sound;
        int resolution;

        public OptionsForm(string baseDirectory, float scale)
        {
            path = Path.Combine(baseDirectory, FileName);
            this.scale = scale;
            Text = "Opciones";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            BackColor = Color.Black;
            DoubleBuffered = true;
            ClientSize = new Size((int)(LayoutWidth * scale), (int)(LayoutHeight * scale));

            // Same logical-rectangle convention as the launcher's buttons.
            buttons = new UiButtonSet(this, scale);
            buttons.Add(new UiButton(UiButtonKind.Close, string.Empty, new Rectangle(414, 10, 34, 28), Close));
            buttons.Add(new UiButton(UiButtonKind.Previous, string.Empty, new Rectangle(246, 86, 28, 28), () => StepResolution(-1)));
            buttons.Add(new UiButton(UiButtonKind.Next, string.Empty, new Rectangle(380, 86, 28, 28), () => StepResolution(1)));
            windowMode = buttons.Add(new UiButton(UiButtonKind.Toggle, string.Empty, new Rectangle(344, 133, 64, 26), () => Flip(windowMode)));
            music = buttons.Add(new UiButton(UiButtonKind.Toggle, string.Empty, new Rectangle(344, 179, 64, 26), () => Flip(music)));
            sound = buttons.Add(new UiButton(UiButtonKind.Toggle, string.Empty, new Rectangle(344, 225, 64, 26), () => Flip(sound)));
            buttons.Add(new UiButton(UiButtonKind.Normal, "GUARDAR", new Rectangle(168, 276, 124, 40), () => { Save(); Close(); }));

            ReadOptions();
        }

        void StepResolution(int step)
        {
            // Wraps around at both ends of the list.
            resolution = (resolution + step + Resolutions.Length) % Resolutions.Length;
            Invalidate();
        }

        static void Flip(UiButton toggle)
        {
            // UiButtonSet has already invalidated the toggle's bounds before the click.
            toggle.Checked = !toggle.Checked;
        }

        void ReadOptions()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    int split = line.IndexOf('=');
                    if (split > 0) values[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                }
            }
            string value;
            resolution = values.TryGetValue("Resolution", out value) ? Array.IndexOf(Resolutions, value) : -1;
            if (resolution < 0) resolution = DefaultResolution;
            // Every switch is on unless the file says 0.
            windowMode.Checked = !values.TryGetValue("WindowMode", out value) || value != "0";
            music.Checked = !values.TryGetValue("Music", out value) || value != "0";
            sound.Checked = !values.TryGetValue("Sound", out value) || value != "0";
        }

        void Save()
        {
            File.WriteAllLines(path, new[]
            {
                "Resolution=" + Resolutions[resolution],
                "WindowMode=" + (windowMode.Checked ? "1" : "0"),
                "Music=" + (music.Checked ? "1" : "0"),
                "Sound=" + (sound.Checked ? "1" : "0")
            });
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Theme.Prepare(g);
            g.ScaleTransform(scale, scale);
            Theme.GoldBorder(g, new RectangleF(0f, 0f, LayoutWidth, LayoutHeight), 6f);
            Theme.Panel(g, Box);
            LauncherForm.DrawPlaque(g, "OPCIONES", Box);

            string[] labels = { "RESOLUCIÓN", "MODO VENTANA", "MÚSICA", "SONIDO" };
            using (Font label = Theme.BodyFont(10f, FontStyle.Bold))
            using (Font value = Theme.DisplayFont(10f))
            using (SolidBrush text = new SolidBrush(Theme.Text))
            {
                // One row every 46 units, level with the controls on the right.
                for (int i = 0; i < labels.Length; i++)
                {
                    g.DrawString(labels[i], label, text, Box.X + 28, 92 + i * 46);
                }
                Theme.SpacedText(g, Resolutions[resolution], value, Theme.GoldBright, ResolutionText, 1f);
            }
            buttons.Draw(g);
        }
    }
}
