/*
 * Turns each integrator step into exported results. It checks the free-DOF response for divergence
 * and expands it to a six-components-per-node layout. It then rebuilds the step's applied force
 * from the excitation patterns and derives the support reactions. Every step feeds the
 * EnvelopeTracker, but only steps flagged for storage are appended to the time, response,
 * ground-acceleration and reaction series that ToResult returns with the envelope. Node order
 * follows model.Nodes for both the series and the envelope.
 */
using FEMur.Geometry;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Results;
using FEMur.Supports;

namespace FEMur.Solver;

/// <summary>Per-step export and support reactions of the time history analysis.</summary>
internal sealed class TimeHistoryOutputRecorder
{
    private const int dof = 6;
    private readonly Model _model;
    private readonly DynamicSystem _sys;
    private readonly List<ExcitationPattern> _patterns;
    private readonly string _caseName;
    private readonly double _alpha;
    private readonly double _betaR;
    private readonly string _divergenceHint;
    /// <summary>
    /// This force buffer in equation order is shared across steps; BuildForce clears it each time.
    /// </summary>
    private readonly double[] _forceEq;
    private readonly ElementForceRecovery _recovery;
    private readonly EnvelopeTracker _envelope;
    private readonly List<double> _times = new List<double>();
    private readonly List<double[]> _displacements = new List<double[]>();
    private readonly List<double[]> _velocities = new List<double[]>();
    private readonly List<double[]> _accelerations = new List<double[]>();
    private readonly List<Vector3> _ground = new List<Vector3>();
    private readonly List<List<ReactionForce>> _reactions = new List<List<ReactionForce>>();

    public TimeHistoryOutputRecorder(Model model, DynamicSystem sys, List<ExcitationPattern> patterns,
        string caseName, double alpha, double betaR, string divergenceHint, ElementForceRecovery recovery)
    {
        _recovery = recovery;
        _envelope = new EnvelopeTracker(model.Nodes.Select(n => n.Id).ToArray());
        _model = model;
        _sys = sys;
        _patterns = patterns;
        _caseName = caseName;
        _alpha = alpha;
        _betaR = betaR;
        _divergenceHint = divergenceHint;
        _forceEq = new double[sys.DofMap.TotalEquationDof];
    }

    /// <param name="store">true = keep this step in the result series; false = envelope-only
    /// step. The divergence check and the envelope run on every step.</param>
    public void Record(double time, double[] uFree, double[] vFree, double[] aFree, bool store)
    {
        // Only displacement and acceleration are checked; a single NaN or infinity throws with the
        // case name, the time and the divergence hint.
        if (HasNonFiniteValue(uFree) || HasNonFiniteValue(aFree))
            throw new InvalidOperationException(
                $"Time history analysis failed in load case '{_caseName}': the response diverged " +
                $"to NaN/Infinity at t={time:G6} s.{_divergenceHint}");

        int nodeCount = _model.Nodes.Count;
        double[] uEq = _sys.ExpandFreeToEquation(uFree);
        double[] vEq = _sys.ExpandFreeToEquation(vFree);
        double[] aEq = _sys.ExpandFreeToEquation(aFree);
        // Reactions use the equation-ordered vectors, while the envelope and the stored series use
        // the per-node layout.
        double[] uLegacy = ToLegacy(_sys.DofMap, uEq, nodeCount);
        double[] vLegacy = ToLegacy(_sys.DofMap, vEq, nodeCount);
        double[] aLegacy = ToLegacy(_sys.DofMap, aEq, nodeCount);

        Vector3 ground = GroundAccelerationAt(_patterns, time);
        BuildForce(_patterns, time, _forceEq);
        List<ReactionForce> reactions = CalcReactions(_model, _sys, uEq, vEq, aEq, _forceEq, _alpha, _betaR);

        // export "total acceleration" = relative acceleration + ground part at its nodes
        // (translational DOFs 0..2 of every node)
        double[] totalAcc = (double[])aLegacy.Clone();
        for (int i = 0; i < nodeCount; i++)
        {
            totalAcc[i * dof] += ground.X;
            totalAcc[i * dof + 1] += ground.Y;
            totalAcc[i * dof + 2] += ground.Z;
        }

        // Element forces are recovered from displacement on every step, including steps that are
        // not stored.
        _envelope.Update(time, uLegacy, vLegacy, totalAcc, reactions, _recovery.Compute(uLegacy, time));

        if (!store)
            return;

        _times.Add(time);
        _displacements.Add(uLegacy);
        _velocities.Add(vLegacy);
        _accelerations.Add(aLegacy);
        _ground.Add(ground);
        _reactions.Add(reactions);
    }

