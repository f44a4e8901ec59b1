/*
 * Creates linearly varying distributed loads on line elements, each an ElementLoad with start and
 * end force and moment intensities, a local or global flag and one load case. Targets can be
 * element objects, either bare or wrapped in GH_Element, or element IDs given as integers,
 * integer-valued numbers or numeric strings. Non-line elements and unreadable inputs produce
 * warnings and are skipped. The five input lists are matched by longest-list matching, with a
 * shorter list repeating its last entry. The class also keeps a list of element IDs that is saved
 * to and restored from the document, along with helpers that pull IDs out of raw input and fill
 * negative IDs from that stored list by position.
 */
using System;
using System.Collections.Generic;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using FEMur.Loads;
using System.Drawing;
using Rhino.Geometry;
using FEMurGH.Extensions;
using FEMurGH.Goo;
using FEMurGH.Properties;
using FEMur.Elements;
using GH_IO.Serialization;
using System.Linq;

namespace FEMurGH.Components.Loads
{
    public class TrapezoidalLoad : GH_Component
    {
        /// <summary>
        /// Element IDs kept between sessions: Write saves them, Read restores them in order, and
        /// MergeWithCache reads them by position.
        /// </summary>
        private List<int> _cachedElementIds = new List<int>();

        public TrapezoidalLoad()
            : base("TrapezoidalLoad (FEMur)", "TrapLoad", "Create FEMur TrapezoidalLoads (linearly varying distributed loads)", "FEMur", "1-5.Load") { }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar, but existing documents that use it
        /// still load it.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "LineElements or element IDs to apply trapezoidal load", GH_ParamAccess.list);
            pManager.AddVectorParameter("LoadStart[N/mm]", "qS", "Distributed load vector at start (i-end) [N/mm]", GH_ParamAccess.list);
            pManager.AddVectorParameter("LoadEnd[N/mm]", "qE", "Distributed load vector at end (j-end) [N/mm]", GH_ParamAccess.list);
            // The moment inputs default to zero vectors, so a load made only of forces needs just
            // qS and qE.
            pManager.AddVectorParameter("MomentStart[N·mm/mm]", "mS", "Distributed moment vector at start (i-end) [N·mm/mm]", GH_ParamAccess.list, new Vector3d(0, 0, 0));
            pManager.AddVectorParameter("MomentEnd[N·mm/mm]", "mE", "Distributed moment vector at end (j-end) [N·mm/mm]", GH_ParamAccess.list, new Vector3d(0, 0, 0));
            pManager.AddBooleanParameter("Local", "L", "True: Local coordinate system, False: Global coordinate system", GH_ParamAccess.item, true);
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item, "DL");
            // The force inputs are optional as well; when unconnected they become zero vectors in
            // SolveInstance.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[6].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "TrapezoidalLoads", "TL", "FEMur TrapezoidalLoads", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var elementsOrIds = new List<object>();
            var qsInputs = new List<Vector3d>();
            var qeInputs = new List<Vector3d>();
            var msInputs = new List<Vector3d>();
            var meInputs = new List<Vector3d>();
            bool getLocal = true;
            string loadCaseInput = "DL";

            // Elements are the only required input; without them the component outputs nothing.
            if (!DA.GetDataList(0, elementsOrIds) || elementsOrIds.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No elements provided");
                return;
            }
            // Each missing or empty vector list becomes a single zero vector, so every list has at
            // least one entry and the clamped index below stays in range.
            if (!DA.GetDataList(1, qsInputs) || qsInputs.Count == 0)
                qsInputs.Add(Vector3d.Zero);
            if (!DA.GetDataList(2, qeInputs) || qeInputs.Count == 0)
                qeInputs.Add(Vector3d.Zero);
            if (!DA.GetDataList(3, msInputs) || msInputs.Count == 0)
                msInputs.Add(Vector3d.Zero);
            if (!DA.GetDataList(4, meInputs) || meInputs.Count == 0)
                meInputs.Add(Vector3d.Zero);
            // If these are unconnected they keep their defaults, true (local axes) and "DL".
            DA.GetData(5, ref getLocal);
            DA.GetData(6, ref loadCaseInput);

