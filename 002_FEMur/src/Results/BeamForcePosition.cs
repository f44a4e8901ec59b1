/*
 * The three stations at which beam section forces are recorded: end i, midspan, end j.
 */
namespace FEMur.Results
{
    /// <summary>
    /// Station of a recorded beam section force.
    /// </summary>
    public enum BeamForcePosition
    {
        /// <summary>End i (start node).</summary>
        NodeI = 0,
        /// <summary>Midspan.</summary>
        Mid = 1,
        /// <summary>End j (end node).</summary>
        NodeJ = 2,
    }
}
