/*
 * Stand-in for the host (RhinoCommon): Polyline, an ordered list of points (a closed polyline repeats its
 * first point at the end). Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>An ordered list of points joined by straight segments.</summary>
    public class Polyline : List<Point3d>
    {
        /// <summary>Creates an empty polyline.</summary>
        public Polyline() { }

        /// <summary>Creates a polyline through <paramref name="points"/>.</summary>
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        /// <summary>Number of segments (point count - 1, never negative).</summary>
        public int SegmentCount => Math.Max(0, Count - 1);

        /// <summary>Segment <paramref name="index"/>, from point index to point index + 1.</summary>
        public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);

        /// <summary>The polyline as a degree-1 NURBS curve (one parameter unit a segment).</summary>
        public NurbsCurve ToNurbsCurve() => Count < 2 ? null : NurbsCurve.CreatePolyline(this);
    }
}
