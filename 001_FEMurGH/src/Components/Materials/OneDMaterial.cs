using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using FEMur.Materials;
using FEMurGH.Params;

namespace FEMurGH.Components.Materials
{
    /// <summary>
    /// Create an isotropic material for 1D elements (Beam, Truss)
    /// </summary>
    public class OneDMaterial : GH_Component
    {
        // Material presets
        private enum MaterialPreset
        {
            Steel,
            Aluminum,
            Concrete,
            Timber,
            Custom
        }
        
        private MaterialPreset _preset = MaterialPreset.Steel;
        
        /// <summary>
        /// Initializes a new instance of the OneDMaterial class.
        /// </summary>
        public OneDMaterial()
          : base("Material (FEMur)", "Mat",
              "Create material for 1D elements (Beam, Truss). Choose preset from right-click menu.",
              "FEMur", "1-2.Material")
        {
        }
        
        public override GH_Exposure Exposure => GH_Exposure.primary;
        
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Name", "Name", "Material name (optional, uses preset name if empty)", GH_ParamAccess.item, string.Empty);
            pManager.AddNumberParameter("Density[kg/mm³]", "ρ", "Density [kg/mm³] (optional, uses preset if not connected)", GH_ParamAccess.item);
            pManager.AddNumberParameter("E[N/mm²]", "E", "Young's modulus [N/mm²] (optional, uses preset if not connected)", GH_ParamAccess.item);
            pManager.AddNumberParameter("ν", "ν", "Poisson's ratio (optional, uses preset if not connected)", GH_ParamAccess.item);
            pManager.AddNumberParameter("G[N/mm²]", "G", "Shear modulus [N/mm²] (optional, calculated from ν if not connected)", GH_ParamAccess.item);
            
            // Make all inputs optional
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }
        
        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Material(), "Material", "Mat", "FEMur Material for 1D elements (isotropic)", GH_ParamAccess.item);
        }
        
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get material properties from preset
            GetMaterialPreset(_preset, out string presetName, out double presetRho, out double presetE, out double presetNu);
            
            // Input variables with preset defaults
            string name = null;  // Will use preset name if not provided
            double rho = presetRho;
            double E = presetE;
            double nu = presetNu;
            double G = 0.0;
            
            // Get data from inputs
            DA.GetData(0, ref name);
            DA.GetData(1, ref rho);
            DA.GetData(2, ref E);
            DA.GetData(3, ref nu);
            
            // Use preset name if name is null or empty
            if (string.IsNullOrWhiteSpace(name))
            {
                name = presetName;
            }
            
            // Optional G (shear modulus)
            bool useG = DA.GetData(4, ref G);
            
            // Create isotropic material
            Material_Isotropic material;
            
            if (useG)
            {
                // If G is provided, use it
                material = new Material_Isotropic("Isotropic", name, E, nu, rho, G);
            }
            else
            {
                // If G is not provided, it will be calculated from E and nu
                material = new Material_Isotropic("Isotropic", name, E, nu, rho);
            }
            
            // Set output
            DA.SetData(0, material);
        }
        
        /// <summary>
        /// Gets material properties for the selected preset.
        /// </summary>
        private static void GetMaterialPreset(MaterialPreset preset, out string name, out double rho, out double E, out double nu)
        {
            switch (preset)
            {
                case MaterialPreset.Steel:
                    name = "Steel";
                    E = 205000;  // MPa
                    nu = 0.30;
                    rho = 7.85e-6;  // kg/mm³
                    break;
                    
                case MaterialPreset.Aluminum:
                    name = "Aluminum";
                    E = 70000;  // MPa
                    nu = 0.33;
                    rho = 2.7e-6;  // kg/mm³
                    break;
                    
                case MaterialPreset.Concrete:
                    name = "Concrete";
                    E = 30000;  // MPa
                    nu = 0.20;
                    rho = 2.4e-6;  // kg/mm³
                    break;
                    
                case MaterialPreset.Timber:
                    name = "Timber";
                    E = 10000;  // MPa (longitudinal)
                    nu = 0.25;
                    rho = 0.5e-6;  // kg/mm³
                    break;
                    
                case MaterialPreset.Custom:
                default:
                    name = "Custom";
                    E = 205000;
                    nu = 0.30;
                    rho = 7.85e-6;  // Default to steel
                    break;
            }
        }
        
        /// <summary>
        /// Appends additional context menu items.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            
            // Add separator
            Menu_AppendSeparator(menu);
            
            // Add preset menu items
            Menu_AppendItem(menu, "Material Presets", null, false);
            
            // Add preset items
            foreach (MaterialPreset preset in Enum.GetValues(typeof(MaterialPreset)))
            {
                Menu_AppendItem(menu, $"  {GetPresetDisplayName(preset)}", (s, e) =>
                {
                    _preset = preset;
                    ExpireSolution(true);
                }, true, _preset == preset);
            }
        }
        
        /// <summary>
        /// Gets display name for a material preset.
        /// </summary>
        private string GetPresetDisplayName(MaterialPreset preset)
        {
            switch (preset)
            {
                case MaterialPreset.Steel:
                    return "Steel (E=205 GPa, ν=0.30, ρ=7850 kg/m³)";
                case MaterialPreset.Aluminum:
                    return "Aluminum (E=70 GPa, ν=0.33, ρ=2700 kg/m³)";
                case MaterialPreset.Concrete:
                    return "Concrete (E=30 GPa, ν=0.20, ρ=2400 kg/m³)";
                case MaterialPreset.Timber:
                    return "Timber (E=10 GPa, ν=0.25, ρ=500 kg/m³)";
                case MaterialPreset.Custom:
                    return "Custom";
                default:
                    return preset.ToString();
            }
        }
        
        /// <summary>
        /// Saves the component state.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Save menu item states
            writer.SetInt32("MaterialPreset", (int)_preset);
            return base.Write(writer);
        }
        
        /// <summary>
        /// Loads the component state.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Load menu item states
            if (reader.ItemExists("MaterialPreset"))
            {
                _preset = (MaterialPreset)reader.GetInt32("MaterialPreset");
            }
            return base.Read(reader);
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Material;

        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("4C564CA3-5861-4958-8C10-AD5D3B32865C");
    }
}
