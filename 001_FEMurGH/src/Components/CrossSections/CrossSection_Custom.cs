/*
 * Turns directly entered section properties into a beam cross-section. Name, A, Iyy, Izz and J
 * come from the inputs, along with optional shear areas. Non-positive values of the four required
 * properties are rejected with an error, and negative shear areas are replaced by zero. The result
 * is a library CrossSection_Custom, passed on as a CrossSection_Beam. The input indices read in
 * SolveInstance must match the order in which RegisterInputParams adds the parameters.
 */
using FEMur.CrossSections;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;

namespace FEMurGH.Components.CrossSections
{
    public class CrossSection_Custom : GH_Component
    {
        public CrossSection_Custom()
          : base("CrossSection Custom (FEMur)", "XSec-Custom",
            "Create a user-defined cross-section (CrossSection_Custom) by entering section properties directly.",
            "FEMur", "1-1.CrossSection")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Name", "Name", 
                "CrossSection name (optional, defaults to \"Custom\" if empty)", GH_ParamAccess.item);
            p.AddNumberParameter("A[mm²]", "A", "Cross-sectional area A [mm²]", GH_ParamAccess.item);
            p.AddNumberParameter("Iyy[mm⁴]", "Iyy", "Second moment of area about Y-axis Iyy [mm⁴]", GH_ParamAccess.item);
            p.AddNumberParameter("Izz[mm⁴]", "Izz", "Second moment of area about Z-axis Izz [mm⁴]", GH_ParamAccess.item);
            p.AddNumberParameter("J[mm⁴]", "J", "Torsional constant J [mm⁴]", GH_ParamAccess.item);
            p.AddNumberParameter("Asy[mm²]", "Asy", 
                "Effective shear area in Y-direction Asy [mm²] (optional, 0 ignores shear deformation)", GH_ParamAccess.item);
            p.AddNumberParameter("Asz[mm²]", "Asz",
                "Effective shear area in Z-direction Asz [mm²] (optional, 0 ignores shear deformation)", GH_ParamAccess.item);
            
            // Indices 0, 5 and 6 are Name, Asy and Asz, so only these may be left unconnected; a
            // missing A, Iyy, Izz or J stops the solve.
            p[0].Optional = true;
            p[5].Optional = true;
            p[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddParameter(new Param_CrossSection(),
                "CrossSection", "CS", "FEMur CrossSection_Beam (CrossSection_Custom)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string name = string.Empty;
            double A = 0.0, Iyy = 0.0, Izz = 0.0, J = 0.0;
            double Asy = 0.0, Asz = 0.0;

            // The return value is ignored because Name is optional; when it is unconnected, name
            // stays empty and is defaulted further down.
            DA.GetData(0, ref name);
            // When a required input has no data, the method returns before SetData, so the output
            // stays empty for this iteration.
            if (!DA.GetData(1, ref A)) return;
            if (!DA.GetData(2, ref Iyy)) return;
            if (!DA.GetData(3, ref Izz)) return;
            if (!DA.GetData(4, ref J)) return;
            // Unconnected shear areas keep their initial 0.0, which the input descriptions define
            // as ignoring shear deformation.
            DA.GetData(5, ref Asy);
            DA.GetData(6, ref Asz);

            // Validate inputs
            if (A <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A must be greater than 0.");
                return;
            }
            if (Iyy <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Iyy must be greater than 0.");
                return;
            }
            if (Izz <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Izz must be greater than 0.");
                return;
            }
            if (J <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "J must be greater than 0.");
                return;
            }
            // Negative shear areas are not errors and are quietly treated as zero; Asy = -5
            // becomes 0.
            if (Asy < 0) Asy = 0.0;
            if (Asz < 0) Asz = 0.0;

            if (string.IsNullOrWhiteSpace(name))
                name = "Custom";

            // The type is fully qualified because, inside this namespace, the bare name
            // CrossSection_Custom resolves to this component class.
            CrossSection_Beam cs = new FEMur.CrossSections.CrossSection_Custom(name, A, Iyy, Izz, J, Asy, Asz);
            DA.SetData(0, cs);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.CrossSection_Custom;
        public override Guid ComponentGuid => new Guid("3F7C1A8D-4B62-4E0F-9A15-2C8D6E3B7F40");
    }
}