    public TimeHistoryResult ToResult(double dt, int outputInterval) =>
        new TimeHistoryResult(
            _caseName, dt, outputInterval,
            _patterns.Any(p => p.IsGroundMotion),
            _model.Nodes.Select(n => n.Id).ToArray(),
            _times, _displacements, _velocities, _accelerations, _ground, _reactions,
            _envelope.ToEnvelope());

    private static bool HasNonFiniteValue(double[] values)
    {
        for (int i = 0; i < values.Length; i++)
            if (double.IsNaN(values[i]) || double.IsInfinity(values[i]))
                return true;
        return false;
    }

    private static double[] ToLegacy(LinearStaticSolver.GlobalDofMap dofMap, double[] eq, int nodeCount)
    {
        var legacy = new double[nodeCount * dof];
        // Each equation value is written to its slot in the nodeCount × 6 array through
        // EquationToLegacy, and DOFs with no equation stay 0.
        for (int i = 0; i < dofMap.TotalEquationDof; i++)
            legacy[dofMap.EquationToLegacy[i]] = eq[i];
        return legacy;
    }

    /// <summary>a_g(t) = Σ_GroundMotion Function(t)·Scale per direction.</summary>
    private static Vector3 GroundAccelerationAt(List<ExcitationPattern> patterns, double time)
    {
        var acc = new double[3];
        foreach (ExcitationPattern pattern in patterns)
            if (pattern.IsGroundMotion)
                acc[pattern.GroundDirection] += pattern.FactorAt(time);
        return new Vector3(acc[0], acc[1], acc[2]);
    }

    /// <summary>force_eq = Σ_p factor_p(t)·e_p.</summary>
    private static void BuildForce(List<ExcitationPattern> patterns, double time, double[] force)
    {
        Array.Clear(force, 0, force.Length);
        foreach (ExcitationPattern pattern in patterns)
        {
            double f = pattern.FactorAt(time);
            // A zero factor adds nothing, so its loop is skipped. Example: factors 0.5 and 0 give
            // force = 0.5·e₁.
            if (f == 0)
                continue;
            for (int i = 0; i < force.Length; i++)
                force[i] += f * pattern.EquationVector[i];
        }
    }

    /// <summary>reaction_eq = K·(u + βR·v) + M·(a + α·v) − force_eq for fixed DOFs.
    /// Spring reaction = −k·u; free DOFs and DOFs without an equation → 0.</summary>
    private static List<ReactionForce> CalcReactions(Model model, DynamicSystem sys, double[] u, double[] v,
        double[] a, double[] force, double alpha, double betaR)
    {
        int n = u.Length;
        var uDamped = new double[n];
        // Adding βR·v folds the stiffness-proportional damping force into one product: K·(u +
        // βR·v) = K·u + βR·K·v.
        for (int i = 0; i < n; i++)
            uDamped[i] = u[i] + betaR * v[i];
        var kTerm = new double[n];
        // With no stored values, the stiffness term stays all zero.
        if (sys.MemberK.Values != null)
            sys.MemberK.Multiply(uDamped, kTerm);

        var reactions = new List<ReactionForce>();
        // One entry is made per support whose node is found, in model.Supports order; supports on
        // unknown nodes get none, and the envelope sums entries that share a node.
        foreach (Support s in model.Supports)
        {
            int nodeIndex = sys.Cache.GetNodeIndex(s.NodeId);
            if (nodeIndex < 0)
                continue;
            var f = new double[dof];
            for (int d = 0; d < dof; d++)
            {
                if (!sys.DofMap.TryGetEquationIndex(nodeIndex, d, out int eq))
                    continue; // DOF without equation → 0
                switch (s.Types[d])
                {
                    case SupportCondition.Fixed:
                        // The diagonal equation mass gives the inertia and mass-proportional
                        // damping per DOF. Example: stiffness term 100, mass 2, a = 3, α = 0.1, v
                        // = 5 and force 10 give 100 + 2·3.5 − 10 = 97.
                        f[d] = kTerm[eq] + sys.MassEq[eq] * (a[eq] + alpha * v[eq]) - force[eq];
                        break;
                    case SupportCondition.Spring:
                        // Example: stiffness 1000 and u = 0.002 give −2.
                        f[d] = -s.SpringStiffness[d] * u[eq];
                        break;
                    default: // Free: 0
                        break;
                }
            }
            reactions.Add(new ReactionForce(s.NodeId, f[0], f[1], f[2], f[3], f[4], f[5]));
        }
        return reactions;
    }
}
