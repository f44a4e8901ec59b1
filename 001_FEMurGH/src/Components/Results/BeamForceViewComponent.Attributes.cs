/*
 * Draws a collapsible control panel under a Grasshopper component and turns clicks and drags on it
 * into changes on the owning BeamForceView. Layout grows the component's Bounds to fit three tab
 * headers and whichever sections are expanded. It stores every hit rectangle and a list of slider
 * specs in fields, which Render and the mouse handlers then read, so Layout must run before either
 * uses them. Clicks flip flags or enum values on the component and then expire either the whole
 * solution or only the preview. Sliders read and write component properties through delegates,
 * with ranges kept per label in the component's SliderConfigs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using FEMur.Common.Units;
using FEMurGH.Common.UI;

namespace FEMurGH.Components.Results;

public class BeamForceViewAttributes : GH_ComponentAttributes
{
    /// <summary>
    /// Canvas-unit spacing constants: Layout and the Layout* helpers must add them up the same way,
    /// or controls drift out of the space that Bounds reserves.
    /// </summary>
    private const Single COMPONENT_MARGIN_HORIZONTAL = 2.0f;
    private const Single TAB_HEIGHT = 14.0f;
    private const Single SECTION_GAP = 4.0f;
    private const Single BOTTOM_PADDING = 3.0f;
    private const Single MENU_LEFT_MARGIN = 8.0f;
    private const Single CONTROL_SIZE = 10.0f;
    private const Single CONTROL_RIGHT_MARGIN = 15.0f;
    private const Single CONTROL_FILL_MARGIN = 2.0f;
    private const Single LINE_HEIGHT_NORMAL = 15.0f;
    /// <summary>
    /// Used only to size the group capsules, so each must equal the number of rows its Layout
    /// helper places (three checkboxes, six radios).
    /// </summary>
    private const Int32 CHECKBOX_COUNT = 3;
    private const Int32 RADIO_BUTTON_COUNT = 6;
    private const Single SECTION_INNER_GAP = 4.0f;
    private const Single UNIT_DROPDOWN_HEIGHT = 16.0f;
    private const Single UNIT_SPACING = 2.0f;

    private const Single SLIDER_LABEL_WIDTH = 50.0f;
    private const Single SLIDER_RIGHT_MARGIN = 4.0f;
    private const Single SLIDER_HANDLE_RADIUS = 3.0f;
    private const Single SLIDER_TRACK_WEIGHT = 1.0f;
    private const Single VALUE_BOX_WIDTH = 56.0f;
    private const Single VALUE_BOX_HEIGHT = 13.0f;
    /// <summary>
    /// Fill for a ticked checkbox or a selected radio, drawn inset by CONTROL_FILL_MARGIN.
    /// </summary>
    private static readonly Color CONTROL_FILL_COLOR = Color.FromArgb(80, 80, 80);
    private static readonly Color TEXT_COLOR = Color.Black;
    private static readonly Color TAB_TEXT_COLOR = Color.White;
    private static readonly Color SLIDER_TRACK_COLOR = Color.FromArgb(120, 120, 120);
    private static readonly Color SLIDER_TEXT_COLOR = Color.FromArgb(60, 60, 60);
    private static readonly Color SLIDER_HANDLE_OUTLINE_COLOR = Color.Black;
    /// <summary>
    /// One static font shared by every instance of these attributes and used for the value text
    /// over each slider track.
    /// </summary>
    private static readonly Font SLIDER_VALUE_FONT = new Font(GH_FontServer.Standard.FontFamily, 7.0f, FontStyle.Italic);

    /// <summary>
    /// Tab header rectangles, rebuilt on every Layout; a left click inside one toggles that
    /// section.
    /// </summary>
    private RectangleF sectionForcesArea;
    private RectangleF displaySettingsArea;
    private RectangleF legendSettingsArea;

    // Checkbox group
    private RectangleF checkboxGroupArea;
    /// <summary>
    /// Set to RectangleF.Empty while the section is collapsed, so Contains tests on them fail and a
    /// click cannot hit a hidden control.
    /// </summary>
    private RectangleF filledCheckBox, numbersCheckBox, legendCheckBox;

    // Radio buttons
    private RectangleF radioGroupArea;
    private RectangleF fxRadio, fyRadio, fzRadio, mxRadio, myRadio, mzRadio;
    /// <summary>
    /// The two unit dropdowns sit side by side under the radio group and anchor the popup menus
    /// that ShowMenuAt opens.
    /// </summary>
    private RectangleF _forceUnitDropdownBounds;
    private RectangleF _lengthUnitDropdownBounds;

    // Display Settings組
    private RectangleF displayGroupArea;
    private RectangleF legendGroupArea;
    /// <summary>
    /// Cleared and refilled by each Layout with the sliders of the expanded Display and Legend
    /// sections only; the render methods sort them into sections by where each track lies.
    /// </summary>
    private readonly List<SliderSpec> _sliders = new();

    // AutoScale（このコンポ独自・Bool定義対象外）
    private RectangleF autoScaleCheckBox;
    /// <summary>
    /// Clicking either box opens a text entry; NaN in the matching component property is shown as
    /// "auto".
    /// </summary>
    private RectangleF legendMaxBox;   // 値入力ボックス
    private RectangleF legendMinBox;

    /// <summary>
    /// Set on mouse down over a slider; later move and up events act on it until mouse up or a
    /// settings dialog clears it.
    /// </summary>
    private SliderSpec? _activeSlider;   // ドラッグ中スライダー
    /// <summary>
    /// 157 = 3 checkbox rows (45) + SECTION_INNER_GAP (4) + 6 radio rows (90) + UNIT_SPACING (2) +
    /// dropdown height (16).
    /// </summary>
    private Single SECTION_FORCES_CONTENT_HEIGHT => 157.0f;
    private Single DISPLAY_SETTINGS_CONTENT_HEIGHT => 75.0f;  // 5本*15 (TextSize/Decimals/AutoScale/Scale/SegLen)
    private Single LEGEND_SETTINGS_CONTENT_HEIGHT => 75.0f;   // 5行*15 (LocX/LocY/Size/Max/Min)
    /// <summary>
    /// Null when the owner is not a BeamForceView; every member here dereferences it without a
    /// check.
    /// </summary>
    private BeamForceView Cmp => Owner as BeamForceView;

    public BeamForceViewAttributes(BeamForceView owner) : base(owner)
    {
    }

    /// <summary>
    /// The default range and decimals apply only when SliderConfigStore holds nothing for the
    /// label. The label is the store key and OpenSliderSettings writes back under it, so labels
    /// must stay unique across both sections.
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
            Track = track,
        };
    }

    /// <summary>
    /// Runs base.Layout first to get the standard component box, then extends it downward. With all
    /// sections collapsed the panel adds 3 × (4 + 14) + 3 = 57 units; with all expanded it adds 57
    /// + 161 + 79 + 79 = 376.
    /// </summary>
    protected override void Layout()
    {
        base.Layout();

        RectangleF componentBounds = GH_Convert.ToRectangle(Bounds);
        // Bottom of the standard box before growth; the panel content starts here.
        Single baseHeight = componentBounds.Bottom;
        // The total height is summed first so Bounds grows once. The placement pass below must add
        // the same gaps and heights, or the controls would overflow the box.
        Single totalHeight = SECTION_GAP + TAB_HEIGHT;

        if (Cmp.IsSectionForcesTabExpanded)
        {
            totalHeight += SECTION_GAP + SECTION_FORCES_CONTENT_HEIGHT;
        }

        totalHeight += SECTION_GAP + TAB_HEIGHT;  // Display Settings

        if (Cmp.IsDisplaySettingsTabExpanded)
        {
            totalHeight += SECTION_GAP + DISPLAY_SETTINGS_CONTENT_HEIGHT;
        }

        totalHeight += SECTION_GAP + TAB_HEIGHT;  // Legend Settings

        if (Cmp.IsLegendSettingsTabExpanded)
        {
            totalHeight += SECTION_GAP + LEGEND_SETTINGS_CONTENT_HEIGHT;
        }

        totalHeight += BOTTOM_PADDING;
        componentBounds.Height += totalHeight;
        Bounds = componentBounds;

        Single contentX = componentBounds.Left + COMPONENT_MARGIN_HORIZONTAL;
        Single contentWidth = componentBounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2.0f);
        Single currentY = baseHeight;

        // The Layout helpers append to this list, so without clearing it each layout would add
        // duplicate sliders.
        _sliders.Clear();

        currentY += SECTION_GAP;
        sectionForcesArea = new RectangleF(contentX, currentY, contentWidth, TAB_HEIGHT);
        currentY += TAB_HEIGHT;

        if (Cmp.IsSectionForcesTabExpanded)
        {
            currentY += SECTION_GAP;
            currentY = LayoutSectionForcesContent(componentBounds, currentY);
        }
        else
        {
            // A collapsed section gets empty rectangles so stale positions from an earlier
            // expanded layout cannot catch clicks.
            ClearSectionForcesRects();
        }

        currentY += SECTION_GAP;
        displaySettingsArea = new RectangleF(contentX, currentY, contentWidth, TAB_HEIGHT);
        currentY += TAB_HEIGHT;

        if (Cmp.IsDisplaySettingsTabExpanded)
        {
            currentY += SECTION_GAP;
            currentY = LayoutDisplaySettingsContent(componentBounds, currentY);
        }
        else
        {
            // No sliders are added for this section while it is collapsed, so only the group area
            // and the checkbox need resetting.
            displayGroupArea = RectangleF.Empty;
            autoScaleCheckBox = RectangleF.Empty;
        }

        currentY += SECTION_GAP;
        legendSettingsArea = new RectangleF(contentX, currentY, contentWidth, TAB_HEIGHT);
        currentY += TAB_HEIGHT;

        if (Cmp.IsLegendSettingsTabExpanded)
        {
            currentY += SECTION_GAP;
            currentY = LayoutLegendSettingsContent(componentBounds, currentY);
        }
        else
        {
            legendGroupArea = RectangleF.Empty;
            legendMaxBox = RectangleF.Empty;
            legendMinBox = RectangleF.Empty;
        }
    }

    /// <summary>
    /// Places the checkboxes and radios right-aligned at Right − 15 and the labels at the left
    /// margin. It returns startY plus the fixed content height rather than its running y, so
    /// SECTION_FORCES_CONTENT_HEIGHT must match the rows placed here.
    /// </summary>
    private Single LayoutSectionForcesContent(RectangleF bounds, Single startY)
    {
        Single currentY = startY;
        Single checkboxX = bounds.Right - CONTROL_RIGHT_MARGIN;
        Single contentX = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
        Single contentWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2.0f);

        // Checkboxes
        Single checkboxGroupStartY = currentY;
        filledCheckBox = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        numbersCheckBox = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        legendCheckBox = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        // The group rectangle reaches CONTROL_FILL_MARGIN above the first row and below the last,
        // so the capsule frames the 10-unit controls with a small border.
        checkboxGroupArea = new RectangleF(contentX, checkboxGroupStartY - CONTROL_FILL_MARGIN,
            contentWidth, (CHECKBOX_COUNT * LINE_HEIGHT_NORMAL) + (CONTROL_FILL_MARGIN * 2));

        currentY += SECTION_INNER_GAP;

        // Radio buttons
        Single radioGroupStartY = currentY;
        fxRadio = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        fyRadio = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        fzRadio = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        mxRadio = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        myRadio = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        mzRadio = CreateControlRect(checkboxX, currentY);
        currentY += LINE_HEIGHT_NORMAL;
        radioGroupArea = new RectangleF(contentX, radioGroupStartY - CONTROL_FILL_MARGIN,
            contentWidth, (RADIO_BUTTON_COUNT * LINE_HEIGHT_NORMAL) + (CONTROL_FILL_MARGIN * 2));

        Single dropdownY = currentY + UNIT_SPACING;
        // Each dropdown takes half the width less one unit; for a content width of 100 each is 49
        // wide and the second starts at contentX + 51, ending at 100.
        Single dropdownWidth = (contentWidth / 2.0f) - 1.0f;
        _forceUnitDropdownBounds = new RectangleF(contentX, dropdownY, dropdownWidth, UNIT_DROPDOWN_HEIGHT);
        _lengthUnitDropdownBounds = new RectangleF(contentX + dropdownWidth + UNIT_SPACING, dropdownY, dropdownWidth, UNIT_DROPDOWN_HEIGHT);

        return startY + SECTION_FORCES_CONTENT_HEIGHT;
    }

    /// <summary>
    /// Slider tracks run from Left + 58 to Right − 6 with a floor of 20 units. For a 120-wide
    /// component the track starts at Left + 58 and is 56 wide.
    /// </summary>
    private Single LayoutDisplaySettingsContent(RectangleF bounds, Single startY)
    {
        Single contentX = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
        Single contentWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2.0f);
        Single controlArea = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
        Single controlAreaLimit = bounds.Right - COMPONENT_MARGIN_HORIZONTAL - SLIDER_RIGHT_MARGIN;
        Single sliderControlArea = Math.Max(20.0f, controlAreaLimit - controlArea);
        Single checkboxX = bounds.Right - CONTROL_RIGHT_MARGIN;
        Single y = startY;

        _sliders.Add(MakeSlider("TextSize", 1, 50, 0, false, () => Cmp.TextSize, v => Cmp.TextSize = v,
            new RectangleF(controlArea, y, sliderControlArea, LINE_HEIGHT_NORMAL))); y += LINE_HEIGHT_NORMAL;
        // The setter rounds and clamps to zero or more, because the component stores an integer.
        _sliders.Add(MakeSlider("Decimals", 0, 8, 0, true, () => Cmp.DisplayDecimals, v => Cmp.DisplayDecimals = (int)Math.Round(Math.Max(0, v)),
            new RectangleF(controlArea, y, sliderControlArea, LINE_HEIGHT_NORMAL))); y += LINE_HEIGHT_NORMAL;
        // The third row holds the AutoScale checkbox rather than a slider, which gives the five
        // rows counted in DISPLAY_SETTINGS_CONTENT_HEIGHT.
        autoScaleCheckBox = CreateControlRect(checkboxX, y); y += LINE_HEIGHT_NORMAL;
        // A zero or negative value is replaced by a fallback (1.0 for Scale, 500.0 for SegLen), so
        // a settings dialog with a minimum of 0 cannot store a non-positive value.
        _sliders.Add(MakeSlider("Scale", 0.1, 2, 2, true, () => Cmp.Scale, v => Cmp.Scale = v <= 0 ? 1.0 : v,
            new RectangleF(controlArea, y, sliderControlArea, LINE_HEIGHT_NORMAL))); y += LINE_HEIGHT_NORMAL;
        _sliders.Add(MakeSlider("SegLen", 50, 2000, 0, true, () => Cmp.ContourSegmentLength, v => Cmp.ContourSegmentLength = v <= 0 ? 500.0 : v,
            new RectangleF(controlArea, y, sliderControlArea, LINE_HEIGHT_NORMAL))); y += LINE_HEIGHT_NORMAL;

        // The group area starts CONTROL_FILL_MARGIN above the first track. This lets
        // RenderDisplaySettingsContent claim sliders by testing each track's top-left corner.
        displayGroupArea = new RectangleF(contentX, startY - CONTROL_FILL_MARGIN,
            contentWidth, DISPLAY_SETTINGS_CONTENT_HEIGHT + CONTROL_FILL_MARGIN);

        return startY + DISPLAY_SETTINGS_CONTENT_HEIGHT;
    }

    /// <summary>
    /// Three sliders over [0, 1] with two decimals, then the Max and Min value boxes right-aligned
    /// on the last two rows. Each box is offset by one unit to center its 13-unit height in the
    /// 15-unit row.
    /// </summary>
    private Single LayoutLegendSettingsContent(RectangleF bounds, Single startY)
    {
        Single contentX = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
        Single contentWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2.0f);
        Single controlArea = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
        Single controlAreaLimit = bounds.Right - COMPONENT_MARGIN_HORIZONTAL - SLIDER_RIGHT_MARGIN;
        Single sliderControlArea = Math.Max(20.0f, controlAreaLimit - controlArea);
        Single valueBoxX = bounds.Right - COMPONENT_MARGIN_HORIZONTAL - VALUE_BOX_WIDTH - SLIDER_RIGHT_MARGIN;
        Single y = startY;

        _sliders.Add(MakeSlider("Loc X", 0.0, 1.0, 2, false, () => Cmp.LegendLocationX, v => Cmp.LegendLocationX = v,
            new RectangleF(controlArea, y, sliderControlArea, LINE_HEIGHT_NORMAL))); y += LINE_HEIGHT_NORMAL;
        _sliders.Add(MakeSlider("Loc Y", 0.0, 1.0, 2, false, () => Cmp.LegendLocationY, v => Cmp.LegendLocationY = v,
            new RectangleF(controlArea, y, sliderControlArea, LINE_HEIGHT_NORMAL))); y += LINE_HEIGHT_NORMAL;
        _sliders.Add(MakeSlider("Size", 0.0, 1.0, 2, false, () => Cmp.LegendSize, v => Cmp.LegendSize = v,
            new RectangleF(controlArea, y, sliderControlArea, LINE_HEIGHT_NORMAL))); y += LINE_HEIGHT_NORMAL;
        legendMaxBox = new RectangleF(valueBoxX, y + 1, VALUE_BOX_WIDTH, VALUE_BOX_HEIGHT); y += LINE_HEIGHT_NORMAL;
        legendMinBox = new RectangleF(valueBoxX, y + 1, VALUE_BOX_WIDTH, VALUE_BOX_HEIGHT);

        legendGroupArea = new RectangleF(contentX, startY - CONTROL_FILL_MARGIN,
            contentWidth, LEGEND_SETTINGS_CONTENT_HEIGHT + CONTROL_FILL_MARGIN);

        return startY + LEGEND_SETTINGS_CONTENT_HEIGHT;
    }

    private void ClearSectionForcesRects()
    {
        checkboxGroupArea = radioGroupArea = RectangleF.Empty;
        filledCheckBox = numbersCheckBox = legendCheckBox = RectangleF.Empty;
        fxRadio = fyRadio = fzRadio = mxRadio = myRadio = mzRadio = RectangleF.Empty;
        _forceUnitDropdownBounds = _lengthUnitDropdownBounds = RectangleF.Empty;
    }

    /// <summary>
    /// A 10 × 10 square whose top-left corner is (x, y); used for both checkboxes and radio
    /// buttons.
    /// </summary>
    private RectangleF CreateControlRect(Single x, Single y) => new(x, y, CONTROL_SIZE, CONTROL_SIZE);

    /// <summary>
    /// Draws the standard component through base.Render, then adds the panel on the Objects channel
    /// only. Tab headers are always drawn; section contents only when expanded, since their
    /// rectangles are empty otherwise.
    /// </summary>
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
        base.Render(canvas, graphics, channel);
        if (channel != GH_CanvasChannel.Objects) return;

        RenderTab(graphics, sectionForcesArea, "Section Forces");
        if (Cmp.IsSectionForcesTabExpanded) RenderSectionForcesContent(graphics);

        RenderTab(graphics, displaySettingsArea, "DisplaySettings");
        if (Cmp.IsDisplaySettingsTabExpanded) RenderDisplaySettingsContent(graphics);

        RenderTab(graphics, legendSettingsArea, "LegendSettings");
        if (Cmp.IsLegendSettingsTabExpanded) RenderLegendSettingsContent(graphics);
    }

    private void RenderTab(Graphics graphics, RectangleF area, String label)
    {
        // The black capsule is disposed right after rendering because one is created on every
        // paint.
        GH_Capsule tabCapsule = GH_Capsule.CreateCapsule(area, GH_Palette.Black, 2, 4);
        tabCapsule.Render(graphics, Selected, Cmp.Locked, false);
        tabCapsule.Dispose();

        using var sf = new StringFormat
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        };
        using (var brush = new SolidBrush(TAB_TEXT_COLOR))
        {
            graphics.DrawString(label, GH_FontServer.StandardBold, brush, area, sf);
        }
    }

    /// <summary>
    /// Draws the two group capsules in the component's implied palette (which reflects its state)
    /// and then labels and controls on top. Each label's y is taken from its control rectangle so
    /// the two stay aligned.
    /// </summary>
    private void RenderSectionForcesContent(Graphics graphics)
    {
        var font = GH_FontServer.Small;
        Single textX = Bounds.Left + MENU_LEFT_MARGIN;

        GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Cmp);
        GH_Capsule checkboxCapsule = GH_Capsule.CreateCapsule(checkboxGroupArea, palette, 2, 0);
        checkboxCapsule.Render(graphics, Selected, Cmp.Locked, Cmp.Hidden);
        checkboxCapsule.Dispose();

        GH_Capsule radioCapsule = GH_Capsule.CreateCapsule(radioGroupArea, palette, 2, 0);
        radioCapsule.Render(graphics, Selected, Cmp.Locked, Cmp.Hidden);
        radioCapsule.Dispose();

        using (var brush = new SolidBrush(TEXT_COLOR))
        {
            // Checkboxes
            graphics.DrawString("Filled", font, brush, textX, filledCheckBox.Top);
            DrawCheckBox(graphics, filledCheckBox, Cmp.ShowFilled);
            graphics.DrawString("Numbers", font, brush, textX, numbersCheckBox.Top);
            DrawCheckBox(graphics, numbersCheckBox, Cmp.ShowNumbers);
            graphics.DrawString("Legend", font, brush, textX, legendCheckBox.Top);
            DrawCheckBox(graphics, legendCheckBox, Cmp.ShowLegend);

            // Radio buttons
            graphics.DrawString("Fx", font, brush, textX, fxRadio.Top);
            DrawRadioButton(graphics, fxRadio, Cmp.SelectedForceType == BeamForceView.SectionForceType.Fx);
            graphics.DrawString("Fy", font, brush, textX, fyRadio.Top);
            DrawRadioButton(graphics, fyRadio, Cmp.SelectedForceType == BeamForceView.SectionForceType.Fy);
            graphics.DrawString("Fz", font, brush, textX, fzRadio.Top);
            DrawRadioButton(graphics, fzRadio, Cmp.SelectedForceType == BeamForceView.SectionForceType.Fz);
            graphics.DrawString("Mx", font, brush, textX, mxRadio.Top);
            DrawRadioButton(graphics, mxRadio, Cmp.SelectedForceType == BeamForceView.SectionForceType.Mx);
            graphics.DrawString("My", font, brush, textX, myRadio.Top);
            DrawRadioButton(graphics, myRadio, Cmp.SelectedForceType == BeamForceView.SectionForceType.My);
            graphics.DrawString("Mz", font, brush, textX, mzRadio.Top);
            DrawRadioButton(graphics, mzRadio, Cmp.SelectedForceType == BeamForceView.SectionForceType.Mz);
        }

        // The dropdown shows the enum value's ToString, the same text used for the menu items in
        // ShowForceUnitMenu.
        DropdownRenderer.DrawDropdown(graphics, _forceUnitDropdownBounds, Cmp.SelectedForceUnit.ToString(), Cmp, Selected, 4.0f);
        DropdownRenderer.DrawDropdown(graphics, _lengthUnitDropdownBounds, Cmp.SelectedLengthUnit.ToString(), Cmp, Selected, 4.0f);
    }
    /// <summary>
    /// _sliders mixes both sections, so a slider is drawn here only when its track's top-left lies
    /// inside displayGroupArea. Legend sliders sit below this area's bottom edge and are skipped.
    /// </summary>
    private void RenderDisplaySettingsContent(Graphics graphics)
    {
        RenderGroupCapsule(graphics, displayGroupArea);
        // labels for sliders (drawn after capsule so they sit above the panel)
        foreach (var s in _sliders)
        {
            if (displayGroupArea.Contains(s.Track.Left, s.Track.Top)) DrawSlider(graphics, s);
        }
        using (var brush = new SolidBrush(TEXT_COLOR))
            graphics.DrawString("AutoScale", GH_FontServer.Small, brush, Bounds.Left + MENU_LEFT_MARGIN, autoScaleCheckBox.Top);
        DrawCheckBox(graphics, autoScaleCheckBox, Cmp.UseAutoScale);
    }

    private void RenderLegendSettingsContent(Graphics graphics)
    {
        // Same filter as the display section: a slider is drawn here only when its track starts
        // inside legendGroupArea.
        RenderGroupCapsule(graphics, legendGroupArea);
        foreach (var s in _sliders)
        {
            if (legendGroupArea.Contains(s.Track.Left, s.Track.Top)) DrawSlider(graphics, s);
        }
        DrawValueBox(graphics, "Max", legendMaxBox, FormatOverride(Cmp.LegendMaxOverride));
        DrawValueBox(graphics, "Min", legendMinBox, FormatOverride(Cmp.LegendMinOverride));
    }

    private void RenderGroupCapsule(Graphics graphics, RectangleF area)
    {
        GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Cmp);
        GH_Capsule capsule = GH_Capsule.CreateCapsule(area, palette, 2, 0);
        capsule.Render(graphics, Selected, Cmp.Locked, Cmp.Hidden);
        capsule.Dispose();
    }

    /// <summary>
    /// NaN means no override and shows as "auto"; other values keep up to three decimals, so
    /// 12.34567 shows as "12.346".
    /// </summary>
    private static string FormatOverride(double v) =>
        double.IsNaN(v) ? "auto" : v.ToString("0.###");

    /// <summary>
    /// Draws the label at the left margin, a track line with end ticks, the value text centered
    /// over the track, and a round knob. Anti-aliasing is turned on for the track and knob and
    /// reset to None at the end.
    /// </summary>
    private void DrawSlider(Graphics graphics, SliderSpec s)
    {
        RectangleF track = s.Track;
        Single y = track.Y + track.Height / 2.0f;

        using (var brush = new SolidBrush(TEXT_COLOR))
        {
            graphics.DrawString(s.Label, GH_FontServer.Small, brush, Bounds.Left + MENU_LEFT_MARGIN, track.Y + 2);
        }
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (var pen = new Pen(SLIDER_TRACK_COLOR, SLIDER_TRACK_WEIGHT))
        {
            graphics.DrawLine(pen, track.Left, y, track.Right, y);
            graphics.DrawLine(pen, track.Left, y - 3, track.Left, y + 3);
            graphics.DrawLine(pen, track.Right, y - 3, track.Right, y + 3);
        }

        // ノブ位置
        double range = s.Max - s.Min;
        // The knob fraction is (value − Min) / range, clamped to [0, 1]; for Scale with Min 0.1,
        // Max 2 and value 1.05, t = 0.5. A range of about zero puts the knob at the left end
        // instead of dividing by zero.
        double t = range > 1e-12 ? (s.Get() - s.Min) / range : 0;
        t = Math.Max(0.0, Math.Min(1.0, t));
        Single knobX = track.Left + (Single)t * track.Width;

        // 数値（所定桁数丸め）
        String text = FormatSliderValue(s.Get(), s.Decimals);
        using var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        using (var brush = new SolidBrush(SLIDER_TEXT_COLOR))
        {
            graphics.DrawString(text, SLIDER_VALUE_FONT, brush, track, sf);
        }

        // ノブ
        Single r = SLIDER_HANDLE_RADIUS;
        graphics.FillEllipse(Brushes.White, knobX - r, y - r, 2 * r, 2 * r);
        using (var pen = new Pen(SLIDER_HANDLE_OUTLINE_COLOR, SLIDER_TRACK_WEIGHT)) graphics.DrawEllipse(pen, knobX - r, y - r, 2 * r, 2 * r);
        graphics.SmoothingMode = SmoothingMode.None;
    }

    /// <summary>
    /// Draws the label left of a white box with a gray border, and the value right-aligned inside
    /// it with 3 units of horizontal padding.
    /// </summary>
    private void DrawValueBox(Graphics graphics, String label, RectangleF box, String value)
    {
        // ラベル（ボックス左）
        using (var brush = new SolidBrush(TEXT_COLOR))
            graphics.DrawString(label, GH_FontServer.Small, brush, Bounds.Left + MENU_LEFT_MARGIN, box.Top - 1);
        using (var whiteBrush = new SolidBrush(Color.White))
            graphics.FillRectangle(whiteBrush, box);
        graphics.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
        using var sf = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
        using (var brush = new SolidBrush(Color.Black))
            graphics.DrawString(value, GH_FontServer.Small, brush, RectangleF.Inflate(box, -3, 0), sf);
    }

    /// <summary>
    /// An unchecked box is a white square with a black border; a checked one adds a 6 × 6 dark fill
    /// inset by CONTROL_FILL_MARGIN on each side.
    /// </summary>
    private void DrawCheckBox(Graphics graphics, RectangleF rect, Boolean isChecked)
    {
        graphics.FillRectangle(Brushes.White, rect);
        graphics.DrawRectangle(Pens.Black, Rectangle.Round(rect));
        if (isChecked)
        {
            RectangleF inner = new(rect.X + CONTROL_FILL_MARGIN, rect.Y + CONTROL_FILL_MARGIN,
                rect.Width - (CONTROL_FILL_MARGIN * 2), rect.Height - (CONTROL_FILL_MARGIN * 2));
            using var brush = new SolidBrush(CONTROL_FILL_COLOR);
            graphics.FillRectangle(brush, inner);
        }
    }


    /// <summary>
    /// The radio is the control square drawn as a circle, with an inset filled circle when
    /// selected; smoothing is reset afterward so later drawing is not anti-aliased.
    /// </summary>
    private void DrawRadioButton(Graphics graphics, RectangleF rect, Boolean isSelected)
    {
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.DrawEllipse(Pens.Black, rect);
        if (isSelected)
        {
            RectangleF inner = new(rect.X + CONTROL_FILL_MARGIN, rect.Y + CONTROL_FILL_MARGIN,
                rect.Width - (CONTROL_FILL_MARGIN * 2), rect.Height - (CONTROL_FILL_MARGIN * 2));
            using var brush = new SolidBrush(CONTROL_FILL_COLOR);
            graphics.FillEllipse(brush, inner);
        }
        graphics.SmoothingMode = SmoothingMode.None;
    }

    /// <summary>
    /// Left clicks are tested in a fixed order: dropdowns, tab headers, checkboxes and radios,
    /// AutoScale, legend value boxes, then sliders. The first hit wins. A slider hit returns
    /// Capture so that later move and up events come back to this object.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (e.Button == System.Windows.Forms.MouseButtons.Left)
        {
            // The expanded check is extra safety here, because collapsed sections already have
            // empty rectangles.
            if (Cmp.IsSectionForcesTabExpanded)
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

            if (sectionForcesArea.Contains(e.CanvasLocation))
            {
                Cmp.IsSectionForcesTabExpanded = !Cmp.IsSectionForcesTabExpanded;
                // Layout runs right away so Bounds and the hit rectangles match the new expanded
                // state before the canvas repaints.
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

            if (legendSettingsArea.Contains(e.CanvasLocation))
            {
                Cmp.IsLegendSettingsTabExpanded = !Cmp.IsLegendSettingsTabExpanded;
                Layout();
                sender.Refresh();
                return GH_ObjectResponse.Handled;
            }

            if (Cmp.IsSectionForcesTabExpanded)
            {
                // Toggles of display options expire the whole solution, so the component
                // recomputes its output with the new flag.
                if (filledCheckBox.Contains(e.CanvasLocation)) { Cmp.ShowFilled = !Cmp.ShowFilled; Cmp.ExpireSolution(true); return GH_ObjectResponse.Handled; }
                if (numbersCheckBox.Contains(e.CanvasLocation)) { Cmp.ShowNumbers = !Cmp.ShowNumbers; Cmp.ExpireSolution(true); return GH_ObjectResponse.Handled; }
                if (legendCheckBox.Contains(e.CanvasLocation)) { Cmp.ShowLegend = !Cmp.ShowLegend; Cmp.ExpireSolution(true); return GH_ObjectResponse.Handled; }

                if (SelectForceType(fxRadio, e.CanvasLocation, BeamForceView.SectionForceType.Fx)) return GH_ObjectResponse.Handled;
                if (SelectForceType(fyRadio, e.CanvasLocation, BeamForceView.SectionForceType.Fy)) return GH_ObjectResponse.Handled;
                if (SelectForceType(fzRadio, e.CanvasLocation, BeamForceView.SectionForceType.Fz)) return GH_ObjectResponse.Handled;
                if (SelectForceType(mxRadio, e.CanvasLocation, BeamForceView.SectionForceType.Mx)) return GH_ObjectResponse.Handled;
                if (SelectForceType(myRadio, e.CanvasLocation, BeamForceView.SectionForceType.My)) return GH_ObjectResponse.Handled;
                if (SelectForceType(mzRadio, e.CanvasLocation, BeamForceView.SectionForceType.Mz)) return GH_ObjectResponse.Handled;
            }

            if (Cmp.IsDisplaySettingsTabExpanded)
            {
                if (autoScaleCheckBox.Contains(e.CanvasLocation)) { Cmp.UseAutoScale = !Cmp.UseAutoScale; Cmp.ExpireSolution(true); return GH_ObjectResponse.Handled; }
            }

            if (Cmp.IsLegendSettingsTabExpanded)
            {
                if (legendMaxBox.Contains(e.CanvasLocation)) { ShowOverrideInput(legendMaxBox, Cmp.LegendMaxOverride, v => { Cmp.LegendMaxOverride = v; Cmp.ExpireSolution(true); }); return GH_ObjectResponse.Handled; }
                if (legendMinBox.Contains(e.CanvasLocation)) { ShowOverrideInput(legendMinBox, Cmp.LegendMinOverride, v => { Cmp.LegendMinOverride = v; Cmp.ExpireSolution(true); }); return GH_ObjectResponse.Handled; }
            }

            // Only sliders of expanded sections are in the list, so hidden sliders cannot be
            // grabbed.
            foreach (var s in _sliders)
            {
                if (SliderHitTest(s, e.CanvasLocation))
                {
                    _activeSlider = s;
                    // The click position sets the value at once, so a click without a drag jumps
                    // the knob there.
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
        // Only while a slider is active and the left button is held; other moves go to the base
        // handler.
        if (_activeSlider != null && e.Button == MouseButtons.Left)
        {
            UpdateSliderFromMouse(_activeSlider, e.CanvasLocation.X);
            ApplySliderDrag(_activeSlider);
            return GH_ObjectResponse.Capture;
        }
        return base.RespondToMouseMove(sender, e);
    }

    /// <summary>
    /// Ends a drag. Geometry-affecting sliders trigger the full solution only here, once per drag,
    /// while display-only sliders just refresh the preview. Release hands mouse control back to the
    /// canvas.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (_activeSlider != null)
        {
            var s = _activeSlider;
            _activeSlider = null;
            if (s.AffectsGeometry) Cmp.ExpireSolution(true);
            else RedrawPreviewOnly();
            return GH_ObjectResponse.Release;
        }
        return base.RespondToMouseUp(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        if (e.Button == MouseButtons.Left)
        {
            // A double-click on a track opens its range dialog instead of dragging; the inflated
            // hit area used for dragging applies here too.
            foreach (var s in _sliders)
            {
                if (SliderHitTest(s, e.CanvasLocation))
                {
                    OpenSliderSettings(s);
                    return GH_ObjectResponse.Handled;
                }
            }
        }
        return base.RespondToMouseDoubleClick(sender, e);
    }

    /// <summary>
    /// Clears any drag, shows the dialog, and on OK stores the new Min, Max and Decimals under the
    /// slider's label and sets the entered value. The new range reaches a SliderSpec only when
    /// Layout rebuilds the list through MakeSlider, which is why the display-only branch calls
    /// Layout itself.
    /// </summary>
    private void OpenSliderSettings(SliderSpec s)
    {
        _activeSlider = null;

        using (var dlg = new NumberSliderSettingsForm(s.Label, s.Decimals, s.Max, s.Min, s.Get()))
        {
            if (dlg.ShowDialog() != DialogResult.OK) return;

            Cmp.SliderConfigs[s.Label] = new FEMurGH.Common.Settings.SliderConfig(
                dlg.MinValue, dlg.MaxValue, dlg.Decimals);
            s.Set(dlg.CurrentValue);

            if (s.AffectsGeometry) Cmp.ExpireSolution(true);
            else { Layout(); RedrawPreviewOnly(); }
            Instances.ActiveCanvas?.Refresh();
        }
    }

    /// <summary>
    /// Returns true and expires the solution when the point is inside the radio, so the caller can
    /// stop testing the remaining radios.
    /// </summary>
    private Boolean SelectForceType(RectangleF rect, PointF loc, BeamForceView.SectionForceType type)
    {
        if (rect.Contains(loc))
        {
            Cmp.SelectedForceType = type;
            Cmp.ExpireSolution(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The track is inflated by the knob radius sideways and by 2 units vertically, so a knob at
    /// either end can still be grabbed.
    /// </summary>
    private Boolean SliderHitTest(SliderSpec s, PointF loc) => RectangleF.Inflate(s.Track, SLIDER_HANDLE_RADIUS, 2).Contains(loc);

    /// <summary>
    /// Maps the mouse x to a fraction of the track, clamps it to [0, 1], scales it into [Min, Max]
    /// and rounds it. For a track at 58 that is 56 wide, mouse x 86 gives u = 0.5; for Scale (0.1
    /// to 2, two decimals) that gives 1.05.
    /// </summary>
    private void UpdateSliderFromMouse(SliderSpec s, Single mouseX)
    {
        Single u = (mouseX - s.Track.Left) / s.Track.Width;
        u = Math.Max(0f, Math.Min(1f, u));
        Double v = s.Min + u * (s.Max - s.Min);
        v = RoundToDecimals(v, s.Decimals);
        s.Set(v);
    }

    /// <summary>
    /// With zero or negative decimals the value is rounded to a whole number using Math.Round's
    /// default half-to-even rule, so 2.5 shows as "2". Otherwise it uses fixed-point format with at
    /// most 15 places.
    /// </summary>
    private static String FormatSliderValue(Double v, Int32 decimals)
    {
        if (decimals > 0) return v.ToString("F" + Math.Min(15, decimals));
        return ((Int64)Math.Round(v)).ToString();
    }

    private static Double RoundToDecimals(Double v, Int32 decimals)
    {
        // Decimals are clamped to 0 to 15 because Math.Round throws for a digit count outside that
        // range.
        Int32 d = Math.Max(0, Math.Min(15, decimals));
        return Math.Round(v, d);
    }

    /// <summary>
    /// During a drag, geometry-affecting sliders only repaint the canvas so the knob moves; the
    /// recompute waits for mouse up. Other sliders redraw the preview on every move.
    /// </summary>
    private void ApplySliderDrag(SliderSpec s)
    {
        // 描画系は再計算しない
        if (s.AffectsGeometry)
        {
            // 境界線・足場SegLenなどは再計算が必要
            Instances.ActiveCanvas?.Refresh();
            return;
        }
        RedrawPreviewOnly();
    }

    /// <summary>
    /// Expires only the preview, not the solution, then redraws the active Rhino document's views
    /// and the Grasshopper canvas so both show the new display setting.
    /// </summary>
    private void RedrawPreviewOnly()
    {
        Cmp.ExpirePreview(true);
        Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
        Instances.ActiveCanvas?.Refresh();
    }

    /// <summary>
    /// Opens a small text-box popup under the anchor. An empty entry or "auto" (any case) commits
    /// NaN, which clears the override. A number parsed with the current culture is committed as is.
    /// Text that does not parse leaves the value unchanged.
    /// </summary>
    private void ShowOverrideInput(RectangleF anchor, Double current, System.Action<Double> onCommit)
    {
        var menu = new ToolStripDropDown { AutoClose = true };
        var textBox = new ToolStripTextBox
        {
            AutoSize = false,
            Width = 70,
            Text = double.IsNaN(current) ? "" : current.ToString("0.######"),
        };

        // Enter commits and then closes the menu, which raises Closed and calls commit again; the
        // flag limits this to one commit. Escape sets the flag without committing, so closing
        // discards the edit.
        Boolean committed = false;
        System.Action commit = () =>
        {
            if (committed) return;
            committed = true;
            String t = textBox.Text.Trim();
            if (t.Length == 0 || t.Equals("auto", StringComparison.OrdinalIgnoreCase))
            { onCommit(double.NaN); return; }
            if (double.TryParse(t, out Double v)) onCommit(v);
        };

        textBox.KeyDown += (s, e) =>
        {
            if (e.KeyCode == Keys.Enter) { commit(); menu.Close(); }
            else if (e.KeyCode == Keys.Escape) { committed = true; menu.Close(); }
        };

        // 閉じる時（クリック外のいずれか）に確定
        menu.Closed += (s, e) => commit();

        menu.Items.Add(textBox);
        ShowMenuAt(menu, anchor);

        // Focus and selection are set after the popup is shown, so typing replaces the current
        // value.
        textBox.Focus();
        textBox.SelectAll();
    }
    /// <summary>
    /// Builds one menu item per ForceUnit value with the current unit checked. Each item's click
    /// handler captures its own loop value, because a foreach variable is scoped to each iteration.
    /// </summary>
    private void ShowForceUnitMenu()
    {
        var menu = new ToolStripDropDown();
        foreach (ForceUnit unit in Enum.GetValues(typeof(ForceUnit)))
        {
            var item = new ToolStripMenuItem(unit.ToString())
            {
                Checked = Cmp.SelectedForceUnit == unit
            };
            item.Click += (s, e) =>
            {
                Cmp.SelectedForceUnit = unit;
                Cmp.ExpireSolution(true);
            };
            menu.Items.Add(item);
        }

        ShowMenuAt(menu, _forceUnitDropdownBounds);
    }

    /// <summary>
    /// Same pattern as the force-unit menu, over LengthUnit and SelectedLengthUnit.
    /// </summary>
    private void ShowLengthUnitMenu()
    {
        var menu = new ToolStripDropDown();
        foreach (LengthUnit unit in Enum.GetValues(typeof(LengthUnit)))
        {
            var item = new ToolStripMenuItem(unit.ToString())
            {
                Checked = Cmp.SelectedLengthUnit == unit
            };
            item.Click += (s, e) =>
            {
                Cmp.SelectedLengthUnit = unit;
                Cmp.ExpireSolution(true);
            };
            menu.Items.Add(item);
        }

        ShowMenuAt(menu, _lengthUnitDropdownBounds);
    }

    /// <summary>
    /// Opens the popup at the anchor's bottom-left corner. The point is projected from canvas
    /// coordinates into the canvas control with Viewport.ProjectPoint, then converted to screen
    /// coordinates.
    /// </summary>
    private void ShowMenuAt(ToolStripDropDown menu, RectangleF anchor)
    {
        var canvas = Instances.ActiveCanvas;
        PointF canvasPoint = new PointF(anchor.Left, anchor.Bottom);
        PointF viewportPoint = canvas.Viewport.ProjectPoint(canvasPoint);
        Point screenPoint = canvas.PointToScreen(Point.Round(viewportPoint));

        // Disposal is queued with BeginInvoke so it runs after the Closed handlers, including
        // ShowOverrideInput's commit, have finished with the menu.
        menu.Closed += (s, e) => menu.BeginInvoke(new MethodInvoker(menu.Dispose));
        menu.Show(screenPoint);
    }

    /// <summary>
    /// A mutable description of one slider. Get and Set are closures over the component's
    /// properties, and Track is the slider's rectangle in canvas coordinates, which is used for
    /// drawing, hit testing and value mapping.
    /// </summary>
    private sealed class SliderSpec
    {
        public String Label;
        public Double Min, Max;
        public Int32 Decimals;
        public Boolean AffectsGeometry;
        public Func<Double> Get;
        public Action<Double> Set;
        public RectangleF Track;
    }

}
