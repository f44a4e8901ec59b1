/*
 * Draws and drives three collapsible sections below a Grasshopper component: a Display tab with
 * three checkboxes and seven deformation-direction radio buttons, a display settings tab with
 * TextSize and Decimals sliders plus a play/pause button, a speed readout and a Time slider, and a
 * legend tab with three sliders. Layout grows the component bounds by the height of the expanded
 * tabs, stores each control's rectangle in fields and rebuilds the slider list. Render and the
 * mouse handlers read those same rectangles, so Layout must run after any expand or collapse
 * before drawing or hit testing. Mouse handlers write the component's properties, then either
 * expire its solution or refresh only its preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

using FEMurGH.Common.Settings;
using FEMurGH.Common.UI;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Custom attributes whose extra rows are laid out in the order Display, display settings,
    /// legend settings, each tab header followed by its content only while that tab is expanded.
    /// </summary>
    public class TimeHistoryViewAttributes : GH_ComponentAttributes
    {
        // Shared template geometry
        private const float COMPONENT_MARGIN_HORIZONTAL = 2f;
        /// <summary>
        /// Height of each tab header row. It is counted once per tab in Layout's totalHeight
        /// whether or not the tab is expanded.
        /// </summary>
        private const float TAB_HEIGHT = 14f;
        /// <summary>
        /// Vertical gap placed before every tab header and before every expanded content block, and
        /// between the checkbox and radio groups.
        /// </summary>
        private const float SECTION_GAP = 4f;
        private const float BOTTOM_PADDING = 3f;
        private const float MENU_LEFT_MARGIN = 8f;

        /// <summary>
        /// Checkboxes and radio buttons are square CONTROL_SIZE boxes; with CONTROL_FILL_MARGIN 2
        /// the checked fill is 6 by 6 inside the 10 by 10 box.
        /// </summary>
        private const float CONTROL_SIZE = 10f;
        /// <summary>
        /// Controls sit CONTROL_SIZE wide, starting this far in from the component's right edge;
        /// labels are drawn from the left margin instead.
        /// </summary>
        private const float CONTROL_RIGHT_MARGIN = 15f;
        private const float CONTROL_FILL_MARGIN = 2f;
        /// <summary>
        /// Every checkbox, radio and slider row takes one LINE_HEIGHT_NORMAL, and all content
        /// heights below are whole multiples of it plus gaps.
        /// </summary>
        private const float LINE_HEIGHT_NORMAL = 15f;
        /// <summary>
        /// These counts feed DISPLAY_CONTENT_HEIGHT and the group capsule heights, so they must
        /// equal the number of rectangles LayoutDisplayContent creates, or the capsules and the
        /// grown bounds will not match the drawn rows.
        /// </summary>
        private const int CHECKBOX_COUNT = 3;
        private const int RADIO_BUTTON_COUNT = 7;

        // Slider rows: label + track + handle + value.
        private const float SECTION_INNER_GAP = 4f;
        /// <summary>
        /// Width reserved for the slider label text; a slider track starts at MENU_LEFT_MARGIN plus
        /// this width from the component's left edge.
        /// </summary>
        private const float SLIDER_LABEL_WIDTH = 50f;
        private const float SLIDER_RIGHT_MARGIN = 4f;
        /// <summary>
        /// Radius of the round slider handle; it also sets the height of the end ticks and the
        /// horizontal slack added by SliderHitTest.
        /// </summary>
        private const float SLIDER_HANDLE_RADIUS = 3f;
        private const float SLIDER_TRACK_WEIGHT = 1f;

        // Animation row inside the Display settings tab.
        private const float TIME_LABEL_WIDTH = 56f;
        /// <summary>
        /// Square play/pause hit and draw area, placed TIME_LABEL_WIDTH past the left margin on the
        /// Time row.
        /// </summary>
        private const float PLAY_BUTTON_SIZE = 12f;       // play/pause target
        private const float PLAY_BUTTON_GAP = 4f;
        private const float ANIMATION_SPEED_TEXT_WIDTH = 32f; // "1.00x" speed readout

        private static readonly Color CONTROL_FILL_COLOR = Color.FromArgb(80, 80, 80);
        private static readonly Color DISABLED_COLOR = Color.FromArgb(160, 160, 160);
        private static readonly Color TEXT_COLOR = Color.Black;
        private static readonly Color TAB_TEXT_COLOR = Color.White;

        private static readonly Color SLIDER_TRACK_COLOR = Color.FromArgb(120, 120, 120);
        private static readonly Color SLIDER_TEXT_COLOR = Color.FromArgb(60, 60, 60);
        private static readonly Color SLIDER_HANDLE_OUTLINE_COLOR = Color.Black;
        /// <summary>
        /// Shared static font, created once for all instances and never disposed here.
        /// </summary>
        private static readonly Font SLIDER_VALUE_FONT = new Font(GH_FontServer.Standard.FontFamily, 7f, FontStyle.Italic);

        private const string TIME_SLIDER_LABEL = "Time";
        /// <summary>
        /// Fixed decimal count for the Time slider, since its settings are not taken from the
        /// slider config store.
        /// </summary>
        private const int TIME_SLIDER_DECIMALS = 2;

        /// <summary>
        /// Describes one slider row: label, range, rounding, accessors into the component, and the
        /// track rectangle computed by Layout.
        /// </summary>
        private class SliderSpec
        {
            public string Label;
            // Range comes from caller-maintained min/max state.
            public Func<double> GetMin;
            /// <summary>
            /// Min and Max are evaluated through these delegates on every read, so a range change
            /// in the component shows on the next paint without a new SliderSpec.
            /// </summary>
            public Func<double> GetMax;
            public double Min => GetMin();
            public double Max => GetMax();
            /// <summary>
            /// Copied once when the spec is built; for config-backed sliders a change of decimals
            /// only shows after Layout rebuilds the spec.
            /// </summary>
            public int Decimals;
            /// <summary>
            /// Marks the Time slider, which is disabled while time is driven by an input, has no
            /// settings dialog, and expires the solution on release.
            /// </summary>
            public bool IsTime;
            public Func<double> Get;
            public Action<double> Set;
            public RectangleF Track;
        }
        /// <summary>
        /// Holds the sliders of the currently expanded tabs only; Layout clears it each pass and
        /// the mouse handlers search all of it.
        /// </summary>
        private readonly List<SliderSpec> _sliders = new List<SliderSpec>();

        /// <summary>
        /// 3 × 15 + 4 + 7 × 15 = 154 units for the expanded Display tab.
        /// </summary>
        private float DISPLAY_CONTENT_HEIGHT =>
            CHECKBOX_COUNT * LINE_HEIGHT_NORMAL
            + SECTION_GAP
            + RADIO_BUTTON_COUNT * LINE_HEIGHT_NORMAL;

        // Display settings tab rows: 2 sliders (Text + Decimals) + animation row
        // (play/pause + speed text + Time slider).
        private const int DISPLAY_SETTINGS_SLIDER_ROWS = 2;
        private const int DISPLAY_SETTINGS_TIME_ROWS = 1;
        /// <summary>
        /// (2 + 1) × 15 = 45 units: the two sliders plus the shared animation/Time row.
        /// </summary>
        private float DISPLAY_SETTINGS_CONTENT_HEIGHT =>
            (DISPLAY_SETTINGS_SLIDER_ROWS + DISPLAY_SETTINGS_TIME_ROWS) * LINE_HEIGHT_NORMAL;

        // Legend tab rows: Loc X, Loc Y, Size sliders.
        private const int LEGEND_SETTINGS_SLIDER_ROWS = 3;
        /// <summary>
        /// 3 × 15 = 45 units for Loc X, Loc Y and Size.
        /// </summary>
        private float LEGEND_SETTINGS_CONTENT_HEIGHT =>
            LEGEND_SETTINGS_SLIDER_ROWS * LINE_HEIGHT_NORMAL;

        /// <summary>
        /// Tab header rectangles; clicks inside them toggle the matching expanded flag on the
        /// component.
        /// </summary>
        private RectangleF displayArea;
        private RectangleF displaySettingsArea;
        private RectangleF legendSettingsArea;

        private RectangleF checkboxGroupArea;
        private RectangleF showContourCheckBox;
        private RectangleF showCrossSectionCheckBox;
        private RectangleF showLegendCheckBox;

        private RectangleF radioGroupArea;
        private RectangleF dxRadio;
        private RectangleF dyRadio;
        private RectangleF dzRadio;
        private RectangleF dxyRadio;
        private RectangleF dyzRadio;
        private RectangleF dzxRadio;
        private RectangleF dxyzRadio;

        // Capsule enclosing the Display settings sliders AND the animation row,
        // so the play/pause button and speed text read as part of the same group.
        private RectangleF displayGroupArea;
        private RectangleF legendGroupArea;
        private RectangleF playButton;
        private RectangleF animationSpeedTextRect;

        /// <summary>
        /// Slider being dragged; set on mouse down, used by mouse move, cleared on mouse up or when
        /// the settings dialog opens.
        /// </summary>
        private SliderSpec _activeSlider;

        /// <summary>
        /// The constructor takes a TimeHistoryView, so this cast resolves to that owner.
        /// </summary>
        private TimeHistoryView Cmp => Owner as TimeHistoryView;

        public TimeHistoryViewAttributes(TimeHistoryView owner) : base(owner) { }

        /// <summary>
        /// Builds a config-backed slider: the range delegates read the entry that SliderConfigStore
        /// returns for this label from the component's SliderConfigs, and the default arguments are
        /// passed along for labels that have no entry yet.
        /// </summary>
        private SliderSpec MakeSlider(
            string label,
            double defMin,
            double defMax,
            int defDecimals,
            Func<double> get,
            Action<double> set,
            RectangleF track)
        {
            // Range is sourced from the SliderConfigStore. defMin / defMax / defDecimals
            // are the initial defaults for new entries.
            var cfg = SliderConfigStore.GetOrDefault(Cmp.SliderConfigs, label, defMin, defMax, defDecimals);
            return new SliderSpec
            {
                Label = label,
                GetMin = () => cfg.Min,
                GetMax = () => cfg.Max,
                Decimals = cfg.Decimals,
                Get = get,
                Set = set,
                Track = track,
            };
        }

        /// <summary>
        /// Lets the base class size the standard component body first, then appends the tab rows
        /// below its bottom edge.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            // Bounds is converted to an integer Rectangle so the grown height can be added and
            // written back.
            var bounds = GH_Convert.ToRectangle(Bounds);
            float topY = bounds.Bottom;

            // Mirrors the currentY steps below exactly; if a row or gap is added to one, it must
            // be added to the other or the drawn content will overflow or leave space. With all
            // tabs collapsed this is 4 + 14 + (4 + 14) + (4 + 14) + 3 = 57.
            float totalHeight = SECTION_GAP;
            totalHeight += TAB_HEIGHT;
            if (Cmp.IsDisplayTabExpanded)
                totalHeight += SECTION_GAP + DISPLAY_CONTENT_HEIGHT;
            totalHeight += SECTION_GAP + TAB_HEIGHT;
            if (Cmp.IsDisplaySettingsTabExpanded)
                totalHeight += SECTION_GAP + DISPLAY_SETTINGS_CONTENT_HEIGHT;
            totalHeight += SECTION_GAP + TAB_HEIGHT;
            if (Cmp.IsLegendSettingsTabExpanded)
                totalHeight += SECTION_GAP + LEGEND_SETTINGS_CONTENT_HEIGHT;
            totalHeight += BOTTOM_PADDING;

            // All constants are whole numbers, so the int cast loses nothing; with every tab open
            // the extra height is 57 + (4 + 154) + (4 + 45) + (4 + 45) = 313.
            bounds.Height += (int)totalHeight;
            Bounds = bounds;

            float left = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float width = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2);
            float currentY = topY;

            // Cleared before the tab layouts add their sliders, so collapsed tabs leave no sliders
            // behind to be hit tested or drawn.
            _sliders.Clear();

            currentY += SECTION_GAP;
            displayArea = new RectangleF(left, currentY, width, TAB_HEIGHT);
            currentY += TAB_HEIGHT;
            if (Cmp.IsDisplayTabExpanded)
            {
                currentY += SECTION_GAP;
                currentY = LayoutDisplayContent(bounds, currentY);
            }
            else
            {
                // Emptied so that stale rectangles from an earlier expanded layout cannot catch
                // clicks.
                ClearDisplayRects();
            }

            currentY += SECTION_GAP;
            displaySettingsArea = new RectangleF(left, currentY, width, TAB_HEIGHT);
            currentY += TAB_HEIGHT;
            if (Cmp.IsDisplaySettingsTabExpanded)
            {
                currentY += SECTION_GAP;
                currentY = LayoutDisplaySettingsContent(bounds, currentY);
            }
            else
            {
                // Emptying these keeps the play button and speed text from reacting to clicks
                // while the tab is collapsed.
                displayGroupArea = RectangleF.Empty;
                playButton = RectangleF.Empty;
                animationSpeedTextRect = RectangleF.Empty;
            }

            currentY += SECTION_GAP;
            legendSettingsArea = new RectangleF(left, currentY, width, TAB_HEIGHT);
            currentY += TAB_HEIGHT;
            if (Cmp.IsLegendSettingsTabExpanded)
            {
                currentY += SECTION_GAP;
                currentY = LayoutLegendSettingsContent(bounds, currentY);
            }
            else
            {
                legendGroupArea = RectangleF.Empty;
            }
        }

        /// <summary>
        /// Stacks three checkbox boxes, a gap, then seven radio boxes, all aligned at one
        /// right-hand x, and wraps each group in a background rectangle.
        /// </summary>
        private float LayoutDisplayContent(RectangleF bounds, float startY)
        {
            float currentY = startY;
            float right = bounds.Right - CONTROL_RIGHT_MARGIN;

            float checkboxGroupTop = currentY;
            showContourCheckBox = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;
            showCrossSectionCheckBox = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;
            showLegendCheckBox = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            // The group rectangle starts CONTROL_FILL_MARGIN above the first box and spans the
            // full inner width so the capsule sits behind both labels and boxes.
            checkboxGroupArea = new RectangleF(
                bounds.Left + COMPONENT_MARGIN_HORIZONTAL,
                checkboxGroupTop - CONTROL_FILL_MARGIN,
                bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2),
                CHECKBOX_COUNT * LINE_HEIGHT_NORMAL + CONTROL_FILL_MARGIN);

            currentY += SECTION_GAP;
            float radioGroupTop = currentY;
            dxRadio = CreateControlRect(right, currentY);     currentY += LINE_HEIGHT_NORMAL;
            dyRadio = CreateControlRect(right, currentY);     currentY += LINE_HEIGHT_NORMAL;
            dzRadio = CreateControlRect(right, currentY);     currentY += LINE_HEIGHT_NORMAL;
            dxyRadio = CreateControlRect(right, currentY);    currentY += LINE_HEIGHT_NORMAL;
            dyzRadio = CreateControlRect(right, currentY);    currentY += LINE_HEIGHT_NORMAL;
            dzxRadio = CreateControlRect(right, currentY);    currentY += LINE_HEIGHT_NORMAL;
            dxyzRadio = CreateControlRect(right, currentY);   currentY += LINE_HEIGHT_NORMAL;

            radioGroupArea = new RectangleF(
                bounds.Left + COMPONENT_MARGIN_HORIZONTAL,
                radioGroupTop - CONTROL_FILL_MARGIN,
                bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2),
                RADIO_BUTTON_COUNT * LINE_HEIGHT_NORMAL + CONTROL_FILL_MARGIN);

            // Returns from the constant height, not from currentY, so the result equals what
            // Layout already added to totalHeight.
            return startY + DISPLAY_CONTENT_HEIGHT;
        }

        /// <summary>
        /// Lays out two config-backed sliders, then a row holding play/pause, the speed readout and
        /// the Time slider, and one capsule rectangle behind all three rows.
        /// </summary>
        private float LayoutDisplaySettingsContent(RectangleF bounds, float startY)
        {
            float groupLeft = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float groupWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2);
            float trackLeft = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
            float trackRight = bounds.Right - COMPONENT_MARGIN_HORIZONTAL - SLIDER_RIGHT_MARGIN;
            // Tracks are at least 20 units wide, which also keeps UpdateSliderFromMouse from
            // dividing by zero on a narrow component.
            float trackWidth = System.Math.Max(20f, trackRight - trackLeft);

            float currentY = startY;

            // Text size slider.
            _sliders.Add(MakeSlider(
                "TextSize",
                defMin: 1, defMax: 50, defDecimals: 0,
                () => Cmp.TextSize,
                v => Cmp.TextSize = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            _sliders.Add(MakeSlider(
                "Decimals",
                defMin: 0, defMax: 8, defDecimals: 0,
                () => Cmp.DisplayDecimals,
                v => Cmp.DisplayDecimals = (int)System.Math.Round(System.Math.Max(0, v)),
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            // Single row: play/pause button + animation speed text on the left,
            // Time slider filling the rest of the row to its right.
            playButton = new RectangleF(
                bounds.Left + MENU_LEFT_MARGIN + TIME_LABEL_WIDTH,
                currentY + 1.5f,
                PLAY_BUTTON_SIZE,
                PLAY_BUTTON_SIZE);
            animationSpeedTextRect = new RectangleF(
                playButton.Right + PLAY_BUTTON_GAP,
                currentY,
                ANIMATION_SPEED_TEXT_WIDTH,
                LINE_HEIGHT_NORMAL);

            // The Time track begins after the speed readout, so it is shorter than the other
            // tracks: it spans from animationSpeedTextRect.Right + 4 to the same trackRight.
            float timeTrackLeft = animationSpeedTextRect.Right + SLIDER_RIGHT_MARGIN;
            float timeTrackWidth = System.Math.Max(20f, trackRight - timeTrackLeft);
            // Built directly rather than through MakeSlider: its range follows the component's
            // StartTime and EndTime, dragging writes SliderTime while the handle is drawn from
            // CurrentTime.
            _sliders.Add(new SliderSpec
            {
                Label = TIME_SLIDER_LABEL,
                GetMin = () => Cmp.StartTime,
                GetMax = () => Cmp.EndTime,
                Decimals = TIME_SLIDER_DECIMALS,
                IsTime = true,
                Get = () => Cmp.CurrentTime,
                Set = v => Cmp.SliderTime = v,
                Track = new RectangleF(timeTrackLeft, currentY, timeTrackWidth, LINE_HEIGHT_NORMAL)
            });
            currentY += LINE_HEIGHT_NORMAL;

            // Capsule wraps sliders + animation row.
            displayGroupArea = new RectangleF(
                groupLeft,
                startY - CONTROL_FILL_MARGIN,
                groupWidth,
                DISPLAY_SETTINGS_CONTENT_HEIGHT + CONTROL_FILL_MARGIN);

            return startY + DISPLAY_SETTINGS_CONTENT_HEIGHT;
        }

        /// <summary>
        /// Lays out the three legend sliders, each with default range 0 to 1 and two decimals, and
        /// their shared capsule rectangle.
        /// </summary>
        private float LayoutLegendSettingsContent(RectangleF bounds, float startY)
        {
            float groupLeft = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float groupWidth = bounds.Width - (COMPONENT_MARGIN_HORIZONTAL * 2);
            float trackLeft = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
            float trackRight = bounds.Right - COMPONENT_MARGIN_HORIZONTAL - SLIDER_RIGHT_MARGIN;
            float trackWidth = System.Math.Max(20f, trackRight - trackLeft);

            float currentY = startY;

            _sliders.Add(MakeSlider(
                "Loc X",
                defMin: 0, defMax: 1, defDecimals: 2,
                () => Cmp.LegendLocationX,
                v => Cmp.LegendLocationX = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            _sliders.Add(MakeSlider(
                "Loc Y",
                defMin: 0, defMax: 1, defDecimals: 2,
                () => Cmp.LegendLocationY,
                v => Cmp.LegendLocationY = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            _sliders.Add(MakeSlider(
                "Size",
                defMin: 0, defMax: 1, defDecimals: 2,
                () => Cmp.LegendSize,
                v => Cmp.LegendSize = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));

            legendGroupArea = new RectangleF(
                groupLeft,
                startY - CONTROL_FILL_MARGIN,
                groupWidth,
                LEGEND_SETTINGS_CONTENT_HEIGHT + CONTROL_FILL_MARGIN);

            return startY + LEGEND_SETTINGS_CONTENT_HEIGHT;
        }

        /// <summary>
        /// Resets every Display-tab rectangle to empty in one place, so collapsed controls cannot
        /// be hit.
        /// </summary>
        private void ClearDisplayRects()
        {
            checkboxGroupArea = radioGroupArea = RectangleF.Empty;
            showContourCheckBox = showCrossSectionCheckBox = showLegendCheckBox = RectangleF.Empty;
            dxRadio = dyRadio = dzRadio = dxyRadio = dyzRadio = dzxRadio = dxyzRadio = RectangleF.Empty;
        }

        private RectangleF CreateControlRect(float x, float y)
        {
            return new RectangleF(x, y, CONTROL_SIZE, CONTROL_SIZE);
        }

        /// <summary>
        /// Custom drawing is done only on the Objects channel, after the base component body, so
        /// the tabs appear once per frame above it.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            if (channel != GH_CanvasChannel.Objects) return;

            RenderTab(graphics, displayArea, "Display");
            if (Cmp.IsDisplayTabExpanded)
                RenderDisplayContent(graphics);

            RenderTab(graphics, displaySettingsArea, "DisplaySettings");
            if (Cmp.IsDisplaySettingsTabExpanded)
                RenderDisplaySettingsContent(graphics);

            RenderTab(graphics, legendSettingsArea, "LegendSettings");
            if (Cmp.IsLegendSettingsTabExpanded)
                RenderLegendSettingsContent(graphics);
        }

        /// <summary>
        /// Draws a tab header as a blue capsule with the label centred in white bold text; the
        /// capsule is disposed right after rendering.
        /// </summary>
        private void RenderTab(Graphics graphics, RectangleF area, string label)
        {
            var capsule = GH_Capsule.CreateCapsule(area, GH_Palette.Blue, 2, 4);
            capsule.Render(graphics, Selected, Owner.Locked, false);
            capsule.Dispose();

            using var format = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };

            using (var textBrush = new SolidBrush(TAB_TEXT_COLOR))
            {
                graphics.DrawString(label, GH_FontServer.StandardBold, textBrush, area, format);
            }
        }

        /// <summary>
        /// The local helpers draw the label at the left margin on the row's top line and the box on
        /// the right; group capsules are drawn first so the labels and boxes land on top of them.
        /// </summary>
        private void RenderDisplayContent(Graphics graphics)
        {
            var font = GH_FontServer.Small;
            float leftMargin = Bounds.Left + MENU_LEFT_MARGIN;

            void DrawCheckBoxLabel(RectangleF rect, bool isChecked, string label)
            {
                using (var textBrush = new SolidBrush(TEXT_COLOR))
                {
                    graphics.DrawString(label, font, textBrush, leftMargin, rect.Top);
                }
                DrawCheckBox(graphics, rect, isChecked);
            }

            void DrawRadioLabel(RectangleF rect, bool isSelected, string label)
            {
                using (var textBrush = new SolidBrush(TEXT_COLOR))
                {
                    graphics.DrawString(label, font, textBrush, leftMargin, rect.Top);
                }
                DrawRadioButton(graphics, rect, isSelected);
            }

            // The group capsules take the component's implied palette, so they follow its normal,
            // warning or error colouring.
            var groupPalette = GH_CapsuleRenderEngine.GetImpliedPalette(Owner);

            var checkboxCapsule = GH_Capsule.CreateCapsule(checkboxGroupArea, groupPalette, 2, 0);
            checkboxCapsule.Render(graphics, Selected, Owner.Locked, Cmp.Hidden);
            checkboxCapsule.Dispose();

            var radioCapsule = GH_Capsule.CreateCapsule(radioGroupArea, groupPalette, 2, 0);
            radioCapsule.Render(graphics, Selected, Owner.Locked, Cmp.Hidden);
            radioCapsule.Dispose();

            DrawCheckBoxLabel(showContourCheckBox, Cmp.ShowContour, "Contour");
            DrawCheckBoxLabel(showCrossSectionCheckBox, Cmp.ShowCrossSection, "CrossSection");
            DrawCheckBoxLabel(showLegendCheckBox, Cmp.ShowLegend, "Legend");

            DrawRadioLabel(dxRadio, Cmp.SelectedDirection == DeformationView.DeformationDirection.Dx, "Dx");
            DrawRadioLabel(dyRadio, Cmp.SelectedDirection == DeformationView.DeformationDirection.Dy, "Dy");
            DrawRadioLabel(dzRadio, Cmp.SelectedDirection == DeformationView.DeformationDirection.Dz, "Dz");
            DrawRadioLabel(dxyRadio, Cmp.SelectedDirection == DeformationView.DeformationDirection.Dxy, "Dxy");
            DrawRadioLabel(dyzRadio, Cmp.SelectedDirection == DeformationView.DeformationDirection.Dyz, "Dyz");
            DrawRadioLabel(dzxRadio, Cmp.SelectedDirection == DeformationView.DeformationDirection.Dzx, "Dzx");
            DrawRadioLabel(dxyzRadio, Cmp.SelectedDirection == DeformationView.DeformationDirection.Dxyz, "Dxyz");
        }

        /// <summary>
        /// _sliders also holds legend sliders, so only those whose track corner lies inside this
        /// tab's capsule are drawn here; all three track tops fall between startY and startY + 30,
        /// inside the 47-unit capsule.
        /// </summary>
        private void RenderDisplaySettingsContent(Graphics graphics)
        {
            RenderGroupCapsule(graphics, displayGroupArea);

            foreach (var s in _sliders)
            {
                if (displayGroupArea.Contains(s.Track.Left, s.Track.Top)) DrawSlider(graphics, s);
            }

            // Animation row: play/pause + speed text on the left (rendered on top
            // of the shared capsule background).
            bool timeEditable = !Cmp.IsTimeDrivenByInput;
            AnimationControls.DrawPlayPauseButton(
                graphics, playButton, Cmp.IsAnimating,
                timeEditable ? CONTROL_FILL_COLOR : DISABLED_COLOR);
            AnimationControls.DrawSpeedText(
                graphics, animationSpeedTextRect, Cmp.AnimationSpeed,
                timeEditable ? TEXT_COLOR : DISABLED_COLOR);
        }

        /// <summary>
        /// Same containment filter as the display settings tab, selecting only the three legend
        /// sliders.
        /// </summary>
        private void RenderLegendSettingsContent(Graphics graphics)
        {
            RenderGroupCapsule(graphics, legendGroupArea);

            foreach (var s in _sliders)
            {
                if (legendGroupArea.Contains(s.Track.Left, s.Track.Top)) DrawSlider(graphics, s);
            }
        }

        private void RenderGroupCapsule(Graphics graphics, RectangleF area)
        {
            var groupPalette = GH_CapsuleRenderEngine.GetImpliedPalette(Owner);
            var capsule = GH_Capsule.CreateCapsule(area, groupPalette, 2, 0);
            capsule.Render(graphics, Selected, Owner.Locked, Cmp.Hidden);
            capsule.Dispose();
        }

        /// <summary>
        /// Draws label, track with end ticks, the value centred over the track, then the handle on
        /// top, greying all of it for a Time slider whose time is driven by input.
        /// </summary>
        private void DrawSlider(Graphics graphics, SliderSpec s)
        {
            RectangleF track = s.Track;
            float yMid = track.Y + track.Height / 2f;
            bool sliderEnabled = !(s.IsTime && Cmp.IsTimeDrivenByInput);

            using (var textBrush = new SolidBrush(TEXT_COLOR))
            {
                graphics.DrawString(s.Label,
                    GH_FontServer.Small, textBrush,
                    Bounds.Left + MENU_LEFT_MARGIN, track.Y + CONTROL_FILL_MARGIN);
            }

            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var trackPen = new Pen(sliderEnabled ? SLIDER_TRACK_COLOR : DISABLED_COLOR, SLIDER_TRACK_WEIGHT))
            {
                graphics.DrawLine(trackPen, track.Left, yMid, track.Right, yMid);
                graphics.DrawLine(trackPen, track.Left, yMid - SLIDER_HANDLE_RADIUS, track.Left, yMid + SLIDER_HANDLE_RADIUS);
                graphics.DrawLine(trackPen, track.Right, yMid - SLIDER_HANDLE_RADIUS, track.Right, yMid + SLIDER_HANDLE_RADIUS);
            }

            double value = s.Get();
            double range = s.Max - s.Min;
            // Maps the value to a 0..1 position; for TextSize 10 with range 1 to 50, t = 9 / 49 ≈
            // 0.18. A range at or below 1e-12 pins the handle to the left end instead of dividing
            // by zero.
            double t = range > 1e-12 ? (value - s.Min) / range : 0.0;
            // Clamped so a value outside the current range still draws the handle at the nearest
            // end.
            t = System.Math.Max(0.0, System.Math.Min(1.0, t));
            float xPos = track.Left + (float)t * track.Width;

            string valueText = FormatSliderValue(value, s.Decimals);
            using var format = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            using (var textBrush = new SolidBrush(sliderEnabled ? SLIDER_TEXT_COLOR : DISABLED_COLOR))
            {
                graphics.DrawString(valueText, SLIDER_VALUE_FONT, textBrush, track, format);
            }

            float r = SLIDER_HANDLE_RADIUS;
            graphics.FillEllipse(sliderEnabled ? Brushes.White : Brushes.LightGray,
                                  xPos - r, yMid - r, 2f * r, 2f * r);
            using (var outlinePen = new Pen(sliderEnabled ? SLIDER_HANDLE_OUTLINE_COLOR : DISABLED_COLOR, 1f))
            {
                graphics.DrawEllipse(outlinePen, xPos - r, yMid - r, 2f * r, 2f * r);
            }
            // Smoothing is set back to None after drawing, so later drawing is not antialiased by
            // this method.
            graphics.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// The border is drawn on the rectangle rounded to whole units; a checked box gets a dark
        /// square inset by CONTROL_FILL_MARGIN on each side.
        /// </summary>
        private void DrawCheckBox(Graphics graphics, RectangleF rect, bool isChecked)
        {
            graphics.FillRectangle(Brushes.White, rect);
            graphics.DrawRectangle(Pens.Black, Rectangle.Round(rect));

            if (isChecked)
            {
                var fillRect = new RectangleF(
                    rect.X + CONTROL_FILL_MARGIN,
                    rect.Y + CONTROL_FILL_MARGIN,
                    rect.Width - CONTROL_FILL_MARGIN * 2,
                    rect.Height - CONTROL_FILL_MARGIN * 2);
                using (var brush = new SolidBrush(CONTROL_FILL_COLOR))
                {
                    graphics.FillRectangle(brush, fillRect);
                }
            }
        }

        /// <summary>
        /// Same inset fill as the checkbox but with ellipses and antialiasing, reset to None
        /// afterwards.
        /// </summary>
        private void DrawRadioButton(Graphics graphics, RectangleF rect, bool isSelected)
        {
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawEllipse(Pens.Black, rect);

            if (isSelected)
            {
                var fillRect = new RectangleF(
                    rect.X + CONTROL_FILL_MARGIN,
                    rect.Y + CONTROL_FILL_MARGIN,
                    rect.Width - CONTROL_FILL_MARGIN * 2,
                    rect.Height - CONTROL_FILL_MARGIN * 2);
                using (var brush = new SolidBrush(CONTROL_FILL_COLOR))
                {
                    graphics.FillEllipse(brush, fillRect);
                }
            }

            graphics.SmoothingMode = SmoothingMode.None;
        }

        /// <summary>
        /// Left clicks are tested in order: tab headers, Display-tab controls, animation controls,
        /// then sliders; the first hit returns, so a click never triggers two controls.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (displayArea.Contains(e.CanvasLocation))
                {
                    Cmp.IsDisplayTabExpanded = !Cmp.IsDisplayTabExpanded;
                    // Layout runs at once so the new bounds and rectangles exist before the canvas
                    // repaints and before the next click is tested.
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

                // Checkboxes and radio buttons are only tested while their tab is open, as their
                // rectangles are empty otherwise.
                if (Cmp.IsDisplayTabExpanded)
                {
                    if (HandleCheckBoxClick(showContourCheckBox, e.CanvasLocation, () => Cmp.ShowContour, v => Cmp.ShowContour = v)) return GH_ObjectResponse.Handled;
                    if (HandleCheckBoxClick(showCrossSectionCheckBox, e.CanvasLocation, () => Cmp.ShowCrossSection, v => Cmp.ShowCrossSection = v)) return GH_ObjectResponse.Handled;
                    if (HandleCheckBoxClick(showLegendCheckBox, e.CanvasLocation, () => Cmp.ShowLegend, v => Cmp.ShowLegend = v)) return GH_ObjectResponse.Handled;

                    if (SelectDirection(dxRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dx)) return GH_ObjectResponse.Handled;
                    if (SelectDirection(dyRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dy)) return GH_ObjectResponse.Handled;
                    if (SelectDirection(dzRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dz)) return GH_ObjectResponse.Handled;
                    if (SelectDirection(dxyRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dxy)) return GH_ObjectResponse.Handled;
                    if (SelectDirection(dyzRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dyz)) return GH_ObjectResponse.Handled;
                    if (SelectDirection(dzxRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dzx)) return GH_ObjectResponse.Handled;
                    if (SelectDirection(dxyzRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dxyz)) return GH_ObjectResponse.Handled;
                }

                if (Cmp.IsDisplaySettingsTabExpanded)
                {
                    if (playButton.Contains(e.CanvasLocation))
                    {
                        // When time is driven by input the click is still consumed, but nothing
                        // changes.
                        if (!Cmp.IsTimeDrivenByInput)
                        {
                            bool wasAnimating = Cmp.IsAnimating;
                            Cmp.ToggleAnimation();
                            // A solution is expired only when animation was running before the
                            // toggle; starting playback does not expire it here.
                            if (wasAnimating)
                                Cmp.ExpireSolution(true);
                        }
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }

                    // Opens a speed input over the readout and writes the entered value back to
                    // the component's AnimationSpeed.
                    if (animationSpeedTextRect.Contains(e.CanvasLocation))
                    {
                        if (!Cmp.IsTimeDrivenByInput)
                            AnimationControls.ShowSpeedInput(animationSpeedTextRect, Cmp.AnimationSpeed,
                                v => Cmp.AnimationSpeed = v);
                        return GH_ObjectResponse.Handled;
                    }
                }

                // Only sliders of expanded tabs are in the list, so collapsed tabs cannot capture
                // a drag.
                foreach (var s in _sliders)
                {
                    if (SliderHitTest(s, e.CanvasLocation))
                    {
                        if (s.IsTime)
                        {
                            // An input-driven Time slider swallows the click without capturing, so
                            // no drag begins.
                            if (Cmp.IsTimeDrivenByInput) return GH_ObjectResponse.Handled;
                            // A running animation is stopped first so it does not overwrite the
                            // time the user is dragging to.
                            StopAnimationAndRefresh();
                        }
                        _activeSlider = s;
                        UpdateSliderFromMouse(s, e.CanvasLocation.X);
                        RedrawPreviewOnly();
                        // Capture routes the following mouse moves and the mouse up to this object
                        // while the drag lasts.
                        return GH_ObjectResponse.Capture;
                    }
                }
            }

            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// While a slider is captured, every left-button move sets the value from the cursor x and
        /// refreshes only the preview.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_activeSlider != null && e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                UpdateSliderFromMouse(_activeSlider, e.CanvasLocation.X);
                RedrawPreviewOnly();
                return GH_ObjectResponse.Capture;
            }
            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// On release the Time slider expires the full solution, while other sliders only refresh
        /// the preview, as during the drag.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (_activeSlider != null)
            {
                var released = _activeSlider;
                _activeSlider = null;
                if (released.IsTime)
                    Cmp.ExpireSolution(true);
                else
                    RedrawPreviewOnly();
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// A double click on a config-backed slider opens its settings dialog; on the Time slider
        /// it is consumed without action.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                foreach (var s in _sliders)
                {
                    if (SliderHitTest(s, e.CanvasLocation))
                    {
                        if (s.IsTime) return GH_ObjectResponse.Handled;
                        OpenSliderSettings(s);
                        return GH_ObjectResponse.Handled;
                    }
                }
            }
            return base.RespondToMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Stops animation only if it is running, then repaints the active canvas, if any.
        /// </summary>
        private void StopAnimationAndRefresh()
        {
            if (!Cmp.IsAnimating) return;
            Cmp.StopAnimation();
            Grasshopper.Instances.ActiveCanvas?.Refresh();
        }

        /// <summary>
        /// The dialog gets label, decimals, max, min and current value in that order. On OK the
        /// label's entry in SliderConfigs is replaced, the new value is set, and Layout rebuilds
        /// every SliderSpec through MakeSlider so the new decimals and range are read.
        /// </summary>
        private void OpenSliderSettings(SliderSpec s)
        {
            // Clears any drag begun by the preceding mouse down so it cannot continue once the
            // modal dialog closes.
            _activeSlider = null;
            using (var form = new NumberSliderSettingsForm(
                s.Label, s.Decimals, s.Max, s.Min, s.Get()))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    Cmp.SliderConfigs[s.Label] = new SliderConfig(form.MinValue, form.MaxValue, form.Decimals);
                    s.Set(form.CurrentValue);
                    Layout();
                    RedrawPreviewOnly();
                    Grasshopper.Instances.ActiveCanvas?.Refresh();
                }
            }
        }

        /// <summary>
        /// Sets the direction and expires the solution even when the clicked direction is already
        /// selected.
        /// </summary>
        private bool SelectDirection(RectangleF rect, PointF loc, DeformationView.DeformationDirection dir)
        {
            if (rect.Contains(loc))
            {
                Cmp.SelectedDirection = dir;
                Cmp.ExpireSolution(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flips the bool via the supplied getter and setter and expires the solution; returns
        /// whether the click hit the box.
        /// </summary>
        private bool HandleCheckBoxClick(RectangleF rect, PointF loc, Func<bool> getter, Action<bool> setter)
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
        /// The track is grown by the handle radius left and right and by 2 above and below, so a
        /// handle sitting at either end is still clickable.
        /// </summary>
        private bool SliderHitTest(SliderSpec s, PointF loc)
        {
            return RectangleF.Inflate(s.Track, SLIDER_HANDLE_RADIUS, CONTROL_FILL_MARGIN).Contains(loc);
        }

        /// <summary>
        /// Converts cursor x to a value: with track left 100, width 80 and cursor 120, t = 0.25,
        /// and a 0..8 range gives 2, which is then rounded to the slider's decimals. Cursor
        /// positions past either end clamp to Min or Max.
        /// </summary>
        private void UpdateSliderFromMouse(SliderSpec s, float mouseX)
        {
            float t = (mouseX - s.Track.Left) / s.Track.Width;
            t = System.Math.Max(0f, System.Math.Min(1f, t));
            double v = s.Min + t * (s.Max - s.Min);
            v = RoundToDecimals(v, s.Decimals);
            s.Set(v);
        }

        /// <summary>
        /// Positive decimals give fixed-point text capped at 15 places, e.g. 0.5 with 2 decimals is
        /// "0.50"; otherwise the value is rounded to a whole number, with .NET's default
        /// round-half-to-even, so 2.5 shows as "2".
        /// </summary>
        private static string FormatSliderValue(double v, int decimals)
        {
            if (decimals > 0)
                return v.ToString("F" + System.Math.Min(15, decimals));
            return ((long)System.Math.Round(v)).ToString();
        }

        /// <summary>
        /// Decimals are clamped to 0..15, the range Math.Round accepts, so config values outside it
        /// do not throw.
        /// </summary>
        private static double RoundToDecimals(double v, int decimals)
        {
            int d = System.Math.Max(0, System.Math.Min(15, decimals));
            return System.Math.Round(v, d);
        }

        /// <summary>
        /// Routes every preview-only refresh through the component's RefreshPreviewOnly rather than
        /// expiring its solution.
        /// </summary>
        private void RedrawPreviewOnly()
        {
            Cmp.RefreshPreviewOnly();
        }
    }
}
