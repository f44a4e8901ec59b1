/*
 * Stand-in for the host (RhinoCommon): Point3d, Point3f and Point2d, the point value types the plug-in uses,
 * with real arithmetic. Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>A point in 3D space (double precision).</summary>
    public struct Point3d
    {
        /// <summary>Creates a point from its coordinates.</summary>
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>Creates a point from a single-precision point.</summary>
        public Point3d(Point3f point) : this(point.X, point.Y, point.Z) { }

        /// <summary>X coordinate.</summary>
        public double X { get; set; }

        /// <summary>Y coordinate.</summary>
        public double Y { get; set; }

        /// <summary>Z coordinate.</summary>
        public double Z { get; set; }

        /// <summary>The point (0,0,0).</summary>
        public static Point3d Origin => new Point3d(0, 0, 0);

        /// <summary>The "unset" point: every coordinate holds <see cref="RhinoMath.UnsetValue"/>.</summary>
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        /// <summary>Euclidean distance to another point.</summary>
        public double DistanceTo(Point3d other) => (this - other).Length;

        /// <summary>Sum of two points (used to accumulate centroids).</summary>
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        /// <summary>The point moved by a vector.</summary>
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);

        /// <summary>The point moved by the opposite of a vector.</summary>
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);

        /// <summary>The vector from <paramref name="b"/> to <paramref name="a"/>.</summary>
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>Each coordinate divided by a number.</summary>
        public static Point3d operator /(Point3d p, double t) => new Point3d(p.X / t, p.Y / t, p.Z / t);

        /// <summary>"x,y,z" with invariant culture.</summary>
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>A point in 3D space (single precision), as mesh vertices are stored.</summary>
    public struct Point3f
    {
        /// <summary>Creates a point from its coordinates.</summary>
        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>X coordinate.</summary>
        public float X { get; set; }

        /// <summary>Y coordinate.</summary>
        public float Y { get; set; }

        /// <summary>Z coordinate.</summary>
        public float Z { get; set; }

        /// <summary>Widens to a double-precision point.</summary>
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    }

    /// <summary>A point in 2D (screen coordinates in the display calls).</summary>
    public struct Point2d
    {
        /// <summary>Creates a point from its coordinates.</summary>
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>X coordinate.</summary>
        public double X { get; set; }

        /// <summary>Y coordinate.</summary>
        public double Y { get; set; }
    }
}
