/*
 * Stand-in for the host (RhinoCommon): BoundingBox, an axis-aligned box that grows by Union
 * (ClippingBox overrides and extent helpers). Only the members that the plug-in, the example and the tests call.
 */
using System;

namespace Rhino.Geometry
{
    /// <summary>An axis-aligned box from <see cref="Min"/> to <see cref="Max"/>; a mutable value type.</summary>
    public struct BoundingBox
    {
        /// <summary>Creates the box spanned by two corner points.</summary>
        public BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>Corner with the smallest coordinates.</summary>
        public Point3d Min { get; set; }

        /// <summary>Corner with the largest coordinates.</summary>
        public Point3d Max { get; set; }

        /// <summary>The empty box: invalid (Min above Max), so that the first Union takes the other operand.</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

        /// <summary>True when both corners are set and Min &lt;= Max in every coordinate.</summary>
        public bool IsValid =>
            RhinoMath.IsValidDouble(Min.X) && RhinoMath.IsValidDouble(Min.Y) && RhinoMath.IsValidDouble(Min.Z) &&
            RhinoMath.IsValidDouble(Max.X) && RhinoMath.IsValidDouble(Max.Y) && RhinoMath.IsValidDouble(Max.Z) &&
            Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        /// <summary>Grows this box to contain <paramref name="other"/>; an invalid operand is ignored.</summary>
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        /// <summary>Grows this box to contain <paramref name="point"/>.</summary>
        public void Union(Point3d point) => Union(new BoundingBox(point, point));

        /// <summary>The smallest box containing all <paramref name="points"/> (Empty for none).</summary>
        internal static BoundingBox Of(System.Collections.Generic.IEnumerable<Point3d> points)
        {
            var box = Empty;
            foreach (var p in points) box.Union(p);
            return box;
        }
    }
}
