using System;
using System.Collections.Generic;
using CSparse.Double;
using CSparse.Storage;
using FEMur.Common;
using FEMur.Elements;
using FEMur.Models;
using static FEMur.Solver.LinearStaticSolver;

namespace FEMur.Solver;

/// <summary>
/// Assembled dynamic (eigenvalue) system used by <see cref="EigenSolver"/>: the
/// boundary-condition reduced stiffness, the nodal mass in global orientation,
/// and the work-DOF ↔ free-DOF mapping.
/// </summary>
/// <remarks>
/// All mode shapes live in <b>free-DOF</b> vector space (length <see cref="Nf"/>);
/// anything that needs to expand to equation or nodal DOFs must go through the
/// mapping helpers.
/// </remarks>
internal sealed class DynamicSystem
{
    public LinearStaticSolver Assembler { get; }
    public LinearStaticSolver.ElementSolveCache Cache { get; }
    public LinearStaticSolver.GlobalDofMap DofMap { get; }
    public CompressedColumnStorage<double> MemberK { get; }
    public RigidDiaphragmTransform? Transform { get; }

    /// <summary>Global stiffness in work (equation) space.</summary>
    public CompressedColumnStorage<double> SpaceK { get; }
    public LinearStaticSolver.GlobalDofMap SpaceMap { get; }
    public int SpaceDof { get; }

    /// <summary>Per-equation-DOF nodal mass [kg] in global orientation, before any transform.</summary>
    public double[][] MassKgByDof { get; }

    /// <summary>Lumped diagonal mass in tonne units over equation DOFs.</summary>
    public double[] MassEq { get; }
    public CompressedColumnStorage<double>? SpaceMassSparse { get; }

    /// <summary>Work-DOF index → free index, or -1 for a fixed work DOF.</summary>
    public int[] ReducedIndex { get; }

    /// <summary>Free index → work-DOF index.</summary>
    public int[] FreeDof { get; }

    public int Nf => FreeDof.Length;
    public double[] SpringDiagonal { get; }

    public DynamicSystem(
        LinearStaticSolver assembler, ElementSolveCache cache, GlobalDofMap dofMap,
        CompressedColumnStorage<double> memberK, RigidDiaphragmTransform? transform,
        CompressedColumnStorage<double> spaceK, GlobalDofMap spaceMap, int spaceDof,
        double[][] massKgByDof, double[] massEq, CompressedColumnStorage<double>? spaceMassSparse,
        int[] reducedIndex, int[] freeDof, double[] springDiagonal)
    {
        Assembler = assembler;
        Cache = cache;
        DofMap = dofMap;
        MemberK = memberK;
        Transform = transform;
        SpaceK = spaceK;
        SpaceMap = spaceMap;
        SpaceDof = spaceDof;
        MassKgByDof = massKgByDof;
        MassEq = massEq;
        SpaceMassSparse = spaceMassSparse;
        ReducedIndex = reducedIndex;
        FreeDof = freeDof;
        SpringDiagonal = springDiagonal;
    }

    /// <summary>Creates the free-DOF mass operator: diagonal mass when no transform, sparse mass when transformed.</summary>
    public IMassOperator CreateMassOperator()
    {
        if (SpaceMassSparse == null)
            return new DiagonalMass(FreeMassDiagonal());

        // Reduce the work-space mass matrix via the boundary-condition map with a zero diagonal addition.
        var zeroDiag = new double[Nf];
        var massReduced = LinearStaticSolver.BuildReducedStiffness(SpaceMassSparse, ReducedIndex, Nf, zeroDiag);
        return new SparseMass(massReduced);
    }

    /// <summary>
    /// Builds the reduced mass matrix M_reduced in free-DOF space.
    /// </summary>
    /// <remarks>
    /// Uses the same BC-reduction code path as K_reduced
    /// (<see cref="LinearStaticSolver.BuildReducedStiffness"/>), with a zero diagonal addition.
    /// </remarks>
    public CompressedColumnStorage<double> BuildFreeMassMatrix()
    {
        if (SpaceMassSparse == null)
            return DynamicSystemAssembler.BuildDiagonalSparse(FreeMassDiagonal());

        var zero = new double[Nf];
        return LinearStaticSolver.BuildReducedStiffness(SpaceMassSparse, ReducedIndex, Nf, zero);
    }

    /// <summary>Applies the boundary-condition reduction to the global work-space stiffness.</summary>
    public CompressedColumnStorage<double> BuildFreeStiffness(double[] diagonal)
        => LinearStaticSolver.BuildReducedStiffness(SpaceK, ReducedIndex, Nf, diagonal);

    /// <summary>Expands a free-DOF vector to equation DOFs (work space, then diaphragm transform).</summary>
    public double[] ExpandFreeToEquation(double[] free)
    {
        var zspace = new double[SpaceDof];
        for (int i = 0; i < Nf; i++)
            zspace[FreeDof[i]] = free[i];
        return Transform != null ? Transform.Expand(zspace) : zspace;
    }

    /// <summary>Restricts an equation-DOF vector to free-DOF space.</summary>
    public double[] ReduceEquationToFree(double[] eq)
    {
        var space = Transform != null ? Transform.ReduceLoad(eq) : eq;
        var free = new double[Nf];
        for (int i = 0; i < Nf; i++)
            free[i] = space[FreeDof[i]];
        return free;
    }

