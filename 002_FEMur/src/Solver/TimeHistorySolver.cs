using System.Collections.ObjectModel;
using FEMur.Elements;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Results;
using MathNet.Numerics.LinearAlgebra;
using CSparse.Storage;

namespace FEMur.Solver;

/// <summary>
/// Linear time history analysis solver using the Newmark average acceleration (or linear acceleration) direct method, or modal superposition.
/// </summary>
/// <remarks>
/// GroundMotion, TimeHistoryPointLoad and TimeHistoryLoad define load cases, one per LoadCase name. Results are recorded
/// every OutputInterval-th step. The nonlinear state is reset before the run and restored afterwards; tension/compression-only
/// elements and compression-only surface springs are treated as bidirectional, and a warning is added.
/// </remarks>
public sealed class TimeHistorySolver
{
    private const int dof = 6;

    /// <summary>
    /// Progress is reported once every 256 steps.
    /// </summary>
    private const int LoopProgressMask = 0xFF;

    /// <summary>
    /// Estimated result size per load case above which a memory warning is added.
    /// </summary>
    private const double MemoryWarningBytes = 1e9;

    /// <summary>
    /// Time step. If none is specified, the shortest waveform interval is used.
    /// </summary>
    public double? TimeStep { get; set; }

    /// <summary>
    /// Analysis duration. If none is specified, the longest waveform duration is used.
    /// </summary>
    public double? Duration { get; set; }

    public NewmarkScheme Scheme { get; set; }

    public TimeHistoryMethod Method { get; set; }

    /// <summary>
    /// Number of modes used by modal superposition (<see cref="Method"/> = <see cref="TimeHistoryMethod.Modal"/>). The default is 10.
    /// </summary>
    public int NumModes { get; set; } = 10;

    /// <summary>
    /// Output interval. Results are stored at every OutputInterval-th step. The default is 1.
    /// Use a large value to reduce memory usage. Even when the output interval is large, the response is computed with the full time step.
    /// </summary>
    public int OutputInterval { get; set; } = 1;

    /// <summary>
    /// Reports progress from 0 to 1. This object does not depend on a UI framework, so the caller marshals it to the UI thread.
    /// </summary>
    public IProgress<double>? Progress { get; set; }

    /// <summary>
    /// Cancels the analysis.
    /// </summary>
    public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

    internal List<string> Warnings { get; } = new();

