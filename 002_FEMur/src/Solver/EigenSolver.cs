using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CSparse.Double;
using CSparse.Double.Factorization;
using CSparse.Storage;
using MathNet.Numerics.LinearAlgebra;
using FEMur.Common;
using FEMur.Elements;
using FEMur.Models;
using FEMur.Results;
using static FEMur.Solver.LinearStaticSolver;

namespace FEMur.Solver;

public sealed class EigenSolver
{
    private const int dof = 6;

    /// <summary>Fixed seed for reproducible starting vectors and eigenvalue/mode ordering.</summary>
    private const int RandomSeed = 42;

    /// <summary>Relative tolerance below which the full reorthogonalization residual counts as an invariant-subspace breakdown.</summary>
    private const double BreakdownRelativeTolerance = 1.0e-12;

    private SolveProgress? _activeProgress;
    private double _loopBandStart;
    private double _loopBandSpan;

    // Report at 256 element/node granularity: a failed report unwinds the element/node loop through ThrowIfCancelled.
    private const int LoopProgressMask = 255;

    public int NumModes { get; set; } = 10;

    /// <summary>Lanczos iteration limit. <c>0</c> (default) selects an automatic limit of max(3 * NumModes + 20, 100).</summary>
    public int MaxIterations { get; set; } = 0;

    /// <summary>Relative convergence tolerance on the Ritz residual estimate.</summary>
    public double Tolerance { get; set; } = 1.0e-8;

    /// <summary>
    /// Adds a tiny diagonal support to a singular stiffness so torsion-only or unsupported
    /// spin DOFs can still be factorized.
    /// </summary>
    public bool EnableAutoRegularization { get; set; } = true;

    internal List<string> Warnings { get; private set; } = new List<string>();

    /// <summary>Optional progress reporter; set by callers for long-running solves.</summary>
    public IProgress<double>? Progress { get; set; }

    /// <summary>Optional cancellation token; set by callers for long-running solves.</summary>
    public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

    private void ReportLoopProgress(int index, int count)
    {
        if (_activeProgress == null)
            return;
        if ((index & LoopProgressMask) != 0)
            return;
        if (_loopBandSpan <= 0)
        {
            _activeProgress.ThrowIfCancelled();
            return;
        }
        _activeProgress.ReportStage(_loopBandStart, _loopBandSpan, count > 0 ? (double)index / count : 0d);
    }

    private void ClearLoopProgress()
    {
        _activeProgress = null;
        _loopBandStart = 0;
        _loopBandSpan = 0;
    }

    /// <summary>
    /// Computes the lowest natural frequencies and mode shapes of the free structure.
    /// </summary>
    /// <remarks>
    /// Solves <c>K * u_i = lambda_i * M * u_i</c> for the smallest eigenvalues, with
    /// <c>K</c> the reduced stiffness (plus spring diagonal) and <c>M</c> the lumped nodal mass.
    /// The reported frequencies are <c>f_i = sqrt(lambda_i) / (2 * pi)</c>. Reported mode shapes
    /// are scaled to a maximum translation (or rotation) of one; mass-normalized shapes,
    /// participation factors, effective masses and effective mass ratios are reported as well.
    /// </remarks>
    public EigenResult Solve(Model model)
        => SolveWithSystem(model).Result;

