/*
 * Decides whether to warn that combining results over several load cases is inexact. It warns only
 * when all of these hold: the model has more than one result; it contains StatusTrussElementBase
 * elements or compression-only surface springs; and more than one distinct case is selected, or,
 * with no selection, more than one non-combination result exists.
 */
using System.Linq;
using FEMur.Elements;
using FEMur.Models;
using FEMur.Results;
using FEMur.Supports;

namespace FEMurGH.Common.Utils
{
    /// <summary>
    /// Detects setups where linear superposition of several load cases is not exact:
    /// tension/compression-only elements and compression-only surface springs.
    /// </summary>
    internal static class SuperpositionGuard
    {
        /// <summary>
        /// Warning text if the results in <paramref name="model"/> cannot be superposed
        /// exactly over <paramref name="loadCases"/>; null if everything is fine.
        /// </summary>
        internal static string GetWarning(Model model, System.Collections.Generic.List<string> loadCases)
        {
            // With one result or none, or no element list, there is nothing to superpose.
            if (model?.Results == null || model.Results.Count <= 1 || model.Elements == null)
                return null;

            bool hasStatusTrussElements = model.Elements.OfType<StatusTrussElementBase>().Any();
            bool hasCompressionOnlySprings = model.SurfaceSprings != null && model.SurfaceSprings.Any(s => s != null && s.CompressionOnly);
            if (!hasStatusTrussElements && !hasCompressionOnlySprings)
                return null;

            // A single (non-combination) case involves no superposition.
            int nonCombinationResults = loadCases == null || loadCases.Count == 0
                ? model.Results.Values.Count(r => !r.IsCombinationCase)
                : loadCases.Distinct().Count();
            // Example: loadCases ["D","D"] counts as one distinct case and gives no warning, while
            // ["D","L"] warns.
            return nonCombinationResults <= 1 ? null :
                "Linear superposition of multiple load cases is not exact for models containing " +
                "tension/compression-only elements or compression-only surface springs. Create a " +
                "combined case with the LoadCombination component and select that single case instead.";
        }
    }
}
