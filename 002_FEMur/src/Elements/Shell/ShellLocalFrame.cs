/*
 * Builds a local frame for a flat 3- or 4-node face and re-expresses the corners in it, along with
 * area and warp measures. Create is the only way to get an instance. It checks the corner count
 * and gets the normal from ShellFaceGeometry. It then projects a reference direction into the face
 * plane to get X, optionally turns X and Y about the normal, and maps each corner relative to the
 * corner average. The LocalX, LocalY and OutOfPlane arrays and the areas feed stress recovery and
 * tributary-area splitting, which index them in the same node order as the input corners.
 * ComputeTrueArea can also be called on its own.
 */
using System;
using System.Collections.Generic;
using FEMur.Geometry;

namespace FEMur.Elements.Shell
{
    /// <summary>
    /// Represents a local coordinate frame for a flat 3- or 4-node face element.
    /// The local X axis follows a reference vector projected into the face plane,
    /// Y is perpendicular to X within the plane, and Z is the face normal
    /// (out-of-plane). The frame is used internally for membrane and bending
    /// force calculation.
    /// </summary>
    internal sealed class ShellLocalFrame
    {
        /// <summary>Local X axis (unit vector, 3 components).</summary>
        public double[] Ex { get; private set; }

        /// <summary>Local Y axis (unit vector, 3 components).</summary>
        public double[] Ey { get; private set; }

        /// <summary>Local Z axis (unit normal, 3 components).</summary>
        public double[] Ez { get; private set; }

        /// <summary>Centroid of the face in global coordinates.</summary>
        public Point3 Origin { get; private set; }

        /// <summary>Node X coordinates in the local frame.</summary>
        public double[] LocalX { get; private set; }

        /// <summary>Node Y coordinates in the local frame.</summary>
        public double[] LocalY { get; private set; }

        /// <summary>Node out-of-plane (Z) coordinates in the local frame.</summary>
        public double[] OutOfPlane { get; private set; }

        /// <summary>Projected area of the element face in the local XY plane.</summary>
        public double ProjectedArea { get; private set; }

        /// <summary>True area of the element face.</summary>
        public double TrueArea { get; private set; }

        /// <summary>
        /// Warp ratio: maximum out-of-plane distance / sqrt(projected area).
        /// Always 0 for triangles.
        /// </summary>
        public double WarpRatio { get; private set; }

        /// <summary>Number of nodes in the face (3 or 4).</summary>
        public int NodeCount => LocalX.Length;

        /// <summary>
        /// The arrays are stored as given, not copied, so each instance keeps the arrays that
        /// Create allocated for it.
        /// </summary>
        private ShellLocalFrame(
            double[] ex, double[] ey, double[] ez, Point3 origin,
            double[] localX, double[] localY, double[] outOfPlane,
            double projectedArea, double trueArea, double warpRatio)
        {
            Ex = ex;
            Ey = ey;
            Ez = ez;
            Origin = origin;
            LocalX = localX;
            LocalY = localY;
            OutOfPlane = outOfPlane;
            ProjectedArea = projectedArea;
            TrueArea = trueArea;
            WarpRatio = warpRatio;
        }

