/*
 * Extends the standard component drawing with a strip of three radio buttons below the body for
 * choosing the truss mode. Layout grows the bounds and computes the strip and button rectangles.
 * Render draws them from those rectangles and the owner's current Mode, and RespondToMouseDown
 * tests clicks against the same rectangles and calls SetMode on the owner. Layout must therefore
 * run before drawing or hit tests use the rectangles, and the owner's SetMode starts the recompute
 * that then shows the new mode.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using FEMurGH.Params;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace FEMurGH.Components.Elements;

public class TrussElementAttributes : GH_ComponentAttributes
{
    private const float RADIO_SIZE = 9.0f;
    private const float UI_HEIGHT = 28.0f;
    private const float MARGIN_TOP = 2.0f; // top has grip so only 2px needed
    private const float MARGIN_HORIZONTAL = 5.0f;

    private RectangleF uiArea;
    private RectangleF normalRadio;
    private RectangleF tensionRadio;
    private RectangleF compressionRadio;

    /// <summary>
    /// The constructor only accepts a TrussElement, so this cast yields the owning component for
    /// reading and setting the mode.
    /// </summary>
    private TrussElement Cmp => Owner as TrussElement;

    public TrussElementAttributes(TrussElement owner)
        : base(owner) { }

    protected override void Layout()
    {
        base.Layout();

        // 親クラスでレイアウトした矩形を取ってくる
        RectangleF rec0 = GH_Convert.ToRectangle(Bounds);

        // The base layout fixes the normal body size first. Adding UI_HEIGHT afterwards makes room
        // for the strip, and the old bottom edge becomes the strip's top reference.
        rec0.Height += UI_HEIGHT;
        Bounds = rec0;

        float uiTop = rec0.Bottom - UI_HEIGHT + MARGIN_TOP;

        // Radio buttonにちょっとした余白を持たせる
        uiArea = new RectangleF(
            rec0.Left + MARGIN_HORIZONTAL - 3.0f,
            uiTop,
            rec0.Width - 4,
            UI_HEIGHT - 4.0f
        );

        // The strip is split into three equal columns and each 9-unit radio is centred in its
        // column. With a strip 96 wide, a column is 32, so a radio starts 11.5 into its column.
        float radioWidth = uiArea.Width / 3.0f;
        float radioY = uiArea.Top + 3.0f;
        normalRadio = new RectangleF(
            uiArea.Left + radioWidth * 0 + (radioWidth - RADIO_SIZE) / 2,
            radioY,
            RADIO_SIZE,
            RADIO_SIZE
        );
        tensionRadio = new RectangleF(
            uiArea.Left + radioWidth * 1 + (radioWidth - RADIO_SIZE) / 2,
            radioY,
            RADIO_SIZE,
            RADIO_SIZE
        );
        compressionRadio = new RectangleF(
            uiArea.Left + radioWidth * 2 + (radioWidth - RADIO_SIZE) / 2,
            radioY,
            RADIO_SIZE,
            RADIO_SIZE
        );
    }

    protected override void Render(
        GH_Canvas canvas,
        Graphics graphics,
        GH_CanvasChannel channel
    )
    {
        base.Render(canvas, graphics, channel);

        // The extra UI is drawn only during the Objects pass, so it is painted once per redraw
        // rather than once for every channel.
        if (channel != GH_CanvasChannel.Objects)
            return;

        RenderUI(graphics);
    }

    private void RenderUI(Graphics graphics)
    {
        graphics.SmoothingMode = SmoothingMode.AntiAlias;

        // A transparent rounded capsule frames the strip and is shaded from the component's
        // selection and lock state; it is disposed right after use.
        GH_Capsule uiCapsule = GH_Capsule.CreateCapsule(
            uiArea,
            GH_Palette.Transparent,
            2,
            5
        );
        uiCapsule.Render(graphics, Selected, Owner.Locked, false);
        uiCapsule.Dispose();

        Font smallFont = GH_FontServer.Small;
        using (var blackBrush = new SolidBrush(Color.Black))
        {
            using var stringFormat = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Near,
            };

            float radioWidth = uiArea.Width / 3.0f;
            // Labels sit 1 unit under the radios and are centred on each column's midpoint (0.5,
            // 1.5 and 2.5 column widths from the strip's left), which matches the radio centres.
            float textY = normalRadio.Bottom + 1;

            DrawRadioButton(graphics, normalRadio, Cmp.Mode == TrussMode.Normal);
            DrawRadioButton(
                graphics,
                tensionRadio,
                Cmp.Mode == TrussMode.TensionOnly
            );
            DrawRadioButton(
                graphics,
                compressionRadio,
                Cmp.Mode == TrussMode.CompressionOnly
            );

            float textX1 = uiArea.Left + radioWidth * 0.5f;
            float textX2 = uiArea.Left + radioWidth * 1.5f;
            float textX3 = uiArea.Left + radioWidth * 2.5f;

            graphics.DrawString(
                "Normal",
                smallFont,
                blackBrush,
                textX1,
                textY,
                stringFormat
            );
            graphics.DrawString(
                "Tension",
                smallFont,
                blackBrush,
                textX2,
                textY,
                stringFormat
            );
            graphics.DrawString(
                "Compress",
                smallFont,
                blackBrush,
                textX3,
                textY,
                stringFormat
            );
        }

        // Restores the default smoothing so later drawing on the same Graphics is not left
        // anti-aliased.
        graphics.SmoothingMode = SmoothingMode.Default;
    }

    private static void DrawRadioButton(
        Graphics graphics,
        RectangleF rect,
        bool selected
    )
    {
        using (var pen = new Pen(Color.Black, 1.0f))
        {
            graphics.DrawEllipse(pen, rect);
        }

        if (selected)
        {
            // Inset by 2 on every side, so a 9-unit radio gets a filled 5-unit dot when selected.
            var innerRect = new RectangleF(
                rect.X + 2,
                rect.Y + 2,
                rect.Width - 4,
                rect.Height - 4
            );
            using (var blackBrush = new SolidBrush(Color.Black))
            {
                graphics.FillEllipse(blackBrush, innerRect);
            }
        }
    }

    public override GH_ObjectResponse RespondToMouseDown(
        GH_Canvas sender,
        GH_CanvasMouseEvent e
    )
    {
        // Only a left click on one of the radios is consumed. Returning Handled stops the canvas
        // from also treating the click as a selection or drag, and any other click goes to the
        // base behaviour.
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            if (HitTest(normalRadio, e.CanvasLocation))
            {
                Cmp.SetMode(TrussMode.Normal);
                return GH_ObjectResponse.Handled;
            }
            if (HitTest(tensionRadio, e.CanvasLocation))
            {
                Cmp.SetMode(TrussMode.TensionOnly);
                return GH_ObjectResponse.Handled;
            }
            if (HitTest(compressionRadio, e.CanvasLocation))
            {
                Cmp.SetMode(TrussMode.CompressionOnly);
                return GH_ObjectResponse.Handled;
            }
        }

        return base.RespondToMouseDown(sender, e);
    }

    private static bool HitTest(RectangleF rect, PointF point)
    {
        // The target grows by 4 on each side, so a 9-unit radio accepts clicks in a 17-unit
        // square; the buttons are tested in order and the first hit wins.
        var expandedRect = new RectangleF(
            rect.X - 4,
            rect.Y - 4,
            rect.Width + 8,
            rect.Height + 8
        );
        return expandedRect.Contains(point);
    }
}
