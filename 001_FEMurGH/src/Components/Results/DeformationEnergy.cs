/*
 * Reads a solved FEMur model, picks one result and reports the beam strain energy computed from it
 * by DeformationEnergyCalculator. The result is either the model's default result or a combination
 * of named load cases built in GetCombinedResult. With no element input, only the model-wide
 * totals are written out. With element input, references are resolved to beam IDs and the energy
 * of each one is listed, while the total still covers the whole model. Each early exit after a
 * model is read passes the model through on output 0 and leaves the energy outputs unset.
 */
using FEMur.Elements;
using FEMur.Models;
using FEMur.Results;
using FEMur.Solver;
using FEMurGH.Common.Utils;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Grasshopper component for calculating strain energy from FEM analysis results
    /// </summary>
    public class DeformationEnergy : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeformationEnergy"/> class.
        /// </summary>
        public DeformationEnergy()
          : base("DeformationEnergy (FEMur)", "DefEnergy",
              "Calculate strain energy from analyzed model",
              "FEMur", "3.Result")
        {
        }

        /// <summary>
        /// Gets the exposure of the component in the ribbon.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Gets the icon for the component.
        /// </summary>
        protected override Bitmap Icon => Properties.Resources.DeformationEnergy;

        /// <summary>
        /// Gets the unique ID for the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7E8F9A0B-1C2D-3E4F-5A6B-7C8D9E0F1A2B");

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The model comes in as a single item, and SolveInstance echoes it on output 0 so
            // components further down can keep using it.
            pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "BeamElements or element IDs (leave empty for total energy)", GH_ParamAccess.list);
            pManager.AddTextParameter("LoadCases", "LC", "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);
            // Inputs 1 and 2 may stay empty: an empty element list selects total mode, and an
            // empty load case list selects the model's default result.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            // SolveInstance writes outputs by index 0 to 5, so this registration order must match
            // those indices.
            pManager.AddNumberParameter("TotalEnergy[Nmm]", "U_total", "Total strain energy [N・mm]", GH_ParamAccess.item);
            pManager.AddNumberParameter("ElementEnergies[Nmm]", "U_elem", "Element strain energies [N・mm] (per-element mode)", GH_ParamAccess.list);
            pManager.AddNumberParameter("AxialEneries[Nmm]", "U_axial", "Axial strain energy [N・mm]", GH_ParamAccess.list);
            pManager.AddNumberParameter("BendingEnergies[Nmm]", "U_bend", "Bending strain energy [N・mm]", GH_ParamAccess.list);
            pManager.AddNumberParameter("TorsionEnergies[Nmm]", "U_tors", "Torsion strain energy [N・mm]", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Model? model = null;
            var elementsOrIndexes = new List<object>();
            var loadCases = new List<string>();

            // If nothing is connected, GetData returns false; the component then reports an error
            // and writes no outputs at all.
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }

            DA.GetDataList(1, elementsOrIndexes);
            DA.GetDataList(2, loadCases);

            // An unsolved model or an empty result set still passes the model through, so
            // downstream wiring receives something.
            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                DA.SetData(0, model);
                return;
            }

            // GetCombinedResult may already have raised errors for unknown load case names before
            // the superposition warning is checked against the same list.
            Result? result = GetCombinedResult(model, loadCases);
            string? superpositionWarning = FEMurGH.Common.Utils.SuperpositionGuard.GetWarning(model, loadCases);
            if (superpositionWarning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, superpositionWarning);
            }

            // A result without a displacement vector is handled the same way as having no result.
            if (result == null || result.DisplacementVector == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No results available for the specified load cases.");
                DA.SetData(0, model);
                return;
            }

            // Shell elements only trigger a warning and the calculation carries on, so the totals
            // cover the non-shell part alone.
            if (model.Elements != null && model.Elements.Any(e => e is ShellElement))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model contains shell elements. Their strain energy is not included here. Use ShellDeformationEnergy for shells.");
            }

            var calculator = new DeformationEnergyCalculator();

            // In total mode, output 2 is empty and outputs 3 to 5 each get a one-item list, so
            // these outputs are lists in both modes.
            if (elementsOrIndexes == null || elementsOrIndexes.Count == 0)
            {
                var totalResult = calculator.Calculate(model, result);
                DA.SetData(0, model);
                DA.SetData(1, totalResult.TotalEnergy);
                DA.SetDataList(2, new List<double>());
                DA.SetDataList(3, new List<double> { totalResult.TotalAxialEnergy });
                DA.SetDataList(4, new List<double> { totalResult.TotalBendingEnergy });
                DA.SetDataList(5, new List<double> { totalResult.TotalTorsionEnergy });
            }
            else
            {
                // The parser keeps beam references only and reports each one it rejects as a
                // warning through the callback.
                var targetElementIds = GetTargetElementIds(model, elementsOrIndexes);
                if (targetElementIds.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid elements found.");
                    DA.SetData(0, model);
                    return;
                }

                // The total is taken over the whole model, so U_total equals the sum of U_elem
                // only when every beam is selected.
                var totalResult = calculator.Calculate(model, result);
                var elementEnergies = new List<double>();
                var axialEnergies = new List<double>();
                var bendingEnergies = new List<double>();
                var torsionEnergies = new List<double>();

                // The four lists stay index-aligned with targetElementIds because a failed element
                // adds zeros instead of being skipped; for IDs [3, 7, 9] where 7 throws, U_elem is
                // [u3, 0, u9].
                foreach (int elementId in targetElementIds)
                {
                    try
                    {
                        var energy = calculator.CalculateElementEnergy(model, elementId, result);
                        elementEnergies.Add(energy.TotalEnergy);
                        axialEnergies.Add(energy.AxialEnergy);
                        bendingEnergies.Add(energy.BendingEnergy);
                        torsionEnergies.Add(energy.TorsionEnergy);
                    }
                    catch (ArgumentException ex)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, ex.Message);
                        elementEnergies.Add(0);
                        axialEnergies.Add(0);
                        bendingEnergies.Add(0);
                        torsionEnergies.Add(0);
                    }
                }

                DA.SetData(0, model);
                DA.SetData(1, totalResult.TotalEnergy);
                DA.SetDataList(2, elementEnergies);
                DA.SetDataList(3, axialEnergies);
                DA.SetDataList(4, bendingEnergies);
                DA.SetDataList(5, torsionEnergies);
            }
        }

        /// <summary>
        /// A thin wrapper that passes the references to ElementReferenceParser for the Beam kind
        /// and turns its messages into warnings.
        /// </summary>
        private List<int> GetTargetElementIds(Model model, List<object> elementsOrIndexes)
        {
            return ElementReferenceParser.Resolve(
              elementsOrIndexes,
              model,
              ElementReferenceKind.Beam,
              message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));
        }

        /// <summary>
        /// Returns null when the model has no results or when none of the given names match a
        /// stored load case.
        /// </summary>
        private Result? GetCombinedResult(Model model, List<string> loadCases)
        {
            if (model.Results == null || model.Results.Count == 0)
                return null;

            if (loadCases == null || loadCases.Count == 0)
            {
                // With no names given, the model's single Result property is used and no
                // combination takes place.
                return model.Result;
            }

            var resultsToCombine = new List<Result>();
            foreach (string lcName in loadCases)
            {
                // Names are looked up as dictionary keys. An unknown name raises an error that
                // lists the available keys, but the loop still goes on, so ["Dead", "Typo"]
                // combines only Dead.
                if (model.Results.TryGetValue(lcName, out var r))
                {
                    resultsToCombine.Add(r);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        $"Load case '{lcName}' not found in results. Available: {string.Join(", ", model.Results.Keys)}");
                }
            }

            if (resultsToCombine.Count == 0)
                return null;

            // Even a single matched case goes through Result.Combine rather than being returned as
            // it is.
            return Result.Combine(resultsToCombine);
        }
    }
}
