using System;
using System.Collections.Generic;
using System.Linq;
using CSparse.Storage;
using FEMur.Constraints;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Supports;

namespace FEMur.Solver
{
    /// <summary>
    /// Multi-point constraint (MPC) reduction of rigid diaphragm constraints.
    ///
    /// For each <see cref="RigidDiaphragm"/> in the model, the slave nodes' in-plane DOFs (UX, UY, RZ) are
    /// expressed as rigid-body modes of a single master node.  Out-of-plane DOFs (UZ, RX, RY) are left free
    /// so that shell elements can still bend.
    ///
    /// Implementation approach: the reduced stiffness K_reduced = L^T K_full L and reduced force
    /// f_reduced = L^T f_full are computed directly from the sparse row lists of L, visiting only the
    /// nonzero entries of K, so no dense transformation matrix is materialised.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Constraint equations (slave node mapped to master node):
    /// </para>
    /// <code>
    ///   u_s.UX = u_m.UX − (y_s − y_m)·u_m.RZ        [XY-plane rigid diaphragm]
    ///   u_s.UY = u_m.UY + (x_s − x_m)·u_m.RZ
    ///   u_s.RZ = u_m.RZ
    ///   UZ, RX, RY = free                            [allowed to participate in bending in shells]
    /// </code>
    /// <para>
    /// All other DOFs (on non-diaphragm nodes or non-constrained DOFs of diaphragm nodes) pass through
    /// with coefficient 1 unchanged.
    /// </para>
    /// </remarks>
    internal sealed class RigidDiaphragmTransform
    {
        private const int UX = 0, UY = 1, RZ = 5;

        /// <summary>Equation index → reduced index (&gt;= 0) or −1 (eliminated dependent DOF).</summary>
        private readonly int[]  _fullToReduced;

        /// <summary>Reduced index → full equation index.</summary>
        private readonly int[]  _reducedToFull;

        /// <summary>
        /// For each full DOF index, list of (reducedIndex, coefficient) pairs such that
        /// u_full[fullDoF] = Σ coeff * u_reduced[reducedIndex].
        /// For independent dofs this is a single entry with coeff = 1.
        /// For dependent in-plane slave dofs this may have 1 or 2 entries.
        /// </summary>
        private readonly List<(int ReducedIdx, double Coeff)>[] _rows;

        public int FullDof { get; }
        public int ReducedDof { get; }

        private RigidDiaphragmTransform(int fullDof, int reducedDof, int[] fullToReduced,
                                        int[] reducedToFull, List<(int, double)>[] rows)
        {
            FullDof       = fullDof;
            ReducedDof    = reducedDof;
            _fullToReduced = fullToReduced;
            _reducedToFull = reducedToFull;
            _rows          = rows;
        }

