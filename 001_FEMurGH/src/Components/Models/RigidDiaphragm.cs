/*
 * Validates that an input surface is planar and horizontal and pairs it with an inclusion
 * tolerance in a RigidDiaphragmSetting, which is output as GH_RigidDiaphragm for
 * AssembleModelSettings to gather. The surface is required. The tolerance is optional, defaults to
 * 1.0, and falls back to 1.0 with a warning when negative. If the surface is not planar, or its
 * normal is not parallel to global Z, the component reports an error and produces no output.
 */
using FEMurGH.Common.Settings;
using FEMurGH.Goo;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;

namespace FEMurGH.Components.Models
{
    /// <summary>
    /// Component to define a rigid diaphragm from a horizontal planar surface.
    /// Nodes within the surface boundary will be rigidly coupled in the in-plane DOFs (UX, UY, RZ) when AssembleModel is built.
    /// </summary>
    public class RigidDiaphragm : GH_Component
    {
        public RigidDiaphragm()
          : base("RigidDiaphragm (FEMur)", "RigidDiaphragm",
                "Define a rigid diaphragm from a horizontal planar surface. Nodes on the surface are rigidly coupled in-plane (UX/UY/RZ). Connect to AssembleModelSettings.",
                "FEMur", "1-7.Model")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public override Guid ComponentGuid => new Guid("b4ac4b8e-7216-446a-b548-5e4c94a19d4d");

        protected override Bitmap Icon => Properties.Resources.RigidDiaphragm;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddSurfaceParameter("Surface", "Srf",
                "Rigid floor surface. Must be planar and horizontal (normal parallel to global Z).",
                GH_ParamAccess.item);

            pManager.AddNumberParameter("Tolerance", "Tol",
                "Distance tolerance [mm] for including nodes on the surface (trim-aware closest point).",
                GH_ParamAccess.item, 1.0);

            // Only the tolerance is optional; a missing surface is reported as an error in
            // SolveInstance.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_RigidDiaphragm(), "RigidDiaphragm", "RD",
                "FEMur Rigid Diaphragm - connect to AssembleModelSettings", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Surface surface = null;
            if (!DA.GetData(0, ref surface) || surface == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Surface is required.");
                return;
            }

            double tolerance = 1.0;
            DA.GetData(1, ref tolerance);
            // Zero is kept as given; only a negative tolerance is replaced by 1.0.
            if (tolerance < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Tolerance must be non-negative. Using default value.");
                tolerance = 1.0;
            }

            // Validate: planar + horizontal (normal parallel to global Z)
            if (!surface.TryGetPlane(out var plane))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Surface must be planar.");
                return;
            }
            var normal = plane.Normal;
            // The normal is unitized so that the Z comparison below measures direction only,
            // regardless of the plane normal's length.
            normal.Unitize();
            // Taking the absolute value of Z accepts normals pointing either up or down, so
            // (0,0,-1) passes. A slightly tilted unit normal such as (0.01, 0, 0.99995) gives a
            // difference of about 5e-5, which exceeds 1e-6 and is rejected.
            if (Math.Abs(Math.Abs(normal.Z) - 1.0) > 1e-6)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Surface must be horizontal (its normal must be parallel to the global Z axis).");
                return;
            }

            // The setting stores the surface and tolerance exactly as validated here; node
            // collection against the surface takes place later, when the model is assembled.
            var setting = new RigidDiaphragmSetting(surface, tolerance);
            DA.SetData(0, new GH_RigidDiaphragm(setting));
        }
    }
}
