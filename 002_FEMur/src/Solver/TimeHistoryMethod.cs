/*
 * Chooses how TimeHistorySolver integrates the equations of motion: directly over all free DOFs,
 * or by superposing the lowest modes of the eigenvalue analysis.
 */
namespace FEMur.Solver
{
    /// <summary>
    /// Solution method of the time history analysis.
    /// </summary>
    public enum TimeHistoryMethod
    {
        /// <summary>Newmark direct integration of the full free-DOF system (default).</summary>
        Direct = 0,

        /// <summary>Modal superposition of <see cref="TimeHistorySolver.NumModes"/> modes.</summary>
        Modal = 1,
    }
}