    internal EigenSolveOutput SolveWithSystem(Model model)
    {
        Warnings.Clear();

        if (model == null)
            throw new ArgumentNullException(nameof(model));
        if (NumModes <= 0)
            throw new ArgumentOutOfRangeException(nameof(NumModes), "NumModes must be positive.");

        var progress = new SolveProgress(Progress, CancellationToken);
        _activeProgress = progress;
        _loopBandStart = 0;
        _loopBandSpan = 0;
        var nonlinearSnapshot = NonlinearStateSnapshot.Capture(model);
        try
        {
            progress.Report(0.00);
            var assembler = new LinearStaticSolver();
            if (assembler.HasNonlinearState(model))
            {
                assembler.ResetNonlinearState(model);
                if (model.Elements.OfType<StatusTrussElementBase>().Any())
                {
                    Warnings.Add("Tension/compression-only elements are treated as fully active (bidirectional) in eigenvalue analysis.");
                }

                if (model.SurfaceSprings != null)
                {
                    if (model.SurfaceSprings.Any(s => s != null && s.CompressionOnly))
                    {
                        Warnings.Add("Compression-only surface springs are treated as bidirectional springs in eigenvalue analysis.");
                    }
                }
            }
            // Assemble the boundary-condition reduced system. Stiffness solves in work
            // DOF space; the mass matrix is reduced under the diaphragm transform to free DOF space.
            var sys = DynamicSystemAssembler.Assemble(model, assembler, Warnings, progress, 0.00, 0.15);
            var cache = sys.Cache;
            var dofMap = sys.DofMap;
            var transform = sys.Transform;
            var spaceK = sys.SpaceK;
            var spaceMap = sys.SpaceMap;
            var spaceDof = sys.SpaceDof;
            var reducedIndex = sys.ReducedIndex;
            var freeDof = sys.FreeDof;
            var nf = sys.Nf;
            var massKg = sys.MassKgByDof;
            if (nf == 0)
                throw new InvalidOperationException("Eigenvalue analysis failed: no free DOF (all DOFs are fixed).");

            var mass = sys.CreateMassOperator();
            var positiveMass = mass.PositiveDiagonalCount;
            if (positiveMass == 0)
            {
                throw new InvalidOperationException(
                    "Eigenvalue analysis failed: model has no mass. Set material density, or add LoadToMass or NodalMass.");
            }

            var requested = NumModes;
            if (requested > positiveMass)
            {
                Warnings.Add($"Requested NumModes={requested} exceeds the number of massive free DOFs ({positiveMass}). Clamped to {positiveMass}.");
                requested = positiveMass;
            }

            // Factorize the reduced stiffness once; the Lanczos operator is K^-1 * M with M-inner products.
            progress.Report(0.15);
            var springDiagonal = sys.SpringDiagonal;
            var chol = CreateCholeskyWithFallback(spaceK, reducedIndex, nf, springDiagonal, freeDof, model, spaceMap, assembler);
            progress.Report(0.35);
            var modes = RunLanczos(chol, mass, nf, requested, progress);
            progress.Report(0.90);
            if (modes.Count < requested)
            {
                Warnings.Add($"Only {modes.Count} of {requested} requested modes converged within the iteration limit.");
            }

            var result = new EigenResult();
            result.SetNodeIds(model.Nodes.Select(n => n.Id).ToArray());

            // Collect the normalized nodal mode shapes for the modal properties.
            var workModeShapes = new List<IReadOnlyList<double>>(modes.Count);

            foreach (var mode in modes)
            {
                var lambda = mode.Lambda;
                var omega = Math.Sqrt(lambda);
                var frequency = omega / (2.0 * Math.PI);

                var full = new double[spaceDof];
                for (int i = 0; i < nf; i++)
                    full[freeDof[i]] = mode.Vector[i];

                var expanded = transform == null ? full : transform.Expand(full);

                var v = Vector<double>.Build.DenseOfArray(expanded);
                var vNodal = assembler.ExpandToLegacyDisplacements(v, model.Nodes.Count * dof, dofMap);

                double maxTrans = 0;
                double maxRot = 0;

                for (int k = 0; k < vNodal.Count; k++)
                {
                    if ((k % dof) <= 2)
                        maxTrans = Math.Max(maxTrans, Math.Abs(vNodal[k]));
                    else
                        maxRot = Math.Max(maxRot, Math.Abs(vNodal[k]));
                }

                double scale = maxTrans > 0 ? maxTrans : maxRot;
                if (scale > 0)
                    vNodal /= scale;

                result.Eigenvalues.Add(lambda);
                result.AngularFrequencies.Add(omega);
                result.Frequencies.Add(frequency);
                result.Periods.Add(frequency > 0 ? 1.0 / frequency : double.PositiveInfinity);
                result.AddModeShape(vNodal);
                workModeShapes.Add(vNodal.ToArray());
            }

            result.NumModes = modes.Count;

            // Modal participation factors, effective masses and mass ratios from the nodal mass and mode shapes.
            var unrestrained = ModelMassCalculator.BuildUnrestrainedMask(model, assembler, dofMap, cache);
            var modal = ModalPropertiesCalculator.Compute(massKg, unrestrained, workModeShapes);
            result.SetModalProperties(
                modal.MassNormalizedModeShapes,
                modal.ParticipationFactors,
                modal.EffectiveMasses,
                modal.EffectiveMassRatios,
                modal.UnrestrainedTotalMass);

            Warnings.AddRange(assembler.Warnings);
            progress.Complete();
            return new EigenSolveOutput(result, sys, modes);
        }
        finally
        {
            nonlinearSnapshot.Restore();
            ClearLoopProgress();
        }
    }

