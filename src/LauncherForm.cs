/*
 * Draws a borderless window at a fixed 1080x690 logical layout and scales it by one factor chosen
 * at construction, so painting, hit tests and invalidation all convert between logical and device
 * pixels with that factor. Static art is rendered once into a cached backdrop bitmap; each paint
 * blits it and then draws the news list, server box, progress bar and buttons on top. When the
 * form is shown, RunUpdate runs the Updater, whose progress events reach ShowProgress on the UI
 * thread; on success it stores the manifest, reloads news, enables Play and starts polling the
 * server every 15 seconds. Play starts Main.exe with server arguments and an HMAC-signed
 * timestamp, then closes the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace MuLauncher
{
    /// <summary>
    /// GameWatch stays null unless StartGame ran before the form closed.
    /// </summary>
    sealed class LauncherForm : Form
    {
        // Layout logico 1080x690.
        const int LayoutWidth = 1080;
        const int LayoutHeight = 690;
        const int TitleHeight = 60;

        /// <summary>
        /// Both boxes are in logical units; panel frames, plaques, contents and the wheel hit test
        /// all take their offsets from these rectangles.
        /// </summary>
        static readonly Rectangle NewsBox = new Rectangle(34, 290, 350, 314);
        static readonly Rectangle PlayBox = new Rectangle(696, 290, 350, 314);
        /// <summary>
        /// Invalidated inflated by 2 because its border is drawn one unit outside the bar.
        /// </summary>
        static readonly Rectangle ProgressBar = new Rectangle(34, 666, 1012, 8);

        readonly Settings settings;
        readonly Image background;
        readonly UiButtonSet buttons;
        readonly UiButton play;
        readonly UiButton repair;
        /// <summary>
        /// Assigned once in the constructor; ClientSize, the backdrop, hit tests and invalidation
        /// all depend on it.
        /// </summary>
        readonly float scale;

        /// <summary>
        /// Device-pixel bitmap of the static art, rebuilt only when its size no longer matches
        /// ClientSize.
        /// </summary>
        Bitmap backdrop;
        /// <summary>
        /// Replaced on every RunUpdate; FormClosing cancels whichever one is current.
        /// </summary>
        CancellationTokenSource cts;
        Manifest manifest;
        List<NewsItem> news;
        /// <summary>
        /// Logical pixels scrolled, kept by OnNewsWheel between 0 and newsContentHeight minus the
        /// 268-unit view.
        /// </summary>
        float newsScroll;
        /// <summary>
        /// Measured during DrawNews, so it stays 0 until the first paint and the wheel does nothing
        /// before then.
        /// </summary>
        float newsContentHeight;
        /// <summary>
        /// Null means indeterminate progress: DrawProgress shows the sliding marquee instead of a
        /// proportional fill.
        /// </summary>
        double? progress;
        /// <summary>
        /// Cycles from 0 up to 1.4 in steps of 0.02 every 40 ms, about 70 ticks or 2.8 seconds per
        /// sweep.
        /// </summary>
        float marquee;
        /// <summary>
        /// Holds the enum's default until CheckServer first completes; DrawPlayBox shows the
        /// checking text for any state other than Online or Offline.
        /// </summary>
        ServerState serverState;
        int pingMs;
        string status = "Iniciando...";

        /// <summary>
        /// Started only after a successful update, so the server is polled only once a manifest is
        /// known.
        /// </summary>
        readonly System.Windows.Forms.Timer statusTimer = new System.Windows.Forms.Timer { Interval = 15000 };
        /// <summary>
        /// Runs only while progress is null; ShowProgress switches it.
        /// </summary>
        readonly System.Windows.Forms.Timer marqueeTimer = new System.Windows.Forms.Timer { Interval = 40 };

        public GameWatch GameWatch { get; private set; }

        /// <summary>
        /// News is loaded with a null manifest so the list has content before the update finishes.
        /// With scale 1.25 the client area is 1350x862.
        /// </summary>
        public LauncherForm(Settings settings)
        {
            this.settings = settings;
            background = LoadBackground(settings.BaseDirectory);
            news = News.Load(settings.BaseDirectory, null);

            Text = settings.ServerName + " - Launcher";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.Black;
            DoubleBuffered = true;
            using (Graphics screen = CreateGraphics()) scale = ChooseScale((int)screen.DpiX);
            ClientSize = new Size((int)(LayoutWidth * scale), (int)(LayoutHeight * scale));

            // If the icon cannot be extracted the form keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location); }
            catch (Exception) { }

            buttons = new UiButtonSet(this, scale);
            // Button rectangles are logical; UiButtonSet receives the scale to map them to the
            // window.
            buttons.Add(new UiButton(UiButtonKind.Close, string.Empty, new Rectangle(1016, 22, 34, 28), Close));
            buttons.Add(new UiButton(UiButtonKind.Minimize, string.Empty, new Rectangle(976, 22, 34, 28),
                () => { WindowState = FormWindowState.Minimized; }));
            // Play and Repair start disabled; RunUpdate enables Repair when it ends and Play only
            // after success.
            play = buttons.Add(new UiButton(UiButtonKind.Play, "JUGAR", new Rectangle(PlayBox.X + 28, 452, PlayBox.Width - 56, 68), StartGame) { Enabled = false });
            buttons.Add(new UiButton(UiButtonKind.Normal, "SITIO", new Rectangle(34, 614, 124, 40), () => OpenLink("https://www.server.example")));
            buttons.Add(new UiButton(UiButtonKind.Normal, "DISCORD", new Rectangle(166, 614, 124, 40), () => OpenLink("https://discord.gg/INVITE_CODE")));
            buttons.Add(new UiButton(UiButtonKind.Normal, "OPCIONES", new Rectangle(298, 614, 124, 40), ShowOptions));
            repair = buttons.Add(new UiButton(UiButtonKind.Normal, "REPARAR", new Rectangle(922, 614, 124, 40),
                () => RunUpdate(true)) { Enabled = false });

            // The wheel is hooked on the whole form; OnNewsWheel itself checks that the pointer is
            // over the news box.
            MouseWheel += OnNewsWheel;
            statusTimer.Tick += (s, e) => CheckServer();
            marqueeTimer.Tick += (s, e) =>
            {
                // Only the progress bar area is repainted per tick, not the whole window.
                marquee = (marquee + 0.02f) % 1.4f;
                InvalidateLayout(Rectangle.Inflate(ProgressBar, 2, 2));
            };

            // The update starts on Shown rather than in the constructor, so the window is visible
            // while it runs.
            Shown += (s, e) => RunUpdate(false);
            FormClosing += (s, e) =>
            {
                // Cancelling makes the pending update end in the silent OperationCanceledException
                // handler.
                if (cts != null) cts.Cancel();
                statusTimer.Stop();
                marqueeTimer.Stop();
            };
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams parameters = base.CreateParams;
                // Adds a drop shadow to the window class and the minimize-box style, which a
                // borderless form does not have.
                parameters.ClassStyle |= 0x00020000; // CS_DROPSHADOW
                parameters.Style |= 0x00020000; // WS_MINIMIZEBOX
                return parameters;
            }
        }

        static float ChooseScale(int dpi)
        {
            // The result is the smaller of the DPI factor and 95% of what fits the working area,
            // never below 0.5. At 144 DPI on a 1920x1040 working area: dpiScale 1.5, fit
            // min(1.778, 1.507) × 0.95 ≈ 1.432, so 1.432 is used.
            float dpiScale = dpi / 96f;
            Rectangle work = Screen.PrimaryScreen.WorkingArea;
            float fit = Math.Min(work.Width / (float)LayoutWidth, work.Height / (float)LayoutHeight) * 0.95f;
            return Math.Max(0.5f, Math.Min(dpiScale, fit));
        }

        static void OpenLink(string url)
        {
            // Failure to open the link is ignored.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception) { }
        }

        static Image LoadBackground(string baseDirectory)
        {
            // Any exception, including a missing local file and missing resource, returns null,
            // and RenderBackdrop then draws no art.
            try
            {
                string local = Path.Combine(baseDirectory, "launcher-bg.jpg");
                if (File.Exists(local))
                {
                    // Copiar los bytes antes de decodificar: el Bitmap queda independiente
                    // del archivo en disco y no queda bloqueado para futuros reemplazos.
                    // El stream queda abierto: GDI+ lo necesita mientras viva el Bitmap.
                    return new Bitmap(new MemoryStream(File.ReadAllBytes(local)));
                }

                // Used only when no launcher-bg.jpg sits in the base directory; the resource
                // stream likewise stays open for the Bitmap's lifetime.
                return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("launcher-bg.jpg"));
            }
            catch (Exception) { return null; }
        }

        protected override void WndProc(ref Message m)
        {
            // The default handling runs first so only its HTCLIENT answer (1) for WM_NCHITTEST is
            // rewritten.
            base.WndProc(ref m);
            // Permite arrastrar la ventana desde la franja de titulo, salvo sobre un boton.
            if (m.Msg == 0x0084 && (int)m.Result == 0x01)
            {
                // The low and high words are cast to short so negative screen coordinates on
                // monitors left of or above the primary stay negative.
                Point screen = new Point((short)((long)m.LParam & 0xFFFF), (short)(((long)m.LParam >> 16) & 0xFFFF));
                Point client = PointToClient(screen);
                // Dividing by scale gives the logical coordinates the title height and button
                // rectangles use.
                Point logical = new Point((int)(client.X / scale), (int)(client.Y / scale));
                if (logical.Y < TitleHeight && !buttons.HitsButton(logical))
                {
                    m.Result = new IntPtr(0x02); // HTCAPTION
                }
            }
        }

        /// <summary>
        /// Left empty because OnPaint covers the whole client area with the backdrop; skipping the
        /// erase avoids flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Fondo listo (arte + capas de tema) en bitmap virtual: un blit por repintado.
            if (backdrop == null || backdrop.Size != ClientSize)
            {
                if (backdrop != null) backdrop.Dispose();
                backdrop = RenderBackdrop();
            }
            // Drawn before the scale transform because the backdrop is already in device pixels.
            g.DrawImageUnscaled(backdrop, 0, 0);
            Theme.Prepare(g);
            // Everything after this is drawn in logical units.
            g.ScaleTransform(scale, scale);

            DrawNews(g);
            DrawPlayBox(g);
            DrawProgress(g);
            buttons.Draw(g);
        }

        Bitmap RenderBackdrop()
        {
            // Max(1) keeps the bitmap constructor valid when the client area has zero size.
            Bitmap map = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
            using (Graphics g = Graphics.FromImage(map))
            {
                Theme.Prepare(g);
                g.ScaleTransform(scale, scale);
                g.Clear(Color.Black);

                if (background != null)
                {
                    // The art is stretched to the layout width keeping its aspect ratio. A
                    // 1920x1440 image becomes 1080x810; the offset (690 − 810) × 0.75 = −90 trims
                    // three quarters of the overflow from the top and one quarter from the bottom.
                    // Images shorter than the layout stay at the top.
                    float drawWidth = LayoutWidth;
                    float drawHeight = background.Height * drawWidth / background.Width;
                    g.DrawImage(background, 0f, Math.Min(0f, (LayoutHeight - drawHeight) * 0.75f), drawWidth, drawHeight);
                }

                using (GraphicsPath falloff = new GraphicsPath())
                {
                    // The ellipse extends 270 units past each side and 207 past top and bottom, so
                    // the transparent centre fades to alpha 200 only near the corners.
                    falloff.AddEllipse(-270f, -207f, 1620f, 1104f);
                    using (PathGradientBrush vignette = new PathGradientBrush(falloff))
                    {
                        vignette.CenterColor = Color.FromArgb(0, 0, 0, 0);
                        vignette.SurroundColors = new[] { Color.FromArgb(200, 0, 0, 0) };
                        vignette.FocusScales = new PointF(0.55f, 0.55f);
                        g.FillRectangle(vignette, 0, 0, LayoutWidth, LayoutHeight);
                    }
                }

                // Darkens the title strip plus 10 units below it.
                using (LinearGradientBrush shade = new LinearGradientBrush(
                    new Rectangle(0, 0, LayoutWidth, TitleHeight + 10),
                    Color.FromArgb(170, 0, 0, 0), Color.FromArgb(0, 0, 0, 0),
                    LinearGradientMode.Vertical))
                {
                    g.FillRectangle(shade, 0, 0, LayoutWidth, TitleHeight + 10);
                }

                // Darkens the bottom 94 units behind the buttons and the progress bar.
                using (LinearGradientBrush lower = new LinearGradientBrush(
                    new Rectangle(0, LayoutHeight - 94, LayoutWidth, 94),
                    Color.FromArgb(0, 0, 0, 0), Color.FromArgb(220, 0, 0, 0),
                    LinearGradientMode.Vertical))
                {
                    g.FillRectangle(lower, 0, LayoutHeight - 94, LayoutWidth, 94);
                }

                Theme.GoldBorder(g, new RectangleF(0f, 0f, LayoutWidth, LayoutHeight), 9f);
                Theme.GoldLine(g, new RectangleF(14f, 14f, LayoutWidth - 28f, LayoutHeight - 28f), 1.5f, 255);
                Theme.Corner(g, new PointF(2f, 2f), false, false, 54f);
                Theme.Corner(g, new PointF(LayoutWidth - 2f, 2f), true, false, 54f);
                Theme.Corner(g, new PointF(2f, LayoutHeight - 2f), false, true, 54f);
                Theme.Corner(g, new PointF(LayoutWidth - 2f, LayoutHeight - 2f), true, true, 54f);
                Theme.Crest(g, new PointF(LayoutWidth / 2f, 14f), 30f);
                Theme.Gem(g, new PointF(4.5f, LayoutHeight / 2f), 6f);
                Theme.Gem(g, new PointF(LayoutWidth - 4.5f, LayoutHeight / 2f), 6f);
                Theme.Crest(g, new PointF(LayoutWidth / 2f, LayoutHeight - 10f), 18f);

                // Panels and plaques are static, so they live in the backdrop; their changing
                // contents are drawn each paint.
                Theme.Panel(g, NewsBox);
                Theme.Panel(g, PlayBox);
                DrawPlaque(g, "NOVEDADES", NewsBox);
                DrawPlaque(g, "SERVIDOR", PlayBox);
            }
            return map;
        }

        /// <summary>Cartela dorada centrada en el borde superior de una franja.</summary>
        internal static void DrawPlaque(Graphics g, string text, Rectangle panel)
        {
            // The plate straddles the panel's top edge, 19 units above and 19 below, inset 55 on
            // each side; for NewsBox it spans x 89 to 329 and y 271 to 309.
            RectangleF plate = new RectangleF(panel.X + 55, panel.Y - 19, panel.Width - 110, 38);
            using (LinearGradientBrush fill = new LinearGradientBrush(plate,
                Color.FromArgb(90, 22, 12), Color.FromArgb(35, 8, 5), LinearGradientMode.Vertical))
            {
                g.FillRectangle(fill, plate);
            }
            Theme.GoldBorder(g, plate, 4f);
            Theme.Gem(g, new PointF(plate.Left, plate.Top + plate.Height / 2f), 6f);
            Theme.Gem(g, new PointF(plate.Right, plate.Top + plate.Height / 2f), 6f);
            using (Font fontPlaque = Theme.DisplayFont(12f, FontStyle.Bold))
            {
                Theme.SpacedText(g, text, fontPlaque, Theme.GoldBright, plate, 4f, true);
            }
        }

        void DrawNews(Graphics g)
        {
            // Insets 16 left, 32 top, 24 right for the scrollbar and 14 bottom; the resulting
            // 268-unit height must match viewHeight in OnNewsWheel.
            RectangleF content = new RectangleF(NewsBox.X + 16, NewsBox.Y + 32, NewsBox.Width - 40, NewsBox.Height - 46);
            // Saving the state lets the clip be removed before the scrollbar, which lies right of
            // the content area, is drawn.
            GraphicsState state = g.Save();
            g.SetClip(content);
            using (Font kind = Theme.DisplayFont(7.5f, FontStyle.Bold))
            using (Font itemTitle = Theme.BodyFont(10.5f, FontStyle.Bold))
            using (Font itemBody = Theme.BodyFont(9f, FontStyle.Regular))
            using (SolidBrush kindBrush = new SolidBrush(Theme.Gold))
            using (SolidBrush titleBrush = new SolidBrush(Color.FromArgb(245, 235, 215)))
            using (SolidBrush bodyBrush = new SolidBrush(Theme.TextDim))
            using (SolidBrush cardFill = new SolidBrush(Color.FromArgb(150, 30, 22, 14)))
            using (SolidBrush bar = new SolidBrush(Theme.GoldDim))
            using (Pen cardBorder = new Pen(Color.FromArgb(110, Theme.Gold)))
            {
                // Cards start shifted up by the scroll offset; the clip hides what falls outside.
                float y = content.Y - newsScroll;
                if (news.Count == 0)
                {
                    g.DrawString("Todavía no hay novedades.", itemBody, bodyBrush, content.X + 6, y + 8);
                }
                foreach (NewsItem item in news)
                {
                    // Text width leaves 26 units for the card's left padding and accent bar.
                    float width = content.Width - 26;
                    string kindText = string.IsNullOrEmpty(item.Date) ? item.Kind.ToUpperInvariant() : item.Kind.ToUpperInvariant() + "  ·  " + item.Date;
                    float titleHeight = g.MeasureString(item.Title, itemTitle, (int)width).Height;
                    float bodyHeight = string.IsNullOrEmpty(item.Body) ? 0 : g.MeasureString(item.Body, itemBody, (int)width).Height;
                    // 30 units for the kind line and top padding, the wrapped title, a 4-unit gap,
                    // the body, then 12 below. A title of 18 and body of 30 give a 94-unit card,
                    // and the next card starts 104 lower.
                    float cardHeight = 30 + titleHeight + 4 + bodyHeight + 12;
                    RectangleF card = new RectangleF(content.X, y, content.Width - 1, cardHeight);
                    g.FillRectangle(cardFill, card);
                    g.DrawRectangle(cardBorder, card.X, card.Y, card.Width, card.Height);
                    g.FillRectangle(bar, card.X, card.Y, 3, card.Height);
                    g.DrawString(kindText, kind, kindBrush, card.X + 14, card.Y + 10);
                    g.DrawString(item.Title, itemTitle, titleBrush, new RectangleF(card.X + 13, card.Y + 28, width, titleHeight + 2));
                    if (bodyHeight > 0)
                    {
                        // The body starts 4 units under the title, which begins at 28.
                        g.DrawString(item.Body, itemBody, bodyBrush, new RectangleF(card.X + 13, card.Y + 32 + titleHeight, width, bodyHeight + 2));
                    }
                    y += cardHeight + 10;
                }
                // Total height of all cards including the last 10-unit gap, independent of the
                // current scroll.
                newsContentHeight = y + newsScroll - content.Y;
            }
            g.Restore(state);

            // The scrollbar appears only when cards overflow the view.
            if (newsContentHeight > content.Height)
            {
                RectangleF track = new RectangleF(NewsBox.Right - 9, content.Y, 3, content.Height);
                // Thumb length is proportional to the visible share, at least 20. With 536 units
                // of content in a 268-unit view the thumb is 134; scrolled 134 of the 268
                // possible, its top sits 67 units down the track.
                float thumb = Math.Max(20f, track.Height * content.Height / newsContentHeight);
                float thumbTop = track.Y + (track.Height - thumb) * (newsScroll / (newsContentHeight - content.Height));
                using (SolidBrush trackBrush = new SolidBrush(Color.FromArgb(60, Theme.Gold)))
                using (SolidBrush thumbBrush = new SolidBrush(Theme.Gold))
                {
                    g.FillRectangle(trackBrush, track);
                    g.FillRectangle(thumbBrush, track.X, thumbTop, track.Width, thumb);
                }
            }
        }

        void OnNewsWheel(object sender, MouseEventArgs e)
        {
            // Event coordinates are device pixels, so they are divided by scale before the logical
            // hit test.
            PointF logical = new PointF(e.X / scale, e.Y / scale);
            float viewHeight = NewsBox.Height - 46;
            if (NewsBox.Contains(Point.Round(logical)) && newsContentHeight > viewHeight)
            {
                // One standard wheel notch (Delta 120) scrolls 30 logical units; the result is
                // clamped so the list cannot scroll past either end.
                newsScroll = Math.Max(0, Math.Min(newsContentHeight - viewHeight, newsScroll - e.Delta / 4f));
                InvalidateLayout(NewsBox);
            }
        }

        void DrawPlayBox(Graphics g)
        {
            using (Font title = Theme.DisplayFont(19f, FontStyle.Bold))
            using (Font statusFont = Theme.BodyFont(10f, FontStyle.Bold))
            using (Font small = Theme.BodyFont(8.5f, FontStyle.Regular))
            {
                Theme.SpacedText(g, settings.ServerName, title, Theme.Gold,
                    new RectangleF(PlayBox.X, PlayBox.Y + 34, PlayBox.Width, 34), 2.5f, true);

                string serverText;
                Color serverColor;
                switch (serverState)
                {
                    case ServerState.Online: serverText = "Online  ·  " + pingMs + " ms"; serverColor = Theme.Online; break;
                    case ServerState.Offline: serverText = "Offline"; serverColor = Theme.Offline; break;
                    default: serverText = "Comprobando el servidor..."; serverColor = Theme.TextDim; break;
                }
                SizeF textSize = g.MeasureString(serverText, statusFont);
                // Centres the dot, its 16-unit gap and the text as one group.
                float dotX = PlayBox.X + (PlayBox.Width - textSize.Width - 16) / 2f;
                float dotY = PlayBox.Y + 78;
                using (SolidBrush ring = new SolidBrush(Color.FromArgb(70, serverColor)))
                using (SolidBrush dot = new SolidBrush(serverColor))
                using (SolidBrush text = new SolidBrush(serverColor))
                {
                    g.FillEllipse(ring, dotX - 3, dotY + 3, 15, 15);
                    g.FillEllipse(dot, dotX + 1, dotY + 7, 7, 7);
                    g.DrawString(serverText, statusFont, text, dotX + 16, dotY);
                }

                using (Pen rule = new Pen(Color.FromArgb(90, Theme.Gold)))
                {
                    g.DrawLine(rule, PlayBox.X + 40, PlayBox.Y + 112, PlayBox.Right - 40, PlayBox.Y + 112);
                }

                StringFormat centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                using (SolidBrush statusBrush = new SolidBrush(Theme.Text))
                {
                    g.DrawString(status, statusFont, statusBrush, new RectangleF(PlayBox.X + 20, PlayBox.Y + 118, PlayBox.Width - 40, 40), centered);
                }
                using (SolidBrush dim = new SolidBrush(Theme.TextDim))
                {
                    // Blank until an update has supplied a manifest.
                    string version = manifest == null ? string.Empty : "Versión del cliente " + manifest.Version;
                    g.DrawString(version, small, dim, new RectangleF(PlayBox.X + 20, PlayBox.Bottom - 70, PlayBox.Width - 40, 22), centered);
                }
                centered.Dispose();
            }
        }

        void DrawProgress(Graphics g)
        {
            Rectangle bar = ProgressBar;
            using (SolidBrush track = new SolidBrush(Color.FromArgb(220, 16, 11, 6)))
            {
                g.FillRectangle(track, bar);
            }
            RectangleF fill;
            if (progress.HasValue)
            {
                // The fraction is clamped to 0..1 before sizing the fill.
                fill = new RectangleF(bar.X, bar.Y, (float)(bar.Width * Math.Max(0, Math.Min(1, progress.Value))), bar.Height);
            }
            else
            {
                // A segment 40% of the bar wide slides from fully left (marquee 0, starting at X −
                // 0.4W) to fully right (marquee 1.4, starting at X + W); the clamps keep it within
                // the bar, so the cycle wraps while hidden.
                float segment = bar.X + bar.Width * (marquee - 0.4f);
                float left = Math.Max(bar.X, segment);
                float right = Math.Min(bar.Right, segment + bar.Width * 0.4f);
                fill = new RectangleF(left, bar.Y, Math.Max(0, right - left), bar.Height);
            }
            // Fills under half a unit wide are skipped.
            if (fill.Width > 0.5f)
            {
                // The gradient spans the whole bar, so its colours stay fixed while the fill
                // grows.
                using (Brush brush = Theme.GoldBrush(bar, true))
                {
                    g.FillRectangle(brush, fill);
                }
            }
            using (Pen border = new Pen(Color.FromArgb(160, Theme.Gold)))
            {
                g.DrawRectangle(border, bar.X - 1, bar.Y - 1, bar.Width + 1, bar.Height + 1);
            }
        }

        void InvalidateLayout(Rectangle logical)
        {
            // Maps logical to device pixels and widens by 2 on each side so rounding and
            // anti-aliasing at the edges are repainted too.
            Invalidate(new Rectangle((int)(logical.X * scale) - 2, (int)(logical.Y * scale) - 2,
                (int)(logical.Width * scale) + 4, (int)(logical.Height * scale) + 4));
        }

        void ShowOptions()
        {
            // Modal; the launcher waits until the options dialog closes.
            using (OptionsForm options = new OptionsForm(settings.BaseDirectory, scale))
            {
                options.ShowDialog(this);
            }
        }

        async void CheckServer()
        {
            // Without a manifest, a null server and port 0 are passed; the result pairs the state
            // with the ping in milliseconds.
            var info = await ServerStatus.CheckAsync(manifest == null ? null : manifest.Server, manifest == null ? 0 : manifest.Port);
            // The form may have closed while the check was awaited.
            if (IsDisposed) return;
            serverState = info.Item1;
            pingMs = info.Item2;
            InvalidateLayout(PlayBox);
        }

        async void RunUpdate(bool fullCheck)
        {
            // Both buttons stay disabled while an update runs, preventing a second concurrent run.
            play.Enabled = false;
            repair.Enabled = false;
            Invalidate();
            // A fresh token per run; FormClosing cancels the current one.
            cts = new CancellationTokenSource();
            Updater updater = new Updater(settings);
            // BeginInvoke queues ShowProgress on the UI thread whatever thread raises the event.
            updater.Progress += (text, value) => BeginInvoke(new Action(() => ShowProgress(text, value)));
            try
            {
                UpdateResult result = await updater.RunAsync(fullCheck, cts.Token);
                // The launcher is replacing itself, so the form closes without enabling Play; the
                // finally block still runs.
                if (result == UpdateResult.LauncherRestarting)
                {
                    Close();
                    return;
                }
                manifest = updater.Manifest;
                // News is reloaded with the new manifest, and the scroll resets since the list may
                // be shorter.
                news = News.Load(settings.BaseDirectory, manifest);
                newsScroll = 0;
                status = "Listo para jugar";
                play.Enabled = true;
                // One immediate check, then the timer repeats it every 15 seconds.
                CheckServer();
                statusTimer.Start();
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // Unwrapping shows the underlying message instead of a generic aggregate one.
                Exception root = Unwrap(ex);
                ShowProgress("No se pudo actualizar: " + root.Message, 0);
                MessageBox.Show(this, "No se pudo actualizar el juego:\n\n" + root.Message + "\n\nRevisá tu conexión y probá de nuevo con 'Reparar'.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Repair is re-enabled after success, failure or cancellation; Play only after
                // success.
                repair.Enabled = true;
                Invalidate();
            }
        }

        static Exception Unwrap(Exception ex)
        {
            // Descends through nested AggregateExceptions to the first inner exception of another
            // type.
            while (ex is AggregateException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }

        void ShowProgress(string text, double? value)
        {
            // Queued progress calls can arrive after the form is disposed.
            if (IsDisposed) return;
            status = text;
            progress = value;
            // A null value means indeterminate, so the marquee runs only then.
            marqueeTimer.Enabled = !value.HasValue;
            InvalidateLayout(PlayBox);
            InvalidateLayout(Rectangle.Inflate(ProgressBar, 2, 2));
        }

        void StartGame()
        {
            string exe = Path.Combine(settings.BaseDirectory, "Main.exe");
            if (!File.Exists(exe))
            {
                MessageBox.Show(this, "No se encontró Main.exe. Usá 'Reparar'.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Empty when there is no manifest or server; otherwise server and port follow /u and
            // /p, e.g. server host and port 55901 give "/uhost /p55901".
            string args = manifest == null || string.IsNullOrEmpty(manifest.Server) ? string.Empty : string.Format("/u{0} /p{1}", manifest.Server, manifest.Port);
            // UseShellExecute must be false for EnvironmentVariables to apply to the child
            // process.
            ProcessStartInfo start = new ProcessStartInfo(exe, args) { WorkingDirectory = settings.BaseDirectory, UseShellExecute = false };
            start.EnvironmentVariables["MU_LAUNCH_TOKEN"] = CreateLaunchToken();
            // The launcher closes right after starting the game; the result is kept in the
            // GameWatch property.
            GameWatch = MuLauncher.GameWatch.Start(start, settings);
            Close();
        }

        string CreateLaunchToken()
        {
            // Whole seconds since the Unix epoch in UTC, formatted culture-independently.
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds)
                .ToString(CultureInfo.InvariantCulture);
            // The hash listed for d3d9cfg.dll, matched case-insensitively; "-" replaces it when
            // there is no manifest or no such entry.
            string clientHash = manifest == null
                ? null
                : manifest.Files.FirstOrDefault(f => string.Equals(f.Path, "d3d9cfg.dll", StringComparison.OrdinalIgnoreCase))?.Sha256;
            if (clientHash == null) clientHash = "-";
            // The HMAC key is a fixed ASCII string compiled into the launcher.
            byte[] key = Encoding.ASCII.GetBytes("LAUNCH_TOKEN_SECRET_PLACEHOLDER");
            byte[] message = Encoding.ASCII.GetBytes(timestamp + "|" + clientHash);
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                byte[] signature = hmac.ComputeHash(message);
                // The token is "seconds:hex" where the hex is the HMAC-SHA256 of "seconds|hash",
                // 32 bytes of signature.
                return timestamp + ":" + Manifest.ToHex(signature);
            }
        }
    }
}
