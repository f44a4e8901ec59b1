/*
 * Marker for loads that define time-history cases (ground motions, time-varying point loads and
 * loads that replay a static case over time). Static case grouping skips them; the time-history
 * solver groups them by their LoadCase.
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Marks a <see cref="Load"/> as a time-history excitation rather than a static load.
    /// </summary>
    public interface ITimeHistoryExcitation
    {
    }
}
