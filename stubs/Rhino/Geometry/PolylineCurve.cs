/*
 * Stand-in for the host (RhinoCommon): PolylineCurve, a polyline as a curve object; native domain
 * [0, point count - 1], one unit a segment. Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A polyline as a curve.</summary>
    public class PolylineCurve : Curve
    {
        private readonly List<Point3d> _points;

        /// <summary>Creates the curve through <paramref name="points"/> in order.</summary>
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            _points = points.ToList();
        }

        internal override Interval NativeDomain => new Interval(0, Math.Max(1, _points.Count - 1));

        internal override Point3d Evaluate(double t)
        {
            if (_points.Count == 1) return _points[0];
            int i = (int)Math.Floor(t);
            i = Math.Max(0, Math.Min(_points.Count - 2, i));
            return new Line(_points[i], _points[i + 1]).PointAt(t - i);
        }

        internal override Curve Copy() => new PolylineCurve(_points);

        internal override Curve Reversed() => new PolylineCurve(Enumerable.Reverse(_points));

        internal override Curve MapPoints(Func<Point3d, Point3d> map) => new PolylineCurve(_points.Select(map));

        internal override List<Point3d> PolylinePoints() => new List<Point3d>(_points);

        internal override double[] SpanBreaks() =>
            Enumerable.Range(0, Math.Max(2, _points.Count)).Select(i => (double)i).ToArray();
    }
}
