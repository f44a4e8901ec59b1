using System;
using CSparse;
using CSparse.Double.Factorization;
using CSparse.Storage;

namespace FEMur.Solver;

/// <summary>Newmark-β integrator over the free DOFs. The effective stiffness
/// K̂ = (1 + γβR/(βdt))K + a₀M is factorized once; the Rayleigh damping prediction term
/// is assembled two-term (α·M·… + βR·K·…) per step.</summary>
internal sealed class NewmarkIntegrator
{
    private readonly CompressedColumnStorage<double> _k, _m;
    private readonly SparseCholesky _kHat;
    private readonly double _alpha, _betaR, _dt, _beta, _gamma;

    private NewmarkIntegrator(CompressedColumnStorage<double> k, CompressedColumnStorage<double> m,
        SparseCholesky kHat, double alpha, double betaR, double dt, double beta, double gamma)
    {
        _k = k;
        _m = m;
        _kHat = kHat;
        _alpha = alpha;
        _betaR = betaR;
        _dt = dt;
        _beta = beta;
        _gamma = gamma;
    }

    /// <summary>Returns null when the effective stiffness cannot be factorized (structure
    /// with mechanisms).</summary>
    public static NewmarkIntegrator TryCreate(CompressedColumnStorage<double> k,
        CompressedColumnStorage<double> m, double rayleighAlpha, double rayleighBeta,
        double dt, double newmarkBeta, double newmarkGamma)
    {
        double g0 = 1.0 + newmarkGamma * rayleighBeta / (newmarkBeta * dt);
        double m0 = 1.0 / (newmarkBeta * dt * dt) + newmarkGamma * rayleighAlpha / (newmarkBeta * dt);
        CompressedColumnStorage<double> kHatMatrix = DynamicSystemAssembler.AddScaled(k, g0, m, m0);
        if (kHatMatrix.Values == null || kHatMatrix.Values.Length == 0)
            return null;
        SparseCholesky kHat;
        try
        {
            kHat = SparseCholesky.Create(kHatMatrix, ColumnOrdering.MinimumDegreeAtPlusA);
        }
        catch (Exception e) when (e.GetType() == typeof(Exception))
        {
            return null; // mechanisms remain → K̂ not positive definite
        }
        return new NewmarkIntegrator(k, m, kHat, rayleighAlpha, rayleighBeta, dt, newmarkBeta, newmarkGamma);
    }

    /// <param name="loadAt">writes the excitation vector at time index i into the buffer</param>
    /// <param name="onStep">step index, displacement/velocity/acceleration answers
    /// (buffers are reused between steps — copy before retaining)</param>
    public void Run(int stepCount, Action<int, double[]> loadAt, Action<int, double[], double[], double[]> onStep)
    {
        int n = _m.RowCount;
        var u = new double[n];
        var v = new double[n];
        var a = new double[n];

        // t=0 initial condition a₀ = M⁻¹(p₀ − C·v₀ − K·u₀) — v₀=u₀=0, so a₀ = M⁻¹·p₀
        // (undamped on zero state); built without calling Inverse() on M.
        var p0 = new double[n];
        loadAt(0, p0);
        InitialAcceleration(p0, a);
        onStep(0, u, v, a);

        double beta = _beta, gamma = _gamma, dt = _dt;
        double g0 = 1.0 / (beta * dt * dt) + gamma * _alpha / (beta * dt);   // a₀
        double gV = 1.0 / (beta * dt) + (gamma / beta - 1.0) * _alpha;       // a₂ (displacement part)
        double gA = 1.0 / (2.0 * beta) - 1.0 + dt * (gamma / (2.0 * beta) - 1.0) * _alpha; // a₃
        double betaV = gamma * _betaR / (beta * dt);                         // a₄
        double betaA = (gamma / beta - 1.0) * _betaR;                        // a₅
        double betaG = dt * (gamma / (2.0 * beta) - 1.0) * _betaR;           // a₆

        var pHat = new double[n];
        var prevBetaU = new double[n];
        var tmp = new double[n];
        var unext = new double[n];

        for (int i = 1; i <= stepCount; i++)
        {
            Array.Clear(p0, 0, n);
            loadAt(i, p0);

            // Prediction terms from the current (uₙ = u, v, a) triple.
            for (int j = 0; j < n; j++)
            {
                pHat[j] = g0 * u[j] + gV * v[j] + gA * a[j];
                prevBetaU[j] = betaV * u[j] + betaA * v[j] + betaG * a[j];
            }
            Array.Clear(tmp, 0, n);
            _m.Multiply(pHat, tmp);            // M·pHat
            for (int j = 0; j < n; j++)
                tmp[j] = p0[j] + tmp[j];       // p̂ = pₙ₊₁ + M·pHat (+ K·prevBetaU)
            if (_betaR != 0.0)
            {
                Array.Clear(unext, 0, n);
                _k.Multiply(prevBetaU, unext); // reuse as scratch for K·prevBetaU
                for (int j = 0; j < n; j++)
                    tmp[j] += unext[j];
            }
            _kHat.Solve(tmp, unext);           // uₙ₊₁

            for (int j = 0; j < n; j++)
            {
                double du = unext[j] - u[j];
                double vNext = (gamma / (beta * dt)) * du + (1.0 - gamma / beta) * v[j]
                    + dt * (1.0 - gamma / (2.0 * beta)) * a[j];
                double aNext = du / (beta * dt * dt) - v[j] / (beta * dt)
                    - (1.0 / (2.0 * beta) - 1.0) * a[j];
                u[j] = unext[j];
                v[j] = vNext;
                a[j] = aNext;
            }
            onStep(i, u, v, a);
        }
    }

    /// <summary>a₀ = M⁻¹·p₀ restricted to the DOFs with positive mass (massless DOFs have
    /// no dynamic equation and keep zero acceleration), solved against the reduced M.</summary>
    private void InitialAcceleration(double[] p0, double[] a0)
    {
        int n = p0.Length;
        Array.Clear(a0, 0, n);
        bool anyLoad = false;
        for (int i = 0; i < n; i++)
            if (p0[i] != 0.0) { anyLoad = true; break; }
        if (!anyLoad)
            return;

        double[] diagM = DynamicSystemAssembler.ExtractDiagonal(_m);
        var sel = new int[n];
        int used = 0;
        for (int i = 0; i < n; i++)
            sel[i] = diagM[i] > 0.0 ? used++ : -1;
        if (used == 0)
            return;

        CompressedColumnStorage<double> mRed = LinearStaticSolver.BuildReducedStiffness(_m, sel, used, new double[used]);
        var pRed = new double[used];
        for (int i = 0; i < n; i++)
            if (sel[i] >= 0) pRed[sel[i]] = p0[i];
        var aRed = new double[used];
        SparseCholesky.Create(mRed, ColumnOrdering.MinimumDegreeAtPlusA).Solve(pRed, aRed);
        for (int i = 0; i < n; i++)
            if (sel[i] >= 0) a0[i] = aRed[sel[i]];
    }
}
