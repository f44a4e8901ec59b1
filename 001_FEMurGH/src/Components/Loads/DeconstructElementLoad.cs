/*
 * Splits a FEMur ElementLoad into its element id, distributed force, distributed moment and Local
 * flag. The input arrives as a generic Load through Param_Load, so it is type-checked first. Only
 * start values are output, taken from the frame the Local flag selects, and a warning is raised
 * when start and end values or offsets show the load is not uniform.
 */
using System;
using Grasshopper.Kernel;
using FEMur.Loads;
using FEMurGH.Params;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Deconstruct an ElementLoad into ElementID, DistributedLoad, DistributedMoment, IsLocal
    /// </summary>
    public class DeconstructElementLoad : GH_Component
    {
        public DeconstructElementLoad()
          : base("Deconstruct ElementLoad (FEMur)", "DeEL",
              "Deconstruct an ElementLoad into its components",
              "FEMur", "1-5.Load")
        { }
        
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "ElementLoad", "EL", "ElementLoad to deconstruct", GH_ParamAccess.item);
        }
        
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("ElementID", "EID", "Element ID", GH_ParamAccess.item);
            pManager.AddVectorParameter("DistributedLoad [N/mm]", "q", "Distributed load vector [N/mm]", GH_ParamAccess.item);
            pManager.AddVectorParameter("DistributedMoment [N·mm/mm]", "m", "Distributed moment vector [N·mm/mm]", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IsLocal", "Local", "Is local coordinate system", GH_ParamAccess.item);
        }
        
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FEMur.Loads.Load load = null;
            // GetData failing and a null Load are treated the same, so an unwired input and an
            // empty item both stop with an error.
            if (!DA.GetData(0, ref load) || load == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "ElementLoad is required");
                return;
            }
            
            // Param_Load carries any Load subtype, so the as-cast is the real type check; a failed
            // cast yields null rather than throwing.
            FEMur.Loads.ElementLoad elementLoad = load as FEMur.Loads.ElementLoad;
            if (elementLoad == null)
            {
                // The runtime type name is reported; for example, passing a FloorLoad gives "Input
                // is not an ElementLoad. Got: FloorLoad".
                string inputType = load.GetType().Name;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input is not an ElementLoad. Got: {inputType}");
                return;
            }
            
            // Extract ElementID
            int elementID = elementLoad.ElementId;
            
            // Use start load values (for uniform loads, these are the same as end loads), from the
            // frame that Local names: a global load leaves its local set zero until assembly.
            FEMur.Geometry.Vector3 qVector = elementLoad.Local ? elementLoad.QLocalStart : elementLoad.QGlobalStart;
            
            // Convert FEMur Vector3 to Rhino Vector3d
            Rhino.Geometry.Vector3d qLoad = new Rhino.Geometry.Vector3d(
                qVector.X, qVector.Y, qVector.Z);
            
            // Use start moment values
            FEMur.Geometry.Vector3 mVector = elementLoad.Local ? elementLoad.MLocalStart : elementLoad.MGlobalStart;
            
            // Convert FEMur Vector3 to Rhino Vector3d
            Rhino.Geometry.Vector3d moment = new Rhino.Geometry.Vector3d(
                mVector.X, mVector.Y, mVector.Z);
            
            // Extract Local flag
            bool isLocal = elementLoad.Local;
            
            // Add a warning message if the load is not uniform
            if (elementLoad.OffsetStart != 0 || elementLoad.OffsetEnd != 0 ||
                !elementLoad.QLocalStart.EqualsWithTolerance(elementLoad.QLocalEnd, 1e-10) ||
                !elementLoad.MLocalStart.EqualsWithTolerance(elementLoad.MLocalEnd, 1e-10) ||
                !elementLoad.QGlobalStart.EqualsWithTolerance(elementLoad.QGlobalEnd, 1e-10) ||
                !elementLoad.MGlobalStart.EqualsWithTolerance(elementLoad.MGlobalEnd, 1e-10))
            {
                // The test above fires on any nonzero start or end offset, or on any start/end
                // difference above 1e-10 in either the local or global force or moment. Checking
                // both frames catches a trapezoid whichever frame holds it. The outputs still
                // carry start values after the warning.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, 
                    "Load is not uniform (trapezoidal/offset). Outputs show start values only. Use 'Deconstruct TrapezoidalLoad' for full data.");
            }
            
            // Set outputs
            DA.SetData(0, elementID);
            // q and m are in the frame named by the Local output, so they must be read together
            // with it; the same vector means different things when Local is true or false.
            DA.SetData(1, qLoad);
            DA.SetData(2, moment);
            DA.SetData(3, isLocal);
        }
        
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Deconstruct_ElementLoad;
        
        public override Guid ComponentGuid => new Guid("D7E8F9A0-B1C2-3D4E-5F6A-7B8C9D0E1F2A");
    }
}
