/*
 * Defines the Grasshopper parameter that carries cross-section goo between FEMur components; its
 * values arrive only through wires or saved documents, because both manual prompts cancel.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_CrossSection : GH_PersistentParam<GH_CrossSection>
    {
        public Param_CrossSection()
            : base("FEMur CrossSection", "CrossSection",
                  "A cross-section definition for structural elements",
                  "FEMur", "0.Params")
        {
        }

        /// <summary>
        /// Returning cancel from both prompts makes the context-menu commands for setting values do
        /// nothing, so the stored data stays unchanged.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<GH_CrossSection> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_CrossSection value)
        {
            return GH_GetterResult.cancel;
        }

        public override Guid ComponentGuid =>
            new Guid("9A7B5C3D-2E4F-5A6B-8C9D-1E2F3A4B5C6D");

        protected override System.Drawing.Bitmap Icon => Resources.Param_CrossSection;
    }
}
