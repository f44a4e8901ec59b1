/*
 * Stand-in for the host (RhinoCommon): Surface, Brep, BrepFace, BrepFaceList and BrepLoop, for planar
 * breps only: a brep is one planar face bounded by an outer loop (counter-clockwise about the face normal)
 * and optional inner loops (holes). Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>Base class of surfaces; in the stand-in every surface is a planar brep face.</summary>
    public abstract class Surface : GeometryBase
    {
        /// <summary>The parameter range in direction 0 (u) or 1 (v).</summary>
        public abstract Interval Domain(int direction);

        /// <summary>The unit normal at (u, v).</summary>
        public abstract Vector3d NormalAt(double u, double v);

        /// <summary>True when the surface is planar within <paramref name="tolerance"/>.</summary>
        public abstract bool IsPlanar(double tolerance);

        /// <summary>The plane of the surface when it is planar.</summary>
        public abstract bool TryGetPlane(out Plane plane);

        /// <summary>The parameters of the point on the surface closest to <paramref name="point"/>.</summary>
        public abstract bool ClosestPoint(Point3d point, out double u, out double v);

        /// <summary>The point at parameters (u, v).</summary>
        public abstract Point3d PointAt(double u, double v);
    }

    /// <summary>Where a point lies relative to a trimmed face.</summary>
    public enum PointFaceRelation
    {
        /// <summary>Outside the trim.</summary>
        Exterior,
        /// <summary>Inside the trim.</summary>
        Interior,
        /// <summary>On a trim edge.</summary>
        Boundary
    }

    /// <summary>A boundary representation: here one planar trimmed face.</summary>
    public class Brep : GeometryBase
    {
        private Brep(Plane plane, List<Point3d> outer, List<List<Point3d>> inner)
        {
            Faces = new BrepFaceList(new BrepFace(this, plane, outer, inner));
        }

        /// <summary>The faces (one).</summary>
        public BrepFaceList Faces { get; }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Of(Faces[0].OuterPoints);

        public override GeometryBase Duplicate()
        {
            var face = Faces[0];
            return new Brep(face.Plane, face.OuterPoints, face.InnerPoints);
        }

        /// <summary>Planar breps bounded by the closed planar curves <paramref name="inputLoops"/>: loops that
        /// lie inside another coplanar loop become its holes (alternating by nesting depth). Loops that are open,
        /// not planar within <paramref name="tolerance"/>, or degenerate are skipped; null when no brep results.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            double tol = tolerance > 0 ? tolerance : 1e-6;
            var rings = new List<(List<Point3d> pts, Plane plane, double area)>();
            foreach (var curve in inputLoops)
            {
                if (curve == null) continue;
                var pts = curve.PolylinePoints() ?? curve.SamplePoints().ToList();
                if (pts.Count < 4 || pts[0].DistanceTo(pts[pts.Count - 1]) > tol) continue;
                pts.RemoveAt(pts.Count - 1);
                if (Plane.FitPlaneToPoints(pts, out var plane) != PlaneFitResult.Success) continue;
                if (pts.Any(p => Math.Abs(plane.DistanceTo(p)) > tol)) continue;
                double area = SignedArea(plane, pts);
                if (area < 0)
                {
                    // Turn the plane over so that the loop runs counter-clockwise about its normal.
                    plane = new Plane(plane.Origin, plane.XAxis, -1 * plane.YAxis);
                    area = -area;
                }
                rings.Add((pts, plane, area));
            }

            rings.Sort((a, b) => b.area.CompareTo(a.area));
            var parent = new int[rings.Count];
            var depth = new int[rings.Count];
            for (int i = 0; i < rings.Count; i++)
            {
                parent[i] = -1;
                for (int j = i - 1; j >= 0 && parent[i] < 0; j--) // smallest larger container first
                {
                    var container = rings[j];
                    bool coplanar = Math.Abs(Math.Abs(container.plane.ZAxis * rings[i].plane.ZAxis) - 1) <= 1e-6
                        && rings[i].pts.All(p => Math.Abs(container.plane.DistanceTo(p)) <= tol);
                    if (coplanar && Inside(container.plane, rings[i].pts[0], container.pts)) parent[i] = j;
                }
                depth[i] = parent[i] < 0 ? 0 : depth[parent[i]] + 1;
            }

            var result = new List<Brep>();
            for (int i = 0; i < rings.Count; i++)
            {
                if (depth[i] % 2 != 0) continue;
                var plane = rings[i].plane;
                var inner = new List<List<Point3d>>();
                for (int j = 0; j < rings.Count; j++)
                    if (parent[j] == i)
                    {
                        var hole = new List<Point3d>(rings[j].pts);
                        if (SignedArea(plane, hole) > 0) hole.Reverse();
                        inner.Add(hole);
                    }
                result.Add(new Brep(plane, rings[i].pts, inner));
            }
            return result.Count == 0 ? null : result.ToArray();
        }

        /// <summary>Signed area of a loop in plane coordinates (positive when counter-clockwise about the normal).</summary>
        internal static double SignedArea(Plane plane, List<Point3d> loop)
        {
            double area = 0;
            for (int i = 0; i < loop.Count; i++)
            {
                plane.ClosestParameter(loop[i], out double ax, out double ay);
                plane.ClosestParameter(loop[(i + 1) % loop.Count], out double bx, out double by);
                area += ax * by - bx * ay;
            }
            return area / 2;
        }

        private static bool Inside(Plane plane, Point3d point, List<Point3d> loop)
        {
            plane.ClosestParameter(point, out double px, out double py);
            bool inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                plane.ClosestParameter(loop[i], out double ax, out double ay);
                plane.ClosestParameter(loop[j], out double bx, out double by);
                if ((ay > py) != (by > py) && px < (bx - ax) * (py - ay) / (by - ay) + ax) inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>The faces of a <see cref="Brep"/>.</summary>
    public class BrepFaceList
    {
        private readonly List<BrepFace> _faces;

        internal BrepFaceList(params BrepFace[] faces)
        {
            _faces = faces.ToList();
        }

        /// <summary>Number of faces.</summary>
        public int Count => _faces.Count;

        /// <summary>Face <paramref name="index"/>.</summary>
        public BrepFace this[int index] => _faces[index];
    }

    /// <summary>A planar face of a brep: its plane parameterises it (u along X, v along Y).</summary>
    public class BrepFace : Surface
    {
        private readonly Brep _brep;

        internal BrepFace(Brep brep, Plane plane, List<Point3d> outer, List<List<Point3d>> inner)
        {
            _brep = brep;
            Plane = plane;
            OuterPoints = outer;
            InnerPoints = inner;
        }

        /// <summary>The plane of the face (normal = face normal).</summary>
        internal Plane Plane { get; }

        /// <summary>Outer boundary vertices (not repeated at the end), counter-clockwise about the normal.</summary>
        internal List<Point3d> OuterPoints { get; }

        /// <summary>Hole boundaries, clockwise about the normal.</summary>
        internal List<List<Point3d>> InnerPoints { get; }

        /// <summary>The outer boundary loop.</summary>
        public BrepLoop OuterLoop => new BrepLoop(OuterPoints);

        /// <summary>False: the face normal is the surface normal.</summary>
        public bool OrientationIsReversed => false;

        public override Interval Domain(int direction)
        {
            var values = OuterPoints.Select(p =>
            {
                Plane.ClosestParameter(p, out double u, out double v);
                return direction == 0 ? u : v;
            }).ToList();
            return new Interval(values.Min(), values.Max());
        }

        public override Vector3d NormalAt(double u, double v) => Plane.ZAxis;

        public override bool IsPlanar(double tolerance) => true;

        public override bool TryGetPlane(out Plane plane)
        {
            plane = Plane;
            return true;
        }

        public override bool ClosestPoint(Point3d point, out double u, out double v)
        {
            Plane.ClosestParameter(point, out u, out v);
            return true;
        }

        public override Point3d PointAt(double u, double v) => Plane.PointAt(u, v);

        /// <summary>Tests (u, v) against the outer loop and the holes (even-odd rule).</summary>
        public PointFaceRelation IsPointOnFace(double u, double v)
        {
            bool inside = false;
            foreach (var loop in new[] { OuterPoints }.Concat(InnerPoints))
            {
                var uv = loop.Select(p =>
                {
                    Plane.ClosestParameter(p, out double pu, out double pv);
                    return (pu, pv);
                }).ToList();
                for (int i = 0, j = uv.Count - 1; i < uv.Count; j = i++)
                {
                    var (ui, vi) = uv[i];
                    var (uj, vj) = uv[j];
                    double du = uj - ui, dv = vj - vi, len2 = du * du + dv * dv;
                    double t = len2 > 0 ? Math.Max(0, Math.Min(1, ((u - ui) * du + (v - vi) * dv) / len2)) : 0;
                    double eu = ui + t * du - u, ev = vi + t * dv - v;
                    if (eu * eu + ev * ev < 1e-18)
                        return PointFaceRelation.Boundary;
                    if ((vi > v) != (vj > v) && u < ui + (v - vi) * du / dv)
                        inside = !inside;
                }
            }
            return inside ? PointFaceRelation.Interior : PointFaceRelation.Exterior;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Of(OuterPoints);

        public override GeometryBase Duplicate() => ((Brep)_brep.Duplicate()).Faces[0];
    }

    /// <summary>A boundary loop of a brep face.</summary>
    public class BrepLoop
    {
        private readonly List<Point3d> _points;

        internal BrepLoop(List<Point3d> points)
        {
            _points = points;
        }

        /// <summary>The loop as a closed polyline curve (first point repeated at the end).</summary>
        public Curve To3dCurve() => new PolylineCurve(_points.Concat(new[] { _points[0] }));
    }
}
