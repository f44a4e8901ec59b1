/*
 * Maps a normalized value onto a five-stop blue, cyan, green, yellow, red ramp by linear
 * interpolation between neighbouring stops; NaN becomes 0 and values outside 0..1 are clamped.
 */
using System;
using System.Drawing;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 5-단계 선형 보간 팔레트. 단위와 무관하게 정규화된 값 t∈[0,1]을 받는다.
    /// </summary>
    public static class ColorGradient
    {
        private static readonly Color[] Stops =
        {
            Color.FromArgb(0, 0, 255),     // 파랑
            Color.FromArgb(0, 255, 255),   // 시안
            Color.FromArgb(0, 255, 0),     // 초록
            Color.FromArgb(255, 255, 0),   // 노랑
            Color.FromArgb(255, 0, 0)      // 빨강
        };

        /// <summary>t∈[0,1]을 팔레트 색으로 매핑한다.</summary>
        public static Color Map(double t)
        {
            if (double.IsNaN(t)) t = 0;
            t = Math.Max(0, Math.Min(1, t));

            // With five stops, t = 0.6 gives scaled 2.4, so idx 2 and u 0.4: a blend 40% of the
            // way from green to yellow.
            double scaled = t * (Stops.Length - 1);
            int idx = (int)Math.Floor(scaled);
            // At t = 1, scaled is 4, which would index past the last pair, so idx becomes 3 and u
            // becomes 1, giving exactly red.
            if (idx >= Stops.Length - 1)
            {
                idx = Stops.Length - 2;
            }
            double u = scaled - idx;

            int r = (int)Math.Round(Stops[idx].R + (Stops[idx + 1].R - Stops[idx].R) * u);
            int g = (int)Math.Round(Stops[idx].G + (Stops[idx + 1].G - Stops[idx].G) * u);
            int b = (int)Math.Round(Stops[idx].B + (Stops[idx + 1].B - Stops[idx].B) * u);
            return Color.FromArgb(r, g, b);
        }
    }
}
