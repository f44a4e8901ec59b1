/*
 * Builds a solid rectangular beam section from width B and height H. When Name is blank, it
 * generates one from the formatted dimensions. The section is created through the library's
 * CrossSection_Box constructor. This component does no range checking.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    /// <summary>
    /// Cross-section composer for solid rectangular sections for beam elements.
    /// </summary>
    public class CrossSection_Rectangle : GH_Component
    {
        public CrossSection_Rectangle()
          : base("CrossSection Rectangle (FEMur)", "XSec-Rect", 
                "Create solid rectangular section for beam elements. Use CrossSection Box for hollow (steel tube) sections.", 
                "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", "CrossSection name (optional, auto-generated if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("B[mm]", "B", "Width B [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("H[mm]", "H", "Height H [mm]", GH_ParamAccess.item);
            
            p[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Beam (solid rectangle)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double B = 0.0, H = 0.0;

            DA.GetData(0, ref name);
            // B and H are required; if either has no data, the method stops with no output.
            if (!DA.GetData(1, ref B)) return;
            if (!DA.GetData(2, ref H)) return;

            // For example, B = 200 and H = 400.5 give "□-200x400.5".
            if (string.IsNullOrWhiteSpace(name))
                name = "□-" + FormatDimension(B) + "x" + FormatDimension(H);

            // The solid rectangle is created through the box constructor, with 0.0 for its last
            // two arguments; no input lets the user change these.
            CrossSection_Beam cs = new FEMur.CrossSections.CrossSection_Box(name, B, H, 0.0, 0.0);
            DA.SetData(0, cs);
        }

        /// <summary>
        /// Whole numbers, within a tolerance of 1e-10, print with no decimals, so 300.00000000001
        /// gives "300". Other values use the "G" format.
        /// </summary>
        private string FormatDimension(double value)
        {
            if (Math.Abs(value - Math.Round(value)) < 1e-10)
                return value.ToString("F0");
            return value.ToString("G");
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_Rectangle;
        public override Guid ComponentGuid => new Guid("163234A5-2E27-4647-B1C3-0E1927FACDCC");
    }
}
