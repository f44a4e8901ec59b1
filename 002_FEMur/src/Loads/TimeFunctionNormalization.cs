/*
 * How a time function is scaled to a target: not at all, so that its peak acceleration equals
 * the target (mm/s²), or so that its peak velocity equals the target (mm/s). The numbers are
 * fixed by the plug-in, which casts an integer input.
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Normalisation applied to a <see cref="TimeFunction"/>.
    /// </summary>
    public enum TimeFunctionNormalization
    {
        /// <summary>No normalisation.</summary>
        None = 0,
        /// <summary>Peak acceleration equals the target (mm/s²).</summary>
        PeakAcceleration = 1,
        /// <summary>Peak velocity equals the target (mm/s).</summary>
        PeakVelocity = 2,
    }
}
