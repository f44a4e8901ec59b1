/*
 * Converts points both ways between FEMur's Point3 and Rhino's Point3d, copying X, Y and Z
 * unchanged, with no scaling, rounding or validity check.
 */
using FEMur.Geometry;

namespace FEMurGH.Extensions
{
    /// <summary>
    /// Conversion between FEMur.Geometry.Point3 and Rhino.Geometry.Point3d.
    /// </summary>
    public static class Point3Extensions
    {
        public static Point3 ToFEMurPoint3(this Rhino.Geometry.Point3d point)
        {
            return new Point3(point.X, point.Y, point.Z);
        }

        public static Rhino.Geometry.Point3d ToRhinoPoint3d(this Point3 point)
        {
            return new Rhino.Geometry.Point3d(point.X, point.Y, point.Z);
        }
    }
}
