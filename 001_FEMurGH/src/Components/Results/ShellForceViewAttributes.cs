/*
 * Extends the standard Grasshopper component box with three collapsible tabbed sections (force
 * components, display settings, legend settings) and draws, hit-tests and handles mouse input for
 * the controls inside them. Layout computes every control rectangle below the component's normal
 * bounds and grows the bounds to fit. Render and the mouse handlers then reuse those stored
 * rectangles, so Layout must run after any change to a tab's expanded state. Each control reads
 * and writes state on the owning ShellForceView, then either expires its solution or only redraws
 * the preview. Sliders are rebuilt on every Layout from SliderSpec descriptors whose ranges come
 * from per-label configs stored on the owner.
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
using FEMurGH.Common.Settings;
using FEMurGH.Common.UI;
using Rhino;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Custom attributes for ShellForceView that stack three tab headers under the normal component
    /// body. Each header can expand to show checkboxes, radio buttons, sliders, dropdowns or value
    /// boxes.
    /// </summary>
    public class ShellForceViewAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Horizontal inset, in canvas units, between the component edge and the tab headers and
        /// group capsules on both sides.
        /// </summary>
        private const float COMPONENT_MARGIN_HORIZONTAL = 2f;

        /// <summary>
        /// Vertical metrics for the stacked sections. SECTION_GAP goes above every tab header and
        /// above every expanded section's content.
        /// </summary>
        private const float TAB_HEIGHT = 14f;
        private const float SECTION_GAP = 4f;
        private const float BOTTOM_PADDING = 3f;

        private const float MENU_LEFT_MARGIN = 8f;

        /// <summary>
        /// Checkboxes and radio buttons are CONTROL_SIZE squares whose left edge sits
        /// CONTROL_RIGHT_MARGIN left of the component's right edge. CONTROL_FILL_MARGIN insets the
        /// filled marker inside them.
        /// </summary>
        private const float CONTROL_SIZE = 10f;
        private const float CONTROL_RIGHT_MARGIN = 15f;
        private const float CONTROL_FILL_MARGIN = 2f;
        private const float LINE_HEIGHT_NORMAL = 15f;
        private const float SECTION_INNER_GAP = 4f;

        /// <summary>
        /// The force-component radio grid has this many columns. Rows are derived from
        /// ComponentOrder.Length in ComponentRowCount.
        /// </summary>
        private const int COMPONENT_COLUMN_COUNT = 3;
        private const float COMPONENT_CELL_INNER_GAP = 2f;
        private const int COMPONENT_CHECKBOX_COUNT = 3;
        /// <summary>
        /// Extra vertical gap inserted below the first FORCE_COMPONENT_ROW_COUNT rows of the grid;
        /// the separator line is drawn inside this gap.
        /// </summary>
        private const float COMPONENT_SEPARATOR_HEIGHT = 6f;

        private const int DISPLAY_MODE_COUNT = 3;
        private const float UNIT_DROPDOWN_HEIGHT = 16f;
        private const float UNIT_SPACING = 2f;

        private const float SLIDER_LABEL_WIDTH = 50f;
        private const float SLIDER_RIGHT_MARGIN = 4f;
        private const float SLIDER_HANDLE_RADIUS = 3f;
        private const float SLIDER_TRACK_WEIGHT = 1f;

        private const float VALUE_BOX_WIDTH = 56f;
        private const float VALUE_BOX_HEIGHT = 13f;

        /// <summary>
        /// Number of grid rows before the separator. With 3 columns, 4 rows hold exactly the first
        /// 12 entries of ComponentOrder (Nx through M2), so the stress types start after the gap.
        /// </summary>
        private const int FORCE_COMPONENT_ROW_COUNT = 4;

        private static readonly Color CONTROL_FILL_COLOR = Color.FromArgb(80, 80, 80);
        private static readonly Color TEXT_COLOR = Color.Black;
        private static readonly Color DISABLED_COLOR = Color.FromArgb(150, 150, 150);
        private static readonly Color TAB_TEXT_COLOR = Color.White;

        private static readonly Color SLIDER_TRACK_COLOR = Color.FromArgb(120, 120, 120);
        private static readonly Color SLIDER_TEXT_COLOR = Color.FromArgb(60, 60, 60);
        private static readonly Color SLIDER_HANDLE_OUTLINE_COLOR = Color.Black;
        private static readonly Font SLIDER_VALUE_FONT = new Font(GH_FontServer.Standard.FontFamily, 7f, FontStyle.Italic);

        /// <summary>
        /// Display and hit-test order of the force-component radio buttons. Index i maps to grid
        /// row i / 3 and column i % 3, so reordering entries moves the buttons.
        /// </summary>
        private static readonly ShellForceType[] ComponentOrder = new ShellForceType[]
        {
            ShellForceType.Nx, ShellForceType.Ny, ShellForceType.Nxy,
            ShellForceType.Mx, ShellForceType.My, ShellForceType.Mxy,
            ShellForceType.Qx, ShellForceType.Qy,
            ShellForceType.N1, ShellForceType.N2, ShellForceType.M1, ShellForceType.M2,
            ShellForceType.SigmaX, ShellForceType.SigmaY, ShellForceType.TauXY,
            ShellForceType.Sigma1, ShellForceType.Sigma2, ShellForceType.SigmaVonMises, ShellForceType.SigmaMean, ShellForceType.TauMax
        };

        /// <summary>
        /// Order of the display-mode radio buttons, one per line. Its length matches
        /// DISPLAY_MODE_COUNT, which sizes the display section.
        /// </summary>
        private static readonly ShellDisplayMode[] DisplayModeOrder = new ShellDisplayMode[]
        {
            ShellDisplayMode.Element,
            ShellDisplayMode.Nodal,
            ShellDisplayMode.NodalSmoothed,
        };

        /// <summary>
        /// Only NodalSmoothed gets a spaced label; every other mode is shown by its enum name.
        /// </summary>
        private static string GetDisplayModeLabel(ShellDisplayMode mode)
        {
            return mode switch
            {
                ShellDisplayMode.NodalSmoothed => "Nodal smoothed",
                _ => mode.ToString(),
            };
        }

        /// <summary>
        /// Ceiling division of the component count by the column count. With 20 components and 3
        /// columns: (20 + 2) / 3 = 7 rows.
        /// </summary>
        private static int ComponentRowCount => (ComponentOrder.Length + COMPONENT_COLUMN_COUNT - 1) / COMPONENT_COLUMN_COUNT;

        /// <summary>
        /// Height of the expanded ShellForces section: three checkbox lines, an inner gap, the
        /// radio grid, the separator gap, 2 units of spacing and the unit dropdown row. With 7 rows
        /// this is 45 + 4 + 105 + 6 + 2 + 16 = 178. LayoutComponentsContent returns exactly startY
        /// plus this value, so Layout's height total stays in step.
        /// </summary>
        private float COMPONENTS_CONTENT_HEIGHT =>
            COMPONENT_CHECKBOX_COUNT * LINE_HEIGHT_NORMAL + SECTION_INNER_GAP +
            ComponentRowCount * LINE_HEIGHT_NORMAL + COMPONENT_SEPARATOR_HEIGHT + 2 + UNIT_DROPDOWN_HEIGHT;

        /// <summary>
        /// Three display-mode lines, an inner gap and two slider lines: 45 + 4 + 30 = 79.
        /// </summary>
        private float DISPLAY_SETTINGS_CONTENT_HEIGHT => DISPLAY_MODE_COUNT * LINE_HEIGHT_NORMAL + SECTION_INNER_GAP + 2 * LINE_HEIGHT_NORMAL;
        /// <summary>
        /// Three legend sliders plus the Max and Min value-box lines: 45 + 30 = 75.
        /// </summary>
        private float LEGEND_SETTINGS_CONTENT_HEIGHT => 3 * LINE_HEIGHT_NORMAL + 2 * LINE_HEIGHT_NORMAL;

        /// <summary>
        /// Owner cast to the concrete component. Every state read and write in this class goes
        /// through it.
        /// </summary>
        private ShellForceView Cmp => Owner as ShellForceView;

        /// <summary>
        /// Tab header rectangles, rebuilt by each Layout. Render draws them and RespondToMouseDown
        /// toggles the matching section on a click inside them.
        /// </summary>
        private RectangleF componentsArea;
        private RectangleF displaySettingsArea;
        private RectangleF legendSettingsArea;

        /// <summary>
        /// Content rectangles for the ShellForces section. ClearComponentsRects sets them to Empty
        /// while the section is collapsed, so no hit test inside them can succeed.
        /// </summary>
        private RectangleF componentsCheckboxGroupArea;
        private RectangleF numbersCheckBox;
        private RectangleF crossSectionCheckBox;
        private RectangleF legendCheckBox;
        private RectangleF componentsGroupArea;
        private RectangleF _forceUnitDropdownBounds;
        private RectangleF _lengthUnitDropdownBounds;
        /// <summary>
        /// Parallel to ComponentOrder: index i holds the radio square and the label cell for
        /// ComponentOrder[i].
        /// </summary>
        private readonly RectangleF[] _componentRadios = new RectangleF[ComponentOrder.Length];
        private readonly RectangleF[] _componentLabelCells = new RectangleF[ComponentOrder.Length];
        private RectangleF _componentSeparatorBounds;

        private RectangleF displayGroupArea;
        private readonly RectangleF[] _displayModeRadios = new RectangleF[DisplayModeOrder.Length];

        private RectangleF legendGroupArea;
        private RectangleF legendMaxBox;
        private RectangleF legendMinBox;

        /// <summary>
        /// Describes one slider: the value range and display precision, delegates bound to a
        /// property of the owner, and the track rectangle in canvas coordinates. AffectsGeometry
        /// decides whether changes expire the solution or only redraw the preview.
        /// </summary>
        private class SliderSpec
        {
            public string Label;
            public double Min, Max;
            public int Decimals;
            public bool AffectsGeometry;
            /// <summary>
            /// Get and Set read and write the owner's property directly, so a slider keeps no copy
            /// of its value.
            /// </summary>
            public System.Func<double> Get;
            public System.Action<double> Set;
            public RectangleF Track;
        }

        /// <summary>
        /// Sliders of all expanded sections, rebuilt in each Layout. Render tells which section a
        /// slider belongs to by testing whether its track lies inside that section's group area.
        /// </summary>
        private readonly List<SliderSpec> _sliders = new();
        /// <summary>
        /// Slider being dragged, set on mouse down and cleared on mouse up or when the settings
        /// dialog opens. While it is set, mouse moves drive it.
        /// </summary>
        private SliderSpec _activeSlider;

        public ShellForceViewAttributes(ShellForceView owner) : base(owner)
        {
        }

        /// <summary>
        /// Builds a SliderSpec whose range and decimals come from the owner's SliderConfigs entry
        /// for the label, falling back to the given defaults. A range changed in the settings
        /// dialog therefore takes effect on the next Layout.
        /// </summary>
        private SliderSpec MakeSlider(string label, double defMin, double defMax, int defDecimals, bool affectsGeometry, System.Func<double> get, System.Action<double> set, RectangleF track)
        {
            // The label doubles as the config key, so two sliders with the same label would share
            // one stored range.
            var cfg = SliderConfigStore.GetOrDefault(Cmp.SliderConfigs, label, defMin, defMax, defDecimals);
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
        /// Computes the extra height needed for the headers and the expanded sections, grows Bounds
        /// by it, then places each section top to bottom starting at the bottom of the base layout.
        /// The height sum and the placement walk must add the same gaps in the same order, or the
        /// controls would spill past the bounds.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            // base.Layout has already sized the standard component and its parameters. Everything
            // added here goes below that original bottom.
            RectangleF bounds = GH_Convert.ToRectangle(Bounds);
            float originalBottom = bounds.Bottom;

            // Each tab adds a gap plus its header height. An expanded tab adds another gap plus
            // its fixed content height. With all three expanded: 3 * (4 + 14) + (4 + 178) + (4 +
            // 79) + (4 + 75) + 3 = 405.
            float extraHeight = SECTION_GAP + TAB_HEIGHT;
            if (Cmp.IsComponentsTabExpanded)
            {
                extraHeight += SECTION_GAP + COMPONENTS_CONTENT_HEIGHT;
            }
            extraHeight += SECTION_GAP + TAB_HEIGHT;
            if (Cmp.IsDisplaySettingsTabExpanded)
            {
                extraHeight += SECTION_GAP + DISPLAY_SETTINGS_CONTENT_HEIGHT;
            }

            extraHeight += SECTION_GAP + TAB_HEIGHT;
            if (Cmp.IsLegendSettingsTabExpanded)
            {
                extraHeight += SECTION_GAP + LEGEND_SETTINGS_CONTENT_HEIGHT;
            }
            extraHeight += BOTTOM_PADDING;

            // Bounds must be enlarged before the content is placed, because the layout helpers
            // size controls from bounds.Left, Right and Width.
            bounds.Height += extraHeight;
            Bounds = bounds;

            float contentLeft = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float contentWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2f);
            // Placement starts at the original bottom, so the added area begins right below the
            // parameter grips.
            float currentY = originalBottom;

            // Sliders are re-added by the expanded sections' layout helpers, so a collapsed
            // section leaves no sliders to draw or hit.
            _sliders.Clear();

            currentY += SECTION_GAP;
            componentsArea = new RectangleF(contentLeft, currentY, contentWidth, TAB_HEIGHT);
            currentY += TAB_HEIGHT;
            if (Cmp.IsComponentsTabExpanded)
            {
                currentY += SECTION_GAP;
                currentY = LayoutComponentsContent(bounds, currentY);
            }
            else
            {
                // Collapsed sections clear their rectangles to Empty. Stale rectangles from an
                // earlier expanded layout would otherwise still catch clicks.
                ClearComponentsRects();
            }

            currentY += SECTION_GAP;
            displaySettingsArea = new RectangleF(contentLeft, currentY, contentWidth, TAB_HEIGHT);
            currentY += TAB_HEIGHT;
            if (Cmp.IsDisplaySettingsTabExpanded)
            {
                currentY += SECTION_GAP;
                currentY = LayoutDisplaySettingsContent(bounds, currentY);
            }
            else
            {
                // An empty rectangle contains no point, so these radios become unclickable while
                // the tab is collapsed.
                displayGroupArea = RectangleF.Empty;
                for (int i = 0; i < _displayModeRadios.Length; i++) _displayModeRadios[i] = RectangleF.Empty;
            }

            currentY += SECTION_GAP;
            legendSettingsArea = new RectangleF(contentLeft, currentY, contentWidth, TAB_HEIGHT);
            currentY += TAB_HEIGHT;
            if (Cmp.IsLegendSettingsTabExpanded)
            {
                currentY += SECTION_GAP;
                currentY = LayoutLegendSettingsContent(bounds, currentY);
            }
            else
            {
                legendGroupArea = RectangleF.Empty;
                legendMaxBox = legendMinBox = RectangleF.Empty;
            }
        }

        /// <summary>
        /// Places the three checkboxes, the 3-column radio grid, the separator and the two unit
        /// dropdowns, and returns the y just below the section. It returns startY +
        /// COMPONENTS_CONTENT_HEIGHT, not the y it walked, so the total always matches Layout's
        /// precomputed height.
        /// </summary>
        private float LayoutComponentsContent(RectangleF bounds, float startY)
        {
            float groupLeft = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float groupWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2f);

            float controlX = bounds.Right - CONTROL_RIGHT_MARGIN;
            float checkboxGroupTop = startY;
            float y = startY;

            numbersCheckBox = CreateControlRect(controlX, y);
            y += LINE_HEIGHT_NORMAL;

            crossSectionCheckBox = CreateControlRect(controlX, y);
            y += LINE_HEIGHT_NORMAL;

            legendCheckBox = CreateControlRect(controlX, y);
            y += LINE_HEIGHT_NORMAL;

            // The capsule starts COMPONENT_CELL_INNER_GAP above the first checkbox so the boxes
            // are not flush with its top edge. Its height covers three lines plus 2.
            componentsCheckboxGroupArea = new RectangleF(groupLeft, checkboxGroupTop - COMPONENT_CELL_INNER_GAP, groupWidth, LINE_HEIGHT_NORMAL * COMPONENT_CHECKBOX_COUNT + 2);

            // The radio grid starts one inner gap below the last checkbox line.
            float radioTopY = y + SECTION_INNER_GAP;

            float contentLeft = bounds.Left + MENU_LEFT_MARGIN;
            // The grid's right edge is the right edge of the checkbox column (right margin minus
            // control size), so the last radio column lines up with the checkboxes above.
            float contentRight = bounds.Right - CONTROL_RIGHT_MARGIN + CONTROL_SIZE;
            // Column width is the grid width split three ways, but never below 12, so very narrow
            // components still get positive label widths.
            float colWidth = MathF.Max(12f, (contentRight - contentLeft) / COMPONENT_COLUMN_COUNT);

            for (int i = 0; i < ComponentOrder.Length; i++)
            {
                int row = i / COMPONENT_COLUMN_COUNT;
                int col = i % COMPONENT_COLUMN_COUNT;
                // Rows 4 and later are shifted down by the separator height. For example, i = 12
                // gives row 4, col 0, cellY = radioTopY + 60 + 6.
                float extraGap = (row >= FORCE_COMPONENT_ROW_COUNT) ? COMPONENT_SEPARATOR_HEIGHT : 0;
                float cellLeft = contentLeft + col * colWidth;
                float cellY = radioTopY + row * LINE_HEIGHT_NORMAL + extraGap;

                float radioX = cellLeft;
                float labelX = radioX + CONTROL_SIZE + COMPONENT_CELL_INNER_GAP;
                float labelW = MathF.Max(1f, colWidth - CONTROL_SIZE - COMPONENT_CELL_INNER_GAP);

                _componentRadios[i] = CreateControlRect(radioX, cellY);
                _componentLabelCells[i] = new RectangleF(labelX, cellY, labelW, LINE_HEIGHT_NORMAL);
            }

            // 60 equals FORCE_COMPONENT_ROW_COUNT * LINE_HEIGHT_NORMAL (4 * 15), the bottom of row
            // 3. Adding half the separator height puts the line in the middle of the 6-unit gap
            // before row 4. The rectangle has zero height and only its Y and horizontal extent are
            // used.
            float sepY = radioTopY + 60 + COMPONENT_SEPARATOR_HEIGHT / 2f;
            _componentSeparatorBounds = new RectangleF(contentLeft, sepY, contentRight - contentLeft, 0f);

            // The dropdown row sits below all grid rows, the separator gap and a 2-unit spacing:
            // radioTopY + 105 + 6 + 2.
            float unitY = radioTopY + ComponentRowCount * LINE_HEIGHT_NORMAL + COMPONENT_SEPARATOR_HEIGHT + UNIT_SPACING;
            // Two dropdowns of width ddHalf with UNIT_SPACING between them span 2 * ((W - 4) / 2 -
            // 1) + 2 = W - 4, exactly the group width.
            float ddHalf = (bounds.Width - 2 * COMPONENT_MARGIN_HORIZONTAL) / 2f - 1f;
            _forceUnitDropdownBounds = new RectangleF(groupLeft, unitY, ddHalf, UNIT_DROPDOWN_HEIGHT);
            _lengthUnitDropdownBounds = new RectangleF(groupLeft + ddHalf + UNIT_SPACING, unitY, ddHalf, UNIT_DROPDOWN_HEIGHT);

            // The grid capsule encloses the rows, the separator gap and the dropdown row, starting
            // one inner gap above the first radio line.
            float groupContentHeight = ComponentRowCount * LINE_HEIGHT_NORMAL + COMPONENT_SEPARATOR_HEIGHT + COMPONENT_CELL_INNER_GAP + UNIT_DROPDOWN_HEIGHT;
            componentsGroupArea = new RectangleF(groupLeft, radioTopY - COMPONENT_CELL_INNER_GAP, groupWidth, groupContentHeight + COMPONENT_CELL_INNER_GAP);

            return startY + COMPONENTS_CONTENT_HEIGHT;
        }

        /// <summary>
        /// Places the display-mode radios in the right control column, then the TextSize and
        /// Decimals sliders. Returns the y below the section's fixed height.
        /// </summary>
        private float LayoutDisplaySettingsContent(RectangleF bounds, float startY)
        {
            float groupLeft = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float groupWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2f);

            // Slider tracks begin after a fixed label column and end just inside the right edge.
            // Their width is floored at 20 so the mouse-to-value mapping never divides by zero.
            float trackLeft = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
            float trackRight = bounds.Right - CONTROL_FILL_MARGIN - SLIDER_RIGHT_MARGIN;
            float trackW = MathF.Max(20f, trackRight - trackLeft);

            float controlX = bounds.Right - CONTROL_RIGHT_MARGIN;

            float y = startY;
            for (int i = 0; i < DisplayModeOrder.Length; i++)
            {
                _displayModeRadios[i] = CreateControlRect(controlX, y);
                y += LINE_HEIGHT_NORMAL;
            }

            // One inner gap separates the radios from the sliders. This matches the
            // SECTION_INNER_GAP counted in DISPLAY_SETTINGS_CONTENT_HEIGHT.
            y += SECTION_INNER_GAP;

            _sliders.Add(MakeSlider("TextSize", 1.0, 50.0, 0, false,
                () => Cmp.TextSize,
                v => Cmp.TextSize = v,
                new RectangleF(trackLeft, y, trackW, LINE_HEIGHT_NORMAL)));
            y += LINE_HEIGHT_NORMAL;

            // The Decimals setter rounds and clamps the slider value at 0 before storing it, since
            // the owner property holds a whole count.
            _sliders.Add(MakeSlider("Decimals", 0.0, 8.0, 0, false,
                () => Cmp.DisplayDecimals,
                v => Cmp.DisplayDecimals = (int)System.Math.Round(System.Math.Max(0, v)),
                new RectangleF(trackLeft, y, trackW, LINE_HEIGHT_NORMAL)));

            // This capsule doubles as the filter in RenderDisplaySettingsContent. Only sliders
            // whose track's top-left corner falls inside it are drawn there.
            displayGroupArea = new RectangleF(groupLeft, startY - COMPONENT_CELL_INNER_GAP, groupWidth, DISPLAY_SETTINGS_CONTENT_HEIGHT + 2);

            return startY + DISPLAY_SETTINGS_CONTENT_HEIGHT;
        }

        /// <summary>
        /// Places the Loc X, Loc Y and Size sliders, each defaulting to 0..1 with two decimals,
        /// followed by the Max and Min override boxes. Returns the y below the section.
        /// </summary>
        private float LayoutLegendSettingsContent(RectangleF bounds, float startY)
        {
            float groupLeft = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float groupWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2f);

            float trackLeft = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
            float trackRight = bounds.Right - CONTROL_FILL_MARGIN - SLIDER_RIGHT_MARGIN;
            float trackW = MathF.Max(20f, trackRight - trackLeft);

            // The value boxes are right-aligned to the same inner edge as the slider tracks.
            float valueBoxX = bounds.Right - CONTROL_FILL_MARGIN - VALUE_BOX_WIDTH - SLIDER_RIGHT_MARGIN;

            float y = startY;

            _sliders.Add(MakeSlider("Loc X", 0.0, 1.0, 2, false,
                () => Cmp.LegendLocationX,
                v => Cmp.LegendLocationX = v,
                new RectangleF(trackLeft, y, trackW, LINE_HEIGHT_NORMAL)));
            y += LINE_HEIGHT_NORMAL;

            _sliders.Add(MakeSlider("Loc Y", 0.0, 1.0, 2, false,
                () => Cmp.LegendLocationY,
                v => Cmp.LegendLocationY = v,
                new RectangleF(trackLeft, y, trackW, LINE_HEIGHT_NORMAL)));
            y += LINE_HEIGHT_NORMAL;

            _sliders.Add(MakeSlider("Size", 0.0, 1.0, 2, false,
                () => Cmp.LegendSize,
                v => Cmp.LegendSize = v,
                new RectangleF(trackLeft, y, trackW, LINE_HEIGHT_NORMAL)));
            y += LINE_HEIGHT_NORMAL;

            // The value boxes are shorter than a line, so they are offset by 1 to sit inside their
            // 15-unit line.
            legendMaxBox = new RectangleF(valueBoxX, y + 1f, VALUE_BOX_WIDTH, VALUE_BOX_HEIGHT);
            y += LINE_HEIGHT_NORMAL;
            legendMinBox = new RectangleF(valueBoxX, y + 1f, VALUE_BOX_WIDTH, VALUE_BOX_HEIGHT);

            // The legend capsule also filters which sliders RenderLegendSettingsContent draws.
            legendGroupArea = new RectangleF(groupLeft, startY - COMPONENT_CELL_INNER_GAP, groupWidth, LEGEND_SETTINGS_CONTENT_HEIGHT + 2);

            return startY + LEGEND_SETTINGS_CONTENT_HEIGHT;
        }

        /// <summary>
        /// Sets every ShellForces rectangle to Empty so the section's controls can neither be drawn
        /// in stale places nor hit while it is collapsed.
        /// </summary>
        private void ClearComponentsRects()
        {
            componentsCheckboxGroupArea = RectangleF.Empty;
            numbersCheckBox = crossSectionCheckBox = legendCheckBox = RectangleF.Empty;
            componentsGroupArea = RectangleF.Empty;
            for (int i = 0; i < _componentRadios.Length; i++)
            {
                _componentRadios[i] = RectangleF.Empty;
                _componentLabelCells[i] = RectangleF.Empty;
            }
            _forceUnitDropdownBounds = _lengthUnitDropdownBounds = RectangleF.Empty;
            _componentSeparatorBounds = RectangleF.Empty;
        }

        private RectangleF CreateControlRect(float x, float y)
        {
            return new RectangleF(x, y, CONTROL_SIZE, CONTROL_SIZE);
        }

        /// <summary>
        /// Draws the standard component first, then the three headers and the expanded sections'
        /// contents in the same order Layout placed them.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Custom content is drawn only on the Objects channel, so wires and other channels get
            // no extra drawing.
            if (channel != GH_CanvasChannel.Objects)
            {
                return;
            }

            RenderTab(graphics, componentsArea, "ShellForces");
            if (Cmp.IsComponentsTabExpanded)
            {
                RenderComponentsContent(graphics);
            }

            RenderTab(graphics, displaySettingsArea, "DisplaySettings");
            if (Cmp.IsDisplaySettingsTabExpanded)
            {
                RenderDisplaySettingsContent(graphics);
            }

            RenderTab(graphics, legendSettingsArea, "LegendSettings");
            if (Cmp.IsLegendSettingsTabExpanded)
            {
                RenderLegendSettingsContent(graphics);
            }
        }

        /// <summary>
        /// Draws a header as a black capsule with centred bold white text. The capsule follows the
        /// component's selected and locked state.
        /// </summary>
        private void RenderTab(Graphics graphics, RectangleF area, string label)
        {
            SolidBrush brush = new SolidBrush(TAB_TEXT_COLOR);
            GH_Capsule capsule = GH_Capsule.CreateCapsule(area, GH_Palette.Black, 2, 4);
            capsule.Render(graphics, Selected, Cmp.Locked, false);
            capsule.Dispose();

            StringFormat stringFormat = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };

            graphics.DrawString(label, GH_FontServer.StandardBold, brush, area, stringFormat);
            brush.Dispose();
            stringFormat.Dispose();
        }

        /// <summary>
        /// Draws the checkbox labels and boxes, the radio grid with its short labels, the separator
        /// line and the two unit dropdowns, all at the rectangles stored by Layout. It assumes the
        /// section is expanded, which Render checks.
        /// </summary>
        private void RenderComponentsContent(Graphics graphics)
        {
            Font font = GH_FontServer.Small;
            float contentLeft = Bounds.Left + MENU_LEFT_MARGIN;

            // While the owner reports the cross-section option as locked, both its label and its
            // checkbox are drawn in the disabled grey.
            bool crossSectionEnabled = !Cmp.IsCrossSectionLocked;

            RenderGroupCapsule(graphics, componentsCheckboxGroupArea);
            SolidBrush brush = new SolidBrush(TEXT_COLOR);
            SolidBrush lockedBrush = new SolidBrush(DISABLED_COLOR);

            graphics.DrawString("Numbers", font, brush, contentLeft, numbersCheckBox.Top);
            graphics.DrawString("CrossSection", font, crossSectionEnabled ? brush : lockedBrush, contentLeft, crossSectionCheckBox.Top);
            graphics.DrawString("Legend", font, brush, contentLeft, legendCheckBox.Top);

            DrawCheckBox(graphics, numbersCheckBox, Cmp.ShowNumbers);
            DrawCheckBox(graphics, crossSectionCheckBox, Cmp.UseCrossSection, crossSectionEnabled);
            DrawCheckBox(graphics, legendCheckBox, Cmp.ShowLegend);

            RenderGroupCapsule(graphics, componentsGroupArea);
            using StringFormat stringFormat = new StringFormat
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Near,
                Trimming = StringTrimming.EllipsisCharacter,
                FormatFlags = StringFormatFlags.NoWrap
            };

            // Labels use the NoWrap and ellipsis format so a long short-label is cut to its cell
            // instead of overlapping the next column. The radio is filled when it matches the
            // owner's SelectedForceType.
            for (int i = 0; i < ComponentOrder.Length; i++)
            {
                graphics.DrawString(ShellForceComponents.GetShortLabel(ComponentOrder[i]), font, brush, _componentLabelCells[i], stringFormat);
                DrawRadioButton(graphics, _componentRadios[i], Cmp.SelectedForceType == ComponentOrder[i]);
            }

            // Anti-aliasing is switched on only for the separator and reset afterwards, so later
            // rectangle drawing stays crisp.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var sepPen = new Pen(SLIDER_TRACK_COLOR, SLIDER_TRACK_WEIGHT))
            {
                graphics.DrawLine(sepPen, _componentSeparatorBounds.Left, _componentSeparatorBounds.Y, _componentSeparatorBounds.Right, _componentSeparatorBounds.Y);
            }
            graphics.SmoothingMode = SmoothingMode.None;

            // Dropdown captions are the enum names of the currently selected units. Clicking one
            // opens the menus built in ShowForceUnitMenu and ShowLengthUnitMenu.
            DropdownRenderer.DrawDropdown(graphics, _forceUnitDropdownBounds, Cmp.SelectedForceUnit.ToString(), Cmp, Selected, 4f);
            DropdownRenderer.DrawDropdown(graphics, _lengthUnitDropdownBounds, Cmp.SelectedLengthUnit.ToString(), Cmp, Selected, 4f);

            brush.Dispose();
            lockedBrush.Dispose();
        }

        /// <summary>
        /// Draws the display-mode radios with their labels, then the sliders whose tracks fall
        /// inside this section's group area.
        /// </summary>
        private void RenderDisplaySettingsContent(Graphics graphics)
        {
            RenderGroupCapsule(graphics, displayGroupArea);
            Font font = GH_FontServer.Small;
            float contentLeft = Bounds.Left + MENU_LEFT_MARGIN;
            SolidBrush brush = new SolidBrush(TEXT_COLOR);
            for (int i = 0; i < DisplayModeOrder.Length; i++)
            {
                graphics.DrawString(GetDisplayModeLabel(DisplayModeOrder[i]), font, brush, contentLeft, _displayModeRadios[i].Top);
                DrawRadioButton(graphics, _displayModeRadios[i], Cmp.DisplayMode == DisplayModeOrder[i]);
            }
            brush.Dispose();

            foreach (var s in _sliders)
            {
                // _sliders can hold both display and legend sliders, so the containment test keeps
                // legend sliders out of this section.
                if (!displayGroupArea.Contains(s.Track.Left, s.Track.Top)) continue;
                DrawSlider(graphics, s);
            }
        }

        private void RenderLegendSettingsContent(Graphics graphics)
        {
            RenderGroupCapsule(graphics, legendGroupArea);

            // Same filter as the display section. Only sliders placed inside the legend capsule
            // are drawn here.
            foreach (var s in _sliders)
            {
                if (!legendGroupArea.Contains(s.Track.Left, s.Track.Top)) continue;
                DrawSlider(graphics, s);
            }

            // A NaN override is shown as "auto"; any other value is shown with up to three
            // decimals.
            DrawValueBox(graphics, "Max", legendMaxBox, FormatOverride(Cmp.LegendMaxOverride));
            DrawValueBox(graphics, "Min", legendMinBox, FormatOverride(Cmp.LegendMinOverride));
        }

        /// <summary>
        /// Draws a content capsule using the palette Grasshopper would pick for the owner, so the
        /// group matches its normal, warning or error colouring.
        /// </summary>
        private void RenderGroupCapsule(Graphics graphics, RectangleF area)
        {
            GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Cmp);
            GH_Capsule capsule = GH_Capsule.CreateCapsule(area, palette, 2, 0);
            capsule.Render(graphics, Selected, Cmp.Locked, Cmp.Hidden);
            capsule.Dispose();
        }

        /// <summary>
        /// NaN marks an override as unset. For example, 12.34567 renders as "12.346".
        /// </summary>
        private static string FormatOverride(double v)
        {
            return double.IsNaN(v) ? "auto" : v.ToString("0.###");
        }

        /// <summary>
        /// Draws the slider's label in the left column, a horizontal track with end ticks, the
        /// current value centred on the track, and a round handle at the value's position.
        /// </summary>
        private void DrawSlider(Graphics graphics, SliderSpec s)
        {
            RectangleF track = s.Track;
            float y = track.Y + track.Height / 2f;

            using (var brush = new SolidBrush(TEXT_COLOR))
            {
                graphics.DrawString(s.Label, GH_FontServer.Small, brush, Bounds.Left + MENU_LEFT_MARGIN, track.Y + CONTROL_FILL_MARGIN);
            }

            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var trackPen = new Pen(SLIDER_TRACK_COLOR, SLIDER_TRACK_WEIGHT))
            {
                graphics.DrawLine(trackPen, track.Left, y, track.Right, y);
                float th = SLIDER_HANDLE_RADIUS;
                graphics.DrawLine(trackPen, track.Left, y - th, track.Left, y + th);
                graphics.DrawLine(trackPen, track.Right, y - th, track.Right, y + th);
            }

            // The value is mapped to a 0..1 fraction of the range. If the range is effectively
            // zero the handle sits at the left end. For example, TextSize 10 in 1..50 gives t = 9
            // / 49 ≈ 0.18.
            double range = s.Max - s.Min;
            // A value outside the configured range is clamped, so the handle stays on the track
            // even after the range is narrowed.
            double t = range > 1e-12 ? (s.Get() - s.Min) / range : 0.0;
            t = System.Math.Max(0.0, System.Math.Min(1.0, t));
            float handleX = track.Left + (float)t * track.Width;

            // The value text is drawn over the track before the handle, so the handle is painted
            // on top where they overlap.
            string valStr = FormatSliderValue(s.Get(), s.Decimals);
            using StringFormat centerFmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            using (var textBrush = new SolidBrush(SLIDER_TEXT_COLOR))
            {
                graphics.DrawString(valStr, SLIDER_VALUE_FONT, textBrush, track, centerFmt);
            }

            // The handle is a white disc with a black outline of radius SLIDER_HANDLE_RADIUS,
            // centred on the track line.
            float hr = SLIDER_HANDLE_RADIUS;
            graphics.FillEllipse(Brushes.White, handleX - hr, y - hr, 2 * hr, 2 * hr);
            using (var outline = new Pen(SLIDER_HANDLE_OUTLINE_COLOR, SLIDER_TRACK_WEIGHT))
            {
                graphics.DrawEllipse(outline, handleX - hr, y - hr, 2 * hr, 2 * hr);
            }
            graphics.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Draws a left-column label and a white bordered box with the value right-aligned inside
        /// it.
        /// </summary>
        private void DrawValueBox(Graphics graphics, string label, RectangleF box, string value)
        {
            using (var textBrush = new SolidBrush(TEXT_COLOR))
            {
                graphics.DrawString(label, GH_FontServer.Small, textBrush, Bounds.Left + MENU_LEFT_MARGIN, box.Top - 1f);
            }
            using (var bg = new SolidBrush(Color.White))
            {
                graphics.FillRectangle(bg, box);
            }
            graphics.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            using StringFormat fmt = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
            using (var textBrush = new SolidBrush(Color.Black))
            {
                // Inflating by -3 horizontally keeps right-aligned text off the border.
                graphics.DrawString(value, GH_FontServer.Small, textBrush, RectangleF.Inflate(box, -3, 0), fmt);
            }
        }

        /// <summary>
        /// Draws a white box with a border and, when checked, a filled square inset by
        /// CONTROL_FILL_MARGIN. Disabled boxes use the grey for both.
        /// </summary>
        private void DrawCheckBox(Graphics graphics, RectangleF rect, bool isChecked, bool enabled = true)
        {
            graphics.FillRectangle(Brushes.White, rect);
            using (Pen pen = new Pen(enabled ? Color.Black : DISABLED_COLOR))
            {
                graphics.DrawRectangle(pen, Rectangle.Round(rect));
            }

            if (isChecked)
            {
                // With CONTROL_SIZE 10 and margin 2, the marker is a 6 by 6 square centred in the
                // box.
                RectangleF fillRect = new RectangleF(rect.X + CONTROL_FILL_MARGIN, rect.Y + CONTROL_FILL_MARGIN,
                                                    rect.Width - CONTROL_FILL_MARGIN * 2, rect.Height - CONTROL_FILL_MARGIN * 2);
                using (SolidBrush brush = new SolidBrush(enabled ? CONTROL_FILL_COLOR : DISABLED_COLOR))
                {
                    graphics.FillRectangle(brush, fillRect);
                }
            }
        }

        /// <summary>
        /// Draws a circle outline and, when selected, a filled circle inset by the same margin as
        /// the checkbox marker. Anti-aliasing is restored to None afterwards.
        /// </summary>
        private void DrawRadioButton(Graphics graphics, RectangleF rect, bool isSelected)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawEllipse(Pens.Black, rect);

            if (isSelected)
            {
                RectangleF fillRect = new RectangleF(rect.X + CONTROL_FILL_MARGIN, rect.Y + CONTROL_FILL_MARGIN,
                                                    rect.Width - CONTROL_FILL_MARGIN * 2, rect.Height - CONTROL_FILL_MARGIN * 2);
                using (SolidBrush brush = new SolidBrush(CONTROL_FILL_COLOR))
                {
                    graphics.FillEllipse(brush, fillRect);
                }
            }

            graphics.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Left clicks are tested in priority order: unit dropdowns, tab headers, checkboxes and
        /// component radios, display-mode radios, override boxes, then sliders. The first hit
        /// handles the click. A slider hit returns Capture so later move and up events come back to
        /// this object.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Dropdowns are tested first and only while the section is expanded, because their
                // rectangles lie inside the section content.
                if (Cmp.IsComponentsTabExpanded)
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

                // Toggling a tab changes the component's height, so Layout must run at once.
                // Otherwise the next hit tests would use the old rectangles.
                if (componentsArea.Contains(e.CanvasLocation))
                {
                    Cmp.IsComponentsTabExpanded = !Cmp.IsComponentsTabExpanded;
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

                // Checkbox and radio changes alter what the component produces, so they expire the
                // solution instead of only redrawing.
                if (Cmp.IsComponentsTabExpanded)
                {
                    if (numbersCheckBox.Contains(e.CanvasLocation))
                    {
                        Cmp.ShowNumbers = !Cmp.ShowNumbers;
                        Cmp.ExpireSolution(true);
                        return GH_ObjectResponse.Handled;
                    }
                    if (crossSectionCheckBox.Contains(e.CanvasLocation))
                    {
                        // A click on a locked cross-section box is still reported as handled but
                        // changes nothing, so it does not fall through to other handlers.
                        if (!Cmp.IsCrossSectionLocked)
                        {
                            Cmp.ShowCrossSection = !Cmp.ShowCrossSection;
                            Cmp.ExpireSolution(true);
                        }
                        return GH_ObjectResponse.Handled;
                    }
                    if (legendCheckBox.Contains(e.CanvasLocation))
                    {
                        Cmp.ShowLegend = !Cmp.ShowLegend;
                        Cmp.ExpireSolution(true);
                        return GH_ObjectResponse.Handled;
                    }

                    // Each SelectForceType call both tests the rectangle and applies the
                    // selection, so the loop stops at the first hit.
                    for (int i = 0; i < ComponentOrder.Length; i++)
                    {
                        if (SelectForceType(_componentRadios[i], e.CanvasLocation, ComponentOrder[i]))
                            return GH_ObjectResponse.Handled;
                    }
                }

                if (Cmp.IsDisplaySettingsTabExpanded)
                {
                    for (int i = 0; i < DisplayModeOrder.Length; i++)
                    {
                        if (SelectDisplayMode(_displayModeRadios[i], e.CanvasLocation, DisplayModeOrder[i]))
                            return GH_ObjectResponse.Handled;
                    }
                }

                // Clicking an override box opens an inline text editor. Its callback stores the
                // parsed value and expires the solution.
                if (Cmp.IsLegendSettingsTabExpanded)
                {
                    if (legendMaxBox.Contains(e.CanvasLocation))
                    {
                        ShowOverrideInput(legendMaxBox, Cmp.LegendMaxOverride, v => { Cmp.LegendMaxOverride = v; Cmp.ExpireSolution(true); });
                        return GH_ObjectResponse.Handled;
                    }
                    if (legendMinBox.Contains(e.CanvasLocation))
                    {
                        ShowOverrideInput(legendMinBox, Cmp.LegendMinOverride, v => { Cmp.LegendMinOverride = v; Cmp.ExpireSolution(true); });
                        return GH_ObjectResponse.Handled;
                    }
                }

                // A slider click jumps the value to the clicked position right away and starts the
                // drag that RespondToMouseMove continues.
                foreach (var s in _sliders)
                {
                    if (SliderHitTest(s, e.CanvasLocation))
                    {
                        _activeSlider = s;
                        UpdateSliderFromMouse(s, e.CanvasLocation.X);
                        ApplySliderDrag(s);
                        // Capture keeps receiving move and up events even when the pointer leaves
                        // the component.
                        return GH_ObjectResponse.Capture;
                    }
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// While a slider is being dragged with the left button held, each move maps the pointer's
        /// x onto the slider. The pointer's y is ignored once the drag has started.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_activeSlider != null && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                UpdateSliderFromMouse(_activeSlider, e.CanvasLocation.X);
                ApplySliderDrag(_activeSlider);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Ends a drag. Geometry-affecting sliders expire the solution only here, on release, so a
        /// drag does not trigger a solve for every move. Other sliders get a final preview redraw.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_activeSlider != null)
            {
                var s = _activeSlider;
                _activeSlider = null;
                if (s.AffectsGeometry)
                {
                    Cmp.ExpireSolution(true);
                }
                else
                {
                    RedrawPreviewOnly();
                }
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Double-clicking a slider opens its settings dialog instead of starting a drag.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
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
        /// Shows a modal dialog seeded with the slider's label, decimals, range and current value.
        /// On OK it stores the new range under the label and applies the chosen value.
        /// </summary>
        private void OpenSliderSettings(SliderSpec s)
        {
            // The double-click's first press has already started a drag, so it is cancelled before
            // the modal dialog takes over the mouse.
            _activeSlider = null;

            using (var form = new Common.UI.NumberSliderSettingsForm(s.Label, s.Decimals, s.Max, s.Min, s.Get()))
            {
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Saving into SliderConfigs is what makes the new range persist: MakeSlider
                    // reads it back on every later Layout.
                    Cmp.SliderConfigs[s.Label] = new Common.Settings.SliderConfig(form.MinValue, form.MaxValue, form.Decimals);
                    s.Set(form.CurrentValue);

                    if (s.AffectsGeometry)
                    {
                        Cmp.ExpireSolution(true);
                    }
                    else
                    {
                        // Layout rebuilds the SliderSpecs so the new Min, Max and Decimals are
                        // used for drawing and dragging straight away.
                        Layout();
                        RedrawPreviewOnly();
                    }

                    // The canvas is refreshed in both branches so the slider shows its new value
                    // and range.
                    Instances.ActiveCanvas?.Refresh();
                }
            }
        }

        /// <summary>
        /// Hit-tests one component radio. On a hit it sets the owner's force type, expires the
        /// solution and returns true so the caller stops looking.
        /// </summary>
        private bool SelectForceType(RectangleF rect, PointF loc, ShellForceType type)
        {
            if (rect.Contains(loc))
            {
                Cmp.SelectedForceType = type;
                Cmp.ExpireSolution(true);
                return true;
            }
            return false;
        }

        private bool SelectDisplayMode(RectangleF rect, PointF loc, ShellDisplayMode mode)
        {
            if (rect.Contains(loc))
            {
                Cmp.DisplayMode = mode;
                Cmp.ExpireSolution(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The hit area is the track widened by the handle radius on each side and by 2 vertically.
        /// A handle drawn at either end of the track can still be grabbed.
        /// </summary>
        private bool SliderHitTest(SliderSpec s, PointF loc)
        {
            return RectangleF.Inflate(s.Track, SLIDER_HANDLE_RADIUS, COMPONENT_CELL_INNER_GAP).Contains(loc);
        }

        /// <summary>
        /// Maps the pointer's x to a fraction of the track, clamps it to 0..1, scales it into
        /// Min..Max and rounds it to the slider's decimals before writing it to the owner. For
        /// example, on a 100-wide track with range 0..8 and 0 decimals, x = Left + 30 gives 2.4,
        /// which rounds to 2.
        /// </summary>
        private void UpdateSliderFromMouse(SliderSpec s, float mouseX)
        {
            // Track.Width is at least 20 because of the MathF.Max in layout, so this division is
            // defined.
            float t = (mouseX - s.Track.Left) / s.Track.Width;
            t = System.Math.Max(0f, System.Math.Min(1f, t));
            double v = s.Min + t * (s.Max - s.Min);
            v = RoundToDecimals(v, s.Decimals);
            s.Set(v);
        }

        /// <summary>
        /// Positive decimals use fixed-point format, capped at 15 digits. Zero or negative decimals
        /// show the value rounded to a whole number, for example 3.6 becomes "4".
        /// </summary>
        private static string FormatSliderValue(double v, int decimals)
        {
            if (decimals > 0)
            {
                int clamped = System.Math.Min(15, decimals);
                return v.ToString("F" + clamped);
            }
            return ((long)System.Math.Round(v)).ToString();
        }

        /// <summary>
        /// Math.Round accepts only 0 to 15 fractional digits, so the slider's decimals are clamped
        /// into that range first.
        /// </summary>
        private static double RoundToDecimals(double v, int decimals)
        {
            int d = System.Math.Max(0, System.Math.Min(15, decimals));
            return System.Math.Round(v, d);
        }

        /// <summary>
        /// During a drag, geometry-affecting sliders only repaint the canvas. The solve happens on
        /// mouse up. Other sliders redraw the viewport preview on every move.
        /// </summary>
        private void ApplySliderDrag(SliderSpec s)
        {
            if (s.AffectsGeometry)
            {
                Instances.ActiveCanvas?.Refresh();
            }
            else
            {
                RedrawPreviewOnly();
            }
        }

        /// <summary>
        /// Expires just the owner's preview, without re-solving, then redraws the active Rhino
        /// views and the canvas so the change shows at once.
        /// </summary>
        private void RedrawPreviewOnly()
        {
            Cmp.ExpirePreview(true);
            Rhino.RhinoDoc.ActiveDoc?.Views.Redraw();
            Instances.ActiveCanvas?.Refresh();
        }

        /// <summary>
        /// Opens a one-line text box under the given box. The text is committed when Enter is
        /// pressed or the popup closes, and discarded on Escape. Empty text or "auto" commits NaN,
        /// meaning unset. Text that does not parse as a number commits nothing and the old value
        /// stays.
        /// </summary>
        private void ShowOverrideInput(RectangleF anchor, double current, System.Action<double> onCommit)
        {
            var menu = new System.Windows.Forms.ToolStripDropDown { AutoClose = true };
            var textBox = new System.Windows.Forms.ToolStripTextBox
            {
                AutoSize = false,
                Width = 70,
                Text = double.IsNaN(current) ? "" : current.ToString("0.######")
            };

            // The guard makes the commit run at most once: after Enter commits and closes the
            // popup, the Closed handler calls Commit again and returns at once.
            bool committed = false;
            void Commit()
            {
                if (committed) return;
                committed = true;
                var t = textBox.Text.Trim();
                // Clearing the box or typing "auto" in any letter case resets the override to NaN.
                if (t.Length == 0 || t.Equals("auto", System.StringComparison.OrdinalIgnoreCase))
                {
                    onCommit(double.NaN);
                }
                else if (double.TryParse(t, out double v))
                {
                    // Parsing uses the current culture, so the decimal separator follows the
                    // user's locale.
                    onCommit(v);
                }
            }

            // Escape marks the edit as committed without calling onCommit, so the Closed handler
            // that follows leaves the value unchanged.
            textBox.KeyDown += (s, e) =>
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Enter)
                {
                    Commit();
                    menu.Close();
                }
                else if (e.KeyCode == System.Windows.Forms.Keys.Escape)
                {
                    committed = true;
                    menu.Close();
                }
            };
            // Closing the popup by clicking elsewhere (AutoClose) also commits, so clicking away
            // keeps what was typed.
            menu.Closed += (s, e) => Commit();

            menu.Items.Add(textBox);
            ShowMenuAt(menu, anchor);
            textBox.Focus();
            textBox.SelectAll();
        }

        /// <summary>
        /// Builds a popup with one checked-or-not item per ForceUnit value. Choosing an item stores
        /// it on the owner and expires the solution.
        /// </summary>
        private void ShowForceUnitMenu()
        {
            var menu = new ToolStripDropDown();
            foreach (FEMur.Common.Units.ForceUnit unit in System.Enum.GetValues(typeof(FEMur.Common.Units.ForceUnit)))
            {
                var item = new ToolStripMenuItem(unit.ToString()) { Checked = Cmp.SelectedForceUnit == unit };
                // The foreach variable is a new variable on each pass, so each item's handler
                // captures its own unit.
                item.Click += (s, e) => { Cmp.SelectedForceUnit = unit; Cmp.ExpireSolution(true); };
                menu.Items.Add(item);
            }
            ShowMenuAt(menu, _forceUnitDropdownBounds);
        }

        private void ShowLengthUnitMenu()
        {
            var menuL = new ToolStripDropDown();
            foreach (FEMur.Common.Units.LengthUnit unit in System.Enum.GetValues(typeof(FEMur.Common.Units.LengthUnit)))
            {
                var item = new ToolStripMenuItem(unit.ToString()) { Checked = Cmp.SelectedLengthUnit == unit };
                item.Click += (s, e) => { Cmp.SelectedLengthUnit = unit; Cmp.ExpireSolution(true); };
                menuL.Items.Add(item);
            }
            ShowMenuAt(menuL, _lengthUnitDropdownBounds);
        }

        /// <summary>
        /// Shows a popup at the anchor's bottom-left corner. The canvas point is projected into the
        /// canvas control's viewport and then converted to screen coordinates.
        /// </summary>
        private void ShowMenuAt(ToolStripDropDown menu, RectangleF anchor)
        {
            GH_Canvas canvas = Instances.ActiveCanvas;
            PointF canvasPt = new PointF(anchor.Left, anchor.Bottom);
            // The anchor is in canvas coordinates, which pan and zoom with the view, so it has to
            // be projected before Control.PointToScreen can be used.
            PointF viewportPoint = canvas.Viewport.ProjectPoint(canvasPt);
            var screenLocation = canvas.PointToScreen(System.Drawing.Point.Round(viewportPoint));
            // Disposal is posted with BeginInvoke so it runs after the other Closed handlers, such
            // as the override editor's commit, have finished using the menu.
            menu.Closed += (s, e) => menu.BeginInvoke((System.Action)menu.Dispose);
            menu.Show(screenLocation);
        }
    }
}
