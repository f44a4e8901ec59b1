/*
 * Stand-in for the host (Grasshopper): the standard canvas face of a component. Layout puts a column of input
 * names, a 40-pixel body with the 24-pixel icon and a column of output names side by side from the pivot, one
 * 20-pixel row a parameter (rows spread over the height). Render, in the Objects channel, draws the capsule of that standard
 * face in the implied palette (areas a subclass adds to Bounds stay uncovered, so what it draws there shows
 * whichever channel it draws in), the parameter names, the icon (or the nickname when there is none) and the
 * component's Message under the whole Bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>The standard attributes of a component.</summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        private const float ParamHeight = 20f;
        private const float BodyWidth = 40f;
        private const float IconSize = 24f;

        private static Graphics _measure;

        private RectangleF _face;
        private RectangleF _body;
        private readonly List<RectangleF> _inputRows = new List<RectangleF>();
        private readonly List<RectangleF> _outputRows = new List<RectangleF>();

        /// <summary>Attributes of <paramref name="component"/>.</summary>
        public GH_ComponentAttributes(IGH_Component component) : base(component) { }

        protected override void Layout()
        {
            List<IGH_Param> inputs = Owner.Params.Input, outputs = Owner.Params.Output;
            float inWidth = ColumnWidth(inputs), outWidth = ColumnWidth(outputs);
            float height = Math.Max(Math.Max(inputs.Count, outputs.Count), 2) * ParamHeight;
            float x = Pivot.X, y = Pivot.Y;

            _body = new RectangleF(x + inWidth, y, BodyWidth, height);
            Rows(_inputRows, x, y, inWidth, height, inputs.Count);
            Rows(_outputRows, _body.Right, y, outWidth, height, outputs.Count);
            _face = new RectangleF(x, y, inWidth + BodyWidth + outWidth, height);
            Bounds = _face;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;

            GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Owner);
            bool hidden = Owner is IGH_PreviewObject preview && preview.Hidden;
            using (GH_Capsule capsule = GH_Capsule.CreateCapsule(_face, palette, 3, 0))
                capsule.Render(graphics, Selected, Owner.Locked, hidden);

            Color text = GH_CapsuleRenderEngine.Colours(palette).Text;
            using (var brush = new SolidBrush(text))
            using (var pen = new Pen(Color.FromArgb(100, text)))
            using (var left = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
            using (var right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            using (var centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                for (int i = 0; i < _inputRows.Count; i++)
                    graphics.DrawString(Owner.Params.Input[i].NickName, GH_FontServer.Standard, brush, Inset(_inputRows[i]), left);
                for (int i = 0; i < _outputRows.Count; i++)
                    graphics.DrawString(Owner.Params.Output[i].NickName, GH_FontServer.Standard, brush, Inset(_outputRows[i]), right);
                graphics.DrawLine(pen, _body.Left, _body.Top + 2, _body.Left, _body.Bottom - 2);
                graphics.DrawLine(pen, _body.Right, _body.Top + 2, _body.Right, _body.Bottom - 2);

                Bitmap icon = (Owner as GH_DocumentObject)?.Icon_24x24;
                var iconBox = new RectangleF(_body.X + (BodyWidth - IconSize) / 2, _body.Y + (_body.Height - IconSize) / 2, IconSize, IconSize);
                if (icon != null) graphics.DrawImage(icon, iconBox);
                else graphics.DrawString(Owner.NickName, GH_FontServer.Small, brush, _body, centre);

                if (!string.IsNullOrEmpty(Owner.Message))
                {
                    var below = new RectangleF(Bounds.X, Bounds.Bottom + 1, Bounds.Width, 14);
                    using (var black = new SolidBrush(Color.Black))
                        graphics.DrawString(Owner.Message, GH_FontServer.Small, black, below, centre);
                }
            }
        }

        private static RectangleF Inset(RectangleF row) => RectangleF.Inflate(row, -4, 0);

        private static float ColumnWidth(List<IGH_Param> parameters)
        {
            if (parameters.Count == 0) return 6f;
            if (_measure == null) _measure = Graphics.FromImage(new Bitmap(1, 1));
            float width = 0;
            foreach (IGH_Param p in parameters)
                width = Math.Max(width, _measure.MeasureString(p.NickName ?? "", GH_FontServer.Standard).Width);
            return (float)Math.Ceiling(width) + 12f;
        }

        private static void Rows(List<RectangleF> rows, float x, float y, float width, float height, int count)
        {
            rows.Clear();
            for (int i = 0; i < count; i++)
                rows.Add(new RectangleF(x, y + i * height / count, width, height / count));
        }
    }
}
