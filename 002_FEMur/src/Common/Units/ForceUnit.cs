/*
 * Force units that result views can display. N is 0, the library's internal unit, so a view
 * starts out showing values unconverted. Member names are shown as they are in menus.
 */
namespace FEMur.Common.Units
{
    /// <summary>
    /// Display force unit.
    /// </summary>
    public enum ForceUnit
    {
        /// <summary>Newton (internal unit).</summary>
        N = 0,
        /// <summary>Kilonewton.</summary>
        kN = 1,
    }
}
