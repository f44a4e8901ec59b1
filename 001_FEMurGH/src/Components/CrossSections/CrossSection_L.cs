/*
 * Builds an angle (L) beam section from leg lengths A and B and thickness t. When Name is blank,
 * it generates a name from the three dimensions. This component checks no ranges; the values go
 * straight to the library constructor.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    public class CrossSection_L : GH_Component
    {
        public CrossSection_L()
          : base("CrossSection L (FEMur)", "XSec-L",
            "Create L-section / angle (CrossSection_L) for beam elements. Unequal legs supported; sharp corners (fillets not considered).",
            "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", "CrossSection name (optional, auto-generated if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("A[mm]", "A", "Vertical leg length A [mm]", GH_ParamAccess.item);
            p.AddNumberParameter("B[mm]", "B", "Horizontal leg length B [mm] (= A for equal angle)", GH_ParamAccess.item);
            p.AddNumberParameter("t[mm]", "t", "Thickness t [mm]", GH_ParamAccess.item);

            p[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Beam (CrossSection_L)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double A = 0.0, B = 0.0, t = 0.0;

            DA.GetData(0, ref name);
            // All three dimensions are required; if any of them has no data, nothing is output.
            if (!DA.GetData(1, ref A)) return;
            if (!DA.GetData(2, ref B)) return;
            if (!DA.GetData(3, ref t)) return;

            // For example, A = 100, B = 75 and t = 6.5 produce "L-100x75x6.5".
            if (string.IsNullOrWhiteSpace(name))
                name = $"L-{FormatDimension(A)}x{FormatDimension(B)}x{FormatDimension(t)}";

            // Fully qualified so that it does not resolve to this component class, which has the
            // same name.
            CrossSection_Beam cs = new FEMur.CrossSections.CrossSection_L(name, A, B, t);
            DA.SetData(0, cs);
        }

        /// <summary>
        /// Values within 1e-10 of a whole number print with no decimals, so 100.0 gives "100".
        /// Other values use the general "G" format, so 6.5 gives "6.5". Both formats follow the
        /// current culture's decimal separator.
        /// </summary>
        private string FormatDimension(double value)
        {
            if (Math.Abs(value - Math.Round(value)) < 1e-10)
                return value.ToString("F0");
            return value.ToString("G");
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_L;
        public override Guid ComponentGuid => new Guid("10FB108A-7B94-48B9-847E-A84CF3CCAA25");
    }
}
