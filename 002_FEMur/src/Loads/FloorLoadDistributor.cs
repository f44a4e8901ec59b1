using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Nodes;

namespace FEMur.Loads;

/// <summary>
/// Distributes a structural <see cref="FloorLoad"/> (a uniform area pressure over a
/// quadrilateral panel) onto the 1D beam elements that line its four edges.
///
/// - <see cref="FloorLoadMode.OneWayX"/> and <see cref="FloorLoadMode.OneWayY"/> span
///   along the global X or Y axis, projected onto the panel plane. The two edges across
///   the span carry the load; the other two edges carry none.
/// - <see cref="FloorLoadMode.TwoWay"/> loads all four edges. Rectangles get trapezoids
///   that ramp over half the short span. Other convex panels get a piecewise-linear
///   tributary width along each edge. Concave panels get a triangular load per edge,
///   peaking at the projection of an interior point and scaled to the panel area.
///
/// Each loaded edge must be fully covered by beam elements. The edge load is split per
/// beam into partial line loads (<see cref="ElementLoad"/> with zero moments) acting
/// along the resolved load direction. Missing coverage throws on a loaded edge and warns
/// on an unloaded one; overlapping beams produce a warning.
/// </summary>
internal static class FloorLoadDistributor
{
    private const double DirectionTolerance = 1e-4;

    /// <summary>
    /// Distributes the floor load. Returns the per-beam-element loads it produced.
    /// </summary>
    /// <param name="floorLoad">The floor load (corner points, pressure, direction, mode).</param>
    /// <param name="elements">The model's elements (only 1D beams are considered).</param>
    /// <param name="nodes">The model's nodes — used to read beam endpoint coordinates.</param>
    /// <param name="tolerance">
    /// The geometric tolerance used for validation and to decide whether a beam lies on a
    /// panel edge; a non-positive value falls back to 1e-6.
    /// </param>
    /// <param name="warnings">Sink for warning messages (created when null).</param>
    public static List<ElementLoad> Distribute(
        FloorLoad floorLoad,
        List<ElementBase> elements,
        List<Node> nodes,
        double tolerance,
        List<string> warnings)
    {
        if (floorLoad == null) throw new ArgumentNullException(nameof(floorLoad));
        if (elements == null) throw new ArgumentNullException(nameof(elements));
        if (nodes == null) throw new ArgumentNullException(nameof(nodes));
        warnings ??= new List<string>();
        if (tolerance <= 0) tolerance = 1e-6;

        var geometry = ValidateQuadrilateral(floorLoad.Corners, tolerance);

        var corners = floorLoad.Corners;
        var dir = ResolveGlobalDirection(floorLoad);
        var edgeShapes = BuildEdgeShapes(floorLoad, geometry);

        var nodeById = new Dictionary<int, Node>(nodes.Count);
        foreach (var node in nodes) nodeById[node.Id] = node;

        var emitted = new List<ElementLoad>();
        for (int edge = 0; edge < 4; edge++)
        {
            DistributeEdge(floorLoad, edgeShapes[edge], corners[edge], corners[(edge + 1) % 4], elements, nodeById, tolerance, dir, warnings, emitted);
        }

        return emitted;
    }

    /// <summary>
    /// Resolves the load's direction into a unit vector expressed in global coordinates.
    /// For <see cref="FloorLoad.IsLocal"/> = false the raw vector is normalized directly.
    /// For <see cref="FloorLoad.IsLocal"/> = true the vector is expressed in panel-local
    /// components: X along the first panel edge, Z along the panel normal
    /// (corners[0]→corners[1] cross corners[1]→corners[2], normalized), and Y the
    /// in-plane perpendicular (Z × X).
    /// </summary>
    public static Vector3 ResolveGlobalDirection(FloorLoad floorLoad)
    {
        if (floorLoad == null) throw new ArgumentNullException(nameof(floorLoad));
        var raw = floorLoad.Direction;
        if (!floorLoad.IsLocal)
        {
            if (raw.Length() < 1e-12)
                throw new InvalidOperationException("FloorLoad: the direction vector must be non-zero.");
            return Vector3.Normalize(raw);
        }

        var corners = floorLoad.Corners;
        if (corners == null || corners.Count < 3)
            throw new InvalidOperationException("FloorLoad: at least 3 corner points are required to resolve the local direction.");

        var localX = Vector3.Normalize(ToVector(corners[0], corners[1]));
        var localZ = Vector3.Cross(ToVector(corners[0], corners[1]), ToVector(corners[1], corners[2]));
        if (localZ.Length() < 1e-12)
            throw new InvalidOperationException("FloorLoad: the corner points are degenerate (collinear).");
        localZ = Vector3.Normalize(localZ);
        var localY = Vector3.Cross(localZ, localX);

        var world = localX * raw.X + localY * raw.Y + localZ * raw.Z;
        if (world.Length() < 1e-12)
            throw new InvalidOperationException("FloorLoad: the direction vector must be non-zero.");
        return Vector3.Normalize(world);
    }