    public TimeHistoryOutcome Solve(Model model)
    {
        Warnings.Clear();
        if (model is null)
            throw new ArgumentNullException(nameof(model));

        // Validate solver parameters first, before the nonlinear state is reset, so that an invalid call has no side effects.
        if (OutputInterval < 1)
            throw new ArgumentOutOfRangeException(nameof(OutputInterval), "OutputInterval must be 1 or greater.");
        if (TimeStep is { } invalidDt && (!(invalidDt > 0.0) || double.IsInfinity(invalidDt)))
            throw new ArgumentOutOfRangeException(nameof(TimeStep), "TimeStep must be a positive finite number.");
        if (Duration is { } invalidDuration && (!(invalidDuration > 0.0) || double.IsInfinity(invalidDuration)))
            throw new ArgumentOutOfRangeException(nameof(Duration), "Duration must be a positive finite number.");
        if (!Enum.IsDefined(Scheme))
            throw new ArgumentOutOfRangeException(nameof(Scheme), "Unknown NewmarkScheme.");
        if (!Enum.IsDefined(Method))
            throw new ArgumentOutOfRangeException(nameof(Method), "Unknown TimeHistoryMethod.");
        if (Method == TimeHistoryMethod.Modal && NumModes < 1)
            throw new ArgumentOutOfRangeException(nameof(NumModes), "NumModes must be 1 or greater.");

        // Load cases are formed from all excitation loads before analysis, so an invalid input fails early.
        var cases = GroupCases(model.Loads);
        if (cases.Count == 0)
            throw new InvalidOperationException("Time history analysis failed: no GroundMotion, TimeHistoryPointLoad or TimeHistoryLoad was found.");

        var damping = ResolveDamping(model.Loads);

        // Modal damping ratios apply only to modal superposition. Direct integration uses the coefficients of C = αM + βK.
        if (Method == TimeHistoryMethod.Direct && damping.ModalRatios is not null)
        {
            throw new InvalidOperationException(
                "Time history analysis failed: modal damping ratios require the modal superposition method. Use Rayleigh or StiffnessProportional damping for direct integration, or set Method to Modal.");
        }

        var beta = Scheme == NewmarkScheme.LinearAcceleration ? 1.0 / 6.0 : 0.25;

        // LinearAcceleration is accepted for direct integration, but always adds a warning.
        if (Scheme == NewmarkScheme.LinearAcceleration && Method == TimeHistoryMethod.Direct)
        {
            Warnings.Add(
                "LinearAcceleration is only conditionally stable. Massless DOFs make the highest frequency unbounded, so stability cannot be guaranteed. AverageAcceleration is recommended.");
        }

        var progress = new SolveProgress(Progress, CancellationToken);

        var originalState = NonlinearStateSnapshot.Capture(model);
        try
        {
            // Modal mode reuses the system assembled by the eigenvalue analysis, so the modes and the matrices used here match.
            DynamicSystem sys;
            LinearStaticSolver solver;
            IReadOnlyList<EigenSolver.EigenPair>? modes = null;
            if (Method == TimeHistoryMethod.Modal)
            {
                var eigenSolver = new EigenSolver
                {
                    NumModes = NumModes,
                    CancellationToken = CancellationToken
                };
                var eigenOutput = eigenSolver.SolveWithSystem(model);

                solver = eigenOutput.System.Assembler;
                if (solver.HasNonlinearState(model))
                    solver.ResetNonlinearState(model);

                foreach (var w in eigenSolver.Warnings)
                {
                    // Tension-only and surface-spring warnings refer to eigenvalue analysis.
                    // Rewrite them for this path, or suppress them when this solver already added the correct warning.
                    var mapped = w.StartsWith("Tension/compression-only elements", StringComparison.Ordinal) ||
                                 w.StartsWith("Compression-only surface springs", StringComparison.Ordinal)
                        ? w.Replace("in eigenvalue analysis", "in time history analysis")
                        : w;
                    if (!Warnings.Contains(mapped))
                        Warnings.Add(mapped);
                }

                sys = eigenOutput.System;
                modes = eigenOutput.Modes;
                CheckModalDamping(damping, modes.Count);
                WarnIfEffectiveMassLow(eigenOutput.Result, cases);
                progress.Report(0.15);
            }
            else
            {
                solver = new LinearStaticSolver();
                if (solver.HasNonlinearState(model))
                {
                    solver.ResetNonlinearState(model); // Start with no-tension/no-compression elements active.
                    if (model.Elements.OfType<StatusTrussElementBase>().Any())
                    {
                        Warnings.Add(
                            "Tension/compression-only elements are treated as fully active (bidirectional) in time history analysis.");
                    }
                    if (model.SurfaceSprings != null &&
                        model.SurfaceSprings.Any(s => s != null && s.CompressionOnly))
                    {
                        Warnings.Add(
                            "Compression-only surface springs are treated as bidirectional springs in time history analysis.");
                    }
                }

                progress.Report(0.0);
                sys = DynamicSystemAssembler.Assemble(model, solver, Warnings, progress, 0.0, 0.15);
            }

            if (sys.Nf == 0)
                throw new InvalidOperationException("Time history analysis failed: no free DOF (all DOFs are fixed).");

            // A model without positive mass on the free DOFs cannot be integrated.
            var mff = sys.BuildFreeMassMatrix();
            if (!DynamicSystemAssembler.ExtractDiagonal(mff).Any(x => x > 0.0))
                throw new InvalidOperationException("Time history analysis failed: model has no mass. Set material density, or add LoadToMass or NodalMass.");

            var results = new Dictionary<string, TimeHistoryResult>();
            var perCase = 0.85 / cases.Count; // Progress from 15% to 100% is shared equally among the load cases.
            for (var ci = 0; ci < cases.Count; ci++)
            {
                var bandStart = 0.15 + perCase * ci;

                var grid = PrepareCase(model, sys, cases[ci].Key, cases[ci].Value);
                if (modes is not null)
                    CheckLinearAccelerationStability(modes, grid);
                results[cases[ci].Key] =
                    modes is null
                        ? SolveCaseDirect(model, sys, mff, grid, damping, beta, 0.5, progress, bandStart, perCase)
                        : SolveCaseModal(model, sys, modes, grid, damping, beta, 0.5, progress, bandStart, perCase);
            }

            // Collect the warnings raised by the assembler.
            foreach (var w in solver.Warnings)
            {
                if (!Warnings.Contains(w))
                    Warnings.Add(w);
            }

            progress.Complete();

            return new TimeHistoryOutcome(
                new ReadOnlyDictionary<string, TimeHistoryResult>(results),
                Warnings.ToList());
        }
        finally
        {
            originalState.Restore();
        }
    }

