/*
 * Length units that result views can display. mm is 0, the library's internal unit, so a view
 * starts out showing values unconverted. Member names are shown as they are in menus.
 */
namespace FEMur.Common.Units
{
    /// <summary>
    /// Display length unit.
    /// </summary>
    public enum LengthUnit
    {
        /// <summary>Millimetre (internal unit).</summary>
        mm = 0,
        /// <summary>Metre.</summary>
        m = 1,
    }
}
