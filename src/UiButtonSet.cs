/*
 * Owns a list of UiButtons, turns the owner control's mouse events into hover, press and click
 * changes on them, and draws them on request. Mouse points are divided by scale into layout units
 * before hit-testing, and repaint areas are multiplied back into control pixels. A click fires
 * only for an enabled button that was pressed and then released inside its bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MuLauncher {
    internal sealed class UiButtonSet {
        private readonly Control owner;
        private readonly float scale;
        private readonly List<UiButton> buttons = new List<UiButton>();

        public UiButtonSet(Control owner, float scale) {
            this.owner = owner;
            this.scale = scale;
            owner.MouseMove += (s, e) => OnMove(ToLayout(e.Location));
            // Leaving the control is treated as a move to (-1,-1), off the layout, which clears
            // hover.
            owner.MouseLeave += (s, e) => OnMove(new Point(-1, -1));
            owner.MouseDown += (s, e) => OnDown(e.Button, ToLayout(e.Location));
            owner.MouseUp += (s, e) => OnUp(ToLayout(e.Location));
        }

        public UiButton Add(UiButton button) {
            buttons.Add(button);
            return button;
        }

        public void Draw(Graphics g) {
            foreach (var b in buttons) b.Draw(g);
        }

        public bool HitsButton(Point p) {
            return buttons.Exists(b => b.Bounds.Contains(p));
        }

        private void OnMove(Point p) {
            bool overButton = false;
            foreach (var b in buttons) {
                bool hover = b.Bounds.Contains(p);
                // The hand cursor appears only over an enabled button, although disabled buttons
                // still get Hover.
                overButton |= hover && b.Enabled;
                if (hover != b.Hover) {
                    b.Hover = hover;
                    // Inflated by 40 and 30 so the repaint includes the Play glow drawn outside
                    // the bounds.
                    Invalidate(Rectangle.Inflate(b.Bounds, 40, 30));
                }
            }
            owner.Cursor = overButton ? Cursors.Hand : Cursors.Default;
        }

        private void OnDown(MouseButtons mouseButton, Point p) {
            if (mouseButton != MouseButtons.Left) return;
            foreach (var b in buttons) {
                if (!b.Enabled) continue;
                if (b.Bounds.Contains(p)) {
                    b.Pressed = true;
                    Invalidate(b.Bounds);
                }
            }
        }

        private void OnUp(Point p) {
            foreach (var b in buttons) {
                if (b.Pressed) {
                    b.Pressed = false;
                    Invalidate(b.Bounds);
                    // Fires only if the release lands inside the same button that was pressed.
                    if (b.Enabled && b.Bounds.Contains(p)) b.Click?.Invoke();
                }
            }
        }

        private Point ToLayout(Point p) {
            // Division truncates: at scale 1.5, pixel (301, 150) maps to (200, 100).
            return new Point((int)(p.X / scale), (int)(p.Y / scale));
        }

        private void Invalidate(Rectangle layout) {
            // 2 px of padding on each side covers antialiased edges and pixels lost to truncation.
            owner.Invalidate(new Rectangle(
                (int)(layout.X * scale) - 2, (int)(layout.Y * scale) - 2,
                (int)(layout.Width * scale) + 4, (int)(layout.Height * scale) + 4));
        }
    }
}
