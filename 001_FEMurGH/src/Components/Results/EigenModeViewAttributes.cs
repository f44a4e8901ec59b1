/*
 * Extends the drawing of an EigenModeView downward with three collapsible tabbed panels, Display,
 * DisplaySettings and LegendSettings, and makes their controls clickable. Layout grows the bounds
 * by the height of each tab and open panel. It then records a rectangle for every header,
 * checkbox, radio button, play button, speed box and slider, rebuilding the slider list so that
 * only sliders of open panels exist. Render reads those rectangles and the owner's current values
 * to draw. The mouse handlers hit-test the same rectangles, write back into the owner, and then
 * either recompute the solution or only redraw the preview. Slider ranges come from the owner's
 * SliderConfigs, which the double-click settings dialog updates.
 */
using FEMurGH.Common.Settings;
using FEMurGH.Common.UI;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// EigenModeView 独自の Attributes。
    /// 末尾に AnimDisplay グループ（Animation スライダー + ▶/⏸）を描画する。
    /// </summary>
    public class EigenModeViewAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Horizontal inset of the panels from the component edge; panel rectangles are
        /// Bounds.Width minus twice this.
        /// </summary>
        private const float COMPONENT_MARGIN_HORIZONTAL = 2f;
        private const float TAB_HEIGHT = 14f;
        private const float SECTION_GAP = 4f;
        private const float BOTTOM_PADDING = 3f;
        private const float MENU_LEFT_MARGIN = 8f;
        /// <summary>
        /// Checkbox and radio size; CreateControlRect puts each control's left edge at bounds.Right
        /// - CONTROL_RIGHT_MARGIN, so a 10 px control ends 5 px inside the right edge.
        /// </summary>
        private const float CONTROL_SIZE = 10f;
        private const float CONTROL_RIGHT_MARGIN = 15f;
        /// <summary>
        /// Inset of the filled mark inside a checked box or selected radio: a 10 px control gets a
        /// 6 px mark.
        /// </summary>
        private const float CONTROL_FILL_MARGIN = 2f;
        private const float LINE_HEIGHT_NORMAL = 15f;
        /// <summary>
        /// These counts must match the rows LayoutDisplayContent places (three checkboxes, seven
        /// direction radios), because DISPLAY_CONTENT_HEIGHT is derived from them.
        /// </summary>
        private const int CHECKBOX_COUNT = 3;
        private const int RADIO_BUTTON_COUNT = 7;

        private const float SECTION_INNER_GAP = 4f;
        /// <summary>
        /// Slider tracks in the settings panels start at bounds.Left + MENU_LEFT_MARGIN +
        /// SLIDER_LABEL_WIDTH = Left + 58, leaving room for the label drawn from Left + 8.
        /// </summary>
        private const float SLIDER_LABEL_WIDTH = 50f;
        private const float SLIDER_RIGHT_MARGIN = 4f;
        /// <summary>
        /// Also widens the slider hit area horizontally, so the handle stays grabbable when it sits
        /// on a track end.
        /// </summary>
        private const float SLIDER_HANDLE_RADIUS = 3f;
        private const float SLIDER_TRACK_WEIGHT = 1f;

        // AnimDisplay 内コントロール寸法
        private const float ANIMATION_LABEL_WIDTH = 56f;
        /// <summary>
        /// A 12 px button in a 15 px row is offset by 1.5 px to center it vertically.
        /// </summary>
        private const float PLAY_BUTTON_SIZE = 12f;
        private const float PLAY_BUTTON_GAP = 4f;
        /// <summary>
        /// The Animation slider starts after label column, button, gap, speed box and gap: Left + 8
        /// + 56 + 12 + 4 + 32 + 4 = Left + 116.
        /// </summary>
        private const float ANIMATION_SPEED_TEXT_WIDTH = 32f;

        // 固有値ビュー版で AnimDisplay に配置する、唯一の物理量スライダーのラベル。
        // 表示名と Settings ストアのキーを兼ねる。
        private const string ANIMATION_SLIDER_LABEL = "Animation";

        private static readonly Color CONTROL_FILL_COLOR = Color.FromArgb(80, 80, 80);
        private static readonly Color TEXT_COLOR = Color.Black;
        private static readonly Color TAB_TEXT_COLOR = Color.White;
        private static readonly Color SLIDER_TRACK_COLOR = Color.FromArgb(120, 120, 120);
        private static readonly Color SLIDER_TEXT_COLOR = Color.FromArgb(60, 60, 60);
        private static readonly Color SLIDER_HANDLE_OUTLINE_COLOR = Color.Black;
        /// <summary>
        /// Static and shared by all instances; used for the numeric value drawn centered over each
        /// track.
        /// </summary>
        private static readonly Font SLIDER_VALUE_FONT = new Font(GH_FontServer.Standard.FontFamily, 7f, FontStyle.Italic);

        /// <summary>
        /// Height of the open Display panel: 15*3 + 4 + 15*7 = 154 px. Layout's height sum and
        /// LayoutDisplayContent's return value both use it, so it must track the rows actually
        /// placed.
        /// </summary>
        private float DISPLAY_CONTENT_HEIGHT =>
            LINE_HEIGHT_NORMAL * CHECKBOX_COUNT +
            SECTION_GAP + LINE_HEIGHT_NORMAL * RADIO_BUTTON_COUNT;

        /// <summary>
        /// Five 15 px rows = 75 px; must equal the rows LayoutDisplaySettingsContent advances
        /// through.
        /// </summary>
        private float DISPLAY_SETTINGS_CONTENT_HEIGHT =>
            LINE_HEIGHT_NORMAL * (1  // TextSize
                + 1   // Decimals
                + 1   // AutoScale
                + 1   // Scale
                + 1); // AnimDisplay (Animation スライダー + ▶/⏸ 折り返しなし 1 行)

        /// <summary>
        /// Three slider rows (Loc X, Loc Y, Size) = 45 px.
        /// </summary>
        private float LEGEND_SETTINGS_CONTENT_HEIGHT =>
            LINE_HEIGHT_NORMAL * 3;

        /// <summary>
        /// Null when the owner is not an EigenModeView; the constructor only accepts one, and every
        /// use dereferences it with !.
        /// </summary>
        private EigenModeView? Cmp => Owner as EigenModeView;

        // ---- 内部スパック ----
        private sealed class SliderSpec
        {
            /// <summary>
            /// Label is both the drawn caption and the key into the owner's SliderConfigs; it is
            /// also compared with ANIMATION_SLIDER_LABEL to stop playback before the Animation
            /// slider is edited.
            /// </summary>
            public string Label = "";
            /// <summary>
            /// Filled by MakeSlider from the config looked up for Label, so a range edited in the
            /// settings dialog replaces the defaults on the next layout.
            /// </summary>
            public double Min, Max;
            public int Decimals;
            /// <summary>
            /// Decides what a change costs: true recomputes the solution on release or dialog OK
            /// and only repaints the canvas while dragging; false redraws just the preview.
            /// </summary>
            public bool AffectsGeometry;
            /// <summary>
            /// Get/Set bind the slider to one owner property; a setter may reshape the value, e.g.
            /// Decimals rounds to an int and Scale replaces zero or less with 1.0.
            /// </summary>
            public Func<double> Get = () => 0.0;
            public Action<double> Set = _ => { };
            /// <summary>
            /// Track rectangle in canvas coordinates; drawing, hit testing and the mouse-to-value
            /// mapping all use it.
            /// </summary>
            public RectangleF Track;
        }

        // ---- 矩形群（共通）----
        private RectangleF displayArea, displaySettingsArea, legendSettingsArea;
        /// <summary>
        /// Display panel rectangles; ClearDisplayRects sets them all to Empty when the panel is
        /// collapsed so they cannot be hit.
        /// </summary>
        private RectangleF checkboxGroupArea, showContourCheckBox, showCrossSectionCheckBox,
            showLegendCheckBox;
        private RectangleF radioGroupArea, dxRadio, dyRadio, dzRadio,
            dxyRadio, dyzRadio, dzxRadio, dxyzRadio;
        /// <summary>
        /// Capsule backgrounds of the DisplaySettings and LegendSettings panels; rendering also
        /// uses them to decide which sliders belong to which panel.
        /// </summary>
        private RectangleF displayGroupArea, legendGroupArea;
        // ---- DisplaySettings 内矩形 ----
        private RectangleF autoScaleCheckBox, playButton, animationSpeedTextRect;   // AutoScale・▶/⏸・速度表示

        // レイアウト時に組み立てたスライダー群。
        private readonly System.Collections.Generic.List<SliderSpec> _sliders = new System.Collections.Generic.List<SliderSpec>();
        /// <summary>
        /// Slider being dragged: set on mouse down over a track, cleared on mouse up and when the
        /// settings dialog opens. Mouse move only drags while it is non-null.
        /// </summary>
        private SliderSpec? _activeSlider;


        /// <summary>
        /// Binding to an EigenModeView is what makes the Cmp cast succeed.
        /// </summary>
        public EigenModeViewAttributes(EigenModeView owner) : base(owner) { }

        private SliderSpec MakeSlider(string label, double defMin, double defMax, int defDecimals,
            bool affectsGeometry, Func<double> get, Action<double> set, RectangleF track)
        {
            // Looks up the config for this label in the owner's SliderConfigs with the given
            // defaults as fallback; OpenSliderSettings writes into that same dictionary under the
            // same label.
            SliderConfig cfg = SliderConfigStore.GetOrDefault(Cmp!.SliderConfigs, label, defMin, defMax, defDecimals);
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

        // =====================================================================
        // Layout
        // =====================================================================

        protected override void Layout()
        {
            // The base layout sizes the standard component body first; its bottom becomes
            // originalBottom, where the panels begin.
            base.Layout();

            RectangleF bounds = GH_Convert.ToRectangle(Bounds);
            float originalBottom = bounds.Bottom;
            // Every tab header costs a gap plus its height (18 px), and each open panel adds a gap
            // plus its content height. With all three closed the component grows by 3*18 + 3 = 57
            // px; opening Display adds 4 + 154 more.
            float heightOffset = SECTION_GAP + TAB_HEIGHT; // base

            if (Cmp!.IsDisplayTabExpanded)
            {
                heightOffset += SECTION_GAP + DISPLAY_CONTENT_HEIGHT;
            }

            heightOffset += SECTION_GAP + TAB_HEIGHT; // displaySettings

            if (Cmp!.IsDisplaySettingsTabExpanded)
            {
                heightOffset += SECTION_GAP + DISPLAY_SETTINGS_CONTENT_HEIGHT;
            }

            heightOffset += SECTION_GAP + TAB_HEIGHT; // legendSettings

            if (Cmp!.IsLegendSettingsTabExpanded)
            {
                heightOffset += SECTION_GAP + LEGEND_SETTINGS_CONTENT_HEIGHT;
            }

            heightOffset += BOTTOM_PADDING;

            // This height sum must match the startY walk below step for step, or the lower
            // rectangles would fall outside the drawn body.
            bounds.Height += heightOffset;
            Bounds = bounds;

            float left = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float width = bounds.Width - COMPONENT_MARGIN_HORIZONTAL * 2;
            float startY = originalBottom;

            // Sliders are rebuilt on every layout, so only sliders of open panels exist and can be
            // hit; specs from an earlier layout are dropped.
            _sliders.Clear();

            startY += SECTION_GAP;
            displayArea = new RectangleF(left, startY, width, TAB_HEIGHT);
            startY += TAB_HEIGHT;

            if (Cmp!.IsDisplayTabExpanded)
            {
                startY += SECTION_GAP;
                // The content helpers return the y below their content, computed from the height
                // constants rather than from their own row walk.
                startY = LayoutDisplayContent(bounds, startY);
            }
            else
            {
                ClearDisplayRects();
            }

            startY += SECTION_GAP;
            displaySettingsArea = new RectangleF(left, startY, width, TAB_HEIGHT);
            startY += TAB_HEIGHT;

            if (Cmp!.IsDisplaySettingsTabExpanded)
            {
                startY += SECTION_GAP;
                startY = LayoutDisplaySettingsContent(bounds, startY);
            }
            else
            {
                // Emptied so clicks where the controls used to be fall through; the sliders need
                // no clearing because the list was already cleared above.
                displayGroupArea = RectangleF.Empty;
                autoScaleCheckBox = RectangleF.Empty;
                playButton = RectangleF.Empty;
                animationSpeedTextRect = RectangleF.Empty;
            }

            startY += SECTION_GAP;
            legendSettingsArea = new RectangleF(left, startY, width, TAB_HEIGHT);
            startY += TAB_HEIGHT;

            if (Cmp!.IsLegendSettingsTabExpanded)
            {
                startY += SECTION_GAP;
                startY = LayoutLegendSettingsContent(bounds, startY);
            }
            else
            {
                legendGroupArea = RectangleF.Empty;
            }
        }

        /// <summary>
        /// Places the three display checkboxes and seven direction radios, one per 15 px row, with
        /// a 4 px gap between the two groups.
        /// </summary>
        private float LayoutDisplayContent(RectangleF bounds, float startY)
        {
            float currentY = startY;
            float right = bounds.Right - CONTROL_RIGHT_MARGIN;
            float left = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float width = bounds.Width - COMPONENT_MARGIN_HORIZONTAL * 2;

            float checkboxGroupTop = currentY;

            showContourCheckBox = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            showCrossSectionCheckBox = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            showLegendCheckBox = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            // The group capsule starts 2 px above the first row and is 2 px taller, framing the
            // rows with a small top margin.
            checkboxGroupArea = new RectangleF(
                left, checkboxGroupTop - 2,
                width,
                LINE_HEIGHT_NORMAL * CHECKBOX_COUNT + 2);

            currentY += SECTION_GAP;

            float radioGroupTop = currentY;

            dxRadio = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            dyRadio = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            dzRadio = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            dxyRadio = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            dyzRadio = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            dzxRadio = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            dxyzRadio = CreateControlRect(right, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            radioGroupArea = new RectangleF(
                left, radioGroupTop - 2,
                width,
                LINE_HEIGHT_NORMAL * RADIO_BUTTON_COUNT + 2);

            // Equals currentY here (startY + 154) as long as the row count matches
            // DISPLAY_CONTENT_HEIGHT.
            return startY + DISPLAY_CONTENT_HEIGHT;
        }

        // DisplaySettings：TextSize / Decimals / AutoScale / Scale + AnimDisplay グループ（Animation スライダー + ▶/⏸・速度表示）
        private float LayoutDisplaySettingsContent(RectangleF bounds, float startY)
        {
            float left = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float width = bounds.Width - COMPONENT_MARGIN_HORIZONTAL * 2;
            float trackLeft = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
            float trackRight = bounds.Right - COMPONENT_MARGIN_HORIZONTAL - SLIDER_RIGHT_MARGIN;
            // The track runs from after the label column to 6 px inside the right edge; Math.Max
            // keeps at least 20 px on a narrow component, even if the track then overruns the
            // edge.
            float trackWidth = Math.Max(20f, trackRight - trackLeft);
            float checkRight = bounds.Right - CONTROL_RIGHT_MARGIN;

            float currentY = startY;

            // ---- TextSize / Decimals / AutoScale / Scale ----
            _sliders.Add(MakeSlider("TextSize", 1, 50, 0, false,
                () => Cmp!.TextSize,
                v => Cmp!.TextSize = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            // Decimals is stored as an int: the slider value is clamped at 0 and rounded, e.g. 3.6
            // becomes 4.
            _sliders.Add(MakeSlider("Decimals", 0, 8, 0, false,
                () => Cmp!.DisplayDecimals,
                v => Cmp!.DisplayDecimals = (int)Math.Round(Math.Max(0, v)),
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            // The AutoScale row holds a checkbox on the right instead of a slider; its label is
            // drawn in RenderDisplaySettingsContent.
            autoScaleCheckBox = CreateControlRect(checkRight, currentY);
            currentY += LINE_HEIGHT_NORMAL;

            // Scale is the only slider here with AffectsGeometry true; its setter turns zero or
            // negative values into 1.0.
            _sliders.Add(MakeSlider("Scale", 0.1, 2, 2, true,
                () => Cmp!.Scale,
                v => Cmp!.Scale = v <= 0 ? 1.0 : v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            // ---- AnimDisplay（▶/⏸ ＋ Animation スライダー、折り返しなし 1 行）----
            playButton = new RectangleF(
                bounds.Left + MENU_LEFT_MARGIN + ANIMATION_LABEL_WIDTH,
                currentY + 1.5f,
                PLAY_BUTTON_SIZE,
                PLAY_BUTTON_SIZE);
            animationSpeedTextRect = new RectangleF(
                playButton.Right + PLAY_BUTTON_GAP, currentY,
                ANIMATION_SPEED_TEXT_WIDTH, LINE_HEIGHT_NORMAL);
            // 速度表示の右側に Animation スライダーを配置し、グループ幅一杯を使う
            float sliderLeft = animationSpeedTextRect.Right + PLAY_BUTTON_GAP;
            // Same 20 px floor as the other tracks.
            float sliderWidth = Math.Max(20f, trackRight - sliderLeft);
            // Phase range defaults to -1..1 with two decimals.
            _sliders.Add(MakeSlider(ANIMATION_SLIDER_LABEL, -1, 1, 2, false,
                () => Cmp!.AnimationPhase,
                v => Cmp!.AnimationPhase = v,
                new RectangleF(sliderLeft, currentY, sliderWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            // Same 2 px framing as the Display groups, covering all five rows.
            displayGroupArea = new RectangleF(
                left, startY - 2,
                width,
                DISPLAY_SETTINGS_CONTENT_HEIGHT + 2);

            return startY + DISPLAY_SETTINGS_CONTENT_HEIGHT;
        }

        private float LayoutLegendSettingsContent(RectangleF bounds, float startY)
        {
            float left = bounds.Left + COMPONENT_MARGIN_HORIZONTAL;
            float width = bounds.Width - COMPONENT_MARGIN_HORIZONTAL * 2;
            float trackLeft = bounds.Left + MENU_LEFT_MARGIN + SLIDER_LABEL_WIDTH;
            float trackRight = bounds.Right - COMPONENT_MARGIN_HORIZONTAL - SLIDER_RIGHT_MARGIN;
            float trackWidth = Math.Max(20f, trackRight - trackLeft);

            float currentY = startY;

            // Legend location and size sliders default to the range 0..1.
            _sliders.Add(MakeSlider("Loc X", 0.0, 1.0, 2, false,
                () => Cmp!.LegendLocationX, v => Cmp!.LegendLocationX = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            _sliders.Add(MakeSlider("Loc Y", 0.0, 1.0, 2, false,
                () => Cmp!.LegendLocationY, v => Cmp!.LegendLocationY = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));
            currentY += LINE_HEIGHT_NORMAL;

            // The last row does not advance currentY; the return value uses
            // LEGEND_SETTINGS_CONTENT_HEIGHT instead.
            _sliders.Add(MakeSlider("Size", 0.0, 1.0, 2, false,
                () => Cmp!.LegendSize, v => Cmp!.LegendSize = v,
                new RectangleF(trackLeft, currentY, trackWidth, LINE_HEIGHT_NORMAL)));

            legendGroupArea = new RectangleF(
                left, startY - 2,
                width,
                LEGEND_SETTINGS_CONTENT_HEIGHT + 2);

            return startY + LEGEND_SETTINGS_CONTENT_HEIGHT;
        }

        /// <summary>
        /// Empty rectangles contain no point, so a collapsed Display panel cannot react to clicks.
        /// </summary>
        private void ClearDisplayRects()
        {
            checkboxGroupArea = radioGroupArea = RectangleF.Empty;
            showContourCheckBox = showCrossSectionCheckBox =
                showLegendCheckBox = RectangleF.Empty;
            dxRadio = dyRadio = dzRadio = dxyRadio =
                dyzRadio = dzxRadio = dxyzRadio = RectangleF.Empty;
        }

        /// <summary>
        /// x is the control's left edge; callers pass bounds.Right - CONTROL_RIGHT_MARGIN.
        /// </summary>
        private RectangleF CreateControlRect(float x, float y)
            => new RectangleF(x, y, CONTROL_SIZE, CONTROL_SIZE);

        // =====================================================================
        // Render
        // =====================================================================

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The base draws the component body; the panels are painted only in the Objects
            // channel, so other channels do not draw them again.
            base.Render(canvas, graphics, channel);

            if (channel != GH_CanvasChannel.Objects)
            {
                return;
            }

            // Each header is drawn whether or not its panel is open, and content only when open,
            // matching what Layout placed.
            RenderTab(graphics, displayArea, "Display");
            if (Cmp!.IsDisplayTabExpanded)
            {
                RenderDisplayContent(graphics);
            }

            RenderTab(graphics, displaySettingsArea, "DisplaySettings");
            if (Cmp!.IsDisplaySettingsTabExpanded)
            {
                RenderDisplaySettingsContent(graphics);
            }

            RenderTab(graphics, legendSettingsArea, "LegendSettings");
            if (Cmp!.IsLegendSettingsTabExpanded)
            {
                RenderLegendSettingsContent(graphics);
            }
        }

        private void RenderTab(Graphics graphics, RectangleF area, string label)
        {
            // The capsule is disposed right after rendering; headers show selection and lock but
            // are never drawn as hidden.
            GH_Capsule capsule = GH_Capsule.CreateCapsule(area, GH_Palette.Black, 2, 4);
            capsule.Render(graphics, Selected, Cmp!.Locked, false);
            capsule.Dispose();

            using StringFormat format = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            using (SolidBrush textBrush = new SolidBrush(TAB_TEXT_COLOR))
            {
                graphics.DrawString(label, GH_FontServer.StandardBold, textBrush, area, format);
            }
        }

        private void RenderDisplayContent(Graphics graphics)
        {
            Font font = GH_FontServer.Small;
            float left = Bounds.Left + MENU_LEFT_MARGIN;
            // Uses the component's implied palette so the group capsules match its state colors.
            GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Cmp!);

            GH_Capsule checkboxCapsule = GH_Capsule.CreateCapsule(checkboxGroupArea, palette, 2, 0);
            checkboxCapsule.Render(graphics, Selected, Cmp!.Locked, Cmp!.Hidden);
            checkboxCapsule.Dispose();

            GH_Capsule radioCapsule = GH_Capsule.CreateCapsule(radioGroupArea, palette, 2, 0);
            radioCapsule.Render(graphics, Selected, Cmp!.Locked, Cmp!.Hidden);
            radioCapsule.Dispose();

            using (SolidBrush brush = new SolidBrush(TEXT_COLOR))
            {
                // Labels start at Bounds.Left + 8 on the same top as their control.
                graphics.DrawString("Contour", font, brush, left, showContourCheckBox.Top);
                DrawCheckBox(graphics, showContourCheckBox, Cmp!.ShowContour);

                graphics.DrawString("CrossSection", font, brush, left, showCrossSectionCheckBox.Top);
                DrawCheckBox(graphics, showCrossSectionCheckBox, Cmp!.ShowCrossSection);

                graphics.DrawString("Legend", font, brush, left, showLegendCheckBox.Top);
                DrawCheckBox(graphics, showLegendCheckBox, Cmp!.ShowLegend);

                graphics.DrawString("Dx", font, brush, left, dxRadio.Top);
                // Only the radio whose direction equals SelectedDirection is filled.
                DrawRadioButton(graphics, dxRadio,
                    Cmp!.SelectedDirection == DeformationView.DeformationDirection.Dx);

                graphics.DrawString("Dy", font, brush, left, dyRadio.Top);
                DrawRadioButton(graphics, dyRadio,
                    Cmp!.SelectedDirection == DeformationView.DeformationDirection.Dy);

                graphics.DrawString("Dz", font, brush, left, dzRadio.Top);
                DrawRadioButton(graphics, dzRadio,
                    Cmp!.SelectedDirection == DeformationView.DeformationDirection.Dz);

                graphics.DrawString("Dxy", font, brush, left, dxyRadio.Top);
                DrawRadioButton(graphics, dxyRadio,
                    Cmp!.SelectedDirection == DeformationView.DeformationDirection.Dxy);

                graphics.DrawString("Dyz", font, brush, left, dyzRadio.Top);
                DrawRadioButton(graphics, dyzRadio,
                    Cmp!.SelectedDirection == DeformationView.DeformationDirection.Dyz);

                graphics.DrawString("Dzx", font, brush, left, dzxRadio.Top);
                DrawRadioButton(graphics, dzxRadio,
                    Cmp!.SelectedDirection == DeformationView.DeformationDirection.Dzx);

                graphics.DrawString("Dxyz", font, brush, left, dxyzRadio.Top);
                DrawRadioButton(graphics, dxyzRadio,
                    Cmp!.SelectedDirection == DeformationView.DeformationDirection.Dxyz);
            }
        }

        private void RenderDisplaySettingsContent(Graphics graphics)
        {
            RenderGroupCapsule(graphics, displayGroupArea);

            // _sliders holds sliders of both settings panels; a slider is drawn here only if its
            // track's top-left corner lies inside this panel's capsule.
            foreach (SliderSpec s in _sliders)
            {
                if (!displayGroupArea.Contains(s.Track.Left, s.Track.Top))
                {
                    continue;
                }
                DrawSlider(graphics, s);
            }

            using (SolidBrush brush = new SolidBrush(TEXT_COLOR))
            {
                graphics.DrawString("AutoScale", GH_FontServer.Small, brush,
                    Bounds.Left + MENU_LEFT_MARGIN, autoScaleCheckBox.Top);
            }
            // The AutoScale checkbox reflects UseAutoScale; clicking it toggles that value in
            // RespondToMouseDown.
            DrawCheckBox(graphics, autoScaleCheckBox, Cmp!.UseAutoScale);

            // ▶/⏸・速度表示（Animation スライダーは _sliders 経由で上で描画済み）
            AnimationControls.DrawPlayPauseButton(graphics, playButton, Cmp!.IsAnimating, CONTROL_FILL_COLOR);
            AnimationControls.DrawSpeedText(graphics, animationSpeedTextRect, Cmp!.AnimationSpeed, TEXT_COLOR);
        }

        private void RenderLegendSettingsContent(Graphics graphics)
        {
            RenderGroupCapsule(graphics, legendGroupArea);
            // Same panel filter as in the DisplaySettings panel, using the legend capsule.
            foreach (SliderSpec s in _sliders)
            {
                if (!legendGroupArea.Contains(s.Track.Left, s.Track.Top))
                {
                    continue;
                }
                DrawSlider(graphics, s);
            }
        }

        private void RenderGroupCapsule(Graphics graphics, RectangleF area)
        {
            GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Cmp);
            GH_Capsule capsule = GH_Capsule.CreateCapsule(area, palette, 2, 0);
            capsule.Render(graphics, this.Selected, Cmp!.Locked, Cmp!.Hidden);
            capsule.Dispose();
        }

        // スライダー描画（ラベルは MENU_LEFT_MARGIN 起点に描く）
        private void DrawSlider(Graphics graphics, SliderSpec s)
        {
            RectangleF track = s.Track;
            // Vertical center of the row; the track line, end ticks and handle all use it.
            float y = track.Y + track.Height / 2f;

            using (SolidBrush labelBrush = new SolidBrush(TEXT_COLOR))
            {
                graphics.DrawString(s.Label, GH_FontServer.Small, labelBrush,
                    Bounds.Left + MENU_LEFT_MARGIN, track.Y + 2);
            }

            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            using (Pen trackPen = new Pen(SLIDER_TRACK_COLOR, SLIDER_TRACK_WEIGHT))
            {
                graphics.DrawLine(trackPen, track.Left, y, track.Right, y);
                graphics.DrawLine(trackPen, track.Left, y - 3, track.Left, y + 3);
                graphics.DrawLine(trackPen, track.Right, y - 3, track.Right, y + 3);
            }

            // A range of 1e-12 or less (Min equal to Max) puts the handle at the left end instead
            // of dividing by zero, and out-of-range values clamp to the ends. E.g. Scale 1.05 on
            // 0.1..2 gives ratio 0.5, so the handle sits at mid-track.
            double range = s.Max - s.Min;
            double ratio = range > 1e-12 ? (s.Get() - s.Min) / range : 0.0;
            ratio = Math.Max(0.0, Math.Min(1.0, ratio));
            float handleX = track.Left + (float)ratio * track.Width;

            // E.g. 0.5 with two decimals shows as 0.50.
            string valueText = FormatSliderValue(s.Get(), s.Decimals);
            using StringFormat format = new StringFormat()
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            using (SolidBrush valueBrush = new SolidBrush(SLIDER_TEXT_COLOR))
            {
                graphics.DrawString(valueText, SLIDER_VALUE_FONT, valueBrush, track, format);
            }

            float r = SLIDER_HANDLE_RADIUS;
            // The handle is filled after the value text so it paints over it.
            graphics.FillEllipse(Brushes.White, handleX - r, y - r, 2f * r, 2f * r);
            using (Pen outlinePen = new Pen(SLIDER_HANDLE_OUTLINE_COLOR, 1f))
            {
                graphics.DrawEllipse(outlinePen, handleX - r, y - r, 2f * r, 2f * r);
            }

            // Reset because the Graphics object is shared with the rest of the canvas rendering.
            graphics.SmoothingMode = SmoothingMode.Default;
        }

        private void DrawCheckBox(Graphics graphics, RectangleF rect, bool isChecked)
        {
            graphics.FillRectangle(Brushes.White, rect);
            // The outline is drawn on the rectangle rounded to whole pixels, while the fill uses
            // the float rectangle.
            graphics.DrawRectangle(Pens.Black, Rectangle.Round(rect));

            if (isChecked)
            {
                // A 10 px box gets a 6 px fill, 2 px in from each side.
                RectangleF fill = new RectangleF(
                    rect.X + CONTROL_FILL_MARGIN, rect.Y + CONTROL_FILL_MARGIN,
                    rect.Width - CONTROL_FILL_MARGIN * 2, rect.Height - CONTROL_FILL_MARGIN * 2);
                using (SolidBrush fillBrush = new SolidBrush(CONTROL_FILL_COLOR))
                {
                    graphics.FillRectangle(fillBrush, fill);
                }
            }
        }

        private void DrawRadioButton(Graphics graphics, RectangleF rect, bool isSelected)
        {
            // Antialiasing is on only for the ellipses and reset at the end.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.DrawEllipse(Pens.Black, rect);

            if (isSelected)
            {
                RectangleF fill = new RectangleF(
                    rect.X + CONTROL_FILL_MARGIN, rect.Y + CONTROL_FILL_MARGIN,
                    rect.Width - CONTROL_FILL_MARGIN * 2, rect.Height - CONTROL_FILL_MARGIN * 2);
                using (SolidBrush fillBrush = new SolidBrush(CONTROL_FILL_COLOR))
                {
                    graphics.FillEllipse(fillBrush, fill);
                }
            }

            graphics.SmoothingMode = SmoothingMode.Default;
        }

        // =====================================================================
        // Mouse handling
        // =====================================================================

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Hit order matters: tab headers first, then Display controls, then AutoScale, play
            // button and speed box, and sliders last. The first match returns, so overlapping
            // areas go to the earlier test.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (displayArea.Contains(e.CanvasLocation))
                {
                    // Re-layout at once so bounds and rectangles match the new open state before
                    // the canvas repaints.
                    Cmp!.IsDisplayTabExpanded = !Cmp!.IsDisplayTabExpanded;
                    Layout();
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                if (displaySettingsArea.Contains(e.CanvasLocation))
                {
                    Cmp!.IsDisplaySettingsTabExpanded = !Cmp!.IsDisplaySettingsTabExpanded;
                    Layout();
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }
                if (legendSettingsArea.Contains(e.CanvasLocation))
                {
                    Cmp!.IsLegendSettingsTabExpanded = !Cmp!.IsLegendSettingsTabExpanded;
                    Layout();
                    sender.Refresh();
                    return GH_ObjectResponse.Handled;
                }

                // Tested only while the panel is open; when closed the rectangles are Empty as
                // well.
                if (Cmp!.IsDisplayTabExpanded)
                {
                    if (HandleCheckBoxClick(showContourCheckBox, e.CanvasLocation,
                        () => Cmp!.ShowContour, v => Cmp!.ShowContour = v))
                    {
                        return GH_ObjectResponse.Handled;
                    }
                    if (HandleCheckBoxClick(showCrossSectionCheckBox, e.CanvasLocation,
                        () => Cmp!.ShowCrossSection, v => Cmp!.ShowCrossSection = v))
                    {
                        return GH_ObjectResponse.Handled;
                    }
                    if (HandleCheckBoxClick(showLegendCheckBox, e.CanvasLocation,
                        () => Cmp!.ShowLegend, v => Cmp!.ShowLegend = v))
                    {
                        return GH_ObjectResponse.Handled;
                    }

                    if (SelectDirection(dxRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dx))
                        return GH_ObjectResponse.Handled;
                    if (SelectDirection(dyRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dy))
                        return GH_ObjectResponse.Handled;
                    if (SelectDirection(dzRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dz))
                        return GH_ObjectResponse.Handled;
                    if (SelectDirection(dxyRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dxy))
                        return GH_ObjectResponse.Handled;
                    if (SelectDirection(dyzRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dyz))
                        return GH_ObjectResponse.Handled;
                    if (SelectDirection(dzxRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dzx))
                        return GH_ObjectResponse.Handled;
                    if (SelectDirection(dxyzRadio, e.CanvasLocation, DeformationView.DeformationDirection.Dxyz))
                        return GH_ObjectResponse.Handled;
                }

                if (Cmp!.IsDisplaySettingsTabExpanded)
                {
                    // Toggling AutoScale recomputes the solution.
                    if (autoScaleCheckBox.Contains(e.CanvasLocation))
                    {
                        Cmp!.UseAutoScale = !Cmp!.UseAutoScale;
                        Cmp!.ExpireSolution(true);
                        return GH_ObjectResponse.Handled;
                    }

                    // 順序に注意：▶/⏸と速度表示、その後にスライダー群。
                    if (playButton.Contains(e.CanvasLocation))
                    {
                        Cmp!.ToggleAnimation();
                        sender.Refresh();
                        return GH_ObjectResponse.Handled;
                    }
                    if (animationSpeedTextRect.Contains(e.CanvasLocation))
                    {
                        // The value entered is passed back through the callback into the owner's
                        // AnimationSpeed.
                        AnimationControls.ShowSpeedInput(animationSpeedTextRect,
                            Cmp!.AnimationSpeed, v => Cmp!.AnimationSpeed = v);
                        return GH_ObjectResponse.Handled;
                    }
                }

                // Sliders of closed panels are not in the list, because Layout only adds those of
                // open panels.
                foreach (SliderSpec s in _sliders)
                {
                    if (SliderHitTest(s, e.CanvasLocation))
                    {
                        // Animation スライダー（固定名キー）を掴む前にアニメーションを停止し、ハンドルの見た目も止める
                        if (s.Label == ANIMATION_SLIDER_LABEL)
                        {
                            StopAnimationAndRefresh();
                        }
                        // Mouse down both starts a drag and jumps the value to the click point;
                        // Capture keeps the following move and up events coming to this object.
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
            // Drags only while a slider is active and the left button is held; positions past
            // either track end clamp to Min or Max.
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
                // Cleared before acting so a new press starts fresh. Geometry sliders recompute
                // once here, since dragging only repainted the canvas.
                SliderSpec released = _activeSlider;
                _activeSlider = null;
                if (released.AffectsGeometry)
                {
                    Cmp!.ExpireSolution(true);
                }
                else
                {
                    RedrawPreviewOnly();
                }
                return GH_ObjectResponse.Release;
            }

            return base.RespondToMouseUp(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                // Double-click opens the settings dialog of the slider under the cursor, using the
                // same inflated hit area as dragging.
                foreach (SliderSpec s in _sliders)
                {
                    if (SliderHitTest(s, e.CanvasLocation))
                    {
                        // Animation スライダーを開く前にアニメーションを停止し、ハンドルの見た目も止める
                        if (s.Label == ANIMATION_SLIDER_LABEL)
                        {
                            StopAnimationAndRefresh();
                        }
                        OpenSliderSettings(s);
                        return GH_ObjectResponse.Handled;
                    }
                }
            }

            return base.RespondToMouseDoubleClick(sender, e);
        }

        private void StopAnimationAndRefresh()
        {
            // Nothing to do when not playing, which avoids an extra canvas refresh.
            if (!Cmp!.IsAnimating)
            {
                return;
            }
            Cmp!.StopAnimation();
            Instances.ActiveCanvas?.Refresh();
        }

        private void OpenSliderSettings(SliderSpec s)
        {
            // Clears any drag state so a later mouse move or up does not act on a slider.
            _activeSlider = null;
            using (NumberSliderSettingsForm form = new NumberSliderSettingsForm(
                s.Label, s.Decimals, s.Max, s.Min, s.Get()))
            {
                // Modal dialog; nothing changes unless it returns OK.
                DialogResult result = form.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Stored under the label, where MakeSlider reads it on the next layout.
                    Cmp!.SliderConfigs[s.Label] = new SliderConfig(
                        form.MinValue, form.MaxValue, form.Decimals);
                    // The value goes through the spec's setter, so the Scale and Decimals
                    // reshaping still applies.
                    s.Set(form.CurrentValue);
                    if (s.AffectsGeometry)
                    {
                        Cmp!.ExpireSolution(true);
                    }
                    else
                    {
                        // Re-layout rebuilds the specs with the new min, max and decimals taken
                        // from SliderConfigs.
                        Layout();
                        RedrawPreviewOnly();
                    }
                    Instances.ActiveCanvas?.Refresh();
                }
            }
        }

        /// <summary>
        /// Clicking a radio sets the direction and recomputes, even when that direction was already
        /// selected.
        /// </summary>
        private bool SelectDirection(RectangleF rect, PointF loc,
            DeformationView.DeformationDirection dir)
        {
            if (rect.Contains(loc))
            {
                Cmp!.SelectedDirection = dir;
                Cmp!.ExpireSolution(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flips the bound bool and recomputes; returning true makes the caller stop testing
        /// further controls.
        /// </summary>
        private bool HandleCheckBoxClick(RectangleF rect, PointF loc,
            Func<bool> getter, Action<bool> setter)
        {
            if (rect.Contains(loc))
            {
                setter(!getter());
                Cmp!.ExpireSolution(true);
                return true;
            }
            return false;
        }

        // ---- スライダー ヘルパー ----

        private bool SliderHitTest(SliderSpec s, PointF loc)
        {
            // The track is widened by 3 px on each side and 2 px at top and bottom: a 100x15 track
            // hits in a 106x19 area.
            RectangleF hit = RectangleF.Inflate(s.Track, SLIDER_HANDLE_RADIUS, 2f);
            return hit.Contains(loc);
        }

        private void UpdateSliderFromMouse(SliderSpec s, float mouseX)
        {
            // Maps mouse x linearly into Min..Max, clamped, then rounds to the slider's decimals.
            // E.g. track at x 100 with width 100, mouse at 150 on Scale 0.1..2: ratio 0.5, v = 0.1
            // + 0.5*1.9 = 1.05, which two decimals keep.
            float ratio = (mouseX - s.Track.Left) / s.Track.Width;
            ratio = Math.Max(0f, Math.Min(1f, ratio));
            double v = s.Min + ratio * (s.Max - s.Min);
            v = RoundToDecimals(v, s.Decimals);
            s.Set(v);
        }

        private void ApplySliderDrag(SliderSpec s)
        {
            // While dragging, geometry sliders only repaint the canvas and the recompute waits for
            // mouse up; other sliders redraw the preview at each step.
            if (s.AffectsGeometry)
            {
                Instances.ActiveCanvas?.Refresh();
            }
            else
            {
                RedrawPreviewOnly();
            }
        }

        private static string FormatSliderValue(double v, int decimals)
        {
            // Positive decimals use fixed-point format capped at 15 digits; zero or negative
            // decimals show a rounded integer, e.g. 12.6 shows 13, with halves rounded to even by
            // Math.Round.
            if (decimals > 0)
            {
                return v.ToString("F" + Math.Min(15, decimals));
            }
            return ((long)Math.Round(v)).ToString();
        }

        private static double RoundToDecimals(double v, int decimals)
        {
            // Math.Round accepts only 0 to 15 digits, so decimals are clamped to that range first.
            int d = Math.Max(0, Math.Min(15, decimals));
            return Math.Round(v, d);
        }

        // プレビューのみ再描画する（コンポーネントは再計算しない）。
        private void RedrawPreviewOnly()
        {
            // Used for sliders that do not change geometry, so moving them needs no solution
            // recompute.
            Cmp!.RefreshPreviewOnly();
        }
    }
}