    private SparseCholesky CreateCholeskyWithFallback(
        CompressedColumnStorage<double> globalK,
        int[] reducedIndex,
        int nf,
        double[] baseDiag,
        int[] freeDof,
        Model model,
        GlobalDofMap dofMap,
        LinearStaticSolver assembler)
    {
        _activeProgress?.ThrowIfCancelled();
        var reduced = LinearStaticSolver.BuildReducedStiffness(globalK, reducedIndex, nf, baseDiag);
        // SparseCholesky.Create throws a non-specific Exception (GetType() == typeof(Exception))
        // for not-positive-definite matrices. Only that is the singular/regularization case.
        try
        {
            return SparseCholesky.Create(reduced, CSparse.ColumnOrdering.MinimumDegreeAtPlusA);
        }
        catch (Exception ex) when (IsNotPositiveDefinite(ex))
        {
            if (!EnableAutoRegularization)
                throw new InvalidOperationException(
                    "Eigenvalue analysis failed: stiffness matrix is singular or not positive definite. Check supports and element connectivity, or enable auto regularization.");
        }

        // Retry with rotational and translational regularization added to the diagonal.
        _activeProgress?.ThrowIfCancelled();

        var boosted = (double[])baseDiag.Clone();
        assembler.AddRotationalRegDiagonal(boosted, freeDof, model, dofMap);
        assembler.AddTranslationalRegDiagonal(boosted, freeDof, model, dofMap);
        var reduced2 = LinearStaticSolver.BuildReducedStiffness(globalK, reducedIndex, nf, boosted);
        try
        {
            var chol = SparseCholesky.Create(reduced2, CSparse.ColumnOrdering.MinimumDegreeAtPlusA);
            Warnings.Add("Stiffness matrix was singular or not positive definite; automatic regularization was applied. Near-zero frequency modes may be spurious (mechanism or unconstrained rigid-body motion).");
            return chol;
        }
        catch (Exception ex) when (IsNotPositiveDefinite(ex))
        {
            throw new InvalidOperationException(
                "Eigenvalue analysis failed: stiffness matrix remains singular after regularization. Check supports and element connectivity.");
        }
    }

    /// <summary>
    /// CSparse raises <c>new Exception(...)</c> (GetType() == typeof(Exception)) when a
    /// Cholesky factorization encounters a zero or negative pivot. Keep this filter exact
    /// so configuration exceptions (InvalidOperationException / ArgumentException) are not swallowed.
    /// </summary>
    private static bool IsNotPositiveDefinite(Exception ex) => ex.GetType() == typeof(Exception);

    /// <summary>
    /// Symmetric Lanczos to selectively compute the smallest generalized eigenvalues of K*x = lambda*M*x.
    /// Operator op = K^-1 * M per step; inner products use M. Ritz values theta give lambda = 1/theta;
    /// convergence = tridiagonal residual.
    /// </summary>
    private List<EigenPair> RunLanczos(SparseCholesky chol, IMassOperator mass, int nf, int numModes,
        SolveProgress progress)
    {
        int maxIter = MaxIterations > 0 ? MaxIterations : Math.Max(3 * numModes + 20, 100);
        int massCap = mass.PositiveDiagonalCount;

        var rng = new Random(RandomSeed);
        var converged = new List<EigenPair>();
        var allQ = new List<double[]>();
        int totalIter = 0;
        bool hitCap = false;

        while (totalIter < maxIter && allQ.Count < massCap)
        {
            int needed = numModes - converged.Count;
            bool oneOff = needed <= 0;
            if (oneOff) needed = 1;       // spend this run on a single independent mode

            var alpha = new List<double>();
            var beta = new List<double>();
            var q = new List<double[]>();

            var start = NewStartVector(chol, mass, nf, allQ, rng);
            if (start == null)
            {
                hitCap = true;
                break;
            }
            q.Add(start);
            allQ.Add(start);

            double bLast = 0;
            double anyTheta = 0;

            while (totalIter < maxIter)
            {
                totalIter++;
                progress.ReportStage(0.35, 0.55, (double)totalIter / maxIter);

                int j = q.Count - 1;
                var w = ApplyOperator(chol, mass, q[j]);                  // A = K^-1*M q
                double a = MDot(w, q[j], mass);
                alpha.Add(a);
                anyTheta = Math.Max(anyTheta, Math.Abs(a));
                AddScaled(w, q[j], -a);
                if (j > 0) AddScaled(w, q[j - 1], -beta[j - 1]);

                for (int pass = 0; pass < 2; pass++)                     // M-orthogonalize vs EVERY prior Q
                {
                    foreach (var prev in allQ)
                    {
                        double ov = MDot(w, prev, mass);
                        if (ov != 0) AddScaled(w, prev, -ov);
                    }
                }

                bLast = Math.Sqrt(Math.Max(0.0, MDot(w, w, mass)));
                var ritz = ComputeRitzPairs(alpha, beta, bLast);
                if (AllConverged(ritz, Math.Min(needed, ritz.Length))
                    || anyTheta <= 0 || bLast <= BreakdownRelativeTolerance * anyTheta || allQ.Count >= massCap)
                    break;                                               // exhaustion/breakdown -> restart

                Scale(w, 1.0 / bLast);
                beta.Add(bLast);
                q.Add(w);
                allQ.Add(w);
            }

            var harvest = Harvest(ComputeRitzPairs(alpha, beta, bLast), q, mass, needed);
            if (!oneOff)
            {
                converged.AddRange(harvest);                              // initial: harvest all requested
            }
            else
            {
                // singleton run: keep candidates only if one lies below the current highest kept eigenvalue
                converged.Sort((x, y) => x.Lambda.CompareTo(y.Lambda));
                double cutoff = converged[numModes - 1].Lambda;
                bool independent = harvest.Any(p => p.Lambda < cutoff * (1.0 - 1e-10));
                if (!independent) { hitCap = true; break; }               // exhausted multiplicity -> stop
                converged.AddRange(harvest);
                converged.Sort((x, y) => x.Lambda.CompareTo(y.Lambda));
                if (converged.Count > numModes) converged.RemoveRange(numModes, converged.Count - numModes);
            }
        }
        if (allQ.Count >= massCap) hitCap = true;                        // truncated at the massive-DOF cap

        converged.Sort((x, y) => x.Lambda.CompareTo(y.Lambda));
        if (converged.Count > numModes)
            converged.RemoveRange(numModes, converged.Count - numModes);
        if (converged.Count >= numModes && !hitCap)
            Warnings.Add("Degenerate-mode verification was truncated by the iteration limit. Closely spaced modes may be missing.");
        return converged;
    }

