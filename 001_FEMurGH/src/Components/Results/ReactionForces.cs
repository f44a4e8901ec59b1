/*
 * Grasshopper component that reads a solved model, builds one result from either model.Result or
 * the named load cases handed to Result.Combine, and reports support reactions from it. Selection
 * works on Node.Id throughout: point inputs are turned into the Id of the matching node, and each
 * Id is then matched against the NodeId of the result's reaction entries. SolveInstance runs the
 * steps in order: check the model, build the result, resolve the selected node IDs, then look up
 * forces and moments. After the model is read, every exit passes it through on the first output,
 * so chained components still get it.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FEMurGH.Params;
/*
  Reaction force extraction.
  Extracts reaction forces and moments at support nodes.
  Supports node selection by ID or position.
*/

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Extract reaction forces and moments from analyzed model.
    /// </summary>
    public class ReactionForces : GH_Component
    {
        /// <summary>
        /// Largest absolute difference, per axis and in model units, at which an input point still
        /// matches a node position; it is tested on each axis separately.
        /// </summary>
        private const double TOLERANCE = 1e-6;

        public ReactionForces()
            : base("ReactionForces (FEMur)", "ReactionForces", 
                "Extract reaction forces and moments from analyzed model", 
                "FEMur", "3.Result")
        {
        }

        protected override System.Drawing.Bitmap Icon => FEMurGH.Properties.Resources.ReactionForces;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("53FE5A0B-4C1D-4E2F-9A8B-7C6D5E4F3A2B");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            // When this list is empty, the nodes taken are those that have reaction entries in the
            // chosen result, not every node in the model.
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", 
                "Point3d positions or node IDs (leave empty for all nodes with reactions)", GH_ParamAccess.list);
            pManager.AddTextParameter("LoadCases", "LC", 
                "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The force and moment outputs are index-aligned with each other and follow the
            // resolved ID order, including repeated IDs.
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddVectorParameter("ReactionForces[N]", "RF", "Reaction forces (Fx, Fy, Fz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("ReactionMoments[Nmm]", "RM", "Reaction moments (Mx, My, Mz)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FEMur.Models.Model model = null;
            List<object> positionsOrNodeIds = new List<object>();
            List<string> loadCases = new List<string>();

            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }


            DA.GetDataList(1, positionsOrNodeIds);
            DA.GetDataList(2, loadCases);

            // Checked before the result is built, because GetCombinedResult reads model.Results.
            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                DA.SetData(0, model);
                return;
            }

            FEMur.Results.Result result = GetCombinedResult(model, loadCases);
            // The guard is fed the same model and load-case list as the combination, and its
            // message only adds a warning.
            string warning = FEMurGH.Common.Utils.SuperpositionGuard.GetWarning(model, loadCases);
            if (warning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            // A null result means no requested case matched or model.Result is null. An empty
            // reaction list leaves nothing to report.
            if (result == null || result.ReactionForces == null || result.ReactionForces.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No reaction forces available for the specified load cases.");
                DA.SetData(0, model);
                return;
            }

            bool hasError = false;
            // Returns node Ids, not list positions, because reactions are looked up by their
            // NodeId field.
            List<int> targetNodeIds = GetTargetNodeIds(model, result, positionsOrNodeIds, out hasError);
            if (hasError)
            {
                DA.SetData(0, model);
                return;
            }

            if (targetNodeIds.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid nodes found.");
                DA.SetData(0, model);
                return;
            }

            var reactionForces = new List<Vector3d>();
            var reactionMoments = new List<Vector3d>();

            ExtractReactionForcesFromResult(result, targetNodeIds, reactionForces, reactionMoments);

            DA.SetData(0, model);
            DA.SetDataList(1, reactionForces);
            DA.SetDataList(2, reactionMoments);
        }

        /// <summary>
        /// Resolves each input item to a node Id, keeping input order and duplicates. Items that
        /// cannot be resolved add a warning that names their input index and are dropped.
        /// </summary>
        private List<int> GetTargetNodeIds(FEMur.Models.Model model, FEMur.Results.Result result, 
            List<object> positionsOrNodeIds, out bool hasError)
        {
            var targetNodeIds = new List<int>();
            hasError = false;

            // Default selection takes the NodeId of each reaction entry, in the result's own
            // order, so every output pair then has matching data.
            if (positionsOrNodeIds == null || positionsOrNodeIds.Count == 0)
            {
                foreach (var rf in result.ReactionForces)
                {
                    targetNodeIds.Add(rf.NodeId);
                }
                return targetNodeIds;
            }

            for (int inputIndex = 0; inputIndex < positionsOrNodeIds.Count; inputIndex++)
            {
                var input = positionsOrNodeIds[inputIndex];

                if (input == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Null input is skipped.");
                    continue;
                }

                // Points may arrive wrapped in GH_Point or as a bare Point3d, and both forms
                // resolve through FindNodeIdByPosition.
                if (input is Grasshopper.Kernel.Types.GH_Point ghPoint)
                {
                    var point = ghPoint.Value;
                    int nodeId = FindNodeIdByPosition(model, point);
                    if (nodeId >= 0)
                    {
                        targetNodeIds.Add(nodeId);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: No node found at position ({point.X:F6}, {point.Y:F6}, {point.Z:F6}).");
                    }
                }
                else if (input is Point3d point3d)
                {
                    int nodeId = FindNodeIdByPosition(model, point3d);
                    if (nodeId >= 0)
                    {
                        targetNodeIds.Add(nodeId);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: No node found at position ({point3d.X:F6}, {point3d.Y:F6}, {point3d.Z:F6}).");
                    }
                }
                else if (input is Grasshopper.Kernel.Types.GH_String ghString)
                {
                    var strValue = ghString.Value;
                    if (int.TryParse(strValue, out int parsedId))
                    {
                        // The Id must exist in model.Nodes, but it need not have a reaction. A
                        // node without one is kept here and later gets a zero pair.
                        if (NodeExists(model, parsedId))
                        {
                            targetNodeIds.Add(parsedId);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Node ID {parsedId} not found in model.");
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: String value '{strValue}' cannot be parsed as an integer node ID. Skipped.");
                    }
                }
                else
                {
                    int? parsedId = null;
                    if (input is Grasshopper.Kernel.Types.GH_Integer ghInt) parsedId = ghInt.Value;
                    else if (input is Grasshopper.Kernel.Types.GH_Number ghNum)
                    {
                        // A number counts as an Id only when it lies within 1e-10 of a whole
                        // number. For example, 3.0 becomes Id 3, while 3.2 is rejected with a
                        // warning.
                        if (Math.Abs(ghNum.Value - Math.Round(ghNum.Value)) < 1e-10)
                            parsedId = (int)Math.Round(ghNum.Value);
                        else
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: GH_Number value '{ghNum.Value}' is not an integer. Only integer node IDs are accepted. Skipped.");
                    }
                    else if (input is int rawInt) parsedId = rawInt;
                    else if (input is double rawNum)
                    {
                        if (Math.Abs(rawNum - Math.Round(rawNum)) < 1e-10)
                            parsedId = (int)Math.Round(rawNum);
                        else
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Double value '{rawNum}' is not an integer. Only integer node IDs are accepted. Skipped.");
                    }
                    else
                    {
                        string typeName = input.GetType().Name;
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Invalid input type '{typeName}'. Only Point3d or integer (node ID) are accepted. Skipped.");
                    }

                    // parsedId is set only by the accepted integer branches, so rejected items
                    // never reach the existence check.
                    if (parsedId.HasValue)
                    {
                        if (NodeExists(model, parsedId.Value))
                        {
                            targetNodeIds.Add(parsedId.Value);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Node ID {parsedId.Value} not found in model.");
                        }
                    }
                }
            }

            return targetNodeIds;
        }

        /// <summary>
        /// Linear scan that returns the Id of the first node within TOLERANCE on all three axes, or
        /// -1 if none matches. For example, a node with Id 8 at (0, 0, 500) matches the input (0,
        /// 0, 500.0000008), giving 8.
        /// </summary>
        private int FindNodeIdByPosition(FEMur.Models.Model model, Point3d point)
        {
            for (int i = 0; i < model.Nodes.Count; i++)
            {
                var node = model.Nodes[i];
                var nodePoint = new Point3d(node.Position.X, node.Position.Y, node.Position.Z);

                double dx = Math.Abs(nodePoint.X - point.X);
                double dy = Math.Abs(nodePoint.Y - point.Y);
                double dz = Math.Abs(nodePoint.Z - point.Z);

                if (dx <= TOLERANCE && dy <= TOLERANCE && dz <= TOLERANCE)
                {
                    return node.Id;
                }
            }
            return -1;
        }

        /// <summary>
        /// Linear scan of model.Nodes for an exact Id match; it is used to reject typed Ids that
        /// name no node.
        /// </summary>
        private bool NodeExists(FEMur.Models.Model model, int nodeId)
        {
            for (int i = 0; i < model.Nodes.Count; i++)
            {
                if (model.Nodes[i].Id == nodeId)
                {
                    return true;
                }
            }
            return false;
        }

        private FEMur.Results.ReactionForce FindReactionByNodeId(FEMur.Models.Model model, int nodeId)
        {
            foreach (var rf in model.Result.ReactionForces)
            {
                if (rf.NodeId == nodeId)
                {
                    return rf;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends one force and one moment vector per target Id, so both outputs stay the same
        /// length as the selection. When a reaction list holds several entries for one NodeId,
        /// FirstOrDefault takes the first.
        /// </summary>
        private void ExtractReactionForcesFromResult(FEMur.Results.Result result, List<int> targetNodeIds,
            List<Vector3d> reactionForces, List<Vector3d> reactionMoments)
        {
            foreach (int nodeId in targetNodeIds)
            {
                var reaction = result.ReactionForces.FirstOrDefault(r => r.NodeId == nodeId);
                if (reaction != null)
                {
                    reactionForces.Add(new Vector3d(reaction.Fx, reaction.Fy, reaction.Fz));
                    reactionMoments.Add(new Vector3d(reaction.Mx, reaction.My, reaction.Mz));
                }
                else
                {
                    // A selected node with no reaction entry still gets a zero force and a zero
                    // moment, so later outputs stay aligned with their inputs.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Node ID {nodeId} has no support condition. Reaction force is zero.");
                    reactionForces.Add(Vector3d.Zero);
                    reactionMoments.Add(Vector3d.Zero);
                }
            }
        }

        /// <summary>
        /// Chooses the result to read: model.Result when no case names are given, otherwise the
        /// named cases passed together to Result.Combine. It returns null when nothing usable is
        /// found.
        /// </summary>
        private FEMur.Results.Result GetCombinedResult(FEMur.Models.Model model, List<string> loadCases)
        {
            if (model.Results == null || model.Results.Count == 0)
            {
                return null;
            }

            if (loadCases == null || loadCases.Count == 0)
            {
                return model.Result;
            }

            var combinedResults = new List<FEMur.Results.Result>();

            foreach (var caseName in loadCases)
            {
                // Each name is looked up as a key in model.Results. A missing name raises an error
                // that lists the available keys, but the matched names are still combined.
                if (model.Results.TryGetValue(caseName, out var result))
                {
                    combinedResults.Add(result);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Load case '{caseName}' not found in results. Available: {string.Join(", ", model.Results.Keys)}");
                }
            }

            // No name matched, and SolveInstance turns the null into a "no reaction forces"
            // warning.
            if (combinedResults.Count == 0)
            {
                return null;
            }

            // Even a single matched case is passed through Combine rather than returned directly.
            return FEMur.Results.Result.Combine(combinedResults);
        }
    }
}
