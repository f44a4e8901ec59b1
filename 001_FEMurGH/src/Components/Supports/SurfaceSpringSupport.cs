/*
 * Turns a list of shell elements into one surface spring per shell face. Each spring sits at the
 * face centroid and gets the same per-area stiffness vector and the same local-axes and
 * compression-only flags. SolveInstance reads and checks the inputs, clamps the stiffness, and
 * skips elements that are not shells or whose corner list does not hold 3 or 4 points. It counts
 * each kind of skip so it can warn once per kind after the loop. Every spring carries identical
 * values, and only its location differs.
 */
using FEMur.Elements.Shell;
using FEMur.Geometry;
using FEMur.Supports;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using FEMurGH.Properties;

namespace FEMurGH.Components.Supports
{
    /// <summary>
    /// Grasshopper component that applies Winkler springs to shell element faces.
    /// </summary>
    public class SurfaceSpringSupport : GH_Component
    {
        public SurfaceSpringSupport()
          : base("SurfaceSpringSupport (FEMur)", "SurfaceSpringSup",
              "Create surface springs (Winkler elastic foundation) on shell elements. Stiffness is given per unit area, so the value does not depend on the mesh density.",
              "FEMur", "1-6.Support")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // List access delivers the whole shell set in one SolveInstance call, so one output
            // list is built per run.
            pManager.AddParameter(new Param_Element(), "ShellElements", "SE", "Shell elements that carry the surface spring", GH_ParamAccess.list);
            pManager.AddVectorParameter("Stiffness[N/mm3]", "K", "Surface spring stiffness (kx, ky, kz) per unit area [N/mm3]\n0 or negative = no support in that direction", GH_ParamAccess.item);
            // The registered defaults of true for Local and false for CompressionOnly are the
            // values used when these optional inputs are left unwired.
            pManager.AddBooleanParameter("Local", "L", "Interpret Stiffness in the element local axes (ex, ey, ez) instead of global coordinates. Local kz acts along the face normal.", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("CompressionOnly", "CO", "Remove the spring at nodes that lift off the ground. The ground is assumed to be on the -ez side of the face.", GH_ParamAccess.item, false);

            // Local and CompressionOnly are optional.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Support(), "Supports", "S", "Surface springs. Connect to the Supports input of AssembleModel.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<FEMur.Elements.ElementBase> elements = new List<FEMur.Elements.ElementBase>();
            Vector3d stiffness = Vector3d.Zero;
            bool local = true;
            bool compressionOnly = false;

            // An empty list is handled the same as a missing input, so no springs and no output
            // are produced.
            if (!DA.GetDataList(0, elements) || elements.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ShellElements is required");
                return;
            }
            if (!DA.GetData(1, ref stiffness))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Stiffness is required");
                return;
            }
            DA.GetData(2, ref local);
            DA.GetData(3, ref compressionOnly);

            // Negative components simply leave the direction unsupported.
            Vector3 k = new Vector3(Math.Max(0.0, stiffness.X), Math.Max(0.0, stiffness.Y), Math.Max(0.0, stiffness.Z));
            if (k.X == 0.0 && k.Y == 0.0 && k.Z == 0.0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "All stiffness components are zero; these surface springs have no effect.");
            }

            List<FEMur.Supports.SurfaceSpring> springs = new List<FEMur.Supports.SurfaceSpring>();

            int nonShellCount = 0;
            int noCoordinateCount = 0;
            foreach (FEMur.Elements.ElementBase element in elements)
            {
                // A failed cast gives null, so non-shell elements are counted and skipped instead
                // of throwing.
                FEMur.Elements.ShellElement shell = element as FEMur.Elements.ShellElement;
                if (shell == null)
                {
                    nonShellCount++;
                    continue;
                }
                // A centroid is only computed for triangles and quads. Null lists and corner
                // counts other than 3 or 4 share one counter and one warning.
                if (shell.Points == null || shell.Points.Count < 3 || shell.Points.Count > 4)
                {
                    noCoordinateCount++;
                    continue;
                }
                Point3 center = ShellFaceGeometry.Centroid(shell.Points);
                // Each spring is built only from the centroid and the shared values, with no
                // reference to the shell itself.
                springs.Add(new SurfaceSpring(center, k, local, compressionOnly));
            }

            if (nonShellCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{nonShellCount} input element(s) are not ShellElements. Surface springs can only be applied to shell elements.");
            }
            if (noCoordinateCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{noCoordinateCount} shell element(s) have no corner coordinates, so their face centroid cannot be computed.");
            }

            // Skipped elements alone are only warnings; the component errors and writes no output
            // only when every input was skipped.
            if (springs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No surface springs were created.");
                return;
            }

            DA.SetDataList(0, springs);
        }

        protected override System.Drawing.Bitmap Icon => Resources.SurfaceSpringSupport;

        public override Guid ComponentGuid => new Guid("E3C7A19D-6B42-4F58-9A0C-2D8E5B1F7C64");
    }
}
