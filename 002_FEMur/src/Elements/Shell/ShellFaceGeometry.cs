/*
 * Geometric helpers for 3- or 4-corner shell faces: centroid, degeneracy test, unit normal, and
 * in-plane principal directions with equivalent spans. TryPrincipalSpans builds the second-moment
 * tensor about the face centroid through TryComputeSecondMomentTensor. That method splits a quad
 * into triangles (0,1,2) and (0,2,3) and combines their TriangleInertia results with a
 * parallel-axis shift. TryPrincipalSpans then takes the eigenvalues and eigenvectors of the 2x2
 * tensor. The Try methods report failure through a false return with default outputs rather than
 * by throwing.
 */
using System;
using System.Collections.Generic;
using FEMur.Geometry;

namespace FEMur.Elements.Shell;

internal static class ShellFaceGeometry
{
    /// <summary>
    /// Absolute threshold, in coordinate units squared, for face areas and cross-product
    /// magnitudes.
    /// </summary>
    private const double Epsilon = 1e-9;

    public static Point3 Centroid(IReadOnlyList<Point3> corners)
    {
        // Null or empty input yields the origin rather than an exception.
        if (corners is null || corners.Count == 0)
        {
            return new Point3(0.0, 0.0, 0.0);
        }

        double sumX = 0.0;
        double sumY = 0.0;
        double sumZ = 0.0;
        foreach (Point3 p in corners)
        {
            sumX += p.X;
            sumY += p.Y;
            sumZ += p.Z;
        }

        int n = corners.Count;
        return new Point3(sumX / n, sumY / n, sumZ / n);
    }

    public static bool IsDegenerate(IReadOnlyList<Point3> corners, out double area)
    {
        area = 0.0;
        if (corners is null)
        {
            return true;
        }

        int count = corners.Count;
        if (count != 3 && count != 4)
        {
            return true;
        }

        area = ShellLocalFrame.ComputeTrueArea(corners);
        // A face with area at or below Epsilon counts as degenerate; the computed area is still
        // returned through the out parameter.
        return area <= Epsilon;
    }

    public static bool TryComputeNormal(IReadOnlyList<Point3> corners, out Vector3 normal)
    {
        normal = new Vector3(0.0, 0.0, 0.0);
        if (corners is null)
        {
            return false;
        }

        int count = corners.Count;
        if (count != 3 && count != 4)
        {
            return false;
        }

        // For a quad, the cross product of the two diagonals is used; for a planar quad its length
        // is twice the area. For a triangle, the two edges from corner 0 are used.
        Vector3 raw = count == 4
            ? Vector3.Cross(ToVector3(corners[2]) - ToVector3(corners[0]), ToVector3(corners[3]) - ToVector3(corners[1]))
            : Vector3.Cross(ToVector3(corners[1]) - ToVector3(corners[0]), ToVector3(corners[2]) - ToVector3(corners[0]));

        double magnitude = raw.Length();
        if (double.IsNaN(magnitude) || double.IsInfinity(magnitude) || magnitude < Epsilon)
        {
            return false;
        }

        normal = raw * (1.0 / magnitude);
        return true;
    }

    /// <summary>The in-plane principal directions and equivalent spans of a 3- or 4-corner face
    /// given by <paramref name="x"/>/<paramref name="y"/>, from its second-moment tensor.</summary>
    public static bool TryPrincipalSpans(double[] x, double[] y, out double[] dir1, out double span1, out double[] dir2, out double span2)
    {
        dir1 = new[] { 1.0, 0.0 };
        dir2 = new[] { 0.0, 1.0 };
        span1 = 0.0;
        span2 = 0.0;

        if (x is null || y is null || x.Length != y.Length)
        {
            return false;
        }

        if (!TryComputeSecondMomentTensor(x, y, out double area, out double jxx, out double jyy, out double jxy))
        {
            return false;
        }

        // These are the eigenvalues of [[jxx,jxy],[jxy,jyy]], with sum1 ≥ sum2. A non-positive
        // smaller eigenvalue is rejected below.
        double sum = jxx + jyy;
        double diff = jxx - jyy;
        double root = Math.Sqrt((diff * diff) + (4.0 * jxy * jxy));
        double sum1 = 0.5 * (sum + root);
        double sum2 = 0.5 * (sum - root);
        if (double.IsNaN(sum1) || double.IsInfinity(sum1) || double.IsNaN(sum2) || double.IsInfinity(sum2) || sum2 <= 0.0)
        {
            return false;
        }

        // (jxy, sum1 − jxx) is an eigenvector for sum1. It vanishes when jxy = 0 and jxx is the
        // larger moment, so the fallback picks the matching axis instead.
        double v1x = jxy;
        double v1y = sum1 - jxx;
        double vecLength = Math.Sqrt((v1x * v1x) + (v1y * v1y));
        double scaleRef = Math.Max(Math.Abs(jxx), Math.Max(Math.Abs(jyy), Math.Abs(jxy)));
        if (!(vecLength > scaleRef * 1e-12))
        {
            v1x = jxx >= jyy ? 1.0 : 0.0;
            v1y = jxx >= jyy ? 0.0 : 1.0;
            vecLength = 1.0;
        }

        dir1 = new[] { v1x / vecLength, v1y / vecLength };
        dir2 = new[] { -dir1[1], dir1[0] };
        // For a rectangle, span √(12·λ/area) returns the side lengths. A 2x1 rectangle has jxx =
        // 2/3, jyy = 1/6 and area 2, giving spans 2 and 1 along x and y.
        span1 = Math.Sqrt(12.0 * sum1 / area);
        span2 = Math.Sqrt(12.0 * sum2 / area);
        return true;
    }

