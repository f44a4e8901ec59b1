/*
 * The damping model of a Damping setting: Rayleigh (mass and stiffness proportional), stiffness
 * proportional only, or per-mode ratios. The plug-in stores the value as an integer.
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Kind of <see cref="Damping"/>.
    /// </summary>
    public enum DampingType
    {
        /// <summary>C = alpha·M + beta·K.</summary>
        Rayleigh = 0,
        /// <summary>C = beta·K.</summary>
        StiffnessProportional = 1,
        /// <summary>Damping ratio per mode.</summary>
        Modal = 2,
    }
}
