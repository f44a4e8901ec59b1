/*
 * Builds a shell section defined only by its thickness. Non-positive thicknesses are rejected with
 * an error. When Name is blank, it generates one such as "PL-12". The name is assigned after
 * construction, because the constructor takes only the thickness.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    public class CrossSection_Shell : GH_Component
    {
        public CrossSection_Shell()
          : base("CrossSection Shell (FEMur)", "XSec-Shell",
            "Create a shell section defined by its thickness.",
            "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", "CrossSection name (optional, auto-generated if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("Thickness[mm]", "t", "Shell thickness t [mm]", GH_ParamAccess.item);

            p[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Shell", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double thickness = 0.0;

            DA.GetData(0, ref name);
            // Thickness is required; if it has no data, the method returns before any checks run.
            if (!DA.GetData(1, ref thickness)) return;

            // Zero is rejected as well as negative values, so t = 0 reports an error and outputs
            // nothing.
            if (thickness <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Thickness must be positive.");
                return;
            }

            if (string.IsNullOrWhiteSpace(name))
                name = "PL-" + FormatDimension(thickness);

            // The object initializer runs after the constructor, so this name replaces any Name
            // the constructor leaves.
            var cs = new FEMur.CrossSections.CrossSection_Shell(thickness) { Name = name };
            DA.SetData(0, cs);
        }

        /// <summary>
        /// Whole numbers print without decimals, so 12.0 gives "12". Values that are not whole use
        /// "G", so 12.5 gives "12.5".
        /// </summary>
        private string FormatDimension(double value)
        {
            if (Math.Abs(value - Math.Round(value)) < 1e-10)
                return value.ToString("F0");
            return value.ToString("G");
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_Shell;
        public override Guid ComponentGuid => new Guid("8F60AF58-4A54-42A5-AC82-5E36774103BB");
    }
}
