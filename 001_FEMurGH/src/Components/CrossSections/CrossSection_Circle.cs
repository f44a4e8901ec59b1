/*
 * Builds a solid circular (round bar) beam section from the diameter D. When Name is blank, it
 * generates one from the formatted diameter. The section is created through the library's
 * CrossSection_Circle constructor with no wall thickness; CrossSection Pipe makes hollow circles.
 * This component does no range checking.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    /// <summary>
    /// Cross-section composer for solid circular sections for beam elements.
    /// </summary>
    public class CrossSection_Circle : GH_Component
    {
        public CrossSection_Circle()
          : base("CrossSection Circle (FEMur)", "XSec-Circle",
                "Create solid circular (round bar) section for beam elements. Use CrossSection Pipe for hollow circles.",
                "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", "CrossSection name (optional, auto-generated if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("D[mm]", "D", "Diameter D [mm]", GH_ParamAccess.item);

            p[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Beam (solid circle)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double d = 0.0;

            DA.GetData(0, ref name);
            // D is required; if it has no data, the method stops with no output.
            if (!DA.GetData(1, ref d)) return;

            // For example, D = 50 gives "●-50".
            if (string.IsNullOrWhiteSpace(name))
                name = "●-" + FormatDimension(d);

            // A wall thickness of 0 makes the library build a solid bar.
            CrossSection_Beam cs = new FEMur.CrossSections.CrossSection_Circle(name, d, 0.0);
            DA.SetData(0, cs);
        }

        /// <summary>
        /// Whole numbers, within a tolerance of 1e-10, print with no decimals; other values use the
        /// "G" format.
        /// </summary>
        private string FormatDimension(double value)
        {
            if (Math.Abs(value - Math.Round(value)) < 1e-10)
                return value.ToString("F0");
            return value.ToString("G");
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_Circle;
        public override Guid ComponentGuid => new Guid("CEBCF07E-67F5-42AF-BD35-3FBE97C3A18D");
    }
}
