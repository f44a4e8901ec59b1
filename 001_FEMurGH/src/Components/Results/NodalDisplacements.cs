/*
 * Grasshopper component that reads a solved model, builds one result from either model.Result or
 * the named load cases handed to Result.Combine, and reports per-node displacements from it.
 * SolveInstance runs the steps in a fixed order: check the model, build the result, turn the point
 * or ID inputs into positions in model.Nodes, then cut six values per node out of the result's
 * flat displacement vector. The node positions matter because that vector is laid out by node
 * order, not by node ID. After the model is read, every exit passes it through on the first
 * output, so chained components still get it even when the vector outputs stay empty.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using FEMurGH.Params;
/*
  Per-node displacement and rotation extraction.
  Extracts per-node displacements and rotations from results.
  Supports node selection by ID or position.
*/

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Extract nodal displacements and rotations from analyzed model.
    /// Outputs are lists ordered by the selected nodes.
    /// </summary>
    public class NodalDisplacements : GH_Component
    {
        /// <summary>
        /// Stride of the flat displacement vector: the node at list position i owns entries i*6 to
        /// i*6+5. The first three are translations Ux, Uy, Uz and the last three are rotations Rx,
        /// Ry, Rz.
        /// </summary>
        private const int DOF_PER_NODE = 6;
        /// <summary>
        /// Largest absolute difference, per axis and in model units, at which an input point still
        /// matches a node. It is applied as a box test on each axis separately, not as a spherical
        /// radius.
        /// </summary>
        private const double TOLERANCE = 1e-6;

        public NodalDisplacements()
            : base("NodalDisplacements (FEMur)", "NodalDisp", 
                "Extract nodal displacements (translations and rotations) from analyzed model", 
                "FEMur", "3.Result")
        {
        }

        protected override System.Drawing.Bitmap Icon => FEMurGH.Properties.Resources.NodalDisplacements;

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("42ED49E9-F340-4027-97E6-D75A29CBD339");

        /// <summary>
        /// Inputs 1 and 2 are optional. An empty node list selects every node, and an empty
        /// load-case list makes GetCombinedResult return model.Result as it is.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            // A generic parameter, because the list can mix points, integers, numbers and strings;
            // GetTargetNodeIndices sorts each item by its runtime type.
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", 
                "Point3d positions or node IDs (leave empty for all nodes)", GH_ParamAccess.list);
            pManager.AddTextParameter("LoadCases", "LC", 
                "Load case names to combine (leave empty for all cases)", GH_ParamAccess.list);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        /// <summary>
        /// The two vector outputs are index-aligned with each other and follow the order of the
        /// resolved node selection, including repeats.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "AnalyzedModel", "AM", "FEMur Model with computed results", GH_ParamAccess.item);
            pManager.AddVectorParameter("Displacements[mm]", "D", "Nodal displacements (Ux, Uy, Uz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("Rotations[rad]", "R", "Nodal rotations (Rx, Ry, Rz)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FEMur.Models.Model model = null;
            List<object> positionsOrIndexes = new List<object>();
            List<string> loadCases = new List<string>();
            bool hasError = false;

            // Without a model there is nothing to pass through, so this exit sets no outputs at
            // all.
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }


            DA.GetDataList(1, positionsOrIndexes);
            DA.GetDataList(2, loadCases);

            // Checked before the result is built, because GetCombinedResult and the extraction
            // both read model.Results and the displacement data it holds.
            if (!model.IsSolved || model.Results == null || model.Results.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has not been solved yet.");
                DA.SetData(0, model);
                return;
            }

            FEMur.Results.Result result = GetCombinedResult(model, loadCases);
            // The guard is fed the same model and load-case list as the combination. Its message
            // is only raised as a warning and does not stop extraction.
            string warning = FEMurGH.Common.Utils.SuperpositionGuard.GetWarning(model, loadCases);
            if (warning != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
            }
            // A null result covers both cases: no requested load case matched, or model.Result
            // itself is null. An empty vector leaves nothing to slice.
            if (result == null || result.DisplacementVector == null || result.DisplacementVector.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No nodal displacements available for the specified load cases.");
                DA.SetData(0, model);
                return;
            }

            // These are positions in model.Nodes, not node IDs, since
            // ExtractDisplacementsFromResult multiplies them by DOF_PER_NODE to find each node's
            // block.
            List<int> targetNodeIndices = GetTargetNodeIndices(model, positionsOrIndexes, out hasError);
            if (hasError)
            {
                DA.SetData(0, model);
                return;
            }

            // Reached when the caller gave inputs but every item was skipped with its own warning.
            if (targetNodeIndices.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid nodes found.");
                DA.SetData(0, model);
                return;
            }

            var translations = new List<Vector3d>();
            var rotations = new List<Vector3d>();

            ExtractDisplacementsFromResult(model, result, targetNodeIndices, translations, rotations);

            DA.SetData(0, model);
            DA.SetDataList(1, translations);
            DA.SetDataList(2, rotations);
        }

        /// <summary>
        /// Resolves each input item to a position in model.Nodes, keeping input order and
        /// duplicates, so the same node given twice appears twice in the outputs. Items that cannot
        /// be resolved add a warning that names their input index and are dropped, so the result
        /// can be shorter than the input.
        /// </summary>
        private List<int> GetTargetNodeIndices(FEMur.Models.Model model, List<object> positionsOrIndexes, out bool hasError)
        {
            var targetNodeIndices = new List<int>();
            hasError = false;

            // Default selection is every node in list order, 0 to Nodes.Count-1, so the outputs
            // then line up one-to-one with model.Nodes.
            if (positionsOrIndexes == null || positionsOrIndexes.Count == 0)
            {
                for (int i = 0; i < model.Nodes.Count; i++)
                {
                    targetNodeIndices.Add(i);
                }
                return targetNodeIndices;
            }

            for (int inputIndex = 0; inputIndex < positionsOrIndexes.Count; inputIndex++)
            {
                var input = positionsOrIndexes[inputIndex];

                if (input == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Null input is skipped.");
                    continue;
                }

                // Points can arrive either wrapped in GH_Point or as a bare Point3d from the
                // generic parameter, so both forms go through the same position lookup.
                if (input is Grasshopper.Kernel.Types.GH_Point ghPoint)
                {
                    var point = ghPoint.Value;
                    int nodeIndex = FindExactNodeIndex(model, point);
                    if (nodeIndex >= 0)
                    {
                        targetNodeIndices.Add(nodeIndex);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: No node found at position ({point.X:F6}, {point.Y:F6}, {point.Z:F6}).");
                    }
                }
                else if (input is Point3d point3d)
                {
                    int nodeIndex = FindExactNodeIndex(model, point3d);
                    if (nodeIndex >= 0)
                    {
                        targetNodeIndices.Add(nodeIndex);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: No node found at position ({point3d.X:F6}, {point3d.Y:F6}, {point3d.Z:F6}).");
                    }
                }
                else if (input is Grasshopper.Kernel.Types.GH_String ghString)
                {
                    var strValue = ghString.Value;
                    // Only whole-number text is accepted. For example, "12" looks up the node
                    // whose Id is 12, while "12.0" fails int.TryParse and is skipped with a
                    // warning.
                    if (int.TryParse(strValue, out int parsedId))
                    {
                        int nodeIndex = FindNodeIndexById(model, parsedId);
                        if (nodeIndex >= 0)
                        {
                            targetNodeIndices.Add(nodeIndex);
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
                        // A number counts as an ID only when it lies within 1e-10 of a whole
                        // number. For example, 7.0 becomes ID 7, while 7.5 is rejected with a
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
                        // Any other type, such as a vector or a curve, is reported by its type
                        // name and skipped.
                        string typeName = input.GetType().Name;
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Invalid input type '{typeName}'. Only Point3d or integer (node ID) are accepted. Skipped.");
                    }

                    // parsedId stays null on every rejected branch, so only accepted integers
                    // reach the ID lookup.
                    if (parsedId.HasValue)
                    {
                        int nodeIndex = FindNodeIndexById(model, parsedId.Value);
                        if (nodeIndex >= 0)
                        {
                            targetNodeIndices.Add(nodeIndex);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{inputIndex}]: Node ID {parsedId.Value} not found in model.");
                        }
                    }
                }
            }

            return targetNodeIndices;
        }

        /// <summary>
        /// Linear scan that returns the list position of the first node lying within TOLERANCE of
        /// the point on all three axes, or -1 if none does. For example, a node at (1000, 0, 0)
        /// matches the input (1000.0000005, 0, 0) because dx = 5e-7 ≤ 1e-6.
        /// </summary>
        private int FindExactNodeIndex(FEMur.Models.Model model, Point3d point)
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
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps a node Id to its position in model.Nodes. If Ids repeat, the first match wins, and
        /// -1 means the Id is absent.
        /// </summary>
        private int FindNodeIndexById(FEMur.Models.Model model, int nodeId)
        {
            for (int i = 0; i < model.Nodes.Count; i++)
            {
                if (model.Nodes[i].Id == nodeId)
                {
                    return i;
                }
            }
            return -1;
        }

        private void ExtractDisplacements(FEMur.Models.Model model, List<int> targetIndices,
            List<Vector3d> translations, List<Vector3d> rotations)
        {
            var displacements = model.Result.DisplacementVector;

            foreach (int nodeIndex in targetIndices)
            {
                if (nodeIndex < 0 || nodeIndex >= model.Nodes.Count)
                    continue;

                int startIndex = nodeIndex * DOF_PER_NODE;

                if (startIndex + DOF_PER_NODE > displacements.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Displacement data not available for node index {nodeIndex}");
                    translations.Add(Vector3d.Zero);
                    rotations.Add(Vector3d.Zero);
                    continue;
                }

                double ux = displacements[startIndex + 0];
                double uy = displacements[startIndex + 1];
                double uz = displacements[startIndex + 2];
                double rx = displacements[startIndex + 3];
                double ry = displacements[startIndex + 4];
                double rz = displacements[startIndex + 5];

                translations.Add(new Vector3d(ux, uy, uz));
                rotations.Add(new Vector3d(rx, ry, rz));
            }
        }

        /// <summary>
        /// For each target position it reads six consecutive entries starting at position*6. For
        /// example, position 2 reads entries 12 to 14 as Ux, Uy, Uz and entries 15 to 17 as Rx, Ry,
        /// Rz. One translation and one rotation are appended per valid position, so the two lists
        /// stay the same length.
        /// </summary>
        private void ExtractDisplacementsFromResult(FEMur.Models.Model model, FEMur.Results.Result result, 
            List<int> targetIndices, List<Vector3d> translations, List<Vector3d> rotations)
        {
            var displacements = result.DisplacementVector;

            foreach (int nodeIndex in targetIndices)
            {
                // An out-of-range position is skipped without adding anything to either list.
                if (nodeIndex < 0 || nodeIndex >= model.Nodes.Count)
                    continue;

                int startIndex = nodeIndex * DOF_PER_NODE;

                // A vector too short for this node still adds a zero pair, so the later outputs do
                // not shift against the selection. For example, with 15 entries, position 2 needs
                // 12 + 6 = 18 > 15, so it gets zeros and a warning.
                if (startIndex + DOF_PER_NODE > displacements.Count)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Displacement data not available for node index {nodeIndex}");
                    translations.Add(Vector3d.Zero);
                    rotations.Add(Vector3d.Zero);
                    continue;
                }

                double ux = displacements[startIndex + 0];
                double uy = displacements[startIndex + 1];
                double uz = displacements[startIndex + 2];
                double rx = displacements[startIndex + 3];
                double ry = displacements[startIndex + 4];
                double rz = displacements[startIndex + 5];

                translations.Add(new Vector3d(ux, uy, uz));
                rotations.Add(new Vector3d(rx, ry, rz));
            }
        }

        /// <summary>
        /// Chooses the result to read: model.Result when no case names are given, otherwise the
        /// named cases passed together to Result.Combine. It returns null when nothing usable is
        /// found, and SolveInstance reports that as having no displacements.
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
                // that lists the available keys, but the other names are still combined.
                if (model.Results.TryGetValue(caseName, out var result))
                {
                    combinedResults.Add(result);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Load case '{caseName}' not found in results. Available: {string.Join(", ", model.Results.Keys)}");
                }
            }

            // No name matched, so there is nothing to combine.
            if (combinedResults.Count == 0)
            {
                return null;
            }

            // Even a single matched case goes through Combine, so a one-name list is handled the
            // same way as several names.
            return FEMur.Results.Result.Combine(combinedResults);
        }
    }
}
