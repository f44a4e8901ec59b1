/*
 * How a floor load is shared among the beams around its panel: to all four edges, or one-way
 * spanning along global X or global Y.
 */
namespace FEMur.Loads
{
    /// <summary>
    /// Distribution mode of a <see cref="FloorLoad"/>.
    /// </summary>
    public enum FloorLoadMode
    {
        /// <summary>Load goes to all four edges.</summary>
        TwoWay = 0,
        /// <summary>One-way spanning along global X.</summary>
        OneWayX = 1,
        /// <summary>One-way spanning along global Y.</summary>
        OneWayY = 2,
    }
}
