using FEMur.Loads;
using FEMur.Models;

namespace FEMur.Solver;

/// <summary>Shared composite-load machinery for the time history analysis: resolving a
/// <see cref="TimeHistoryLoad"/> to its source load case, and the multiplier of one
/// excitation pattern at a time.</summary>
internal static class TimeHistoryLoadTerms
{
    /// <summary>Every TimeHistoryLoad in the resolved case that refers to an existing load
    /// case, paired with its source-case load list. Unknown source cases are skipped.</summary>
    public static IEnumerable<(TimeHistoryLoad Load, List<Load> Source)> ResolveSourceLoads(
        Model model, IEnumerable<Load> caseLoads)
    {
        LoadCaseGroups groups = null;
        foreach (TimeHistoryLoad th in caseLoads.OfType<TimeHistoryLoad>())
        {
            groups ??= LoadCaseGroups.Build(model.Loads);
            if (groups.Groups.TryGetValue(th.SourceCase, out List<Load> source))
                yield return (th, source);
        }
    }

    /// <summary>The factor multiplier of one composite pattern at time τ —
    /// the composite is linear, so it is exactly Scale·Function(τ).</summary>
    public static double FactorAt(TimeHistoryLoad load, double time) =>
        load.Scale * load.Function.ValueAt(time);
}
