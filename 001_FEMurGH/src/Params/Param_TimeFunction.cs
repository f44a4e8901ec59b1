/*
 * Defines the parameter that carries time-function goo for time history analysis between
 * components, shown in the 0.Params group with manual entry disabled.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;
using FEMurGH.Properties;

namespace FEMurGH.Params
{
    public class Param_TimeFunction : GH_PersistentParam<GH_TimeFunction>
    {
        /// <summary>
        /// Users see the display name and nickname given here on the canvas, but the GUID below,
        /// not these strings, identifies the parameter in files.
        /// </summary>
        public Param_TimeFunction()
            : base("FEMur TimeFunction(WIP)", "TimeFunc(WIP)",
                  "A time function (waveform) for time history analysis(WIP)",
                  "FEMur", "0.Params")
        {
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_TimeFunction> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_TimeFunction value)
        {
            return GH_GetterResult.cancel;
        }

        public override Guid ComponentGuid =>
            new Guid("43276F49-C2BC-4906-A4C7-29BEF5B263C7");

        protected override System.Drawing.Bitmap Icon => Resources.Param_TimeFunction;
    }
}
