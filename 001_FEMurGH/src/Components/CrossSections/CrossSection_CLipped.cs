/*
 * Builds a cold-formed lipped channel section from web height, flange width, lip length and
 * thickness in millimetres and outputs it as a beam cross-section. SolveInstance reads the
 * optional name and the four required dimensions, then passes them in the order H, A, B, t to the
 * FEMur section constructor. When the name is blank, one is made from the dimensions, with
 * FormatDimension dropping decimals from whole values.
 */
using System;
using System.Drawing;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using FEMur.CrossSections;

namespace FEMurGH.Components.CrossSections;

public class CrossSection_CLipped : GH_Component
{
    public CrossSection_CLipped()
        : base(
            "CrossSection C-lipped (FEMur)",
            "XSec-CL",
            "Create lipped channel section (CrossSection_CLipped) for beam elements. Cold-formed; sharp corners (bend radius not considered).",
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
            "Overall web height H [mm]",
            GH_ParamAccess.item
        );
        p.AddNumberParameter(
            "A[mm]",
            "A",
            "Flange width A [mm]",
            GH_ParamAccess.item
        );
        p.AddNumberParameter(
            "B[mm]",
            "B",
            "Lip length B [mm]",
            GH_ParamAccess.item
        );
        p.AddNumberParameter(
            "t[mm]",
            "t",
            "Thickness t [mm]",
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
            "FEMur CrossSection_Beam (CrossSection_CLipped)",
            GH_ParamAccess.item
        );
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        string name = string.Empty;
        double H = 0;
        double A = 0;
        double B = 0;
        double t = 0;

        DA.GetData(0, ref name);
        // A missing dimension ends the run with no output. The name's GetData result is ignored
        // because that input is optional.
        if (!DA.GetData(1, ref H)) return;
        if (!DA.GetData(2, ref A)) return;
        if (!DA.GetData(3, ref B)) return;
        if (!DA.GetData(4, ref t)) return;

        // Auto-generate name if empty
        if (string.IsNullOrWhiteSpace(name))
        {
            // Example: H=100, A=50, B=20, t=2.3 gives "C-100x50x20x2.3".
            name = $"C-{FormatDimension(H)}x{FormatDimension(A)}x{FormatDimension(B)}x{FormatDimension(t)}";
        }

        FEMur.CrossSections.CrossSection_Beam cs =
            new FEMur.CrossSections.CrossSection_CLipped(name, H, A, B, t);
        DA.SetData(0, cs);
    }

    private string FormatDimension(double value)
    {
        // Values within 1e-10 of a whole number print without decimals, so 50.0 gives "50"; others
        // use the general format, so 2.3 stays "2.3".
        if (Math.Abs(value - Math.Round(value)) < 1e-10)
            return value.ToString("F0");
        return value.ToString("G");
    }

    protected override Bitmap Icon => FEMurGH.Properties.Resources.CrossSection_C_lipped;

    public override Guid ComponentGuid =>
        new Guid("6DB6C651-9F46-4610-AEEA-E3B4D1AFB393");
}