    /// <summary>
    /// Resolves the excitation patterns and the time grid of one load case, and checks the expected output size.
    /// </summary>
    private CaseGrid PrepareCase(Model model, DynamicSystem sys, string caseName, List<Load> caseLoads)
    {
        var patterns = ExcitationBuilder.Build(model, sys, caseLoads, Warnings);

        var dt = TimeStep ?? patterns.Min(p => p.Function.MinInterval);
        if (double.IsInfinity(dt))
        {
            throw new InvalidOperationException(
                $"Time history analysis failed in load case '{caseName}': every waveform has a single point, so TimeStep must be specified.");
        }

        var duration = Duration ?? patterns.Max(p => p.Function.Duration);
        if (!(duration > 0.0))
        {
            throw new InvalidOperationException(
                $"Time history analysis failed in load case '{caseName}': the waveforms have zero length, so Duration must be specified.");
        }

        // A small tolerance keeps round-off in Duration / TimeStep from adding an extra step.
        var ratio = duration / dt;
        var tolerance = 1e-9 * Math.Max(1.0, ratio);
        var steps = Math.Ceiling(ratio - tolerance);
        if (steps > int.MaxValue - 1)
        {
            throw new ArgumentOutOfRangeException(nameof(TimeStep),
                $"The ratio of Duration to TimeStep is too large in load case '{caseName}': it would require {steps:E3} steps, which exceeds the supported range (must be less than {int.MaxValue}). " +
                "Increase TimeStep or reduce Duration.");
        }
        var stepCount = Math.Max(1, (int)steps);

        // Displacement, velocity and acceleration for every node DOF, 8 bytes each.
        var nodeCount = model.Nodes.Count;
        var bytes = ((double)stepCount / OutputInterval + 1.0) * nodeCount * dof * 3.0 * 8.0;
        if (bytes > MemoryWarningBytes)
        {
            Warnings.Add(
                $"Load case '{caseName}' stores about {bytes / MemoryWarningBytes:F1} GB of time history results. " +
                "Increase OutputInterval to reduce memory.");
        }

        var freePatterns = patterns.Select(p => sys.ReduceEquationToFree(p.EquationVector)).ToList();

        return new CaseGrid
        {
            CaseName = caseName,
            CaseLoads = caseLoads,
            Patterns = patterns,
            FreePatterns = freePatterns,
            Dt = dt,
            StepCount = stepCount
        };
    }

    private string DivergenceHint =>
        Scheme != NewmarkScheme.LinearAcceleration
            ? " Try a smaller TimeStep."
            : " LinearAcceleration is only conditionally stable; try AverageAcceleration or a smaller TimeStep.";