    private double[] FreeMassDiagonal()
    {
        var diag = new double[Nf];
        for (int i = 0; i < Nf; i++)
            diag[i] = MassEq[FreeDof[i]];
        return diag;
    }
}

/// <summary>
/// Assembles the dynamic boundary-condition reduced system used by
/// <see cref="EigenSolver"/>.
/// </summary>
internal static class DynamicSystemAssembler
{
    private const int LoopProgressMask = 255;

    public static DynamicSystem Assemble(
        Model model, LinearStaticSolver assembler, List<string> warnings,
        SolveProgress progress, double bandStart, double bandSpan)
    {
        var third = bandSpan / 3d;
        assembler.SetLoopProgress(progress, bandStart, third);
        var cache = assembler.BuildElementSolveCache(model);
        var dofMap = assembler.BuildGlobalDofMap(model, cache);
        assembler.SetLoopProgress(progress, bandStart + third, third);
        var memberK = assembler.AssembleGlobalStiffness(model, dofMap, cache);
        var spaceK = assembler.AddSurfaceSpringStiffness(memberK, model, dofMap, cache);
        assembler.SetLoopProgress(progress, 0, 0);
        var transform = RigidDiaphragmTransform.TryBuild(model, dofMap, cache, warnings);
        var massStart = bandStart + third * 2d;
        var reportMass = new Action<int, int>((index, count) =>
        {
            if ((index & LoopProgressMask) != 0)
                return;
            if (third <= 0)
            {
                progress.ThrowIfCancelled();
                return;
            }
            progress.ReportStage(massStart, third, count > 0 ? (double)index / count : 0d);
        });
        var massKg = ModelMassCalculator.BuildNodalMassKgByDof(model, assembler, dofMap, cache, warnings, reportMass);
        var massTonnes = ModelMassCalculator.ToEquationTonnes(massKg, model.Nodes.Count, dofMap);

        // Build the boundary-condition reduced system (free DOF space).
        CompressedColumnStorage<double> reducedK;
        GlobalDofMap spaceMap;
        int spaceDof;
        CompressedColumnStorage<double>? spaceMassSparse;
        if (transform == null)
        {
            reducedK = spaceK;
            spaceMap = dofMap;
            spaceDof = dofMap.TotalEquationDof;
            spaceMassSparse = null;
        }
        else
        {
            reducedK = transform.ReduceStiffness(spaceK);
            spaceMap = transform.BuildWorkDofMap(dofMap);
            spaceDof = transform.ReducedDof;
            var massDiag = BuildDiagonalSparse(massTonnes);
            spaceMassSparse = transform.ReduceMass(massDiag);
        }

        var fixedDofs = assembler.CollectFixedSupportDof(model, spaceMap, cache);
        var reducedIndex = new int[spaceDof];
        var nf = 0;
        for (int i = 0; i < spaceDof; i++)
            reducedIndex[i] = fixedDofs.ContainsKey(i) ? -1 : nf++;
        var freeDof = new int[nf];
        for (int i = 0; i < spaceDof; i++)
        {
            if (reducedIndex[i] >= 0)
                freeDof[reducedIndex[i]] = i;
        }
        var springDiagonal = assembler.BuildSpringDiagonal(model, spaceMap, cache, reducedIndex, nf);

        return new DynamicSystem(assembler, cache, dofMap, memberK, transform, reducedK, spaceMap, spaceDof,
            massKg, massTonnes, spaceMassSparse, reducedIndex, freeDof, springDiagonal);
    }

    internal static CompressedColumnStorage<double> BuildDiagonalSparse(double[] diag)
    {
        int n = diag.Length;
        var coo = new CoordinateStorage<double>(n, n, Math.Max(1, n));
        for (int i = 0; i < n; i++)
        {
            if (diag[i] != 0)
                coo.At(i, i, diag[i]);
        }
        return CompressedColumnStorage<double>.OfIndexed(coo);
    }

    internal static double[] ExtractDiagonal(CompressedColumnStorage<double> m)
    {
        int n = m.ColumnCount;
        var diag = new double[n];
        var cp = m.ColumnPointers;
        var ri = m.RowIndices;
        var v = m.Values;
        if (v == null || cp == null || ri == null) return diag;
        for (int j = 0; j < n; j++)
        {
            for (int p = cp[j]; p < cp[j + 1]; p++)
            {
                if (ri[p] == j) diag[j] += v[p];
            }
        }
        return diag;
    }

    internal static CompressedColumnStorage<double> AddScaled(
        CompressedColumnStorage<double> a, double ca, CompressedColumnStorage<double> b, double cb)
    {
        int rows = a.RowCount;
        int cap = (a.Values?.Length ?? 0) + (b.Values?.Length ?? 0);
        var coo = new CoordinateStorage<double>(rows, a.ColumnCount, Math.Max(1, cap));
        AppendScaled(coo, a, ca);
        AppendScaled(coo, b, cb);
        return CompressedColumnStorage<double>.OfIndexed(coo);
    }

    private static void AppendScaled(CoordinateStorage<double> coo, CompressedColumnStorage<double> m, double c)
    {
        var cp = m.ColumnPointers;
        var ri = m.RowIndices;
        var v = m.Values;
        if (c == 0 || v == null || cp == null || ri == null) return;
        for (int j = 0; j < m.ColumnCount; j++)
        {
            for (int p = cp[j]; p < cp[j + 1]; p++)
                coo.At(ri[p], j, c * v[p]);
        }
    }
}
