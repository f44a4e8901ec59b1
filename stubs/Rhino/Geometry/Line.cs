/*
 * Stand-in for the host (RhinoCommon): Line, a finite straight segment between two points.
 * Only the members that the plug-in, the example and the tests call.
 */
using System;

namespace Rhino.Geometry
{
    /// <summary>A straight segment from <see cref="From"/> to <see cref="To"/>.</summary>
    public struct Line
    {
        /// <summary>Creates a segment between two points.</summary>
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        /// <summary>Start point.</summary>
        public Point3d From { get; set; }

        /// <summary>End point.</summary>
        public Point3d To { get; set; }

        /// <summary>A line whose end points are both unset.</summary>
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

        /// <summary>Distance from start to end.</summary>
        public double Length => From.DistanceTo(To);

        /// <summary>The point at normalised parameter <paramref name="t"/> (0 = From, 1 = To; other values extrapolate).</summary>
        public Point3d PointAt(double t) => From + (To - From) * t;

        /// <summary>The segment as a degree-1 NURBS curve with two control points.</summary>
        public NurbsCurve ToNurbsCurve() => NurbsCurve.CreatePolyline(new[] { From, To });

        /// <summary>"from,to" of the end points.</summary>
        public override string ToString() => From + "," + To;
    }
}