    private TimeHistoryResult SolveCaseDirect(Model model, DynamicSystem sys, CompressedColumnStorage<double> mff, CaseGrid grid,
        DampingSpec damping, double newmarkBeta, double newmarkGamma, SolveProgress progress, double bandStart, double bandSpan)
    {
        var kff = sys.BuildFreeStiffness(sys.SpringDiagonal);
        var integrator = CreateIntegrator(model, sys, kff, mff, damping.Alpha, damping.Beta, grid.Dt, newmarkBeta, newmarkGamma);
        var recovery = new ElementForceRecovery(model, sys.Assembler, sys.Cache, grid.CaseLoads);
        var recorder = new TimeHistoryOutputRecorder(model, sys, grid.Patterns, grid.CaseName, damping.Alpha, damping.Beta, DivergenceHint, recovery);

        integrator.Run(grid.StepCount,
            (step, p) => AddLoad(grid, step * grid.Dt, p),
            (step, u, v, a) =>
            {
                recorder.Record(step * grid.Dt, u, v, a, step % OutputInterval == 0);
                if ((step & LoopProgressMask) == 0)
                    progress.ReportStage(bandStart, bandSpan, (double)step / grid.StepCount);
            });

        return recorder.ToResult(grid.Dt, OutputInterval);
    }

    private TimeHistoryResult SolveCaseModal(Model model, DynamicSystem sys, IReadOnlyList<EigenSolver.EigenPair> modes, CaseGrid grid,
        DampingSpec damping, double newmarkBeta, double newmarkGamma, SolveProgress progress, double bandStart, double bandSpan)
    {
        var modeCount = modes.Count;
        var nf = sys.Nf;
        var sampleCount = grid.StepCount + 1;

        // Participation of each excitation pattern in each mode (φᵀ p).
        var participation = new double[modeCount][];
        for (var i = 0; i < modeCount; i++)
        {
            participation[i] = new double[grid.FreePatterns.Count];
            for (var j = 0; j < grid.FreePatterns.Count; j++)
            {
                var sum = 0.0;
                var phi = modes[i].Vector;
                var pattern = grid.FreePatterns[j];
                for (var k = 0; k < nf; k++)
                    sum += phi[k] * pattern[k];
                participation[i][j] = sum;
            }
        }

        var q = new double[modeCount][];
        var qd = new double[modeCount][];
        var qdd = new double[modeCount][];
        for (var i = 0; i < modeCount; i++)
        {
            var lambda = Math.Max(0.0, modes[i].Lambda);
            var omega = Math.Sqrt(lambda);
            var zeta = damping.ZetaOf(i, omega);

            // Each mode is a single-DOF system with unit modal mass and damping 2ζω.
            var integrator = NewmarkIntegrator.TryCreate(
                DynamicSystemAssembler.BuildDiagonalSparse(new[] { lambda }),
                DynamicSystemAssembler.BuildDiagonalSparse(new[] { 1.0 }),
                2.0 * zeta * omega, 0.0, grid.Dt, newmarkBeta, newmarkGamma);
            if (integrator is null)
                throw new InvalidOperationException($"Time history analysis failed: mode {i + 1} could not be integrated.");

            q[i] = new double[sampleCount];
            qd[i] = new double[sampleCount];
            qdd[i] = new double[sampleCount];
            var modeParticipation = participation[i];
            var mode = i;
            integrator.Run(grid.StepCount,
                (step, p) =>
                {
                    var t = step * grid.Dt;
                    var force = 0.0;
                    for (var j = 0; j < grid.Patterns.Count; j++)
                        force += modeParticipation[j] * grid.Patterns[j].FactorAt(t);
                    p[0] = force;
                },
                (step, u, v, a) =>
                {
                    q[mode][step] = u[0];
                    qd[mode][step] = v[0];
                    qdd[mode][step] = a[0];
                });

            progress.ReportStage(bandStart, bandSpan * 0.5, (double)(i + 1) / modeCount);
        }

        var recovery = new ElementForceRecovery(model, sys.Assembler, sys.Cache, grid.CaseLoads);
        var recorder = new TimeHistoryOutputRecorder(model, sys, grid.Patterns, grid.CaseName,
            damping.ModalRatios is null ? damping.Alpha : 0.0,
            damping.ModalRatios is null ? damping.Beta : 0.0,
            DivergenceHint, recovery);

        var disp = new double[nf];
        var vel = new double[nf];
        var acc = new double[nf];
        for (var step = 0; step < sampleCount; step++)
        {
            Array.Clear(disp, 0, nf);
            Array.Clear(vel, 0, nf);
            Array.Clear(acc, 0, nf);
            for (var i = 0; i < modeCount; i++)
            {
                var phi = modes[i].Vector;
                var qi = q[i][step];
                var qdi = qd[i][step];
                var qddi = qdd[i][step];
                for (var k = 0; k < nf; k++)
                {
                    disp[k] += phi[k] * qi;
                    vel[k] += phi[k] * qdi;
                    acc[k] += phi[k] * qddi;
                }
            }

            recorder.Record(step * grid.Dt, disp, vel, acc, step % OutputInterval == 0);
            if ((step & LoopProgressMask) == 0)
                progress.ReportStage(bandStart + bandSpan * 0.5, bandSpan * 0.5, (double)step / sampleCount);
        }

        return recorder.ToResult(grid.Dt, OutputInterval);
    }

