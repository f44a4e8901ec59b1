/*
 * Stand-in for the host (RhinoCommon): Plane (origin and orthonormal X, Y, Z axes) and the least-squares
 * plane fit. Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>Outcome of <see cref="Plane.FitPlaneToPoints(IEnumerable{Point3d}, out Plane)"/>.</summary>
    public enum PlaneFitResult
    {
        /// <summary>No plane: too few points or invalid input.</summary>
        Failure = -1,
        /// <summary>A unique best-fit plane was found.</summary>
        Success = 0,
        /// <summary>The points are collinear (or coincident): many planes fit; one of them is returned.</summary>
        Inconclusive = 1,
    }

    /// <summary>A plane: an origin and three orthonormal axes; Z is the normal.</summary>
    public struct Plane
    {
        /// <summary>Creates a plane through <paramref name="origin"/> with the given normal; the X axis is
        /// chosen perpendicular to it.</summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            var z = normal;
            z.Unitize();
            var x = Perpendicular(z);
            Origin = origin;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(z, x);
            ZAxis = z;
        }

        /// <summary>Creates a plane from an origin and two in-plane directions; X is the unitised
        /// <paramref name="xDirection"/>, Y the part of <paramref name="yDirection"/> perpendicular to it.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            var x = xDirection;
            x.Unitize();
            var y = yDirection - x * (yDirection * x);
            y.Unitize();
            Origin = origin;
            XAxis = x;
            YAxis = y;
            ZAxis = Vector3d.CrossProduct(x, y);
        }

        /// <summary>Origin.</summary>
        public Point3d Origin { get; set; }

        /// <summary>Unit X axis.</summary>
        public Vector3d XAxis { get; set; }

        /// <summary>Unit Y axis.</summary>
        public Vector3d YAxis { get; set; }

        /// <summary>Unit Z axis (the normal).</summary>
        public Vector3d ZAxis { get; set; }

        /// <summary>The normal (same as <see cref="ZAxis"/>).</summary>
        public Vector3d Normal => ZAxis;

        /// <summary>The world point at plane coordinates (u, v).</summary>
        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        /// <summary>Signed distance from the plane to <paramref name="point"/> (positive on the normal side).</summary>
        public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;

        /// <summary>The foot of the perpendicular from <paramref name="point"/> onto the plane.</summary>
        public Point3d ClosestPoint(Point3d point) => point - ZAxis * DistanceTo(point);

        /// <summary>The plane coordinates (u, v) of the projection of <paramref name="point"/>.</summary>
        internal void ClosestParameter(Point3d point, out double u, out double v)
        {
            var d = point - Origin;
            u = d * XAxis;
            v = d * YAxis;
        }

        /// <summary>Least-squares plane through <paramref name="points"/>: origin at their centroid, normal along
        /// the direction of least spread, X along the direction of most spread; the normal points to +Z where it
        /// can (else +Y, else +X).</summary>
        public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
        {
            plane = default;
            var pts = points?.ToList() ?? new List<Point3d>();
            if (pts.Count < 3) return PlaneFitResult.Failure;
            double cx = pts.Average(p => p.X), cy = pts.Average(p => p.Y), cz = pts.Average(p => p.Z);
            var a = new double[3, 3];
            foreach (var p in pts)
            {
                double[] d = { p.X - cx, p.Y - cy, p.Z - cz };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        a[i, j] += d[i] * d[j];
            }
            var vectors = SymmetricEigen(a, out var values);
            // Sort ascending by eigenvalue: [0] = normal, [2] = main direction.
            var order = new[] { 0, 1, 2 }.OrderBy(i => values[i]).ToArray();
            var normal = new Vector3d(vectors[0, order[0]], vectors[1, order[0]], vectors[2, order[0]]);
            var xAxis = new Vector3d(vectors[0, order[2]], vectors[1, order[2]], vectors[2, order[2]]);
            double largest = values[order[2]];
            if (!(largest > 0)) return PlaneFitResult.Failure;
            if (Math.Abs(normal.Z) > 1e-12 ? normal.Z < 0 : Math.Abs(normal.Y) > 1e-12 ? normal.Y < 0 : normal.X < 0)
                normal.Reverse();
            normal.Unitize();
            xAxis.Unitize();
            plane = new Plane(new Point3d(cx, cy, cz), xAxis, Vector3d.CrossProduct(normal, xAxis));
            return values[order[1]] <= 1e-12 * largest ? PlaneFitResult.Inconclusive : PlaneFitResult.Success;
        }

        /// <summary>A unit vector perpendicular to the unit vector <paramref name="z"/>.</summary>
        private static Vector3d Perpendicular(Vector3d z)
        {
            // Cross with the world axis least aligned with z.
            double ax = Math.Abs(z.X), ay = Math.Abs(z.Y), az = Math.Abs(z.Z);
            var helper = az <= ax && az <= ay ? Vector3d.ZAxis : ay <= ax ? Vector3d.YAxis : Vector3d.XAxis;
            var x = Vector3d.CrossProduct(helper, z);
            x.Unitize();
            return x;
        }

        /// <summary>Eigen-decomposition of a symmetric 3×3 matrix by cyclic Jacobi rotations; the eigenvectors are
        /// the columns of the result.</summary>
        private static double[,] SymmetricEigen(double[,] m, out double[] values)
        {
            var a = (double[,])m.Clone();
            var v = new double[3, 3] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = a[0, 1] * a[0, 1] + a[0, 2] * a[0, 2] + a[1, 2] * a[1, 2];
                if (off < 1e-30) break;
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0) continue;
                        double theta = 0.5 * Math.Atan2(2 * a[p, q], a[q, q] - a[p, p]);
                        double c = Math.Cos(theta), s = Math.Sin(theta);
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - s * akq;
                            a[k, q] = s * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - s * aqk;
                            a[q, k] = s * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - s * vkq;
                            v[k, q] = s * vkp + c * vkq;
                        }
                    }
            }
            values = new[] { a[0, 0], a[1, 1], a[2, 2] };
            return v;
        }
    }
}
