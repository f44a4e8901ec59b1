using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace FEMurGH.Common.UI
{
    // Drawing and popout helpers shared by every component with an animation strip,
    // so they all look and behave alike. Only used while the Grasshopper canvas is
    // drawing (or being clicked), so canvas-UI classes here are safe to reference.
    internal static class AnimationControls
    {
        public static void DrawPlayPauseButton(Graphics graphics, RectangleF rect, bool isPlaying, Color color)
        {
            if (rect.IsEmpty) return;
            SmoothingMode old = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                using (Pen rim = new Pen(color, 1.2f))
                    graphics.DrawEllipse(rim, rect);

                using (SolidBrush fill = new SolidBrush(color))
                {
                    float py = rect.Y + rect.Height * 0.28f, pb = rect.Bottom - rect.Height * 0.28f;
                    if (isPlaying)
                    {
                        float barW = rect.Width * 0.14f, barG = rect.Width * 0.08f;
                        float cx = rect.X + rect.Width / 2f;
                        graphics.FillRectangle(fill, cx - barG - barW, py, barW, pb - py);
                        graphics.FillRectangle(fill, cx + barG, py, barW, pb - py);
                    }
                    else
                    {
                        float left = rect.X + rect.Width * 0.34f, right = rect.Right - rect.Width * 0.26f;
                        graphics.FillPolygon(fill, new[]
                        {
                            new PointF(left, py),
                            new PointF(right, (py + pb) / 2f),
                            new PointF(left, pb)
                        });
                    }
                }
            }
            finally
            {
                graphics.SmoothingMode = old;
            }
        }

        // Draws only (no mouse handling): the read-only "x{speed}" label shown
        // on the canvas instead of an always-visible input box.
        public static void DrawSpeedText(Graphics graphics, RectangleF rect, double speed, Color textColor)
        {
            if (rect.IsEmpty) return;
            string text = "x" + speed.ToString("0.0");
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
            using (SolidBrush brush = new SolidBrush(textColor))
                graphics.DrawString(text, GH_FontServer.Small, brush, rect, format);
        }

        // A small dropdown with a fixed-width textbox shown below the clicked label;
        // its text is selected so replacing the value is one keystroke. Commits on
        // Enter/click-away, closes without committing on Escape.
        public static void ShowSpeedInput(RectangleF anchor, double currentSpeed, Action<double> setSpeed)
        {
            ToolStripDropDown menu = new ToolStripDropDown { AutoClose = true };
            ToolStripTextBox textBox = new ToolStripTextBox { AutoSize = false, Width = 60, Text = currentSpeed.ToString("0.######") };
            // Commit at most once no matter how many paths fire (Enter, the Closed
            // handler, or any future one) so the solution is never expired twice.
            bool committed = false;
            Action commit = () =>
            {
                if (committed) return;
                committed = true;
                if (double.TryParse(textBox.Text.Trim(), out double parsed))
                {
                    setSpeed(parsed);
                    Instances.ActiveCanvas?.Refresh();
                }
            };
            textBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) { commit(); menu.Close(); return; }
                if (e.KeyCode == Keys.Escape) { committed = true; menu.Close(); }
            };
            menu.Closed += (s, e) =>
            {
                commit();
                menu.BeginInvoke((Action)menu.Dispose);
            };
            menu.Items.Add(textBox);
            ShowMenuAt(menu, anchor);
            if (!menu.Visible) { menu.Dispose(); return; }
            textBox.Focus();
            textBox.SelectAll();
        }

        // Top-left of the menu lands under the bottom-left of the anchor (in canvas
        // coords), converted to screen coords.
        private static void ShowMenuAt(ToolStripDropDown menu, RectangleF anchor)
        {
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas == null) return;
            PointF point = new PointF(anchor.Left, anchor.Bottom);
            PointF view = canvas.Viewport.ProjectPoint(point);
            Point screen = canvas.PointToScreen(Point.Round(view));
            menu.Show(screen);
        }
    }
}