    private static bool TryComputeSecondMomentTensor(
        double[] x,
        double[] y,
        out double area,
        out double jxx,
        out double jyy,
        out double jxy)
    {
        area = 0.0;
        jxx = 0.0;
        jyy = 0.0;
        jxy = 0.0;

        if (x.Length == 3)
        {
            TriangleInertia(x[0], y[0], x[1], y[1], x[2], y[2], out _, out _, out area, out jxx, out jyy, out jxy);
        }
        else if (x.Length == 4)
        {
            TriangleInertia(x[0], y[0], x[1], y[1], x[2], y[2], out double cx1, out double cy1, out double a1, out double jxx1, out double jyy1, out double jxy1);
            TriangleInertia(x[0], y[0], x[2], y[2], x[3], y[3], out double cx2, out double cy2, out double a2, out double jxx2, out double jyy2, out double jxy2);
            area = a1 + a2;
            if (double.IsNaN(area) || double.IsInfinity(area) || area <= Epsilon)
            {
                return false;
            }

            // Parallel-axis shift: each triangle's moments about its own centroid gain its area
            // times the squared offset to the combined centroid.
            double px = ((a1 * cx1) + (a2 * cx2)) / area;
            double py = ((a1 * cy1) + (a2 * cy2)) / area;
            double d1x = cx1 - px;
            double d1y = cy1 - py;
            double d2x = cx2 - px;
            double d2y = cy2 - py;
            jxx = jxx1 + (a1 * d1x * d1x) + jxx2 + (a2 * d2x * d2x);
            jyy = jyy1 + (a1 * d1y * d1y) + jyy2 + (a2 * d2y * d2y);
            jxy = jxy1 + (a1 * d1x * d1y) + jxy2 + (a2 * d2x * d2y);
        }
        else
        {
            return false;
        }

        if (double.IsNaN(area) || double.IsInfinity(area) || area <= Epsilon
            || double.IsNaN(jxx) || double.IsInfinity(jxx)
            || double.IsNaN(jyy) || double.IsInfinity(jyy)
            || double.IsNaN(jxy) || double.IsInfinity(jxy))
        {
            return false;
        }

        return true;
    }

    private static void TriangleInertia(
        double x0,
        double y0,
        double x1,
        double y1,
        double x2,
        double y2,
        out double cx,
        out double cy,
        out double area,
        out double jxx,
        out double jyy,
        out double jxy)
    {
        cx = (x0 + x1 + x2) / 3.0;
        cy = (y0 + y1 + y2) / 3.0;
        // The area is taken as an absolute value, so the moments are non-negative for either
        // corner order.
        double twiceArea = ((x1 - x0) * (y2 - y0)) - ((x2 - x0) * (y1 - y0));
        area = 0.5 * Math.Abs(twiceArea);
        double d0x = x0 - cx;
        double d0y = y0 - cy;
        double d1x = x1 - cx;
        double d1y = y1 - cy;
        double d2x = x2 - cx;
        double d2y = y2 - cy;
        // A triangle's moments about its centroid equal area/12 times the sum of the squared
        // vertex offsets, or, for the xy term, the sum of the offset products.
        double factor = area / 12.0;
        jxx = factor * ((d0x * d0x) + (d1x * d1x) + (d2x * d2x));
        jyy = factor * ((d0y * d0y) + (d1y * d1y) + (d2y * d2y));
        jxy = factor * ((d0x * d0y) + (d1x * d1y) + (d2x * d2y));
    }

    private static Vector3 ToVector3(Point3 p) => new(p.X, p.Y, p.Z);
}
