using System;
using System.Collections.Generic;
using FEMur.Common;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Nodes;

namespace FEMur.Models;

/// <summary>
/// Decides where every line element must be split so that elements only meet at shared nodes.
/// A split is requested for nodes located in the interior of another line element and for
/// intersections between two line elements. Split elements are replaced in the element list
/// by chains of segments.
/// </summary>
internal static class ElementIntersectionResolver
{
    /// <summary>
    /// Relative threshold below which two element axes are treated as parallel.
    /// </summary>
    private const double ParallelRelativeEpsilon = 1e-12;

    /// <summary>
    /// Shortest line segment, in model units, that splitting may create: 50 node tolerances,
    /// but never less than 1. Extremely short elements make the global stiffness matrix nearly
    /// singular.
    /// </summary>
    private static double GetMinSegmentLength(double tolerance)
    {
        return Math.Max(50.0 * tolerance, 1.0);
    }

    /// <summary>
    /// A point on a line element that may become a split point. <see cref="ArcLength"/> is the
    /// distance from the element start node along the element axis, in model units.
    /// </summary>
    private struct SplitCandidate
    {
        public double ArcLength;
        public int NodeId;

        public SplitCandidate(double arcLength, int nodeId)
        {
            this.ArcLength = arcLength;
            this.NodeId = nodeId;
        }
    }

    /// <summary>
    /// Where a point lies relative to a line element's axis.
    /// </summary>
    private enum SplitSite
    {
        /// <summary>Not on the element axis within tolerance, or outside the element.</summary>
        Outside,

        /// <summary>Inside the element, at least <see cref="GetMinSegmentLength"/> from both ends.</summary>
        Interior,

        /// <summary>Near the start node: splitting here would create a degenerate segment.</summary>
        StartNode,

        /// <summary>Near the end node: splitting here would create a degenerate segment.</summary>
        EndNode,
    }

    /// <summary>
    /// Classifies an arc-length position of a point that is already known to lie on the element axis.
    /// </summary>
    private static SplitSite ClassifySplitSite(double arcLength, double length, double minSegmentLength)
    {
        if (arcLength <= -minSegmentLength || arcLength >= length + minSegmentLength)
        {
            return SplitSite.Outside;
        }

        if (arcLength < minSegmentLength || arcLength > length - minSegmentLength)
        {
            return arcLength * 2.0 <= length ? SplitSite.StartNode : SplitSite.EndNode;
        }

        return SplitSite.Interior;
    }

