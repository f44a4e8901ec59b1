/*
 * Linear static analysis of a model, one solve per load case. LoadCaseGroups gives the cases
 * (activated combinations become cases of their own, rejected ones become warnings). For each case
 * the solver assembles K and f, reduces them under the rigid-diaphragm transform, removes fixed
 * supports and prescribed displacements, adds nodal springs, and factorizes with a sparse Cholesky.
 * Tension/compression-only trusses and compression-only surface springs are updated from the
 * displacements and the case is solved again until no status changes. Each case gets a Result
 * with displacements, support reactions, beam/truss and shell stresses and surface-spring
 * reactions. The input model's nonlinear states are restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CSparse.Double.Factorization;
using CSparse.Storage;
using MathNet.Numerics.LinearAlgebra;
using FEMur.Elements;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Results;
using FEMur.Supports;

namespace FEMur.Solver
{
    /// <summary>
    /// Linear static solver. Also the shared assembly toolbox of the dynamic solvers.
    /// </summary>
    public sealed partial class LinearStaticSolver
    {
        /// <summary>Limit of the status iterations of tension/compression-only members and springs.</summary>
        private const int MaxStatusIterations = 50;

        private readonly List<string> _warnings = new List<string>();

        /// <summary>Non-fatal warnings of the last solve or assembly call.</summary>
        public IReadOnlyList<string> Warnings => _warnings;

        /// <summary>Optional progress reporter (0 to 1); the caller marshals it to its UI thread.</summary>
        public IProgress<double>? Progress { get; set; }

        /// <summary>Optional cancellation token; a cancelled solve throws <see cref="OperationCanceledException"/>.</summary>
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        /// <summary>
        /// Solves every load case of <paramref name="model"/> (combinations included).
        /// </summary>
        /// <exception cref="InvalidOperationException">The model has no static load case.</exception>
        public SolveOutcome Solve(Model model)
        {
            _warnings.Clear();
            if (model == null) throw new ArgumentNullException(nameof(model));

            var progress = new SolveProgress(Progress, CancellationToken);
            var groups = LoadCaseGroups.Build(model.Loads);
            foreach (var rejected in groups.Rejected)
                AddWarning(DescribeRejection(rejected));
            if (groups.CaseNames.Count == 0)
                throw new InvalidOperationException("Static analysis failed: the model has no static load case. Add a load.");

            var snapshot = NonlinearStateSnapshot.Capture(model);
            try
            {
                progress.Report(0.0);
                SetLoopProgress(progress, 0.0, 0.05);
                var cache = BuildElementSolveCache(model);
                var dofMap = BuildGlobalDofMap(model, cache);
                SetLoopProgress(progress, 0.0, 0.0);
                var transform = RigidDiaphragmTransform.TryBuild(model, dofMap, cache, _warnings);
                var workMap = transform?.BuildWorkDofMap(dofMap) ?? dofMap;
                bool nonlinear = HasNonlinearState(model);

                var results = new Dictionary<string, Result>();
                double perCase = 0.95 / groups.CaseNames.Count;
                for (int c = 0; c < groups.CaseNames.Count; c++)
                {
                    string name = groups.CaseNames[c];
                    double bandStart = 0.05 + perCase * c;
                    var result = SolveCase(model, name, groups.Groups[name], cache, dofMap, transform, workMap,
                        nonlinear, progress, bandStart, perCase);
                    result.IsCombinationCase = groups.CombinationCaseNames.Contains(name);
                    results[name] = result;
                }

                progress.Complete();
                return new SolveOutcome(results, _warnings.ToList());
            }
            finally
            {
                snapshot.Restore();
                SetLoopProgress(null, 0, 0);
            }
        }

        private static string DescribeRejection(RejectedCombination rejected)
        {
            string name = rejected.Combination.ToString();
            switch (rejected.Reason)
            {
                case CombinationRejectionReason.TooFewCases:
                    return $"LoadCombination '{name}' was skipped: it needs at least two different load cases.";
                case CombinationRejectionReason.MissingCases:
                    return $"LoadCombination '{name}' was skipped: load case(s) {string.Join(", ", rejected.MissingCaseNames)} not found.";
                default:
                    return $"LoadCombination '{name}' was skipped: the case name '{rejected.Combination.CombinedCaseName}' is already used.";
            }
        }

        /// <summary>
        /// Solves one case, iterating the status of nonlinear members and springs to a consistent state.
        /// </summary>
        private Result SolveCase(Model model, string caseName, List<Load> loads, ElementSolveCache cache,
            GlobalDofMap dofMap, RigidDiaphragmTransform? transform, GlobalDofMap workMap, bool nonlinear,
            SolveProgress progress, double bandStart, double bandSpan)
        {
            int legacyLength = model.Nodes.Count * Dof;
            if (nonlinear) ResetNonlinearState(model);

            SetLoopProgress(progress, 0, 0);
            var force = AssembleGlobalLoadForCase(model, loads, dofMap, cache);
            var prescribed = CollectPrescribedDisplacements(model, loads, workMap, cache);

            CompressedColumnStorage<double> memberK = null;
            double[] uEq = null;
            Vector<double> legacy = null;
            for (int iteration = 0; ; iteration++)
            {
                progress.ReportAsymptotic(bandStart, bandSpan * 0.8, iteration);
                memberK = AssembleGlobalStiffness(model, dofMap, cache);
                var spaceK = AddSurfaceSpringStiffness(memberK, model, dofMap, cache);
                uEq = SolveLinear(model, spaceK, force.ToArray(), transform, workMap, cache, prescribed, caseName);
                legacy = ExpandToLegacyDisplacements(Vector<double>.Build.DenseOfArray(uEq), legacyLength, dofMap);

                if (!nonlinear || !UpdateNonlinearState(model, legacy, cache))
                    break;
                if (iteration + 1 >= MaxStatusIterations)
                {
                    AddWarning($"Load case '{caseName}': tension/compression-only members or springs did not reach a consistent state within {MaxStatusIterations} iterations; the last state is reported.");
                    break;
                }
            }

            progress.ReportStage(bandStart, bandSpan, 0.8);
            SetLoopProgress(progress, bandStart + bandSpan * 0.8, bandSpan * 0.2);
            var result = new Result
            {
                LoadCaseName = caseName,
                Loads = new List<Load>(loads),
                ReactionForces = CalcReactions(model, memberK, uEq, force, dofMap, workMap, cache, prescribed),
                ElementStresses = CalcElementStresses(model, legacy, loads, cache),
                ShellStresses = CalcShellStresses(model, legacy, cache),
                SurfaceSpringReactions = CalcSurfaceSpringReactions(model, legacy, cache),
            };
            result.SetDisplacements(legacy, model.Nodes.Select(n => n.Id).ToArray());
            SetLoopProgress(progress, 0, 0);
            return result;
        }

        /// <summary>
        /// Prescribed displacements of the case's <see cref="PointDisplacement"/>s, keyed by equation of the
        /// work map. A non-zero component counts as prescribed.
        /// </summary>
        private Dictionary<int, double> CollectPrescribedDisplacements(Model model, List<Load> loads, GlobalDofMap workMap, ElementSolveCache cache)
        {
            var prescribed = new Dictionary<int, double>();
            foreach (var pd in loads.OfType<PointDisplacement>())
            {
                int ni = cache.GetNodeIndex(pd.NodeId);
                if (ni < 0)
                {
                    AddWarning($"PointDisplacement at node Id={pd.NodeId} does not match any node; it is ignored.");
                    continue;
                }
                double[] values = { pd.Displacement.X, pd.Displacement.Y, pd.Displacement.Z, pd.Rotation.X, pd.Rotation.Y, pd.Rotation.Z };
                for (int d = 0; d < Dof; d++)
                {
                    if (Math.Abs(values[d]) <= 1e-12) continue;
                    if (workMap.TryGetEquationIndex(ni, d, out int eq))
                        prescribed[eq] = prescribed.TryGetValue(eq, out double v) ? v + values[d] : values[d];
                    else
                        AddWarning($"PointDisplacement(NodeId={pd.NodeId}): DOF {d} has no stiffness; the prescribed value is ignored.");
                }
            }
            return prescribed;
        }

        /// <summary>
        /// Solves K·u = f with fixed supports and prescribed displacements; returns u in equation space.
        /// </summary>
        private double[] SolveLinear(Model model, CompressedColumnStorage<double> k, double[] f,
            RigidDiaphragmTransform? transform, GlobalDofMap workMap, ElementSolveCache cache,
            Dictionary<int, double> prescribed, string caseName)
        {
            var workK = transform != null ? transform.ReduceStiffness(k) : k;
            var workF = transform != null ? transform.ReduceLoad(f) : f;
            int n = workMap.TotalEquationDof;

            var known = CollectFixedSupportDof(model, workMap, cache);
            foreach (var kv in prescribed) known[kv.Key] = kv.Value;

            var reducedIndex = new int[n];
            int nf = 0;
            for (int i = 0; i < n; i++)
                reducedIndex[i] = known.ContainsKey(i) ? -1 : nf++;
            var freeDof = new int[nf];
            for (int i = 0; i < n; i++)
                if (reducedIndex[i] >= 0) freeDof[reducedIndex[i]] = i;

            var u = new double[n];
            foreach (var kv in known) u[kv.Key] = kv.Value;
            if (nf > 0)
            {
                // Right-hand side: f_free − K_free,known · u_known.
                var ku = new double[n];
                if (prescribed.Count > 0 && workK.Values != null) workK.Multiply(u, ku);
                var rhs = new double[nf];
                for (int r = 0; r < nf; r++) rhs[r] = workF[freeDof[r]] - ku[freeDof[r]];

                var diagonal = BuildSpringDiagonal(model, workMap, cache, reducedIndex, nf);
                var chol = Factorize(workK, reducedIndex, nf, diagonal, freeDof, model, workMap, caseName);
                var x = new double[nf];
                chol.Solve(rhs, x);
                for (int r = 0; r < nf; r++) u[freeDof[r]] = x[r];
            }
            return transform != null ? transform.Expand(u) : u;
        }

        private SparseCholesky Factorize(CompressedColumnStorage<double> k, int[] reducedIndex, int nf, double[] diagonal,
            int[] freeDof, Model model, GlobalDofMap workMap, string caseName)
        {
            _loopProgress?.ThrowIfCancelled();
            try
            {
                return SparseCholesky.Create(BuildReducedStiffness(k, reducedIndex, nf, diagonal), CSparse.ColumnOrdering.MinimumDegreeAtPlusA);
            }
            catch (Exception ex) when (ex.GetType() == typeof(Exception) || ex is ArgumentNullException)
            {
                // CSparse throws a plain Exception for a zero or negative pivot: a mechanism or unsupported motion.
                // A reduced matrix with no entry at all (e.g. every tension/compression-only truss inactive) has no
                // row indices, which CSparse rejects with ArgumentNullException; it is as singular.
            }

            var boosted = (double[])diagonal.Clone();
            AddRotationalRegDiagonal(boosted, freeDof, model, workMap);
            AddTranslationalRegDiagonal(boosted, freeDof, model, workMap);
            try
            {
                var chol = SparseCholesky.Create(BuildReducedStiffness(k, reducedIndex, nf, boosted), CSparse.ColumnOrdering.MinimumDegreeAtPlusA);
                AddWarning($"Load case '{caseName}': stiffness matrix was singular or not positive definite; automatic regularization was applied. Check supports and element connectivity (mechanism or unconstrained rigid-body motion).");
                return chol;
            }
            catch (Exception ex) when (ex.GetType() == typeof(Exception))
            {
                throw new InvalidOperationException(
                    $"Static analysis failed in load case '{caseName}': stiffness matrix remains singular after regularization. Check supports and element connectivity.");
            }
        }

        /// <summary>
        /// Updates tension/compression-only trusses from their elongation and compression-only spring
        /// nodes from their normal displacement (active while pressed, i.e. negative). True if any changed.
        /// </summary>
        private bool UpdateNonlinearState(Model model, Vector<double> legacy, ElementSolveCache cache)
        {
            bool changed = false;
            for (int e = 0; e < model.Elements.Count; e++)
            {
                if (model.Elements[e] is not StatusTrussElementBase status) continue;
                var indices = cache.ElementNodeIndices[e];
                changed |= status.UpdateStatus(status.ComputeElongation(indices[0], indices[1], legacy));
            }

            foreach (var spring in model.SurfaceSprings ?? new List<SurfaceSpring>())
            {
                if (spring == null || !spring.CompressionOnly) continue;
                if (!cache.ElementsById.TryGetValue(spring.ElementId, out var element) || element is not ShellElement shell)
                    continue;
                var frame = shell.GetLocalFrame();
                for (int k = 0; k < frame.NodeCount; k++)
                {
                    int ni = cache.GetNodeIndex(shell.NodeIds[k]);
                    double normal = SurfaceSpringCalculator.CalcNormalDisplacement(frame,
                        legacy[ni * Dof], legacy[ni * Dof + 1], legacy[ni * Dof + 2]);
                    changed |= spring.SetNodeActive(k, normal < 0.0);
                }
            }
            return changed;
        }

        /// <summary>
        /// Reactions at supported nodes and at nodes with prescribed displacements: K·u − f on fixed and
        /// prescribed DOFs (K without springs), −k·u on spring DOFs, zero elsewhere.
        /// </summary>
        private List<ReactionForce> CalcReactions(Model model, CompressedColumnStorage<double> memberK, double[] uEq,
            Vector<double> force, GlobalDofMap dofMap, GlobalDofMap workMap, ElementSolveCache cache,
            Dictionary<int, double> prescribed)
        {
            var ku = new double[dofMap.TotalEquationDof];
            if (memberK.Values != null) memberK.Multiply(uEq, ku);

            var prescribedLegacy = new HashSet<int>(prescribed.Keys.Select(eq => workMap.EquationToLegacy[eq]));
            var reactions = new List<ReactionForce>();
            var done = new HashSet<int>();

            void Add(int nodeIndex, Support? support)
            {
                var r = new double[Dof];
                for (int d = 0; d < Dof; d++)
                {
                    if (!dofMap.TryGetEquationIndex(nodeIndex, d, out int eq)) continue;
                    var condition = support?.Types[d] ?? SupportCondition.Free;
                    if (condition == SupportCondition.Fixed || prescribedLegacy.Contains(nodeIndex * Dof + d))
                        r[d] = ku[eq] - force[eq];
                    else if (condition == SupportCondition.Spring)
                        r[d] = -support.SpringStiffness[d] * uEq[eq];
                }
                reactions.Add(new ReactionForce(model.Nodes[nodeIndex].Id, r[0], r[1], r[2], r[3], r[4], r[5]));
            }

            foreach (var support in model.Supports ?? new List<Support>())
            {
                int ni = support == null ? -1 : cache.GetNodeIndex(support.NodeId);
                if (ni < 0 || !done.Add(ni)) continue;
                Add(ni, support);
            }
            foreach (int legacyIndex in prescribedLegacy.OrderBy(i => i))
            {
                int ni = legacyIndex / Dof;
                if (done.Add(ni)) Add(ni, null);
            }
            return reactions;
        }

        /// <summary>
        /// Surface-spring reactions per spring node: F = −K_block·u (force on the structure) and the
        /// normal pressure F·ez / A_trib, positive when the spring pushes back on a pressed node.
        /// </summary>
        private List<SurfaceSpringReaction> CalcSurfaceSpringReactions(Model model, Vector<double> legacy, ElementSolveCache cache)
        {
            var result = new List<SurfaceSpringReaction>();
            foreach (var spring in model.SurfaceSprings ?? new List<SurfaceSpring>())
            {
                if (!TryGetSpringHost(spring, cache, out var shell, out var frame, out var areas))
                    continue;
                for (int k = 0; k < frame.NodeCount; k++)
                {
                    int ni = cache.GetNodeIndex(shell.NodeIds[k]);
                    var block = SurfaceSpringCalculator.CalcNodalBlock(spring, frame, k, areas[k]);
                    var reaction = new double[3];
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++)
                            reaction[i] -= block[i, j] * legacy[ni * Dof + j];
                    double normal = frame.Ez[0] * reaction[0] + frame.Ez[1] * reaction[1] + frame.Ez[2] * reaction[2];
                    result.Add(new SurfaceSpringReaction
                    {
                        ElementId = shell.Id,
                        NodeId = shell.NodeIds[k],
                        TributaryArea = areas[k],
                        Fx = reaction[0],
                        Fy = reaction[1],
                        Fz = reaction[2],
                        NormalPressure = areas[k] > 0 ? normal / areas[k] : 0.0,
                        IsInContact = spring.IsNodeActive(k),
                    });
                }
            }
            return result;
        }
    }
}
