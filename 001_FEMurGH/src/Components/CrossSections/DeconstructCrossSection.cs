/*
 * Reads back a beam section's stored properties. It accepts any CrossSection but requires a
 * CrossSection_Beam, so shell sections are rejected with an error that names their type. Its
 * outputs are the name, areas, second moments, torsional constant and centroid offsets. The output
 * order (A, Asy, Asz, Iyy, Izz, J) differs from the custom component's input order (A, Iyy, Izz,
 * J, Asy, Asz), so wires must be matched by name and not by position.
 */
using FEMurGH.Params;
using FEMur.CrossSections;
using Grasshopper.Kernel;
using System;

namespace FEMurGH.Components.CrossSections
{
    /// <summary>
    /// Reverse cross-section creation - takes an FEMur CrossSection and outputs its section properties
    /// </summary>
    public class DeconstructCrossSection : GH_Component
    {
        public DeconstructCrossSection()
          : base("Deconstruct CrossSection (FEMur)", "DeCS",
                  "Deconstruct a CrossSection into its section properties",
                  "FEMur", "1-1.CrossSection")
        {
        }

        /// <summary>
        /// Secondary exposure puts this component in the second group of the ribbon tab, after the
        /// primary creation components.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;


        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_CrossSection(), "CrossSection", "CS", "CrossSection to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Cross-section name", GH_ParamAccess.item);
            pManager.AddNumberParameter("A [mm²]", "A", "Cross-sectional area [mm²]", GH_ParamAccess.item);
            pManager.AddNumberParameter("Asy [mm²]", "Asy", "Shear area in Y-direction [mm²]", GH_ParamAccess.item);
            pManager.AddNumberParameter("Asz [mm²]", "Asz", "Shear area in Z-direction [mm²]", GH_ParamAccess.item);
            pManager.AddNumberParameter("Iyy [mm⁴]", "Iyy", "Second moment of area about Y-axis [mm⁴]", GH_ParamAccess.item);
            pManager.AddNumberParameter("Izz [mm⁴]", "Izz", "Second moment of area about Z-axis [mm⁴]", GH_ParamAccess.item);
            pManager.AddNumberParameter("J [mm⁴]", "J", "Torsional constant [mm⁴]", GH_ParamAccess.item);
            pManager.AddNumberParameter("Cy [mm]", "Cy", "Centroid offset in Y (height) direction [mm] (0 for doubly-symmetric sections)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Cz [mm]", "Cz", "Centroid offset in Z (width) direction [mm] (0 for doubly-symmetric sections)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input
            CrossSection iCrossSection = null;
            // A missing item and a null item give the same error, so later code never sees null.
            if (!DA.GetData(0, ref iCrossSection) || iCrossSection == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "CrossSection is required");
                return;
            }

            // The "as" cast returns null for a section that is not a beam, such as the output of
            // the shell component; that case is reported with its runtime type name.
            var crossSection = iCrossSection as CrossSection_Beam;
            if (crossSection == null)
            {
                var typeName = iCrossSection.GetType().Name;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Input is not a beam cross-section. Got: " + typeName);
                return;
            }

            // Output section properties
            DA.SetData(0, crossSection.Name ?? "");
            // Output indices follow the registration order in RegisterOutputParams, and a null
            // name is output as an empty string. Values are passed as stored with no unit
            // conversion; for example, a custom section built with Asy left unconnected reads back
            // Asy = 0.
            DA.SetData(1, crossSection.A);
            DA.SetData(2, crossSection.Asy);
            DA.SetData(3, crossSection.Asz);
            DA.SetData(4, crossSection.Iyy);
            DA.SetData(5, crossSection.Izz);
            DA.SetData(6, crossSection.J);
            // Cy and Cz are the library's stored centroid offsets; per the output descriptions,
            // they are 0 for doubly symmetric sections.
            DA.SetData(7, crossSection.Cy);
            DA.SetData(8, crossSection.Cz);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Deconstruct_CrossSection;

        public override Guid ComponentGuid => new Guid("A4B5C6D7-E8F9-0A1B-2C3D-4E5F6A7B8C9D");
    }
}