        /// <summary>
        /// Creates a local frame for a flat triangular or quadrilateral shell face.
        /// </summary>
        /// <param name="corners">Global node positions in element order (3 or 4 nodes).</param>
        /// <param name="reference">
        /// Reference vector used to orient the local X axis. Null means global X.
        /// </param>
        /// <param name="angleDeg">
        /// Additional rotation about the face normal in degrees.
        /// </param>
        public static ShellLocalFrame Create(
            IReadOnlyList<Point3> corners,
            Vector3? reference,
            double angleDeg)
        {
            if (corners == null) throw new ArgumentNullException(nameof(corners));
            int n = corners.Count;
            if (n != 3 && n != 4)
                throw new ArgumentException($"Shell face must have 3 or 4 corners, but has {n}.", nameof(corners));

            // A face whose normal cannot be computed is rejected here, before any axis is built.
            if (!ShellFaceGeometry.TryComputeNormal(corners, out Vector3 normal))
                throw new ArgumentException("Shell face is degenerate (zero area).", nameof(corners));

            // Build orthonormal local X: project reference onto the face plane
            Vector3 refVec = reference ?? new Vector3(1.0, 0.0, 0.0);
            // Normalizing first makes the 1e-3 test below independent of the reference vector's
            // length. A zero-length reference falls back to global X, the same as a null one.
            double refLen = refVec.Length();
            if (refLen < 1e-12) refVec = new Vector3(1.0, 0.0, 0.0);
            else refVec = refVec * (1.0 / refLen);

            // Removing the component along the normal leaves the in-plane part, whose length
            // shrinks toward zero as the reference lines up with the normal.
            Vector3 ex = refVec - normal * Vector3.Dot(refVec, normal);
            if (ex.Length() < 1e-3)
            {
                // Reference vector too close to the normal — fall back to global Y
                refVec = new Vector3(0.0, 1.0, 0.0);
                ex = refVec - normal * Vector3.Dot(refVec, normal);
                if (ex.Length() < 1e-3)
                {
                    // Normal also lies along global Y — fall back to global Z
                    refVec = new Vector3(0.0, 0.0, 1.0);
                    ex = refVec - normal * Vector3.Dot(refVec, normal);
                }
            }
            // X is normalized only after the fallback, so every path gives a unit axis.
            ex = ex * (1.0 / ex.Length());
            // Y is the normal crossed with X, so it is at right angles to both X and the normal.
            Vector3 ey = Vector3.Cross(normal, ex);

            // Optional rotation about Z
            if (Math.Abs(angleDeg) > 0.0)
            {
                // A positive angle turns X toward the old Y; for example, 90 degrees makes the new
                // X equal the old Y. Y is then recomputed from the normal so the pair stays
                // perpendicular.
                double angleRad = angleDeg * Math.PI / 180.0;
                double c = Math.Cos(angleRad), s = Math.Sin(angleRad);
                Vector3 rotEx = ex * c + ey * s;
                ex = rotEx * (1.0 / rotEx.Length());
                ey = Vector3.Cross(normal, ex);
            }

            // Centroid in global coordinates
            double cx = 0, cy = 0, cz = 0;
            // The origin is the plain average of the corners, not the area centroid, so for an
            // irregular quad the local coordinates need not be centred on the area centre.
            for (int i = 0; i < n; i++) { cx += corners[i].X; cy += corners[i].Y; cz += corners[i].Z; }
            Point3 origin = new Point3(cx / n, cy / n, cz / n);

            // Map each node to local coordinates
            double[] lx = new double[n], ly = new double[n], lz = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 rel = new Vector3(
                    corners[i].X - origin.X,
                    corners[i].Y - origin.Y,
                    corners[i].Z - origin.Z);
                // Local coordinates are dot products of each corner's offset with the axes.
                // OutOfPlane measures how far each corner sits from the plane through the origin
                // normal to Ez, which is what the warp ratio uses.
                lx[i] = Vector3.Dot(rel, ex);
                ly[i] = Vector3.Dot(rel, ey);
                lz[i] = Vector3.Dot(rel, normal);
            }

            // Projected area (shoelace in local XY)
            double projArea = 0.0;
            for (int i = 0; i < n; i++)
            {
                // j wraps to 0 on the last corner so the polygon closes. For a unit square in
                // local XY the sum is 2 and the result is 1. Abs makes the result independent of
                // clockwise or counter-clockwise corner order.
                int j = (i + 1) % n;
                projArea += lx[i] * ly[j] - lx[j] * ly[i];
            }
            projArea = Math.Abs(projArea) * 0.5;

            double trueArea = ComputeTrueArea(corners);

            // The threshold is absolute, so whether a face counts as degenerate depends on the
            // model units.
            if (projArea < 1e-9)
                throw new ArgumentException("Shell face is degenerate (zero projected area).", nameof(corners));

            // Warp ratio: max abs local-Z coordinate (out-of-plane distance) / sqrt(projArea)
            double maxOop = 0.0;
            for (int i = 0; i < n; i++) maxOop = Math.Max(maxOop, Math.Abs(lz[i]));
            // Triangles get a fixed 0. For a quad with projected area 4 and a corner 0.1 off the
            // plane, the ratio is 0.1 / 2 = 0.05. Dividing by the square root of the area makes
            // the ratio independent of element size.
            double warpRatio = n == 4 ? maxOop / Math.Sqrt(projArea) : 0.0;

            return new ShellLocalFrame(
                new double[] { ex.X, ex.Y, ex.Z },
                new double[] { ey.X, ey.Y, ey.Z },
                new double[] { normal.X, normal.Y, normal.Z },
                origin, lx, ly, lz,
                projArea, trueArea, warpRatio);
        }

        /// <summary>
        /// Computes the true (non-planar) face area; quadrilaterals are split into two sub-triangles.
        /// </summary>
        public static double ComputeTrueArea(IReadOnlyList<Point3> corners)
        {
            if (corners == null) throw new ArgumentNullException(nameof(corners));
            int n = corners.Count;
            if (n != 3 && n != 4)
                throw new ArgumentException($"Shell face must have 3 or 4 corners, but has {n}.", nameof(corners));

            // Quads are split along the 0–2 diagonal, so for a warped quad the result depends on
            // node order. For the triangle (0,0,0), (1,0,0), (0,1,0) the area is 0.5.
            double area = TriangleArea(corners[0], corners[1], corners[2]);
            if (n == 4) area += TriangleArea(corners[0], corners[2], corners[3]);
            return area;
        }

        private static double TriangleArea(Point3 a, Point3 b, Point3 c)
        {
            // Half the length of the cross product of two edge vectors from a gives the triangle's
            // area, whatever its orientation in space.
            Vector3 u = new Vector3(b.X - a.X, b.Y - a.Y, b.Z - a.Z);
            Vector3 v = new Vector3(c.X - a.X, c.Y - a.Y, c.Z - a.Z);
            return 0.5 * Vector3.Cross(u, v).Length();
        }
    }
}
