/*
 * Collects a node-merge tolerance, a list of rigid diaphragm settings and two element-splitting
 * flags, and packs them into a single ModelSettings value that is output wrapped as
 * GH_ModelSettings. Every input is optional, so defaults fill in whatever is not connected. A
 * negative tolerance raises a warning and falls back to 0.001. Diaphragm items that are null, or
 * that wrap a null value, are dropped before the settings are built.
 */
using FEMurGH.Common.Settings;
using FEMurGH.Goo;
using FEMurGH.Params;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FEMurGH.Components.Models
{
    /// <summary>
    /// Component to configure modeling settings (node merging tolerance, rigid diaphragms and
    /// intersection detection) for AssembleModel.
    /// </summary>
    public class AssembleModelSettings : GH_Component
    {
        public AssembleModelSettings()
          : base("AssembleModelSettings (FEMur)", "ModelSettings",
                "Configure modeling settings for AssembleModel (node merge tolerance, rigid diaphragms, intersection detection)",
                "FEMur", "1-7.Model")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override Bitmap Icon => Properties.Resources.AssembleModelSettings;

        public override Guid ComponentGuid => new Guid("9F4B7C2E-1A6D-43E8-B5C9-7D2A8E4F1B30");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Node Tolerance", "Tol",
                "Distance tolerance [mm] for merging coincident nodes (node intersection / duplicate detection)",
                GH_ParamAccess.item, 0.001);

            pManager.AddParameter(new Param_RigidDiaphragm(), "Rigid Diaphragms", "RD",
                "Rigid diaphragms (from RigidDiaphragm component). Nodes on each surface are rigidly coupled in-plane.",
                GH_ParamAccess.list);

            pManager.AddBooleanParameter("Intersect Nodes", "IN",
                "Split line elements where another node lies on their interior. Default: false.",
                GH_ParamAccess.item, false);

            pManager.AddBooleanParameter("Intersect Elements", "IE",
                "Split line elements where they cross each other, creating a node at the intersection. Trusses are excluded. Default: false.",
                GH_ParamAccess.item, false);

            // Marking every input optional lets the component solve with nothing connected: the
            // registered defaults (0.001, false, false) apply, and the diaphragm list simply comes
            // back empty.
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_ModelSettings(), "Settings", "Settings",
                "FEMur Model Settings - connect to AssembleModel", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This local default matches the registered one, so tolerance stays 0.001 if GetData
            // retrieves nothing.
            double tolerance = 0.001;
            DA.GetData(0, ref tolerance);
            // Only negative values are replaced and zero is accepted as given; for example, an
            // input of -0.5 produces a warning and becomes 0.001.
            if (tolerance < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "Node Tolerance must be non-negative. Using default value.");
                tolerance = 0.001;
            }

            var diaphragmGoos = new List<GH_RigidDiaphragm>();
            DA.GetDataList(1, diaphragmGoos);
            var diaphragms = new List<RigidDiaphragmSetting>();
            // Null goos and goos wrapping a null value are skipped, so the settings receive only
            // real diaphragm settings, or an empty list when none are connected.
            foreach (var goo in diaphragmGoos)
            {
                if (goo?.Value != null) diaphragms.Add(goo.Value);
            }

            // These start false and stay false if GetData retrieves nothing for the optional
            // boolean inputs.
            bool splitAtNodes = false;
            bool splitAtIntersections = false;
            DA.GetData(2, ref splitAtNodes);
            DA.GetData(3, ref splitAtIntersections);

            // The two split flags are not constructor arguments, so they are set through the
            // object initializer after construction.
            var settings = new ModelSettings(tolerance, diaphragms)
            {
                SplitElementsAtNodes = splitAtNodes,
                SplitElementsAtIntersections = splitAtIntersections
            };
            // The settings are wrapped in GH_ModelSettings so they can flow through the
            // Param_ModelSettings output registered above.
            DA.SetData(0, new GH_ModelSettings(settings));
        }
    }
}
