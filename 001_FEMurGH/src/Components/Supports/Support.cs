/*
 * Turns a list of points or node numbers into FEMur supports with fixed degrees of freedom. Six
 * switches (DX, DY, DZ, RX, RY, RZ) say which DOFs are Fixed; the others stay Free. All six
 * default to true, so an unset component gives fully fixed supports, and switching the three
 * rotations off gives pins. The inputs are sorted into FEMur points or integer node ids by
 * NodeReferenceParser, which warns about and skips anything else; each accepted entry yields one
 * FEMur.Supports.Support with its own condition array and zero spring stiffness. Spring supports
 * are made by SpringSupport.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Geometry;
using FEMur.Supports;
using FEMurGH.Common.Utils;
using FEMurGH.Params;
using Grasshopper.Kernel;

namespace FEMurGH.Components.Supports
{
    /// <summary>
    /// Creates fixed or pinned nodal supports at positions or node ids.
    /// </summary>
    public class Support : GH_Component
    {
        /// <summary>DOF names in the order of the support's condition array.</summary>
        private static readonly string[] DofNames = { "DX", "DY", "DZ", "RX", "RY", "RZ" };

        public Support()
            : base("Support (FEMur)", "Support", "Create FEMur Supports that fix the chosen DOFs (true = Fixed, false = Free).\nAll DOFs fixed = fixed support; translations only = pinned support. Use SpringSupport for elastic supports.", "FEMur", "1-6.Support")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", "Positions or node IDs where supports are applied", GH_ParamAccess.list);
            // One switch per DOF, all defaulting to Fixed.
            foreach (var dof in DofNames)
            {
                string kind = dof[0] == 'D' ? "translation" : "rotation";
                int index = pManager.AddBooleanParameter(dof, dof, $"Fix the {kind} {dof} (Global coordinates)\ntrue = Fixed, false = Free", GH_ParamAccess.item, true);
                pManager[index].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Support(), "Supports", "Supports", "FEMur Supports", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var positionOrNodeIDList = new List<object>();
            if (!DA.GetDataList(0, positionOrNodeIDList) || positionOrNodeIDList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No positions or node IDs provided");
                return;
            }

            // Slots 0–2 are translations and 3–5 rotations, the order Support reads its arrays in.
            var conditions = new SupportCondition[6];
            for (int i = 0; i < 6; i++)
            {
                bool isFixed = true;
                DA.GetData(i + 1, ref isFixed);
                conditions[i] = isFixed ? SupportCondition.Fixed : SupportCondition.Free;
            }

            var positions = NodeReferenceParser.Parse(positionOrNodeIDList, message => AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, message));
            if (positions.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid positions or node IDs found.");
                return;
            }

            var supports = new List<FEMur.Supports.Support>(positions.Count);
            foreach (var pos in positions)
            {
                // Each support gets its own arrays, because Support keeps the arrays it is given.
                var conditionCopy = (SupportCondition[])conditions.Clone();
                if (pos is Point3 point)
                {
                    supports.Add(FEMur.Supports.Support.AtPoint(point, conditionCopy, new double[6]));
                }
                else if (pos is int nodeId)
                {
                    supports.Add(FEMur.Supports.Support.AtNode(nodeId, conditionCopy, new double[6]));
                }
            }

            DA.SetDataList(0, supports);
        }

        protected override Bitmap Icon => Properties.Resources.Support;

        public override Guid ComponentGuid => new Guid("881B1E24-90AB-4AAB-B0E0-E9C04D268B2F");
    }
}