        /// <summary>
        /// Builds a transform from the model's rigid diaphragm constraints.
        /// Returns null when no diaphragms are present (no reduction needed).
        /// </summary>
        public static RigidDiaphragmTransform TryBuild(Model model,
                                                       LinearStaticSolver.GlobalDofMap dofMap,
                                                       LinearStaticSolver.ElementSolveCache cache,
                                                       List<string> warnings)
        {
            if (model.RigidDiaphragms == null || model.RigidDiaphragms.Count == 0) return null;

            int N = dofMap.TotalEquationDof;

            // ------------------------------------------------------------------
            // Step 1: Identify slave DOFs.
            // A slave DOF is an in-plane DOF (UX/UY/RZ) on a node that participates
            // in a valid diaphragm.  The master is the first node in the
            // diaphragm's node list with all in-plane DOFs active.
            //
            // assignedNodes: node indices already assigned to a diaphragm; a node
            // joins at most one diaphragm.
            // ------------------------------------------------------------------
            var assignedNodes = new HashSet<int>();
            var diaphragmNodes = new List<int>();  // nodeIdx of all diaphragm node members (for validation)

            // slaveRelations: maps slave equation index → its dependent linear combination of master equations.
            var slaveRelations = new Dictionary<int, List<(int MasterEqIdx, double Coeff)>>();

            foreach (var dia in model.RigidDiaphragms)
            {
                if (dia?.NodeIds == null) continue;

                // Collect all unique node indices for this diaphragm.
                var nodeIndices = new List<int>();
                foreach (int nid in dia.NodeIds)
                {
                    int ni = cache.GetNodeIndex(nid);
                    if (ni >= 0 && !assignedNodes.Contains(ni) && !nodeIndices.Contains(ni))
                        nodeIndices.Add(ni);
                }

                if (nodeIndices.Count < 2)
                {
                    warnings?.Add($"RigidDiaphragm Id={dia.Id}: fewer than 2 assignable nodes; skipped.");
                    continue;
                }

                // Master = first node that has all three in-plane DOFs active.
                int masterNodeIdx = -1;
                foreach (int ni in nodeIndices)
                {
                    if (dofMap.TryGetEquationIndex(ni, UX, out _) &&
                        dofMap.TryGetEquationIndex(ni, UY, out _) &&
                        dofMap.TryGetEquationIndex(ni, RZ, out _))
                    {
                        masterNodeIdx = ni;
                        break;
                    }
                }

                if (masterNodeIdx < 0)
                {
                    warnings?.Add($"RigidDiaphragm Id={dia.Id}: no node has active in-plane DOFs (UX/UY/RZ); skipped.");
                    continue;
                }

                dofMap.TryGetEquationIndex(masterNodeIdx, UX, out int mUX);
                dofMap.TryGetEquationIndex(masterNodeIdx, UY, out int mUY);
                dofMap.TryGetEquationIndex(masterNodeIdx, RZ, out int mRZ);

                double mx = model.Nodes[masterNodeIdx].Position.X;
                double my = model.Nodes[masterNodeIdx].Position.Y;

                foreach (int ni in nodeIndices)
                {
                    assignedNodes.Add(ni);
                    diaphragmNodes.Add(ni);

                    if (ni == masterNodeIdx) continue;

                    double sx = model.Nodes[ni].Position.X;
                    double sy = model.Nodes[ni].Position.Y;

                    // Slave UX: u_s.UX = u_m.UX − (y_s − y_m)*u_m.RZ
                    if (dofMap.TryGetEquationIndex(ni, UX, out int sUX))
                        slaveRelations[sUX] = new List<(int, double)>
                        {
                            (mUX, 1.0),
                            (mRZ, -(sy - my))
                        };

                    // Slave UY: u_s.UY = u_m.UY + (x_s − x_m)*u_m.RZ
                    if (dofMap.TryGetEquationIndex(ni, UY, out int sUY))
                        slaveRelations[sUY] = new List<(int, double)>
                        {
                            (mUY, 1.0),
                            (mRZ, +(sx - mx))
                        };

                    // Slave RZ: u_s.RZ = u_m.RZ
                    if (dofMap.TryGetEquationIndex(ni, RZ, out int sRZ))
                        slaveRelations[sRZ] = new List<(int, double)>
                        {
                            (mRZ, 1.0)
                        };
                }
            }

            if (slaveRelations.Count == 0) return null;

            // ------------------------------------------------------------------
            // Step 2: Validate that no in-plane support or load is applied to
            // a rigid-diaphragm node's in-plane DOF (that would over-constrain).
            // ------------------------------------------------------------------
            ValidateNoInPlaneConstraints(model, dofMap, cache, diaphragmNodes);

            // ------------------------------------------------------------------
            // Step 3: Build reduced-to-full and full-to-reduced index maps.
            // ------------------------------------------------------------------
            int[] fullToReduced = new int[N];
            var reducedToFullList = new List<int>(N);
            int reducedCount = 0;

            for (int f = 0; f < N; f++)
            {
                if (slaveRelations.ContainsKey(f))
                {
                    fullToReduced[f] = -1;   // eliminated
                    continue;
                }
                fullToReduced[f] = reducedCount;
                reducedToFullList.Add(f);
                reducedCount++;
            }

            int R = reducedCount;

            // ------------------------------------------------------------------
            // Step 4: Build the sparse full→reduced mapping L as a list-of-rows.
            // Row f of L: the combination (reducedIdx, coeff) pairs.
            // ------------------------------------------------------------------
            var rows = new List<(int ReducedIdx, double Coeff)>[N];
            for (int f = 0; f < N; f++)
            {
                if (slaveRelations.TryGetValue(f, out var rel))
                {
                    // Dependent slave: expand to reduced-space combination.
                    // Each master dof is itself independent, since a node joins at most one diaphragm.
                    var row = new List<(int, double)>(rel.Count);
                    foreach (var (mEqIdx, coeff) in rel)
                    {
                        int mReduced = fullToReduced[mEqIdx];
                        row.Add((mReduced, coeff));
                    }
                    rows[f] = row;
                }
                else
                {
                    // Independent dof: identity row.
                    rows[f] = new List<(int, double)> { (fullToReduced[f], 1.0) };
                }
            }

            return new RigidDiaphragmTransform(N, R, fullToReduced, reducedToFullList.ToArray(), rows);
        }

