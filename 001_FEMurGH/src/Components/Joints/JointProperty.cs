/*
 * Builds one beam-end joint for each accepted beam element or integer element ID, and every joint
 * gets the same stiffness arrays and name. The mixed input list is first sorted into a list of
 * line elements and int IDs; anything else raises a warning and is skipped. The four stiffness
 * vectors are clamped by ProcessStiffness and then turned into a 12-entry isFixed mask.
 * GenerateJointName reads that mask and the arrays to label both ends, and the Joint constructor
 * takes the same values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using FEMurGH.Params;
using FEMurGH.Goo;
using FEMur.Joints;
using FEMur.Elements;

namespace FEMurGH.Components.Joints
{
    /// <summary>
    /// GH component for creating FEMur Joints with custom spring stiffness.
    /// </summary>
    public class JointProperty : GH_Component
    {
        public JointProperty()
          : base("JointProperty (FEMur)", "JProperty",
              "Create FEMur Joints with custom spring stiffness for element end connections",
              "FEMur", "1-4.Joint")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Items stay as plain objects so the loop in SolveInstance can accept wrapped
            // elements, raw elements, strings and numbers in one list.
            pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "LineElements or element IDs (BeamElement)",
                GH_ParamAccess.list);
            // A zero default means rigid: ProcessStiffness keeps 0, and isFixed marks any value <=
            // 0 as fixed.
            pManager.AddVectorParameter("Start Trans [N/mm]", "ST", "Start translational spring stiffness (Dx, Dy, Dz) [N/mm] (default: rigid)",
                GH_ParamAccess.item, Rhino.Geometry.Vector3d.Zero);
            pManager.AddVectorParameter("Start Rot [Nmm/rad]", "SR", "Start rotational spring stiffness (Rx, Ry, Rz) [Nmm/rad] (default: rigid)",
                GH_ParamAccess.item, Rhino.Geometry.Vector3d.Zero);
            pManager.AddVectorParameter("End Trans [N/mm]", "ET", "End translational spring stiffness (Dx, Dy, Dz) [N/mm] (default: rigid)",
                GH_ParamAccess.item, Rhino.Geometry.Vector3d.Zero);
            pManager.AddVectorParameter("End Rot [Nmm/rad]", "ER", "End rotational spring stiffness (Rx, Ry, Rz) [Nmm/rad] (default: rigid)",
                GH_ParamAccess.item, Rhino.Geometry.Vector3d.Zero);

            // Make stiffness parameters optional
            for (int i = 1; i < pManager.ParamCount; i++)
            {
                // The loop starts at 1, so only the element list stays required.
                pManager[i].Optional = true;
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Joint(), "Joints", "J", "FEMur Joints with spring stiffness",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // 入力取得
            List<object> elements = new List<object>();
            Rhino.Geometry.Vector3d startTransStiff = Rhino.Geometry.Vector3d.Zero;
            Rhino.Geometry.Vector3d startRotStiff = Rhino.Geometry.Vector3d.Zero;
            Rhino.Geometry.Vector3d endTransStiff = Rhino.Geometry.Vector3d.Zero;
            Rhino.Geometry.Vector3d endRotStiff = Rhino.Geometry.Vector3d.Zero;

            // An empty or missing list ends the solve before any stiffness is read, and nothing is
            // output.
            if (!DA.GetDataList(0, elements) || elements.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No elements provided");
                return;
            }

            // ばね剛性入力取得（オプショナル：デフォルトは (0, 0, 0) = 剛）
            DA.GetData(1, ref startTransStiff);
            DA.GetData(2, ref startRotStiff);
            DA.GetData(3, ref endTransStiff);
            DA.GetData(4, ref endRotStiff);

            // 単要素（BeamElement）を集約
            List<object> lineElementList = new List<object>();

            // Input order is kept and duplicates are not removed, so the same ID given twice
            // yields two joints. Only LineElement or int values are ever added, which the later
            // (int) cast relies on.
            for (int i = 0; i < elements.Count; i++)
            {
                object item = elements[i];
                if (item == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: Null input is skipped.");
                    continue;
                }

                // GH_Element ラッパー
                if (item is GH_Element gh_element)
                {
                    if (gh_element.Value == null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: GH_Element has null value. Skipped.");
                        continue;
                    }
                    // Only line elements are unwrapped; any other wrapped element type is reported
                    // and dropped.
                    if (gh_element.Value is FEMur.Elements.LineElement le)
                    {
                        lineElementList.Add(le);
                        continue;
                    }
                    string otherElemType = gh_element.Value.GetType().Name;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Element type '{otherElemType}' is not supported. Only LineElements (BeamElement) can have joint conditions. Skipped.");
                    continue;
                }

                // FEMur要素 直接
                if (item is FEMur.Elements.LineElement lineElem)
                {
                    lineElementList.Add(lineElem);
                    continue;
                }

                // Element objects that are not line elements are rejected here rather than being
                // treated as IDs.
                if (item is ElementBase otherElem)
                {
                    string typeName = otherElem.GetType().Name;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Element type '{typeName}' is not supported. Only LineElements (BeamElement) can have joint conditions. Skipped.");
                    continue;
                }

                // 文字列ID（Grasshopper.Kernel.Types.GH_String）— 数値より先に判定
                if (item is Grasshopper.Kernel.Types.GH_String ghString)
                {
                    // int.TryParse allows surrounding whitespace and a sign, so " 12" becomes 12,
                    // but "12.0" fails and is skipped with a warning.
                    string value = ghString.Value;
                    if (int.TryParse(value, out int intVal))
                    {
                        lineElementList.Add(intVal);
                        continue;
                    }
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: String value '{value}' cannot be parsed as an integer element ID. Skipped.");
                    continue;
                }

                // 整数（Grasshopper.Kernel.Types.GH_Integer）
                if (item is Grasshopper.Kernel.Types.GH_Integer ghInt)
                {
                    lineElementList.Add(ghInt.Value);
                    continue;
                }

                // 数値（Grasshopper.Kernel.Types.GH_Number）— 非整数はエラー
                if (item is Grasshopper.Kernel.Types.GH_Number ghNumber)
                {
                    // The tolerance accepts floating noise only: 3.0000000000001 is within 1e-10
                    // of 3 and becomes ID 3, while 3.5 is rejected.
                    double dVal = ghNumber.Value;
                    if (Math.Abs(dVal - Math.Round(dVal)) < 1e-10)
                    {
                        lineElementList.Add((int)Math.Round(dVal));
                        continue;
                    }
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: GH_Number value '{dVal}' is not an integer. Only integer element IDs are accepted. Skipped.");
                    continue;
                }

                // プレーン整数
                if (item is int iResult)
                {
                    // An unwrapped int or double reaches these branches only when the list holds
                    // raw values rather than Grasshopper goo.
                    lineElementList.Add(iResult);
                    continue;
                }

                // プレーン double — 非整数はエラー
                if (item is double dResult)
                {
                    if (Math.Abs(dResult - Math.Round(dResult)) < 1e-10)
                    {
                        lineElementList.Add((int)Math.Round(dResult));
                        continue;
                    }
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Double value '{dResult}' is not an integer. Only integer element IDs are accepted. Skipped.");
                    continue;
                }

                // その他の型
                string typeDesc = item.GetType().Name;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Input[{i}]: Invalid input type '{typeDesc}'. Only LineElement or integer (element ID) are accepted. Skipped.");
            }

            // The list is empty here only when every input item was rejected, so the warnings
            // above explain why.
            if (lineElementList.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid elements found.");
                return;
            }

            // ばね剛性を fn (double[]) に処理: <=0 は剛, >0 はばね剛性
            double[] startTrans = new double[] {
                ProcessStiffness(startTransStiff.X),
                ProcessStiffness(startTransStiff.Y),
                ProcessStiffness(startTransStiff.Z)
            };
            // Each array keeps the X, Y, Z order of its vector. Non-positive components are
            // already 0 here, so later checks cannot see negative values.
            double[] startRot = new double[] {
                ProcessStiffness(startRotStiff.X),
                ProcessStiffness(startRotStiff.Y),
                ProcessStiffness(startRotStiff.Z)
            };
            double[] endTrans = new double[] {
                ProcessStiffness(endTransStiff.X),
                ProcessStiffness(endTransStiff.Y),
                ProcessStiffness(endTransStiff.Z)
            };
            double[] endRot = new double[] {
                ProcessStiffness(endRotStiff.X),
                ProcessStiffness(endRotStiff.Y),
                ProcessStiffness(endRotStiff.Z)
            };

            // isFixed[] を生成: <=0 は剛（true）, >0 はばね（false）
            bool[] isFixed = new bool[12];
            // The mask layout is 0-2 start translation, 3-5 start rotation, 6-8 end translation
            // and 9-11 end rotation. Example: ST = (0, 500, -1) gives startTrans {0, 500, 0} and
            // isFixed[0..2] = true, false, true.
            isFixed[0] = startTrans[0] <= 0; isFixed[1] = startTrans[1] <= 0; isFixed[2] = startTrans[2] <= 0;
            isFixed[3] = startRot[0] <= 0; isFixed[4] = startRot[1] <= 0; isFixed[5] = startRot[2] <= 0;
            isFixed[6] = endTrans[0] <= 0; isFixed[7] = endTrans[1] <= 0; isFixed[8] = endTrans[2] <= 0;
            isFixed[9] = endRot[0] <= 0; isFixed[10] = endRot[1] <= 0; isFixed[11] = endRot[2] <= 0;

            // ジョイント名を生成
            string jointName = GenerateJointName(isFixed, startTrans, startRot, endTrans, endRot);

            // FEMurのJointオブジェクトを生成
            List<FEMur.Joints.Joint> femurJoints = new List<FEMur.Joints.Joint>();
            foreach (object elemObj in lineElementList)
            {
                // One joint is made for each entry. A LineElement uses the element overload; any
                // other entry is an int ID, since nothing else was added above.
                FEMur.Joints.Joint newJoint = elemObj is FEMur.Elements.LineElement le
                    ? new FEMur.Joints.Joint(le, isFixed, startTrans, startRot, endTrans, endRot)
                    : new FEMur.Joints.Joint((int)elemObj, isFixed, startTrans, startRot, endTrans, endRot);
                // All joints from one solve share this name because they all share the same
                // stiffness inputs.
                newJoint.Name = jointName;
                femurJoints.Add(newJoint);
            }

            DA.SetDataList(0, femurJoints);
        }

        /// <summary>
        /// The test is written as !(value &gt; 0), so NaN also returns 0 and is treated as rigid,
        /// along with zero and negatives.
        /// </summary>
        private double ProcessStiffness(double value)
        {
            // 値が正でない場合は剛域（0）、それ以外はそのまま返す
            if (!(value > 0))
                return 0.0;
            return value;
        }

        /// <summary>
        /// The name has the form "&lt;start&gt;-&lt;end&gt;", for example "Rigid-Spring(2)" when
        /// only two end DOFs carry springs.
        /// </summary>
        private string GenerateJointName(bool[] isFixed, double[] startTrans, double[] startRot, double[] endTrans, double[] endRot)
        {
            string startEndStatus = GetEndStatus(isFixed, startTrans, startRot, 0);
            string endEndStatus = GetEndStatus(isFixed, endTrans, endRot, 6);

            return startEndStatus + "-" + endEndStatus;
        }

        /// <summary>
        /// The offset selects six mask entries: offset+i for translation and offset+3+i for
        /// rotation. Each DOF counts as fixed or, if its stiffness is positive, as a spring.
        /// </summary>
        private string GetEndStatus(bool[] isFixed, double[] transStiffness, double[] rotStiffness, int offset)
        {
            // offset: 0 = start, 6 = end
            int fixedCount = 0;
            int springCount = 0;

            for (int i = 0; i < 3; i++)
            {
                if (isFixed[offset + i]) fixedCount++;
                else if (transStiffness[i] > 0) springCount++;

                if (isFixed[offset + 3 + i]) fixedCount++;
                else if (rotStiffness[i] > 0) springCount++;
            }

            // The checks run in this order: all six fixed gives "Rigid", and otherwise any spring
            // gives its count. Example: start ST = (0, 500, 0) with SR zero gives 5 fixed and 1
            // spring, so "Spring(1)".
            if (fixedCount == 6) return "Rigid";
            if (springCount > 0) return $"Spring({springCount})";
            if (fixedCount == 0) return "Pin";

            return "Mixed";
        }

        protected override Bitmap Icon => Properties.Resources.JointProperty;
        public override Guid ComponentGuid => new Guid("3C8E7A5B-9D2F-4E6A-B1C3-8F7D4E2A6B9C");
    }
}
