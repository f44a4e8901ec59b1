/*
 * Defines the Grasshopper parameter that carries element goo between FEMur components; its values
 * arrive only through wires or saved documents, because both manual prompts cancel.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_Element : GH_PersistentParam<GH_Element>
    {
        public Param_Element()
            : base("FEMur Element", "Element",
                  "A finite element (beam, truss or shell)",
                  "FEMur", "0.Params")
        {
        }

        /// <summary>
        /// Returning cancel from both prompts makes the context-menu commands for setting values do
        /// nothing, so the stored data stays unchanged.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_Element> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Element value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Keep this GUID fixed, because saved documents find the parameter by it.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("7D80FF3F-EF8E-43D6-BFBD-7DEAE32FA59E");

        protected override System.Drawing.Bitmap Icon => Resources.Param_Element;
    }
}
