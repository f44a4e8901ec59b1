/*
 * Defines the Grasshopper parameter that carries support goo between FEMur components; its values
 * arrive only through wires or saved documents, because both manual prompts cancel.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_Support : GH_PersistentParam<GH_Support>
    {
        public Param_Support()
            : base("FEMur Support", "Support",
                  "A support condition (nodal support or surface spring)",
                  "FEMur", "0.Params")
        {
        }

        /// <summary>
        /// Returning cancel from both prompts makes the context-menu commands for setting values do
        /// nothing, so the stored data stays unchanged.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Support> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Support value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Keep this GUID fixed, because saved documents find the parameter by it.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("A941D5DD-EBE8-45B1-BD96-DA03A4262DA6");

        protected override System.Drawing.Bitmap Icon => Resources.Param_Support;
    }
}