            var loads = new List<FEMur.Loads.ElementLoad>();

            int elementCount = elementsOrIds.Count;
            int qsCount = qsInputs.Count;
            int qeCount = qeInputs.Count;
            int msCount = msInputs.Count;
            int meCount = meInputs.Count;
            // The output count follows the longest of the five lists: 1 element with 3 qS vectors
            // gives 3 loads on that one element.
            int maxCount = Math.Max(Math.Max(elementCount, qsCount), Math.Max(qeCount, Math.Max(msCount, meCount)));

            // Only the element list versus LoadStart is checked, and only as a warning. Solving
            // continues with clamped indices, and length differences among the other lists are not
            // reported.
            if (elementCount > 1 && qsCount > 1 && elementCount != qsCount)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Element count ({elementCount}) and LoadStart count ({qsCount}) mismatch. Using longest list matching.");

            for (int i = 0; i < maxCount; i++)
            {
                // Math.Min clamps every index, so shorter lists keep repeating their last entry.
                object input = elementsOrIds[Math.Min(i, elementCount - 1)];
                Vector3d qsVector = qsInputs[Math.Min(i, qsCount - 1)];
                Vector3d qeVector = qeInputs[Math.Min(i, qeCount - 1)];
                Vector3d msVector = msInputs[Math.Min(i, msCount - 1)];
                Vector3d meVector = meInputs[Math.Min(i, meCount - 1)];
                FEMur.Geometry.Vector3 qStart = qsVector.ToFEMurVector3();
                FEMur.Geometry.Vector3 qEnd = qeVector.ToFEMurVector3();
                FEMur.Geometry.Vector3 mStart = msVector.ToFEMurVector3();
                FEMur.Geometry.Vector3 mEnd = meVector.ToFEMurVector3();

                FEMur.Loads.ElementLoad load = null;

                // 優先度順処理（値の型や実オブジェクトのキャスト優先）
                // 1. GH_Element型
                if (input is GH_Element ghElement && ghElement.Value is LineElement lineElement)
                {
                    load = new FEMur.Loads.ElementLoad(lineElement, qStart, qEnd, mStart, mEnd, getLocal);
                }
                // 2. LineElement型
                else if (input is LineElement directElement)
                {
                    load = new FEMur.Loads.ElementLoad(directElement, qStart, qEnd, mStart, mEnd, getLocal);
                }
                // 3. ElementBase型 (基底クラス対応)
                else if (input is ElementBase elementBase)
                {
                    // LineElementのみサポート（分布荷重はLineElementにしか作用できない）
                    if (elementBase is LineElement)
                    {
                        load = new FEMur.Loads.ElementLoad(elementBase, qStart, qEnd, mStart, mEnd, getLocal);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Element type '{elementBase.GetType().Name}' is not supported. Only LineElements can have distributed loads. Skipped.");
                    }
                }
                // 4. もともとの型（int/double）も念のためサポート
                else
                {
                    int elementId = -1;
                    // 文字列型ID
                    if (input is GH_String ghStr)
                    {
                        if (int.TryParse(ghStr.Value, out elementId))
                        {
                            load = new FEMur.Loads.ElementLoad(elementId, qStart, qEnd, mStart, mEnd, getLocal);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: String value '{ghStr.Value}' cannot be parsed as an integer element ID. Skipped.");
                        }
                    }
                    // 整数型ID
                    else if (input is GH_Integer ghInt)
                    {
                        elementId = ghInt.Value;
                        // The integer is used as given; zero or negative values are not rejected
                        // here.
                        load = new FEMur.Loads.ElementLoad(elementId, qStart, qEnd, mStart, mEnd, getLocal);
                    }
                    // 整数値のdouble型（Grasshopper Number対応）
                    else if (input is GH_Number ghNum)
                    {
                        // A value counts as an ID only if it lies within 1e-10 of a whole number:
                        // 5.0 gives ID 5, while 5.3 is rejected.
                        if (Math.Abs(ghNum.Value - Math.Round(ghNum.Value)) < 1e-10)
                        {
                            elementId = (int)Math.Round(ghNum.Value);
                            load = new FEMur.Loads.ElementLoad(elementId, qStart, qEnd, mStart, mEnd, getLocal);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: GH_Number value '{ghNum.Value}' is not an integer. Skipped.");
                        }
                    }
                    // 整数型
                    else if (input is int intElementId)
                    {
                        // These last two branches handle plain .NET values that arrive without a
                        // Grasshopper wrapper.
                        elementId = intElementId;
                        load = new FEMur.Loads.ElementLoad(elementId, qStart, qEnd, mStart, mEnd, getLocal);
                    }
                    // 整数値のdouble型
                    else if (input is double doubleElementId)
                    {
                        if (Math.Abs(doubleElementId - Math.Round(doubleElementId)) < 1e-10)
                        {
                            elementId = (int)Math.Round(doubleElementId);
                            load = new FEMur.Loads.ElementLoad(elementId, qStart, qEnd, mStart, mEnd, getLocal);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: Double value '{doubleElementId}' is not an integer. Skipped.");
                        }
                    }
                    // それ以外
                    else
                    {
                        // A null reaches this point because it matches none of the type patterns
                        // above.
                        if (input == null)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: Null input is skipped.");
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: Invalid input type '{input.GetType().Name}'. Only LineElement or integer (element ID) are accepted. Skipped.");
                        }
                    }
                }

