/*
 * Turns a list of points or node numbers into FEMur spring supports that all share one set of six
 * stiffness values. SolveInstance first sorts each raw input into either a FEMur Point3 or an
 * integer node ID and reports anything else as a warning. It then turns the two stiffness vectors
 * into six values, using ProcessStiffness to set non-positive values to zero. Each of the six
 * degrees of freedom becomes Spring or Free. Each accepted position yields one Support with its
 * own copies of those arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMur.Geometry;
using FEMur.Supports;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using FEMurGH.Params;

namespace FEMurGH.Components.Supports
{
    public class SpringSupport : GH_Component
    {
        public SpringSupport()
            : base("SpringSupport (FEMur)", "SpringSup", "Create FEMur Supports with custom spring stiffness for each DOF", "FEMur", "1-6.Support")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", "Positions or node IDs where supports are applied", GH_ParamAccess.list);
            // The zero default means that if this input is left unset, all three translational
            // degrees of freedom end up Free rather than Spring.
            pManager.AddVectorParameter("Translational [N/mm]", "T", "Translational spring stiffness (Dx, Dy, Dz) [N/mm]\n0 or negative = Free, positive = Spring", GH_ParamAccess.item, Vector3d.Zero);
            pManager.AddVectorParameter("Rotational [Nmm/rad]", "R", "Rotational spring stiffness (Rx, Ry, Rz) [Nmm/rad]\n0 or negative = Free, positive = Spring", GH_ParamAccess.item, Vector3d.Zero);

            pManager[1].Optional = true;  // Tをオプション化（デフォルト: Vector3d.Zero）
            pManager[2].Optional = true;  // Rをオプション化（デフォルト: Vector3d.Zero）
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Support(), "Supports", "Supports", "FEMur Supports with spring stiffness", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var positionOrNodeIDList = new List<object>();
            var translationalVector = Vector3d.Zero;
            var rotationalVector = Vector3d.Zero;

            // An empty list is treated the same as a failed read: no supports are output and the
            // component stops here.
            if (!DA.GetDataList(0, positionOrNodeIDList) || positionOrNodeIDList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No positions or node IDs provided");
                return;
            }

            // The return values are ignored, so a missing optional vector leaves the local at
            // Vector3d.Zero, which makes every affected degree of freedom Free.
            DA.GetData(1, ref translationalVector);
            DA.GetData(2, ref rotationalVector);

            // 入力変換
            var positions = new List<object>();
            // Each entry is tested against the known point and number types in turn, and the first
            // match wins. The positions list therefore holds only Point3 or int values.
            for (int i = 0; i < positionOrNodeIDList.Count; i++)
            {
                var value = positionOrNodeIDList[i];

                if (value == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: Null input is skipped.");
                    continue;
                }

                // Grasshopper point
                if (value is GH_Point ghPoint)
                {
                    // Rhino coordinates are copied into FEMur's own Point3 so the support model
                    // needs no Rhino types.
                    positions.Add(new Point3(ghPoint.Value.X, ghPoint.Value.Y, ghPoint.Value.Z));
                    continue;
                }

                // Rhino Point3d (C# struct, not GH_ type)
                if (value is Point3d rhinoPoint)
                {
                    positions.Add(new Point3(rhinoPoint.X, rhinoPoint.Y, rhinoPoint.Z));
                    continue;
                }

                // GH_String for node ID
                if (value is GH_String ghString)
                {
                    string strValue = ghString.Value;
                    // Only whole-number text is accepted. For example, "12" becomes node 12, while
                    // "12.5" or "A" is skipped with a warning.
                    if (int.TryParse(strValue, out int parsedId))
                    {
                        positions.Add(parsedId);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: String value '{strValue}' cannot be parsed as an integer node ID. Skipped.");
                    }
                    continue;
                }

                // GH_Integer
                if (value is GH_Integer ghInt)
                {
                    positions.Add(ghInt.Value);
                    continue;
                }

                // GH_Number - must be integer
                if (value is GH_Number ghNum)
                {
                    double numValue = ghNum.Value;
                    // A number counts as an integer if it lies within 1e-10 of its rounded value.
                    // For example, 7.0 becomes node 7 and 7.5 is skipped.
                    if (Math.Abs(numValue - Math.Round(numValue)) < 1e-10)
                    {
                        positions.Add((int)Math.Round(numValue));
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: GH_Number value '{numValue}' is not an integer. Only integer node IDs are accepted. Skipped.");
                    }
                    continue;
                }

                // C# primitive int
                if (value is int primitiveInt)
                {
                    positions.Add(primitiveInt);
                    continue;
                }

                // C# primitive double - must be integer
                if (value is double primitiveDouble)
                {
                    // This uses the same near-integer test as GH_Number, for raw doubles that
                    // arrive without a Grasshopper wrapper.
                    if (Math.Abs(primitiveDouble - Math.Round(primitiveDouble)) < 1e-10)
                    {
                        positions.Add((int)Math.Round(primitiveDouble));
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: Double value '{primitiveDouble}' is not an integer. Only integer node IDs are accepted. Skipped.");
                    }
                    continue;
                }

                var typeName = value?.GetType().Name ?? "null";
                // This covers any type not matched above, such as curves or vectors. The warning
                // names the runtime type so the user can see what was passed.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: Invalid input type '{typeName}'. Only Point3d or integer (node ID) are accepted. Skipped.");
            }

            // Every entry may be rejected even when the list was not empty. In that case no output
            // is set.
            if (positions.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid positions or node IDs found.");
                return;
            }

            // スプリング剛性の値を処理
            var stiffnessArray = new double[6];

            // Slots 0–2 hold translations and 3–5 hold rotations. Supports read the stiffness and
            // condition arrays by this index, so the two arrays must keep the same order.
            stiffnessArray[0] = ProcessStiffness(translationalVector.X);  // Dx
            stiffnessArray[1] = ProcessStiffness(translationalVector.Y);  // Dy
            stiffnessArray[2] = ProcessStiffness(translationalVector.Z);  // Dz
            stiffnessArray[3] = ProcessStiffness(rotationalVector.X);     // Rx
            stiffnessArray[4] = ProcessStiffness(rotationalVector.Y);     // Ry
            stiffnessArray[5] = ProcessStiffness(rotationalVector.Z);     // Rz

            // 各DOFの拘束状態を決定
            var conditions = new SupportCondition[6];
            // For example, T = (0, 1000, -5) gives Free, Spring, Free for Dx, Dy and Dz, with
            // stiffness values 0, 1000 and 0.
            for (int i = 0; i < 6; i++)
            {
                // 剛性が正の値なら Spring、それ以外（0や負数）は Free
                conditions[i] = stiffnessArray[i] > 0 ? SupportCondition.Spring : SupportCondition.Free;
            }

            // Supportオブジェクトを作成
            var supports = new List<FEMur.Supports.Support>(positions.Count);
            foreach (var pos in positions)
            {
                // Cloning for each position means no two supports share the same array instance,
                // even though their contents are the same.
                var condition_temp = (SupportCondition[])conditions.Clone();
                var stiffness_temp = (double[])stiffnessArray.Clone();
                
                // Points and node IDs use different factory methods, and output order follows the
                // order of the accepted inputs.
                if (pos is Point3 point)
                {
                    supports.Add(FEMur.Supports.Support.AtPoint(point, condition_temp, stiffness_temp));
                }
                else if (pos is int nodeId)
                {
                    supports.Add(FEMur.Supports.Support.AtNode(nodeId, condition_temp, stiffness_temp));
                }
            }

            DA.SetDataList(0, supports);
        }

        /// <summary>
        /// Writing the test as !(value &gt; 0) also sends NaN to 0, because NaN &gt; 0 is false. A
        /// NaN component therefore becomes Free instead of passing through as a stiffness.
        /// </summary>
        private double ProcessStiffness(double value)
        {
            // 正でない値は0（自由）として扱う
            if (!(value > 0))
            {
                return 0.0;
            }
            // 正の値はそのまま剛性値として扱う
            return value;
        }

        protected override Bitmap Icon => Properties.Resources.SpringSupport;

        /// <summary>
        /// Grasshopper uses this fixed ID to find the component again when a saved definition is
        /// loaded.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A7B3C8D4-E5F6-4A1B-9C2D-3E4F5A6B7C8D");
    }
}
