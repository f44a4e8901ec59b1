/*
 * The nodal response quantities that time-history envelopes track.
 */
namespace FEMur.Results
{
    /// <summary>
    /// Nodal response quantity of an envelope.
    /// </summary>
    public enum EnvelopeQuantity
    {
        /// <summary>Relative displacement.</summary>
        Displacement = 0,
        /// <summary>Relative velocity.</summary>
        Velocity = 1,
        /// <summary>Absolute acceleration (relative plus ground).</summary>
        AbsoluteAcceleration = 2,
    }
}
