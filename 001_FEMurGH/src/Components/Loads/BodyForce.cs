/*
 * Builds a body-force load for the FEMur model from a gravity factor vector and a load case name.
 * The factor is converted to a FEMur vector and handed to FEMur's BodyForce, which is emitted
 * through Param_Load so downstream load components can consume it.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using FEMur.Loads;
using FEMurGH.Params;
using FEMurGH.Extensions;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Body force (gravity-style) load input. Produces M·a nodal forces and no moment.
    /// </summary>
    public class BodyForce : GH_Component
    {
        public BodyForce()
          : base("BodyForce (FEMur)", "BodyForce",
              "Create FEMur BodyForce (M×g translational nodal forces, no moment)",
              "FEMur", "1-5.Load")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddVectorParameter("Factor", "F", "Gravity factor vector (e.g. {0,0,-1} for Z-down 1G)",
                GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCase", "LC", "Load case name",
                GH_ParamAccess.item, "DL");
            pManager[0].Optional = true;
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "BodyForce", "BF", "FEMur BodyForce", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var factor = Vector3d.Zero;
            string loadCase = "DL";

            // Factor is optional, so GetData returns false when it is unwired and the vector falls
            // back to one unit of gravity along negative Z, with a warning so the default is
            // visible on the canvas.
            if (!DA.GetData(0, ref factor))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Using default gravity factor (0, 0, -1.0)");
                factor = new Vector3d(0, 0, -1.0);
            }
            // LoadCase has the registered default "DL"; if GetData still yields nothing, the local
            // initial value "DL" is kept.
            DA.GetData(1, ref loadCase);

            // The extension converts the Rhino vector to FEMur's Vector3, and the load case is
            // assigned through the object initializer.
            var load = new FEMur.Loads.BodyForce(factor.ToFEMurVector3())
            {
                LoadCase = loadCase
            };

            DA.SetData(0, load);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.BodyForce;

        public override Guid ComponentGuid => new Guid("C4E8A1D7-3F92-4B6E-A5D1-7C2B9E6F8A43");
    }
}
