/*
 * Stand-in for the host (RhinoCommon): NurbsCurve (rational B-spline, evaluated by de Boor's algorithm on
 * homogeneous points), its control point list and ControlPoint. Built by ToNurbsCurve of lines, polylines,
 * circles, arcs and rectangles and by Curve.CreateControlPointCurve.
 * Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A non-uniform rational B-spline curve.</summary>
    public class NurbsCurve : Curve
    {
        private readonly Point3d[] _points;
        private readonly double[] _weights;
        private readonly double[] _knots; // full knot vector: point count + degree + 1 values

        internal NurbsCurve(int degree, IList<Point3d> points, IList<double> weights, IList<double> knots)
        {
            Degree = degree;
            _points = points.ToArray();
            _weights = weights.ToArray();
            _knots = knots.ToArray();
            Points = new NurbsCurvePointList(this);
        }

        /// <summary>Polynomial degree.</summary>
        public int Degree { get; }

        /// <summary>The control points.</summary>
        public NurbsCurvePointList Points { get; }

        /// <summary>Control point <paramref name="index"/> with its weight.</summary>
        internal ControlPoint GetControlPoint(int index) => new ControlPoint(_points[index], _weights[index]);

        /// <summary>Number of control points.</summary>
        internal int PointCount => _points.Length;

        /// <summary>A degree-1 curve through <paramref name="points"/>, one parameter unit a segment.</summary>
        internal static NurbsCurve CreatePolyline(IList<Point3d> points)
        {
            var knots = new List<double> { 0 };
            for (int i = 0; i < points.Count; i++) knots.Add(i);
            knots.Add(points.Count - 1);
            return new NurbsCurve(1, points, points.Select(_ => 1.0).ToList(), knots);
        }

        /// <summary>A non-rational curve with a clamped uniform knot vector (domain [0, spans]).</summary>
        internal static NurbsCurve CreateClamped(IList<Point3d> points, int degree)
        {
            int spans = points.Count - degree;
            var knots = new List<double>();
            for (int i = 0; i <= degree; i++) knots.Add(0);
            for (int i = 1; i < spans; i++) knots.Add(i);
            for (int i = 0; i <= degree; i++) knots.Add(spans);
            return new NurbsCurve(degree, points, points.Select(_ => 1.0).ToList(), knots);
        }

        internal override Interval NativeDomain => new Interval(_knots[Degree], _knots[_points.Length]);

        internal override Point3d Evaluate(double t)
        {
            int p = Degree, n = _points.Length;
            t = Math.Max(_knots[p], Math.Min(_knots[n], t));
            // Span k with knots[k] <= t < knots[k+1], p <= k <= n-1.
            int k = p;
            while (k < n - 1 && t >= _knots[k + 1]) k++;
            var hx = new double[p + 1];
            var hy = new double[p + 1];
            var hz = new double[p + 1];
            var hw = new double[p + 1];
            for (int j = 0; j <= p; j++)
            {
                var cp = _points[k - p + j];
                double w = _weights[k - p + j];
                hx[j] = cp.X * w;
                hy[j] = cp.Y * w;
                hz[j] = cp.Z * w;
                hw[j] = w;
            }
            for (int r = 1; r <= p; r++)
                for (int j = p; j >= r; j--)
                {
                    int i = k - p + j;
                    double denominator = _knots[i + p - r + 1] - _knots[i];
                    double a = denominator > 0 ? (t - _knots[i]) / denominator : 0;
                    hx[j] = (1 - a) * hx[j - 1] + a * hx[j];
                    hy[j] = (1 - a) * hy[j - 1] + a * hy[j];
                    hz[j] = (1 - a) * hz[j - 1] + a * hz[j];
                    hw[j] = (1 - a) * hw[j - 1] + a * hw[j];
                }
            return new Point3d(hx[p] / hw[p], hy[p] / hw[p], hz[p] / hw[p]);
        }

        internal override Curve Copy() => new NurbsCurve(Degree, _points, _weights, _knots);

        internal override Curve Reversed()
        {
            double a = _knots[0], b = _knots[_knots.Length - 1];
            return new NurbsCurve(Degree, _points.Reverse().ToArray(), _weights.Reverse().ToArray(),
                _knots.Reverse().Select(k => a + b - k).ToArray());
        }

        internal override Curve MapPoints(Func<Point3d, Point3d> map) =>
            new NurbsCurve(Degree, _points.Select(map).ToArray(), _weights, _knots);

        internal override List<Point3d> PolylinePoints() => Degree == 1 ? _points.ToList() : null;

        internal override double[] SpanBreaks()
        {
            var domain = NativeDomain;
            return _knots.Where(k => k >= domain.T0 && k <= domain.T1).Distinct().ToArray();
        }

        internal override int SamplesPerSpan => Degree == 1 ? 1 : 16;
    }

    /// <summary>The control points of a <see cref="NurbsCurve"/>.</summary>
    public class NurbsCurvePointList
    {
        private readonly NurbsCurve _curve;

        internal NurbsCurvePointList(NurbsCurve curve)
        {
            _curve = curve;
        }

        /// <summary>Number of control points.</summary>
        public int Count => _curve.PointCount;

        /// <summary>Control point <paramref name="index"/>.</summary>
        public ControlPoint this[int index] => _curve.GetControlPoint(index);
    }

    /// <summary>A NURBS control point: location and weight.</summary>
    public struct ControlPoint
    {
        /// <summary>Creates a control point.</summary>
        public ControlPoint(Point3d location, double weight)
        {
            Location = location;
            Weight = weight;
        }

        /// <summary>Euclidean location.</summary>
        public Point3d Location { get; set; }

        /// <summary>Rational weight (1 for non-rational curves).</summary>
        public double Weight { get; set; }
    }
}
