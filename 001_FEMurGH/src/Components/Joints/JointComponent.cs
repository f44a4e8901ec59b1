/*
 * Turns a list of line elements, or values that read as integer element IDs, into FEMur Joint
 * objects and releases the rotations chosen by six on/off flags. Each flag covers the Rx, Ry or Rz
 * rotation at the start or end node. JointAttributes draws two checkbox groups (i-node and j-node)
 * below the component. A click on a checkbox or a context-menu preset changes a flag and expires
 * the solution, so SolveInstance rebuilds every joint from the current flags. The flags and a list
 * of cached element IDs are stored in the document by Write and restored by Read.
 */
using FEMur.Elements;
using FEMur.Joints;
using FEMurGH.Goo;
using FEMurGH.Params;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FEMurGH.Components.Joints
{
    /// <summary>
    /// FEMur用のジョイント（回転解放）コンポーネント
    /// 各要素の始端と終端について、Rx, Ry, Rz回転を解放するかどうかを制御する
    /// </summary>
    public class JointComponent : GH_Component
    {
        // UI状態管理用のフィールド
        private bool _startRx = false;  // 始端のRx解放状態
        /// <summary>
        /// Like _startRx, each flag, when true, sets one IsFixedArray entry to false on every joint
        /// built. All six start false, so a new component outputs joints with those entries left as
        /// the Joint constructor sets them.
        /// </summary>
        private bool _startRy = false;  // 始端のRy解放状態
        private bool _startRz = false;  // 始端のRz解放状態
        private bool _endRx = false;    // 終端のRx解放状態
        private bool _endRy = false;    // 終端のRy解放状態
        private bool _endRz = false;    // 終端のRz解放状態
        /// <summary>
        /// This list is filled only by Read and saved by Write. MergeWithCache uses it to fill
        /// negative IDs position by position.
        /// </summary>
        private List<int> _cachedElementIds = new List<int>();  // 接続する要素IDのキャッシュ

        // 外部からのアクセス用プロパティ
        public bool StartRX => _startRx;
        /// <summary>
        /// These read-only properties (StartRX through EndRZ) let JointAttributes draw the checkbox
        /// states. Flags change only through the Toggle methods and the menu presets, and each of
        /// those expires the solution.
        /// </summary>
        public bool StartRY => _startRy;
        public bool StartRZ => _startRz;
        public bool EndRX => _endRx;
        public bool EndRY => _endRy;
        public bool EndRZ => _endRz;

        /// <summary>
        /// The base arguments give the display name, nickname, description, the tab "FEMur" and the
        /// panel "1-4.Joint" where the component appears.
        /// </summary>
        public JointComponent()
            : base(
                "Joint (FEMur)",
                "Joint",
                "Create FEMur Joints for element end connections with rotational release settings",
                "FEMur",
                "1-4.Joint")
        {
        }

        /// <summary>
        /// Places the component in the secondary section of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// コンポーネントのレイアウトをカスタマイズ
        /// </summary>
        public override void CreateAttributes()
        {
            // Swaps in the custom attributes so the checkbox area is laid out, drawn and
            // hit-tested. Without this the flags could be changed only through the context menu.
            m_attributes = new JointAttributes(this);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Generic list access lets one input take a mix of elements, strings, integers and
            // numbers. SolveInstance sorts out each item by its runtime type.
            pManager.AddGenericParameter(
                "Elements | ElementIDs",
                "E|ID",
                "LineElements or element IDs (BeamElement)",
                GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // List access: one joint per accepted input item, in input order, with rejected items
            // left out.
            pManager.AddParameter(
                new Param_Joint(),
                "Joints",
                "J",
                "FEMur Joints",
                GH_ParamAccess.list);
        }

        /// <summary>
        /// Builds one Joint per usable input item, either from a LineElement or from an integer
        /// element ID. It then sets the IsFixedArray entries chosen by the flags to false and names
        /// the joint from the flags. Unusable items add a warning and are skipped, so the run
        /// continues.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var elementsOrIds = new List<object>();
            // A failed read or an empty list gives a warning and sets no output.
            if (!DA.GetDataList(0, elementsOrIds) || elementsOrIds.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No elements provided");
                return;
            }

            var joints = new List<Joint>();
            // The index i is kept only so that each warning can name the input position it refers
            // to.
            for (int i = 0; i < elementsOrIds.Count; i++)
            {
                var input = elementsOrIds[i];
                Joint? joint = null;

                // GH_Element型
                if (input is GH_Element ghElement && ghElement.Value is LineElement lineElem)
                {
                    // A wrapped element is unwrapped to its LineElement. A GH_Element holding any
                    // other value fails this test and falls to the later type checks.
                    joint = new Joint(lineElem, "Custom");
                }
                // LineElement型
                else if (input is LineElement lineElement)
                {
                    joint = new Joint(lineElement, "Custom");
                }
                // ElementBase型
                else if (input is ElementBase elemBase)
                {
                    // Among non-wrapped elements, only LineElements get a joint. Other element
                    // types are reported by their type name and skipped.
                    if (elemBase is LineElement le)
                    {
                        joint = new Joint(le, "Custom");
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Element type '{elemBase.GetType().Name}' is not supported. Only LineElements (BeamElement) can have joint conditions. Skipped.");
                        continue;
                    }
                }
                // int型のID
                else
                {
                    // Every input that is not an element is read as an ID. Each branch below
                    // either builds the joint from an ID or warns and continues.
                    int elementId = -1;

                    // GH_String型
                    if (input is GH_String ghString)
                    {
                        // int.TryParse takes text such as "42" and gives 42. Text such as "4.2" or
                        // "abc" fails and the item is skipped.
                        if (int.TryParse(ghString.Value, out elementId))
                        {
                            joint = new Joint(elementId, "Custom");
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: String value '{ghString.Value}' cannot be parsed as an integer element ID. Skipped.");
                            continue;
                        }
                    }
                    // GH_Integer型
                    else if (input is GH_Integer ghInt)
                    {
                        elementId = ghInt.Value;
                        joint = new Joint(elementId, "Custom");
                    }
                    // GH_Number型
                    else if (input is GH_Number ghNum)
                    {
                        // A number counts as an ID only if it lies within 1e-10 of a whole number.
                        // For example, 3.0 becomes ID 3, while 3.5 is reported as non-integer.
                        if (Math.Abs(ghNum.Value - Math.Round(ghNum.Value)) < 1e-10)
                        {
                            elementId = (int)Math.Round(ghNum.Value);
                            joint = new Joint(elementId, "Custom");
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: GH_Number value '{ghNum.Value}' is not an integer. Skipped.");
                            continue;
                        }
                    }
                    // 生のint型
                    else if (input is int intValue)
                    {
                        elementId = intValue;
                        joint = new Joint(elementId, "Custom");
                    }
                    // 生のdouble型
                    else if (input is double doubleValue)
                    {
                        // Raw doubles use the same whole-number test as GH_Number.
                        if (Math.Abs(doubleValue - Math.Round(doubleValue)) < 1e-10)
                        {
                            elementId = (int)Math.Round(doubleValue);
                            joint = new Joint(elementId, "Custom");
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: Double value '{doubleValue}' is not an integer. Skipped.");
                            continue;
                        }
                    }
                    // nullまたはその他の型
                    else if (input == null)
                    {
                        // A null item fails every type pattern above, so it lands here and gets
                        // its own message instead of the generic invalid-type one.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Null input is skipped.");
                        continue;
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Invalid input type '{input.GetType().Name}'. Only LineElement or integer (element ID) are accepted. Skipped.");
                        // Any other type is named in the warning; the loop then moves on to the
                        // next item.
                        continue;
                    }
                }

                // ジョイント設定を適用
                if (joint != null)
                {
                    // The start flags clear indices 3, 4 and 5 and the end flags clear 9, 10 and
                    // 11. A false flag leaves its entry as the Joint constructor set it, so flags
                    // can only release and never re-fix.
                    if (_startRx) joint.IsFixedArray[3] = false;
                    if (_startRy) joint.IsFixedArray[4] = false;
                    if (_startRz) joint.IsFixedArray[5] = false;
                    if (_endRx) joint.IsFixedArray[9] = false;
                    if (_endRy) joint.IsFixedArray[10] = false;
                    if (_endRz) joint.IsFixedArray[11] = false;

                    // Update Name
                    joint.Name = GetJointName();

                    // The name replaces "Custom" and depends only on the flags, so every joint
                    // from one run carries the same name.
                    joints.Add(joint);
                }
            }

            // Skipped items leave no gaps, so an output index need not match its input index once
            // any item is rejected.
            DA.SetDataList(0, joints);
        }


        /// <summary>
        /// Fills negative entries in inputIds from _cachedElementIds at the same position. With an
        /// empty cache, or when no ID is negative, the input list itself is returned.
        /// </summary>
        private List<int> MergeWithCache(List<int> inputIds)
        {
            if (_cachedElementIds.Count == 0)
            {
                return inputIds;
            }

            // If every ID is already zero or more, there is nothing to fill and the input is
            // returned unchanged.
            if (inputIds.All(id => id >= 0))
            {
                return inputIds;
            }

            // Filling by position is done only when both lists have the same length, so index i
            // refers to the same slot in each.
            if (inputIds.Count == _cachedElementIds.Count)
            {
                var mergedIds = new List<int>();
                for (int i = 0; i < inputIds.Count; i++)
                {
                    // Example: input [5, -1, 7] with cache [5, 9, 7] gives [5, 9, 7]. A negative
                    // cached value never replaces a negative input.
                    if (inputIds[i] < 0 && _cachedElementIds[i] >= 0)
                    {
                        mergedIds.Add(_cachedElementIds[i]);
                    }
                    else
                    {
                        mergedIds.Add(inputIds[i]);
                    }
                }
                return mergedIds;
            }
            else
            {
                // When the lengths differ, positions cannot be matched, so the cache is ignored
                // with a warning and the input is returned.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Element count changed from {_cachedElementIds.Count} to {inputIds.Count}. Cache ignored.");
                return inputIds;
            }
        }

        /// <summary>
        /// Converts the mixed input list into a plain list of element IDs using the same type rules
        /// as SolveInstance, with a warning for each rejected item. Rejected items are dropped, so
        /// the result can be shorter than the input.
        /// </summary>
        private List<int> ExtractElementIds(List<object> elementsOrIds)
        {
            var elementIds = new List<int>();

            for (int i = 0; i < elementsOrIds.Count; i++)
            {
                var input = elementsOrIds[i];

                // Here null is checked first; in SolveInstance it is reached only after every type
                // test fails.
                if (input == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Null input is skipped.");
                    continue;
                }

                // GH_Element型
                if (input is GH_Element ghElement)
                {
                    // A LineElement inside the wrapper gives its own Id.
                    if (ghElement.Value is LineElement lineElement)
                    {
                        elementIds.Add(lineElement.Id);
                    }
                    else if (ghElement.Value != null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Element type '{ghElement.Value.GetType().Name}' is not supported. Only LineElements (BeamElement) can have joint conditions. Skipped.");
                    }
                }
                // LineElement型
                else if (input is LineElement lineElement)
                {
                    elementIds.Add(lineElement.Id);
                }
                // ElementBase型
                else if (input is ElementBase elemBase)
                {
                    // As in SolveInstance, only LineElements among unwrapped elements give an ID.
                    if (elemBase is LineElement le)
                        elementIds.Add(le.Id);
                    else
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Element type '{elemBase.GetType().Name}' is not supported. Only LineElements (BeamElement) can have joint conditions. Skipped.");
                }
                // int型のID
                else
                {
                    int elementId = -1;

                    // GH_String型
                    if (input is GH_String ghString)
                    {
                        // On failure TryParse sets elementId to 0, but nothing is added in that
                        // branch.
                        if (int.TryParse(ghString.Value, out elementId))
                        {
                            elementIds.Add(elementId);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: String value '{ghString.Value}' cannot be parsed as an integer element ID. Skipped.");
                        }
                    }
                    // GH_Integer型
                    else if (input is GH_Integer ghInt)
                    {
                        elementId = ghInt.Value;
                        elementIds.Add(elementId);
                    }
                    // GH_Number型
                    else if (input is GH_Number ghNum)
                    {
                        // The same 1e-10 whole-number test as in SolveInstance: 12.0 gives 12, and
                        // 12.01 gives a warning.
                        if (Math.Abs(ghNum.Value - Math.Round(ghNum.Value)) < 1e-10)
                        {
                            elementId = (int)Math.Round(ghNum.Value);
                            elementIds.Add(elementId);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: GH_Number value '{ghNum.Value}' is not an integer. Skipped.");
                        }
                    }
                    // 生のint型
                    else if (input is int intValue)
                    {
                        elementId = intValue;
                        elementIds.Add(elementId);
                    }
                    // 生のdouble型
                    else if (input is double doubleValue)
                    {
                        if (Math.Abs(doubleValue - Math.Round(doubleValue)) < 1e-10)
                        {
                            elementId = (int)Math.Round(doubleValue);
                            elementIds.Add(elementId);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: Double value '{doubleValue}' is not an integer. Skipped.");
                        }
                    }
                    // その他の型
                    else
                    {
                        // Unknown types are reported by name and add nothing to the list.
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Invalid input type '{input.GetType().Name}'. Only LineElement or integer (element ID) are accepted. Skipped.");
                    }
                }
            }

            return elementIds;
        }

        /// <summary>
        /// Builds "start-end" from the flags. All three flags at a node give "Pin", some give
        /// "Partial", none give "Rigid". Example: only _startRx set and all end flags set gives
        /// "Partial-Pin".
        /// </summary>
        private string GetJointName()
        {
            bool startAnyFree = _startRx || _startRy || _startRz;
            bool endAnyFree = _endRx || _endRy || _endRz;

            bool startAllFree = _startRx && _startRy && _startRz;
            bool endAllFree = _endRx && _endRy && _endRz;

            // 全回転解放 -> Pin, 一部解放 -> Partial, 解放なし -> Rigid
            string sStr = startAllFree ? "Pin" : (startAnyFree ? "Partial" : "Rigid");
            string eStr = endAllFree ? "Pin" : (endAnyFree ? "Partial" : "Rigid");

            return $"{sStr}-{eStr}";
        }

        // UI操作用メソッド
        public void ToggleStartRX() { _startRx = !_startRx; ExpireSolution(true); }
        /// <summary>
        /// Each Toggle flips one flag and calls ExpireSolution(true), so the joints are recomputed
        /// at once. JointAttributes calls these from mouse clicks.
        /// </summary>
        public void ToggleStartRY() { _startRy = !_startRy; ExpireSolution(true); }
        public void ToggleStartRZ() { _startRz = !_startRz; ExpireSolution(true); }
        public void ToggleEndRX() { _endRx = !_endRx; ExpireSolution(true); }
        public void ToggleEndRY() { _endRy = !_endRy; ExpireSolution(true); }
        public void ToggleEndRZ() { _endRz = !_endRz; ExpireSolution(true); }


        /// <summary>
        /// Adds four presets under the standard menu entries. Each one sets all six flags together
        /// instead of toggling one.
        /// </summary>
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Preset: Rigid-Rigid (All Fixed)", Menu_RigidRigidClicked, true);
            Menu_AppendItem(menu, "Preset: Pin-Pin (All Rotation Free)", Menu_PinPinClicked, true);
            Menu_AppendItem(menu, "Preset: Pin-Rigid", Menu_PinRigidClicked, true);
            Menu_AppendItem(menu, "Preset: Rigid-Pin", Menu_RigidPinClicked, true);
        }

        /// <summary>
        /// Rigid-Rigid clears every flag, so no IsFixedArray entry is changed and the names read
        /// "Rigid-Rigid".
        /// </summary>
        private void Menu_RigidRigidClicked(object sender, EventArgs e)
        {
            _startRx = _startRy = _startRz = false;
            _endRx = _endRy = _endRz = false;
            ExpireSolution(true);
        }

        /// <summary>
        /// Pin-Pin sets all six flags, releasing indices 3 to 5 and 9 to 11.
        /// </summary>
        private void Menu_PinPinClicked(object sender, EventArgs e)
        {
            _startRx = _startRy = _startRz = true;
            _endRx = _endRy = _endRz = true;
            ExpireSolution(true);
        }

        /// <summary>
        /// Pin-Rigid releases only the start-node rotations.
        /// </summary>
        private void Menu_PinRigidClicked(object sender, EventArgs e)
        {
            _startRx = _startRy = _startRz = true;
            _endRx = _endRy = _endRz = false;
            ExpireSolution(true);
        }

        /// <summary>
        /// Rigid-Pin releases only the end-node rotations.
        /// </summary>
        private void Menu_RigidPinClicked(object sender, EventArgs e)
        {
            _startRx = _startRy = _startRz = false;
            _endRx = _endRy = _endRz = true;
            ExpireSolution(true);
        }

        /// <summary>
        /// Saves the six flags under fixed keys, then the cache as a count plus one entry per
        /// index. The base data is written last.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("StartRX", _startRx);
            writer.SetBoolean("StartRY", _startRy);
            writer.SetBoolean("StartRZ", _startRz);
            writer.SetBoolean("EndRX", _endRx);
            writer.SetBoolean("EndRY", _endRy);
            writer.SetBoolean("EndRZ", _endRz);

            // キャッシュされたElement IDを保存
            writer.SetInt32("ElementIdCount", _cachedElementIds.Count);
            // Keys run ElementId_0 to ElementId_{count-1}. Read depends on this naming and on the
            // count stored before it.
            for (int i = 0; i < _cachedElementIds.Count; i++)
            {
                writer.SetInt32($"ElementId_{i}", _cachedElementIds[i]);
            }

            return base.Write(writer);
        }

        /// <summary>
        /// Restores the state written by Write. A flag whose key is missing keeps its current
        /// value, so a file without these keys loads with the defaults.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("StartRX")) _startRx = reader.GetBoolean("StartRX");
            if (reader.ItemExists("StartRY")) _startRy = reader.GetBoolean("StartRY");
            if (reader.ItemExists("StartRZ")) _startRz = reader.GetBoolean("StartRZ");
            if (reader.ItemExists("EndRX")) _endRx = reader.GetBoolean("EndRX");
            if (reader.ItemExists("EndRY")) _endRy = reader.GetBoolean("EndRY");
            if (reader.ItemExists("EndRZ")) _endRz = reader.GetBoolean("EndRZ");

            // キャッシュされたElement IDを読み込み
            _cachedElementIds.Clear();
            // The cache was cleared first, so a file without ElementIdCount leaves it empty
            // instead of keeping stale IDs.
            if (reader.ItemExists("ElementIdCount"))
            {
                int count = reader.GetInt32("ElementIdCount");
                for (int i = 0; i < count; i++)
                {
                    _cachedElementIds.Add(reader.GetInt32($"ElementId_{i}"));
                }
            }
            // The base Read restores the standard component data after the custom keys.
            return base.Read(reader);
        }

        /// <summary>
        /// The icon bitmap comes from the project's embedded resources.
        /// </summary>
        protected override Bitmap Icon => Properties.Resources.Joint;

        /// <summary>
        /// Grasshopper uses this Guid to identify the component in saved files. If it changes,
        /// existing documents no longer match this component.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("B8F4E9D3-5C7D-4F0B-C2E6-9D3F8B0E4C5F");
    }

    /// <summary>
    /// JointComponent専用のアトリビュートクラス
    /// UI表示のレイアウトとチェックボックスの描画・マウス入力処理を担当
    /// </summary>
    public class JointAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Layout sizes in canvas units. CHECKBOX_SIZE is the circle diameter, ITEM_WIDTH the slot
        /// each checkbox is centred in, and UI_HEIGHT the extra height added below the standard
        /// component body.
        /// </summary>
        private const float CHECKBOX_SIZE = 9f;
        private const float ITEM_WIDTH = 18f;
        private const float SPACING = 2f;
        private const float UI_HEIGHT = 50f;
        private const float MARGIN_TOP = 3f;
        private const float MARGIN_HORIZONTAL = 5f;
        private const float LABEL_HEIGHT = 12f;
        private const float CAPSULE_SPACING = 2f;
        /// <summary>
        /// Recomputed on every Layout. Rendering and hit-testing read the rectangles below, so they
        /// always follow the component's current position.
        /// </summary>
        private RectangleF uiArea; // 全体のUI領域

        /// <summary>
        /// Each capsule takes half of uiArea minus CAPSULE_SPACING, with start on the left and end
        /// on the right.
        /// </summary>
        private RectangleF startCapsuleArea; // Start Node Capsule
        private RectangleF endCapsuleArea;   // End Node Capsule

        // チェックボックスの領域
        private RectangleF startRxCheckBox;
        private RectangleF startRyCheckBox;
        private RectangleF startRzCheckBox;

        private RectangleF endRxCheckBox;
        private RectangleF endRyCheckBox;
        private RectangleF endRzCheckBox;

        // コンポーネント参照
        private JointComponent Cmp => Owner as JointComponent;

        /// <summary>
        /// Taking a JointComponent rather than any component is what lets Cmp read the flags and
        /// call the Toggle methods.
        /// </summary>
        public JointAttributes(JointComponent owner) : base(owner)
        {
        }

        /// <summary>
        /// コンポーネントのレイアウトを計算
        /// </summary>
        protected override void Layout()
        {
            // The base layout first sizes the standard body and parameters; the extra strip is
            // then added below it.
            base.Layout();

            // コンポーネントの下部にUI領域を追加
            var bounds = GH_Convert.ToRectangle(Bounds);
            // The bounds are converted to an integer Rectangle, made 50 units taller and assigned
            // back. This makes the extra strip part of the component for drawing and clicking.
            bounds.Height += (int)UI_HEIGHT;
            Bounds = bounds;

            // UI領域の計算 (下部中央寄せ / Bottom Center)
            float startY = bounds.Bottom - UI_HEIGHT + MARGIN_TOP;
            // Starts 3 units below the top of the new strip and is 45 units tall. It is inset 2
            // units on the left and is 4 units narrower, so it sits inside the body edges.
            uiArea = new RectangleF(bounds.Left + MARGIN_HORIZONTAL - 3f, startY, bounds.Width - 4f, UI_HEIGHT - 5f);

            // Split into two capsules: Start (Node i) and End (Node j)
            float halfWidth = (uiArea.Width - CAPSULE_SPACING) / 2.0f;

            // Example: a uiArea 116 wide gives halfWidth (116 - 2) / 2 = 57, so the end capsule
            // starts 59 units right of the start capsule.
            startCapsuleArea = new RectangleF(uiArea.Left, uiArea.Top, halfWidth, uiArea.Height);
            endCapsuleArea = new RectangleF(uiArea.Left + halfWidth + CAPSULE_SPACING, uiArea.Top, halfWidth, uiArea.Height);

            // Start Capsule Checkboxes
            LayoutCheckBoxes(startCapsuleArea, out startRxCheckBox, out startRyCheckBox, out startRzCheckBox);

            // End Capsule Checkboxes
            LayoutCheckBoxes(endCapsuleArea, out endRxCheckBox, out endRyCheckBox, out endRzCheckBox);
        }

        /// <summary>
        /// Centres a 58-unit group (3 × ITEM_WIDTH + 2 × SPACING) in the capsule and places the
        /// three circles in a row. The rectangles are returned through the out parameters, so one
        /// method serves both capsules.
        /// </summary>
        private void LayoutCheckBoxes(RectangleF capsule, out RectangleF rxBox, out RectangleF ryBox, out RectangleF rzBox)
        {
            // Center the group of checkboxes
            float boxSize = CHECKBOX_SIZE; // 直径 for drawing
            // Successive circles step by this 20-unit pitch rather than ITEM_WIDTH + SPACING. With
            // the 4.5 offset, the circles start 4.5, 24.5 and 44.5 units into the group, and the
            // last one ends at 53.5, inside the 58-unit width.
            float spacing = 20f;
            float totalWidth = 3 * ITEM_WIDTH + 2 * SPACING;

            float currentX = capsule.Left + (capsule.Width - totalWidth) / 2f;
            // The circle tops sit 30 units below the capsule top (12 for the label plus 18). With
            // a 9-unit diameter they end at 39, inside the 45-unit capsule.
            float centerY = capsule.Top + LABEL_HEIGHT + 18f; // Below label

            // Rx
            // Center of box at currentX + ITEM_WIDTH/2
            rxBox = new RectangleF(currentX + (ITEM_WIDTH - boxSize) / 2, centerY, boxSize, boxSize);
            currentX += spacing;

            // Ry
            ryBox = new RectangleF(currentX + (ITEM_WIDTH - boxSize) / 2, centerY, boxSize, boxSize);
            currentX += spacing;

            // Rz
            rzBox = new RectangleF(currentX + (ITEM_WIDTH - boxSize) / 2, centerY, boxSize, boxSize);
        }

        /// <summary>
        /// The base draws the standard component first, so the extra strip is painted over its
        /// background.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            // Drawing only on the Objects channel paints the strip once per redraw, on the same
            // pass as the component body.
            if (channel == GH_CanvasChannel.Objects)
            {
                RenderUI(graphics);
            }
        }

        private void RenderUI(Graphics graphics)
        {
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Start flags go to the "i-node" capsule and end flags to "j-node", matching the
            // rectangles used for clicks in RespondToMouseDown.
            RenderCapsuleArea(graphics, startCapsuleArea, "i-node", startRxCheckBox, startRyCheckBox, startRzCheckBox, Cmp.StartRX, Cmp.StartRY, Cmp.StartRZ);
            RenderCapsuleArea(graphics, endCapsuleArea, "j-node", endRxCheckBox, endRyCheckBox, endRzCheckBox, Cmp.EndRX, Cmp.EndRY, Cmp.EndRZ);

            // Restores the default smoothing so later canvas drawing is not left in anti-alias
            // mode.
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
        }

        private void RenderCapsuleArea(Graphics graphics, RectangleF area, string label, RectangleF rxBox, RectangleF ryBox, RectangleF rzBox, bool rxChecked, bool ryChecked, bool rzChecked)
        {
            // A transparent capsule with radius 2 and highlight 5 frames each half. It follows the
            // owner's selected and locked states.
            var capsule = GH_Capsule.CreateCapsule(area, GH_Palette.Transparent, 2, 5);
            capsule.Render(graphics, Selected, Owner.Locked, false);
            // The capsule is disposed right after drawing because a new one is created on every
            // render.
            capsule.Dispose();

            var font = GH_FontServer.Small;

            using (SolidBrush textBrush = new SolidBrush(Color.Black))
            {
                using StringFormat format = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };

                // Draw Capsule Label (Top)
                float labelCenterY = area.Top + 6f;
                float labelCenterX = area.Left + area.Width / 2f;
                graphics.DrawString(label, font, textBrush, labelCenterX, labelCenterY, format);

                // Draw Rx, Ry, Rz labels above checkboxes
                float axisY = area.Top + LABEL_HEIGHT + 10f;
                // The axis labels are centred over the horizontal middle of each circle. The
                // centred StringFormat makes the given point the text centre, 22 units below the
                // capsule top.
                float r1 = rxBox.X + rxBox.Width / 2f;
                float r2 = ryBox.X + ryBox.Width / 2f;
                float r3 = rzBox.X + rzBox.Width / 2f;

                graphics.DrawString("Rx", font, textBrush, r1, axisY, format);
                graphics.DrawString("Ry", font, textBrush, r2, axisY, format);
                graphics.DrawString("Rz", font, textBrush, r3, axisY, format);

                // Checkboxes
                DrawCheckBox(graphics, rxBox, rxChecked);
                DrawCheckBox(graphics, ryBox, ryChecked);
                DrawCheckBox(graphics, rzBox, rzChecked);
            }
        }

        /// <summary>
        /// Always draws a 1-unit black outline circle. When checked, a filled inner circle is added
        /// as the "released" mark.
        /// </summary>
        private void DrawCheckBox(Graphics graphics, RectangleF rect, bool isChecked)
        {
            using (Pen pen = new Pen(Color.Black, 1.0f))
            {
                graphics.DrawEllipse(pen, rect);
            }

            if (isChecked)
            {
                // Inset by 2 on each side, so a 9-unit circle gets a 5-unit filled dot.
                var innerRect = new RectangleF(rect.X + 2, rect.Y + 2, rect.Width - 4, rect.Height - 4);
                using (SolidBrush brush = new SolidBrush(Color.Black)) // Black for ON
                {
                    graphics.FillEllipse(brush, innerRect);
                }
            }
        }

        /// <summary>
        /// Only left clicks are tested. Canvas coordinates are compared with the rectangles stored
        /// by the last Layout.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // 左クリックの処理
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                var clickPoint = e.CanvasLocation;

                // The first circle containing the point is toggled. Returning Handled stops the
                // base from treating the click as a select or drag.
                if (startRxCheckBox.Contains(clickPoint)) { Cmp.ToggleStartRX(); return GH_ObjectResponse.Handled; }
                if (startRyCheckBox.Contains(clickPoint)) { Cmp.ToggleStartRY(); return GH_ObjectResponse.Handled; }
                if (startRzCheckBox.Contains(clickPoint)) { Cmp.ToggleStartRZ(); return GH_ObjectResponse.Handled; }

                if (endRxCheckBox.Contains(clickPoint)) { Cmp.ToggleEndRX(); return GH_ObjectResponse.Handled; }
                if (endRyCheckBox.Contains(clickPoint)) { Cmp.ToggleEndRY(); return GH_ObjectResponse.Handled; }
                if (endRzCheckBox.Contains(clickPoint)) { Cmp.ToggleEndRZ(); return GH_ObjectResponse.Handled; }
            }

            // Clicks outside the circles, and other buttons, fall through to the standard
            // behaviour.
            return base.RespondToMouseDown(sender, e);
        }
    }
}
