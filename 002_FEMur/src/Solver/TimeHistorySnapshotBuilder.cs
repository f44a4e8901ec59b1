using FEMur.Geometry;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Results;
using MathNet.Numerics.LinearAlgebra;

namespace FEMur.Solver;

/// <summary>
/// Builds a result snapshot for one time from a computed time history result.
/// </summary>
/// <remarks>
/// Element stresses are recovered at the selected time with ElementForceRecovery, using the recorded displacements and
/// the excitation loads of the load case. Reactions are taken from the recorded values.
/// </remarks>
internal static class TimeHistorySnapshotBuilder
{
    public static int NearestStep(TimeHistoryResult result, double time)
    {
        var best = 0;
        for (var i = 1; i < result.Times.Count; i++)
        {
            if (Math.Abs(result.Times[i] - time) < Math.Abs(result.Times[best] - time))
                best = i;
        }
        return best;
    }

    public static string ResultName(string loadCase, double time)
        => "TH:" + loadCase + "@t=" + time.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);

    internal static double WrapTime(double t, double start, double end)
    {
        var span = end - start;
        if (!(span > 0.0))
            return start;
        if (t >= start && t <= end)
            return t;
        var offset = (t - start) % span;
        if (offset < 0.0)
            offset += span;
        return start + offset;
    }

    public static Model Build(Model analyzedModel, string loadCase, int step)
    {
        if (!analyzedModel.TimeHistoryResults.TryGetValue(loadCase, out var th))
            throw new KeyNotFoundException($"Load case '{loadCase}' has no time history result.");

        var time = th.Times[step];
        var u = th.GetRawDisplacements(step);

        // Excitation loads of this load case, used for stress recovery.
        var caseLoads = analyzedModel.Loads
            .Where(l => l is ITimeHistoryExcitation && (l.LoadCase ?? "TH") == loadCase)
            .ToList();

        // Stress recovery reads state on the analyzed model, so nonlinear elements with status (Truss with
        // NoTension/NoCompression, and surface springs) would lose their computed states. Restore the original state
        // afterwards.
        var originalState = NonlinearStateSnapshot.Capture(analyzedModel);
        try
        {
            var assembler = new LinearStaticSolver();
            if (assembler.HasNonlinearState(analyzedModel))
                assembler.ResetNonlinearState(analyzedModel);
            var cache = assembler.BuildElementSolveCache(analyzedModel);
            var uVec = Vector<double>.Build.DenseOfArray(u);

            var elementSolver = new ElementForceRecovery(analyzedModel, assembler, cache, caseLoads);
            var result = new Result
            {
                LoadCaseName = ResultName(loadCase, time),
                ElementStresses = elementSolver.Compute(u, time),
                ShellStresses = assembler.CalcShellStresses(analyzedModel, uVec, cache),
                ReactionForces = th.GetReactions(step).Select(r => new ReactionForce(r.NodeId, r.Fx, r.Fy, r.Fz, r.Mx, r.My, r.Mz)).ToList(),
                Loads = BuildDisplayLoads(analyzedModel, caseLoads, time)
            };

            result.SetDisplacements(uVec, th.NodeIds);
            return analyzedModel.WithResults(new SolveOutcome(
                new Dictionary<string, Result> { [result.LoadCaseName] = result }, null));
        }
        finally
        {
            originalState.Restore();
        }
    }

    /// <summary>
    /// Builds a copy of the excitation loads that produce the recorded response, so the distributed loads drawn for the selected time match it.
    /// </summary>
    private static List<Load> BuildDisplayLoads(Model model, List<Load> caseLoads, double time)
    {
        var loads = new List<Load>(caseLoads);
        var resolved = TimeHistoryLoadTerms.ResolveSourceLoads(model, caseLoads);

        foreach (var (ath, sources) in resolved)
        {
            var f = TimeHistoryLoadTerms.FactorAt(ath, time);
            if (f == 0.0)
                continue;

            foreach (var src in sources)
            {
                if (src is ElementLoad el)
                    loads.Add(ScaleElementLoad(el, f));
                else if (src is GravityLoad grav)
                    loads.Add(new GravityLoad(grav) { Factor = grav.Factor * f });
            }
        }
        return loads;
    }

    private static ElementLoad ScaleElementLoad(ElementLoad source, double factor) => new(source)
    {
        QLocalStart = source.QLocalStart * factor,
        QLocalEnd = source.QLocalEnd * factor,
        MLocalStart = source.MLocalStart * factor,
        MLocalEnd = source.MLocalEnd * factor,
        QGlobalStart = source.QGlobalStart * factor,
        QGlobalEnd = source.QGlobalEnd * factor,
        MGlobalStart = source.MGlobalStart * factor,
        MGlobalEnd = source.MGlobalEnd * factor
    };
}
