/*
 * Stand-in for the host (RhinoCommon): LineCurve, a straight segment as a curve object; native domain
 * [0, length]. Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>A straight segment as a curve.</summary>
    public class LineCurve : Curve
    {
        private readonly Line _line;

        /// <summary>Creates the curve of a line.</summary>
        public LineCurve(Line line)
        {
            _line = line;
        }

        /// <summary>Creates the curve from <paramref name="from"/> to <paramref name="to"/>.</summary>
        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }

        internal override Interval NativeDomain => new Interval(0, _line.Length > 0 ? _line.Length : 1);

        internal override Point3d Evaluate(double t) => _line.PointAt(t / NativeDomain.T1);

        internal override Curve Copy() => new LineCurve(_line);

        internal override Curve Reversed() => new LineCurve(_line.To, _line.From);

        internal override Curve MapPoints(Func<Point3d, Point3d> map) => new LineCurve(map(_line.From), map(_line.To));

        internal override List<Point3d> PolylinePoints() => new List<Point3d> { _line.From, _line.To };

        internal override double[] SpanBreaks() => new[] { NativeDomain.T0, NativeDomain.T1 };
    }
}
