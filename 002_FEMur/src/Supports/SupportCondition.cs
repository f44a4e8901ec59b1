/*
 * The condition of one nodal DOF of a support. Free is 0, so a fresh array of six conditions
 * means "no restraint"; the plug-in stores the values as integers.
 */
namespace FEMur.Supports
{
    /// <summary>
    /// Boundary condition of one degree of freedom.
    /// </summary>
    public enum SupportCondition
    {
        /// <summary>Not restrained.</summary>
        Free = 0,
        /// <summary>Rigidly restrained.</summary>
        Fixed = 1,
        /// <summary>Restrained by a spring of the support's spring stiffness.</summary>
        Spring = 2,
    }
}
