/*
 * Exposes the name, density, Young's modulus, shear modulus and Poisson's ratio of a FEMur
 * Material. Name, density, E and G are read from the Material base type, so any subtype is
 * accepted. Poisson's ratio comes directly from Material_Isotropic when the input is that type.
 * For any other subtype it is back-calculated from E and G, with a remark or warning explaining
 * where the value came from.
 */
using System;
using Grasshopper.Kernel;
using FEMur.Materials;
using FEMurGH.Params;

namespace FEMurGH.Components.Materials
{
    /// <summary>
    /// Deconstruct a Material (Isotropic) for 1D elements
    /// </summary>
    public class Deconstruct1DMaterial : GH_Component
    {
        public Deconstruct1DMaterial()
          : base("Deconstruct Material (FEMur)", "De1DMat",
              "Deconstruct a Material into its properties",
              "FEMur", "1-2.Material")
        {
        }
        
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Material(), "Material", "Mat", "Material to deconstruct", GH_ParamAccess.item);
        }
        
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Material name", GH_ParamAccess.item);
            pManager.AddNumberParameter("Density [kg/mm³]", "ρ", "Density [t/mm³]", GH_ParamAccess.item);
            pManager.AddNumberParameter("E [N/mm²]", "E", "Young's modulus [N/mm²]", GH_ParamAccess.item);
            pManager.AddNumberParameter("G [N/mm²]", "G", "Shear modulus [N/mm²]", GH_ParamAccess.item);
            pManager.AddNumberParameter("ν", "ν", "Poisson's ratio", GH_ParamAccess.item);
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FEMur.Materials.Material material = null;
            // An unwired input and a null material are both rejected with the same error.
            if (!DA.GetData(0, ref material) || material == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Material is required");
                return;
            }
            
            // Try to cast to Material_Isotropic
            Material_Isotropic isotropicMat = material as Material_Isotropic;
            
            // A material of another type is not rejected, only flagged, because the base-class
            // properties below can still be read from it.
            if (isotropicMat == null)
            {
                var materialType = material.GetType().Name;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Material type '{materialType}' may not be fully supported. Attempting to extract common properties.");
            }
            
            // Extract basic properties (these are available in Material base class)
            string name = material.Name ?? "Unnamed";
            double rho = material.Density;
            double E = material.E;
            double G = material.G;
            
            // Extract Poisson's ratio
            double nu = 0.0;
            // The isotropic relation G = E / (2(1 + ν)) is solved for ν only in the non-isotropic
            // branch; isotropic materials report their stored Nu unchanged.
            if (isotropicMat != null)
            {
                nu = isotropicMat.Nu;
            }
            else
            {
                // Calculate nu from E and G if available
                if (G > 0 && E > 0)
                {
                    // G = E / (2 * (1 + nu))
                    // => nu = (E / (2 * G)) - 1
                    nu = (E / (2.0 * G)) - 1.0;
                    // Example: E = 205000 and G = 78846 give 205000 / 157692 − 1 ≈ 0.300.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Poisson's ratio calculated from E and G: ν = {nu:F3}");
                }
                else
                {
                    // When E or G is zero or negative, ν cannot be derived, and 0.0 is still
                    // output, so downstream code cannot tell it apart from a real zero without
                    // this warning.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Poisson's ratio could not be determined for this material type.");
                }
            }
            
            // Set outputs
            DA.SetData(0, name);
            // Density is passed through as stored on the material, with no unit conversion.
            DA.SetData(1, rho);
            DA.SetData(2, E);
            DA.SetData(3, G);
            DA.SetData(4, nu);
        }
        
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Deconstruct_Material;
        
        public override Guid ComponentGuid => new Guid("E8F9A0B1-C2D3-4E5F-6A7B-8C9D0E1F2A3B");
    }
}
