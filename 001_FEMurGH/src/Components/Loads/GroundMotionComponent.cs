/*
 * Creates a FEMur GroundMotion for time history analysis from a direction integer, an acceleration
 * time function, a scale factor and a load case name. The function is required: without it the
 * component warns and sends nothing. The direction is checked to be in 0–2 and cast directly to
 * GroundMotionDirection. Any ArgumentException from the GroundMotion constructor becomes an error
 * message. The result is wrapped in GH_Load before output.
 */
using System;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Params;
using Param_Load = FEMurGH.Params.Param_Load;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Grasshopper component that creates a FEMur GroundMotion (uniform base excitation
    /// for time history analysis)
    /// </summary>
    public class GroundMotionComponent : GH_Component
    {
        public GroundMotionComponent()
            : base("Ground Motion (FEMur)(WIP)", "GroundMotion(WIP)",
                "Uniform ground acceleration for time history analysis. All supports move together; the response is relative to the ground.(WIP)",
                "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Direction", "Dir",
                "Global direction as an integer: 0 = X, 1 = Y, 2 = Z",
                GH_ParamAccess.item, 0);
            // Not marked optional, so this is the one required input; the others have defaults.
            pManager.AddParameter(new Param_TimeFunction(), "Function", "F",
                "Acceleration waveform [mm/s²] (use Time Function with Unit to convert)",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Scale", "S", "Scale factor applied to the waveform",
                GH_ParamAccess.item, 1.0);
            pManager.AddTextParameter("LoadCase", "LC", "Time history load case name",
                GH_ParamAccess.item, "TH");

            pManager[0].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "GroundMotion", "GM", "FEMur GroundMotion", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int dir = 0;
            // The return value is ignored, so 0 (X) stays when nothing is connected.
            DA.GetData(0, ref dir);

            GH_TimeFunction functionGoo = null;
            // A missing function is a warning, not an error, and no output is set.
            if (!DA.GetData(1, ref functionGoo) || functionGoo?.Value == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Function is required.");
                return;
            }

            double scale = 1.0;
            DA.GetData(2, ref scale);

            string loadCase = "TH";
            DA.GetData(3, ref loadCase);

            // The range check comes after all reads. The cast below uses the integer directly, so
            // 0, 1 and 2 must match GroundMotionDirection's underlying values in X, Y, Z order.
            if (dir < 0 || dir > 2)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Direction must be 0 (X), 1 (Y) or 2 (Z).");
                return;
            }

            // Only ArgumentException is caught and reported; other exceptions are not handled
            // here. The scale is not checked by this component.
            try
            {
                var load = new FEMur.Loads.GroundMotion(
                    (FEMur.Loads.GroundMotionDirection)dir,
                    functionGoo.Value,
                    scale)
                {
                    LoadCase = loadCase
                };

                // The load is wrapped in GH_Load here, while the other load components pass the
                // raw load object to SetData.
                DA.SetData(0, new GH_Load(load));
            }
            catch (ArgumentException ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.GroundMotion; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("D61AD9D8-79DE-42F2-B776-174242F437C2"); }
        }
    }
}
