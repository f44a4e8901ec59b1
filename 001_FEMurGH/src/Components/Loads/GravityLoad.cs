/*
 * Creates a FEMur GravityLoad from a gravity factor vector and a load case name. A missing factor
 * falls back to (0, 0, -1) with a warning, and the load case defaults to "DL".
 */
using System;
using FEMurGH.Extensions;
using Grasshopper.Kernel;
using Param_Load = FEMurGH.Params.Param_Load;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Grasshopper component that creates a FEMur GravityLoad
    /// </summary>
    public class GravityLoad : GH_Component
    {
        public GravityLoad()
            : base("GravityLoad (FEMur)", "GravLoad",
                "Create FEMur GravityLoad (self-weight applied to all elements)",
                "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The factor is passed on as given, so its length acts as a multiplier; (0, 0, -2)
            // doubles the -Z self-weight.
            pManager.AddVectorParameter("Factor", "F", "Gravity factor vector",
                GH_ParamAccess.item, new Vector3d(0, 0, -1));
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item, "DL");

            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "GravityLoad", "GL", "FEMur GravityLoad", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Vector3d factor = Vector3d.Zero;
            string loadCase = "DL";

            // GetData fails only when no value arrives at all; the registered default normally
            // prevents that.
            if (!DA.GetData(0, ref factor))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Using default gravity factor (0, 0, -1.0)");
                factor = new Vector3d(0, 0, -1);
            }

            // The load case is optional; if nothing is read, "DL" stays.
            DA.GetData(1, ref loadCase);

            var load = new FEMur.Loads.GravityLoad(factor.ToFEMurVector3());
            // The load case is set after construction because the constructor call here takes only
            // the factor.
            load.LoadCase = loadCase;

            DA.SetData(0, load);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.GravityLoad; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("B072CD6C-1E58-41FF-914A-6239B20AAEF0"); }
        }
    }
}
