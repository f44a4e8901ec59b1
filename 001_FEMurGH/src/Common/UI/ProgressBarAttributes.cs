/*
 * Extends a Grasshopper component's canvas box with a 10-unit strip at the bottom that holds a
 * thin rounded progress bar. Layout enlarges the bounds and stores the bar rectangle. Render draws
 * the bar on the Objects channel from the ProgressState and ProgressValue read through
 * IProgressBarOwner, and draws nothing for owners that don't implement it. The bar is painted in
 * layers: grey track, green gloss fill proportional to progress, a faint white highlight line, and
 * a dark border drawn last so it sits on top. Every shape goes through CreateRoundedPath, which
 * shrinks the corner radius to fit thin rectangles.
 */
using System;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace FEMurGH.Common.UI
{
    using System.Drawing;
    using System.Drawing.Drawing2D;

    public class ProgressBarAttributes : GH_ComponentAttributes
    {
        private const float BAR_HEIGHT = 6.0f;
        private const float BAR_MARGIN_TOP = 2.0f;
        private const float BAR_MARGIN_BOTTOM = 2.0f;
        private const float BAR_MARGIN_HORIZONTAL = 2.0f;
        /// <summary>
        /// 2 + 6 + 2 = 10 units of extra height added below the standard component layout.
        /// </summary>
        private const float UI_HEIGHT = BAR_MARGIN_TOP + BAR_HEIGHT + BAR_MARGIN_BOTTOM;
        private const float TRACK_BORDER_WIDTH = 1.0f;
        private const float TRACK_CORNER_RADIUS = 3.0f;

        private const float FILL_CORNER_RADIUS = 3.0f;
        /// <summary>
        /// Bars narrower than 8 or shorter than 4 pixels after rounding are not drawn at all.
        /// </summary>
        private const int MIN_TRACK_WIDTH = 8;
        private const int MIN_TRACK_HEIGHT = 4;
        private const float GLOSS_MIDPOINT = 0.55f;
        private const float HIGHLIGHT_HEIGHT = 1.0f;

        private static readonly Color AccentColor = Color.FromArgb(116, 190, 74);
        private static readonly Color AccentHighlightColor = Color.FromArgb(153, 207, 122);
        private static readonly Color AccentShadeColor = Color.FromArgb(97, 164, 59);
        private static readonly Color TrackBackColor = Color.FromArgb(230, 230, 230);
        private static readonly Color TrackBorderColor = Color.FromArgb(75, 75, 75);
        /// <summary>
        /// White at alpha 110, so the highlight line tints what lies beneath rather than covering
        /// it.
        /// </summary>
        private static readonly Color HighlightColor = Color.FromArgb(110, 255, 255, 255);

        /// <summary>
        /// Layout sets this and RenderBar reads it. Before Layout runs it is empty, and the size
        /// check then skips drawing.
        /// </summary>
        private RectangleF barArea;

        public ProgressBarAttributes (GH_Component owner) : base (owner) { }

        protected override void Layout ()
        {
            base.Layout ();

            // The base layout is computed first and then extended, so the bar occupies the bottom
            // 10 units below the normal content.
            var bounds = GH_Convert.ToRectangle (this.Bounds);
            bounds.Height += (int) UI_HEIGHT;
            this.Bounds = bounds;

            // For a 100-unit wide box the bar starts 2 units in, is 96 wide and 6 tall, and ends 2
            // units above the bottom edge.
            barArea = new RectangleF(
                bounds.Left + BAR_MARGIN_HORIZONTAL,
                bounds.Bottom - BAR_MARGIN_BOTTOM - BAR_HEIGHT,
                bounds.Width - 2 * BAR_MARGIN_HORIZONTAL,
                BAR_HEIGHT
            );
        }

        protected override void Render (GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render (canvas, graphics, channel);

            // Render is called once per canvas channel, so limiting the bar to Objects keeps it
            // from being painted more than once per frame.
            if (channel != GH_CanvasChannel.Objects) return;

            RenderBar (graphics);
        }

        private void RenderBar (Graphics graphics)
        {
            var owner = Owner as IProgressBarOwner;
            if (owner == null) return;
            var track = Rectangle.Round (barArea);

            if (track.Width < MIN_TRACK_WIDTH || track.Height < MIN_TRACK_HEIGHT) return;

            // The smoothing mode is restored in finally so anti-aliasing does not carry over into
            // later canvas drawing.
            var oldSmoothing = graphics.SmoothingMode;

            try
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // Insetting by half the border width keeps the 1-unit pen stroke inside the track.
                // For example, a 96×6 track becomes 95×5 at an offset of 0.5.
                var trackRect = new RectangleF(
                    track.X + TRACK_BORDER_WIDTH / 2,
                    track.Y + TRACK_BORDER_WIDTH / 2,
                    track.Width - TRACK_BORDER_WIDTH,
                    track.Height - TRACK_BORDER_WIDTH
                );

                using (var trackBack = CreateRoundedPath (trackRect, TRACK_CORNER_RADIUS))
                using (var brush = new SolidBrush (TrackBackColor))
                {
                    graphics.FillPath (brush, trackBack);
                }

                RenderFill (graphics, owner, trackRect);
                RenderHighlight (graphics, trackRect);

                using (var trackBorder = CreateRoundedPath (trackRect, TRACK_CORNER_RADIUS))
                using (var pen = new Pen (TrackBorderColor, TRACK_BORDER_WIDTH))
                {
                    graphics.DrawPath (pen, trackBorder);
                }
            }
            finally
            {
                graphics.SmoothingMode = oldSmoothing;
            }
        }

        private static void RenderFill (Graphics graphics, IProgressBarOwner owner, RectangleF trackRect)
        {
            // Idle shows an empty bar whatever ProgressValue holds; other states cap the value at
            // 1.
            double progress = owner.ProgressState == ProgressBarState.Idle ? 0 : owner.ProgressValue;

            if (progress <= 0) return;

            if (progress > 1) progress = 1;

            float trackWidth = trackRect.Width;
            float trackHeight = trackRect.Height;

            if (trackWidth <= 0 || trackHeight <= 0) return;

            float width = (float) (trackWidth * progress);
            // The fill is never thinner than the bar height (6, or the track width if that is
            // smaller), so small progress still shows as a rounded pill. For example, 0.02 of a
            // 95-wide track is 1.9, raised to 6.
            float minWidth = BAR_HEIGHT;
            if (minWidth > trackWidth) minWidth = trackWidth;

            if (width < minWidth) width = minWidth;
            if (width > trackWidth) width = trackWidth;

            var fillRect = new RectangleF(
                trackRect.X,
                trackRect.Y,
                width,
                trackHeight
            );

            using (var shape = CreateRoundedPath (fillRect, FILL_CORNER_RADIUS))
            using (var brush = CreateGlossBrush (fillRect))
            {
                graphics.FillPath (brush, shape);
            }
        }

        private static void RenderHighlight (Graphics graphics, RectangleF trackRect)
        {
            // The highlight is a 1-unit line one border width below the track's top, skipped when
            // the track is too short to hold it.
            float highlightY = trackRect.Y + TRACK_BORDER_WIDTH;
            if (highlightY + HIGHLIGHT_HEIGHT > trackRect.Bottom) return;

            // Saving the graphics state lets Restore undo the clip region set below.
            var state = graphics.Save ();

            try
            {
                // Clipping to the rounded track trims the straight highlight line at the corners.
                using (var trackClip = CreateRoundedPath (trackRect, TRACK_CORNER_RADIUS))
                    graphics.SetClip (trackClip, CombineMode.Intersect);

                using (var brush = new SolidBrush (HighlightColor))
                    graphics.FillRectangle (
                        brush,
                        trackRect.X,
                        highlightY,
                        trackRect.Width,
                        HIGHLIGHT_HEIGHT
                    );
            }
            finally
            {
                graphics.Restore (state);
            }
        }

        private static LinearGradientBrush CreateGlossBrush (RectangleF rect)
        {
            // The gradient span reaches one unit above and below the fill, so the fill's top and
            // bottom rows fall inside the gradient.
            var brush = new LinearGradientBrush (
                new RectangleF (rect.X, rect.Y - 1.0f, rect.Width, rect.Height + 2.0f),
                AccentHighlightColor,
                AccentShadeColor,
                LinearGradientMode.Vertical
            );

            // There are three stops: light green at the top, the accent color at 55 percent of the
            // height, and the darker shade at the bottom.
            brush.InterpolationColors = new ColorBlend
            {
                Colors = new[]
                {
                    AccentHighlightColor,
                    AccentColor,
                    AccentShadeColor
                },
                Positions = new[] { 0.0f, GLOSS_MIDPOINT, 1.0f }
            };

            // The caller owns the returned brush and disposes it.
            return brush;
        }

        private static GraphicsPath CreateRoundedPath (RectangleF rect, float radius)
        {
            var path = new GraphicsPath ();

            // The radius is capped at half the shorter side. For example, a 5-tall track with
            // radius 3 uses 2.5, which gives fully round ends.
            float maximumRadius = Math.Min (rect.Width, rect.Height) / 2.0f;
            float appliedRadius = radius < maximumRadius ? radius : maximumRadius;

            // A zero or negative side leaves no room for arcs, so a plain rectangle is added
            // instead.
            if (appliedRadius <= 0)
            {
                path.AddRectangle (rect);
                return path;
            }

            float diameter = appliedRadius * 2.0f;

            // Corners are added clockwise from the top-left. GraphicsPath joins consecutive arcs
            // with straight edges, and CloseFigure adds the left side.
            path.AddArc (rect.X, rect.Y, diameter, diameter, 180.0f, 90.0f);
            path.AddArc (rect.Right - diameter, rect.Y, diameter, diameter, 270.0f, 90.0f);
            path.AddArc (rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0.0f, 90.0f);
            path.AddArc (rect.X, rect.Bottom - diameter, diameter, diameter, 90.0f, 90.0f);
            path.CloseFigure ();

            return path;
        }
    }
}
