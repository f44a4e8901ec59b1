using System.Collections.Generic;
using FEMur.Models;
using FEMur.Results;

namespace FEMurGH.Components.Results;

/// <summary>
/// Combines specified load case results into a single virtual <see cref="Result"/>.
/// </summary>
internal static class LoadCaseCombiner
{
    /// <summary>
    /// Combines the specified load case results from <see cref="Model.Results"/> using <see cref="Result.Combine"/>.
    /// </summary>
    /// <param name="model">The analysed model.</param>
    /// <param name="loadCases">List of load case names. Empty/null returns model.Result directly.</param>
    /// <param name="errorMessages">Output: any lookup errors encountered.</param>
    /// <returns>The combined result, or null if no valid results could be found.</returns>
    public static Result? Combine(Model model, List<string> loadCases, out List<string> errorMessages)
    {
        errorMessages = new List<string>();

        if (model.Results == null || model.Results.Count == 0)
            return null;

        if (loadCases == null || loadCases.Count == 0)
            return model.Result;

        var parsed = new List<Result>();
        bool anyEntry = false;

        foreach (string entry in loadCases)
        {
            if (string.IsNullOrWhiteSpace(entry)) continue;
            anyEntry = true;
            if (model.Results.TryGetValue(entry, out Result? result))
                parsed.Add(result);
            else
                errorMessages.Add($"Load case '{entry}' not found in results. Available: {string.Join(", ", model.Results.Keys)}");
        }

        if (!anyEntry)
            return model.Result;

        if (parsed.Count == 0)
            return null;

        return Result.Combine(parsed);
    }
}