        /// <summary>
        /// Reduces the global stiffness matrix K (N×N) to K_reduced = L^T K L.
        /// Implemented via triple nested loops over the sparse row lists (no dense N² matrix needed).
        /// Only nonzero entries in K and L are visited, so the cost is O(NNZ(K) * avgNNZ(L_row)^2).
        /// </summary>
        public CompressedColumnStorage<double> ReduceStiffness(CompressedColumnStorage<double> k)
            => ReduceSquare(k);

        /// <summary>
        /// Reduces a global mass matrix M (N×N) to M_reduced = L^T M L using the same algorithm.
        /// </summary>
        public CompressedColumnStorage<double> ReduceMass(CompressedColumnStorage<double> m)
            => ReduceSquare(m);

        private CompressedColumnStorage<double> ReduceSquare(CompressedColumnStorage<double> a)
        {
            int capacity = Math.Max(1, (a.Values?.Length ?? 0) * 4);
            var result = new CoordinateStorage<double>(ReducedDof, ReducedDof, capacity);

            int[] colPtr  = a.ColumnPointers;
            int[] rowIdx  = a.RowIndices;
            double[] vals = a.Values;
            if (vals == null || colPtr == null || rowIdx == null) return CompressedColumnStorage<double>.OfIndexed(result, false);

            int n = a.ColumnCount;

            for (int colF = 0; colF < n; colF++)
            {
                // Row entries for matrix-column colF: list of (reducedI, coeffI)
                var colRowList = _rows[colF];

                for (int k = colPtr[colF]; k < colPtr[colF + 1]; k++)
                {
                    int rowF  = rowIdx[k];
                    double v  = vals[k];

                    var rowColList = _rows[rowF];

                    // a[rowF, colF] contributes v * Σ_i Σ_j coeff_i * coeff_j to result[redI, redJ]
                    foreach (var (redI, ci) in rowColList)
                    {
                        double civ = ci * v;
                        if (civ == 0.0) continue;

                        foreach (var (redJ, cj) in colRowList)
                        {
                            double term = civ * cj;
                            if (term != 0.0)
                                result.At(redI, redJ, term);
                        }
                    }
                }
            }

            return CompressedColumnStorage<double>.OfIndexed(result, false);
        }

        /// <summary>
        /// Reduces a global force vector f (N) to f_reduced = L^T f.
        /// </summary>
        public double[] ReduceLoad(double[] f)
        {
            var r = new double[ReducedDof];
            for (int fullEq = 0; fullEq < FullDof; fullEq++)
            {
                double fv = f[fullEq];
                if (fv == 0.0) continue;
                foreach (var (redIdx, coeff) in _rows[fullEq])
                    r[redIdx] += coeff * fv;
            }
            return r;
        }

