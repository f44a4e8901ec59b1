/*
 * Grasshopper component that reads an analyzed FEMur model, optionally narrowed to chosen beam
 * elements and load cases, and outputs section forces and moments at each beam's i-end, midpoint
 * and j-end. SolveInstance checks the inputs and the model's solved state, then merges the chosen
 * load cases into one Result through LoadCaseCombiner. It resolves which element IDs to report and
 * hands both to ExtractSectionForcesFromResult, which fills six vector lists. The model is always
 * passed through on output 0, even when processing stops early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using FEMur.Elements;
using FEMur.Loads;
using FEMur.Results;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// 梁要素から断面力（軸力・曲げモーメント）を抽出するGrasshopperコンポーネント。
    /// </summary>
    public class BeamForces : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the BeamForces class.
        /// </summary>
        public BeamForces()
          : base("BeamForces (FEMur)", "BeamForces",
              "Extract section forces and moments from analyzed beam elements",
              "FEMur",
              "3.Result")
        {
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.BeamForces;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("094FA652-E32E-4B3E-9B7D-F01363FC04E5");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads inputs by index (0 model, 1 element references, 2 load case
            // names), so this registration order must stay in step with it.
            pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "BeamElements or element IDs (leave empty for all elements)", GH_ParamAccess.list);
            pManager.AddTextParameter("LoadCases", "LC", "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);
            // Both lists are optional, and an empty list means "all", for elements in
            // GetTargetElementIds and for load cases in the combiner.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        // 出力は Fi/Mi (i端), Fmid/Mmid (中点), Fj/Mj (j端) の計6種。
        // 単位はForces [N]・Moments [Nmm]。
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output indexes here match the DA.SetData/SetDataList calls at the end of
            // SolveInstance; each vector output is a list with one entry per target element.
            pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddVectorParameter("Forces[N](i-node)", "Fi", "Section forces at i-node (Fx, Fy, Fz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moments[Nmm](i-node)", "Mi", "Section moments at i-node (Mx, My, Mz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("Forces[N](mid-point)", "Fmid", "Section forces at mid-point (Fx, Fy, Fz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moments[Nmm](mid-point)", "Mmid", "Section moments at mid-point (Mx, My, Mz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("Forces[N](j-node)", "Fj", "Section forces at j-node (Fx, Fy, Fz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moments[Nmm](j-node)", "Mj", "Section moments at j-node (Mx, My, Mz)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FEMur.Models.Model model = null;
            var elementsOrIndexes = new List<object>();
            var loadCaseNames = new List<string>();

            // A failed read or a null model is an error and the method returns with no outputs
            // set, not even the pass-through model.
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }

            DA.GetDataList(1, elementsOrIndexes);
            DA.GetDataList(2, loadCaseNames);

            // An unsolved model or an empty result set only warns: the model is forwarded and the
            // six vector outputs stay empty.
            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                DA.SetData(0, model);
                return;
            }

            // Combiner warnings are raised at Error level but do not stop processing; the combined
            // result is still checked and used below.
            Result combinedResult = LoadCaseCombiner.Combine(model, loadCaseNames, out List<string> warnings);
            foreach (var w in warnings) AddRuntimeMessage(GH_RuntimeMessageLevel.Error, w);

            // Separate from the combiner, this guard may add a warning about summing the chosen
            // load cases; a null return means nothing to report.
            var superposWarn = FEMurGH.Common.Utils.SuperpositionGuard.GetWarning(model, loadCaseNames);
            if (superposWarn != null) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, superposWarn);

            if (combinedResult == null || combinedResult.ElementStresses == null || combinedResult.ElementStresses.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No element stresses available for the specified load cases.");
                DA.SetData(0, model);
                return;
            }

            // Element references that cannot be resolved produce warnings inside
            // GetTargetElementIds; only an empty final list stops the run.
            List<int> targetElementIds = GetTargetElementIds(model, elementsOrIndexes);
            if (targetElementIds.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid elements found.");
                DA.SetData(0, model);
                return;
            }

            // 出力リスト
            var forcesI = new List<Vector3d>();
            // These six lists stay index-aligned with targetElementIds, so entry k of every output
            // belongs to the same element.
            var momentsI = new List<Vector3d>();
            var forcesMid = new List<Vector3d>();
            var momentsMid = new List<Vector3d>();
            var forcesJ = new List<Vector3d>();
            var momentsJ = new List<Vector3d>();

            // 断面力抽出
            ExtractSectionForcesFromResult(model, combinedResult, targetElementIds, forcesI, momentsI, forcesMid, momentsMid, forcesJ, momentsJ);

            // 出力
            DA.SetData(0, model);
            DA.SetDataList(1, forcesI);
            DA.SetDataList(2, momentsI);
            DA.SetDataList(3, forcesMid);
            DA.SetDataList(4, momentsMid);
            DA.SetDataList(5, forcesJ);
            DA.SetDataList(6, momentsJ);
        }

        /// <summary>
        /// With no references given, returns the Id of every BeamElement in model.Elements order;
        /// otherwise ElementReferenceParser resolves the mixed objects or IDs, limited to beams,
        /// and its messages become warnings.
        /// </summary>
        private List<int> GetTargetElementIds(FEMur.Models.Model model, List<object> elementsOrIndexes)
        {
            if (elementsOrIndexes == null || elementsOrIndexes.Count == 0)
            {
                return model.Elements.Where(element => element is BeamElement).Select(element => element.Id).ToList();
            }

            return FEMurGH.Common.Utils.ElementReferenceParser.Resolve(
                elementsOrIndexes,
                model,
                FEMurGH.Common.Utils.ElementReferenceKind.Beam,
                message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));
        }

        /// <summary>
        /// Linear scan returning the first stress whose ElementId matches, or null when none does;
        /// called once per target element, so cost grows with targets times stresses.
        /// </summary>
        private ElementStress FindStressByElementId(Result result, int elementId)
        {
            foreach (var stress in result.ElementStresses)
            {
                if (stress.ElementId == elementId)
                    return stress;
            }
            return null;
        }

        private void ExtractSectionForcesFromResult(
            FEMur.Models.Model model, Result result, List<int> targetElementIds,
            List<Vector3d> forcesI, List<Vector3d> momentsI,
            List<Vector3d> forcesMid, List<Vector3d> momentsMid,
            List<Vector3d> forcesJ, List<Vector3d> momentsJ)
        {
            // Prefers the loads carried by the combined result and falls back to the model's loads
            // only when that list is null or empty; these loads go into CalcSectionForces.
            var loadsToUse = result.Loads != null && result.Loads.Count > 0 ? result.Loads : model.Loads;
            // ToDictionary throws on a repeated element Id, so element Ids in the model must be
            // unique for this lookup to build.
            var elementById = model.Elements.ToDictionary(e => e.Id);

            foreach (int elementId in targetElementIds)
            {
                var stress = FindStressByElementId(result, elementId);
                if (stress != null && elementById.TryGetValue(elementId, out var element))
                {
                    // divisions is 2; the code then reads entries 0, 1 and 2 of the returned
                    // sequence as the i-end, midpoint and j-end values.
                    var sectionForces = ElementStressCalculator.CalcSectionForces(
                        stress, element, loadsToUse, model.Nodes, divisions: 2);

                    forcesI.Add(new Vector3d(sectionForces[0].Fx, sectionForces[0].Fy, sectionForces[0].Fz));
                    momentsI.Add(new Vector3d(sectionForces[0].Mx, sectionForces[0].My, sectionForces[0].Mz));
                    forcesMid.Add(new Vector3d(sectionForces[1].Fx, sectionForces[1].Fy, sectionForces[1].Fz));
                    momentsMid.Add(new Vector3d(sectionForces[1].Mx, sectionForces[1].My, sectionForces[1].Mz));
                    forcesJ.Add(new Vector3d(sectionForces[2].Fx, sectionForces[2].Fy, sectionForces[2].Fz));
                    momentsJ.Add(new Vector3d(sectionForces[2].Mx, sectionForces[2].My, sectionForces[2].Mz));
                }
                else
                {
                    // An element with no stress entry, or with no model element under that Id,
                    // still gets zero vectors in every list, so output positions keep matching the
                    // target IDs.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Element ID {elementId} has no section force data.");
                    forcesI.Add(Vector3d.Zero);
                    momentsI.Add(Vector3d.Zero);
                    forcesMid.Add(Vector3d.Zero);
                    momentsMid.Add(Vector3d.Zero);
                    forcesJ.Add(Vector3d.Zero);
                    momentsJ.Add(Vector3d.Zero);
                }
            }
        }
    }
}
