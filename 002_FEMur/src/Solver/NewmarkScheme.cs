/*
 * Chooses the Newmark parameters of the time history analysis: β = 1/4 (average acceleration) or
 * β = 1/6 (linear acceleration), both with γ = 1/2.
 */
namespace FEMur.Solver
{
    /// <summary>
    /// Newmark-β scheme of the time history analysis.
    /// </summary>
    public enum NewmarkScheme
    {
        /// <summary>β = 1/4, γ = 1/2: unconditionally stable (default).</summary>
        AverageAcceleration = 0,

        /// <summary>β = 1/6, γ = 1/2: only conditionally stable.</summary>
        LinearAcceleration = 1,
    }
}
