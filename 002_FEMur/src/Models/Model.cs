/*
 * The analysis model: nodes, elements, supports, surface springs, loads, joints and rigid
 * diaphragms, plus the results attached to it. Analyses never change a model they read: the With…
 * methods return a copy (with its own lists, sharing the member objects) that carries the new
 * results next to those the source already had. The static results come from a SolveOutcome:
 * Results holds one Result per case and Result the outcome's combined result. The two Find…
 * methods locate elements by geometry within NodeTolerance, and AddSurfaceSpring attaches a
 * spring given by centroid to its shell. Building a model from loose parts is in ModelAssembly.cs.
 */
using System.Collections.Generic;
using System.Linq;
using FEMur.Constraints;
using FEMur.Elements;
using FEMur.Elements.Shell;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Nodes;
using FEMur.Results;
using FEMur.Solver;
using FEMur.Supports;

namespace FEMur.Models
{
    /// <summary>
    /// Finite-element model: analysis input and the results attached to it.
    /// </summary>
    public sealed partial class Model
    {
        private static readonly IReadOnlyDictionary<string, Result> NoResults = new Dictionary<string, Result>();
        private static readonly IReadOnlyDictionary<string, TimeHistoryResult> NoTimeHistoryResults = new Dictionary<string, TimeHistoryResult>();

        private SolveOutcome? _outcome;

        /// <summary>Creates an empty model (the serializer and <see cref="Assemble"/> fill the lists).</summary>
        public Model()
        {
        }

        /// <summary>Nodes; their order is the order of the 6-DOF blocks in every global vector.</summary>
        public List<Node> Nodes { get; set; } = new List<Node>();

        /// <summary>Elements, each referring to nodes by id.</summary>
        public List<ElementBase> Elements { get; set; } = new List<ElementBase>();

        /// <summary>Nodal supports.</summary>
        public List<Support> Supports { get; set; } = new List<Support>();

        /// <summary>Surface springs attached to shell elements.</summary>
        public List<SurfaceSpring> SurfaceSprings { get; set; } = new List<SurfaceSpring>();

        /// <summary>Loads, masses, combinations and other analysis settings.</summary>
        public List<Load> Loads { get; set; } = new List<Load>();

        /// <summary>End releases of line elements (at most one per element).</summary>
        public List<Joint> Joints { get; set; } = new List<Joint>();

        /// <summary>Rigid in-plane floor constraints.</summary>
        public List<RigidDiaphragm> RigidDiaphragms { get; set; } = new List<RigidDiaphragm>();

        /// <summary>Distance (mm) within which a point is taken to lie at a node or element point.</summary>
        public double NodeTolerance { get; set; } = 1e-3;

        /// <summary>True once static results are attached (<see cref="WithResults"/>).</summary>
        public bool IsSolved => _outcome != null;

        /// <summary>
        /// Representative static result (<see cref="SolveOutcome.Combined"/>); null when the model
        /// has no static result.
        /// </summary>
        public Result? Result => _outcome != null && _outcome.Results.Count > 0 ? _outcome.Combined : null;

        /// <summary>Static results by case name (combination cases flagged); empty when unsolved.</summary>
        public IReadOnlyDictionary<string, Result> Results => _outcome?.Results ?? NoResults;

        /// <summary>Time-history results by case name; never null.</summary>
        public IReadOnlyDictionary<string, TimeHistoryResult> TimeHistoryResults { get; private set; } = NoTimeHistoryResults;

        /// <summary>Modal analysis result, or null when no modal analysis was attached.</summary>
        public EigenResult? EigenResult { get; private set; }

        /// <summary>Returns a copy of this model carrying the static results of <paramref name="outcome"/>.</summary>
        public Model WithResults(SolveOutcome outcome)
        {
            Model copy = Copy();
            copy._outcome = outcome;
            return copy;
        }

        /// <summary>Returns a copy of this model carrying the modal result <paramref name="result"/>.</summary>
        public Model WithEigenResult(EigenResult result)
        {
            Model copy = Copy();
            copy.EigenResult = result;
            return copy;
        }

