/*
 * Defines the parameter that passes joint goo between components, listed under the FEMur tab in
 * the 0.Params group, with manual value entry turned off.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMur.Elements;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_Joint : GH_PersistentParam<GH_Joint>
    {
        public Param_Joint()
            : base("FEMur Joint", "Joint",
                  "A joint (connection) condition for structural elements",
                  "FEMur", "0.Params")
        {
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_Joint> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Joint value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Grasshopper identifies this parameter in saved documents by this GUID, so changing it
        /// stops existing files from finding the parameter.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("4B7C9D2E-5F3A-6B8C-9D1E-2F4A5B6C7D8E");

        protected override System.Drawing.Bitmap Icon => Resources.Param_Joint;
    }
}
