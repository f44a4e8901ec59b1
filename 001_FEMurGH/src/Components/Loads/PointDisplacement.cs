/*
 * Builds FEMur PointDisplacement objects, each tagged with one load case name, from points or node
 * IDs paired with displacement and rotation vectors. The first loop turns each raw input into a
 * FEMur point or an integer node ID, and warns about and skips anything else. The second loop
 * pairs those items with displacement and rotation vectors under a broadcast rule: one value is
 * reused for all items, and otherwise the counts must match. Items whose displacement and rotation
 * are both zero are still output, and they raise a single warning.
 */
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using FEMur.Geometry;
using FEMur.Loads;
using FEMurGH.Extensions;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Point Displacement Component for FEMur (reads Global coordinates)
    /// </summary>
    public class PointDisplacement : GH_Component
    {
        public PointDisplacement() : base(
            "PointDisplacement (FEMur)",
            "PointDisp",
            "Create FEMur PointDisplacements (prescribed displacements) from positions or node IDs (Global coordinates).\nOnly non-zero components are constrained; zero components remain free (use Support to fix them).\nA prescribed displacement overrides a Fixed support on the same DOF (e.g. support settlement).",
            "FEMur",
            "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", "Positions or node IDs where displacements are prescribed", GH_ParamAccess.list);
            pManager.AddVectorParameter("Displacement[mm]", "D", "Prescribed displacement vector [mm] (Global coordinates). Single value applies to all points, or one per point", GH_ParamAccess.list);
            pManager.AddVectorParameter("Rotation[rad]", "R", "Prescribed rotation vector [rad] (Global coordinates). Single value applies to all points, or one per point", GH_ParamAccess.list);
            // The "DL" default here matches the initial value of loadCaseName, so an unconnected
            // LC input gives "DL" either way.
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item, "DL");
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Load(), "PointDisplacements", "PD", "FEMur PointDisplacements", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var points = new List<object>();
            var disps = new List<Vector3d>();
            var rotations = new List<Vector3d>();
            string loadCaseName = "DL";

            if (!DA.GetDataList(0, points) || points.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No positions or node IDs provided");
                return;
            }

            if (!DA.GetDataList(1, disps) || disps.Count == 0)
            {
                // With no displacement input, a single zero vector broadcasts to every item. If
                // the rotation input is also missing, every item is all zero and triggers the
                // warning after the loop.
                disps.Add(Vector3d.Zero);
            }
            if (!DA.GetDataList(2, rotations) || rotations.Count == 0)
            {
                rotations.Add(Vector3d.Zero);
            }

            // The result is not checked, so loadCaseName keeps "DL" when no data arrives.
            DA.GetData(3, ref loadCaseName);

            // Skipped inputs shift later positions, so the indexes used below refer to this
            // filtered list rather than to the original input order.
            var items = new List<object>();
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];

                // Nulls are dropped before the type tests, because the final branch calls GetType
                // on the value.
                if (p == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: Null input is skipped.");
                    continue;
                }

                if (p is GH_Point gp)
                {
                    items.Add(gp.Value.ToFEMurPoint3());
                }
                else if (p is Point3d rp)
                {
                    items.Add(rp.ToFEMurPoint3());
                }
                else if (p is GH_String gs)
                {
                    string strValue = gs.Value;
                    // The whole string must parse as an integer. "12" gives 12, while "12.0" or
                    // "A1" gives a warning and is skipped.
                    if (int.TryParse(strValue, out int id))
                    {
                        items.Add(id);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: String value '{strValue}' cannot be parsed as an integer node ID. Skipped.");
                    }
                }
                else if (p is GH_Integer gi)
                {
                    items.Add(gi.Value);
                }
                else if (p is GH_Number gn)
                {
                    // Grasshopper sliders / number params arrive as GH_Number:
                    // accept them only when they hold an integer value.
                    double dValue = gn.Value;
                    // The 1e-10 tolerance accepts values such as 7.0 or 6.99999999999, which round
                    // to 7. A value of 7.5 is rejected.
                    if (System.Math.Abs(dValue - System.Math.Round(dValue)) < 1e-10)
                    {
                        items.Add((int)System.Math.Round(dValue));
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: GH_Number value '{dValue}' is not an integer. Only integer node IDs are accepted. Skipped.");
                    }
                }
                else if (p is int direct)
                {
                    items.Add(direct);
                }
                else if (p is double d)
                {
                    // Plain doubles go through the same integer test as GH_Number values.
                    if (System.Math.Abs(d - System.Math.Round(d)) < 1e-10)
                    {
                        items.Add((int)System.Math.Round(d));
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: Double value '{d}' is not an integer. Only integer node IDs are accepted. Skipped.");
                    }
                }
                else
                {
                    string typeName = p.GetType().Name;
                    // The warning names the runtime type, so an unexpected input is easy to
                    // identify on the canvas.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: Invalid input type '{typeName}'. Only Point3d or integer (node ID) are accepted. Skipped.");
                }
            }

            if (items.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid positions or node IDs found.");
                return;
            }

            int pointsCount = items.Count;
            int dispCount = disps.Count;
            int rotCount = rotations.Count;

            // For example, 4 items with 2 displacements stops with an error and no output, while 4
            // items with 1 displacement broadcasts.
            if (pointsCount > 1 && dispCount > 1 && pointsCount != dispCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input count ({pointsCount}) and Displacement count ({dispCount}) must match when both are greater than 1");
                return;
            }

            if (pointsCount > 1 && rotCount > 1 && pointsCount != rotCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input count ({pointsCount}) and Rotation count ({rotCount}) must match when both are greater than 1");
                return;
            }

            // The longest list sets the loop length, and Min clamps each index to the last element
            // of its list, so a single value repeats.
            int processCount = System.Math.Max(pointsCount, System.Math.Max(dispCount, rotCount));

            var pointDisps = new List<FEMur.Loads.PointDisplacement>(processCount);
            bool hasZeroBoth = false;

            for (int i = 0; i < processCount; i++)
            {
                var item = items[System.Math.Min(i, pointsCount - 1)];
                var disp = disps[System.Math.Min(i, dispCount - 1)];
                var rotation = rotations[System.Math.Min(i, rotCount - 1)];

                // This only records the case for the warning below; the item is still created and
                // output.
                if (disp.IsZero && rotation.IsZero)
                {
                    hasZeroBoth = true;
                }

                var femDisp = disp.ToFEMurVector3();
                var femRotation = rotation.ToFEMurVector3();

                FEMur.Loads.PointDisplacement pointDisp = null;
                if (item is Point3 p)
                {
                    pointDisp = new FEMur.Loads.PointDisplacement(p, femDisp, femRotation);
                }
                else if (item is int id)
                {
                    pointDisp = new FEMur.Loads.PointDisplacement(id, femDisp, femRotation);
                }

                // An item that matches neither pattern leaves pointDisp null and is dropped
                // without a message.
                if (pointDisp != null)
                {
                    // The load case is set after construction, so every entry carries the same
                    // name from the single LC input.
                    pointDisp.LoadCase = loadCaseName;
                    pointDisps.Add(pointDisp);
                }
            }

            // One warning covers every all-zero item, however many there are.
            if (hasZeroBoth)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Displacement and Rotation are both zero for some items. Zero components are not constrained (use Support to fix a DOF at zero).");
            }

            DA.SetDataList(0, pointDisps);
        }

        protected override Bitmap Icon => Properties.Resources.PointDisplacement;

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("C1BCB87B-9932-44EB-A3D2-A61C96C6E15B"); }
        }
    }
}
