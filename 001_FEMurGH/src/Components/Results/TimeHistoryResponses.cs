/*
 * Reads one time history result and one node, then extracts a single response component at every
 * stored output time. The response is displacement, velocity, relative or absolute acceleration,
 * or support reaction. The time history result is either the named case or the first one the
 * model's dictionary enumerates. ResolveNodeId turns an integer or a point into a node id, and
 * ComponentOf picks UX to RZ from a nodal response. After extraction, the value with the largest
 * magnitude and its time are reported. A polyline is also built with time scaled to GraphWidth
 * along X and values scaled so the peak reaches GraphHeight along Y. Any failure adds a runtime
 * message and returns before outputs are set.
 */
using Grasshopper.Kernel;
using FEMur.Geometry;
using FEMur.Models;
using FEMur.Results;
using FEMurGH.Common.Utils;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FEMurGH.Components.Results
{
    /// <summary>
    /// Time History Responses component for FEMur.
    /// Extracts the time history of a nodal response or support reaction from a
    /// time history analysis result, and converts it into a time-versus-value graph.
    /// </summary>
    public class TimeHistoryResponses : GH_Component
    {
        public TimeHistoryResponses()
          : base("Time History Responses (FEMur)(WIP)", "TH Responses(WIP)",
              "Extract the time history of a nodal response or support reaction from a time history analysis result.(WIP)",
              "FEMur", "3.Result")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs are read by index 0 to 6 in SolveInstance, so this order must stay fixed.
            pManager.AddParameter(new Params.Param_Model(), "AnalyzedModel", "AM", "FEMur Model with time history results", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCase", "LC", "Time history load case name (leave empty for the first case)", GH_ParamAccess.item);
            pManager.AddGenericParameter("Position | NodeID", "P|ID", "Point3d position or node ID", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Component", "C", "Component as an integer: 0 = UX, 1 = UY, 2 = UZ, 3 = RX, 4 = RY, 5 = RZ", GH_ParamAccess.item, 0);
            // Quantity 4 switches extraction to the support reaction path; 0 to 3 use nodal
            // responses.
            pManager.AddIntegerParameter("Quantity", "Q", "Quantity as an integer: 0 = Displacement [mm, rad], 1 = Velocity [mm/s, rad/s], 2 = Acceleration (relative to ground) [mm/s², rad/s²], 3 = Absolute acceleration [mm/s², rad/s²], 4 = Reaction [N, N·mm] (supported nodes only)", GH_ParamAccess.item, 0);
            pManager.AddNumberParameter("GraphWidth", "W", "Length of the graph along world X for the whole duration (model units)", GH_ParamAccess.item, 1000.0);
            pManager.AddNumberParameter("GraphHeight", "H", "Height of the graph along world Y for the peak value (model units)", GH_ParamAccess.item, 300.0);

            // Only LoadCase is optional; the other inputs are required or have defaults.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Times[s]", "T", "Output times [s]", GH_ParamAccess.list);
            pManager.AddNumberParameter("Values", "V", "Values at each output time", GH_ParamAccess.list);
            pManager.AddNumberParameter("Peak", "Pk", "Value with the largest magnitude", GH_ParamAccess.item);
            pManager.AddNumberParameter("TimeAtPeak[s]", "TPk", "Time when the peak occurs [s]", GH_ParamAccess.item);
            pManager.AddCurveParameter("Graph", "G", "Polyline of the time history on the world XY plane (X = time, Y = value), scaled by GraphWidth and GraphHeight", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Model? model = null;
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "AnalyzedModel is required");
                return;
            }

            if (model.TimeHistoryResults.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Model has no time history results. Run Time History first.");
                return;
            }

            string? caseName = null;
            DA.GetData(1, ref caseName);

            TimeHistoryResult result;
            if (string.IsNullOrWhiteSpace(caseName))
            {
                // With no name given, this takes whichever entry the dictionary enumerates first.
                result = model.TimeHistoryResults.Values.First();
            }
            else if (!model.TimeHistoryResults.TryGetValue(caseName, out result!))
            {
                // Lists the available case names so a misspelled name can be corrected.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Load case '{caseName}' has no time history result. Available: " + string.Join(", ", model.TimeHistoryResults.Keys));
                return;
            }

            object? reference = null;
            if (!DA.GetData(2, ref reference))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Position or node ID is required.");
                return;
            }
            // A null here means ResolveNodeId has already added the error message.
            int? nodeId = ResolveNodeId(model, reference);
            if (nodeId == null)
            {
                return;
            }

            int componentValue = 0;
            DA.GetData(3, ref componentValue);

            int quantityValue = 0;
            DA.GetData(4, ref quantityValue);

            double graphWidth = 1000.0;
            DA.GetData(5, ref graphWidth);

            double graphHeight = 300.0;
            DA.GetData(6, ref graphHeight);

            // Range checks run after all reads. They matter because ComponentOf maps any
            // out-of-range value to RZ instead of failing.
            if (componentValue < 0 || componentValue > 5)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Component must be 0 (UX) to 5 (RZ).");
                return;
            }
            if (quantityValue < 0 || quantityValue > 4)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Quantity must be 0 (Displacement) to 4 (Reaction).");
                return;
            }

            // One value per stored output time, so values and result.Times share indices.
            var values = new List<double>(result.Times.Count);
            try
            {
                for (int step = 0; step < result.Times.Count; step++)
                {
                    if (quantityValue == 4)
                    {
                        // Reactions are searched again at each step. If the node has none at any
                        // step, the whole run stops with no outputs.
                        var reaction = result.GetReactions(step).FirstOrDefault(r => r.NodeId == nodeId.Value);
                        if (reaction == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Node {nodeId.Value} has no support reaction.");
                            return;
                        }
                        values.Add(reaction.GetReactionAt(componentValue));
                    }
                    else
                    {
                        // The default arm handles quantity 3 only, since 4 took the branch above
                        // and the range was checked.
                        NodalDisplacement d = quantityValue switch
                        {
                            0 => result.GetDisplacement(step, nodeId.Value),
                            1 => result.GetVelocity(step, nodeId.Value),
                            2 => result.GetAcceleration(step, nodeId.Value),
                            _ => result.GetAbsoluteAcceleration(step, nodeId.Value),
                        };
                        values.Add(ComponentOf(d, componentValue));
                    }
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                // Only KeyNotFoundException from the loop is caught and turned into an error
                // message; other exceptions are not caught here.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }

            // A strict ">" keeps the earliest step on ties. Example: values 2, -5 and 5 give
            // peakStep 1.
            int peakStep = 0;
            for (int i = 1; i < values.Count; i++)
            {
                if (Math.Abs(values[i]) > Math.Abs(values[peakStep]))
                {
                    peakStep = i;
                }
            }
            // The peak keeps its sign; only the comparison uses magnitudes.
            double peak = values[peakStep];

            // Horizontal scaling: the graph spans GraphWidth along world X over the whole duration.
            // Vertical scaling: the signed peak is scaled to GraphHeight along world Y.
            double maxTime = result.Times[result.Times.Count - 1];
            // Example: peak -5 with GraphHeight 300 gives scale 60, so a value of 2 plots at Y 120
            // and the peak at Y -300. A zero peak flattens the graph onto the X axis.
            double valueScale = peak != 0.0 ? graphHeight / Math.Abs(peak) : 0.0;
            var graphPoints = new List<Point3d>(values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                // Example: time 0.5 s with maxTime 2 s and GraphWidth 1000 gives X 250. A maxTime
                // of zero or less puts every point at X 0.
                double x = maxTime > 0.0 ? result.Times[i] / maxTime * graphWidth : 0.0;
                graphPoints.Add(new Point3d(x, values[i] * valueScale, 0.0));
            }

            DA.SetDataList(0, result.Times);
            DA.SetDataList(1, values);
            DA.SetData(2, peak);
            DA.SetData(3, result.Times[peakStep]);
            // A polyline needs two points, so with a single stored time the Graph output stays
            // empty.
            if (graphPoints.Count >= 2)
            {
                DA.SetData(4, new PolylineCurve(graphPoints));
            }
        }

        // A node can be referenced by integer id, or by a Point3d position matched to
        // the model's nodes through the shared ModelNodeLookup.
        private int? ResolveNodeId(Model model, object reference)
        {
            // The single reference goes in as a one-item list. Parser warnings are shown as
            // component warnings.
            var references = NodeReferenceParser.Parse(new List<object> { reference }, message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));
            if (references.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Position or node ID could not be read.");
                return null;
            }

            // An integer id is returned without checking it against the model's nodes here.
            if (references[0] is int id)
            {
                return id;
            }
            // Anything that is not an int is cast to Point3 and matched to a node by position.
            var point = (Point3)references[0];
            var nodeId = ModelNodeLookup.FindNodeId(model, point);
            // On no match the error is reported here and null is returned, which makes
            // SolveInstance stop.
            if (nodeId == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No node found at the given position.");
            }
            return nodeId;
        }

        // Picks the UX/UY/UZ/RX/RY/RZ component from a nodal response.
        private static double ComponentOf(NodalDisplacement v, int component) => component switch
        {
            0 => v.Ux,
            1 => v.Uy,
            2 => v.Uz,
            3 => v.Rx,
            4 => v.Ry,
            _ => v.Rz,
        };

        protected override System.Drawing.Bitmap Icon => FEMurGH.Properties.Resources.TimeHistoryResponses;

        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B5C6F772-5DC8-4D82-B81B-722EEC20BF9A");
    }
}
