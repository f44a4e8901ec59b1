/*
 * Builds a hot-rolled channel section from height, flange width, web thickness and flange
 * thickness in millimetres and outputs it as a beam cross-section. SolveInstance reads the
 * optional name and the four required dimensions, then passes them in the order H, B, t_w, t_f to
 * the FEMur section constructor. When the name is blank, one is made from the dimensions, with
 * FormatDimension dropping decimals from whole values.
 */
using System;
using System.Drawing;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using FEMur.CrossSections;

namespace FEMurGH.Components.CrossSections;

public class CrossSection_C : GH_Component
{
    public CrossSection_C()
        : base(
            "CrossSection C (FEMur)",
            "XSec-C",
            "Create C-section (hot-rolled channel, CrossSection_C) for beam elements. Parallel-flange approximation; sharp corners (fillets not considered).",
            "FEMur",
            "1-1.CrossSection"
        ) { }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(GH_InputParamManager p)
    {
        p.AddTextParameter(
            "Name",
            "Name",
            "CrossSection name (optional, auto-generated if empty)",
            GH_ParamAccess.item
        );
        p.AddNumberParameter(
            "H[mm]",
            "H",
            "Overall height H [mm]",
            GH_ParamAccess.item
        );
        p.AddNumberParameter(
            "B[mm]",
            "B",
            "Flange width B [mm]",
            GH_ParamAccess.item
        );
        p.AddNumberParameter(
            "t_w[mm]",
            "t_w",
            "Web thickness t_w [mm]",
            GH_ParamAccess.item
        );
        p.AddNumberParameter(
            "t_f[mm]",
            "t_f",
            "Flange thickness t_f [mm]",
            GH_ParamAccess.item
        );
        // Only the name may be left unconnected; an empty or whitespace name leads to the
        // generated one.
        p[0].Optional = true;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager p)
    {
        p.AddParameter(
            new Param_CrossSection(),
            "CrossSection",
            "CS",
            "FEMur CrossSection_Beam (CrossSection_C)",
            GH_ParamAccess.item
        );
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        string name = string.Empty;
        double H = 0;
        double B = 0;
        double t_w = 0;
        double t_f = 0;

        DA.GetData(0, ref name);
        // A missing dimension ends the run with no output. The name's GetData result is ignored
        // because that input is optional.
        if (!DA.GetData(1, ref H)) return;
        if (!DA.GetData(2, ref B)) return;
        if (!DA.GetData(3, ref t_w)) return;
        if (!DA.GetData(4, ref t_f)) return;

        // Auto-generate name if empty
        if (string.IsNullOrWhiteSpace(name))
        {
            // Example: H=150, B=75, t_w=6.5, t_f=10 gives "[-150x75x6.5x10".
            name = $"[-{FormatDimension(H)}x{FormatDimension(B)}x{FormatDimension(t_w)}x{FormatDimension(t_f)}";
        }

        FEMur.CrossSections.CrossSection_Beam cs =
            new FEMur.CrossSections.CrossSection_C(name, H, B, t_w, t_f);
        DA.SetData(0, cs);
    }

    private string FormatDimension(double value)
    {
        // Values within 1e-10 of a whole number print without decimals, so 200.0 gives "200";
        // others use the general format, so 6.5 stays "6.5".
        if (Math.Abs(value - Math.Round(value)) < 1e-10)
            return value.ToString("F0");
        return value.ToString("G");
    }

    protected override Bitmap Icon => FEMurGH.Properties.Resources.CrossSection_C;

    public override Guid ComponentGuid =>
        new Guid("5E0CCB18-2040-4401-8342-8201CAB91DA0");
}
