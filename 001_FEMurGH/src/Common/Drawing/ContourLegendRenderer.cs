/*
 * Draws a screen-space contour legend whose position and bar height are fractions of the viewport
 * in pixels. The title, and the optional subtitle below it, sit above a 50-band bar that runs from
 * red at the top to blue at the bottom, with value labels at the maximum, three quarters, half, a
 * quarter and zero beside it. Text widths are estimated from character counts, not measured.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 프리뷰의 컨투어 범례. 제목/부제(선택), 범례 바, 그리고 최대값의
    /// 비율 라벨(최대값, ¾, ½, ¼, 0)을 표시한다.
    /// </summary>
    internal static class ContourLegendRenderer
    {
        public static void Draw(
            IGH_PreviewArgs args, string title, string? subtitle,
            bool drawBar, double maxValue, int textHeight, string numberFormat,
            double locationX, double locationY, double size)
        {
            DisplayPipeline display = args.Display;
            RhinoViewport viewport = args.Viewport;

            int vw = viewport.Size.Width;
            int vh = viewport.Size.Height;

            int legendW = 40;
            int offset = 40;

            // 범례 바 높이: 가용 높이에 크기 비율을 곱한다.
            int availH = Math.Max(1, vh - 100);
            // size is clamped to 0..1 first. A 700-pixel-high viewport gives availH 600, so size
            // 0.5 gives a 300-pixel bar.
            int legendH = Math.Max(1, (int)(availH * Clamp01(size)));
            int labelTextHeight = Math.Max(6, textHeight - 2);

            // 범례 바가 화면 안에 들어가도록 좌표 범위를 제한한다.
            int legendXMax = Math.Max(0, vw - legendW);
            int legendYMin = offset;
            // The Max keeps the range non-negative when the bar is taller than the space between
            // the two 40-pixel offsets, which pins the bar at the top offset.
            int legendYMax = Math.Max(legendYMin, vh - legendH - offset);

            int legendX = (int)(legendXMax * Clamp01(locationX));
            // locationY 0 puts the bar top 40 pixels below the viewport top; 1 puts the bar bottom
            // 40 pixels above the viewport bottom.
            int legendY = legendYMin + (int)((legendYMax - legendYMin) * Clamp01(locationY));

            // 문자열 폭 추정: 글자 높이 × 폭비(~0.6) × 글자 수
            int estWidth = (int)((subtitle != null
                ? Math.Max(title.Length, subtitle.Length)
                : title.Length) * textHeight * 0.6);
            // Keeps text at least 5 pixels from the left edge and pulls it left when the estimated
            // width would overrun the right edge. The text is then drawn 70 pixels to the right of
            // this X.
            int textX = Math.Max(5, Math.Min(legendX, vw - estWidth - 75));

            // 제목은 범례 바 위, 부제는 제목 아래
            int titleY = subtitle != null
                ? legendY - 20 - (textHeight + 6)
                : legendY - 20;
            display.Draw2dText(title, Color.Black,
                new Point2d(textX + 70, titleY), false, textHeight);
            if (subtitle != null)
            {
                display.Draw2dText(subtitle, Color.Black,
                    new Point2d(textX + 70, legendY - 20), false, textHeight);
            }

            if (!drawBar) return;

            // 범례 바: 50개의 가로 단색 띠 + 테두리
            const int bands = 50;
            for (int b = 0; b < bands; b++)
            {
                // Band 0 at the top gets t = 1, which is red. Because b stops at 49, the lowest
                // band gets t = 0.02, not 0.
                double t = 1.0 - b / (double)bands;
                Color c = ColorGradient.Map(t);
                int y = legendY + (int)(b / (double)bands * legendH);
                // Each band is one pixel taller than its rounded-up share, so truncating y to
                // whole pixels leaves no gaps between bands.
                int bandH = (int)Math.Ceiling(legendH / (double)bands) + 1;
                display.Draw2dRectangle(new Rectangle(legendX, y, legendW, bandH), c, 0, c);
            }
            display.Draw2dRectangle(new Rectangle(legendX, legendY, legendW, legendH),
                Color.Black, 2, Color.Transparent);

            // 값 라벨: 범례 바 오른쪽에 바 높이에 맞춰 배치한다.
            int labelX = legendX + legendW + 5;
            display.Draw2dText(maxValue.ToString(numberFormat), Color.Black,
                new Point2d(labelX, legendY), false, labelTextHeight);
            display.Draw2dText((maxValue * 0.75).ToString(numberFormat), Color.Black,
                new Point2d(labelX, legendY + legendH / 4 - 5), false, labelTextHeight);
            display.Draw2dText((maxValue * 0.5).ToString(numberFormat), Color.Black,
                new Point2d(labelX, legendY + legendH / 2 - 5), false, labelTextHeight);
            display.Draw2dText((maxValue * 0.25).ToString(numberFormat), Color.Black,
                new Point2d(labelX, legendY + legendH * 3 / 4 - 5), false, labelTextHeight);
            // The zero label is a literal string, not formatted with numberFormat, and sits 10
            // pixels above the bar bottom.
            display.Draw2dText("0", Color.Black,
                new Point2d(labelX, legendY + legendH - 10), false, labelTextHeight);
        }

        private static double Clamp01(double v) => Math.Max(0, Math.Min(1, v));
    }
}
