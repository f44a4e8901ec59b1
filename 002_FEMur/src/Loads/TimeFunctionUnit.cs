/*
 * The unit of a time function's values. The numbers are fixed by the plug-in, which casts an
 * integer input: 0 none (dimensionless), 1 mm/s², 2 gal, 3 m/s², 4 g. None and NonDimensional
 * are two names of the same value.
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Unit of the values of a <see cref="TimeFunction"/>; see TimeFunction.GetUnitFactor for the
    /// factors to mm/s².
    /// </summary>
    public enum TimeFunctionUnit
    {
        /// <summary>Dimensionless values.</summary>
        None = 0,
        /// <summary>Dimensionless values (same value as <see cref="None"/>).</summary>
        NonDimensional = None,
        /// <summary>mm/s².</summary>
        MillimeterPerSecondSquared = 1,
        /// <summary>gal (cm/s²).</summary>
        Gal = 2,
        /// <summary>m/s².</summary>
        MeterPerSecondSquared = 3,
        /// <summary>Multiples of standard gravity g.</summary>
        StandardGravity = 4,
    }
}