                // Skipped inputs leave load null, so the output can be shorter than maxCount and
                // its positions may not line up with input indices.
                if (load != null)
                {
                    // Every load receives the same load case name.
                    load.LoadCase = loadCaseInput;
                    loads.Add(load);
                }
            }

            // ElementLoad objects are sent to the output as they are, not wrapped in GH_Load as
            // the time history components do.
            DA.SetDataList(0, loads);
        }
        /// <summary>
        /// 入力された値と、過去キャッシュされた値のマージ処理
        /// 負のIDは、要素数が一致する場合に同じ位置のキャッシュ値で補完する。
        /// </summary>
        private List<int> MergeWithCache(List<int> inputIds)
        {
            // With nothing stored, or with no negative input ID, the input list itself is
            // returned, not a copy.
            if (_cachedElementIds.Count == 0) return inputIds;
            if (inputIds.All(id => id >= 0))
                return inputIds;

            // Replacement works by position, so the counts must match. For example, input [3, -1,
            // 7] with stored [3, 5, 8] gives [3, 5, 7]. A negative stored value leaves the
            // negative input in place.
            if (inputIds.Count == _cachedElementIds.Count)
            {
                var result = new List<int>();
                for (int i = 0; i < inputIds.Count; i++)
                {
                    if (inputIds[i] < 0 && _cachedElementIds[i] >= 0)
                        result.Add(_cachedElementIds[i]);
                    else
                        result.Add(inputIds[i]);
                }
                return result;
            }
            else
            {
                // When the counts differ, the stored IDs are ignored and the input is returned
                // unchanged, negative values included.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Element count changed from {_cachedElementIds.Count} to {inputIds.Count}. Cache ignored.");
                return inputIds;
            }
        }

        /// <summary>
        /// 入力リストから要素IDのみを取り出す
        /// 対応型は以下の通り
        /// ・要素オブジェクト（LineElement）
        /// ・要素IDの直接入力（整数、整数値の数値、整数に変換できる文字列）
        /// </summary>
        private List<int> ExtractElementIds(List<object> elementsOrIds)
        {
            // IDs are collected in input order. Skipped items leave no gap, so the result can be
            // shorter than the input and its positions can shift against input indices.
            var ids = new List<int>();
            for (int i = 0; i < elementsOrIds.Count; i++)
            {
                object input = elementsOrIds[i];
                // Null is tested first here, whereas SolveInstance reaches null only in its final
                // branch; both paths give the same warning.
                if (input == null) // nullチェック
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Null input is skipped.");
                    continue;
                }

                // GH_Element型
                if (input is GH_Element ghElement)
                {
                    // A GH_Element whose Value is null is skipped without a warning, unlike other
                    // element types, which do warn.
                    if (ghElement.Value is LineElement lineElement)
                    {
                        // The element's own Id is taken as it is, with no range check.
                        ids.Add(lineElement.Id);
                    }
                    else if (ghElement.Value != null)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Element type '{ghElement.Value.GetType().Name}' is not supported. Only LineElements can have distributed loads. Skipped.");
                    }
                }
                // LineElement型
                else if (input is LineElement directElement)
                {
                    ids.Add(directElement.Id);
                }
                // ElementBase型
                else if (input is ElementBase elementBase)
                {
                    // LineElementのみサポート
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Element type '{elementBase.GetType().Name}' is not supported. Only LineElements can have distributed loads. Skipped.");
                }
                else
                {
                    // 文字列型ID
                    if (input is GH_String ghStr)
                    {
                        int strId;
                        // As in SolveInstance, only whole-number text parses; other text raises a
                        // warning and is skipped.
                        if (int.TryParse(ghStr.Value, out strId))
                        {
                            ids.Add(strId);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: String value '{ghStr.Value}' cannot be parsed as an integer element ID. Skipped.");
                        }
                    }
                    // 整数型（GH_Integer）
                    else if (input is GH_Integer ghInt)
                    {
                        ids.Add(ghInt.Value);
                    }
                    // 整数値のdouble型（GH_Number）
                    else if (input is GH_Number ghNum)
                    {
                        // This uses the same 1e-10 whole-number test as SolveInstance, so
                        // 4.99999999999 becomes 5 and 4.5 is rejected.
                        if (System.Math.Abs(ghNum.Value - System.Math.Round(ghNum.Value)) < 1e-10)
                        {
                            ids.Add((int)System.Math.Round(ghNum.Value));
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: GH_Number value '{ghNum.Value}' is not an integer. Skipped.");
                        }
                    }
                    // 整数型（C#のint）
                    else if (input is int intValue)
                    {
                        // Plain ints pass through unchanged, negatives included, and those
                        // negatives are what MergeWithCache replaces.
                        ids.Add(intValue);
                    }
                    // 整数値のdouble型（C#のdouble）
                    else if (input is double doubleValue)
                    {
                        if (System.Math.Abs(doubleValue - System.Math.Round(doubleValue)) < 1e-10)
                        {
                            ids.Add((int)System.Math.Round(doubleValue));
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                                $"Input[{i}]: Double value '{doubleValue}' is not an integer. Skipped.");
                        }
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Invalid input type '{input.GetType().Name}'. Only LineElement or integer (element ID) are accepted. Skipped.");
                    }
                }
            }
            // Duplicate IDs are kept as they appear.
            return ids;
        }
        /// <summary>
        /// The stored IDs are written as a count followed by one key per entry, ElementId_0,
        /// ElementId_1 and so on, before the base component data; Read depends on these exact key
        /// names.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Writing the count first lets Read know how many indexed keys to fetch.
            writer.SetInt32("ElementIdCount", _cachedElementIds.Count);
            for (int i = 0; i < _cachedElementIds.Count; i++)
            {
                writer.SetInt32($"ElementId_{i}", _cachedElementIds[i]);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Clearing first stops a repeated Read from adding to old entries; a document without
            // the count key leaves the list empty.
            _cachedElementIds.Clear();
            if (reader.ItemExists("ElementIdCount"))
            {
                // The keys ElementId_0 to ElementId_{count-1} are read in order, which restores
                // the positions that MergeWithCache matches against.
                int count = reader.GetInt32("ElementIdCount");
                for (int i = 0; i < count; i++)
                {
                    _cachedElementIds.Add(reader.GetInt32($"ElementId_{i}"));
                }
            }
            // base.Read restores the standard component data after the custom fields.
            return base.Read(reader);
        }

        protected override Bitmap Icon => Resources.TrapezpodalLoad;
        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-4789-A0BC-DEF123456789");
    }
}
