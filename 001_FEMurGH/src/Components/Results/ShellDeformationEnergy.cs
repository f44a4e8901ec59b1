/*
 * Reads a solved model, merges the chosen load cases into one result and reports the strain energy
 * of shell elements, each split into total, membrane and bending parts. SolveInstance runs the
 * steps in order: it checks the inputs, combines the load cases, warns about superposition,
 * computes energies for every shell element, then narrows them through SelectTargetEnergies before
 * writing the outputs. Every early exit after the model is read still passes the model to output
 * 0, so downstream components keep receiving it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FEMur.Elements;
using FEMur.Models;
using FEMur.Results;
using FEMur.Solver;
using FEMurGH.Common.Utils;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Results
{
    public class ShellDeformationEnergy : GH_Component
    {
        public ShellDeformationEnergy()
          : base("ShellDeformationEnergy (FEMur)", "ShellDefEnergy", "Calculate shell element strain energy from an analyzed model", "FEMur", "3.Result")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCases", "LC", "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);

            pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "ShellElements or element IDs (leave empty for all shell elements)", GH_ParamAccess.list);

            // Inputs 1 and 2 may be left unconnected, and then SolveInstance sees empty lists for
            // them.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddIntegerParameter("ElementIds", "ID", "Shell element IDs", GH_ParamAccess.list);
            pManager.AddNumberParameter("TotalEnergy[N·mm]", "E", "Total strain energy per element (includes the drilling penalty)", GH_ParamAccess.list);
            pManager.AddNumberParameter("MembraneEnergy[N·mm]", "Em", "In-plane (membrane) strain energy per element", GH_ParamAccess.list);
            pManager.AddNumberParameter("BendingEnergy[N·mm]", "Eb", "Plate bending strain energy per element. Includes transverse shear (MITC couples them)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Total[N·mm]", "Sum", "Total strain energy of the shell elements listed above (includes the drilling penalty)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Model model = null;
            List<string> loadCaseNames = new List<string>();
            List<object> elementsOrIds = new List<object>();

            // A missing or null model stops the method before any output is set, including the
            // model pass-through.
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }

            // The return values are ignored because both inputs are optional, so an empty list
            // means nothing was supplied.
            DA.GetDataList(1, loadCaseNames);
            DA.GetDataList(2, elementsOrIds);

            // The solve state is checked before combining, so Combine never runs on a model
            // without results.
            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                DA.SetData(0, model);
                return;
            }

            // Combiner messages are raised as errors, but the method still goes on with the result
            // that Combine returned.
            Result combinedResult = LoadCaseCombiner.Combine(model, loadCaseNames, out var combinerMessages);
            foreach (var message in combinerMessages)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, message);
            }

            // A null return means the guard found nothing to report for these load cases.
            string guardWarning = SuperpositionGuard.GetWarning(model, loadCaseNames);
            if (guardWarning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, guardWarning);
            }

            var calculator = new ShellDeformationEnergyCalculator();
            List<ShellElementEnergy> allEnergies = calculator.Calculate(model, combinedResult);

            if (allEnergies == null || allEnergies.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No shell elements with strain energy results were found for the specified load cases.");
                DA.SetData(0, model);
                return;
            }

            // This counts the shell elements in the model, or gives 0 when Elements is null. For
            // example, 10 shells and 8 energy entries produce the message "Skipped 2 of 10".
            int shellCount = model.Elements?.Count(e => e is ShellElement) ?? 0;
            if (allEnergies.Count < shellCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Skipped {shellCount - allEnergies.Count} of {shellCount} shell element(s) whose nodal displacements could not be resolved. The total below does not cover them.");
            }

            // Elements_or_Ids 가 비어 있으면 모든 Shell 요소 사용
            List<ShellElementEnergy> targetEnergies = SelectTargetEnergies(model, allEnergies, elementsOrIds);

            if (targetEnergies.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid elements found.");
                DA.SetData(0, model);
                return;
            }

            // The four lists are filled in the same loop, so index i in each of them refers to the
            // same element.
            var idList = new List<int>();
            var totalList = new List<double>();
            var membraneList = new List<double>();
            var bendingList = new List<double>();
            // The sum covers only the selected elements, so selecting energies of 3.0 and 5.0
            // gives a Sum of 8.0.
            double total = 0.0;

            foreach (var item in targetEnergies)
            {
                idList.Add(item.ElementId);
                totalList.Add(item.TotalEnergy);
                membraneList.Add(item.MembraneEnergy);
                bendingList.Add(item.BendingEnergy);
                total += item.TotalEnergy;
            }

            // Only this path writes the list outputs and the sum, while every early return sets
            // output 0 alone.
            DA.SetData(0, model);
            DA.SetDataList(1, idList);
            DA.SetDataList(2, totalList);
            DA.SetDataList(3, membraneList);
            DA.SetDataList(4, bendingList);
            DA.SetData(5, total);
        }

        private List<ShellElementEnergy> SelectTargetEnergies(Model model, List<ShellElementEnergy> energies, List<object> elementsOrIds)
        {
            // The energy list is returned as the same instance, in the order the calculator
            // produced it.
            if (elementsOrIds == null || elementsOrIds.Count == 0)
            {
                return energies;
            }

            // Resolution is limited to shell references, and any warning from the parser is shown
            // on this component.
            List<int> targetIds = ElementReferenceParser.Resolve(
                elementsOrIds,
                model,
                ElementReferenceKind.Shell,
                message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));

            // Keying by ElementId lets each requested ID be looked up in constant time. If two
            // entries share an ID, the later one wins.
            var energyMap = new Dictionary<int, ShellElementEnergy>();
            foreach (var e in energies)
            {
                energyMap[e.ElementId] = e;
            }

            var selected = new List<ShellElementEnergy>();
            // Output order follows targetIds rather than the calculator's order, and an ID that
            // appears twice in targetIds is added twice.
            foreach (int id in targetIds)
            {
                if (energyMap.TryGetValue(id, out var energy))
                {
                    selected.Add(energy);
                }
                else
                {
                    // An ID with no entry here is most likely one the calculator skipped, and it
                    // is reported one warning per ID.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Element ID {id} has no strain energy data.");
                }
            }

            return selected;
        }

        protected override Bitmap Icon => FEMurGH.Properties.Resources.ShellDeformationEnergy;

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this Guid, so changing it
        /// breaks existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B1E7B2A4-7D3C-4F58-9E16-2C4A8D5F30B7");
    }
}