        /// <summary>
        /// Expands the reduced displacement vector u_reduced (R) to the full displacement u_full (N) via u_full = L * u_reduced.
        /// </summary>
        public double[] Expand(double[] uReduced)
        {
            var u = new double[FullDof];
            for (int fullEq = 0; fullEq < FullDof; fullEq++)
            {
                double val = 0.0;
                foreach (var (redIdx, coeff) in _rows[fullEq])
                    val += coeff * uReduced[redIdx];
                u[fullEq] = val;
            }
            return u;
        }

        /// <summary>
        /// Builds the DOF map of the reduced system: each reduced equation keeps the legacy DOF index
        /// of its full equation, while the independent equations are numbered compactly.
        /// </summary>
        public LinearStaticSolver.GlobalDofMap BuildWorkDofMap(LinearStaticSolver.GlobalDofMap fullMap)
        {
            var reducedEqLegacy = new int[ReducedDof];
            var legacyToEquation = new Dictionary<int, int>(ReducedDof);

            for (int i = 0; i < ReducedDof; i++)
            {
                int fullEq = _reducedToFull[i];
                int legacy = fullMap.EquationToLegacy[fullEq];
                reducedEqLegacy[i] = legacy;
                legacyToEquation[legacy] = i;
            }

            return new LinearStaticSolver.GlobalDofMap(legacyToEquation, reducedEqLegacy);
        }

        // ------------------------------------------------------------------
        // Private helpers
        // ------------------------------------------------------------------

        private static void ValidateNoInPlaneConstraints(Model model,
                                                         LinearStaticSolver.GlobalDofMap dofMap,
                                                         LinearStaticSolver.ElementSolveCache cache,
                                                         List<int> diaphragmNodeIndices)
        {
            var diaSet = new HashSet<int>(diaphragmNodeIndices);
            string[] dofNames = { "UX", "UY", "UZ", "RX", "RY", "RZ" };

            // Check supports that restrain in-plane DOFs at diaphragm slave/master nodes.
            foreach (var sup in model.Supports)
            {
                int ni = cache.GetNodeIndex(sup.NodeId);
                if (ni < 0 || !diaSet.Contains(ni)) continue;

                foreach (int d in InPlaneDofs)
                {
                    if (sup.Types[d] == SupportCondition.Fixed || sup.Types[d] == SupportCondition.Spring)
                        throw new InvalidOperationException(
                            $"RigidDiaphragm: node Id={model.Nodes[ni].Id} has an in-plane support on {dofNames[d]}. " +
                            "In-plane supports (UX/UY/RZ) on rigid diaphragm nodes are not allowed in v1. " +
                            "Only out-of-plane supports (UZ/RX/RY) are permitted.");
                }
            }

            // Check point displacement loads prescribing in-plane DOFs at diaphragm nodes.
            foreach (var load in model.Loads)
            {
                if (load is not PointDisplacement pd) continue;
                int ni = cache.GetNodeIndex(pd.NodeId);
                if (ni < 0 || !diaSet.Contains(ni)) continue;

                double[] vals = { pd.Displacement.X, pd.Displacement.Y, pd.Displacement.Z,
                                  pd.Rotation.X,     pd.Rotation.Y,     pd.Rotation.Z };
                foreach (int d in InPlaneDofs)
                {
                    if (Math.Abs(vals[d]) > 1e-12)
                        throw new InvalidOperationException(
                            $"RigidDiaphragm: node Id={model.Nodes[ni].Id} has a prescribed in-plane displacement on {dofNames[d]}. " +
                            "Prescribed in-plane displacements (UX/UY/RZ) on rigid diaphragm nodes are not allowed in v1.");
                }
            }
        }

        private static readonly int[] InPlaneDofs = { UX, UY, RZ };
    }
}
