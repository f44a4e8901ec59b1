using FEMur.Results;

namespace FEMur.Solver;

/// <summary>Result of the time history analysis: one <see cref="TimeHistoryResult"/> per
/// load case plus the warnings.</summary>
public sealed class TimeHistoryOutcome
{
    /// <summary>Keyed by load case name.</summary>
    public IReadOnlyDictionary<string, TimeHistoryResult> Results { get; }

    public IReadOnlyList<string> Warnings { get; }

    internal TimeHistoryOutcome(IReadOnlyDictionary<string, TimeHistoryResult> results,
        IReadOnlyList<string> warnings)
    {
        Results = results ?? throw new ArgumentNullException(nameof(results));
        Warnings = warnings ?? Array.Empty<string>();
    }
}
