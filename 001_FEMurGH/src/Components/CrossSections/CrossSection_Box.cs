/*
 * Builds a hollow rectangular (box, steel tube) beam section from width B, height H, wall
 * thickness t and an optional outer corner radius r. It accepts a thickness only when
 * 0 < t < min(B, H)/2 and reports an error otherwise, since the library makes a solid rectangle
 * from any other thickness and CrossSection Rectangle is the component for that. When Name is
 * blank, it generates one from the formatted dimensions. The section is created through the
 * library's CrossSection_Box constructor.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    /// <summary>
    /// Cross-section composer for hollow rectangular sections (box / tube) for beam elements.
    /// </summary>
    public class CrossSection_Box : GH_Component
    {
        public CrossSection_Box()
          : base("CrossSection Box (FEMur)", "XSec-Box",
                "Create hollow rectangular (box / steel tube) section for beam elements. Use CrossSection Rectangle for solid sections.",
                "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", "CrossSection name (optional, auto-generated if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("B[mm]", "B", "Width B [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("H[mm]", "H", "Height H [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("t[mm]", "t", "Wall thickness t [mm] (use CrossSection Rectangle for solid)", GH_ParamAccess.item);
            p.AddNumberParameter("r[mm]", "r", "Outer corner radius r [mm] (0 for sharp corners)", GH_ParamAccess.item);

            p[0].Optional = true;
            // When the radius is unconnected, r keeps 0.0: sharp corners.
            p[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Beam (CrossSection_Box)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double B = 0.0, H = 0.0, tWall = 0.0, r = 0.0;

            DA.GetData(0, ref name);
            // B, H and t are required; if any of them has no data, the method stops with no output.
            if (!DA.GetData(1, ref B)) return;
            if (!DA.GetData(2, ref H)) return;
            if (!DA.GetData(3, ref tWall)) return;
            DA.GetData(4, ref r);

            // min(B, H)/2 closes the opening, and that value itself is rejected. With B = 100 and
            // H = 200, t = 50 fails and t = 49.9 passes.
            double maxT = Math.Min(B, H) / 2.0;
            if (tWall <= 0.0 || tWall >= maxT)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Wall thickness t must satisfy 0 < t < min(B, H)/2 = {maxT:G} mm for a box. Use CrossSection Rectangle for solid sections.");
                return;
            }

            // The radius is left out of the name. B = 150, H = 150 and t = 4.5 give "□-150x150x4.5".
            if (string.IsNullOrWhiteSpace(name))
                name = "□-" + FormatDimension(B) + "x" + FormatDimension(H) + "x" + FormatDimension(tWall);

            // The type is fully qualified because the bare name resolves to this component class.
            CrossSection_Beam cs = new FEMur.CrossSections.CrossSection_Box(name, B, H, tWall, r);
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

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_Box;
        public override Guid ComponentGuid => new Guid("96CAE8F8-1675-426B-AA3C-133940E5FA13");
    }
}
