/*
 * Turns a scalar pressure and an optional direction into one surface load per connected shell
 * element, placed at the centroid of that shell's corner points. The direction is checked and
 * unitized once, then multiplied by the pressure into a single vector that all loads share. Each
 * load also carries the Local flag and the load case name. Non-shell elements and shells without
 * three or four corner points are counted and skipped, with one warning per kind after the loop.
 * If nothing is produced, the component reports an error and sets no output.
 */
using System;
using System.Collections.Generic;
using FEMur.Elements;
using FEMur.Elements.Shell;
using FEMur.Geometry;
using FEMur.Loads;
using FEMurGH.Goo;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Surface load applied to shell (slab) elements by connecting the shell elements directly.
    /// The direction is normalized inside the component, so there is no need to unitize it upstream.
    /// </summary>
    public class SurfaceLoad : GH_Component
    {
        public SurfaceLoad()
            : base("SurfaceLoad (FEMur)", "SurfaceLoad", "Apply a surface pressure to shell elements. Connect the ShellElements that should carry the load.", "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Element(), "ShellElements", "SE", "Shell elements that carry the pressure", GH_ParamAccess.list);
            pManager.AddNumberParameter("Pressure[N/mm2]", "P", "Pressure magnitude [N/mm2]", GH_ParamAccess.item);
            pManager.AddVectorParameter("Direction", "D", "Pressure direction (normalized internally). Default: global -Z when Local is false, or the reverse of the face normal when Local is true.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Local", "L", "Interpret Direction in the element local axes (ex, ey, ez) instead of global coordinates", GH_ParamAccess.item, false);
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item, "DL");

            // Direction, Local and LoadCase have working defaults and can stay unconnected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "SurfaceLoads", "SL", "Surface loads", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var elements = new List<ElementBase>();
            double pressure = 0;
            // Unset only marks the direction as not yet read; the GetData result, not this value,
            // decides whether a direction was supplied.
            var directionInput = Vector3d.Unset;
            bool local = false;
            string loadCase = "DL";

            if (!DA.GetDataList(0, elements))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ShellElements is required");
                return;
            }
            // Pressure is required, but any value passes, including zero or negative; a negative
            // pressure reverses the load vector.
            if (!DA.GetData(1, ref pressure))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Pressure is required");
                return;
            }

            bool hasDirectionInput = DA.GetData(2, ref directionInput);
            DA.GetData(3, ref local);
            DA.GetData(4, ref loadCase);

            Vector3d direction;
            if (hasDirectionInput)
            {
                // Unset or near-zero vectors are rejected before unitizing, and the Unitize result
                // is checked as well, so either failure stops the solve with no output.
                if (!directionInput.IsValid || directionInput.Length < 1e-12)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Direction vector must be non-zero.");
                    return;
                }
                direction = directionInput;
                if (!direction.Unitize())
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Direction vector must be non-zero.");
                    return;
                }
            }
            else
            {
                // Without a Direction input the vector is (0,0,-1) whatever Local is set to; the
                // Local flag is still passed to each load unchanged.
                direction = new Vector3d(0, 0, -1);
            }

            // Example: pressure 0.005 with direction (0,3,-4) unitizes to (0,0.6,-0.8) and gives
            // (0,0.003,-0.004). Every load created below shares this vector.
            var value = new Vector3(pressure * direction.X, pressure * direction.Y, pressure * direction.Z);

            var surfaceLoads = new List<FEMur.Loads.SurfaceLoad>();
            int nonShell = 0;
            int missingPoints = 0;

            foreach (var element in elements)
            {
                if (element is not ShellElement shell)
                {
                    nonShell++;
                    continue;
                }
                // Only triangles (3 points) and quadrilaterals (4 points) get a centroid; a null
                // point list or any other count is skipped and counted.
                if (shell.Points == null || (shell.Points.Count != 3 && shell.Points.Count != 4))
                {
                    missingPoints++;
                    continue;
                }
                var location = ShellFaceGeometry.Centroid(shell.Points);
                surfaceLoads.Add(new FEMur.Loads.SurfaceLoad(location, value, local, loadCase));
            }

            // Warnings report totals once rather than once per element, and they do not stop the
            // valid loads from being output.
            if (nonShell > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"{nonShell} input element(s) are not ShellElements. SurfaceLoad can only be applied to shell elements.");
            }
            if (missingPoints > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"{missingPoints} shell element(s) have no corner coordinates, so their face centroid cannot be computed.");
            }
            if (surfaceLoads.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No surface loads were created.");
                return;
            }

            DA.SetDataList(0, surfaceLoads);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.SurfaceLoad;

        public override Guid ComponentGuid => new("35A4982E-F3CB-4B18-9BF2-C3834FDCB16B");
    }
}