    /// <summary>Generates a fresh M-orthogonal unit basis vector, or null once no independent subspace remains.</summary>
    private double[]? NewStartVector(SparseCholesky chol, IMassOperator mass, int nf,
        List<double[]> allQ, Random rng)
    {
        const int maxTry = 5;
        for (int attempt = 0; attempt < maxTry; attempt++)
        {
            var v = new double[nf];
            for (int i = 0; i < nf; i++) v[i] = 2.0 * rng.NextDouble() - 1.0;
            var w = ApplyOperator(chol, mass, v);
            double raw = Math.Sqrt(Math.Max(0.0, MDot(w, w, mass)));
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var prev in allQ)
                {
                    double ov = MDot(w, prev, mass);
                    if (ov != 0) AddScaled(w, prev, -ov);
                }
            }
            double actual = Math.Sqrt(Math.Max(0.0, MDot(w, w, mass)));
            if (raw > 0 && actual > BreakdownRelativeTolerance * raw)
            {
                Scale(w, 1.0 / actual);
                return w;
            }
        }
        return null;
    }

    /// <summary>Tridiagonal eigenproblem: Ritz values sorted descending (theta_max..theta_min) with residual norms.</summary>
    private static ValueTuple<double, double, double[]>[] ComputeRitzPairs(
        List<double> alpha, List<double> beta, double b)
    {
        int j = alpha.Count;
        var T = Matrix<double>.Build.Dense(j, j);
        for (int i = 0; i < j; i++)
        {
            T[i, i] = alpha[i];
            if (i + 1 < j) { T[i, i + 1] = beta[i]; T[i + 1, i] = beta[i]; }
        }
        var evd = T.Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Symmetric);

        var result = new ValueTuple<double, double, double[]>[j];
        for (int k = 0; k < j; k++)
        {
            double theta = evd.EigenValues[k].Real;
            var s = evd.EigenVectors.Column(k).ToArray();
            double resid = Math.Abs(b * s[j - 1]);
            result[k] = (theta, resid, s);
        }
        System.Array.Sort(result, (p, q) => q.Item1.CompareTo(p.Item1));  // descending theta
        return result;
    }

    private bool AllConverged(ValueTuple<double, double, double[]>[] ritz, int needed)
    {
        if (needed <= 0 || ritz.Length < needed) return false;
        for (int i = 0; i < needed; i++)
        {
            if (ritz[i].Item1 <= 0) return false;
            if (ritz[i].Item2 > Tolerance * ritz[i].Item1) return false;
        }
        return true;
    }

    private List<EigenPair> Harvest(ValueTuple<double, double, double[]>[] ritz,
        List<double[]> runQ, IMassOperator mass, int needed)
    {
        var harvest = new List<EigenPair>();
        foreach (var (theta, resid, s) in ritz)
        {
            if (harvest.Count >= needed) break;
            if (theta <= 0 || resid > Tolerance * theta) continue;
            var x = new double[runQ[0].Length];
            for (int i = 0; i < s.Length; i++) AddScaled(x, runQ[i], s[i]);
            double m = Math.Sqrt(Math.Max(0.0, MDot(x, x, mass)));
            if (m <= 0) continue;
            Scale(x, 1.0 / m);
            harvest.Add(new EigenPair { Lambda = 1.0 / theta, Vector = x });
        }
        return harvest;
    }

    private static double[] ApplyOperator(SparseCholesky chol, IMassOperator mass, double[] v)
    {
        int n = v.Length;
        var t = new double[n];
        mass.Multiply(v, t);      // M * v
        var w = new double[n];
        chol.Solve(t, w);         // K^-1 * (M v)
        return w;
    }

    private static double MDot(double[] a, double[] b, IMassOperator mass)
    {
        return mass.QuadForm(a, b);
    }

    private static void AddScaled(double[] target, double[] source, double factor)
    {
        for (int i = 0; i < target.Length; i++)
            target[i] += factor * source[i];
    }

    private static void Scale(double[] v, double factor)
    {
        for (int i = 0; i < v.Length; i++)
            v[i] *= factor;
    }

    /// <summary>Lumped nodal mass vector over equation DOFs, in [tonne].</summary>
    internal double[] BuildLumpedMassVector(
        Model model, LinearStaticSolver assembler, GlobalDofMap dofMap, ElementSolveCache cache)
    {
        var massKg = ModelMassCalculator.BuildNodalMassKgByDof(model, assembler, dofMap, cache, Warnings, ReportLoopProgress);
        return ModelMassCalculator.ToEquationTonnes(massKg, model.Nodes.Count, dofMap);
    }

    internal sealed class EigenPair
    {
        public double Lambda;
        public double[] Vector = Array.Empty<double>();
    }
}

