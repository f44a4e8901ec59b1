/*
 * The global axis of a ground motion. The value is used directly as the translational DOF index
 * (0 = UX, 1 = UY, 2 = UZ).
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Global direction of a <see cref="GroundMotion"/>.
    /// </summary>
    public enum GroundMotionDirection
    {
        /// <summary>Global X.</summary>
        X = 0,
        /// <summary>Global Y.</summary>
        Y = 1,
        /// <summary>Global Z.</summary>
        Z = 2,
    }
}
