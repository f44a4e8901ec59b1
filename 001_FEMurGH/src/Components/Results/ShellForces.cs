/*
 * Extracts per-node shell stress resultants and surface stresses from an analyzed model and
 * publishes them as Grasshopper data trees, one branch per shell element. SolveInstance reads the
 * model, merges the requested load cases into one result through LoadCaseCombiner, and then
 * narrows the shell stress records with SelectTargetStresses. Each record's nodal samples go
 * through ShellForceOutputs.FromSample, using the thickness of the matching ShellElement. Every
 * output tree uses the same running branch index, so branch k and item i refer to the same element
 * and node in every output. The input model is passed through to output 0 on every path after it
 * has been read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Elements;
using FEMurGH.Common.Utils;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using FEMur.Results;
using Rhino.Geometry;
using FEMur.CrossSections;
using FEMur.Models;
using FEMurGH.Params;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Grasshopper component for extracting shell stress resultants at element nodes
    /// </summary>
    public class ShellForces : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the ShellForces class
        /// </summary>
        public ShellForces()
          : base("ShellForces (FEMur)", "ShellForces",
              "Extract shell stress resultants and top/bottom surface stresses at the element nodes from an analyzed model. Outputs are data trees with one branch per shell element. Nodal values are extrapolated within each element and are generally discontinuous between adjacent elements (no smoothing is applied). Directional components are expressed in each element's local coordinate system.",
              "FEMur", "3.Result")
        {
        }

        /// <summary>
        /// Set component exposure
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Register input parameters
        /// </summary>
        /// <param name="pManager">Parameter manager</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Item access with a single model. Any later early return still hands this same model
            // to output 0, so downstream components keep receiving it.
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCases", "LC", "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);
            pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "ShellElements or element IDs (leave empty for all shell elements)", GH_ParamAccess.list);

            // Marking both lists optional lets the component run with only a model connected; the
            // lists then stay empty, which means all load cases and all shell elements.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        /// <summary>
        /// Register output parameters
        /// </summary>
        /// <param name="pManager">Parameter manager</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Pass-through of the input model, so further result components can be chained after
            // this one.
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);

            // Branch keys: output index 1 (element ID) and 2 (node ID), matched by GH_Path indices 0..N-1
            pManager.AddIntegerParameter("ElementIds", "ID", "Shell element ID of each branch (one item per branch)", GH_ParamAccess.tree);
            // Items line up one-to-one with the vector outputs in the same branch; -1 marks a
            // sample that has no matching node ID.
            pManager.AddIntegerParameter("NodeIds", "NID", "Node IDs of each element, in the element's node order", GH_ParamAccess.tree);

            // In-plane resultants and moments (Nx, Ny, Nxy) / (Mx, My, Mxy)
            pManager.AddVectorParameter("N[N/mm]", "N", "In-plane forces at the element nodes (Nx, Ny, Nxy)", GH_ParamAccess.tree);
            // Each vector output packs three scalars into X, Y and Z; the parameter descriptions
            // state which slot holds what.
            pManager.AddVectorParameter("M[N·mm/mm]", "M", "Bending moments at the element nodes (Mx, My, Mxy)", GH_ParamAccess.tree);

            // Shear and principal quantities
            pManager.AddVectorParameter("Q[N/mm]", "Q", "Transverse shear at the element nodes (Qx, Qy, 0)", GH_ParamAccess.tree);
            pManager.AddVectorParameter("Nprincipal[N/mm]", "Np", "Principal in-plane forces (N1, N2, angle in degrees)", GH_ParamAccess.tree);
            pManager.AddVectorParameter("Mprincipal[N·mm/mm]", "Mp", "Principal moments (M1, M2, angle in degrees)", GH_ParamAccess.tree);

            // Stresses on outer and inner surfaces
            pManager.AddVectorParameter("StressTop[N/mm2]", "STop", "In-plane stresses at the top surface z = +t/2 (σx, σy, τxy)", GH_ParamAccess.tree);
            pManager.AddVectorParameter("StressBottom[N/mm2]", "SBot", "In-plane stresses at the bottom surface z = -t/2 (σx, σy, τxy)", GH_ParamAccess.tree);
            pManager.AddVectorParameter("PrincipalStressTop[N/mm2]", "PTop", "Principal stresses at the top surface (σ1, σ2, angle in degrees)", GH_ParamAccess.tree);
            pManager.AddVectorParameter("PrincipalStressBottom[N/mm2]", "PBot", "Principal stresses at the bottom surface (σ1, σ2, angle in degrees)", GH_ParamAccess.tree);
            // The descriptions state that Z is 0 for this output and the next two, so only X (top)
            // and Y (bottom) carry values.
            pManager.AddVectorParameter("VonMises[N/mm2]", "vM", "Von Mises stress (top, bottom, 0). Transverse shear is not included.", GH_ParamAccess.tree);
            pManager.AddVectorParameter("MeanPrincipal[N/mm2]", "Mean", "Mean principal stress (σ1 + σ2) / 2 at (top, bottom, 0)", GH_ParamAccess.tree);
            pManager.AddVectorParameter("MaxShear[N/mm2]", "Tmax", "Maximum in-plane shear stress (σ1 - σ2) / 2 at (top, bottom, 0). Transverse shear is not included.", GH_ParamAccess.tree);
        }

        /// <summary>
        /// Solve the component instance
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            Model? model = null;
            // The lists start empty, so an unconnected optional input leaves them empty rather
            // than null.
            List<string> loadCases = new List<string>();
            List<object> elementsOrIds = new List<object>();

            // A false return (no data) and a null model are handled the same way: an error, and no
            // output is set at all, not even the pass-through.
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }

            DA.GetDataList(1, loadCases);
            DA.GetDataList(2, elementsOrIds);

            // An unsolved model or one with no result sets gets a warning and the model
            // pass-through; the tree outputs stay unset.
            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                DA.SetData(0, model);
                return;
            }

            // Resolve load case(s) into a single combined result set
            var combined = LoadCaseCombiner.Combine(model, loadCases, out var comboMessages);

            // Combiner messages are raised as errors, but execution goes on; a null or empty
            // combined result is caught just below.
            foreach (string msg in comboMessages)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, msg);
            }

            // Checked separately from combining; a non-null string is the only case that produces
            // a warning.
            string? superWarning = SuperpositionGuard.GetWarning(model, loadCases);
            if (superWarning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, superWarning);
            }

            // Stops when nothing was combined or the combined result holds no shell stress
            // records.
            if (combined == null || combined.ShellStresses == null || combined.ShellStresses.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No shell stress results available for the specified load cases.");
                DA.SetData(0, model);
                return;
            }

            // Select which element stress records to output
            var targetStresses = SelectTargetStresses(model, combined, elementsOrIds);
            // This list can be empty even when records exist, for example when none of the
            // requested IDs match a record.
            if (targetStresses.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid elements found.");
                DA.SetData(0, model);
                return;
            }

            // Index shell elements by ID for node order and thickness lookups
            var elementsById = new Dictionary<int, ShellElement>();
            // Only ShellElement instances are indexed. The indexer assignment means a repeated Id
            // keeps the last element instead of throwing.
            foreach (ElementBase element in model.Elements)
            {
                if (element is ShellElement shell)
                {
                    elementsById[shell.Id] = shell;
                }
            }

            // One structure per tree output, indices 1 to 14, all filled with the same path per
            // element.
            var elementIdStructure = new GH_Structure<GH_Integer>();
            var nodeIdStructure = new GH_Structure<GH_Integer>();
            var nStructure = new GH_Structure<GH_Vector>();
            var mStructure = new GH_Structure<GH_Vector>();
            var qStructure = new GH_Structure<GH_Vector>();
            var nPrincipalStructure = new GH_Structure<GH_Vector>();
            var mPrincipalStructure = new GH_Structure<GH_Vector>();
            var stressTopStructure = new GH_Structure<GH_Vector>();
            var stressBottomStructure = new GH_Structure<GH_Vector>();
            var principalStressTopStructure = new GH_Structure<GH_Vector>();
            var principalStressBottomStructure = new GH_Structure<GH_Vector>();
            var vonMisesStructure = new GH_Structure<GH_Vector>();
            var meanPrincipalStructure = new GH_Structure<GH_Vector>();
            var maxShearStructure = new GH_Structure<GH_Vector>();

            int skippedThickness = 0;
            int skippedMissingStress = 0;
            // Incremented only for elements that are actually emitted. Skipped records leave no
            // gap, so the paths run 0..N-1.
            int branchIndex = 0;

            foreach (ShellStress stress in targetStresses)
            {
                // Records without nodal samples are skipped before any branch is created, so they
                // produce no empty branch.
                if (stress.Nodes == null || stress.Nodes.Count == 0)
                {
                    skippedMissingStress++;
                    continue;
                }

                // The return value is ignored; an unknown element ID leaves element null, which
                // the next lines treat as zero thickness and no node IDs.
                elementsById.TryGetValue(stress.ElementId, out var element);
                // Any break in the chain gives 0.0: a missing element, a cross-section that is not
                // CrossSection_Shell, or a null Thickness.
                double thickness = ((element?.CrossSection as CrossSection_Shell)?.Thickness) ?? 0.0;
                // The element is still emitted with this thickness; the counter only drives the
                // summary warning below.
                if (thickness <= 0) skippedThickness++;

                // The path is shared by all fourteen trees for this element.
                var outPath = new GH_Path(branchIndex);
                elementIdStructure.Append(new GH_Integer(stress.ElementId), outPath);

                // This is 0 when the element or its NodeIds is missing, which turns every node ID
                // into -1. For example, with 4 samples and 3 node IDs, the fourth node ID is -1.
                int nodeIdCount = element?.NodeIds?.Count ?? 0;
                for (int i = 0; i < stress.Nodes.Count; i++)
                {
                    // Each sample is converted on its own, with no averaging across elements, so
                    // values at a shared node can differ between branches.
                    ShellForceOutputs outputs = ShellForceOutputs.FromSample(stress.Nodes[i], thickness);

                    // Node ID from the element's NodeIds, or -1 if unavailable
                    int nodeId = i < nodeIdCount ? element!.NodeIds[i] : -1;
                    // Appended once per sample, in the same loop pass as the vectors, so the item
                    // indices stay aligned across trees.
                    nodeIdStructure.Append(new GH_Integer(nodeId), outPath);

                    // All twelve vector trees are appended in the same order for each sample.
                    // Changing one without the others would misalign the items.
                    nStructure.Append(new GH_Vector(outputs.N), outPath);
                    mStructure.Append(new GH_Vector(outputs.M), outPath);
                    qStructure.Append(new GH_Vector(outputs.Q), outPath);
                    nPrincipalStructure.Append(new GH_Vector(outputs.PrincipalN), outPath);
                    mPrincipalStructure.Append(new GH_Vector(outputs.PrincipalM), outPath);
                    stressTopStructure.Append(new GH_Vector(outputs.StressTop), outPath);
                    stressBottomStructure.Append(new GH_Vector(outputs.StressBottom), outPath);
                    principalStressTopStructure.Append(new GH_Vector(outputs.PrincipalStressTop), outPath);
                    principalStressBottomStructure.Append(new GH_Vector(outputs.PrincipalStressBottom), outPath);
                    vonMisesStructure.Append(new GH_Vector(outputs.VonMises), outPath);
                    meanPrincipalStructure.Append(new GH_Vector(outputs.MeanPrincipal), outPath);
                    maxShearStructure.Append(new GH_Vector(outputs.MaxShear), outPath);
                }

                // Advances only after a branch has been written.
                branchIndex++;
            }

            // Skips are reported as one summary warning each, not once per element.
            if (skippedMissingStress > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Nodal stress samples are missing for {skippedMissingStress} element(s). Those are omitted from the output.");
            }
            // This counts elements that were still output, unlike the missing-sample count above.
            if (skippedThickness > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Thickness is missing or non-positive for {skippedThickness} element(s). Stresses are reported as zero for those.");
            }

            // Set output
            DA.SetData(0, model);
            // The tree indices must match the registration order in RegisterOutputParams.
            DA.SetDataTree(1, elementIdStructure);
            DA.SetDataTree(2, nodeIdStructure);
            DA.SetDataTree(3, nStructure);
            DA.SetDataTree(4, mStructure);
            DA.SetDataTree(5, qStructure);
            DA.SetDataTree(6, nPrincipalStructure);
            DA.SetDataTree(7, mPrincipalStructure);
            DA.SetDataTree(8, stressTopStructure);
            DA.SetDataTree(9, stressBottomStructure);
            DA.SetDataTree(10, principalStressTopStructure);
            DA.SetDataTree(11, principalStressBottomStructure);
            DA.SetDataTree(12, vonMisesStructure);
            DA.SetDataTree(13, meanPrincipalStructure);
            DA.SetDataTree(14, maxShearStructure);
        }

        /// <summary>
        /// Pick the element stress records to output. Each input value is resolved through
        /// <see cref="ElementReferenceParser"/>.
        /// </summary>
        private List<ShellStress> SelectTargetStresses(Model model, Result combined, List<object> elementsOrIds)
        {
            // With no filter, every combined record is returned as a new list, in the combined
            // result's order.
            if (elementsOrIds == null || elementsOrIds.Count == 0)
            {
                return new List<ShellStress>(combined.ShellStresses!);
            }

            // The parser restricts references to shell elements, and its messages are raised on
            // this component as warnings.
            List<int> targetIds = ElementReferenceParser.Resolve(elementsOrIds, model, ElementReferenceKind.Shell,
                message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));

            // Lookup from element ID to record; if a record ID repeats, the last one wins.
            var byElementId = new Dictionary<int, ShellStress>();
            foreach (ShellStress stress in combined.ShellStresses!)
            {
                byElementId[stress.ElementId] = stress;
            }

            var selected = new List<ShellStress>();
            // The output order follows the resolved ID order, and an ID that appears twice in that
            // list is added twice.
            foreach (int targetId in targetIds)
            {
                if (byElementId.TryGetValue(targetId, out ShellStress? stress))
                {
                    selected.Add(stress);
                }
                else
                {
                    // Unmatched IDs are reported one at a time and otherwise dropped.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Element ID {targetId} has no shell stress data.");
                }
            }
            // This can be empty, which the caller reports as "No valid elements found."
            return selected;
        }

        /// <summary>
        /// Component icon
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ShellForces;

        /// <summary>
        /// Component GUID
        /// </summary>
        public override Guid ComponentGuid => new Guid("7CAFDAF3-BA85-4420-AD31-C15A3DC7E08B");
    }
}