/// <summary>Diagonal (lumped) mass: M[i,i] = diag[i], zero elsewhere.</summary>
internal sealed class DiagonalMass : IMassOperator
{
    private readonly double[] _diag;

    public DiagonalMass(double[] diag)
    {
        _diag = diag;
    }

    public void Multiply(double[] v, double[] result)
    {
        for (int i = 0; i < _diag.Length; i++)
            result[i] = _diag[i] * v[i];
    }

    public double QuadForm(double[] a, double[] b)
    {
        double s = 0;
        for (int i = 0; i < _diag.Length; i++)
            s += a[i] * _diag[i] * b[i];
        return s;
    }

    public int PositiveDiagonalCount
    {
        get
        {
            int n = 0;
            for (int i = 0; i < _diag.Length; i++)
                if (_diag[i] > 0) n++;
            return n;
        }
    }
}

/// <summary>Sparse mass M: a general symmetric sparse matrix.</summary>
internal sealed class SparseMass : IMassOperator
{
    private readonly CompressedColumnStorage<double> _m;
    private readonly double[] _diag;
    private readonly double[] _tmp;

    public SparseMass(CompressedColumnStorage<double> m)
    {
        _m = m;
        _tmp = new double[m.RowCount];
        _diag = DynamicSystemAssembler.ExtractDiagonal(m);
    }

    public void Multiply(double[] v, double[] result)
    {
        _m.Multiply(v, result);
    }

    public double QuadForm(double[] a, double[] b)
    {
        _m.Multiply(b, _tmp);
        double s = 0;
        for (int i = 0; i < a.Length; i++)
            s += a[i] * _tmp[i];
        return s;
    }

    public int PositiveDiagonalCount
    {
        get
        {
            int n = 0;
            for (int i = 0; i < _diag.Length; i++)
                if (_diag[i] > 0) n++;
            return n;
        }
    }
}

/// <summary>Bundles the frequency/mode-shape result with the assembled dynamic system and raw eigenpairs for the typed solve path.</summary>
internal sealed class EigenSolveOutput
{
    public EigenSolveOutput(EigenResult result, DynamicSystem system, IReadOnlyList<EigenSolver.EigenPair> modes)
    {
        Result = result;
        System = system;
        Modes = modes;
    }

    public EigenResult Result { get; }
    public DynamicSystem System { get; }
    public IReadOnlyList<EigenSolver.EigenPair> Modes { get; }
}
