/*
 * Holds one owner-drawn button: its kind chooses the drawing routine, and its bounds, text and
 * state flags decide what that routine paints. It has no input handling of its own; UiButtonSet
 * sets Hover and Pressed from mouse events, calls Draw while painting, and invokes Click. Bounds
 * are in layout units, the same space UiButtonSet maps mouse points into.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MuLauncher {
    /// <summary>
    /// Composite button with several visual styles, owned by UiButtonSet.
    /// </summary>
    internal sealed class UiButton {
        /// <summary>
        /// click may be null; UiButtonSet checks for null before invoking it.
        /// </summary>
        public UiButton(UiButtonKind kind, string text, Rectangle bounds, Action click) {
            Kind = kind;
            Text = text;
            Bounds = bounds;
            Click = click;
        }

        public UiButtonKind Kind { get; }
        public string Text { get; set; }
        public Rectangle Bounds { get; set; }
        public Action Click { get; }
        /// <summary>
        /// Starts true. A disabled button still draws and still receives Hover, but Normal and Play
        /// draw it dimmed, and UiButtonSet neither presses nor clicks it.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public bool Hover { get; set; }
        public bool Pressed { get; set; }
        /// <summary>
        /// Only the toggle style reads Checked.
        /// </summary>
        public bool Checked { get; set; }

        public void Draw(Graphics g) {
            // Minimize, Close, Previous and Next share one small square style; any other kind
            // draws as a normal framed button.
            switch (Kind) {
                case UiButtonKind.Play: DrawPlay(g); break;
                case UiButtonKind.Toggle: DrawToggle(g); break;
                case UiButtonKind.Minimize:
                case UiButtonKind.Close:
                case UiButtonKind.Previous:
                case UiButtonKind.Next:
                    DrawWindowButton(g); break;
                default: DrawNormal(g); break;
            }
        }

        /// <summary>Rectangular button with a gold frame.</summary>
        private void DrawNormal(Graphics g) {
            var b = Bounds;
            // Hover brightens the gradient only while Enabled, so a disabled button never looks
            // live.
            var fillTop = Hover && Enabled
                ? Color.FromArgb(235, 70, 50, 24)
                : Color.FromArgb(225, 38, 27, 14);
            var fillBottom = Hover && Enabled
                ? Color.FromArgb(235, 30, 20, 9)
                : Color.FromArgb(235, 12, 8, 5);
            using (var fill = new LinearGradientBrush(b, fillTop, fillBottom, LinearGradientMode.Vertical))
                g.FillRectangle(fill, b);
            Theme.GoldLine(g, b, 1.5f);
            using (var inner = new Pen(Color.FromArgb(70, Theme.Gold)))
                g.DrawRectangle(inner, b.X + 3, b.Y + 3, b.Width - 7, b.Height - 7);

            // Disabled takes precedence over hover when choosing the text colour.
            Color textColor = !Enabled ? Theme.TextDim : (Hover ? Theme.GoldBright : Theme.Gold);
            // 9.5 pt comes out at about 12.7 px; the font is disposed as soon as the text is
            // drawn.
            using (var font = Theme.DisplayFont(9.5f))
                Theme.SpacedText(g, Text, font, textColor, PressedOffset(b), 2.2f);
        }

        /// <summary>Oblong crimson shield with gold border.</summary>
        private void DrawPlay(Graphics g) {
            var b = Bounds;
            // The glow ellipse reaches 30 px past each side and 25 px past the top and bottom.
            // UiButtonSet therefore invalidates an inflated area when hover changes.
            if (Hover && Enabled) {
                using (var glow = new GraphicsPath()) {
                    glow.AddEllipse(b.X - 30, b.Y - 25, b.Width + 60, b.Height + 50);
                    using (var gb = new PathGradientBrush(glow)) {
                        gb.CenterColor = Color.FromArgb(110, 255, 140, 60);
                        // The transparent surround makes the glow fade to nothing at the ellipse
                        // edge.
                        gb.SurroundColors = new[] { Color.FromArgb(0, 255, 140, 60) };
                        g.FillPath(gb, glow);
                    }
                }
            }
            // hexagonal "shield" silhouette
            float slant = b.Height * 0.32f;
            // slant is 0.32 of the height: a 60-px-tall button gets 19.2-px angled ends, which
            // meet in points at mid-height on each side.
            var outerHex = new[] {
                new PointF(b.Left, b.Top + b.Height / 2f),
                new PointF(b.Left + slant, b.Top),
                new PointF(b.Right - slant, b.Top),
                new PointF(b.Right, b.Top + b.Height / 2f),
                new PointF(b.Right - slant, b.Bottom),
                new PointF(b.Left + slant, b.Bottom)
            };
            using (var gold = Theme.GoldBrush(b))
                g.FillPolygon(gold, outerHex);
            float inset = 5;
            // The inner hexagon sits 8 px in at the side points and 5 px in at top and bottom,
            // leaving a gold rim around the crimson.
            var innerHex = new[] {
                new PointF(b.Left + inset * 1.6f, b.Top + b.Height / 2f),
                new PointF(b.Left + slant + inset * 0.4f, b.Top + inset),
                new PointF(b.Right - slant - inset * 0.4f, b.Top + inset),
                new PointF(b.Right - inset * 1.6f, b.Top + b.Height / 2f),
                new PointF(b.Right - slant - inset * 0.4f, b.Bottom - inset),
                new PointF(b.Left + slant + inset * 0.4f, b.Bottom - inset)
            };
            // Three crimson states: brighter on hover, deeper at rest, grey when disabled.
            Color redTop = Enabled
                ? (Hover ? Color.FromArgb(205, 40, 30) : Color.FromArgb(160, 24, 18))
                : Color.FromArgb(70, 60, 55);
            Color redBottom = !Enabled ? Color.FromArgb(30, 26, 24) :
                (Hover ? Color.FromArgb(95, 8, 6) : Color.FromArgb(70, 4, 4));
            using (var red = new LinearGradientBrush(b, redTop, redBottom, LinearGradientMode.Vertical))
                g.FillPolygon(red, innerHex);
            using (var pen = new Pen(Color.FromArgb(200, 40, 20, 6), 1.2f)) {
                g.DrawPolygon(pen, outerHex);
                g.DrawPolygon(pen, innerHex);
            }
            // A white fade over the upper half, kept between the slanted ends and fainter when
            // disabled.
            using (var highlight = new LinearGradientBrush(
                       new RectangleF(b.X, b.Top + inset, b.Width, b.Height / 2f),
                       Color.FromArgb(Enabled ? 70 : 25, 255, 255, 255), Color.FromArgb(0, 255, 255, 255),
                       LinearGradientMode.Vertical)) {
                g.FillRectangle(highlight,
                    b.Left + slant, b.Top + inset, b.Width - slant * 2, b.Height / 2f - inset);
            }
            // Each gem sits 0.75 slant in from a side point, inside the rim.
            Theme.Gem(g, new PointF(b.Left + slant * 0.75f, b.Top + b.Height / 2f), 5.5f);
            Theme.Gem(g, new PointF(b.Right - slant * 0.75f, b.Top + b.Height / 2f), 5.5f);

            Color textColor = Enabled
                ? (Hover ? Color.White : Theme.GoldBright) : Theme.TextDim;
            // 22 pt comes out at about 29.3 px, with 7 px between letters.
            using (var font = Theme.DisplayFont(22f, FontStyle.Bold))
                Theme.SpacedText(g, Text, font, textColor, PressedOffset(b), 7f);
        }

        /// <summary>Small square close/minimize and arrow buttons.</summary>
        private void DrawWindowButton(Graphics g) {
            var b = Bounds;
            // Hover turns Close red and the other kinds bronze; this style does not check Enabled.
            using (var fill = new SolidBrush(Hover
                       ? (Kind == UiButtonKind.Close
                           ? Color.FromArgb(230, 120, 20, 16)
                           : Color.FromArgb(230, 70, 50, 24))
                       : Color.FromArgb(200, 12, 9, 6)))
                g.FillRectangle(fill, b);
            Theme.GoldLine(g, b, 1.2f);
            using (var pen = new Pen(Hover ? Theme.GoldBright : Theme.Gold, 1.6f)) {
                // Glyphs are drawn around the centre: a 10-px cross for Close, a triangle for the
                // arrows, and a 12-px bar 4 px below centre for Minimize.
                float cx = b.X + b.Width / 2f, cy = b.Y + b.Height / 2f;
                if (Kind == UiButtonKind.Close) {
                    g.DrawLine(pen, cx - 5, cy - 5, cx + 5, cy + 5);
                    g.DrawLine(pen, cx - 5, cy + 5, cx + 5, cy - 5);
                } else if (Kind == UiButtonKind.Previous || Kind == UiButtonKind.Next) {
                    // dir mirrors the triangle's x offsets so that Next points right and Previous
                    // points left.
                    int dir = Kind == UiButtonKind.Next ? 1 : -1;
                    using (var fill = new SolidBrush(Hover ? Theme.GoldBright : Theme.Gold)) {
                        g.FillPolygon(fill, new[] {
                            new PointF(cx - dir * 4, cy - 6),
                            new PointF(cx + dir * 5, cy),
                            new PointF(cx - dir * 4, cy + 6)
                        });
                    }
                } else {
                    g.DrawLine(pen, cx - 6, cy + 4, cx + 6, cy + 4);
                }
            }
        }

        /// <summary>Pill toggle with a sliding knob.</summary>
        private void DrawToggle(Graphics g) {
            var b = Bounds;
            // A radius of half the height gives fully semicircular ends.
            using (var path = Rounded(b, b.Height / 2f)) {
                bool on = Checked;
                using (var fill = new LinearGradientBrush(b,
                           on ? Color.FromArgb(150, 26, 18) : Color.FromArgb(34, 26, 18),
                           on ? Color.FromArgb(80, 8, 6) : Color.FromArgb(14, 10, 7),
                           LinearGradientMode.Vertical))
                    g.FillPath(fill, path);
                using (var gold = Theme.GoldBrush(b))
                using (var pen = new Pen(gold, Hover ? 2f : 1.5f))
                    g.DrawPath(pen, path);
                // The knob is inset 4 px all round. On a toggle 24 px high and 60 px wide it is 16
                // px across, sitting at X+4 when off and X+40 when on.
                int knob = b.Height - 8;
                int x = on ? b.Right - knob - 4 : b.X + 4;
                using (var knobBrush = Theme.GoldBrush(
                           new RectangleF(x, b.Y + 4, knob, knob)))
                    g.FillEllipse(knobBrush, x, b.Y + 4, knob, knob);
                using (var font = Theme.DisplayFont(7.5f)) {
                    // The label takes the side the knob has left empty: the left part when on, the
                    // right part when off.
                    var labelArea = new RectangleF(
                        on ? b.X + 6 : b.X + knob + 4,
                        b.Y, b.Width - knob - 10, b.Height);
                    Theme.SpacedText(g, on ? "SÍ" : "NO", font,
                        on ? Theme.GoldBright : Theme.TextDim, labelArea, 1.5f, false);
                }
            }
        }

        /// <summary>Pill outline with semicircular ends.</summary>
        private static GraphicsPath Rounded(Rectangle r, float radius) {
            // The left arc sweeps 180 degrees from bottom to top and the right arc from top to
            // bottom. The path joins the arcs with the top edge, and CloseFigure adds the bottom
            // edge.
            float diameter = radius * 2f;
            var path = new GraphicsPath();
            path.AddArc(r.X, r.Y, diameter, diameter, 90f, 180f);
            path.AddArc(r.Right - diameter, r.Y, diameter, diameter, 270f, 180f);
            path.CloseFigure();
            return path;
        }

        private RectangleF PressedOffset(Rectangle r) {
            // Text moves 1 px down and right only while the button is pressed and still under the
            // cursor, so dragging off puts it back.
            if (!Pressed || !Hover) return r;
            return new RectangleF(r.X + 1, r.Y + 1, r.Width, r.Height);
        }
    }
}
