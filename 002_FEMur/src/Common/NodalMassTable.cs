/*
 * The lumped nodal masses of a model in kilograms, per direction and node, as
 * ModelMassCalculator.ComputeNodalMasses returns them to callers outside the solver.
 */
namespace FEMur.Common
{
    /// <summary>
    /// Lumped nodal mass of every node of a model.
    /// </summary>
    public sealed class NodalMassTable
    {
        /// <summary>
        /// <c>MassKgByDof[d][i]</c>: mass of node <c>Model.Nodes[i]</c> in direction d, global axes.
        /// d = 0..2 is translational mass (kg) in X, Y, Z; d = 3..5 is rotational inertia (kg·mm²)
        /// about X, Y, Z.
        /// </summary>
        public double[][] MassKgByDof { get; }

        internal NodalMassTable(double[][] massKgByDof)
        {
            MassKgByDof = massKgByDof;
        }
    }
}
