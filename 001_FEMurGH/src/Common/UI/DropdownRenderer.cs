/*
 * Draws the closed drop-down box of the result views' unit pickers (force and length unit): a
 * rounded capsule in the owner's palette, the current choice as text at the left and a small
 * downward triangle at the right. Clicking the box and showing the menu is the attributes' job.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace FEMurGH.Common.UI
{
    /// <summary>
    /// Canvas drawing of a drop-down box.
    /// </summary>
    public static class DropdownRenderer
    {
        /// <summary>Width reserved at the right for the arrow.</summary>
        private const float ArrowAreaWidth = 12f;

        /// <summary>Half the width of the arrow triangle.</summary>
        private const float ArrowHalfWidth = 3f;

        /// <summary>Left padding of the text.</summary>
        private const float TextPadding = 3f;

        /// <summary>
        /// Draws the box in <paramref name="bounds"/> showing <paramref name="text"/>. The capsule
        /// takes the palette of <paramref name="owner"/> (normal, hidden, locked ...) and its
        /// selection; <paramref name="radius"/> is its corner radius. An empty box draws nothing.
        /// </summary>
        public static void DrawDropdown(Graphics graphics, RectangleF bounds, string text, GH_Component owner, bool selected, float radius)
        {
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0) return;

            GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(owner);
            GH_Capsule capsule = GH_Capsule.CreateCapsule(bounds, palette, (int)radius, 0);
            capsule.Render(graphics, selected, owner.Locked, owner.Hidden);
            capsule.Dispose();

            var textBounds = new RectangleF(bounds.X + TextPadding, bounds.Y,
                bounds.Width - TextPadding - ArrowAreaWidth, bounds.Height);
            using var format = new StringFormat
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center,
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            };
            using (var brush = new SolidBrush(Color.Black))
            {
                graphics.DrawString(text ?? string.Empty, GH_FontServer.Small, brush, textBounds, format);
            }

            float cx = bounds.Right - ArrowAreaWidth / 2f;
            float cy = bounds.Y + bounds.Height / 2f;
            var arrow = new[]
            {
                new PointF(cx - ArrowHalfWidth, cy - ArrowHalfWidth / 2f),
                new PointF(cx + ArrowHalfWidth, cy - ArrowHalfWidth / 2f),
                new PointF(cx, cy + ArrowHalfWidth / 2f)
            };
            SmoothingMode oldSmoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var brush = new SolidBrush(Color.Black))
            {
                graphics.FillPolygon(brush, arrow);
            }
            graphics.SmoothingMode = oldSmoothing;
        }
    }
}
