/*
 * Holds settings for assembling a model: the tolerance for matching points to nodes and two flags
 * for splitting elements, both off by default.
 */
namespace FEMur.Models
{
    public sealed class ModelAssemblyOptions
    {
        /// <summary>
        /// Gets or sets the node location tolerance used when matching external points to existing nodes.
        /// </summary>
        public double NodeTolerance { get; set; } = 1e-3;

        /// <summary>
        /// Gets or sets a value indicating whether elements should be split exactly at internal node locations.
        /// </summary>
        public bool SplitElementsAtNodes { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether elements should be split at detected intersections.
        /// </summary>
        public bool SplitElementsAtIntersections { get; set; } = false;

        public ModelAssemblyOptions()
        {
        }

        /// <summary>
        /// Sets only the tolerance; both splitting flags keep their default of false.
        /// </summary>
        public ModelAssemblyOptions(double nodeTolerance)
        {
            NodeTolerance = nodeTolerance;
        }
    }
}
