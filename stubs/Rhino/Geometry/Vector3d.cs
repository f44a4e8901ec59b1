/*
 * Stand-in for the host (RhinoCommon): Vector3d, the 3D vector value type, with real arithmetic.
 * Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>A vector in 3D space (double precision).</summary>
    public struct Vector3d
    {
        /// <summary>Creates a vector from its components.</summary>
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>X component.</summary>
        public double X { get; set; }

        /// <summary>Y component.</summary>
        public double Y { get; set; }

        /// <summary>Z component.</summary>
        public double Z { get; set; }

        /// <summary>The zero vector.</summary>
        public static Vector3d Zero => new Vector3d(0, 0, 0);

        /// <summary>The world X axis (1,0,0).</summary>
        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        /// <summary>The world Y axis (0,1,0).</summary>
        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        /// <summary>The world Z axis (0,0,1).</summary>
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        /// <summary>The "unset" vector: every component holds the unset sentinel.</summary>
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        /// <summary>True when every component is a finite, set number.</summary>
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        /// <summary>True when every component is exactly zero.</summary>
        public bool IsZero => X == 0 && Y == 0 && Z == 0;

        /// <summary>Euclidean length.</summary>
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales the vector to length 1; false (vector unchanged) when it is zero or invalid.</summary>
        public bool Unitize()
        {
            double length = Length;
            if (!IsValid || !(length > 0)) return false;
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        /// <summary>Flips the vector in place.</summary>
        public bool Reverse()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
            return true;
        }

        /// <summary>Cross product a × b.</summary>
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>Scaled vector.</summary>
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);

        /// <summary>Scaled vector.</summary>
        public static Vector3d operator *(double t, Vector3d v) => v * t;

        /// <summary>Dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>Vector divided by a number.</summary>
        public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.X / t, v.Y / t, v.Z / t);

        /// <summary>Vector sum.</summary>
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        /// <summary>Vector difference.</summary>
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>"x,y,z" with invariant culture.</summary>
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}