    /// <summary>
    /// Detects split points on all line elements and returns how each original element should be
    /// replaced by a chain of segments. New nodes are appended to <paramref name="nodes"/>.
    /// </summary>
    /// <param name="elements">All model elements. New segments are appended here.</param>
    /// <param name="nodes">
    /// All model nodes. Missing nodes required by newly detected intersections are appended here.
    /// </param>
    /// <param name="options">Assembly options controlling node and intersection splitting.</param>
    /// <param name="infos">Optional destination for messages describing created split nodes.</param>
    /// <param name="warnings">Optional destination for messages about elements that were not split.</param>
    /// <returns>
    /// Chains of new <see cref="LineElement"/> segments keyed by original element ID. A split
    /// element is replaced in <paramref name="elements"/> by a copy that keeps its ID and is
    /// returned as the first segment.
    /// </returns>
    public static Dictionary<int, List<Segment>> Resolve(
        List<ElementBase> elements,
        List<Node> nodes,
        ModelAssemblyOptions options,
        List<string> infos,
        List<string> warnings)
    {
        Dictionary<int, List<Segment>> result = new Dictionary<int, List<Segment>>();
        if (options == null || (!options.SplitElementsAtNodes && !options.SplitElementsAtIntersections))
        {
            return result;
        }

        if (elements == null || elements.Count == 0 || nodes == null || nodes.Count == 0)
        {
            return result;
        }

        double tolerance = options.NodeTolerance > 0 ? options.NodeTolerance : 0.001;
        double minSegmentLength = GetMinSegmentLength(tolerance);
        Dictionary<int, Node> nodesById = NodeLookup.BuildByIdFirstWins(nodes);
        Dictionary<int, List<SplitCandidate>> candidates = new Dictionary<int, List<SplitCandidate>>();

        int elementCount = elements.Count;
        bool[] splittable = new bool[elementCount];
        for (int i = 0; i < elementCount; i++)
        {
            splittable[i] = elements[i].Id >= 0;
            if (!splittable[i] && elements[i] is LineElement && warnings != null)
            {
                warnings.Add($"Element[{i}] ({elements[i].GetType().Name}) has no assigned element ID " +
                             "and is excluded from intersection detection. Assign element IDs before running it.");
            }
        }

        if (options.SplitElementsAtIntersections)
        {
            CollectElementIntersections(elements, elementCount, splittable, nodes, nodesById, tolerance,
                minSegmentLength, candidates, infos, warnings);
        }

        WarnHangingNodesOnShellEdges(elements, elementCount, nodes, nodesById, tolerance, minSegmentLength, warnings);

        if (options.SplitElementsAtNodes)
        {
            for (int i = 0; i < elementCount; i++)
            {
                if (!splittable[i] || !(elements[i] is LineElement line))
                {
                    continue;
                }

                List<SplitCandidate> found = CollectNodesOnLineElement(line, nodes, nodesById, tolerance, minSegmentLength, warnings);
                if (found == null)
                {
                    continue;
                }

                foreach (SplitCandidate candidate in found)
                {
                    AddCandidate(candidates, i, candidate);
                }
            }
        }

        if (candidates.Count == 0)
        {
            return result;
        }

        int nextElementId = 0;
        foreach (ElementBase element in elements)
        {
            if (element.Id >= nextElementId)
            {
                nextElementId = element.Id + 1;
            }
        }

        for (int i = 0; i < elementCount; i++)
        {
            if (!candidates.TryGetValue(i, out List<SplitCandidate> found))
            {
                continue;
            }

            LineElement original = (LineElement)elements[i];
            List<SplitCandidate> normalized = NormalizeCandidates(found, original.Id, tolerance, minSegmentLength, warnings);
            double length = Distance(nodesById[original.NodeIds[0]].Position, nodesById[original.NodeIds[1]].Position);

            List<int> splitNodeIds = new List<int>(normalized.Count);
            List<double> spans = new List<double>(normalized.Count + 2) { 0.0 };
            foreach (SplitCandidate candidate in normalized)
            {
                splitNodeIds.Add(candidate.NodeId);
                spans.Add(candidate.ArcLength);
            }

            spans.Add(length);
            result[original.Id] = SplitElement(original, i, splitNodeIds, spans, elements, ref nextElementId);
        }

        return result;
    }

    private static void AddCandidate(Dictionary<int, List<SplitCandidate>> candidates, int elementIndex, SplitCandidate candidate)
    {
        if (!candidates.TryGetValue(elementIndex, out List<SplitCandidate> list))
        {
            list = new List<SplitCandidate>();
            candidates[elementIndex] = list;
        }

        list.Add(candidate);
    }

