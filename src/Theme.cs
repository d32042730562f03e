/*
 * Draws the launcher's ornamental visuals with GDI+: a palette, two font factories, a shared gold
 * gradient brush, and shape routines for frames, panels, gems, corner brackets, a winged crest and
 * letter-spaced text. The static constructor loads an embedded display font once before any member
 * is used, and falls back to an installed family on any failure. Higher-level routines build on
 * lower ones: Panel and Corner use GoldLine or GoldBrush and finish with Gem, and Gem itself fills
 * with GoldBrush. Callers pass a Graphics, ideally configured first by Prepare. Every brush, pen
 * and path made inside a routine is disposed before it returns; the brush and fonts handed back to
 * callers are the caller's to dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MuLauncher {
    /// <summary>
    /// Visual language: gold ornaments, crimson accents
    /// and black glass. Every function draws from pure GDI+ primitives.
    /// </summary>
    internal static class Theme {
        // ----- palette -----
        public static readonly Color Gold       = Color.FromArgb(232, 196, 120);
        /// <summary>
        /// Brighter and dimmer golds pair with Gold for states; UiButton uses GoldBright for
        /// hovered text.
        /// </summary>
        public static readonly Color GoldBright = Color.FromArgb(255, 232, 170);
        public static readonly Color GoldDim    = Color.FromArgb(150, 115, 60);
        public static readonly Color Text       = Color.FromArgb(225, 215, 195);
        public static readonly Color TextDim    = Color.FromArgb(160, 150, 130);
        public static readonly Color Online     = Color.FromArgb(110, 220, 110);
        public static readonly Color Offline    = Color.FromArgb(230, 80, 70);

        /// <summary>
        /// Kept static so the family it supplies stays usable for as long as fonts are built from
        /// Display.
        /// </summary>
        private static readonly System.Drawing.Text.PrivateFontCollection Fonts =
            new System.Drawing.Text.PrivateFontCollection();
        /// <summary>
        /// Assigned exactly once by the static constructor, either to the embedded family or to the
        /// fallback.
        /// </summary>
        private static readonly FontFamily Display;

        /// <summary>
        /// Runs once before Theme is first used. AddMemoryFont takes a pointer and a length rather
        /// than a stream, so the resource bytes are first copied into unmanaged memory.
        /// </summary>
        static Theme() {
            // Any failure lands in the catch, including a missing resource, where s is null and
            // CopyTo throws.
            try {
                using (var s = System.Reflection.Assembly.GetExecutingAssembly()
                           .GetManifestResourceStream("Cinzel.ttf"))
                using (var ms = new System.IO.MemoryStream()) {
                    s.CopyTo(ms);
                    var data = ms.ToArray();
                    IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(data.Length);
                    System.Runtime.InteropServices.Marshal.Copy(data, 0, ptr, data.Length);
                    Fonts.AddMemoryFont(ptr, data.Length);
                }
                // Only one family is added; if the resource yields none, this index throws and the
                // catch supplies the fallback.
                Display = Fonts.Families[0];
            } catch (Exception) {
                // An installed serif family, so Display is never left null.
                Display = new FontFamily("Palatino Linotype");
            }
        }

        /// <summary>Ornate display font (Cinzel) for titles and buttons.</summary>
        public static Font DisplayFont(float size, FontStyle style = FontStyle.Bold) {
            // The stack is laid out in points (from a 96-dpi design);
            // font sizes are pixel-based, so convert pt → px to keep the
            // intended visual size regardless of the system DPI scaling.
            return new Font(Display, size * 96f / 72f, style, GraphicsUnit.Pixel);
        }

        /// <summary>Body font (Segoe UI) for functional copy and form controls.</summary>
        public static Font BodyFont(float size, FontStyle style = FontStyle.Regular) {
            // Uses the same pt-to-px conversion as DisplayFont: 9 pt becomes 12 px whatever the
            // system DPI. The caller owns and disposes the returned Font.
            return new Font("Segoe UI", size * 96f / 72f, style, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Turns on antialiasing, bicubic sampling, high-quality pixel offsets and smoothed text
        /// for g. Call it before the drawing routines so curves, diagonals and gradients render
        /// smoothly.
        /// </summary>
        public static void Prepare(Graphics g) {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        }

        /// <summary>Metallic gold gradient brush with 5 stops.</summary>
        public static Brush GoldBrush(RectangleF area, bool vertical = true) {
            // LinearGradientBrush rejects a zero-width or zero-height rectangle, so each side is
            // clamped to at least 1; a 0.5×40 area becomes 1×40.
            var brush = new LinearGradientBrush(
                area.Width < 1 || area.Height < 1
                    ? new RectangleF(area.X, area.Y, Math.Max(1, area.Width), Math.Max(1, area.Height))
                    : area,
                Color.Black, Color.Black,
                vertical ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal);
            // This five-stop blend replaces the two Black end colours: dark bronze at both edges
            // and the brightest tone at the midpoint, which gives a metallic sheen along the axis.
            brush.InterpolationColors = new ColorBlend {
                Colors = new[] {
                    Color.FromArgb(92, 60, 22),
                    Color.FromArgb(206, 160, 80),
                    Color.FromArgb(255, 236, 170),
                    Color.FromArgb(176, 124, 52),
                    Color.FromArgb(110, 72, 26)
                },
                Positions = new[] { 0f, 0.30f, 0.50f, 0.72f, 1f }
            };
            // The caller owns the brush and must dispose it; every use in these files wraps it in
            // using.
            return brush;
        }

        /// <summary>Thin metallic frame with inner highlight.</summary>
        public static void GoldBorder(Graphics g, RectangleF outer, float width) {
            // inner is outer shrunk by width on every side; width 6 on a 100×50 frame gives an
            // 88×38 inner rectangle.
            var inner = RectangleF.Inflate(outer, -width, -width);
            // With Alternate fill the nested rectangle becomes a hole, so only the band between
            // outer and inner is painted.
            using (var gp = new GraphicsPath(FillMode.Alternate)) {
                gp.AddRectangle(outer);
                gp.AddRectangle(inner);
                // The gradient spans the whole outer rectangle, so all four sides of the band
                // share one sheen.
                using (var b = GoldBrush(outer))
                    g.FillPath(b, gp);
            }
            using (var dark = new Pen(Color.FromArgb(200, 30, 18, 6), 1f))
            using (var hi = new Pen(Color.FromArgb(150, 255, 240, 190), 1f)) {
                // Dark 1-px lines trace both edges of the band; the -1 keeps each stroke inside
                // the right and bottom bounds.
                g.DrawRectangle(dark, outer.X, outer.Y, outer.Width - 1, outer.Height - 1);
                g.DrawRectangle(dark, inner.X, inner.Y, inner.Width - 1, inner.Height - 1);
                // Bands narrower than 5 px get no centre highlight; at width 6 the highlight runs
                // 3 px in from the outer edge.
                if (width >= 5f) {
                    var mid = RectangleF.Inflate(outer, -width / 2f, -width / 2f);
                    g.DrawRectangle(hi, mid.X, mid.Y, mid.Width - 1, mid.Height - 1);
                }
            }
        }

        /// <summary>
        /// Strokes a rectangle outline with the gold gradient; Inset alignment keeps the stroke
        /// inside r.
        /// </summary>
        public static void GoldLine(Graphics g, RectangleF r, float width, int alpha = 255) {
            using (var b = GoldBrush(r)) {
                using (var pen = new Pen(b, width)) {
                    pen.Alignment = PenAlignment.Inset;
                    // Setting Color swaps the gradient for solid translucent Gold, so any alpha
                    // below 255 gives a flat line instead of a metallic one.
                    if (alpha < 255) pen.Color = Color.FromArgb(alpha, Gold);
                    g.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
                }
            }
        }

        /// <summary>Dark glass panel framed with double gold line.</summary>
        public static void Panel(Graphics g, RectangleF r) {
            // A nearly opaque near-black gradient that darkens toward the bottom, letting what
            // lies behind show through faintly.
            using (var b = new LinearGradientBrush(r,
                       Color.FromArgb(215, 14, 10, 7), Color.FromArgb(235, 6, 4, 3),
                       LinearGradientMode.Vertical))
                g.FillRectangle(b, r);
            GoldLine(g, r, 1.5f);
            using (var pen = new Pen(Color.FromArgb(90, Gold), 1f)) {
                // Width-9 and Height-9 put the inner line's right and bottom edges 4 px in from
                // the outer line's, matching the +4 offset and the -1 outline rule.
                g.DrawRectangle(pen, r.X + 4, r.Y + 4, r.Width - 9, r.Height - 9);
            }
            // The gems sit on the four corner pixels, using the same -1 rule, so each one
            // straddles a frame corner.
            Gem(g, new PointF(r.Left, r.Top), 5f);
            Gem(g, new PointF(r.Right - 1, r.Top), 5f);
            Gem(g, new PointF(r.Left, r.Bottom - 1), 5f);
            Gem(g, new PointF(r.Right - 1, r.Bottom - 1), 5f);
        }

        /// <summary>Gold diamond with a red heart; used for frame corners.</summary>
        public static void Gem(Graphics g, PointF center, float radius) {
            // The outer diamond measures 1.55 r by 1.9 r per half; radius 5 gives a 15.5×19 px
            // diamond.
            var diamond = Diamond(center, radius * 1.55f, radius * 1.9f);
            // The 4r square gradient box fully contains the diamond, whose largest half-extent is
            // 1.9 r.
            using (var outer = GoldBrush(new RectangleF(center.X - radius * 2, center.Y - radius * 2,
                                                        radius * 4, radius * 4)))
                g.FillPolygon(outer, diamond);
            using (var pen = new Pen(Color.FromArgb(180, 40, 24, 8), 1f))
                g.DrawPolygon(pen, diamond);
            // The inner diamond, r by 1.25 r per half, is filled by a path gradient whose light
            // centre sits above and left of center, as if lit from there.
            var inner = Diamond(center, radius, radius * 1.25f);
            using (var path = new GraphicsPath()) {
                path.AddPolygon(inner);
                using (var heart = new PathGradientBrush(path)) {
                    heart.CenterPoint = new PointF(center.X - radius * 0.2f, center.Y - radius * 0.3f);
                    heart.CenterColor = Color.FromArgb(255, 120, 110);
                    heart.SurroundColors = new[] { Color.FromArgb(110, 0, 12) };
                    g.FillPath(heart, path);
                }
            }
            // A small translucent ellipse, up and to the left, adds a glint.
            using (var shine = new SolidBrush(Color.FromArgb(200, 255, 235, 230)))
                g.FillEllipse(shine, center.X - radius * 0.45f, center.Y - radius * 0.65f,
                              radius * 0.35f, radius * 0.45f);
        }

        /// <summary>
        /// Returns the four tips clockwise from the top: top, right, bottom, left.
        /// </summary>
        private static PointF[] Diamond(PointF c, float halfWidth, float halfHeight) {
            return new[] {
                new PointF(c.X, c.Y - halfHeight),
                new PointF(c.X + halfWidth, c.Y),
                new PointF(c.X, c.Y + halfHeight),
                new PointF(c.X - halfWidth, c.Y)
            };
        }

        /// <summary>
        /// One L-shaped corner: a solid symmetric bracket that points
        /// inward plus a flourish that forms a parenthesis opening
        /// outward.
        /// </summary>
        public static void Corner(Graphics g, PointF corner, bool flipX, bool flipY, float size) {
            // Saving the state confines the translate and mirror to the bracket and flourish.
            // Those are drawn in a local space with the corner at the origin and the arms along +x
            // and +y.
            var state = g.Save();
            g.TranslateTransform(corner.X, corner.Y);
            // Negative scales let one drawing serve all four corners: flipX true with flipY false
            // sends the arms left and down, which suits a top-right corner.
            g.ScaleTransform(flipX ? -1 : 1, flipY ? -1 : 1);
            // Solid bracket hugging the frame from the corner inward.
            using (var path = new GraphicsPath()) {
                // The arm tips lie at distance size along each axis, and the two middle points
                // pull the inner edge toward the corner so the bracket narrows at its middle.
                path.AddPolygon(new[] {
                    new PointF(0, 0), new PointF(size, 0),
                    new PointF(size * 0.62f, size * 0.22f),
                    new PointF(size * 0.22f, size * 0.62f),
                    new PointF(0, size)
                });
                using (var b = GoldBrush(new RectangleF(0, 0, size, size)))
                    g.FillPath(b, path);
                using (var pen = new Pen(Color.FromArgb(200, 40, 24, 8), 1.2f))
                    g.DrawPath(pen, path);
            }
            // Flourish parenthesis opening outward.
            using (var b = GoldBrush(new RectangleF(0, 0, size * 2.2f, size * 2.2f)))
            using (var pen = new Pen(b, size * 0.09f)) {
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                // The first curve runs outward from the horizontal arm to about 1.6 size and hooks
                // back to (1.45, 0.55); the second curls from there into a small loop that ends at
                // (1.42, 0.32).
                g.DrawBezier(pen,
                    size * 0.90f, size * 0.12f,
                    size * 1.40f, size * 0.12f,
                    size * 1.75f, size * 0.50f,
                    size * 1.45f, size * 0.55f);
                g.DrawBezier(pen,
                    size * 1.45f, size * 0.55f,
                    size * 1.25f, size * 0.58f,
                    size * 1.25f, size * 0.32f,
                    size * 1.42f, size * 0.32f);
                // Mirror parenthesis along the other arm of the bracket.
                g.DrawBezier(pen,
                    size * 0.12f, size * 0.90f,
                    size * 0.12f, size * 1.40f,
                    size * 0.50f, size * 1.75f,
                    size * 0.55f, size * 1.45f);
                g.DrawBezier(pen,
                    size * 0.55f, size * 1.45f,
                    size * 0.58f, size * 1.25f,
                    size * 0.32f, size * 1.25f,
                    size * 0.32f, size * 1.42f);
            }
            // Restoring before the gem draws it unmirrored; otherwise its glint would flip with
            // the corner.
            g.Restore(state);
            // A small crystal set on the bracket.
            float gemX = corner.X + (flipX ? -1 : 1) * size * 0.30f;
            float gemY = corner.Y + (flipY ? -1 : 1) * size * 0.30f;
            // The gem position repeats the flip by hand, 0.30 size out along each axis. With size
            // 40, flipX true and flipY false, it lands at (corner.X - 12, corner.Y + 12) with
            // radius 5.2.
            Gem(g, new PointF(gemX, gemY), size * 0.13f);
        }

        /// <summary>Winged crest ornament.</summary>
        public static void Crest(Graphics g, PointF center, float size) {
            // side runs -1 and then +1, drawing the left wing and then its mirror from the same
            // coefficients.
            for (int side = -1; side <= 1; side += 2) {
                using (var path = new GraphicsPath()) {
                    // Each wing is three joined curves: up and out to a tip at 2.1 size, back in
                    // beneath the wing, and down to a point just below center. CloseFigure joins
                    // that end back to the start.
                    path.AddBezier(center.X, center.Y + size * 0.15f,
                                   center.X + side * size * 0.6f, center.Y - size * 0.55f,
                                   center.X + side * size * 1.6f, center.Y - size * 0.45f,
                                   center.X + side * size * 2.1f, center.Y - size * 0.1f);
                    path.AddBezier(center.X + side * size * 2.1f, center.Y - size * 0.1f,
                                   center.X + side * size * 1.5f, center.Y - size * 0.05f,
                                   center.X + side * size * 1.2f, center.Y + size * 0.2f,
                                   center.X + side * size * 0.9f, center.Y + size * 0.45f);
                    path.AddBezier(center.X + side * size * 0.9f, center.Y + size * 0.45f,
                                   center.X + side * size * 0.6f, center.Y + size * 0.3f,
                                   center.X + side * size * 0.3f, center.Y + size * 0.45f,
                                   center.X, center.Y + size * 0.55f);
                    path.CloseFigure();
                    // Gradient bounds come from the wing's own outline, so each wing gets the full
                    // sheen.
                    using (var b = GoldBrush(path.GetBounds()))
                        g.FillPath(b, path);
                    using (var pen = new Pen(Color.FromArgb(200, 40, 24, 8), 1.2f))
                        g.DrawPath(pen, path);
                    using (var feather = new Pen(Color.FromArgb(150, 60, 38, 12), 1.2f)) {
                        // feather streaks
                        for (int i = 1; i <= 3; i++) {
                            // The three streaks start at 0.9, 1.25 and 1.6 size from center, and
                            // each slants back toward center as it descends.
                            float fx = center.X + side * size * (0.55f + i * 0.35f);
                            g.DrawLine(feather, fx, center.Y - size * (0.32f - i * 0.02f),
                                       fx - side * size * 0.25f,
                                       center.Y + size * (0.30f - i * 0.03f));
                        }
                    }
                }
            }
            // The gem is drawn last so it covers the roots of both wings at center.
            Gem(g, center, size * 0.32f);
        }

        /// <summary>Letter-spaced text with soft shadow.</summary>
        public static void SpacedText(Graphics g, string text, Font font, Color color,
                                      RectangleF area, float spacing, bool shadow = true) {
            var fmt = StringFormat.GenericTypographic;
            // Each character is measured once, and the same widths drive both centring and
            // placement.
            float[] widths = new float[text.Length];
            float total = 0;
            for (int i = 0; i < text.Length; i++) {
                // A space gets a fixed width of 0.4 of font.Size instead of a measured one.
                widths[i] = text[i] == ' '
                    ? font.Size * 0.4f
                    : g.MeasureString(text[i].ToString(), font, PointF.Empty, fmt).Width;
                // Spacing is added only between characters, never after the last: three 10-px
                // letters with spacing 2 total 34.
                total += widths[i] + (i < text.Length - 1 ? spacing : 0);
            }
            float height = font.GetHeight(g);
            // Centres the run in area on both axes; text wider than area starts left of area.X and
            // is neither clipped nor wrapped.
            float x = area.X + (area.Width - total) / 2f;
            float y = area.Y + (area.Height - height) / 2f;
            using (var shadowBrush = new SolidBrush(Color.FromArgb(200, 0, 0, 0)))
            using (var brush = new SolidBrush(color)) {
                for (int i = 0; i < text.Length; i++) {
                    string ch = text[i].ToString();
                    // The shadow is drawn first, 1.5 px down and right, so the glyph covers it.
                    if (shadow) g.DrawString(ch, font, shadowBrush, x + 1.5f, y + 1.5f, fmt);
                    g.DrawString(ch, font, brush, x, y, fmt);
                    // Advances by the stored width plus spacing, matching the total used for
                    // centring.
                    x += widths[i] + spacing;
                }
            }
        }
    }
}
