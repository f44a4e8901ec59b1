/*
 * A Grasshopper component that splits one nodal support into its node ID, position, per-axis
 * condition labels and two stiffness vectors. It reads a single support from its input and rejects
 * anything that is not a nodal Support. It then fills five outputs from the support's NodeId,
 * Position, Types and Stiffness.
 */
using System;
using System.Collections.Generic;
using FEMur.Supports;
using FEMurGH.Params;
using Rhino.Geometry;

namespace FEMurGH.Components.Supports
{
    public class DeconstructSupport : Grasshopper.Kernel.GH_Component
    {
        public DeconstructSupport()
          : base("Deconstruct Support (FEMur)", "DeSup", "Deconstruct a Support into its components", "FEMur", "1-6.Support")
        {
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure => Grasshopper.Kernel.GH_Exposure.secondary;

        protected override void RegisterInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Support(), "Support", "S", "Support to deconstruct", Grasshopper.Kernel.GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("NodeID", "NID", "Node ID of the support", Grasshopper.Kernel.GH_ParamAccess.item);
            pManager.AddPointParameter("Position", "P", "Position of the support", Grasshopper.Kernel.GH_ParamAccess.item);
            pManager.AddTextParameter("Types", "T", "Support condition per DOF (DX,DY,DZ,RX,RY,RZ): Free / Fixed / Spring", Grasshopper.Kernel.GH_ParamAccess.list);
            pManager.AddVectorParameter("TransStiffness [N/mm]", "TK", "Translational spring stiffness (Dx, Dy, Dz) [N/mm]\nFixed = penalty stiffness, Free = 0", Grasshopper.Kernel.GH_ParamAccess.item);
            pManager.AddVectorParameter("RotStiffness [Nmm/rad]", "RK", "Rotational spring stiffness (Rx, Ry, Rz) [Nmm/rad]\nFixed = penalty stiffness, Free = 0", Grasshopper.Kernel.GH_ParamAccess.item);
        }

        protected override void SolveInstance(Grasshopper.Kernel.IGH_DataAccess DA)
        {
            SupportBase supportBase = null;
            // A failed read and a null support both stop here with an error, leaving every output
            // empty.
            if (!DA.GetData(0, ref supportBase) || supportBase == null)
            {
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Error, "Support is required");
                return;
            }

            // Only nodal supports are handled; these outputs describe a single-node DOF set.
            if (!(supportBase is FEMur.Supports.Support support))
            {
                // Other support kinds, such as surface springs, only raise a warning, and all
                // outputs are left empty.
                AddRuntimeMessage(Grasshopper.Kernel.GH_RuntimeMessageLevel.Warning, "DeconstructSupport only handles nodal supports. Surface springs were skipped.");
                return;
            }

            int nodeId = support.NodeId;
            // Stays Point3d.Unset when the support stores no position, so downstream components
            // get an unset point rather than the origin.
            Point3d position = Point3d.Unset;
            if (support.Position.HasValue)
            {
                var p = support.Position.Value;
                position = new Point3d(p.X, p.Y, p.Z);
            }

            var dofNames = new[] { "DX", "DY", "DZ", "RX", "RY", "RZ" };
            var types = new List<string>(6);
            // Types must hold at least six entries in DX to RZ order; each label joins the axis
            // name to the string form of its condition, so if Types[2] prints as Fixed the label
            // is DZ:Fixed.
            for (int i = 0; i < 6; i++)
                types.Add($"{dofNames[i]}:{support.Types[i]}");

            // Stiffness uses the same order: entries 0 to 2 form the translational vector and
            // entries 3 to 5 the rotational one, so it also needs six entries.
            var stiff = support.Stiffness;
            var translStiffness = new Vector3d(stiff[0], stiff[1], stiff[2]);
            var rotStiffness = new Vector3d(stiff[3], stiff[4], stiff[5]);

            DA.SetData(0, nodeId);
            DA.SetData(1, position);
            DA.SetDataList(2, types);
            DA.SetData(3, translStiffness);
            DA.SetData(4, rotStiffness);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.DeconstructSupport;
        /// <summary>
        /// Grasshopper finds saved instances of this component by this GUID, so it must never
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F3A4B5C6-D7E8-9F0A-1B2C-3D4E5F6A7B8C");
    }
}
