using System;
using System.Collections.Generic;
using FEMur.Elements;
using FEMur.Models;
using FEMur.Results;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Solver
{
    /// <summary>
    /// Element strain energy of a single shell element, decomposed into the membrane part, the bending + shear part, and
    /// the remainder of the element total. <see cref="DrillingEnergy"/> is derived, not stored.
    /// </summary>
    public sealed class ShellElementEnergy
    {
        public int ElementId { get; set; }

        /// <summary>Element total strain energy Π = ½ uᵀ K u.</summary>
        public double TotalEnergy { get; set; }

        /// <summary>Membrane (in-plane) strain energy ½ a_memᵀ k_mem a_mem from the membrane block of the stiffness.</summary>
        public double MembraneEnergy { get; set; }

        /// <summary>Bending and transverse-shear strain energy ½ a_benᵀ k_ben a_ben from the bending block of the stiffness.</summary>
        public double BendingEnergy { get; set; }

        /// <summary>Element total minus membrane and bending energy.</summary>
        public double DrillingEnergy
        {
            get { return TotalEnergy - MembraneEnergy - BendingEnergy; }
        }
    }

    /// <summary>
    /// Calculates per-shell-element strain energy decomposed into membrane / bending / drilling from a solved <see cref="Result"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The local stiffness of a <see cref="FEMur.Elements.ShellElement"/> is returned together with its membrane and
    /// bending blocks. The element nodal displacements u_e are gathered from the global displacement vector, rotated into
    /// local coordinates θ_e = T^T u_e, and the quadratic forms of the total stiffness and of each block are evaluated on θ_e.
    /// </para>
    /// <para>
    /// Element types other than <see cref="ShellElement"/> (trusses, beams) are not recognized here,
    /// and shell elements whose nodes are not found in the model are skipped. The 6-DOF/node layout (UX,UY,UZ,RX,RY,RZ) is used.
    /// </para>
    /// <para>
    /// The drilling energy is "total minus (membrane+bending)" and is not a separately defined physical strain energy.
    /// </para>
    /// </remarks>
    public sealed class ShellDeformationEnergyCalculator
    {
        private const int DOF_PER_NODE = 6;
        private const int BENDING_DOF_PER_NODE = 3;
        private const int BENDING_DOF_OFFSET = 2;

        /// <summary>
        /// Per-node membrane DOFs as indices into the 6-DOF node layout (UX=0, UY=1, UZ=2, RX=3, RY=4, RZ=5). Shared definition: <see cref="ShellElement.MembraneDofMap"/>.
        /// </summary>
        private static readonly int[] MEMBRANE_DOF_MAP = ShellElement.MembraneDofMap;

        private static readonly int MEMBRANE_DOF_PER_NODE = MEMBRANE_DOF_MAP.Length;

        /// <summary>
        /// Calculates the three-way energy decomposition for all shell elements in the solved <see cref="Result"/>.
        /// </summary>
        /// <param name="model">Analysis model.</param>
        /// <param name="result">Solved displacement result.</param>
        /// <returns>One decomposition entry per shell element (trusses, beams, and skipped cases are excluded).</returns>
        public List<ShellElementEnergy> Calculate(Model model, Result result)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var entries = new List<ShellElementEnergy>();
            if (model.Nodes == null || model.Elements == null)
            {
                return entries;
            }

            Vector<double> disp = result?.DisplacementVector;
            if ((object)disp == null || disp.Count < model.Nodes.Count * DOF_PER_NODE)
            {
                return entries;
            }

            var nodeIndexById = BuildNodeIndexById(model.Nodes);
            foreach (ElementBase element in model.Elements)
            {
                if (!(element is ShellElement shell))
                {
                    continue;
                }

                ShellElementEnergy entry = CalculateShellElementEnergy(model, shell, disp, nodeIndexById);
                if (entry != null)
                {
                    entries.Add(entry);
                }
            }

            return entries;
        }

        private ShellElementEnergy CalculateShellElementEnergy(Model model, ShellElement shell, Vector<double> globalDisplacements, Dictionary<int, int> nodeIndexById)
        {
            List<int> nodeIds = shell.NodeIds;
            if (nodeIds == null || nodeIds.Count == 0)
            {
                return null;
            }

            // Decomposed stiffness blocks (K_total, K_mem, K_ben).
            Matrix<double> stiffness = shell.CalcLocalStiffness(
                model.Nodes,
                out Matrix<double> stiffnessMem,
                out Matrix<double> stiffnessBen);

            // Collect the element's nodal displacements from the global vector, then
            // rotate into the local frame: θ_e = T^T u_e.
            int nodeCount = nodeIds.Count;
            var nodeIndices = new int[nodeCount];
            for (int n = 0; n < nodeCount; n++)
            {
                if (!nodeIndexById.TryGetValue(nodeIds[n], out int nodeIndex))
                {
                    return null;
                }

                nodeIndices[n] = nodeIndex;
            }

            Vector<double> globalElementDisplacements = Vector<double>.Build.Dense(DOF_PER_NODE * nodeCount);
            for (int n = 0; n < nodeCount; n++)
            {
                int baseIndex = nodeIndices[n] * DOF_PER_NODE;
                for (int dof = 0; dof < DOF_PER_NODE; dof++)
                {
                    globalElementDisplacements[n * DOF_PER_NODE + dof] = globalDisplacements[baseIndex + dof];
                }
            }

            Matrix<double> transformation = shell.CalcTransformationMatrix(model.Nodes);
            Vector<double> localElementDisplacements = transformation.Transpose() * globalElementDisplacements;

            // Extract the membrane / bending sub-vectors. Shared definition: ShellElement.MembraneDofMap.
            Vector<double> membraneDisplacements = Vector<double>.Build.Dense(MEMBRANE_DOF_PER_NODE * nodeCount);
            Vector<double> bendingDisplacements = Vector<double>.Build.Dense(BENDING_DOF_PER_NODE * nodeCount);
            for (int n = 0; n < nodeCount; n++)
            {
                for (int i = 0; i < MEMBRANE_DOF_PER_NODE; i++)
                {
                    membraneDisplacements[n * MEMBRANE_DOF_PER_NODE + i] = localElementDisplacements[n * DOF_PER_NODE + MEMBRANE_DOF_MAP[i]];
                }

                for (int i = 0; i < BENDING_DOF_PER_NODE; i++)
                {
                    bendingDisplacements[n * BENDING_DOF_PER_NODE + i] = localElementDisplacements[n * DOF_PER_NODE + BENDING_DOF_OFFSET + i];
                }
            }

            return new ShellElementEnergy
            {
                ElementId = shell.Id,
                TotalEnergy = 0.5 * localElementDisplacements.DotProduct(stiffness * localElementDisplacements),
                MembraneEnergy = 0.5 * membraneDisplacements.DotProduct(stiffnessMem * membraneDisplacements),
                BendingEnergy = 0.5 * bendingDisplacements.DotProduct(stiffnessBen * bendingDisplacements),
            };
        }

        private static Dictionary<int, int> BuildNodeIndexById(List<FEMur.Nodes.Node> nodes)
        {
            // Maps node ID → index in Model.Nodes (first match wins). Duplicate IDs must not throw here.
            var map = new Dictionary<int, int>(nodes.Count);
            for (int index = 0; index < nodes.Count; index++)
            {
                if (!map.ContainsKey(nodes[index].Id))
                {
                    map[nodes[index].Id] = index;
                }
            }

            return map;
        }
    }
}
