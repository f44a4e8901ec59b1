/*
 * Builds a doubly symmetric H (I) beam section from overall height, flange width, web thickness,
 * flange thickness and an optional root radius. The height runs along local z, so Iyy is the
 * strong axis. When Name is blank, it generates one from the four main dimensions. This component
 * checks no ranges; all values pass unchanged to the library constructor, whose argument order
 * (B, H, t_f, t_w, r) differs from the input order.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    /// <summary>
    /// Cross-section composer for H (I) sections for beam elements.
    /// </summary>
    public class CrossSection_H : GH_Component
    {
        public CrossSection_H()
          : base("CrossSection H (FEMur)", "XSec-H", "Create H-section (CrossSection_H) for beam elements. Fillets are considered.",
            "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", "CrossSection name (optional, auto-generated if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("H[mm]", "H", "Overall height H [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("B[mm]", "B", "Flange width B [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("t_w[mm]", "t_w", "Web thickness t_w [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("t_f[mm]", "t_f", "Flange thickness t_f [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("r[mm]", "r", "Root radius r [mm] (0 for none)", GH_ParamAccess.item);

            p[0].Optional = true;
            // When the root radius is unconnected, r keeps 0.0: no fillets.
            p[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Beam (CrossSection_H)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double H = 0.0, B = 0.0, tw = 0.0, tf = 0.0, r = 0.0;

            DA.GetData(0, ref name);
            // H, B, t_w and t_f are required; if any of them is missing, nothing is output.
            if (!DA.GetData(1, ref H)) return;
            if (!DA.GetData(2, ref B)) return;
            if (!DA.GetData(3, ref tw)) return;
            if (!DA.GetData(4, ref tf)) return;
            DA.GetData(5, ref r);

            // The radius is left out of the name. H = 400, B = 200, t_w = 8 and t_f = 13 give
            // "H-400x200x8x13".
            if (string.IsNullOrWhiteSpace(name))
                name = $"H-{FormatDimension(H)}x{FormatDimension(B)}x{FormatDimension(tw)}x{FormatDimension(tf)}";

            // The type is fully qualified because the bare name resolves to this component class.
            CrossSection_Beam cs = new FEMur.CrossSections.CrossSection_H(name, B, H, tf, tw, r);
            DA.SetData(0, cs);
        }

        /// <summary>
        /// A value within 1e-10 of a whole number prints as an integer; any other value uses the
        /// "G" format.
        /// </summary>
        private string FormatDimension(double value)
        {
            if (Math.Abs(value - Math.Round(value)) < 1e-10)
                return value.ToString("F0");
            return value.ToString("G");
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_H;
        public override Guid ComponentGuid => new Guid("9BA975E8-AC64-44DA-B24D-E5636ECCFFF6");
    }
}