        /// <summary>Returns a copy of this model carrying the time-history results <paramref name="results"/>.</summary>
        public Model WithTimeHistoryResults(IReadOnlyDictionary<string, TimeHistoryResult> results)
        {
            Model copy = Copy();
            copy.TimeHistoryResults = results ?? NoTimeHistoryResults;
            return copy;
        }

        /// <summary>
        /// Id of the shell element whose centroid (mean of its corners) lies nearest to
        /// <paramref name="centroid"/>, within <see cref="NodeTolerance"/>; null when none does.
        /// </summary>
        public int? FindShellElementIdByCentroid(Point3 centroid)
        {
            Dictionary<int, Node> nodesById = NodesById();
            int? found = null;
            double best = double.MaxValue;
            foreach (ElementBase element in Elements)
            {
                if (element is not ShellElement shell || !TryGetCorners(shell, nodesById, out List<Point3> corners))
                {
                    continue;
                }

                double distance = ShellFaceGeometry.Centroid(corners).DistanceTo(centroid);
                if (distance <= NodeTolerance && distance < best)
                {
                    best = distance;
                    found = shell.Id;
                }
            }

            return found;
        }

        /// <summary>
        /// Id of the first line element whose start and end node lie within
        /// <see cref="NodeTolerance"/> of <paramref name="start"/> and <paramref name="end"/>, in
        /// that order; null when none does.
        /// </summary>
        public int? FindLineElementIdByPoints(Point3 start, Point3 end)
        {
            Dictionary<int, Node> nodesById = NodesById();
            foreach (ElementBase element in Elements)
            {
                if (element is LineElement line && TryGetCorners(line, nodesById, out List<Point3> ends) && ends.Count >= 2
                    && ends[0].EqualsWithTolerance(start, NodeTolerance) && ends[1].EqualsWithTolerance(end, NodeTolerance))
                {
                    return line.Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds <paramref name="spring"/> to <see cref="SurfaceSprings"/>. A spring given by its
        /// centroid is first attached to the shell found by <see cref="FindShellElementIdByCentroid"/>:
        /// its ElementId is set and its Centroid cleared. Returns false, adding nothing, when no
        /// shell matches.
        /// </summary>
        public bool AddSurfaceSpring(SurfaceSpring spring)
        {
            if (spring.ElementId < 0 && spring.Centroid is { } centroid)
            {
                int? elementId = FindShellElementIdByCentroid(centroid);
                if (elementId == null)
                {
                    return false;
                }

                spring.ElementId = elementId.Value;
                spring.Centroid = null;
            }

            SurfaceSprings.Add(spring);
            return true;
        }

        /// <summary>A copy with its own lists (same members) and the same results.</summary>
        private Model Copy()
        {
            Model copy = (Model)MemberwiseClone();
            copy.Nodes = Nodes?.ToList();
            copy.Elements = Elements?.ToList();
            copy.Supports = Supports?.ToList();
            copy.SurfaceSprings = SurfaceSprings?.ToList();
            copy.Loads = Loads?.ToList();
            copy.Joints = Joints?.ToList();
            copy.RigidDiaphragms = RigidDiaphragms?.ToList();
            return copy;
        }

        private Dictionary<int, Node> NodesById()
        {
            var byId = new Dictionary<int, Node>(Nodes.Count);
            foreach (Node node in Nodes)
            {
                if (!byId.ContainsKey(node.Id)) byId[node.Id] = node;
            }

            return byId;
        }

        /// <summary>
        /// The element's corner positions: its nodes' positions, or its Points when it has no node ids.
        /// </summary>
        private static bool TryGetCorners(ElementBase element, Dictionary<int, Node> nodesById, out List<Point3> corners)
        {
            if (element.NodeIds is not { Count: > 0 })
            {
                corners = element.Points;
                return corners is { Count: > 0 };
            }

            corners = new List<Point3>(element.NodeIds.Count);
            foreach (int id in element.NodeIds)
            {
                if (!nodesById.TryGetValue(id, out Node node)) return false;
                corners.Add(node.Position);
            }

            return true;
        }
    }
}
