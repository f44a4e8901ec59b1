/*
 * Stand-in for the host (RhinoCommon): Intersection, the line-line intersection the plug-in calls.
 * Only the members that the plug-in, the example and the tests call.
 */
using System;

namespace Rhino.Geometry.Intersect
{
    /// <summary>Intersections between geometry.</summary>
    public static class Intersection
    {
        /// <summary>The parameters of the points of closest approach of the two infinite lines through
        /// <paramref name="lineA"/> and <paramref name="lineB"/> (0 at From, 1 at To); false when the lines are
        /// parallel or degenerate.</summary>
        public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
        {
            a = b = 0;
            var u = lineA.To - lineA.From;
            var v = lineB.To - lineB.From;
            var w = lineA.From - lineB.From;
            double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
            double denominator = uu * vv - uv * uv;
            if (!(uu > 0) || !(vv > 0) || denominator <= 1e-12 * uu * vv) return false;
            a = (uv * vw - vv * uw) / denominator;
            b = (uu * vw - uv * uw) / denominator;
            return true;
        }
    }
}
