/*
 * Splits one FEMur Joint into its element ID, the fixity flags of each end and the spring
 * stiffness vectors of each end. Every output is read straight from the joint's IsFixed array and
 * its Start/End stiffness arrays. Where a degree of freedom is fixed, its stiffness component is
 * reported as positive infinity instead of the stored spring value. Output positions are set by
 * RegisterOutputParams and must stay in step with the SetData indices in SolveInstance.
 */
using FEMur.Joints;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FEMurGH.Components.Joints
{
    public class DeconstructJoint : GH_Component
    {
        public DeconstructJoint()
          : base("Deconstruct Joint (FEMur)", "DeJoint", "Deconstruct a Joint into its components", "FEMur", "1-4.Joint")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Deconstruct_Joint;

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so changing it
        /// breaks existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F9A0B1C2-D3E4-5F6A-7B8C-9D0E1F2A3B4C");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Joint(), "Joint", "J", "Joint to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The registration order here fixes output indices 0 to 8, which SolveInstance writes
            // by number; reordering these lines means renumbering every SetData call.
            pManager.AddIntegerParameter("ElementID", "EID", "Element ID", GH_ParamAccess.item);
            pManager.AddBooleanParameter("i-node TransFixed", "iTF", "i-node translational DOFs fixed (DX, DY, DZ)", GH_ParamAccess.list);
            pManager.AddBooleanParameter("i-node RotFixed", "iRF", "i-node rotational DOFs fixed (RX, RY, RZ)", GH_ParamAccess.list);
            pManager.AddVectorParameter("i-node TransStiffness [N/mm]", "iTK", "i-node translational spring stiffness (Infinity if rigid)", GH_ParamAccess.item);
            pManager.AddVectorParameter("i-node RotStiffness [Nmm/rad]", "iRK", "i-node rotational spring stiffness (Infinity if rigid)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("j-node TransFixed", "jTF", "j-node translational DOFs fixed (DX, DY, DZ)", GH_ParamAccess.list);
            pManager.AddBooleanParameter("j-node RotFixed", "jRF", "j-node rotational DOFs fixed (RX, RY, RZ)", GH_ParamAccess.list);
            pManager.AddVectorParameter("j-node TransStiffness [N/mm]", "jTK", "j-node translational spring stiffness (Infinity if rigid)", GH_ParamAccess.item);
            pManager.AddVectorParameter("j-node RotStiffness [Nmm/rad]", "jRK", "j-node rotational spring stiffness (Infinity if rigid)", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Joint joint = null;
            // GetData returns false when nothing is connected or the value can't be converted to a
            // Joint; the null check also catches an empty item, and returning early leaves all
            // outputs empty.
            if (!DA.GetData(0, ref joint) || joint == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Joint is required");
                return;
            }

            int elementId = joint.ElementId;
            // IsFixed is read as twelve flags: 0–2 i-node DX/DY/DZ, 3–5 i-node RX/RY/RZ, 6–8
            // j-node DX/DY/DZ, 9–11 j-node RX/RY/RZ.
            var iTF = new List<bool> { joint.IsFixed[0], joint.IsFixed[1], joint.IsFixed[2] };
            var iRF = new List<bool> { joint.IsFixed[3], joint.IsFixed[4], joint.IsFixed[5] };
            // Example: if IsFixed[1] is true, iTK.Y becomes +Infinity whatever
            // StartTranslationalStiffness[1] holds; if it is false and the stored value is 500,
            // iTK.Y is 500.
            var iTK = new Vector3d(joint.IsFixed[0] ? double.PositiveInfinity : joint.StartTranslationalStiffness[0],
                                   joint.IsFixed[1] ? double.PositiveInfinity : joint.StartTranslationalStiffness[1],
                                   joint.IsFixed[2] ? double.PositiveInfinity : joint.StartTranslationalStiffness[2]);
            var iRK = new Vector3d(joint.IsFixed[3] ? double.PositiveInfinity : joint.StartRotationalStiffness[0],
                                   joint.IsFixed[4] ? double.PositiveInfinity : joint.StartRotationalStiffness[1],
                                   joint.IsFixed[5] ? double.PositiveInfinity : joint.StartRotationalStiffness[2]);
            var jTF = new List<bool> { joint.IsFixed[6], joint.IsFixed[7], joint.IsFixed[8] };
            var jRF = new List<bool> { joint.IsFixed[9], joint.IsFixed[10], joint.IsFixed[11] };
            // The j-node flags use offsets 6–11 into IsFixed, while the End stiffness arrays are
            // still indexed 0–2.
            var jTK = new Vector3d(joint.IsFixed[6] ? double.PositiveInfinity : joint.EndTranslationalStiffness[0],
                                   joint.IsFixed[7] ? double.PositiveInfinity : joint.EndTranslationalStiffness[1],
                                   joint.IsFixed[8] ? double.PositiveInfinity : joint.EndTranslationalStiffness[2]);
            var jRK = new Vector3d(joint.IsFixed[9] ? double.PositiveInfinity : joint.EndRotationalStiffness[0],
                                   joint.IsFixed[10] ? double.PositiveInfinity : joint.EndRotationalStiffness[1],
                                   joint.IsFixed[11] ? double.PositiveInfinity : joint.EndRotationalStiffness[2]);

            DA.SetData(0, elementId);
            DA.SetDataList(1, iTF);
            DA.SetDataList(2, iRF);
            DA.SetData(3, iTK);
            DA.SetData(4, iRK);
            DA.SetDataList(5, jTF);
            DA.SetDataList(6, jRF);
            DA.SetData(7, jTK);
            DA.SetData(8, jRK);
        }
    }
}
