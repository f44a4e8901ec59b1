/*
 * Reads an analyzed model, an optional list of shell elements and optional load case names, then
 * writes the surface spring reactions of the chosen result as five parallel lists in one shared
 * row order. GetCombinedResult turns the load case names into one result: the model's own Result
 * when no names are given, otherwise a combination of the cases it finds. SolveInstance then
 * filters the rows by element id, looks up each row's node position and fills the lists. Every
 * early exit still passes the model through on output 0 and leaves the other outputs empty.
 */
using Grasshopper.Kernel;
using FEMur.Models;
using FEMur.Results;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FEMurGH.Common.Utils;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Surface Spring Reactions component for FEMur.
    /// Extracts the contact pressure and nodal reaction of surface springs
    /// from an analyzed FEMur model.
    /// </summary>
    public class SurfaceSpringReactions : GH_Component
    {
        public SurfaceSpringReactions()
          : base("SurfaceSpringReactions (FEMur)", "SurfaceSpringRxn",
              "Extract contact pressure and nodal reactions of surface springs from an analyzed model",
              "FEMur", "3.Result")
        {
        }

        protected override System.Drawing.Bitmap Icon => FEMurGH.Properties.Resources.SurfaceSpringReactions;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("B81F4E27-5C93-4A6D-8E10-7F3A2C9D5B48");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads inputs by index (0 model, 1 elements, 2 load cases), so
            // reordering these registrations changes what each index means.
            pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddParameter(new Params.Param_Element(), "ShellElements", "SE", "Shell elements to report (leave empty for all surface springs)", GH_ParamAccess.list);
            pManager.AddTextParameter("LoadCases", "LC", "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);
            // Both lists may be empty; an empty list means no filter, not "nothing".
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs are set by index 0 to 5 at the end of SolveInstance, and lists 1 to 5 line
            // up row for row.
            pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddNumberParameter("Pressure[N/mm2]", "P", "Contact pressure (compression positive)", GH_ParamAccess.list);
            pManager.AddVectorParameter("ReactionForces[N]", "RF", "Nodal reaction of the surface spring (Fx, Fy, Fz)", GH_ParamAccess.list);
            pManager.AddPointParameter("Nodes", "N", "Node positions, in the same order as the other outputs", GH_ParamAccess.list);
            pManager.AddIntegerParameter("ElementIDs", "EID", "Shell element that each reaction belongs to. A node shared by several shells appears once per shell.", GH_ParamAccess.list);
            pManager.AddBooleanParameter("InContact", "IC", "False where a compression-only surface spring has lifted off", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Model? model = null;
            var elements = new List<FEMur.Elements.ElementBase>();
            var loadCases = new List<string>();

            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }
            DA.GetDataList(1, elements);
            DA.GetDataList(2, loadCases);

            // An unsolved model is still forwarded so downstream components get it, but no
            // reaction lists are produced.
            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                DA.SetData(0, model);
                return;
            }

            // This is null when every given load case name is unknown, and the check below then
            // reports that no results are available.
            var result = GetCombinedResult(model, loadCases);
            // The superposition warning is only shown; output continues.
            var warning = SuperpositionGuard.GetWarning(model, loadCases);
            if (warning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            if (result?.SurfaceSpringReactions == null || result.SurfaceSpringReactions.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "This model has no surface springs, or no results are available for the specified load cases.");
                DA.SetData(0, model);
                return;
            }

            // This starts as all reactions; the Where below is lazy and runs only in the output
            // loop.
            IEnumerable<SurfaceSpringReaction> reactions = result.SurfaceSpringReactions;

            if (elements.Count > 0)
            {
                // Null elements are dropped and duplicate ids collapse, so "missing" counts
                // distinct ids. Example: ids 3, 3 and 7 where only 7 has reactions gives wanted
                // {3, 7}, missing 1, a one-element warning, and rows for element 7 only.
                var wanted = new HashSet<int>(elements.Where(e => e != null).Select(e => e.Id));
                var present = new HashSet<int>(result.SurfaceSpringReactions.Select(r => r.ElementId));
                int missing = wanted.Count(id => !present.Contains(id));

                reactions = reactions.Where(r => wanted.Contains(r.ElementId));

                // This also fires when every given element was null, because then wanted is empty
                // and missing equals 0.
                if (missing == wanted.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "None of the given shell elements carry a surface spring.");
                    DA.SetData(0, model);
                    return;
                }
                if (missing > 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{missing} of the given shell elements carry no surface spring and were ignored.");
                }
            }

            // Maps node id to position; if ids repeat, the first node with that id wins.
            var nodes = new Dictionary<int, Point3d>(model.Nodes.Count);
            foreach (var node in model.Nodes)
            {
                if (!nodes.ContainsKey(node.Id))
                {
                    nodes[node.Id] = new Point3d(node.Position.X, node.Position.Y, node.Position.Z);
                }
            }

            var pressures = new List<double>();
            var reactionForces = new List<Vector3d>();
            var positions = new List<Point3d>();
            var elementIds = new List<int>();
            var inContact = new List<bool>();

            foreach (var r in reactions)
            {
                pressures.Add(r.NormalPressure);
                reactionForces.Add(new Vector3d(r.Fx, r.Fy, r.Fz));
                // An unknown node id gets Point3d.Unset instead of being skipped, so the lists
                // stay aligned.
                positions.Add(nodes.TryGetValue(r.NodeId, out var p) ? p : Point3d.Unset);
                elementIds.Add(r.ElementId);
                inContact.Add(r.IsInContact);
            }

            DA.SetData(0, model);
            DA.SetDataList(1, pressures);
            DA.SetDataList(2, reactionForces);
            DA.SetDataList(3, positions);
            DA.SetDataList(4, elementIds);
            DA.SetDataList(5, inContact);
        }

        private FEMur.Results.Result? GetCombinedResult(Model model, List<string> loadCases)
        {
            if (model.Results == null || model.Results.Count == 0)
                return null;

            // With no names the model's stored Result is returned as is, with no combining.
            if (loadCases == null || loadCases.Count == 0)
            {
                return model.Result;
            }

            var results = new List<FEMur.Results.Result>();
            foreach (var name in loadCases)
            {
                if (model.Results.TryGetValue(name, out var r))
                {
                    results.Add(r);
                }
                else
                {
                    // An unknown name is reported but the loop goes on, so the cases that were
                    // found are still combined.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Load case '{name}' not found in results. Available: " + string.Join(", ", model.Results.Keys));
                }
            }

            // Null is returned only when no name matched at all.
            if (results.Count == 0)
            {
                return null;
            }

            return FEMur.Results.Result.Combine(results);
        }
    }
}
