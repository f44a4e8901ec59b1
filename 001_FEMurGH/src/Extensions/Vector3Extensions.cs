/*
 * Converts vectors both ways between FEMur's Vector3 and Rhino's Vector3d, copying X, Y and Z
 * unchanged, so length and direction carry over without normalising.
 */
using FEMur.Geometry;

namespace FEMurGH.Extensions
{
    /// <summary>
    /// Conversion between FEMur.Geometry.Vector3 and Rhino.Geometry.Vector3d.
    /// </summary>
    public static class Vector3Extensions
    {
        public static Vector3 ToFEMurVector3(this Rhino.Geometry.Vector3d vector)
        {
            return new Vector3(vector.X, vector.Y, vector.Z);
        }

        public static Rhino.Geometry.Vector3d ToRhinoVector3d(this Vector3 vector)
        {
            return new Rhino.Geometry.Vector3d(vector.X, vector.Y, vector.Z);
        }
    }
}
