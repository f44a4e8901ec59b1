/*
 * Defines the parameter carrying rigid diaphragm goo between components, with manual entry
 * cancelled and hidden exposure.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using FEMurGH.Goo;

namespace FEMurGH.Params
{
    /// <summary>
    /// There is no Icon override here, so the parameter uses whatever icon the base class supplies.
    /// </summary>
    public class Param_RigidDiaphragm : GH_PersistentParam<GH_RigidDiaphragm>
    {
        public Param_RigidDiaphragm()
            : base("FEMur Rigid Diaphragm", "RigidDiaphragm",
                  "Rigid diaphragm defined by a horizontal surface and node tolerance",
                  "FEMur", "0.Params")
        {
        }

        protected override GH_GetterResult Prompt_Plural(ref List<GH_RigidDiaphragm> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_RigidDiaphragm value)
        {
            return GH_GetterResult.cancel;
        }

        public override GH_Exposure Exposure =>
             GH_Exposure.hidden;

        /// <summary>
        /// This lower-case GUID parses to the same value as its upper-case form; keep it unchanged
        /// so saved documents still find the parameter.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("55f30a64-1f95-4aaf-9252-42b41008fe0b");
    }
}
