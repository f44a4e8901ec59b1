/*
 * Takes a FEMur Model and outputs its elements, supports, loads and joints as four separate lists.
 * If no model arrives, it reports an error and sets no outputs. Any collection that is null on the
 * model is output as an empty list instead.
 */
using FEMurGH.Params;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FEMurGH.Components.Models
{
    public class DeconstructModel : GH_Component
    {
        public DeconstructModel()
          : base("Deconstruct Model (FEMur)", "DeModel",
              "Deconstruct a FEMur Model into its components",
              "FEMur", "1-7.Model")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Model(), "Model", "M", "FEMur Model to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Element(), "Elements", "E", "All elements in the model", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Support(), "Supports", "S", "Supports in the model", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "Loads", "L", "Loads in the model", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Joint(), "Joints", "J", "Joints in the model", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FEMur.Models.Model model = null;
            // This check catches both a failed retrieval and a null model; returning early leaves
            // all four outputs unset for this solve.
            if (!DA.GetData(0, ref model) || model == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Model is required");
                return;
            }

            // Substituting empty lists for null collections means each output receives a list,
            // possibly empty, rather than null.
            var elements = model.Elements ?? new List<FEMur.Elements.ElementBase>();
            var supports = model.Supports ?? new List<FEMur.Supports.Support>();
            var loads = model.Loads ?? new List<FEMur.Loads.Load>();
            var joints = model.Joints ?? new List<FEMur.Joints.Joint>();

            // The output indices 0 to 3 must follow the registration order in
            // RegisterOutputParams, otherwise the lists would land on the wrong outputs.
            DA.SetDataList(0, elements);
            DA.SetDataList(1, supports);
            DA.SetDataList(2, loads);
            DA.SetDataList(3, joints);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.Deconstruct_Model;

        /// <summary>
        /// Grasshopper uses this fixed GUID to identify the component in saved definitions, so
        /// changing it would break existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("D1E2F3A4-B5C6-7D8E-9F0A-1B2C3D4E5F6A");
    }
}
