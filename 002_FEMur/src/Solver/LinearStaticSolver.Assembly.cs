/*
 * The assembly toolbox of the static solver, which the eigenvalue and time-history solvers share.
 * It numbers the DOFs that elements activate ("equation" space) against the node-major six-per-node
 * vector ("legacy" space), assembles the element stiffness (joint releases condensed out), adds
 * surface springs, nodal springs and the boundary-condition reduction, builds load vectors of one
 * case from every static load type, and recovers beam, truss and shell stresses from a legacy
 * displacement vector. Long element and node loops report progress through SetLoopProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSparse.Storage;
using MathNet.Numerics.LinearAlgebra;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Elements.Shell;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Nodes;
using FEMur.Results;
using FEMur.Supports;

namespace FEMur.Solver
{
    public sealed partial class LinearStaticSolver
    {
        private const int Dof = 6;

        /// <summary>Report at 256 element/node granularity, as the eigenvalue solver does.</summary>
        private const int LoopProgressMask = 255;

        /// <summary>Relative size of the automatic regularization added to a singular stiffness.</summary>
        private const double RegularizationRatio = 1e-9;

        private SolveProgress? _loopProgress;
        private double _loopBandStart;
        private double _loopBandSpan;

        /// <summary>Largest translational / rotational diagonal of the last assembled stiffness (regularization scale).</summary>
        private double _maxTranslationalDiagonal;
        private double _maxRotationalDiagonal;

        /// <summary>
        /// Bijection between equation numbers and legacy indices <c>nodeIndex * 6 + localDof</c>.
        /// A legacy DOF without an equation is one that no element stiffens.
        /// </summary>
        internal sealed class GlobalDofMap
        {
            private readonly Dictionary<int, int> _legacyToEquation;

            /// <summary>Creates a map from its two directions.</summary>
            public GlobalDofMap(Dictionary<int, int> legacyToEquation, int[] equationToLegacy)
            {
                _legacyToEquation = legacyToEquation ?? throw new ArgumentNullException(nameof(legacyToEquation));
                EquationToLegacy = equationToLegacy ?? throw new ArgumentNullException(nameof(equationToLegacy));
            }

            /// <summary>Number of equations.</summary>
            public int TotalEquationDof => EquationToLegacy.Length;

            /// <summary>Legacy index of each equation.</summary>
            public int[] EquationToLegacy { get; }

            /// <summary>Equation of (node, DOF); false when that DOF has no equation.</summary>
            public bool TryGetEquationIndex(int nodeIndex, int localDof, out int equationIndex)
                => _legacyToEquation.TryGetValue(nodeIndex * Dof + localDof, out equationIndex);
        }

        /// <summary>
        /// Per-model lookups computed once per solve: node Id → index in <c>Model.Nodes</c>, the node
        /// indices of every element, elements by Id and the joint of each element.
        /// </summary>
        internal sealed class ElementSolveCache
        {
            private readonly Dictionary<int, int> _nodeIndexById;

            internal ElementSolveCache(Dictionary<int, int> nodeIndexById, int[][] elementNodeIndices,
                Dictionary<int, ElementBase> elementsById, Dictionary<int, int> elementIndexById,
                Dictionary<int, Joint> jointsByElementId)
            {
                _nodeIndexById = nodeIndexById;
                ElementNodeIndices = elementNodeIndices;
                ElementsById = elementsById;
                ElementIndexById = elementIndexById;
                JointsByElementId = jointsByElementId;
            }

            /// <summary>Node indices of <c>Model.Elements[i]</c>, in the element's node order.</summary>
            internal int[][] ElementNodeIndices { get; }

            /// <summary>Elements by Id (first wins).</summary>
            internal Dictionary<int, ElementBase> ElementsById { get; }

            /// <summary>Position in <c>Model.Elements</c> of the element in <see cref="ElementsById"/>.</summary>
            internal Dictionary<int, int> ElementIndexById { get; }

            /// <summary>Joint of each element by element Id (first wins).</summary>
            internal Dictionary<int, Joint> JointsByElementId { get; }

            /// <summary>Position of the node in <c>Model.Nodes</c>, or −1 for an unknown id.</summary>
            public int GetNodeIndex(int nodeId)
                => _nodeIndexById.TryGetValue(nodeId, out int index) ? index : -1;
        }

        /// <summary>
        /// Maps the element/node loops of the following calls into the progress band
        /// [<paramref name="start"/>, <paramref name="start"/> + <paramref name="span"/>];
        /// a zero span keeps only the cancellation checks.
        /// </summary>
        internal void SetLoopProgress(SolveProgress progress, double start, double span)
        {
            _loopProgress = progress;
            _loopBandStart = start;
            _loopBandSpan = span;
        }

        private void ReportLoop(int index, int count)
        {
            if (_loopProgress == null || (index & LoopProgressMask) != 0)
                return;
            if (_loopBandSpan <= 0)
            {
                _loopProgress.ThrowIfCancelled();
                return;
            }
            _loopProgress.ReportStage(_loopBandStart, _loopBandSpan, count > 0 ? (double)index / count : 0d);
        }

        private void AddWarning(string warning)
        {
            if (!_warnings.Contains(warning))
                _warnings.Add(warning);
        }

        /// <summary>
        /// True when the model has tension/compression-only trusses or compression-only surface springs.
        /// </summary>
        public bool HasNonlinearState(Model model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            return model.Elements.OfType<StatusTrussElementBase>().Any()
                || (model.SurfaceSprings != null && model.SurfaceSprings.Any(s => s != null && s.CompressionOnly));
        }

        /// <summary>
        /// Makes every tension/compression-only truss and every surface-spring node active again.
        /// </summary>
        public void ResetNonlinearState(Model model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            foreach (var element in model.Elements.OfType<StatusTrussElementBase>())
                element.ResetStatus();
            if (model.SurfaceSprings == null || model.SurfaceSprings.Count == 0) return;
            var shellNodeCount = new Dictionary<int, int>();
            foreach (var shell in model.Elements.OfType<ShellElement>())
            {
                if (!shellNodeCount.ContainsKey(shell.Id))
                    shellNodeCount[shell.Id] = shell.NodeIds?.Count ?? 0;
            }
            foreach (var spring in model.SurfaceSprings)
            {
                if (spring == null) continue;
                spring.ResetActiveState(shellNodeCount.TryGetValue(spring.ElementId, out int count) ? count : 0);
            }
        }

        /// <summary>
        /// Builds the per-model lookups and computes every element's local axes and length.
        /// </summary>
        internal ElementSolveCache BuildElementSolveCache(Model model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            var nodes = model.Nodes;
            var nodeIndexById = new Dictionary<int, int>(nodes.Count);
            for (int i = 0; i < nodes.Count; i++)
            {
                if (!nodeIndexById.ContainsKey(nodes[i].Id))
                    nodeIndexById[nodes[i].Id] = i;
            }

            var elements = model.Elements;
            var elementNodeIndices = new int[elements.Count][];
            var elementsById = new Dictionary<int, ElementBase>(elements.Count);
            var elementIndexById = new Dictionary<int, int>(elements.Count);
            for (int e = 0; e < elements.Count; e++)
            {
                ReportLoop(e, elements.Count);
                var element = elements[e];
                if (element.NodeIds == null || element.NodeIds.Count == 0)
                    throw new ArgumentException($"Element Id={element.Id} has no node ids. Assemble the model before solving it.");
                var indices = new int[element.NodeIds.Count];
                for (int k = 0; k < indices.Length; k++)
                {
                    if (!nodeIndexById.TryGetValue(element.NodeIds[k], out indices[k]))
                        throw new ArgumentException($"Element Id={element.Id} refers to unknown node Id={element.NodeIds[k]}.");
                }
                elementNodeIndices[e] = indices;
                if (!elementsById.ContainsKey(element.Id))
                {
                    elementsById[element.Id] = element;
                    elementIndexById[element.Id] = e;
                }
                element.CalcLocalAxis(nodes);
            }

            var joints = new Dictionary<int, Joint>();
            foreach (var joint in model.Joints ?? new List<Joint>())
            {
                if (joint == null || joint.ElementId < 0) continue;
                if (joints.ContainsKey(joint.ElementId))
                    AddWarning($"Element Id={joint.ElementId} has more than one Joint; only the first is used.");
                else
                    joints[joint.ElementId] = joint;
            }

            return new ElementSolveCache(nodeIndexById, elementNodeIndices, elementsById, elementIndexById, joints);
        }

        /// <summary>
        /// Numbers, in legacy order, every node DOF that some element activates.
        /// </summary>
        internal GlobalDofMap BuildGlobalDofMap(Model model, ElementSolveCache cache)
        {
            var active = new bool[model.Nodes.Count * Dof];
            for (int e = 0; e < model.Elements.Count; e++)
            {
                var dofs = model.Elements[e].GetActiveNodeDofIndices();
                foreach (int nodeIndex in cache.ElementNodeIndices[e])
                    foreach (int d in dofs)
                        active[nodeIndex * Dof + d] = true;
            }

            var legacyToEquation = new Dictionary<int, int>();
            var equationToLegacy = new List<int>();
            for (int i = 0; i < active.Length; i++)
            {
                if (!active[i]) continue;
                legacyToEquation[i] = equationToLegacy.Count;
                equationToLegacy.Add(i);
            }
            return new GlobalDofMap(legacyToEquation, equationToLegacy.ToArray());
        }

        /// <summary>
        /// Element stiffness in global axes, over the element's active DOFs (joint releases condensed).
        /// </summary>
        private Matrix<double> GlobalElementStiffness(ElementBase element, List<Node> nodes, ElementSolveCache cache, out Matrix<double> transform)
        {
            var local = LocalElementStiffness(element, nodes, cache);
            transform = element.CalcTransformationMatrix(nodes);
            return transform * local * transform.Transpose();
        }

        /// <summary>Local element stiffness; a beam with a joint gets its releases condensed out.</summary>
        private Matrix<double> LocalElementStiffness(ElementBase element, List<Node> nodes, ElementSolveCache cache)
        {
            var local = element.CalcLocalStiffness(nodes);
            if (element is BeamElement beam && cache.JointsByElementId.TryGetValue(beam.Id, out var joint))
                local = ApplyJointStaticCondensation(local, joint, beam, _warnings);
            return local;
        }

        /// <summary>
        /// Assembles the element stiffness over all equations (no springs, no supports).
        /// </summary>
        internal CompressedColumnStorage<double> AssembleGlobalStiffness(Model model, GlobalDofMap map, ElementSolveCache cache)
        {
            int n = map.TotalEquationDof;
            var coo = new CoordinateStorage<double>(n, n, Math.Max(1, model.Elements.Count * 144));
            var nodes = model.Nodes;
            for (int e = 0; e < model.Elements.Count; e++)
            {
                ReportLoop(e, model.Elements.Count);
                var element = model.Elements[e];
                var kg = GlobalElementStiffness(element, nodes, cache, out _);
                var eq = ElementEquations(element, cache.ElementNodeIndices[e], map);
                for (int a = 0; a < eq.Length; a++)
                {
                    if (eq[a] < 0) continue;
                    for (int b = 0; b < eq.Length; b++)
                    {
                        if (eq[b] < 0) continue;
                        double v = kg[a, b];
                        if (v != 0.0) coo.At(eq[a], eq[b], v);
                    }
                }
            }
            var k = CompressedColumnStorage<double>.OfIndexed(coo);
            RecordDiagonalScale(k, map);
            return k;
        }

        private void RecordDiagonalScale(CompressedColumnStorage<double> k, GlobalDofMap map)
        {
            var diag = DynamicSystemAssembler.ExtractDiagonal(k);
            _maxTranslationalDiagonal = 0;
            _maxRotationalDiagonal = 0;
            for (int i = 0; i < diag.Length; i++)
            {
                if (map.EquationToLegacy[i] % Dof < 3)
                    _maxTranslationalDiagonal = Math.Max(_maxTranslationalDiagonal, Math.Abs(diag[i]));
                else
                    _maxRotationalDiagonal = Math.Max(_maxRotationalDiagonal, Math.Abs(diag[i]));
            }
        }

        /// <summary>Equation of each element-local DOF (−1 where that DOF has no equation).</summary>
        private static int[] ElementEquations(ElementBase element, int[] nodeIndices, GlobalDofMap map)
        {
            var dofs = element.GetActiveNodeDofIndices();
            var eq = new int[nodeIndices.Length * dofs.Count];
            for (int n = 0; n < nodeIndices.Length; n++)
                for (int k = 0; k < dofs.Count; k++)
                    eq[n * dofs.Count + k] = map.TryGetEquationIndex(nodeIndices[n], dofs[k], out int q) ? q : -1;
            return eq;
        }

        /// <summary>
        /// Returns <paramref name="memberK"/> plus the surface-spring nodal blocks (translations only).
        /// Nodes that a compression-only spring has switched off add nothing.
        /// </summary>
        internal CompressedColumnStorage<double> AddSurfaceSpringStiffness(CompressedColumnStorage<double> memberK,
            Model model, GlobalDofMap map, ElementSolveCache cache)
        {
            if (model.SurfaceSprings == null || model.SurfaceSprings.Count == 0)
                return memberK;
            int n = map.TotalEquationDof;
            var coo = new CoordinateStorage<double>(n, n, Math.Max(1, model.SurfaceSprings.Count * 36));
            bool any = false;
            foreach (var spring in model.SurfaceSprings)
            {
                if (!TryGetSpringHost(spring, cache, out var shell, out var frame, out var areas))
                    continue;
                for (int k = 0; k < frame.NodeCount; k++)
                {
                    int nodeIndex = cache.GetNodeIndex(shell.NodeIds[k]);
                    var block = SurfaceSpringCalculator.CalcNodalBlock(spring, frame, k, areas[k]);
                    for (int i = 0; i < 3; i++)
                    {
                        if (!map.TryGetEquationIndex(nodeIndex, i, out int ei)) continue;
                        for (int j = 0; j < 3; j++)
                        {
                            if (block[i, j] == 0.0 || !map.TryGetEquationIndex(nodeIndex, j, out int ej)) continue;
                            coo.At(ei, ej, block[i, j]);
                            any = true;
                        }
                    }
                }
            }
            if (!any) return memberK;
            return DynamicSystemAssembler.AddScaled(memberK, 1.0, CompressedColumnStorage<double>.OfIndexed(coo), 1.0);
        }

        /// <summary>Finds the shell that carries a surface spring; warns when there is none.</summary>
        private bool TryGetSpringHost(SurfaceSpring spring, ElementSolveCache cache,
            out ShellElement shell, out ShellLocalFrame frame, out double[] areas)
        {
            shell = null;
            frame = null;
            areas = null;
            if (spring == null) return false;
            if (!cache.ElementsById.TryGetValue(spring.ElementId, out var element) || element is not ShellElement host)
            {
                AddWarning($"{spring}: no shell element with Id={spring.ElementId}; the spring is ignored.");
                return false;
            }
            shell = host;
            frame = host.GetLocalFrame();
            areas = SurfaceSpringCalculator.CalcTributaryAreas(frame);
            return true;
        }

        /// <summary>
        /// Equations restrained by <see cref="SupportCondition.Fixed"/> supports, keyed by equation of
        /// <paramref name="map"/>; the value is the prescribed displacement (zero for supports).
        /// </summary>
        internal Dictionary<int, double> CollectFixedSupportDof(Model model, GlobalDofMap map, ElementSolveCache cache)
        {
            var result = new Dictionary<int, double>();
            foreach (var support in model.Supports ?? new List<Support>())
            {
                int nodeIndex = SupportNodeIndex(support, cache);
                if (nodeIndex < 0) continue;
                for (int d = 0; d < Dof; d++)
                {
                    if (support.Types[d] == SupportCondition.Fixed && map.TryGetEquationIndex(nodeIndex, d, out int eq))
                        result[eq] = 0.0;
                }
            }
            return result;
        }

        private int SupportNodeIndex(Support support, ElementSolveCache cache)
        {
            if (support == null) return -1;
            int nodeIndex = cache.GetNodeIndex(support.NodeId);
            if (nodeIndex < 0)
                AddWarning($"Support at node Id={support.NodeId} does not match any node; it is ignored.");
            return nodeIndex;
        }

        /// <summary>
        /// Nodal spring stiffness of <see cref="SupportCondition.Spring"/> supports on the free DOFs
        /// (length <paramref name="nf"/>, indexed by free index).
        /// </summary>
        internal double[] BuildSpringDiagonal(Model model, GlobalDofMap map, ElementSolveCache cache, int[] reducedIndex, int nf)
        {
            var diagonal = new double[nf];
            foreach (var support in model.Supports ?? new List<Support>())
            {
                int nodeIndex = SupportNodeIndex(support, cache);
                if (nodeIndex < 0) continue;
                for (int d = 0; d < Dof; d++)
                {
                    if (support.Types[d] != SupportCondition.Spring || !map.TryGetEquationIndex(nodeIndex, d, out int eq))
                        continue;
                    int r = reducedIndex[eq];
                    if (r >= 0) diagonal[r] += support.SpringStiffness[d];
                }
            }
            return diagonal;
        }

        /// <summary>Adds a small regularization to the rotational free DOFs (in place).</summary>
        internal void AddRotationalRegDiagonal(double[] diagonal, int[] freeDof, Model model, GlobalDofMap map)
            => AddRegDiagonal(diagonal, freeDof, map, rotational: true);

        /// <summary>Adds a small regularization to the translational free DOFs (in place).</summary>
        internal void AddTranslationalRegDiagonal(double[] diagonal, int[] freeDof, Model model, GlobalDofMap map)
            => AddRegDiagonal(diagonal, freeDof, map, rotational: false);

        private void AddRegDiagonal(double[] diagonal, int[] freeDof, GlobalDofMap map, bool rotational)
        {
            double scale = rotational ? _maxRotationalDiagonal : _maxTranslationalDiagonal;
            if (scale <= 0) scale = Math.Max(_maxRotationalDiagonal, _maxTranslationalDiagonal);
            double value = scale > 0 ? scale * RegularizationRatio : RegularizationRatio;
            for (int i = 0; i < freeDof.Length; i++)
            {
                bool isRotation = map.EquationToLegacy[freeDof[i]] % Dof >= 3;
                if (isRotation == rotational)
                    diagonal[i] += value;
            }
        }

        /// <summary>
        /// Keeps the rows and columns with <c>reducedIndex[i] ≥ 0</c>, renumbered to that index, and adds
        /// <paramref name="diagonal"/>.
        /// </summary>
        internal static CompressedColumnStorage<double> BuildReducedStiffness(CompressedColumnStorage<double> k,
            int[] reducedIndex, int nf, double[] diagonal)
        {
            var cp = k.ColumnPointers;
            var ri = k.RowIndices;
            var v = k.Values;
            var coo = new CoordinateStorage<double>(nf, nf, Math.Max(1, (v?.Length ?? 0) + nf));
            if (v != null && cp != null && ri != null)
            {
                for (int j = 0; j < k.ColumnCount; j++)
                {
                    int rj = reducedIndex[j];
                    if (rj < 0) continue;
                    for (int p = cp[j]; p < cp[j + 1]; p++)
                    {
                        int r = reducedIndex[ri[p]];
                        if (r >= 0 && v[p] != 0.0) coo.At(r, rj, v[p]);
                    }
                }
            }
            for (int i = 0; i < nf; i++)
            {
                if (diagonal != null && diagonal[i] != 0.0) coo.At(i, i, diagonal[i]);
            }
            return CompressedColumnStorage<double>.OfIndexed(coo);
        }

        /// <summary>Scatters an equation vector into a legacy vector (zeros where no equation exists).</summary>
        internal Vector<double> ExpandToLegacyDisplacements(Vector<double> equationVector, int legacyLength, GlobalDofMap map)
        {
            var legacy = Vector<double>.Build.Dense(legacyLength);
            for (int i = 0; i < map.TotalEquationDof; i++)
                legacy[map.EquationToLegacy[i]] = equationVector[i];
            return legacy;
        }

        /// <summary>
        /// Adds <paramref name="value"/> at (node, DOF); warns, naming <paramref name="label"/>, when that
        /// DOF has no equation.
        /// </summary>
        internal void AddNodalLoad(Vector<double> vector, GlobalDofMap map, int nodeIndex, int localDof, double value, string label)
        {
            if (value == 0.0) return;
            if (map.TryGetEquationIndex(nodeIndex, localDof, out int eq))
                vector[eq] += value;
            else
                AddWarning($"{label}: the DOF has no stiffness (no element connects it); the load is ignored.");
        }

        /// <summary>
        /// Load vector of one case in equation order: nodal loads plus the equivalent nodal forces of
        /// element, gravity, body-force, surface and floor loads. Prescribed displacements are not forces
        /// and are left out here.
        /// </summary>
        internal Vector<double> AssembleGlobalLoadForCase(Model model, List<Load> loads, GlobalDofMap map, ElementSolveCache cache)
        {
            var f = Vector<double>.Build.Dense(map.TotalEquationDof);
            var nodes = model.Nodes;
            foreach (var load in loads)
            {
                switch (load)
                {
                    case PointLoad pl:
                    {
                        int ni = cache.GetNodeIndex(pl.NodeId);
                        if (ni < 0) { AddWarning($"PointLoad at node Id={pl.NodeId} does not match any node; it is ignored."); break; }
                        string label = $"PointLoad(NodeId={pl.NodeId})";
                        double[] c = { pl.Force.X, pl.Force.Y, pl.Force.Z, pl.Moment.X, pl.Moment.Y, pl.Moment.Z };
                        for (int d = 0; d < Dof; d++) AddNodalLoad(f, map, ni, d, c[d], label);
                        break;
                    }
                    case ElementLoad el:
                        AddElementLoad(f, el, model, map, cache);
                        break;
                    case GravityLoad gl:
                        AddGravityLoad(f, gl, model, map, cache);
                        break;
                    case BodyForce bf:
                        AddBodyForce(f, bf, model, map, cache);
                        break;
                    case SurfaceLoad sl:
                    {
                        if (!cache.ElementsById.TryGetValue(sl.ElementId, out var e) || e is not ShellElement shell)
                        {
                            AddWarning($"{sl}: no shell element with Id={sl.ElementId}; the load is ignored.");
                            break;
                        }
                        var frame = shell.GetLocalFrame();
                        var forces = SurfaceLoadCalculator.CalcGlobalNodalForces(sl, shell, frame);
                        for (int k = 0; k < forces.Length; k++)
                            AddTranslation(f, map, cache.GetNodeIndex(shell.NodeIds[k]), forces[k].X, forces[k].Y, forces[k].Z, $"SurfaceLoad(ElementId={sl.ElementId})");
                        break;
                    }
                    case FloorLoad fl:
                    {
                        // Model assembly normally expands a floor load into element loads and marks it.
                        if (fl.IsExpanded) break;
                        foreach (var edgeLoad in FloorLoadDistributor.Distribute(fl, model.Elements, nodes, model.NodeTolerance, _warnings))
                            AddElementLoad(f, edgeLoad, model, map, cache);
                        break;
                    }
                }
            }
            return f;
        }

        private void AddTranslation(Vector<double> f, GlobalDofMap map, int nodeIndex, double fx, double fy, double fz, string label)
        {
            AddNodalLoad(f, map, nodeIndex, 0, fx, label);
            AddNodalLoad(f, map, nodeIndex, 1, fy, label);
            AddNodalLoad(f, map, nodeIndex, 2, fz, label);
        }

        /// <summary>
        /// Fills the local components of a global element load from the element's axes.
        /// </summary>
        private static void PrepareElementLoad(ElementLoad load, ElementBase element, List<Node> nodes)
        {
            if (!load.Local) load.TransformGlobalToLocal(element, nodes);
        }

        private void AddElementLoad(Vector<double> f, ElementLoad load, Model model, GlobalDofMap map, ElementSolveCache cache)
        {
            if (!cache.ElementsById.TryGetValue(load.ElementId, out var element) || element is not LineElement)
            {
                AddWarning($"{load}: no beam or truss element with Id={load.ElementId}; the load is ignored.");
                return;
            }
            var nodes = model.Nodes;
            PrepareElementLoad(load, element, nodes);
            var nodeIndices = cache.ElementNodeIndices[cache.ElementIndexById[element.Id]];
            string label = $"ElementLoad(ElementId={load.ElementId})";

            if (element is BeamElement beam)
            {
                cache.JointsByElementId.TryGetValue(beam.Id, out var joint);
                var local = EquivalentNodalForceCalculator.CalcLocalNodalForces(load, beam, nodes, joint);
                var global = beam.CalcTransformationMatrix(nodes) * local;
                for (int n = 0; n < 2; n++)
                    for (int d = 0; d < Dof; d++)
                        AddNodalLoad(f, map, nodeIndices[n], d, global[n * Dof + d], label);
                return;
            }

            // A truss carries the load as a simply supported member: each local component goes to the
            // two ends in proportion to the distance from the other end. Distributed moments need bending.
            if (load.MLocalStart.X != 0 || load.MLocalStart.Y != 0 || load.MLocalStart.Z != 0
                || load.MLocalEnd.X != 0 || load.MLocalEnd.Y != 0 || load.MLocalEnd.Z != 0)
                AddWarning($"{label}: a truss element carries no distributed moment; the moment is ignored.");
            double length = element.Length;
            var localForces = Vector<double>.Build.Dense(6);
            for (int c = 0; c < 3; c++)
            {
                var component = new ElementLoad(load.ElementId,
                    new Geometry.Vector3(Component(load.QLocalStart, c), 0, 0), new Geometry.Vector3(Component(load.QLocalEnd, c), 0, 0),
                    new Geometry.Vector3(0, 0, 0), new Geometry.Vector3(0, 0, 0), load.OffsetStart, load.OffsetEnd, true);
                EquivalentNodalForceCalculator.CalcAxialNodalForces(component, length, out double f1, out double f2);
                localForces[c] = f1;
                localForces[3 + c] = f2;
            }
            var globalForces = element.CalcTransformationMatrix(nodes) * localForces;
            for (int n = 0; n < 2; n++)
                AddTranslation(f, map, nodeIndices[n], globalForces[3 * n], globalForces[3 * n + 1], globalForces[3 * n + 2], label);
        }

        private static double Component(Geometry.Vector3 v, int c) => c == 0 ? v.X : c == 1 ? v.Y : v.Z;

        /// <summary>
        /// Self-weight: beams through their equivalent element load (as the stress recovery does),
        /// trusses lumped half to each end, shells spread by the face's shape-function weights.
        /// </summary>
        private void AddGravityLoad(Vector<double> f, GravityLoad load, Model model, GlobalDofMap map, ElementSolveCache cache)
        {
            var nodes = model.Nodes;
            var g = load.GetGravityAcceleration();
            for (int e = 0; e < model.Elements.Count; e++)
            {
                var element = model.Elements[e];
                var nodeIndices = cache.ElementNodeIndices[e];
                if (element is BeamElement beam)
                {
                    var equivalent = load.ToEquivalentElementLoad(beam, nodes);
                    if (equivalent != null)
                        AddElementLoad(f, equivalent, model, map, cache);
                }
                else if (element is TrussElement truss)
                {
                    double density = truss.Material?.Density ?? 0;
                    double area = (truss.CrossSection as CrossSection_Beam)?.A ?? 0;
                    double half = 0.5 * density * area * truss.Length * 1e-3;
                    if (half <= 0) continue;
                    foreach (int ni in nodeIndices)
                        AddTranslation(f, map, ni, half * g.X, half * g.Y, half * g.Z, $"GravityLoad on element Id={truss.Id}");
                }
                else if (element is ShellElement shell)
                {
                    double density = shell.Material?.Density ?? 0;
                    double t = (shell.CrossSection as CrossSection_Shell)?.Thickness ?? 0;
                    if (density <= 0 || t <= 0) continue;
                    var frame = shell.GetLocalFrame();
                    var w = ShellTributaryArea.CalcShapeFunctionWeights(frame);
                    for (int k = 0; k < nodeIndices.Length; k++)
                    {
                        double m = density * t * frame.TrueArea * w[k] * 1e-3;
                        AddTranslation(f, map, nodeIndices[k], m * g.X, m * g.Y, m * g.Z, $"GravityLoad on element Id={shell.Id}");
                    }
                }
            }
        }

        /// <summary>
        /// Uniform acceleration on the lumped translational masses: nodal masses (UseNMass), line-element
        /// masses (UseLMass) and shell masses (UseSMass), limited to NodeList when it is not empty.
        /// Lumped masses are used whatever UseGMass says.
        /// </summary>
        private void AddBodyForce(Vector<double> f, BodyForce load, Model model, GlobalDofMap map, ElementSolveCache cache)
        {
            int count = model.Nodes.Count;
            var mass = new double[3][] { new double[count], new double[count], new double[count] };
            if (load.UseLMass || load.UseSMass)
            {
                var elementMass = Common.ModelMassCalculator.ElementTranslationalMassKg(model, cache);
                for (int e = 0; e < model.Elements.Count; e++)
                {
                    bool line = model.Elements[e] is LineElement;
                    if ((line && !load.UseLMass) || (!line && !load.UseSMass)) continue;
                    var indices = cache.ElementNodeIndices[e];
                    for (int k = 0; k < indices.Length; k++)
                        for (int d = 0; d < 3; d++)
                            mass[d][indices[k]] += elementMass[e][k];
                }
            }
            if (load.UseNMass)
            {
                foreach (var nm in model.Loads.OfType<NodalMass>())
                {
                    int ni = cache.GetNodeIndex(nm.NodeId);
                    if (ni < 0) continue;
                    for (int d = 0; d < 3; d++)
                        mass[d][ni] += nm.GetMassForDof(d);
                }
            }
            var selected = load.NodeList != null && load.NodeList.Count > 0 ? new HashSet<int>(load.NodeList) : null;
            var a = load.GetGravityAcceleration();
            for (int i = 0; i < count; i++)
            {
                if (selected != null && !selected.Contains(model.Nodes[i].Id)) continue;
                // kg·mm/s² → N
                AddTranslation(f, map, i, mass[0][i] * a.X * 1e-3, mass[1][i] * a.Y * 1e-3, mass[2][i] * a.Z * 1e-3,
                    $"BodyForce at node Id={model.Nodes[i].Id}");
            }
        }

        /// <summary>
        /// Condenses the released DOFs of a 12×12 local beam stiffness through the joint springs.
        /// </summary>
        /// <remarks>
        /// Each released DOF c becomes an internal element-end DOF joined to the node by a spring k_c
        /// (k ≤ 0 is taken as 1e-5, as the fixed-end forces do). With Kaa = K_rr + diag(k) and Krc the
        /// coupling of all 12 node DOFs to the internal ones, the condensed stiffness is
        /// K* = K_uu − Krc·Kaa⁻¹·Krcᵀ, where K_uu keeps the rigid rows/columns of K and k_c on each
        /// released diagonal. This matches EquivalentNodalForceCalculator's condensed fixed-end forces.
        /// </remarks>
        internal static Matrix<double> ApplyJointStaticCondensation(Matrix<double> localStiffness, Joint joint,
            BeamElement element, List<string>? warnings)
        {
            if (joint == null || (joint.IsStartRigid() && joint.IsEndRigid()))
                return localStiffness;

            var released = new List<int>();
            for (int i = 0; i < 12; i++)
                if (!joint.IsFixed[i]) released.Add(i);
            if (released.Count == 0) return localStiffness;

            int nRel = released.Count;
            var kaa = Matrix<double>.Build.Dense(nRel, nRel);
            var krc = Matrix<double>.Build.Dense(12, nRel);
            var kuu = Matrix<double>.Build.Dense(12, 12);
            for (int i = 0; i < 12; i++)
                for (int j = 0; j < 12; j++)
                    if (joint.IsFixed[i] && joint.IsFixed[j]) kuu[i, j] = localStiffness[i, j];

            for (int a = 0; a < nRel; a++)
            {
                int c = released[a];
                double k = joint.GetSpringStiffness(c);
                if (k <= 0) k = 1e-5;
                for (int b = 0; b < nRel; b++)
                    kaa[a, b] = localStiffness[c, released[b]];
                kaa[a, a] += k;
                for (int row = 0; row < 12; row++)
                    krc[row, a] = joint.IsFixed[row] ? localStiffness[row, c] : 0.0;
                krc[c, a] = -k;
                kuu[c, c] = k;
            }

            var condensed = kuu - krc * kaa.Inverse() * krc.Transpose();
            for (int i = 0; i < 12; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    if (double.IsNaN(condensed[i, j]) || double.IsInfinity(condensed[i, j]))
                    {
                        warnings?.Add($"BeamElement(Id={element?.Id}): joint condensation failed; the joint is ignored.");
                        return localStiffness;
                    }
                }
            }
            // Symmetrize against round-off so the assembled matrix stays exactly symmetric.
            return 0.5 * (condensed + condensed.Transpose());
        }

        /// <summary>
        /// One ElementStress per beam and truss element, in <c>Model.Elements</c> order, from a legacy
        /// displacement vector and the loads acting on the elements.
        /// </summary>
        internal List<ElementStress> CalcElementStresses(Model model, Vector<double> legacyDisplacements, List<Load> loads, ElementSolveCache cache)
        {
            var nodes = model.Nodes;
            foreach (var load in loads.OfType<ElementLoad>())
            {
                if (cache.ElementsById.TryGetValue(load.ElementId, out var target) && target is LineElement)
                    PrepareElementLoad(load, target, nodes);
            }

            var stresses = new List<ElementStress>();
            for (int e = 0; e < model.Elements.Count; e++)
            {
                ReportLoop(e, model.Elements.Count);
                var element = model.Elements[e];
                if (element is not LineElement) continue;
                var indices = cache.ElementNodeIndices[e];
                var dofs = element.GetActiveNodeDofIndices();
                var uGlobal = Vector<double>.Build.Dense(indices.Length * dofs.Count);
                for (int n = 0; n < indices.Length; n++)
                    for (int k = 0; k < dofs.Count; k++)
                        uGlobal[n * dofs.Count + k] = legacyDisplacements[indices[n] * Dof + dofs[k]];
                var uLocal = element.CalcTransformationMatrix(nodes).Transpose() * uGlobal;
                var kLocal = LocalElementStiffness(element, nodes, cache);

                if (element is BeamElement beam)
                {
                    cache.JointsByElementId.TryGetValue(beam.Id, out var joint);
                    stresses.Add(ElementStressCalculator.BuildElementStress(beam, kLocal, uLocal, loads, nodes, joint));
                }
                else if (element is TrussElement truss)
                {
                    stresses.Add(ElementStressCalculator.BuildTrussElementStress(truss, kLocal, uLocal, loads, nodes));
                }
            }
            return stresses;
        }

        /// <summary>
        /// Stress resultants of every shell element from a legacy displacement vector.
        /// </summary>
        internal List<ShellStress> CalcShellStresses(Model model, Vector<double> legacyDisplacements, ElementSolveCache cache)
        {
            var nodes = model.Nodes;
            var result = new List<ShellStress>();
            for (int e = 0; e < model.Elements.Count; e++)
            {
                ReportLoop(e, model.Elements.Count);
                if (model.Elements[e] is not ShellElement shell) continue;
                var indices = cache.ElementNodeIndices[e];
                var uGlobal = Vector<double>.Build.Dense(indices.Length * Dof);
                for (int n = 0; n < indices.Length; n++)
                    for (int d = 0; d < Dof; d++)
                        uGlobal[n * Dof + d] = legacyDisplacements[indices[n] * Dof + d];
                var uLocal = shell.CalcTransformationMatrix(nodes).Transpose() * uGlobal;
                result.Add(ShellStressRecovery.Compute(shell, shell.GetLocalFrame(), uLocal));
            }
            return result;
        }
    }
}
