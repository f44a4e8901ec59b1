/*
 * The free-DOF mass matrix as an operator: the eigenvalue solver multiplies by it, forms M-inner
 * products with it and counts its massive DOFs, without caring whether it is stored as a diagonal
 * (lumped mass) or as a sparse matrix (mass reduced under a rigid-diaphragm transform).
 */
namespace FEMur.Solver
{
    /// <summary>
    /// Mass matrix M over the free DOFs, used by <see cref="EigenSolver"/>.
    /// </summary>
    internal interface IMassOperator
    {
        /// <summary>Writes <c>M·v</c> into <paramref name="result"/>.</summary>
        void Multiply(double[] v, double[] result);

        /// <summary>Returns <c>aᵀ·M·b</c>.</summary>
        double QuadForm(double[] a, double[] b);

        /// <summary>Number of positive diagonal entries, i.e. free DOFs that carry mass.</summary>
        int PositiveDiagonalCount { get; }
    }
}
