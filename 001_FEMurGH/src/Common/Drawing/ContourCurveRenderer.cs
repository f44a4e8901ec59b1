using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Display;
using Rhino.Display;
using Rhino.Geometry;

namespace FEMurGH.Common.Drawing
{
    /// <summary>
    /// 정점 목록을 인접 정점 평균 정규화 값의 색으로 칠한 선분들로 그린다.
    /// </summary>
    public static class ContourCurveRenderer
    {
        /// <summary>
        /// points[i]-normValues[i] 쌍의 인접 구간마다 인접 정점 평균 색의 선분을 그린다.
        /// points.Count-1개 선분. 선 굵기 thickness.
        /// </summary>
        public static void DrawGradientPolyline(
            DisplayPipeline display, IReadOnlyList<Point3d> points,
            IReadOnlyList<double> normValues, int thickness)
        {
            if (display == null || points == null || normValues == null) return;

            int n = Math.Min(points.Count, normValues.Count);
            for (int i = 0; i < n - 1; i++)
            {
                double v = 0.5 * (normValues[i] + normValues[i + 1]);
                display.DrawLine(new Line(points[i], points[i + 1]), ColorGradient.Map(v), thickness);
            }
        }
    }
}