    private static void AddLoad(CaseGrid grid, double time, double[] p)
    {
        for (var i = 0; i < grid.Patterns.Count; i++)
        {
            var factor = grid.Patterns[i].FactorAt(time);
            if (factor == 0.0)
                continue;

            var pattern = grid.FreePatterns[i];
            for (var k = 0; k < p.Length; k++)
                p[k] += factor * pattern[k];
        }
    }

    private void CheckLinearAccelerationStability(IReadOnlyList<EigenSolver.EigenPair> modes, CaseGrid grid)
    {
        if (Scheme != NewmarkScheme.LinearAcceleration || modes.Count == 0)
            return;

        var maxLambda = modes.Max(m => m.Lambda);
        if (!(maxLambda > 0.0))
            return;

        // Linear acceleration is stable only for a time step up to about 0.551 times the shortest period.
        var shortestPeriod = 2.0 * Math.PI / Math.Sqrt(maxLambda);
        if (grid.Dt > 0.551 * shortestPeriod)
        {
            throw new InvalidOperationException(
                $"Time history analysis failed in load case '{grid.CaseName}': LinearAcceleration is unstable because " +
                $"TimeStep {grid.Dt:G4} s exceeds 0.551 × the shortest period of the used modes ({shortestPeriod:G4} s). " +
                $"Use TimeStep ≤ {0.551 * shortestPeriod:G4} s, reduce NumModes, or use AverageAcceleration.");
        }
    }

    private static void CheckModalDamping(DampingSpec damping, int modeCount)
    {
        if (damping.ModalRatios is null)
            return;

        var count = damping.ModalRatios.Count;
        if (count != 1 && count != modeCount)
        {
            throw new InvalidOperationException(
                $"Time history analysis failed: Damping has {count} modal damping ratios but {modeCount} modes were extracted. " +
                "Give one ratio for all modes, or exactly one ratio per mode.");
        }
    }

    private void WarnIfEffectiveMassLow(EigenResult eigen, List<KeyValuePair<string, List<Load>>> cases)
    {
        var directions = cases
            .SelectMany(c => c.Value)
            .OfType<GroundMotion>()
            .Select(gm => gm.Direction)
            .Distinct();

        foreach (var direction in directions)
        {
            var sum = 0.0;
            foreach (var ratio in eigen.EffectiveMassRatios)
            {
                sum += direction switch
                {
                    GroundMotionDirection.X => ratio.X,
                    GroundMotionDirection.Y => ratio.Y,
                    _ => ratio.Z
                };
            }

            if (sum < 0.9)
            {
                Warnings.Add(
                    $"The extracted modes capture only {sum:P1} of the effective mass in the {direction} direction " +
                    "(below 90%). Increase NumModes for reliable results.");
            }
        }
    }

