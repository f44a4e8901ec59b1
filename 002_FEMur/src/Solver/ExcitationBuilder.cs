/*
 * Turns the time history loads of one resolved load case into excitation patterns, each a fixed
 * load vector in equation order times a factor Scale·Function(t). Build dispatches on the load
 * type. Point loads become a six-component nodal vector, and composite loads reuse the static
 * assembly of their source load case. Ground motions become minus the lumped mass on the DOFs of
 * the chosen direction. Any other load type yields no pattern.
 */
using MathNet.Numerics.LinearAlgebra;
using FEMur.Loads;
using FEMur.Models;

namespace FEMur.Solver;

/// <summary>One excitation pattern of a time history load case: a fixed load vector
/// scaled by a time function.</summary>
internal sealed class ExcitationPattern
{
    public ExcitationPattern(double[] equationVector, TimeFunction function,
        double scale, int groundDirection)
    {
        EquationVector = equationVector;
        Function = function;
        Scale = scale;
        GroundDirection = groundDirection;
    }

    /// <summary>Load vector in equation order.</summary>
    public double[] EquationVector { get; }
    public TimeFunction Function { get; }
    /// <summary>Factor multiplier applied as Function(t) × Scale.</summary>
    public double Scale { get; }
    /// <summary>GroundMotion direction, -1 otherwise.</summary>
    public int GroundDirection { get; }

    /// <summary>
    /// Build passes −1 for point and composite loads, so only ground-motion patterns carry a
    /// non-negative direction, which the output recorder uses as an index into the ground
    /// acceleration.
    /// </summary>
    public bool IsGroundMotion => GroundDirection >= 0;

    /// <summary>Factor multiplier of this pattern at time τ.</summary>
    public double FactorAt(double time) => Scale * Function.ValueAt(time);
}

/// <summary>Converts the resolved load case's TimeHistoryPointLoad/TimeHistoryLoad/GroundMotion
/// entries into excitation patterns.</summary>
internal static class ExcitationBuilder
{
    public static List<ExcitationPattern> Build(Model model, DynamicSystem sys,
        IEnumerable<Load> caseLoads, List<string> warnings)
    {
        var patterns = new List<ExcitationPattern>();
        // The load-case groups are built once, at the first composite load, and reused by every
        // later one.
        LoadCaseGroups groups = null;

        foreach (Load load in caseLoads)
        {
            switch (load)
            {
                case TimeHistoryPointLoad th:
                    patterns.Add(new ExcitationPattern(
                        BuildPointLoadVector(sys, th), th.Function, 1.0, -1));
                    break;
                case TimeHistoryLoad tl:
                    groups ??= LoadCaseGroups.Build(model.Loads);
                    // An unknown source case throws here, whereas
                    // TimeHistoryLoadTerms.ResolveSourceLoads skips it.
                    if (!groups.Groups.TryGetValue(tl.SourceCase, out List<Load> source))
                        throw new ArgumentException(
                            $"TimeHistoryLoad refers to unknown load case '{tl.SourceCase}'.");
                    if (source.Any(l => l is PointDisplacement))
                    {
                        var w = $"TimeHistoryLoad: prescribed displacements in load case " +
                                $"'{tl.SourceCase}' are ignored.";
                        // The message text is the de-duplication key, so two composite loads on
                        // the same source case add only one warning.
                        if (!warnings.Contains(w)) warnings.Add(w);
                    }
                    // Assembled once for the whole step axis from the source load case.
                    double[] vector = sys.Assembler.AssembleGlobalLoadForCase(
                        model, source, sys.DofMap, sys.Cache).ToArray();
                    patterns.Add(new ExcitationPattern(vector, tl.Function, tl.Scale, -1));
                    break;
                case GroundMotion gm:
                    // The enum's numeric value serves both as the per-node DOF index given to the
                    // DOF map and as the stored ground direction.
                    int dir = (int)gm.Direction;
                    patterns.Add(new ExcitationPattern(BuildGroundVector(model, sys, dir),
                        gm.Function, gm.Scale, dir));
                    break;
            }
        }
        return patterns;
    }

    /// <summary>DOF order Fx,Fy,Fz,Mx,My,Mz, sign NOT flipped.</summary>
    private static double[] BuildPointLoadVector(DynamicSystem sys, TimeHistoryPointLoad load)
    {
        // A negative index means the node id is not in the model.
        int node = sys.Cache.GetNodeIndex(load.NodeId);
        if (node < 0)
            throw new ArgumentException($"TimeHistoryPointLoad refers to unknown NodeId={load.NodeId}");
        var vector = Vector<double>.Build.Dense(sys.DofMap.TotalEquationDof);
        // Local DOF indices 0 to 5 receive force X, Y, Z, then moment X, Y, Z. Each call passes a
        // label naming the load and component.
        sys.Assembler.AddNodalLoad(vector, sys.DofMap, node, 0, load.Force.X,
            $"TimeHistoryPointLoad(NodeId={load.NodeId}) Fx");
        sys.Assembler.AddNodalLoad(vector, sys.DofMap, node, 1, load.Force.Y,
            $"TimeHistoryPointLoad(NodeId={load.NodeId}) Fy");
        sys.Assembler.AddNodalLoad(vector, sys.DofMap, node, 2, load.Force.Z,
            $"TimeHistoryPointLoad(NodeId={load.NodeId}) Fz");
        sys.Assembler.AddNodalLoad(vector, sys.DofMap, node, 3, load.Moment.X,
            $"TimeHistoryPointLoad(NodeId={load.NodeId}) Mx");
        sys.Assembler.AddNodalLoad(vector, sys.DofMap, node, 4, load.Moment.Y,
            $"TimeHistoryPointLoad(NodeId={load.NodeId}) My");
        sys.Assembler.AddNodalLoad(vector, sys.DofMap, node, 5, load.Moment.Z,
            $"TimeHistoryPointLoad(NodeId={load.NodeId}) Mz");
        return vector.ToArray();
    }

    /// <summary>p(t) = Function(t)·Scale · (−M·L_d) per node — the ground-motion
    /// excitation through the lumped mass.</summary>
    private static double[] BuildGroundVector(Model model, DynamicSystem sys, int direction)
    {
        // Each node's DOF in the ground direction gets the negative of its diagonal equation mass,
        // and nodes without an equation there stay 0. Example: mass 2.0 at equation 5 gives
        // vector[5] = −2.0, so with Scale 9.81 and Function(t) = 0.5 the step load is −9.81.
        var vector = new double[sys.DofMap.TotalEquationDof];
        for (int n = 0; n < model.Nodes.Count; n++)
            if (sys.DofMap.TryGetEquationIndex(n, direction, out int eq))
                vector[eq] = -sys.MassEq[eq];
        return vector;
    }
}
