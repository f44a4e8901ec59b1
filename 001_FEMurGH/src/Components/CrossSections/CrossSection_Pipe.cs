/*
 * Builds a hollow circular (pipe) beam section from the outer diameter D and the wall thickness t.
 * It accepts a thickness only when 0 < t < D/2 and reports an error otherwise. When Name is blank,
 * it generates one from the rounded dimensions. The section is created through the library's
 * CrossSection_Circle constructor.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    /// <summary>
    /// Cross-section composer for hollow circular sections (pipe / tube) for beam elements.
    /// </summary>
    public class CrossSection_Pipe : GH_Component
    {
        public CrossSection_Pipe()
          : base("CrossSection Pipe (FEMur)", "XSec-Pipe", 
                "Create hollow circular (pipe / tube) section for beam elements. Use CrossSection Circle for solid circles.", 
                "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", "CrossSection name (optional, auto-generated if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("D[mm]", "D", "Outer diameter D [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("t[mm]", "t", "Wall thickness t [mm] (use CrossSection Circle for solid)", GH_ParamAccess.item);
            
            p[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Beam (hollow circle / pipe)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double d = 0.0;
            double tWall = 0.0;

            DA.GetData(0, ref name);
            // Both D and t are required; if either has no data, the method returns with no output.
            if (!DA.GetData(1, ref d)) return;
            if (!DA.GetData(2, ref tWall)) return;

            // D/2 is the thickness at which the bore closes, and that value itself is rejected.
            // With D = 100, t = 50 fails and t = 49.9 passes. When D ≤ 0, maxT ≤ 0, so every
            // thickness fails.
            double maxT = d / 2.0;
            if (tWall <= 0.0 || tWall >= maxT)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Wall thickness t must satisfy 0 < t < D/2 = {maxT:G} mm for a pipe. Use CrossSection Circle for solid sections.");
                return;
            }

            // "F0" rounds each dimension to a whole number, so D = 114.3 and t = 3.2 give
            // "○-114x3".
            if (string.IsNullOrWhiteSpace(name))
                name = $"○-{d:F0}x{tWall:F0}";

            // The diameter and wall thickness are passed on unchanged, in millimetres.
            CrossSection_Beam cs = new FEMur.CrossSections.CrossSection_Circle(name, d, tWall);
            DA.SetData(0, cs);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_Pipe;
        public override Guid ComponentGuid => new Guid("7C4B5E3F-2D6A-4F8B-A9C2-3E7F9B1D5A6C");
    }
}