    private NewmarkIntegrator CreateIntegrator(Model model, DynamicSystem sys, CompressedColumnStorage<double> kff, CompressedColumnStorage<double> mff,
        double alpha, double betaR, double dt, double newmarkBeta, double newmarkGamma)
    {
        var integrator = NewmarkIntegrator.TryCreate(kff, mff, alpha, betaR, dt, newmarkBeta, newmarkGamma);
        if (integrator is not null)
            return integrator;

        // Retry with rotational and translational regularization added to the diagonal.
        var regularized = (double[])sys.SpringDiagonal.Clone();
        sys.Assembler.AddRotationalRegDiagonal(regularized, sys.FreeDof, model, sys.SpaceMap);
        sys.Assembler.AddTranslationalRegDiagonal(regularized, sys.FreeDof, model, sys.SpaceMap);
        integrator = NewmarkIntegrator.TryCreate(sys.BuildFreeStiffness(regularized), mff, alpha, betaR, dt, newmarkBeta, newmarkGamma);
        if (integrator is null)
        {
            throw new InvalidOperationException(
                "Time history analysis failed: the effective stiffness matrix remains singular after regularization. Check supports and element connectivity.");
        }

        const string warning =
            "Effective stiffness matrix was singular or not positive definite; automatic regularization was applied. Check for mechanisms or unconstrained rigid-body motion.";
        if (!Warnings.Contains(warning))
            Warnings.Add(warning);
        return integrator;
    }

    /// <summary>
    /// Groups the excitation loads by load case name, in the order in which the cases first appear.
    /// </summary>
    private static List<KeyValuePair<string, List<Load>>> GroupCases(IEnumerable<Load> loads)
    {
        var order = new List<string>();
        var groups = new Dictionary<string, List<Load>>();
        foreach (var load in loads)
        {
            if (load is not ITimeHistoryExcitation)
                continue;

            var name = load.LoadCase ?? "TH";
            if (!groups.TryGetValue(name, out var list))
            {
                list = new List<Load>();
                groups[name] = list;
                order.Add(name);
            }
            list.Add(load);
        }

        return order.Select(n => new KeyValuePair<string, List<Load>>(n, groups[n])).ToList();
    }

    private DampingSpec ResolveDamping(IEnumerable<Load> loads)
    {
        var definitions = loads.OfType<Damping>().ToList();
        if (definitions.Count > 1)
            throw new InvalidOperationException("Time history analysis failed: multiple Damping definitions were found. Specify exactly one.");

        if (definitions.Count == 0)
        {
            Warnings.Add("No Damping was specified; the analysis is undamped.");
            return new DampingSpec(0.0, 0.0, null);
        }

        var definition = definitions[0];
        return definition.Type == DampingType.Modal
            ? new DampingSpec(0.0, 0.0, definition.ModalDampingRatios)
            : new DampingSpec(definition.Alpha, definition.Beta, null);
    }

    /// <summary>
    /// Time grid and excitation patterns of one load case.
    /// </summary>
    private sealed class CaseGrid
    {
        public double Dt;
        public int StepCount;
        public string CaseName = "";
        public List<Load> CaseLoads = new();
        public List<ExcitationPattern> Patterns = new();
        /// <summary>
        /// One entry per pattern in <see cref="Patterns"/>, reduced to the free-DOF vector. It is reduced only once per case.
        /// </summary>
        public List<double[]> FreePatterns = new();
    }

    private sealed class DampingSpec
    {
        public DampingSpec(double alpha, double beta, IReadOnlyList<double>? modalRatios)
        {
            Alpha = alpha;
            Beta = beta;
            ModalRatios = modalRatios;
        }

        public double Alpha { get; }
        public double Beta { get; }

        /// <summary>
        /// The damping ratio for each mode used by modal superposition. One value is applied to all modes, otherwise one value is needed per mode.
        /// In direct integration, non-null values are rejected earlier. Null means the ratios follow from the Rayleigh coefficients.
        /// </summary>
        public IReadOnlyList<double>? ModalRatios { get; }

        /// <summary>
        /// The damping ratio for the modal superposition mode at <paramref name="modeIndex"/>.
        /// For the Rayleigh/stiffness form, ζ = α/(2ω) + βω/2.
        /// </summary>
        public double ZetaOf(int modeIndex, double omega)
        {
            if (ModalRatios is not null)
                return ModalRatios.Count == 1 ? ModalRatios[0] : ModalRatios[modeIndex];
            return omega > 0.0 ? Alpha / (2.0 * omega) + Beta * omega / 2.0 : 0.0;
        }
    }
}
