/*
 * Defines the parameter that carries finite element model goo between components and refuses
 * manual value entry; it also implements the preview members, so Grasshopper treats it as
 * previewable.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using FEMurGH.Goo;
using FEMurGH.Properties;
using System;

namespace FEMurGH.Params
{
    public class Param_Model : GH_PersistentParam<GH_Model>, IGH_PreviewObject
    {
        public bool Hidden { get; set; }
        public BoundingBox ClippingBox { get; }
        /// <summary>
        /// Both draw methods are empty, so the preview state stored in Hidden has no visible effect
        /// in the viewport.
        /// </summary>
        public void DrawViewportWires(IGH_PreviewArgs args) { }
        public void DrawViewportMeshes(IGH_PreviewArgs args) { }
        public bool IsPreviewCapable => true;

        public Param_Model()
            : base("FEMur Model", "Model", "A finite element analysis model", "FEMur", "0.Params")
        { }

        protected override GH_GetterResult Prompt_Plural(ref System.Collections.Generic.List<GH_Model> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref GH_Model value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Keep this GUID fixed, because saved documents find the parameter by it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B321BE42-80A1-407A-997B-22A1A8143C31");
        protected override System.Drawing.Bitmap Icon => Resources.Param_Model;
    }
}
