/*
 * Turns a list of positions or node IDs into time history point loads, each carrying a global
 * force and moment amplitude, one shared time function and one load case. NodeReferenceParser
 * converts the raw generic inputs into points or integer IDs and sends its messages to the
 * component as warnings. The force and moment lists are then matched to the parsed items by
 * longest-list matching, where a shorter list repeats its last entry. A count mismatch between two
 * lists that are both longer than one stops the solve with an error and produces no output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Geometry;
using FEMur.Loads;
using FEMurGH.Common.Utils;
using FEMurGH.Extensions;
using FEMurGH.Goo;
using FEMurGH.Params;
using FEMurGH.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads
{
    public class TimeHistoryPointLoadComponent : GH_Component
    {
        public TimeHistoryPointLoadComponent()
            : base("Time History Point Load (FEMur)(WIP)", "TH PointLoad(WIP)", "Nodal load multiplied by a time function for time history analysis (Global coordinates). Ignored by static analysis.(WIP)", "FEMur", "1-5.Load")
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A generic list lets points and IDs be mixed in one input; sorting them into types is
            // left to the parser.
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", "Positions or node IDs where loads are applied", GH_ParamAccess.list);
            pManager.AddVectorParameter("Force[N]", "F", "Force amplitude [N] (Global coordinates). Single value applies to all points, or one per point", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moment[N·mm]", "M", "Moment amplitude [N·mm] (Global coordinates). Single value applies to all points, or one per point", GH_ParamAccess.list);
            pManager.AddParameter(new Param_TimeFunction(), "Function", "Fn", "Dimensionless time function multiplied to Force and Moment", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCase", "LC", "Time history load case name", GH_ParamAccess.item, "TH");
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "Loads", "L", "FEMur TimeHistoryPointLoads", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputs = new List<object>();
            if (!DA.GetDataList(0, inputs) || inputs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No positions or node IDs provided");
                return;
            }

            var forces = new List<Vector3d>();
            // A missing or empty Force list becomes a single zero vector, so the clamped indexing
            // below always has one entry to fall back on; Moment gets the same treatment.
            if (!DA.GetDataList(1, forces) || forces.Count == 0)
                forces.Add(Vector3d.Zero);

            var moments = new List<Vector3d>();
            if (!DA.GetDataList(2, moments) || moments.Count == 0)
                moments.Add(Vector3d.Zero);

            GH_TimeFunction functionGoo = null;
            if (!DA.GetData(3, ref functionGoo) || functionGoo?.Value == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Function is required.");
                return;
            }

            string loadCase = "TH";
            DA.GetData(4, ref loadCase);

            // Parsing can leave nothing usable even when raw inputs exist, and that case ends the
            // solve with a warning.
            var objects = NodeReferenceParser.Parse(inputs, message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));
            if (objects.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid positions or node IDs found.");
                return;
            }

            int n = objects.Count;
            int nF = forces.Count;
            int nM = moments.Count;
            // A list of length one is broadcast, so only lists that both have more than one entry
            // must agree in length: 3 points with 1 force pass, while 3 points with 2 forces fail.
            if (n > 1 && nF > 1 && n != nF)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input count ({n}) and Force count ({nF}) must match when both are greater than 1");
                return;
            }
            if (n > 1 && nM > 1 && n != nM)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input count ({n}) and Moment count ({nM}) must match when both are greater than 1");
                return;
            }

            // The output length is that of the longest list, so 1 point with 4 forces gives 4
            // loads at that same point.
            int maxCount = Math.Max(n, Math.Max(nF, nM));
            var results = new List<GH_Load>(maxCount);

            for (int i = 0; i < maxCount; i++)
            {
                // Math.Min clamps each index to the list's last entry, which repeats it once the
                // list runs out.
                var input = objects[Math.Min(i, n - 1)];
                var forceVec = forces[Math.Min(i, nF - 1)].ToFEMurVector3();
                var momentVec = moments[Math.Min(i, nM - 1)].ToFEMurVector3();

                TimeHistoryPointLoad load = null;
                // Only Point3 and int results produce a load; any other parsed type leaves load
                // null and is dropped without a message.
                if (input is Point3 pt)
                {
                    load = new TimeHistoryPointLoad(pt, forceVec, momentVec, functionGoo.Value);
                }
                else if (input is int nodeId)
                {
                    load = new TimeHistoryPointLoad(nodeId, forceVec, momentVec, functionGoo.Value);
                }

                if (load != null)
                {
                    // Every load gets the same functionGoo.Value and the same load case name.
                    load.LoadCase = loadCase;
                    results.Add(new GH_Load(load));
                }
            }

            DA.SetDataList(0, results);
        }

        protected override Bitmap Icon => Resources.TimeHistoryPointLoad;

        public override Guid ComponentGuid => new("FBECEC27-0666-4350-A260-F74177433DD0");
    }
}