    /// <summary>
    /// Sorts candidates by arc-length and drops every candidate that lies no more than
    /// <paramref name="minSegmentLength"/> beyond the previously kept one. A dropped candidate
    /// that is farther than the node tolerance from the kept one is reported as a warning.
    /// </summary>
    private static List<SplitCandidate> NormalizeCandidates(List<SplitCandidate> found, int elementId, double tolerance, double minSegmentLength, List<string> warnings)
    {
        found.Sort((a, b) =>
        {
            int comparison = a.ArcLength.CompareTo(b.ArcLength);
            return comparison != 0 ? comparison : a.NodeId.CompareTo(b.NodeId);
        });

        List<SplitCandidate> result = new List<SplitCandidate>(found.Count) { found[0] };
        for (int i = 1; i < found.Count; i++)
        {
            SplitCandidate previous = result[result.Count - 1];
            double gap = found[i].ArcLength - previous.ArcLength;
            if (gap > minSegmentLength)
            {
                result.Add(found[i]);
                continue;
            }

            if (gap > tolerance && warnings != null)
            {
                warnings.Add($"Element {elementId}: node {found[i].NodeId} is only {gap:F4} mm away from " +
                             $"node {previous.NodeId} along this element, so it was not used as a split point " +
                             $"(the segment between them would be shorter than {minSegmentLength:F3} mm). " +
                             "Only one of the two nodes is connected to this element.");
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the interior nodes of <paramref name="line"/> that require a split at their
    /// projected arc-length. Warns about nodes on the element axis that are too close to one of
    /// its end nodes to be used as a split point.
    /// </summary>
    private static List<SplitCandidate> CollectNodesOnLineElement(LineElement line, List<Node> nodes, Dictionary<int, Node> nodesById, double tolerance, double minSegmentLength, List<string> warnings)
    {
        if (line.NodeIds == null || line.NodeIds.Count < 2)
        {
            return null;
        }

        int startNodeId = line.NodeIds[0];
        int endNodeId = line.NodeIds[1];
        if (!nodesById.TryGetValue(startNodeId, out Node startNode) || !nodesById.TryGetValue(endNodeId, out Node endNode))
        {
            return null;
        }

        Point3 start = startNode.Position;
        Point3 end = endNode.Position;
        ExpandedBox box = new ExpandedBox(start, end, tolerance);
        double length = Distance(start, end);
        List<SplitCandidate> split = null;

        foreach (Node node in nodes)
        {
            if (node.Id == startNodeId || node.Id == endNodeId || !box.Contains(node.Position))
            {
                continue;
            }

            if (TryGetInteriorArcLength(start, end, node.Position, tolerance, minSegmentLength, out double arcLength, out SplitSite site))
            {
                if (split == null)
                {
                    split = new List<SplitCandidate>();
                }

                split.Add(new SplitCandidate(arcLength, node.Id));
                continue;
            }

            if (site == SplitSite.StartNode || site == SplitSite.EndNode)
            {
                WarnNodeTooCloseToElementEnd(line.Id, node.Id, site == SplitSite.StartNode ? startNodeId : endNodeId,
                    site == SplitSite.StartNode ? arcLength : length - arcLength, tolerance, minSegmentLength, warnings);
            }
        }

        return split;
    }

    private static void WarnNodeTooCloseToElementEnd(int elementId, int nodeId, int endNodeId, double gap, double tolerance, double minSegmentLength, List<string> warnings)
    {
        if (warnings == null || gap <= tolerance)
        {
            return;
        }

        warnings.Add($"Node {nodeId} lies on element {elementId} but only {gap:F4} mm from its end node {endNodeId}, " +
                     $"so the element was not split there (a segment shorter than {minSegmentLength:F3} mm would make " +
                     "the stiffness matrix ill-conditioned). Move the node into the element interior, or merge it with " +
                     "the end node, if a connection is required here.");
    }

    /// <summary>
    /// Brute-force pass over the unique pairs of line elements: where two line elements cross at
    /// an interior point, a node is created (or an existing node at that position reused) and
    /// registered with both elements. Existing and new nodes are stored in a spatial map keyed by
    /// position with the node tolerance, so nodes that lie almost exactly on the same position are
    /// merged and never produce duplicate elements.
    /// </summary>
    private static void CollectElementIntersections(
        List<ElementBase> elements,
        int elementCount,
        bool[] splittable,
        List<Node> nodes,
        Dictionary<int, Node> nodesById,
        double tolerance,
        double minSegmentLength,
        Dictionary<int, List<SplitCandidate>> candidates,
        List<string> infos,
        List<string> warnings)
    {
        LineGeometry[] geometries = new LineGeometry[elementCount];
        int openElementCount = 0;
        for (int i = 0; i < elementCount; i++)
        {
            if (!splittable[i])
            {
                continue;
            }

            geometries[i] = TryBuildLineGeometry(elements[i], nodesById, tolerance);
            if (geometries[i] != null)
            {
                openElementCount++;
            }
        }

        if (openElementCount < 2)
        {
            return;
        }

        SpatialPointMap<Node> newNodesByPosition = new SpatialPointMap<Node>(tolerance);
        int nextNodeId = 0;
        foreach (Node node in nodes)
        {
            if (!newNodesByPosition.ContainsKey(node.Position))
            {
                newNodesByPosition.Add(node.Position, node);
            }

            if (node.Id >= nextNodeId)
            {
                nextNodeId = node.Id + 1;
            }
        }

        int createdNodeCount = 0;
        SortedSet<int> unsplitElementIds = null;
        for (int i = 0; i < elementCount; i++)
        {
            LineGeometry lineA = geometries[i];
            if (lineA == null)
            {
                continue;
            }

            for (int j = i + 1; j < elementCount; j++)
            {
                LineGeometry lineB = geometries[j];
                if (lineB == null || !lineA.Box.Overlaps(lineB.Box))
                {
                    continue;
                }

                if (!TryGetIntersection(lineA, lineB, tolerance, minSegmentLength, out Point3 point,
                    out double arcA, out double arcB, out SplitSite siteA, out SplitSite siteB))
                {
                    continue;
                }

                if (siteA != SplitSite.Interior && siteB != SplitSite.Interior)
                {
                    WarnUnmergedEndNodes(lineA, siteA, lineB, siteB, tolerance, warnings);
                    continue;
                }

                // Elements that are not split targets must not receive a node in their interior;
                // such pairs are only reported.
                bool excludedA = siteA == SplitSite.Interior && !lineA.IsSplitTarget;
                bool excludedB = siteB == SplitSite.Interior && !lineB.IsSplitTarget;
                if (excludedA || excludedB)
                {
                    unsplitElementIds ??= new SortedSet<int>();
                    if (excludedA)
                    {
                        unsplitElementIds.Add(lineA.ElementId);
                    }

                    if (excludedB)
                    {
                        unsplitElementIds.Add(lineB.ElementId);
                    }

                    continue;
                }

                if (siteA != SplitSite.Interior)
                {
                    SnapIntersectionToEndNode(lineA, siteA, lineB, j, tolerance, minSegmentLength, candidates, warnings);
                    continue;
                }

                if (siteB != SplitSite.Interior)
                {
                    SnapIntersectionToEndNode(lineB, siteB, lineA, i, tolerance, minSegmentLength, candidates, warnings);
                    continue;
                }

                if (!newNodesByPosition.TryGetValue(point, out Node newNode))
                {
                    newNode = new Node(nextNodeId++, point);
                    nodes.Add(newNode);
                    nodesById[newNode.Id] = newNode;
                    newNodesByPosition.Add(newNode.Position, newNode);
                    createdNodeCount++;
                }

                if (newNode.Id != lineA.StartNodeId && newNode.Id != lineA.EndNodeId)
                {
                    AddCandidate(candidates, i, new SplitCandidate(arcA, newNode.Id));
                }

                if (newNode.Id != lineB.StartNodeId && newNode.Id != lineB.EndNodeId)
                {
                    AddCandidate(candidates, j, new SplitCandidate(arcB, newNode.Id));
                }
            }
        }

        if (createdNodeCount > 0 && infos != null)
        {
            infos.Add($"Intersection detection created {createdNodeCount} node(s) where line elements cross each other.");
        }

        if (unsplitElementIds != null && infos != null)
        {
            infos.Add($"Intersection detection did not split {unsplitElementIds.Count} element(s) that are not " +
                      $"beam elements (element ID(s): {string.Join(", ", unsplitElementIds)}). " +
                      "Such elements (currently truss and tension/compression-only elements) have translational " +
                      "degrees of freedom only, so a new node at an interior intersection would have no out-of-plane " +
                      "stiffness and would turn a solvable model into a mechanism.");
        }
    }

    private static void WarnUnmergedEndNodes(LineGeometry lineA, SplitSite siteA, LineGeometry lineB, SplitSite siteB, double tolerance, List<string> warnings)
    {
        if (warnings == null)
        {
            return;
        }

        bool atStartA = siteA == SplitSite.StartNode;
        bool atStartB = siteB == SplitSite.StartNode;
        int nodeIdA = atStartA ? lineA.StartNodeId : lineA.EndNodeId;
        int nodeIdB = atStartB ? lineB.StartNodeId : lineB.EndNodeId;
        if (nodeIdA == nodeIdB)
        {
            return;
        }

        Point3 positionA = atStartA ? lineA.P0 : lineA.P1;
        Point3 positionB = atStartB ? lineB.P0 : lineB.P1;
        double gap = Distance(positionA, positionB);
        if (gap <= tolerance)
        {
            return;
        }

        warnings.Add($"Element {lineA.ElementId} and element {lineB.ElementId} nearly meet end to end, " +
                     $"but their end nodes ({nodeIdA} and {nodeIdB}) are {gap:F4} mm apart and were not merged, " +
                     "so the two elements are not connected. Intersection detection does not create a node here " +
                     $"because splitting either element would produce a sliver segment shorter than {GetMinSegmentLength(tolerance):F3} mm. " +
                     $"Increase the node tolerance (currently {tolerance:F4} mm) or fix the geometry so that both " +
                     "ends share one node.");
    }

    private static void SnapIntersectionToEndNode(LineGeometry snapped, SplitSite site, LineGeometry other, int otherIndex,
        double tolerance, double minSegmentLength, Dictionary<int, List<SplitCandidate>> candidates, List<string> warnings)
    {
        bool isStart = site == SplitSite.StartNode;
        int nodeId = isStart ? snapped.StartNodeId : snapped.EndNodeId;
        Point3 position = isStart ? snapped.P0 : snapped.P1;

        // If the near-end node is shared with the other element, the two elements already meet
        // there and no split is required.
        if (nodeId == other.StartNodeId || nodeId == other.EndNodeId)
        {
            return;
        }

        if (!TryGetInteriorProjection(other, position, minSegmentLength, out double arcLength, out double offset))
        {
            return;
        }

        AddCandidate(candidates, otherIndex, new SplitCandidate(arcLength, nodeId));

        if (warnings == null || offset <= tolerance)
        {
            return;
        }

        warnings.Add($"The intersection of element {snapped.ElementId} and element {other.ElementId} " +
                     $"was snapped to existing node {nodeId}, an end node of element {snapped.ElementId}, " +
                     $"because it falls within {minSegmentLength:F3} mm of that end. Element {snapped.ElementId} " +
                     $"was not split (that would create a sliver segment); element {other.ElementId} was split at " +
                     $"node {nodeId}, which is offset by {offset:F4} mm from its axis.");
    }

    /// <summary>
    /// Builds split-relevant geometry for a line element, or returns null if it should not be
    /// considered (not a line element, missing nodes, degenerate length).
    /// </summary>
    private static LineGeometry TryBuildLineGeometry(ElementBase element, Dictionary<int, Node> nodesById, double tolerance)
    {
        if (!(element is LineElement line) || line.NodeIds == null || line.NodeIds.Count < 2)
        {
            return null;
        }

        int startNodeId = line.NodeIds[0];
        int endNodeId = line.NodeIds[1];
        if (!nodesById.TryGetValue(startNodeId, out Node startNode) || !nodesById.TryGetValue(endNodeId, out Node endNode))
        {
            return null;
        }

        Point3 p0 = startNode.Position;
        Point3 p1 = endNode.Position;
        double length = Distance(p0, p1);
        if (length <= 2.0 * tolerance)
        {
            return null;
        }

        return new LineGeometry
        {
            P0 = p0,
            P1 = p1,
            Length = length,
            Box = new ExpandedBox(p0, p1, GetMinSegmentLength(tolerance)),
            StartNodeId = startNodeId,
            EndNodeId = endNodeId,
            ElementId = line.Id,
            IsSplitTarget = line is BeamElement,
        };
    }

    /// <summary>
    /// Intersects the axes of line A and line B via their closest points. Returns false for
    /// parallel or near-parallel pairs, for closest points that lie outside either element, and
    /// for closest points farther apart than the tolerance. Each position is classified via
    /// <c>ClassifySplitSite</c>.
    /// </summary>
    private static bool TryGetIntersection(LineGeometry lineA, LineGeometry lineB, double tolerance, double minSegmentLength,
        out Point3 point, out double arcLengthA, out double arcLengthB, out SplitSite siteA, out SplitSite siteB)
    {
        point = default;
        arcLengthA = 0.0;
        arcLengthB = 0.0;
        siteA = SplitSite.Outside;
        siteB = SplitSite.Outside;

        double ux = lineA.P1.X - lineA.P0.X;
        double uy = lineA.P1.Y - lineA.P0.Y;
        double uz = lineA.P1.Z - lineA.P0.Z;
        double vx = lineB.P1.X - lineB.P0.X;
        double vy = lineB.P1.Y - lineB.P0.Y;
        double vz = lineB.P1.Z - lineB.P0.Z;
        double wx = lineA.P0.X - lineB.P0.X;
        double wy = lineA.P0.Y - lineB.P0.Y;
        double wz = lineA.P0.Z - lineB.P0.Z;

        double a = ux * ux + uy * uy + uz * uz;
        double b = ux * vx + uy * vy + uz * vz;
        double c = ux * wx + uy * wy + uz * wz;
        double e = vx * vx + vy * vy + vz * vz;
        double d = vx * wx + vy * wy + vz * wz;
        double denominator = a * e - b * b;
        if (denominator <= ParallelRelativeEpsilon * a * e)
        {
            return false;
        }

        double s = (b * d - c * e) / denominator;
        double t = (a * d - b * c) / denominator;

        double arcA = s * lineA.Length;
        siteA = ClassifySplitSite(arcA, lineA.Length, minSegmentLength);
        if (siteA == SplitSite.Outside)
        {
            return false;
        }

        double arcB = t * lineB.Length;
        siteB = ClassifySplitSite(arcB, lineB.Length, minSegmentLength);
        if (siteB == SplitSite.Outside)
        {
            return false;
        }

        double ax = lineA.P0.X + s * ux;
        double ay = lineA.P0.Y + s * uy;
        double az = lineA.P0.Z + s * uz;
        double bx = lineB.P0.X + t * vx;
        double by = lineB.P0.Y + t * vy;
        double bz = lineB.P0.Z + t * vz;
        double dx = ax - bx;
        double dy = ay - by;
        double dz = az - bz;
        if (dx * dx + dy * dy + dz * dz > tolerance * tolerance)
        {
            return false;
        }

        point = new Point3(0.5 * (ax + bx), 0.5 * (ay + by), 0.5 * (az + bz));
        arcLengthA = arcA;
        arcLengthB = arcB;
        return true;
    }

    /// <summary>
    /// Warns about nodes that lie in the interior of a shell element edge without being one of
    /// its corner nodes. Shell elements are never split; this only reports such hanging nodes.
    /// </summary>
    private static void WarnHangingNodesOnShellEdges(
        List<ElementBase> elements, int elementCount, List<Node> nodes,
        Dictionary<int, Node> nodesById, double tolerance, double minSegmentLength, List<string> warnings)
    {
        if (warnings == null)
        {
            return;
        }

        for (int i = 0; i < elementCount; i++)
        {
            if (!(elements[i] is ShellElement shell))
            {
                continue;
            }

            WarnHangingNodesOnOneShell(shell, nodes, nodesById, tolerance, minSegmentLength, warnings);
        }
    }

    private static void WarnHangingNodesOnOneShell(
        ShellElement shell, List<Node> nodes, Dictionary<int, Node> nodesById,
        double tolerance, double minSegmentLength, List<string> warnings)
    {
        if (shell.NodeIds == null || shell.NodeIds.Count < 3)
        {
            return;
        }

        HashSet<int> cornerNodeIds = new HashSet<int>(shell.NodeIds);
        HashSet<int> reportedNodeIds = null;
        for (int i = 0; i < shell.NodeIds.Count; i++)
        {
            int startNodeId = shell.NodeIds[i];
            int endNodeId = shell.NodeIds[(i + 1) % shell.NodeIds.Count];
            if (!nodesById.TryGetValue(startNodeId, out Node startNode) || !nodesById.TryGetValue(endNodeId, out Node endNode))
            {
                continue;
            }

            ExpandedBox box = new ExpandedBox(startNode.Position, endNode.Position, tolerance);
            foreach (Node node in nodes)
            {
                if (cornerNodeIds.Contains(node.Id) || !box.Contains(node.Position))
                {
                    continue;
                }

                if (!TryGetInteriorArcLength(startNode.Position, endNode.Position, node.Position, tolerance, minSegmentLength,
                        out double arcLength, out SplitSite site))
                {
                    continue;
                }

                reportedNodeIds ??= new HashSet<int>();
                if (!reportedNodeIds.Add(node.Id))
                {
                    continue;
                }

                warnings.Add($"Node {node.Id} lies on edge {startNodeId}-{endNodeId} of shell element {shell.Id} but is not one of its corner nodes " +
                             "(hanging node). Shell elements are not split by intersection detection; re-mesh the shell so that this node becomes a corner if load transfer is required here.");
            }
        }
    }

    /// <summary>
    /// Projects <paramref name="q"/> onto the axis <paramref name="p0"/>-<paramref name="p1"/>.
    /// Returns true if the point lies within tolerance of the axis and in the element interior.
    /// The position is classified via <c>ClassifySplitSite</c>.
    /// </summary>
    private static bool TryGetInteriorArcLength(
        Point3 p0, Point3 p1, Point3 q, double tolerance, double minSegmentLength,
        out double arcLength, out SplitSite site)
    {
        arcLength = 0.0;
        site = SplitSite.Outside;
        double vx = p1.X - p0.X;
        double vy = p1.Y - p0.Y;
        double vz = p1.Z - p0.Z;
        double lengthSquared = vx * vx + vy * vy + vz * vz;
        if (lengthSquared <= 0.0)
        {
            return false;
        }

        double length = Math.Sqrt(lengthSquared);
        if (length <= 2.0 * tolerance)
        {
            return false;
        }

        double s = (((q.X - p0.X) * vx) + ((q.Y - p0.Y) * vy) + ((q.Z - p0.Z) * vz)) / lengthSquared;

        double dx = q.X - (p0.X + s * vx);
        double dy = q.Y - (p0.Y + s * vy);
        double dz = q.Z - (p0.Z + s * vz);
        if (dx * dx + dy * dy + dz * dz > tolerance * tolerance)
        {
            return false;
        }

        arcLength = s * length;
        site = ClassifySplitSite(arcLength, length, minSegmentLength);
        return site == SplitSite.Interior;
    }

    private static bool TryGetInteriorProjection(LineGeometry line, Point3 q, double minSegmentLength, out double arcLength, out double offset)
    {
        arcLength = 0.0;
        offset = 0.0;
        double ux = line.P1.X - line.P0.X;
        double uy = line.P1.Y - line.P0.Y;
        double uz = line.P1.Z - line.P0.Z;
        double lengthSquared = ux * ux + uy * uy + uz * uz;
        if (lengthSquared <= 0.0)
        {
            return false;
        }

        double s = (((q.X - line.P0.X) * ux) + ((q.Y - line.P0.Y) * uy) + ((q.Z - line.P0.Z) * uz)) / lengthSquared;
        double dx = q.X - (line.P0.X + s * ux);
        double dy = q.Y - (line.P0.Y + s * uy);
        double dz = q.Z - (line.P0.Z + s * uz);
        offset = Math.Sqrt(dx * dx + dy * dy + dz * dz);
        arcLength = s * line.Length;
        return ClassifySplitSite(arcLength, line.Length, minSegmentLength) == SplitSite.Interior;
    }

    private static double Distance(Point3 a, Point3 b)
    {
        double dx = b.X - a.X;
        double dy = b.Y - a.Y;
        double dz = b.Z - a.Z;
        return Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    /// <summary>
    /// Replaces the original element with its first segment (reusing its ID) and appends the
    /// remaining segments with new IDs. Lazily computed geometry caches of all new segments
    /// are invalidated.
    /// </summary>
    private static List<Segment> SplitElement(LineElement element, int elementIndex, List<int> splitNodeIds,
        List<double> spans, List<ElementBase> elements, ref int nextElementId)
    {
        int startNodeId = element.NodeIds[0];
        int endNodeId = element.NodeIds[1];

        List<Segment> chain = new List<Segment>(splitNodeIds.Count + 1);

        LineElement first = (LineElement)element.DeepCopy();
        first.Id = element.Id;
        first.NodeIds = new List<int> { startNodeId, splitNodeIds[0] };
        InvalidateGeometryCache(first);
        elements[elementIndex] = first;
        chain.Add(new Segment(first, spans[0], spans[1]));

        for (int i = 0; i < splitNodeIds.Count; i++)
        {
            LineElement part = (LineElement)element.DeepCopy();
            part.Id = nextElementId++;
            part.NodeIds = new List<int> { splitNodeIds[i], i + 1 < splitNodeIds.Count ? splitNodeIds[i + 1] : endNodeId };
            InvalidateGeometryCache(part);
            elements.Add(part);
            chain.Add(new Segment(part, spans[i + 1], spans[i + 2]));
        }

        return chain;
    }

    private static void InvalidateGeometryCache(LineElement element)
    {
        element.Points = null;
        element.Length = 0.0;
        element.LocalAxisXArray = null;
        element.LocalAxisYArray = null;
        element.LocalAxisZArray = null;
    }

    /// <summary>
    /// A new finite element and the arc-length span, along the original element's axis, of its
    /// start and end node.
    /// </summary>
    internal sealed class Segment
    {
        public ElementBase Element { get; set; }

        public double Start { get; set; }

        public double End { get; set; }

        public Segment(ElementBase element, double start, double end)
        {
            this.Element = element;
            this.Start = start;
            this.End = end;
        }
    }

    /// <summary>
    /// Axis-aligned box around a line segment, grown by the given margin in every direction.
    /// It is used as a cheap pre-filter before projecting a point onto a line.
    /// </summary>
    private readonly struct ExpandedBox
    {
        private readonly double _minX;
        private readonly double _minY;
        private readonly double _minZ;
        private readonly double _maxX;
        private readonly double _maxY;
        private readonly double _maxZ;

        public ExpandedBox(Point3 p0, Point3 p1, double tolerance)
        {
            _minX = Math.Min(p0.X, p1.X) - tolerance;
            _maxX = Math.Max(p0.X, p1.X) + tolerance;
            _minY = Math.Min(p0.Y, p1.Y) - tolerance;
            _maxY = Math.Max(p0.Y, p1.Y) + tolerance;
            _minZ = Math.Min(p0.Z, p1.Z) - tolerance;
            _maxZ = Math.Max(p0.Z, p1.Z) + tolerance;
        }

        public bool Contains(Point3 q)
        {
            return q.X >= _minX && q.X <= _maxX
                && q.Y >= _minY && q.Y <= _maxY
                && q.Z >= _minZ && q.Z <= _maxZ;
        }

        public bool Overlaps(ExpandedBox other)
        {
            return _minX <= other._maxX && _maxX >= other._minX
                && _minY <= other._maxY && _maxY >= other._minY
                && _minZ <= other._maxZ && _maxZ >= other._minZ;
        }
    }

    private sealed class LineGeometry
    {
        public Point3 P0;

        public Point3 P1;

        public double Length;

        public ExpandedBox Box;

        public int StartNodeId;

        public int EndNodeId;

        public int ElementId;

        public bool IsSplitTarget;
    }
}
