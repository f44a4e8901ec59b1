/*
 * Stand-in for the host (RhinoCommon): PolyCurve, the curve that Curve.JoinCurves returns for a chain of
 * several pieces. Its native domain strings the pieces' domains end to end. No member of it is called directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A curve made of segments joined end to end.</summary>
    public class PolyCurve : Curve
    {
        private readonly List<Curve> _segments;
        private readonly double[] _starts;

        /// <summary>Joins <paramref name="segments"/>, which must already run end to start in order.</summary>
        internal PolyCurve(IEnumerable<Curve> segments)
        {
            _segments = segments.ToList();
            _starts = new double[_segments.Count + 1];
            for (int i = 0; i < _segments.Count; i++)
                _starts[i + 1] = _starts[i] + Math.Abs(_segments[i].Domain.Length);
        }

        internal override Interval NativeDomain => new Interval(0, _starts[_segments.Count]);

        internal override Point3d Evaluate(double t)
        {
            int i = 0;
            while (i < _segments.Count - 1 && t > _starts[i + 1]) i++;
            var segment = _segments[i];
            double local = (_starts[i + 1] > _starts[i]) ? (t - _starts[i]) / (_starts[i + 1] - _starts[i]) : 0;
            return segment.PointAt(segment.Domain.ParameterAt(local));
        }

        internal override Curve Copy() => new PolyCurve(_segments.Select(s => s.DuplicateCurve()));

        internal override Curve Reversed() => new PolyCurve(Enumerable.Reverse(_segments).Select(s => s.Reversed()));

        internal override Curve MapPoints(Func<Point3d, Point3d> map)
        {
            return new PolyCurve(_segments.Select(s =>
            {
                var mapped = s.MapPoints(map);
                mapped.Domain = s.Domain;
                return mapped;
            }));
        }

        internal override List<Point3d> PolylinePoints()
        {
            var result = new List<Point3d>();
            foreach (var s in _segments)
            {
                var pts = s.PolylinePoints();
                if (pts == null) return null;
                result.AddRange(result.Count == 0 ? pts : pts.Skip(1));
            }
            return result;
        }

        internal override double[] SpanBreaks()
        {
            var result = new List<double> { 0 };
            for (int i = 0; i < _segments.Count; i++)
            {
                var s = _segments[i];
                var nd = s.NativeDomain;
                // Sample each segment as densely as it needs, mapped into this curve's parameters.
                foreach (var t in s.SampleParameters().Skip(1))
                    result.Add(_starts[i] + nd.NormalizedParameterAt(t) * (_starts[i + 1] - _starts[i]));
            }
            return result.ToArray();
        }
    }
}
