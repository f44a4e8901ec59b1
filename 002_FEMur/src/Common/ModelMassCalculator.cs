/*
 * Lumps the mass of a model onto its nodes. Beams and trusses give half of density·A·L to each
 * end, shells give density·t times each corner's tributary area, NodalMass adds its six components
 * as given, and LoadToMass turns the weight of the named load cases into translational mass
 * (|Fz| / g at each node, with g in m/s² so that N / (m/s²) = kg). Element masses are translational
 * only; rotational inertia comes from NodalMass alone. The table is in kg per node and direction;
 * ToEquationTonnes converts it to the tonne units of the equations of motion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Elements.Shell;
using FEMur.Loads;
using FEMur.Models;
using FEMur.Solver;

namespace FEMur.Common
{
    /// <summary>
    /// Lumped nodal masses of a model.
    /// </summary>
    public static class ModelMassCalculator
    {
        private const int Dof = 6;

        /// <summary>
        /// Lumped nodal mass, kg (kg·mm² for inertia), <c>[d][nodeIndex]</c> with d = 0..5 = UX..RZ in
        /// global axes. <paramref name="report"/> receives (index, count) of the element loop.
        /// </summary>
        internal static double[][] BuildNodalMassKgByDof(Model model, LinearStaticSolver assembler,
            LinearStaticSolver.GlobalDofMap dofMap, LinearStaticSolver.ElementSolveCache cache,
            List<string> warnings, Action<int, int> report)
        {
            int nodeCount = model.Nodes.Count;
            var mass = new double[Dof][];
            for (int d = 0; d < Dof; d++) mass[d] = new double[nodeCount];

            var elementMass = ElementTranslationalMassKg(model, cache, report);
            for (int e = 0; e < elementMass.Length; e++)
            {
                var indices = cache.ElementNodeIndices[e];
                for (int k = 0; k < indices.Length; k++)
                    for (int d = 0; d < 3; d++)
                        mass[d][indices[k]] += elementMass[e][k];
            }

            foreach (var nodal in model.Loads.OfType<NodalMass>())
            {
                int ni = cache.GetNodeIndex(nodal.NodeId);
                if (ni < 0)
                {
                    warnings?.Add($"{nodal}: no node with Id={nodal.NodeId}; the mass is ignored.");
                    continue;
                }
                if (nodal.HasNegativeComponent())
                    warnings?.Add($"{nodal}: has a negative component.");
                for (int d = 0; d < Dof; d++)
                    mass[d][ni] += nodal.GetMassForDof(d);
            }

            AddLoadToMass(model, assembler, dofMap, cache, warnings, mass);
            return mass;
        }

        /// <summary>
        /// Translational mass (kg) that each element lumps on each of its nodes, <c>[elementIndex][k]</c>
        /// in the element's node order.
        /// </summary>
        internal static double[][] ElementTranslationalMassKg(Model model, LinearStaticSolver.ElementSolveCache cache,
            Action<int, int>? report = null)
        {
            int count = model.Elements.Count;
            var result = new double[count][];
            for (int e = 0; e < count; e++)
            {
                report?.Invoke(e, count);
                var element = model.Elements[e];
                var share = new double[cache.ElementNodeIndices[e].Length];
                result[e] = share;
                double density = element.Material?.Density ?? 0;
                if (density <= 0) continue;
                if (element is LineElement line && line.CrossSection is CrossSection_Beam section)
                {
                    double half = 0.5 * density * section.A * line.Length;
                    for (int k = 0; k < share.Length; k++) share[k] = half;
                }
                else if (element is ShellElement shell && shell.CrossSection is CrossSection_Shell plate)
                {
                    var areas = ShellTributaryArea.CalcTributaryAreas(shell.GetLocalFrame());
                    for (int k = 0; k < share.Length && k < areas.Length; k++)
                        share[k] = density * plate.Thickness * areas[k];
                }
            }
            return result;
        }

        /// <summary>
        /// LoadToMass: the weight |Fz| of each node under the selected load types of every named case,
        /// times the entry factor, divided by Gravity (m/s²), goes to the selected directions.
        /// </summary>
        private static void AddLoadToMass(Model model, LinearStaticSolver assembler,
            LinearStaticSolver.GlobalDofMap dofMap, LinearStaticSolver.ElementSolveCache cache,
            List<string> warnings, double[][] mass)
        {
            LoadCaseGroups groups = null;
            foreach (var setting in model.Loads.OfType<LoadToMass>())
            {
                if (!(setting.Gravity > 0))
                {
                    warnings?.Add($"{setting}: Gravity must be positive; the setting is ignored.");
                    continue;
                }
                groups ??= LoadCaseGroups.Build(model.Loads);
                foreach (var entry in setting.Entries ?? new List<LoadToMassEntry>())
                {
                    if (entry?.LoadCaseName == null || !groups.Groups.TryGetValue(entry.LoadCaseName, out var caseLoads))
                    {
                        warnings?.Add($"LoadToMass: load case '{entry?.LoadCaseName}' was not found; it adds no mass.");
                        continue;
                    }
                    var selected = caseLoads.Where(l =>
                        (setting.bNodal && l is PointLoad) ||
                        (setting.bBeam && l is ElementLoad) ||
                        (setting.bFloor && l is FloorLoad) ||
                        (setting.bPres && l is SurfaceLoad)).ToList();
                    if (selected.Count == 0) continue;
                    var f = assembler.AssembleGlobalLoadForCase(model, selected, dofMap, cache);
                    for (int i = 0; i < model.Nodes.Count; i++)
                    {
                        if (!dofMap.TryGetEquationIndex(i, 2, out int eq)) continue;
                        double m = Math.Abs(f[eq]) / setting.Gravity * entry.Factor;
                        if (setting.ApplyX) mass[0][i] += m;
                        if (setting.ApplyY) mass[1][i] += m;
                        if (setting.ApplyZ) mass[2][i] += m;
                    }
                }
            }
        }

        /// <summary>
        /// Mass in tonnes at each DOF's equation (length <c>TotalEquationDof</c>).
        /// </summary>
        internal static double[] ToEquationTonnes(double[][] massKg, int nodeCount, LinearStaticSolver.GlobalDofMap dofMap)
        {
            var result = new double[dofMap.TotalEquationDof];
            for (int i = 0; i < nodeCount; i++)
                for (int d = 0; d < Dof; d++)
                    if (dofMap.TryGetEquationIndex(i, d, out int eq))
                        result[eq] = massKg[d][i] / 1000.0;
            return result;
        }

        /// <summary>
        /// <c>[d][nodeIndex]</c>: true where the DOF has an equation and no fixed support.
        /// </summary>
        internal static bool[][] BuildUnrestrainedMask(Model model, LinearStaticSolver assembler,
            LinearStaticSolver.GlobalDofMap dofMap, LinearStaticSolver.ElementSolveCache cache)
        {
            int nodeCount = model.Nodes.Count;
            var fixedDofs = assembler.CollectFixedSupportDof(model, dofMap, cache);
            var mask = new bool[Dof][];
            for (int d = 0; d < Dof; d++)
            {
                mask[d] = new bool[nodeCount];
                for (int i = 0; i < nodeCount; i++)
                    mask[d][i] = dofMap.TryGetEquationIndex(i, d, out int eq) && !fixedDofs.ContainsKey(eq);
            }
            return mask;
        }

        /// <summary>
        /// Lumped nodal masses of <paramref name="model"/> (kg; kg·mm² for inertia) without solving it.
        /// Problems go to <paramref name="warnings"/>.
        /// </summary>
        public static NodalMassTable ComputeNodalMasses(Model model, List<string> warnings)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            var assembler = new LinearStaticSolver();
            var cache = assembler.BuildElementSolveCache(model);
            var dofMap = assembler.BuildGlobalDofMap(model, cache);
            var mass = BuildNodalMassKgByDof(model, assembler, dofMap, cache, warnings, null);
            foreach (var w in assembler.Warnings)
            {
                if (warnings != null && !warnings.Contains(w)) warnings.Add(w);
            }
            return new NodalMassTable(mass);
        }
    }
}
