/*
 * Defines the Grasshopper parameter that carries material goo between FEMur components; its values
 * arrive only through wires or saved documents, because both manual prompts cancel.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_Material : GH_PersistentParam<GH_Material>
    {
        public Param_Material()
            : base("FEMur Material", "Material",
                  "A material definition for structural elements",
                  "FEMur", "0.Params")
        {
        }

        /// <summary>
        /// Returning cancel from both prompts makes the context-menu commands for setting values do
        /// nothing, so the stored data stays unchanged.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Material> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Material value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Keep this GUID fixed, because saved documents find the parameter by it.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("F4B10C1F-72E5-4B8B-A0D0-D7C349EFD7E8");

        protected override System.Drawing.Bitmap Icon => Resources.Param_Material;
    }
}
