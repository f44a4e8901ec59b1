/*
 * Stand-in for the host (RhinoCommon): Curve, the base of the curve classes, with the curve operations the
 * plug-in calls (control-point curves, join, project to plane, boolean regions, divide, polyline queries).
 * Each curve evaluates on its own native parameter range; Domain reparameterises that range linearly.
 * Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>Base class of the curves: lines, polylines, NURBS curves and joined curves.</summary>
    public abstract class Curve : GeometryBase
    {
        private Interval? _domain;

        /// <summary>The parameter range; setting it reparameterises the curve linearly (the shape is unchanged).</summary>
        public Interval Domain
        {
            get => _domain ?? NativeDomain;
            set => _domain = value;
        }

        /// <summary>The point at the start of the curve.</summary>
        public Point3d PointAtStart => Evaluate(NativeDomain.T0);

        /// <summary>The point at the end of the curve.</summary>
        public Point3d PointAtEnd => Evaluate(NativeDomain.T1);

        /// <summary>The point at parameter <paramref name="t"/> of <see cref="Domain"/>.</summary>
        public Point3d PointAt(double t) => Evaluate(ToNative(t));

        /// <summary>A deep copy of the curve, domain included.</summary>
        public Curve DuplicateCurve()
        {
            var copy = Copy();
            copy._domain = _domain;
            return copy;
        }

        public override GeometryBase Duplicate() => DuplicateCurve();

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Of(SamplePoints());

        /// <summary>True when the curve is a polyline (lines, polylines, degree-1 NURBS and joins of them);
        /// <paramref name="polyline"/> then holds its vertices (first == last for closed curves).</summary>
        public bool TryGetPolyline(out Polyline polyline)
        {
            var points = PolylinePoints();
            polyline = points == null ? null : new Polyline(points);
            return polyline != null;
        }

        /// <summary>True when the whole curve lies on the straight segment from its start to its end.</summary>
        public bool IsLinear()
        {
            var a = PointAtStart;
            var axis = PointAtEnd - a;
            double length = axis.Length;
            if (!(length > 0)) return false;
            double tolerance = 1e-8 * Math.Max(1, length);
            foreach (var p in SamplePoints())
            {
                var d = p - a;
                double along = d * axis / length;
                if (along < -tolerance || along > length + tolerance) return false;
                if (Vector3d.CrossProduct(d, axis).Length / length > tolerance) return false;
            }
            return true;
        }

        /// <summary>Parameters that divide the curve into <paramref name="segmentCount"/> pieces of equal length.
        /// With <paramref name="includeEnds"/> the start (and, on open curves, the end) parameter is included;
        /// on closed curves the end, which coincides with the start, is left out.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1) return null;
            var native = SampleParameters();
            var pts = native.Select(Evaluate).ToList();
            var cumulative = new double[pts.Count];
            for (int i = 1; i < pts.Count; i++) cumulative[i] = cumulative[i - 1] + pts[i].DistanceTo(pts[i - 1]);
            double total = cumulative[cumulative.Length - 1];
            if (!(total > 0)) return null;
            bool closed = IsClosed;
            var result = new List<double>();
            int first = includeEnds ? 0 : 1;
            int last = includeEnds && !closed ? segmentCount : segmentCount - 1;
            int k = 1;
            for (int i = first; i <= last; i++)
            {
                double target = total * i / segmentCount;
                while (k < cumulative.Length - 1 && cumulative[k] < target) k++;
                double span = cumulative[k] - cumulative[k - 1];
                double f = span > 0 ? (target - cumulative[k - 1]) / span : 0;
                double t = native[k - 1] + Math.Min(1, Math.Max(0, f)) * (native[k] - native[k - 1]);
                result.Add(FromNative(t));
            }
            return result.ToArray();
        }

        /// <summary>A curve through the control points <paramref name="points"/>: a clamped uniform NURBS curve of
        /// the given degree (lowered to point count - 1 where needed); null for fewer than two points.</summary>
        public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
        {
            var pts = points?.ToList();
            if (pts == null || pts.Count < 2) return null;
            return NurbsCurve.CreateClamped(pts, Math.Max(1, Math.Min(degree, pts.Count - 1)));
        }

        /// <summary>The curve projected perpendicularly onto <paramref name="plane"/>.</summary>
        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            if (curve == null) return null;
            var projected = curve.MapPoints(plane.ClosestPoint);
            projected._domain = curve._domain;
            return projected;
        }

        /// <summary>Joins curves whose ends meet within <paramref name="joinTolerance"/> into chains, reversing
        /// pieces where needed. A chain of one piece is returned as a copy, longer chains as a joined curve.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pool = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = new List<Curve> { pool[0] };
                pool.RemoveAt(0);
                bool grown = true;
                while (grown && !(chain.Count > 1 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) <= joinTolerance))
                {
                    grown = false;
                    var end = chain[chain.Count - 1].PointAtEnd;
                    var start = chain[0].PointAtStart;
                    for (int i = 0; i < pool.Count && !grown; i++)
                    {
                        var c = pool[i];
                        if (c.PointAtStart.DistanceTo(end) <= joinTolerance) chain.Add(c);
                        else if (c.PointAtEnd.DistanceTo(end) <= joinTolerance) chain.Add(c.Reversed());
                        else if (c.PointAtEnd.DistanceTo(start) <= joinTolerance) chain.Insert(0, c);
                        else if (c.PointAtStart.DistanceTo(start) <= joinTolerance) chain.Insert(0, c.Reversed());
                        else continue;
                        pool.RemoveAt(i);
                        grown = true;
                    }
                }
                result.Add(chain.Count == 1 ? chain[0] : new PolyCurve(chain));
            }
            return result.ToArray();
        }

        /// <summary>The bounded regions of the planar arrangement of <paramref name="curves"/> (projected onto
        /// <paramref name="plane"/>). Each region is returned as its outer boundary (counter-clockwise about the
        /// plane normal) followed by the boundaries of its holes (clockwise). Curves that are not polylines are
        /// approximated by sampled polylines. Regions are not combined, whatever <paramref name="combineRegions"/>.</summary>
        public static CurveBooleanRegions CreateBooleanRegions(IEnumerable<Curve> curves, Plane plane,
            bool combineRegions, double tolerance)
        {
            var polylines = new List<List<Point3d>>();
            foreach (var c in curves)
            {
                if (c == null) continue;
                polylines.Add(c.PolylinePoints() ?? c.SampleParameters().Select(c.Evaluate).ToList());
            }
            return CurveBooleanRegions.Compute(polylines, plane, tolerance);
        }

        // ----- internal machinery of the stand-in -----

        /// <summary>The parameter range on which <see cref="Evaluate"/> works.</summary>
        internal abstract Interval NativeDomain { get; }

        /// <summary>The point at native parameter <paramref name="t"/>.</summary>
        internal abstract Point3d Evaluate(double t);

        /// <summary>A copy of the curve with its native parameterisation (domain not copied).</summary>
        internal abstract Curve Copy();

        /// <summary>The same curve run backwards.</summary>
        internal abstract Curve Reversed();

        /// <summary>The curve with every defining point mapped by an affine map (exact for projections).</summary>
        internal abstract Curve MapPoints(Func<Point3d, Point3d> map);

        /// <summary>The vertices when the curve is a polyline; otherwise null.</summary>
        internal abstract List<Point3d> PolylinePoints();

        /// <summary>Native parameters at the ends of the smooth spans, in increasing order.</summary>
        internal abstract double[] SpanBreaks();

        /// <summary>How many samples a smooth span needs (1 for straight spans).</summary>
        internal virtual int SamplesPerSpan => 1;

        /// <summary>True when the start and end points coincide.</summary>
        internal bool IsClosed
        {
            get
            {
                var box = GetBoundingBox(true);
                return PointAtStart.DistanceTo(PointAtEnd) <= 1e-10 * Math.Max(1, box.Min.DistanceTo(box.Max));
            }
        }

        /// <summary>Native parameters that sample every span (span ends included).</summary>
        internal double[] SampleParameters()
        {
            var breaks = SpanBreaks();
            int n = SamplesPerSpan;
            var result = new List<double> { breaks[0] };
            for (int i = 1; i < breaks.Length; i++)
                for (int j = 1; j <= n; j++)
                    result.Add(breaks[i - 1] + (breaks[i] - breaks[i - 1]) * j / n);
            return result.ToArray();
        }

        /// <summary>Points at <see cref="SampleParameters"/>.</summary>
        internal IEnumerable<Point3d> SamplePoints() => SampleParameters().Select(Evaluate);

        private double ToNative(double t) => _domain == null ? t : NativeDomain.ParameterAt(_domain.Value.NormalizedParameterAt(t));

        private double FromNative(double t) => _domain == null ? t : _domain.Value.ParameterAt(NativeDomain.NormalizedParameterAt(t));
    }
}