    /// <summary>
    /// Resolves the span directions used for display. For OneWayX/Y this is the global
    /// axis projected onto the panel plane; for TwoWay it is the directions of the first
    /// two panel edges.
    /// </summary>
    public static List<Vector3> GetDisplaySpanDirections(FloorLoad floorLoad)
    {
        if (floorLoad == null) throw new ArgumentNullException(nameof(floorLoad));
        var c = floorLoad.Corners;
        if (c == null || c.Count < 3)
            throw new InvalidOperationException("FloorLoad: at least 3 corner points are required to resolve span directions.");

        var normalRaw = Vector3.Cross(ToVector(c[0], c[1]), ToVector(c[1], c[2]));
        if (normalRaw.Length() < 1e-12)
            throw new InvalidOperationException("FloorLoad: the corner points are degenerate (collinear).");
        var normal = Vector3.Normalize(normalRaw);

        if (floorLoad.Mode == FloorLoadMode.TwoWay)
        {
            var a = Vector3.Normalize(ToVector(c[0], c[1]));
            var b = Vector3.Normalize(ToVector(c[1], c[2]));
            return new List<Vector3> { a, b };
        }

        var axis = floorLoad.Mode == FloorLoadMode.OneWayX ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0);
        var span = axis - normal * Vector3.Dot(axis, normal);
        if (span.Length() < DirectionTolerance)
            throw new InvalidOperationException("FloorLoad: the panel plane is perpendicular to the span axis; the span direction is undefined.");
        return new List<Vector3> { Vector3.Normalize(span) };
    }

    // --- Geometry validation ---------------------------------------------------------------

    private struct PanelGeometry
    {
        public bool IsRectangle;
        public bool IsConvex;
        public Vector3 Normal;
        public double Area;
        public Point3 InteriorPoint;
    }

    /// <summary>
    /// Validates that the corners form a non-degenerate, coplanar, simple quadrilateral
    /// and returns its normal, area, rectangle/convexity flags and an interior point.
    /// </summary>
    private static PanelGeometry ValidateQuadrilateral(List<Point3> corners, double tolerance)
    {
        if (corners == null || corners.Count != 4)
            throw new InvalidOperationException(
                $"FloorLoad: exactly 4 corner points are required (got {corners?.Count ?? 0}).");

        for (int i = 0; i < 4; i++)
        {
            if (corners[i].DistanceTo(corners[(i + 1) % 4]) <= Math.Max(tolerance, 1e-9))
                throw new InvalidOperationException(
                    "FloorLoad: the panel has a degenerate (zero-length) edge.");
        }

        var e0 = ToVector(corners[0], corners[1]);
        var e1 = ToVector(corners[1], corners[2]);
        var normalRaw = Vector3.Cross(e0, e1);
        if (normalRaw.Length() < 1e-12)
            throw new InvalidOperationException("FloorLoad: the corner points are degenerate (collinear).");
        var normal = Vector3.Normalize(normalRaw);

        // Coplanarity through the remaining corner.
        var v3 = ToVector(corners[0], corners[3]);
        if (Math.Abs(Vector3.Dot(v3, normal)) > Math.Max(tolerance, 1e-9))
            throw new InvalidOperationException("FloorLoad: the corner points are not coplanar.");

        var ex = Vector3.Normalize(e0);
        var ey = Vector3.Cross(normal, ex);
        (double x, double y)[] xy = corners
            .Select(p =>
            {
                var offset = ToVector(corners[0], p);
                return (Vector3.Dot(offset, ex), Vector3.Dot(offset, ey));
            })
            .ToArray();
        if (SegmentsIntersect(xy[0], xy[1], xy[2], xy[3], tolerance) ||
            SegmentsIntersect(xy[1], xy[2], xy[3], xy[0], tolerance))
            throw new InvalidOperationException(
                "FloorLoad: the panel boundary must be a simple (non-self-intersecting) quadrilateral.");

        double signedArea = 0;
        for (int i = 0; i < 4; i++)
            signedArea += xy[i].x * xy[(i + 1) % 4].y - xy[(i + 1) % 4].x * xy[i].y;
        double area = Math.Abs(signedArea) / 2;
        if (area <= Math.Max(tolerance * tolerance, 1e-12))
            throw new InvalidOperationException("FloorLoad: the panel area must be non-zero.");

        bool isRectangle = true;
        int reflexCorner = -1;
        double signedTurn = Math.Sign(signedArea);
        for (int i = 0; i < 4; i++)
        {
            var edge = Vector3.Normalize(ToVector(corners[i], corners[(i + 1) % 4]));
            var nextEdge = Vector3.Normalize(ToVector(corners[(i + 1) % 4], corners[(i + 2) % 4]));
            if (Math.Abs(Vector3.Dot(edge, nextEdge)) > DirectionTolerance)
                isRectangle = false;

            var a = xy[i];
            var b = xy[(i + 1) % 4];
            var c = xy[(i + 2) % 4];
            var turn = Cross2(b.x - a.x, b.y - a.y, c.x - b.x, c.y - b.y);
            if (Math.Abs(turn) <= Math.Max(tolerance * tolerance, 1e-12))
                throw new InvalidOperationException("FloorLoad: adjacent panel edges must not be collinear.");
            if (turn * signedTurn < 0) reflexCorner = (i + 1) % 4;
        }

        Point3 interior;
        if (reflexCorner < 0)
        {
            interior = new Point3(
                corners.Average(p => p.X),
                corners.Average(p => p.Y),
                corners.Average(p => p.Z));
        }
        else
        {
            var reflex = corners[reflexCorner];
            var opposite = corners[(reflexCorner + 2) % 4];
            interior = Midpoint(reflex, opposite);
        }

        return new PanelGeometry
        {
            IsRectangle = isRectangle,
            IsConvex = reflexCorner < 0,
            Normal = normal,
            Area = area,
            InteriorPoint = interior
        };
    }

    /// <summary>
    /// Builds the load shape of each of the four edges for the panel's mode.
    /// </summary>
    private static EdgeShape[] BuildEdgeShapes(FloorLoad floorLoad, PanelGeometry geometry)
    {
        var corners = floorLoad.Corners;
        var a = corners[0].DistanceTo(corners[1]);
        var b = corners[1].DistanceTo(corners[2]);
        var pressure = floorLoad.Pressure;
        var shape = new EdgeShape[4];

        if (floorLoad.Mode == FloorLoadMode.TwoWay)
        {
            if (!geometry.IsRectangle)
                return BuildIrregularTwoWayShapes(floorLoad, geometry);

            // Rectangle: every edge carries a trapezoid that ramps over half the short
            // span up to pressure × shortSpan / 2.
            var shortSpan = Math.Min(a, b);
            for (int i = 0; i < 4; i++)
            {
                shape[i] = new EdgeShape
                {
                    Loaded = true,
                    Uniform = false,
                    Ramp = shortSpan / 2,
                    Peak = pressure * shortSpan / 2
                };
            }
            return shape;
        }

        // OneWay: project the global span axis onto the panel plane.
        var normal = Vector3.Normalize(Vector3.Cross(ToVector(corners[0], corners[1]), ToVector(corners[1], corners[2])));
        var axisLabel = floorLoad.Mode == FloorLoadMode.OneWayX ? "X" : "Y";
        var axis = floorLoad.Mode == FloorLoadMode.OneWayX ? new Vector3(1, 0, 0) : new Vector3(0, 1, 0);
        var span = axis - normal * Vector3.Dot(axis, normal);
        if (span.Length() < DirectionTolerance)
            throw new InvalidOperationException(
                $"FloorLoad: the panel plane is perpendicular to the global {axisLabel} axis; " +
                $"the OneWay-{axisLabel} span direction is undefined for this panel.");

        var spanDir = Vector3.Normalize(span);
        var distAB = (Math.Abs(Vector3.Dot(Vector3.Normalize(ToVector(corners[0], corners[1])), spanDir)) +
                      Math.Abs(Vector3.Dot(Vector3.Normalize(ToVector(corners[2], corners[3])), spanDir))) / 2;
        var distBC = (Math.Abs(Vector3.Dot(Vector3.Normalize(ToVector(corners[1], corners[2])), spanDir)) +
                      Math.Abs(Vector3.Dot(Vector3.Normalize(ToVector(corners[3], corners[0])), spanDir))) / 2;

        if (Math.Abs(distAB - distBC) < DirectionTolerance)
            throw new InvalidOperationException(
                "FloorLoad: the panel edges are at 45 degrees to the OneWay-" + axisLabel + " span axis; " +
                "the span direction is ambiguous. Rotate the panel or use TwoWay mode.");

        // The edges across the span carry the load, each over half the span length.
        var loadedEdgeLen = distAB > distBC ? a : b;
        if (!geometry.IsRectangle)
            return BuildIrregularOneWayShapes(floorLoad, geometry, distAB > distBC);

        var perEdgePeak = pressure * loadedEdgeLen / 2;
        for (int i = 0; i < 4; i++)
        {
            var loaded = distAB > distBC ? (i == 1 || i == 3) : (i == 0 || i == 2);
            shape[i] = new EdgeShape
            {
                Loaded = loaded,
                Uniform = true,
                Ramp = 0,
                Peak = loaded ? perEdgePeak : 0
            };
        }

        return shape;
    }

    private static EdgeShape[] BuildIrregularTwoWayShapes(FloorLoad floorLoad, PanelGeometry geometry)
    {
        if (!geometry.IsConvex)
            return BuildConcaveTwoWayShapes(floorLoad, geometry);

        // Convex panel: along each edge the tributary width is the lower envelope of the
        // bisector lines with the other edges. The envelope's kinks become the breakpoints
        // of the edge's piecewise-linear load.
        var corners = floorLoad.Corners;
        var shapes = new EdgeShape[4];
        for (int edge = 0; edge < 4; edge++)
        {
            var p = corners[edge];
            var edgeLength = p.DistanceTo(corners[(edge + 1) % 4]);
            var edgeDir = Vector3.Normalize(ToVector(p, corners[(edge + 1) % 4]));
            var edgeInward = Vector3.Normalize(Vector3.Cross(geometry.Normal, edgeDir));
            var constraints = new List<(double Ordinate, double Slope)>();

            for (int adjacent = 0; adjacent < 4; adjacent++)
            {
                if (adjacent == edge) continue;
                var a = corners[adjacent];
                var b = corners[(adjacent + 1) % 4];
                var adjacentDir = Vector3.Normalize(ToVector(a, b));
                var adjacentInward = Vector3.Normalize(Vector3.Cross(geometry.Normal, adjacentDir));
                var denominator = 1 - Vector3.Dot(edgeInward, adjacentInward);
                if (denominator <= 1e-12) continue;
                var ordinate = Vector3.Dot(adjacentInward, ToVector(a, p)) / denominator;
                var slope = Vector3.Dot(adjacentInward, edgeDir) / denominator;
                constraints.Add((ordinate, slope));
            }

            var breakpoints = new List<double> { 0, edgeLength };
            for (int i = 0; i < constraints.Count; i++)
            {
                for (int j = i + 1; j < constraints.Count; j++)
                {
                    var slopeDelta = constraints[i].Slope - constraints[j].Slope;
                    if (Math.Abs(slopeDelta) <= 1e-12) continue;
                    var x = (constraints[j].Ordinate - constraints[i].Ordinate) / slopeDelta;
                    if (x <= edgeLength * 1e-10 || x >= edgeLength * (1 - 1e-10)) continue;
                    var ordinate = constraints[i].Ordinate + constraints[i].Slope * x;
                    var limit = constraints.Min(c => c.Ordinate + c.Slope * x);
                    if (ordinate <= limit + Math.Max(1.0, edgeLength) * 1e-10)
                        breakpoints.Add(x);
                }
            }
            breakpoints = breakpoints.OrderBy(x => x).ToList();
            var distinct = new List<double>();
            foreach (var x in breakpoints)
                if (distinct.Count == 0 || x - distinct[^1] > edgeLength * 1e-9)
                    distinct.Add(x);

            var values = distinct.Select(x =>
                floorLoad.Pressure * Math.Max(0, constraints.Min(c => c.Ordinate + c.Slope * x))).ToArray();
            shapes[edge] = PolylineShape(distinct.ToArray(), values);
        }
        return shapes;
    }

    private static EdgeShape[] BuildConcaveTwoWayShapes(FloorLoad floorLoad, PanelGeometry geometry)
    {
        var corners = floorLoad.Corners;
        var influence = new double[4];
        double denominator = 0;
        for (int edge = 0; edge < 4; edge++)
        {
            influence[edge] = TriangleArea(corners[edge], corners[(edge + 1) % 4], geometry.InteriorPoint, geometry.Normal);
            denominator += influence[edge];
        }
        var scale = denominator > 1e-12 ? geometry.Area / denominator : 1.0;
        var shapes = new EdgeShape[4];

        for (int edge = 0; edge < 4; edge++)
        {
            var length = corners[edge].DistanceTo(corners[(edge + 1) % 4]);
            var edgeDir = Vector3.Normalize(ToVector(corners[edge], corners[(edge + 1) % 4]));
            var internalOrdinate = Clamp(Vector3.Dot(ToVector(corners[edge], geometry.InteriorPoint), edgeDir),
                length * 1e-6, length * (1 - 1e-6));
            var peakLoad = 2 * floorLoad.Pressure * influence[edge] * scale / length;
            shapes[edge] = PolylineShape(new[] { 0.0, internalOrdinate, length }, new[] { 0.0, peakLoad, 0.0 });
        }
        return shapes;
    }

    private static EdgeShape[] BuildIrregularOneWayShapes(
        FloorLoad floorLoad, PanelGeometry geometry, bool pair02Spans)
    {
        var corners = floorLoad.Corners;
        var shapes = new EdgeShape[4];
        var loadedPairs = pair02Spans ? new[] { 1, 3 } : new[] { 0, 2 };
        var leftoverAreas = new double[2];

        // Each loaded edge takes the area between it and the midpoints of its two adjacent
        // sides; both areas are then scaled so that together they equal the panel area.
        for (int pair = 0; pair < 2; pair++)
        {
            int edge = loadedPairs[pair];
            var a = corners[(edge + 3) % 4];
            var b = corners[edge];
            var c = corners[(edge + 1) % 4];
            var d = corners[(edge + 2) % 4];
            var m02 = Midpoint(a, b);
            var m13 = Midpoint(c, d);
            leftoverAreas[pair] = QuadrilateralArea(corners[edge], corners[(edge + 1) % 4], m13, m02, geometry.Normal);
        }

        var totalLeftover = leftoverAreas[0] + leftoverAreas[1];
        var areaScale = totalLeftover > 1e-12 ? geometry.Area / totalLeftover : 1.0;
        for (int pair = 0; pair < 2; pair++)
        {
            int edge = loadedPairs[pair];
            var start = corners[edge];
            var end = corners[(edge + 1) % 4];
            var length = start.DistanceTo(end);
            var spanDir = Vector3.Normalize(ToVector(start, end));
            var m02 = Midpoint(corners[(edge + 3) % 4], corners[edge]);
            var m13 = Midpoint(corners[(edge + 1) % 4], corners[(edge + 2) % 4]);
            var heightAt0 = PerpendicularDistanceToLine(start, spanDir, m02);
            var heightAtL = PerpendicularDistanceToLine(start, spanDir, m13);
            var adjustedLeftoverArea = leftoverAreas[pair] * areaScale;
            var trapezoidArea = length * (heightAt0 + heightAtL) / 2;
            var triangleHalfWidth = trapezoidArea > 1e-12 ? adjustedLeftoverArea / trapezoidArea : 0;
            var valueAt0 = trapezoidArea > 1e-12
                ? floorLoad.Pressure * heightAt0 * triangleHalfWidth
                : floorLoad.Pressure * adjustedLeftoverArea / length;
            var valueAtL = trapezoidArea > 1e-12
                ? floorLoad.Pressure * heightAtL * triangleHalfWidth
                : valueAt0;
            shapes[edge] = PolylineShape(new[] { 0, length }, new[] { valueAt0, valueAtL });
        }
        return shapes;
    }

    private static EdgeShape PolylineShape(double[] positions, double[] values) => new()
    {
        Loaded = true,
        Positions = positions,
        Values = values,
        Peak = values.Max(v => Math.Abs(v))
    };

    // --- Per-edge distribution -------------------------------------------------------------

    private static void DistributeEdge(
        FloorLoad floorLoad,
        EdgeShape shape,
        Point3 p0,
        Point3 p1,
        List<ElementBase> elements,
        Dictionary<int, Node> nodeById,
        double tolerance,
        Vector3 dir,
        List<string> warnings,
        List<ElementLoad> result)
    {
        var edgeLen = p0.DistanceTo(p1);
        var edgeDir = Vector3.Normalize(ToVector(p0, p1));
        var intervals = new List<(ElementBase beam, double t0, double t1, Point3 nodeLo, Point3 nodeHi)>();

        // Collect the beams lying on this edge and the edge-parameter span each covers.
        foreach (var e in elements)
        {
            if (e is not BeamElement beam) continue;
            if (beam.NodeIds == null || beam.NodeIds.Count < 2) continue;
            if (!nodeById.TryGetValue(beam.NodeIds[0], out var n0) ||
                !nodeById.TryGetValue(beam.NodeIds[1], out var n1)) continue;

            // Both end nodes must lie within tolerance of the edge segment.
            if (DistanceToSegment(p0, p1, edgeDir, edgeLen, n0.Position) > tolerance) continue;
            if (DistanceToSegment(p0, p1, edgeDir, edgeLen, n1.Position) > tolerance) continue;

            var a0 = Clamp(Vector3.Dot(ToVector(p0, n0.Position), edgeDir), 0, edgeLen);
            var a1 = Clamp(Vector3.Dot(ToVector(p0, n1.Position), edgeDir), 0, edgeLen);
            var lo = Math.Min(a0, a1);
            var hi = Math.Max(a0, a1);
            if (hi - lo <= tolerance) continue; // zero-length on the edge line — covers nothing
            intervals.Add((beam, lo, hi, n0.Position, n1.Position));
        }

        if (!IsFullyCovered(intervals.Select(iv => (iv.t0, iv.t1)).ToList(), edgeLen, tolerance, warnings, p0, p1))
        {
            var edgeDesc = $"({p0.X:F1}, {p0.Y:F1}, {p0.Z:F1}) to ({p1.X:F1}, {p1.Y:F1}, {p1.Z:F1})";
            if (shape.Loaded)
            {
                throw new InvalidOperationException(
                    $"FloorLoad: the floor edge from {edgeDesc} is not fully covered by beam elements. " +
                    "Each loaded edge must be lined with beams over its full length (split beams at panel corners).");
            }
            warnings.Add($"FloorLoad: the floor edge from {edgeDesc} has no full beam coverage. " +
                         "This edge carries no load in OneWay mode, so this is a warning only.");
        }

        if (!shape.Loaded || Math.Abs(shape.Peak) < 1e-12)
            return;

        var kinks = shape.InteriorKinks(edgeLen, tolerance);
        foreach (var iv in intervals)
        {
            EmitBeamLoads(floorLoad, shape, iv.beam, iv.t0, iv.t1, iv.nodeLo, iv.nodeHi,
                edgeLen, edgeDir, p0, kinks, dir, tolerance, result);
        }
    }

    /// <summary>
    /// Sorts the collected intervals by start; the edge is fully covered when the first
    /// interval starts at the corner (within tolerance), consecutive intervals are gapless
    /// (within tolerance), and the last one ends at the corner. An interval that starts
    /// inside the already covered run by more than tolerance produces a
    /// double-counting warning.
    /// </summary>
    private static bool IsFullyCovered(
        List<(double t0, double t1)> intervals,
        double edgeLen,
        double tolerance,
        List<string> warnings,
        Point3 p0,
        Point3 p1)
    {
        if (intervals.Count == 0)
            return false;

        var sorted = intervals.OrderBy(iv => iv.t0).ToList();
        double reached = sorted[0].t0 <= tolerance ? sorted[0].t1 : -1;
        if (reached < 0) return false; // the earliest interval does not reach the corner

        for (int i = 1; i < sorted.Count; i++)
        {
            if (sorted[i].t0 > reached + tolerance) return false; // gap between beams
            if (sorted[i].t0 < reached - tolerance)
            {
                warnings.Add(
                    $"FloorLoad: overlapping beam elements were found on the floor edge from " +
                    $"({p0.X:F1}, {p0.Y:F1}, {p0.Z:F1}) to ({p1.X:F1}, {p1.Y:F1}, {p1.Z:F1}); the load may be " +
                    "double-counted there.");
            }
            reached = Math.Max(reached, sorted[i].t1);
        }

        return reached >= edgeLen - tolerance;
    }

    /// <summary>
    /// Builds the load polyline for one beam's coverage interval <c>[t0, t1]</c> of the
    /// edge, cut at the shape's interior kinks and expressed in beam-local positions
    /// measured from <paramref name="pe0"/>, and emits it as line loads.
    /// </summary>
    private static void EmitBeamLoads(
        FloorLoad floorLoad,
        EdgeShape shape,
        ElementBase beam,
        double t0,
        double t1,
        Point3 pe0,
        Point3 pe1,
        double edgeLen,
        Vector3 edgeDir,
        Point3 edgeStart,
        List<double> kinks,
        Vector3 dir,
        double tolerance,
        List<ElementLoad> result)
    {
        var le = pe0.DistanceTo(pe1);
        var forward = Vector3.Dot(Vector3.Normalize(ToVector(pe0, pe1)), edgeDir) > 0;

        // The beam's stretch is cut at the interior kinks. For a beam running against the
        // edge direction the beam-local positions are measured back from t1.
        var cuts = new List<double> { t0, t1 };
        foreach (var t in kinks)
        {
            if (t > t0 + tolerance && t < t1 - tolerance)
                cuts.Add(t);
        }
        cuts.Sort();

        var points = new List<(double pos, double v)>();
        foreach (var t in cuts)
        {
            var pos = forward ? t - t0 : t1 - t;
            points.Add((pos, shape.Value(t, edgeLen)));
        }
        points.Sort((a, b) => a.pos.CompareTo(b.pos));
        points[0] = (0, points[0].v);
        points[points.Count - 1] = (le, points[points.Count - 1].v);

        EmitPolyline(floorLoad, beam.Id, points, le, dir, result);
    }

    /// <summary>
    /// Decomposes a load polyline over a beam of length <paramref name="le"/> into partial
    /// line loads: a linear load between the end values plus uniform partial loads for the
    /// deviations at the interior breakpoints (at most two).
    /// </summary>
    private static void EmitPolyline(
        FloorLoad floorLoad,
        int elementId,
        List<(double pos, double v)> points,
        double le,
        Vector3 dir,
        List<ElementLoad> result)
    {
        const double eps = 1e-12;
        var n = points.Count - 2;
        var v0 = points[0].v;
        var vL = points[points.Count - 1].v;
        double Tent(double xi, double x) => x <= xi ? x / xi : (le - x) / (le - xi);
        double Lerp(double x) => v0 + (vL - v0) * x / le;

        bool zeroEnds = Math.Abs(v0) < eps && Math.Abs(vL) < eps;
        if (n > 2)
            throw new InvalidOperationException(
                "FloorLoad: internal error - more than 2 interior kinks on a single beam segment.");

        if (zeroEnds)
        {
            // Zero ends: one load from the first to the last interior value, offset by the
            // first and last interior breakpoints.
            if (n == 0) return;
            var bp1 = points[1].pos;
            var bp2 = le - points[n].pos;
            AddLoad(floorLoad, elementId, points[1].v, points[n].v, bp1, bp2, dir, result);
            return;
        }

        // Non-zero ends: a linear load over the whole beam between the end values, then
        // the interior deviations from it.
        AddLoad(floorLoad, elementId, v0, vL, 0, 0, dir, result);
        if (n == 0) return;
        if (n == 1)
        {
            var bp = points[1].pos;
            var rem = points[1].v - Lerp(bp);
            if (Math.Abs(rem) >= eps)
                AddLoad(floorLoad, elementId, rem, rem, bp, le - bp, dir, result);
            return;
        }

        // Two interior breakpoints: the deviations at both are coupled through the tent
        // functions, so the 2x2 system below gives the magnitude of each uniform load.
        var bp1b = points[1].pos;
        var bp2b = points[2].pos;
        var re1 = points[1].v - Lerp(bp1b);
        var re2 = points[2].v - Lerp(bp2b);
        var tent2At1 = Tent(bp2b, bp1b);
        var tent1At2 = Tent(bp1b, bp2b);
        var det = 1 - tent2At1 * tent1At2;
        var w1 = (re1 - tent2At1 * re2) / det;
        var w2 = (re2 - tent1At2 * re1) / det;
        if (Math.Abs(w1) >= eps)
            AddLoad(floorLoad, elementId, w1, w1, bp1b, le - bp1b, dir, result);
        if (Math.Abs(w2) >= eps)
            AddLoad(floorLoad, elementId, w2, w2, bp2b, le - bp2b, dir, result);
    }

    private static void AddLoad(FloorLoad floorLoad, int elementId, double qStart, double qEnd,
                                double offsetStart, double offsetEnd, Vector3 dir,
                                List<ElementLoad> result)
    {
        if (Math.Abs(qStart) < 1e-12 && Math.Abs(qEnd) < 1e-12)
            return;

        var zeroMoment = new Vector3(0, 0, 0);
        result.Add(new ElementLoad(
            elementId,
            dir * qStart,
            dir * qEnd,
            zeroMoment,
            zeroMoment,
            offsetStart,
            offsetEnd,
            local: false)
        { LoadCase = floorLoad.LoadCase });
    }

    // --- Geometry helpers ------------------------------------------------------------------

    /// <summary>
    /// One edge's load shape, by edge coordinate t ∈ [0, edgeLength]:
    /// a piecewise-linear function defined by <see cref="Positions"/>/<see cref="Values"/>
    /// (edge parameter ascending, load value at each), a trapezoid (<see cref="Ramp"/> &gt; 0:
    /// ramps linearly from zero over the first ramp distance and back to zero over the
    /// last, constant <see cref="Peak"/> in between), or a constant load
    /// (<see cref="Uniform"/>).
    /// </summary>
    private struct EdgeShape
    {
        public bool Loaded;
        public bool Uniform;
        public double Ramp;
        public double Peak;
        public double[] Positions;
        public double[] Values;

        public double Value(double t, double edgeLength)
        {
            if (!Loaded) return 0;
            if (Positions != null && Values != null)
            {
                for (int i = 1; i < Positions.Length; i++)
                {
                    if (t <= Positions[i])
                    {
                        var span = Positions[i] - Positions[i - 1];
                        if (span <= 1e-12) return Values[i];
                        var amount = (t - Positions[i - 1]) / span;
                        return Values[i - 1] + (Values[i] - Values[i - 1]) * amount;
                    }
                }
                return Values[Values.Length - 1];
            }
            if (Uniform) return Peak;
            if (Ramp <= 1e-12) return Peak;
            if (t < Ramp) return Peak * (t / Ramp);
            if (t > edgeLength - Ramp) return Peak * ((edgeLength - t) / Ramp);
            return Peak;
        }

        public List<double> InteriorKinks(double edgeLength, double tolerance)
        {
            var kinks = new List<double>();
            if (Positions != null)
            {
                for (int i = 1; i < Positions.Length - 1; i++)
                    if (Positions[i] > tolerance && Positions[i] < edgeLength - tolerance)
                        kinks.Add(Positions[i]);
                return kinks;
            }
            if (!Loaded || Uniform) return kinks;
            var k0 = Ramp;
            var k1 = edgeLength - Ramp;
            if (k0 > tolerance && k0 < edgeLength - tolerance)
                kinks.Add(k0);
            if (k1 - k0 > tolerance && k1 > tolerance && k1 < edgeLength - tolerance)
                kinks.Add(k1);
            return kinks;
        }
    }

    /// <summary>The vector from <paramref name="from"/> to <paramref name="to"/>.</summary>
    private static Vector3 ToVector(Point3 from, Point3 to)
        => new(to.X - from.X, to.Y - from.Y, to.Z - from.Z);

    private static double Clamp(double v, double lo, double hi) => v < lo ? lo : (v > hi ? hi : v);

    private static Point3 Midpoint(Point3 a, Point3 b) => new((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);

    private static double TriangleArea(Point3 a, Point3 b, Point3 c, Vector3 normal)
    {
        return Math.Abs(Vector3.Dot(Vector3.Cross(ToVector(a, b), ToVector(a, c)), normal)) / 2;
    }

    private static double QuadrilateralArea(Point3 a, Point3 b, Point3 c, Point3 d, Vector3 normal)
    {
        return TriangleArea(a, b, c, normal) + TriangleArea(a, c, d, normal);
    }

    private static double PerpendicularDistanceToLine(Point3 linePoint, Vector3 lineDirection, Point3 point)
    {
        var v = ToVector(linePoint, point);
        var along = Vector3.Dot(v, lineDirection);
        return (v - lineDirection * along).Length();
    }

    private static double Cross2(double ax, double ay, double bx, double by) => ax * by - ay * bx;

    private static bool SegmentsIntersect((double x, double y) a, (double x, double y) b,
                                          (double x, double y) c, (double x, double y) d,
                                          double tolerance)
    {
        var first = Cross2(b.x - a.x, b.y - a.y, c.x - a.x, c.y - a.y);
        var second = Cross2(b.x - a.x, b.y - a.y, d.x - a.x, d.y - a.y);
        var third = Cross2(d.x - c.x, d.y - c.y, a.x - c.x, a.y - c.y);
        var fourth = Cross2(d.x - c.x, d.y - c.y, b.x - c.x, b.y - c.y);
        var minArea = Math.Max(tolerance * tolerance, 1e-12);
        return (first * second) < -minArea && (third * fourth) < -minArea;
    }

    /// <summary>
    /// Distance from a point to the edge segment, using the point's projection onto the
    /// edge line clamped to the segment.
    /// </summary>
    private static double DistanceToSegment(Point3 p0, Point3 p1, Vector3 edgeDir, double edgeLen, Point3 pt)
    {
        var t = Clamp(Vector3.Dot(ToVector(p0, pt), edgeDir), 0, edgeLen);
        var proj = new Point3(p0.X + edgeDir.X * t, p0.Y + edgeDir.Y * t, p0.Z + edgeDir.Z * t);
        return proj.DistanceTo(pt);
    }
}
