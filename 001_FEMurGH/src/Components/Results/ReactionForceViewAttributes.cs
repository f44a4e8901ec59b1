/*
 * Adds two collapsible panels below a Grasshopper component's normal body and handles their
 * drawing and mouse input. One panel holds six toggles for reaction components plus force and
 * length unit dropdowns; the other holds value sliders and an auto-scale checkbox. Layout grows
 * the component's bounds and computes every rectangle. Render draws from those rectangles, and the
 * mouse handlers hit-test the same ones, so Layout must run again whenever a panel opens or
 * closes. All persistent state (toggles, units, expansion flags, slider values and slider ranges)
 * lives on the owning component and is read and written through Cmp.
 */
namespace FEMurGH.Components.Results;

using FEMur.Common.Units;
using FEMurGH.Common.UI;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public class ReactionForceViewAttributes : GH_ComponentAttributes
{
    public ReactionForceViewAttributes(ReactionForceView owner) : base(owner) { }

    /// <summary>
    /// The constructor only accepts a ReactionForceView, so this cast reaches the component that
    /// owns all the state these attributes draw and edit.
    /// </summary>
    private ReactionForceView Cmp => Owner as ReactionForceView;

    // ---- Color constants ----
    private static readonly Color CONTROL_FILL_COLOR = Color.FromArgb(80, 80, 80);
    private static readonly Color TEXT_COLOR = Color.Black;
    private static readonly Color TAB_TEXT_COLOR = Color.White;
    private static readonly Color SLIDER_TRACK_COLOR = Color.FromArgb(120, 120, 120);
    private static readonly Color SLIDER_TEXT_COLOR = Color.FromArgb(60, 60, 60);
    private static readonly Color SLIDER_HANDLE_OUTLINE_COLOR = Color.Black;
    private static readonly Font SLIDER_VALUE_FONT =
        new Font(GH_FontServer.Standard.FontFamily, 7, FontStyle.Italic);

    // ---- Layout Constants ----
    private const float COMPONENT_MARGIN_HORIZONTAL = 2;
    private const float TAB_HEIGHT = 14;
    private const float SECTION_GAP = 4;
    private const float BOTTOM_PADDING = 3;
    private const float MENU_LEFT_MARGIN = 8;
    private const float CONTROL_SIZE = 10;
    private const float CONTROL_RIGHT_MARGIN = 15;
    private const float CONTROL_FILL_MARGIN = 2;
    private const float LINE_HEIGHT_NORMAL = 15;

    // Radio group
    private const int RADIO_COUNT = 6;
    private const float RADIO_SIZE = 10;
    private const float RADIO_SPACING = 26;
    private const float LABEL_HEIGHT = 12;

    // Unit dropdowns
    private const float UNIT_DROPDOWN_HEIGHT = 16;
    private const float UNIT_SPACING = 2;

    // Slider (Display Settings)
    private const float SLIDER_LABEL_WIDTH = 50;
    private const float SLIDER_RIGHT_MARGIN = 4;
    private const float SLIDER_HANDLE_RADIUS = 3;
    private const float SLIDER_TRACK_WEIGHT = 1;

    // ---- Computed heights ----
    private float REACTION_CONTENT_HEIGHT => 45f;
    private float DISPLAY_SETTINGS_CONTENT_HEIGHT => 60f;

    // ---- Dropdown bounds ----
    private RectangleF _forceUnitDropdownBounds;
    private RectangleF _lengthUnitDropdownBounds;

    // ---- Areas ----
    private RectangleF reactionsArea;
    private RectangleF displaySettingsArea;
    private RectangleF reactionGroupArea;

    // ---- Radio button rects ----
    private RectangleF fxRadio, fyRadio, fzRadio, mxRadio, myRadio, mzRadio;

    // ---- Display settings ----
    private RectangleF displayGroupArea;
    private RectangleF autoScaleCheckBox;

    // ---- Sliders ----
    private class SliderSpec
    {
        public string Label;
        public double Min, Max;
        public int Decimals;
        public bool AffectsGeometry;
        public Func<double> Get;
        public Action<double> Set;
        public RectangleF Track;
    }
    private readonly List<SliderSpec> _sliders = new();
    /// <summary>
    /// Set when a mouse-down lands on a slider and kept through the drag. It is cleared on mouse-up
    /// and before the settings dialog opens.
    /// </summary>
    private SliderSpec _activeSlider;

    /// <summary>
    /// Min, Max and Decimals come from the owner's SliderConfigs, looked up by label with the given
    /// defaults. A range saved through the settings dialog therefore replaces the defaults the next
    /// time Layout rebuilds the sliders.
    /// </summary>
    private SliderSpec MakeSlider(string label, double defMin, double defMax, int defDecimals,
        bool affectsGeometry, Func<double> get, Action<double> set, RectangleF track)
    {
        var cfg = FEMurGH.Common.Settings.SliderConfigStore.GetOrDefault(
            Cmp.SliderConfigs, label, defMin, defMax, defDecimals);
        return new SliderSpec
        {
            Label = label,
            Min = cfg.Min,
            Max = cfg.Max,
            Decimals = cfg.Decimals,
            AffectsGeometry = affectsGeometry,
            Get = get,
            Set = set,
            Track = track
        };
    }

    /// <summary>
    /// base.Layout sizes the standard body first. Its bottom becomes the top of the extra panels.
    /// Example: both tabs expanded add 14+4+4+45+14+4+4+60+3 = 152; both collapsed add 14+4+14+4+3
    /// = 39.
    /// </summary>
    protected override void Layout()
    {
        base.Layout();
        RectangleF bounds = GH_Convert.ToRectangle(Bounds);
        float desired = bounds.Bottom;

        float totalHeight = TAB_HEIGHT + SECTION_GAP;
        if (Cmp.IsReactionForceTabExpanded)
            totalHeight += SECTION_GAP + REACTION_CONTENT_HEIGHT;
        totalHeight += TAB_HEIGHT + SECTION_GAP;
        if (Cmp.IsDisplaySettingsTabExpanded)
            totalHeight += SECTION_GAP + DISPLAY_SETTINGS_CONTENT_HEIGHT;
        totalHeight += BOTTOM_PADDING;

        bounds.Height += totalHeight;
        Bounds = bounds;

        float x = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
        float width = bounds.Width - 2 * COMPONENT_MARGIN_HORIZONTAL;
        float y = desired;
        // Sliders are rebuilt only when display settings are expanded. While that tab is collapsed
        // the list stays empty, so slider hit tests and double-clicks find nothing.
        _sliders.Clear();

        y += SECTION_GAP;
        reactionsArea = new RectangleF(x, y, width, TAB_HEIGHT);
        y += TAB_HEIGHT;

        if (Cmp.IsReactionForceTabExpanded)
        {
            y += SECTION_GAP;
            y = LayoutReactionContent(bounds, y);
        }
        else
        {
            // Emptying the rectangles keeps clicks inside the collapsed region from toggling
            // values that are not drawn.
            ClearReactionRects();
        }

        y += SECTION_GAP;
        displaySettingsArea = new RectangleF(x, y, width, TAB_HEIGHT);
        y += TAB_HEIGHT;

        if (Cmp.IsDisplaySettingsTabExpanded)
        {
            y += SECTION_GAP;
            y = LayoutDisplaySettingsContent(bounds, y);
        }
        else
        {
            displayGroupArea = RectangleF.Empty;
            autoScaleCheckBox = RectangleF.Empty;
        }
    }

    private float LayoutReactionContent(RectangleF bounds, float startY)
    {
        float x = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
        float width = bounds.Width - 2 * COMPONENT_MARGIN_HORIZONTAL;

        float labelTop = startY + LABEL_HEIGHT;
        // The six radios span 26*5+10 = 140 units and are centred in the available width. For
        // width 160 the group starts 10 units in from x.
        float groupWidth = RADIO_SPACING * (RADIO_COUNT - 1) + RADIO_SIZE;
        float groupStartX = x + (width - groupWidth) / 2f;

        fxRadio = new RectangleF(groupStartX, labelTop, RADIO_SIZE, RADIO_SIZE);
        fyRadio = new RectangleF(groupStartX + RADIO_SPACING, labelTop, RADIO_SIZE, RADIO_SIZE);
        fzRadio = new RectangleF(groupStartX + 2 * RADIO_SPACING, labelTop, RADIO_SIZE, RADIO_SIZE);
        mxRadio = new RectangleF(groupStartX + 3 * RADIO_SPACING, labelTop, RADIO_SIZE, RADIO_SIZE);
        myRadio = new RectangleF(groupStartX + 4 * RADIO_SPACING, labelTop, RADIO_SIZE, RADIO_SIZE);
        mzRadio = new RectangleF(groupStartX + 5 * RADIO_SPACING, labelTop, RADIO_SIZE, RADIO_SIZE);

        // The group capsule starts 2 above startY and covers the label row and the radio row, but
        // not the dropdowns.
        reactionGroupArea = new RectangleF(x, startY - 2, width, LABEL_HEIGHT + LINE_HEIGHT_NORMAL + 2);

        float dropdownY = startY + LABEL_HEIGHT + LINE_HEIGHT_NORMAL + 2;
        // Each dropdown gets half the width minus 1, leaving a 2-unit gap between the force and
        // length dropdowns.
        float halfWidth = width / 2 - 1;
        _forceUnitDropdownBounds = new RectangleF(x, dropdownY, halfWidth, UNIT_DROPDOWN_HEIGHT);
        _lengthUnitDropdownBounds = new RectangleF(x + halfWidth + 2, dropdownY, halfWidth, UNIT_DROPDOWN_HEIGHT);

        return startY + REACTION_CONTENT_HEIGHT;
    }

    private float LayoutDisplaySettingsContent(RectangleF bounds, float startY)
    {
        float x = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
        float width = bounds.Width - 2 * COMPONENT_MARGIN_HORIZONTAL;

        // Labels sit at the left margin and the track starts 50 units to the right of them.
        // Example: bounds from 0 to 100 give a track from 58 to 94, 36 wide. The width never drops
        // below 20, which also keeps UpdateSliderFromMouse from dividing by zero.
        float sliderLabelX = bounds.Left + MENU_LEFT_MARGIN;
        float sliderTrackLeft = sliderLabelX + SLIDER_LABEL_WIDTH;
        float sliderTrackRight = bounds.Right - CONTROL_FILL_MARGIN - SLIDER_RIGHT_MARGIN;
        float sliderTrackWidth = Math.Max(20, sliderTrackRight - sliderTrackLeft);

        float controlX = bounds.Right - CONTROL_RIGHT_MARGIN;

        float y = startY;

        _sliders.Add(MakeSlider("TextSize", 1, 50, 0, false,
            () => Cmp.TextSize,
            v => Cmp.TextSize = v,
            new RectangleF(sliderTrackLeft, y, sliderTrackWidth, LINE_HEIGHT_NORMAL)));
        y += LINE_HEIGHT_NORMAL;

        // The slider works in doubles, but the owner property is an integer. The value is clamped
        // at 0 and rounded before it is stored.
        _sliders.Add(MakeSlider("Decimals", 0, 8, 0, false,
            () => Cmp.DisplayDecimals,
            v => Cmp.DisplayDecimals = (int)Math.Round(Math.Max(0, v)),
            new RectangleF(sliderTrackLeft, y, sliderTrackWidth, LINE_HEIGHT_NORMAL)));
        y += LINE_HEIGHT_NORMAL;

        // The checkbox takes its own row between the Decimals and Scale sliders, 15 units in from
        // the right edge.
        autoScaleCheckBox = CreateControlRect(controlX, y);
        y += LINE_HEIGHT_NORMAL;

        // Scale is the only slider with AffectsGeometry set, so releasing it recomputes the
        // solution. A value of zero or less is replaced with 1.0.
        _sliders.Add(MakeSlider("Scale", 0.1, 2.0, 2, true,
            () => Cmp.Scale,
            v => Cmp.Scale = v <= 0 ? 1.0 : v,
            new RectangleF(sliderTrackLeft, y, sliderTrackWidth, LINE_HEIGHT_NORMAL)));

        displayGroupArea = new RectangleF(x, startY - 2, width, DISPLAY_SETTINGS_CONTENT_HEIGHT + 2);

        return startY + DISPLAY_SETTINGS_CONTENT_HEIGHT;
    }

    private void ClearReactionRects()
    {
        reactionGroupArea = RectangleF.Empty;
        fxRadio = fyRadio = fzRadio = mxRadio = myRadio = mzRadio = RectangleF.Empty;
        _forceUnitDropdownBounds = _lengthUnitDropdownBounds = RectangleF.Empty;
    }

    private RectangleF CreateControlRect(float x, float y)
    {
        return new RectangleF(x, y, CONTROL_SIZE, CONTROL_SIZE);
    }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
        base.Render(canvas, graphics, channel);
        // The extra panels are drawn only on the Objects channel. The wire channel and other
        // channels get only the base rendering.
        if (channel != GH_CanvasChannel.Objects) return;

        RenderTab(graphics, reactionsArea, "Reaction Forces");
        if (Cmp.IsReactionForceTabExpanded)
            RenderReactionContent(graphics);

        RenderTab(graphics, displaySettingsArea, "DisplaySettings");
        if (Cmp.IsDisplaySettingsTabExpanded)
            RenderDisplaySettingsContent(graphics);
    }

    private void RenderTab(Graphics graphics, RectangleF area, string label)
    {
        // The capsule is disposed right after rendering because a new one is created on every
        // draw.
        var cap = GH_Capsule.CreateCapsule(area, GH_Palette.Black, 2, 4);
        cap.Render(graphics, Selected, Cmp.Locked, false);
        cap.Dispose();

        using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        using var brush = new SolidBrush(TAB_TEXT_COLOR);
        graphics.DrawString(label, GH_FontServer.StandardBold, brush, area, format);
    }

    private void RenderReactionContent(Graphics graphics)
    {
        // The implied palette follows the component's own state, such as warning or error, so the
        // group background matches the body.
        GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Cmp);
        var cap = GH_Capsule.CreateCapsule(reactionGroupArea, palette, 2, 0);
        cap.Render(graphics, Selected, Cmp.Locked, Cmp.Hidden);
        cap.Dispose();

        Font f = GH_FontServer.Small;
        // All six labels share one row 2 units below the group top.
        float rl = reactionGroupArea.Top + 2;
        using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near };
        using var brush = new SolidBrush(TEXT_COLOR);

        DrawRadioWithLabel(graphics, f, brush, format, "Fx", fxRadio, rl, Cmp.ShowFx);
        DrawRadioWithLabel(graphics, f, brush, format, "Fy", fyRadio, rl, Cmp.ShowFy);
        DrawRadioWithLabel(graphics, f, brush, format, "Fz", fzRadio, rl, Cmp.ShowFz);
        DrawRadioWithLabel(graphics, f, brush, format, "Mx", mxRadio, rl, Cmp.ShowMx);
        DrawRadioWithLabel(graphics, f, brush, format, "My", myRadio, rl, Cmp.ShowMy);
        DrawRadioWithLabel(graphics, f, brush, format, "Mz", mzRadio, rl, Cmp.ShowMz);

        // The dropdown text is the enum member name of the current unit.
        DropdownRenderer.DrawDropdown(graphics, _forceUnitDropdownBounds,
            Cmp.SelectedForceUnit.ToString(), Cmp, Selected, 4f);
        DropdownRenderer.DrawDropdown(graphics, _lengthUnitDropdownBounds,
            Cmp.SelectedLengthUnit.ToString(), Cmp, Selected, 4f);
    }

    private void DrawRadioWithLabel(Graphics graphics, Font font, SolidBrush textBrush,
        StringFormat centerFormat, string label, RectangleF radio, float labelY, bool isChecked)
    {
        // A 20-wide label box starting 5 left of a 10-wide radio centres the label over the
        // button.
        var labelRect = new RectangleF(radio.X - 5, labelY, 20, LABEL_HEIGHT);
        graphics.DrawString(label, font, textBrush, labelRect, centerFormat);
        DrawRadioButton(graphics, radio, isChecked);
    }

    private void RenderDisplaySettingsContent(Graphics graphics)
    {
        RenderGroupCapsule(graphics, displayGroupArea);

        foreach (var s in _sliders)
            DrawSlider(graphics, s);

        // The AutoScale caption is aligned with the slider labels and drawn on the checkbox's row.
        using (var brush = new SolidBrush(TEXT_COLOR))
            graphics.DrawString("AutoScale", GH_FontServer.Small, brush,
                Bounds.Left + MENU_LEFT_MARGIN, autoScaleCheckBox.Top);
        DrawCheckBox(graphics, autoScaleCheckBox, Cmp.UseAutoScale);
    }

    private void RenderGroupCapsule(Graphics graphics, RectangleF area)
    {
        GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Cmp);
        var cap = GH_Capsule.CreateCapsule(area, palette, 2, 0);
        cap.Render(graphics, Selected, Cmp.Locked, Cmp.Hidden);
        cap.Dispose();
    }

    private void DrawSlider(Graphics graphics, SliderSpec s)
    {
        RectangleF track = s.Track;
        // Example: TextSize has range 1..50. A value of 25.5 gives t = 0.5, which puts the handle
        // at the track midpoint. A range of 1e-12 or less puts the handle at the left end. Values
        // outside the range are clamped to the ends, but the printed value still shows the real
        // number.
        float midY = track.Y + track.Height / 2f;

        using (var brush = new SolidBrush(TEXT_COLOR))
            graphics.DrawString(s.Label, GH_FontServer.Small, brush,
                Bounds.Left + MENU_LEFT_MARGIN, track.Y + 2);

        // Anti-aliasing is turned on only for the track and handle, and set back to Default at the
        // end so later drawing is unaffected.
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (var pen = new Pen(SLIDER_TRACK_COLOR, SLIDER_TRACK_WEIGHT))
        {
            graphics.DrawLine(pen, track.Left, midY, track.Right, midY);
            graphics.DrawLine(pen, track.Left, midY - SLIDER_HANDLE_RADIUS, track.Left, midY + SLIDER_HANDLE_RADIUS);
            graphics.DrawLine(pen, track.Right, midY - SLIDER_HANDLE_RADIUS, track.Right, midY + SLIDER_HANDLE_RADIUS);
        }

        double range = s.Max - s.Min;
        double t = range > 1e-12 ? (s.Get() - s.Min) / range : 0.0;
        t = Math.Max(0, Math.Min(1, t));
        float handleX = track.Left + (float)t * track.Width;

        string label = FormatSliderValue(s.Get(), s.Decimals);
        using var centerFormat = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };

        // The value text is centred over the whole track. The handle is drawn afterwards, so it
        // sits on top of the text.
        using (var textBrush = new SolidBrush(SLIDER_TEXT_COLOR))
            graphics.DrawString(label, SLIDER_VALUE_FONT, textBrush, track, centerFormat);

        float r = SLIDER_HANDLE_RADIUS;
        graphics.FillEllipse(Brushes.White, handleX - r, midY - r, 2 * r, 2 * r);
        using (var pen = new Pen(SLIDER_HANDLE_OUTLINE_COLOR, 1))
            graphics.DrawEllipse(pen, handleX - r, midY - r, 2 * r, 2 * r);
        graphics.SmoothingMode = SmoothingMode.Default;
    }

    private void DrawCheckBox(Graphics graphics, RectangleF rect, bool isChecked)
    {
        graphics.FillRectangle(Brushes.White, rect);
        graphics.DrawRectangle(Pens.Black, Rectangle.Round(rect));
        if (isChecked)
        {
            // The fill is inset 2 units on each side. A 10-unit box therefore gets a 6-by-6 filled
            // square.
            var inner = new RectangleF(
                rect.X + CONTROL_FILL_MARGIN,
                rect.Y + CONTROL_FILL_MARGIN,
                rect.Width - 2 * CONTROL_FILL_MARGIN,
                rect.Height - 2 * CONTROL_FILL_MARGIN);
            using var brush = new SolidBrush(CONTROL_FILL_COLOR);
            graphics.FillRectangle(brush, inner);
        }
    }

    private void DrawRadioButton(Graphics graphics, RectangleF rect, bool isChecked)
    {
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.DrawEllipse(Pens.Black, rect);
        if (isChecked)
        {
            // This uses the same 2-unit inset as the checkbox, but fills an ellipse inside the
            // circle.
            var inner = new RectangleF(
                rect.X + CONTROL_FILL_MARGIN,
                rect.Y + CONTROL_FILL_MARGIN,
                rect.Width - 2 * CONTROL_FILL_MARGIN,
                rect.Height - 2 * CONTROL_FILL_MARGIN);
            using var brush = new SolidBrush(CONTROL_FILL_COLOR);
            graphics.FillEllipse(brush, inner);
        }
        graphics.SmoothingMode = SmoothingMode.Default;
    }

    /// <summary>
    /// Checks run in a fixed order: dropdowns, then tab headers, then radios, the checkbox, and
    /// finally sliders. The first match handles the click and later areas are not tested.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            if (Cmp.IsReactionForceTabExpanded)
            {
                if (_forceUnitDropdownBounds.Contains(e.CanvasLocation))
                {
                    ShowForceUnitMenu();
                    return GH_ObjectResponse.Handled;
                }
                if (_lengthUnitDropdownBounds.Contains(e.CanvasLocation))
                {
                    ShowLengthUnitMenu();
                    return GH_ObjectResponse.Handled;
                }
            }
            if (reactionsArea.Contains(e.CanvasLocation))
            {
                Cmp.IsReactionForceTabExpanded = !Cmp.IsReactionForceTabExpanded;
                // Layout runs at once so the bounds and every hit rectangle reflect the new
                // expansion state before the canvas repaints.
                Layout();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }
            if (displaySettingsArea.Contains(e.CanvasLocation))
            {
                Cmp.IsDisplaySettingsTabExpanded = !Cmp.IsDisplaySettingsTabExpanded;
                Layout();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            if (Cmp.IsReactionForceTabExpanded)
            {
                if (ToggleShow(fxRadio, e.CanvasLocation, () => Cmp.ShowFx, v => Cmp.ShowFx = v)) return GH_ObjectResponse.Handled;
                if (ToggleShow(fyRadio, e.CanvasLocation, () => Cmp.ShowFy, v => Cmp.ShowFy = v)) return GH_ObjectResponse.Handled;
                if (ToggleShow(fzRadio, e.CanvasLocation, () => Cmp.ShowFz, v => Cmp.ShowFz = v)) return GH_ObjectResponse.Handled;
                if (ToggleShow(mxRadio, e.CanvasLocation, () => Cmp.ShowMx, v => Cmp.ShowMx = v)) return GH_ObjectResponse.Handled;
                if (ToggleShow(myRadio, e.CanvasLocation, () => Cmp.ShowMy, v => Cmp.ShowMy = v)) return GH_ObjectResponse.Handled;
                if (ToggleShow(mzRadio, e.CanvasLocation, () => Cmp.ShowMz, v => Cmp.ShowMz = v)) return GH_ObjectResponse.Handled;
            }

            if (Cmp.IsDisplaySettingsTabExpanded)
            {
                if (autoScaleCheckBox.Contains(e.CanvasLocation))
                {
                    Cmp.UseAutoScale = !Cmp.UseAutoScale;
                    // The solution is expired so the new auto-scale choice takes effect in the
                    // component's output.
                    Cmp.ExpireSolution(true);
                    return GH_ObjectResponse.Handled;
                }
            }

            foreach (var s in _sliders)
            {
                if (SliderHitTest(s, e.CanvasLocation))
                {
                    // The slider jumps to the click position right away. Returning Capture sends
                    // the following move and up events to this object until it is released.
                    _activeSlider = s;
                    UpdateSliderFromMouse(s, e.CanvasLocation.X);
                    ApplySliderDrag(s);
                    return GH_ObjectResponse.Capture;
                }
            }
        }
        return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        // The drag continues only while the left button is held and a slider was grabbed on
        // mouse-down.
        if (_activeSlider != null && e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            UpdateSliderFromMouse(_activeSlider, e.CanvasLocation.X);
            ApplySliderDrag(_activeSlider);
            return GH_ObjectResponse.Capture;
        }
        return base.RespondToMouseMove(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (_activeSlider != null)
        {
            // The reference is copied before _activeSlider is cleared so the release branch still
            // knows which slider ended. A geometry slider recomputes the solution once here rather
            // than on every move.
            var released = _activeSlider;
            _activeSlider = null;
            if (released.AffectsGeometry)
                Cmp.ExpireSolution(true);
            else
                RedrawPreviewOnly();
            return GH_ObjectResponse.Release;
        }
        return base.RespondToMouseUp(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            foreach (var s in _sliders)
            {
                // A double-click inside a slider's hit area opens its range settings instead of
                // dragging.
                if (SliderHitTest(s, e.CanvasLocation))
                {
                    OpenSliderSettings(s);
                    return GH_ObjectResponse.Handled;
                }
            }
        }
        return base.RespondToMouseDoubleClick(sender, e);
    }

    // ---- Slider helpers ----

    private void OpenSliderSettings(SliderSpec s)
    {
        // The drag is ended first so no slider stays active while the modal dialog is open.
        _activeSlider = null;
        using var form = new NumberSliderSettingsForm(s.Label, s.Decimals, s.Max, s.Min, s.Get());
        if (form.ShowDialog() == DialogResult.OK)
        {
            // The config is stored under the slider label, the same key MakeSlider reads. The new
            // range and decimals therefore reach the slider when Layout rebuilds the list. The
            // non-geometry branch calls Layout directly.
            Cmp.SliderConfigs[s.Label] = new FEMurGH.Common.Settings.SliderConfig(
                form.MinValue, form.MaxValue, form.Decimals);
            s.Set(form.CurrentValue);
            if (s.AffectsGeometry)
                Cmp.ExpireSolution(true);
            else
            {
                Layout();
                RedrawPreviewOnly();
            }
            Grasshopper.Instances.ActiveCanvas?.Refresh();
        }
    }

    /// <summary>
    /// The value is flipped through the supplied delegates and the solution is recomputed.
    /// Returning true tells the caller to stop testing the remaining radios.
    /// </summary>
    private bool ToggleShow(RectangleF rect, PointF loc, Func<bool> getter, Action<bool> setter)
    {
        if (rect.Contains(loc))
        {
            setter(!getter());
            Cmp.ExpireSolution(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The hit area extends 3 units horizontally and 2 units vertically beyond the track, so the
    /// handle can still be grabbed at either end. Example: a track from 58 to 94 accepts clicks
    /// from 55 to 97.
    /// </summary>
    private bool SliderHitTest(SliderSpec s, PointF loc)
        => RectangleF.Inflate(s.Track, SLIDER_HANDLE_RADIUS, 2).Contains(loc);

    /// <summary>
    /// Example: the track starts at 58 and is 36 wide. A mouse at x = 67 gives t = 0.25. For
    /// TextSize (1..50, 0 decimals) that is 1 + 12.25 = 13.25, which rounds to 13. Positions
    /// outside the track clamp to Min or Max.
    /// </summary>
    private void UpdateSliderFromMouse(SliderSpec s, float mouseX)
    {
        float t = (mouseX - s.Track.Left) / s.Track.Width;
        t = Math.Max(0, Math.Min(1, t));
        double v = s.Min + t * (s.Max - s.Min);
        v = RoundToDecimals(v, s.Decimals);
        s.Set(v);
    }

    /// <summary>
    /// During a drag a geometry slider only repaints the canvas. The solution is recomputed on
    /// release, while other sliders update the preview immediately.
    /// </summary>
    private void ApplySliderDrag(SliderSpec s)
    {
        if (s.AffectsGeometry)
            Grasshopper.Instances.ActiveCanvas?.Refresh();
        else
            RedrawPreviewOnly();
    }

    /// <summary>
    /// Decimals above 15 are capped. Zero or negative decimals print a rounded integer. Example:
    /// 3.14159 with 2 decimals prints 3.14.
    /// </summary>
    private static string FormatSliderValue(double v, int decimals)
    {
        return decimals > 0
            ? v.ToString("F" + Math.Min(15, decimals))
            : ((long)Math.Round(v)).ToString();
    }

    private static double RoundToDecimals(double v, int decimals)
    {
        // The clamp keeps the digit count within 0..15, the range Math.Round accepts.
        int d = Math.Max(0, Math.Min(15, decimals));
        return Math.Round(v, d);
    }

    /// <summary>
    /// This redraws the Rhino viewports and the canvas from the expired preview without recomputing
    /// the solution.
    /// </summary>
    private void RedrawPreviewOnly()
    {
        Cmp.ExpirePreview(true);
        RhinoDoc.ActiveDoc?.Views.Redraw();
        Grasshopper.Instances.ActiveCanvas?.Refresh();
    }

    // ---- Dropdown menus ----

    private void ShowForceUnitMenu()
    {
        // Each enum value gets one item, with the current unit checked. Each click handler
        // captures its own loop variable, so every item sets the unit it displays and then
        // recomputes the solution.
        var menu = new ToolStripDropDown();
        foreach (ForceUnit unit in Enum.GetValues(typeof(ForceUnit)))
        {
            var item = new ToolStripMenuItem(unit.ToString()) { Checked = Cmp.SelectedForceUnit == unit };
            item.Click += (s, e) => { Cmp.SelectedForceUnit = unit; Cmp.ExpireSolution(true); };
            menu.Items.Add(item);
        }
        ShowMenuAt(menu, _forceUnitDropdownBounds);
    }

    private void ShowLengthUnitMenu()
    {
        var menu = new ToolStripDropDown();
        // Same structure as the force menu, applied to LengthUnit and the length dropdown.
        foreach (LengthUnit unit in Enum.GetValues(typeof(LengthUnit)))
        {
            var item = new ToolStripMenuItem(unit.ToString()) { Checked = Cmp.SelectedLengthUnit == unit };
            item.Click += (s, e) => { Cmp.SelectedLengthUnit = unit; Cmp.ExpireSolution(true); };
            menu.Items.Add(item);
        }
        ShowMenuAt(menu, _lengthUnitDropdownBounds);
    }

    private void ShowMenuAt(ToolStripDropDown menu, RectangleF anchor)
    {
        var canvas = Grasshopper.Instances.ActiveCanvas;
        // The menu opens under the dropdown's bottom-left corner. That point is converted from
        // canvas coordinates to control coordinates by the viewport, then to screen coordinates.
        PointF pt = new PointF(anchor.Left, anchor.Bottom);
        PointF vpt = canvas.Viewport.ProjectPoint(pt);
        Point screenPt = canvas.PointToScreen(Point.Round(vpt));
        // Disposal is queued with BeginInvoke so the menu is not disposed while its own Closed
        // event is still running.
        menu.Closed += (s, e) => menu.BeginInvoke(new Action(menu.Dispose));
        menu.Show(screenPt);
    }
}
