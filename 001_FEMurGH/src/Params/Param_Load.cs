/*
 * Defines the Grasshopper parameter that carries load goo between FEMur components; its values
 * arrive only through wires or saved documents, because both manual prompts cancel.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_Load : GH_PersistentParam<GH_Load>
    {
        public Param_Load()
            : base("FEMur Load", "Load",
                  "A load, mass, prescribed displacement, combination or time history excitation",
                  "FEMur", "0.Params")
        {
        }

        /// <summary>
        /// Returning cancel from both prompts makes the context-menu commands for setting values do
        /// nothing, so the stored data stays unchanged.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Load> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Load value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Keep this GUID fixed, because saved documents find the parameter by it.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("D70C0C65-8402-4ED5-A146-7D9FBD24290C");

        protected override System.Drawing.Bitmap Icon => Resources.Param_Load;
    }
}
