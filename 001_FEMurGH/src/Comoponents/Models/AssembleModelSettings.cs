using System;
using System.Drawing;
using Grasshopper.Kernel;
using FEMurGH.Common.Settings;
using FEMurGH.Goo;
using FEMurGH.Params;

namespace FEMurGH.Comoponents.Models
{
    /// <summary>
    /// AssembleModelSettings
    /// Configure detailed settings for AssembleModel (node merge tolerance, display options, etc.).
    /// </summary>
    public class AssembleModelSettings : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the AssembleModelSettings class.
        /// </summary>
        public AssembleModelSettings()
            : base(
                "AssembleModelSettings (FEMur)",
                "ModelSettings",
                "Configure detailed settings for AssembleModel (node merge tolerance and display options)",
                "FEMur",
                "1-7.Model")
        {
        }

        /// <summary>
        /// Gets the exposure level of components.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Gets the icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => FEMurGH.Properties.Resources.AssembleModelSettings;

        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9F4B7C2E-1A6D-43E8-B5C9-7D2A8E4F1B30");

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Node Tolerance", "Tol", "Distance tolerance [mm] for merging coincident nodes (node intersection / duplicate detection)", GH_ParamAccess.item, 1e-3);
            pManager.AddIntegerParameter("Display Decimals", "Dec", "Number of decimal places for numeric labels in the viewport", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Text Size", "TS", "Font size for numeric labels in the viewport", GH_ParamAccess.item, 12.0);
            pManager.AddNumberParameter("Symbol Scale", "Scale", "Scale factor for load arrows and support symbols", GH_ParamAccess.item, 1.0);
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_ModelSettings(), "Settings", "Settings", "FEMur Model Settings - connect to AssembleModel", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double nodeTol = 1e-3;
            int decimals = 3;
            double textSize = 12.0;
            double symbolScale = 1.0;

            DA.GetData(0, ref nodeTol);
            DA.GetData(1, ref decimals);
            DA.GetData(2, ref textSize);
            DA.GetData(3, ref symbolScale);

            if (nodeTol < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Node Tolerance must be non-negative. Using default value.");
                nodeTol = 1e-3;
            }

            if (decimals < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Display Decimals must be non-negative. Clamped to 0.");
                decimals = 0;
            }

            if (textSize <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Text Size must be positive. Using default value.");
                textSize = 12.0;
            }

            if (symbolScale <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Symbol Scale must be positive. Using default value.");
                symbolScale = 1.0;
            }

            ModelSettings settings = new ModelSettings(nodeTol, decimals, textSize, symbolScale);
            DA.SetData(0, new GH_ModelSettings(settings));
        }
    }
}
