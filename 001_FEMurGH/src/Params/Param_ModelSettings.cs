/*
 * Defines the parameter carrying model-settings goo between components; users cannot set its value
 * by hand, and it is kept off the component toolbar.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_ModelSettings : GH_PersistentParam<GH_ModelSettings>
    {
        public Param_ModelSettings()
            : base("FEMur Model Settings", "Settings",
                  "Detailed settings for AssembleModel (node tolerance, display)",
                  "FEMur", "0.Params")
        {
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_ModelSettings> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_ModelSettings value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Hidden exposure removes the parameter from the ribbon, but it can still be placed in
        /// documents and used on component inputs or outputs.
        /// </summary>
        public override GH_Exposure Exposure =>
            GH_Exposure.hidden;

        public override Guid ComponentGuid =>
            new Guid("5E9C2A41-7B6D-4F38-9A1C-2D4E8B7F3A60");

        protected override System.Drawing.Bitmap Icon => Resources.Param_ModelSettings;
    }
}
