/*
 * Turns a list of points or node numbers into static FEMur point loads: a force and a moment in
 * global axes for one load case. The inputs are sorted into FEMur points or integer node ids by
 * NodeReferenceParser, which warns about and skips anything else. Force and moment lists hold
 * either one vector, which every point gets, or one vector per point (longest-list matching);
 * other counts are an error. An unconnected force or moment is zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Geometry;
using FEMurGH.Common.Utils;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Point Load Component for FEMur (Global coordinates)
    /// </summary>
    public class PointLoad : GH_Component
    {
        public PointLoad() : base(
            "PointLoad (FEMur)",
            "PointLoad",
            "Create FEMur PointLoads (nodal forces and moments) from positions or node IDs (Global coordinates).",
            "FEMur",
            "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", "Positions or node IDs where loads are applied", GH_ParamAccess.list);
            pManager.AddVectorParameter("Force[N]", "F", "Force vector [N] (Global coordinates). Single value applies to all points, or one per point", GH_ParamAccess.list);
            pManager.AddVectorParameter("Moment[N·mm]", "M", "Moment vector [N·mm] (Global coordinates). Single value applies to all points, or one per point", GH_ParamAccess.list);
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item, "DL");
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "PointLoads", "PL", "FEMur PointLoads", GH_ParamAccess.list);
        }

        /// <summary>
        /// Finds each load's node reference, force and moment by longest-list matching, so a list
        /// of count one is shared by every load and the other lists must match the node count.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputs = new List<object>();
            var forces = new List<Vector3d>();
            var moments = new List<Vector3d>();
            string loadCaseName = "DL";

            if (!DA.GetDataList(0, inputs) || inputs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No positions or node IDs provided");
                return;
            }

            // An unconnected or empty force list becomes one zero vector, so nF is at least 1 and
            // the clamped index below always finds an entry; the moment list gets the same
            // treatment.
            if (!DA.GetDataList(1, forces) || forces.Count == 0)
                forces.Add(Vector3d.Zero);
            if (!DA.GetDataList(2, moments) || moments.Count == 0)
                moments.Add(Vector3d.Zero);

            // When the load case is unconnected, the registered default "DL" is used.
            DA.GetData(3, ref loadCaseName);

            // Warnings from the parser become runtime warnings on this component, and anything it
            // skips produces no load.
            var items = NodeReferenceParser.Parse(inputs, message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));
            if (items.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid positions or node IDs found.");
                return;
            }

            int n = items.Count;
            int nF = forces.Count;
            int nM = moments.Count;
            // A count of 1 on either side is broadcast, so only two counts above 1 must agree.
            // With 3 nodes and 2 forces this reports an error and outputs nothing; with 1 node and
            // 4 forces it passes.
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

            // The longest of the three lists sets the number of loads. With 3 nodes, 1 force and 1
            // moment, this gives 3 loads that share the same force and moment.
            int processCount = Math.Max(n, Math.Max(nF, nM));
            var pointLoads = new List<FEMur.Loads.PointLoad>(processCount);

            for (int i = 0; i < processCount; i++)
            {
                // Clamping to the last index repeats the final entry of a shorter list. With 1
                // node and 4 forces, all four loads sit on items[0], each with its own force.
                var item = items[Math.Min(i, n - 1)];
                var force = forces[Math.Min(i, nF - 1)].ToFEMurVector3();
                var moment = moments[Math.Min(i, nM - 1)].ToFEMurVector3();

                // An item that is neither a Point3 nor an int leaves load null, and no load is
                // added for it.
                FEMur.Loads.PointLoad load = null;
                if (item is Point3 p)
                {
                    load = new FEMur.Loads.PointLoad(p, force, moment);
                }
                else if (item is int id)
                {
                    load = new FEMur.Loads.PointLoad(id, force, moment);
                }

                if (load != null)
                {
                    // The load case is set on each load after it is constructed, so every output
                    // load carries the same case name.
                    load.LoadCase = loadCaseName;
                    pointLoads.Add(load);
                }
            }

            DA.SetDataList(0, pointLoads);
        }

        protected override Bitmap Icon => Properties.Resources.PointLoad;

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so it must stay
        /// unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("5372AD20-5A34-44DB-906C-D4B143DD3931");
    }
}
