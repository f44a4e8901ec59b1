/*
 * Builds FEMur element loads that vary linearly along a line element and can start and end at
 * offsets from the i- and j-ends. Parallel input lists of targets, start/end load vectors,
 * start/end moment vectors and offsets are matched by index. A shorter list repeats its last item
 * up to the length of the longest list. Each target is resolved by ResolveTarget into either a
 * LineElement object or an integer element ID, and this choice picks the ElementLoad constructor.
 * Offsets are checked for sign, and for element objects also against the element length, before
 * the load is built. One Local flag and one load case name apply to every load produced.
 */
using FEMur.Elements;
using FEMur.Loads;
using FEMurGH.Extensions;
using FEMurGH.Goo;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace FEMurGH.Components.Loads
{
    public class TrapezoidalLoadOffset : GH_Component
    {
        public TrapezoidalLoadOffset()
          : base("TrapezoidalLoad (Offset) (FEMur)", "TrapLoadO", "Create FEMur trapezoidal loads with i/j-end offset distances (partial / tapered distribution)", "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Generic list access lets element objects and ID values of several types arrive mixed
            // in one list; ResolveTarget sorts them out.
            pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "LineElements or element IDs to apply the trapezoidal load. When element objects are passed, offsets are validated up front (a+b <= element length); when IDs are passed, the a+b <= length check is deferred to model assembly", GH_ParamAccess.list);
            pManager.AddVectorParameter("LoadStart[N/mm]", "qS", "Distributed load vector at start (i-end) [N/mm]", GH_ParamAccess.list);
            pManager.AddVectorParameter("LoadEnd[N/mm]", "qE", "Distributed load vector at end (j-end) [N/mm]", GH_ParamAccess.list);
            pManager.AddVectorParameter("MomentStart[N·mm/mm]", "mS", "Distributed moment vector at start (i-end) [N·mm/mm]", GH_ParamAccess.list, new Vector3d(0, 0, 0));
            pManager.AddVectorParameter("MomentEnd[N·mm/mm]", "mE", "Distributed moment vector at end (j-end) [N·mm/mm]", GH_ParamAccess.list, new Vector3d(0, 0, 0));
            pManager.AddNumberParameter("OffsetStart[mm]", "oS", "Offset distance from i-end where the load reaches its full value [mm]", GH_ParamAccess.list, 0);
            pManager.AddNumberParameter("OffsetEnd[mm]", "oE", "Offset distance from j-end where the load reaches its full value [mm]", GH_ParamAccess.list, 0);
            pManager.AddBooleanParameter("Local", "L", "True: Local coordinate system, False: Global coordinate system", GH_ParamAccess.item, true);
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item, "DL");

            // Only input 0 stays required; a missing optional list is replaced in SolveInstance by
            // a single default item.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Load(), "TrapezoidalLoads", "TL", "FEMur TrapezoidalLoads", GH_ParamAccess.list);
        }

        /// <summary>
        /// ResolveTarget returns this value: Element and Id select the ElementLoad constructor, and
        /// Invalid skips the item.
        /// </summary>
        private enum TargetKind { Element, Id, Invalid }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputElements = new List<object>();
            var qSList = new List<Vector3d>();
            var qEList = new List<Vector3d>();
            var mSList = new List<Vector3d>();
            var mEList = new List<Vector3d>();
            var oSList = new List<double>();
            var oEList = new List<double>();
            bool local = true;
            string loadCase = "DL";

            // With no targets there is nothing to load, so the component warns and produces no
            // output.
            if (!DA.GetDataList(0, inputElements) || inputElements.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No elements provided");
                return;
            }

            // A one-item zero fallback keeps every list non-empty; with an empty list, Math.Min(i,
            // Count - 1) would give -1 and the indexing below would throw.
            if (!DA.GetDataList(1, qSList) || qSList.Count == 0)
            {
                qSList.Add(Vector3d.Zero);
            }

            if (!DA.GetDataList(2, qEList) || qEList.Count == 0)
            {
                qEList.Add(Vector3d.Zero);
            }

            if (!DA.GetDataList(3, mSList) || mSList.Count == 0)
            {
                mSList.Add(Vector3d.Zero);
            }

            if (!DA.GetDataList(4, mEList) || mEList.Count == 0)
            {
                mEList.Add(Vector3d.Zero);
            }

            if (!DA.GetDataList(5, oSList) || oSList.Count == 0)
            {
                oSList.Add(0.0);
            }

            if (!DA.GetDataList(6, oEList) || oEList.Count == 0)
            {
                oEList.Add(0.0);
            }

            // The return values are ignored, so the initial true and "DL" stay in place if a value
            // can't be read.
            DA.GetData(7, ref local);
            DA.GetData(8, ref loadCase);

            var loads = new List<FEMur.Loads.ElementLoad>();

            // Example: 3 targets, 1 qS vector and 2 offsets give 3 iterations, one per target.
            int maxCount = new[] { inputElements.Count, qSList.Count, qEList.Count, mSList.Count, mEList.Count, oSList.Count, oEList.Count }.Max();

            for (int i = 0; i < maxCount; i++)
            {
                // Clamping repeats each list's last item: with qS = [a, b], iterations 1, 2 and 3
                // all use b.
                var inputItem = inputElements[Math.Min(i, inputElements.Count - 1)];
                var qS = qSList[Math.Min(i, qSList.Count - 1)].ToFEMurVector3();
                var qE = qEList[Math.Min(i, qEList.Count - 1)].ToFEMurVector3();
                var mS = mSList[Math.Min(i, mSList.Count - 1)].ToFEMurVector3();
                var mE = mEList[Math.Min(i, mEList.Count - 1)].ToFEMurVector3();
                double oS = oSList[Math.Min(i, oSList.Count - 1)];
                double oE = oEList[Math.Min(i, oEList.Count - 1)];

                // ResolveTarget has already posted its own warning for an Invalid item, so the
                // loop only skips it.
                var kind = ResolveTarget(inputItem, i, out LineElement lineElement, out int elementId);
                if (kind == TargetKind.Invalid)
                {
                    continue;
                }

                // A negative offset drops just this item; later items are still processed.
                if (oS < 0 || oE < 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input[{i}]: Offsets must be non-negative (oS={oS}, oE={oE}). Skipped.");
                    continue;
                }

                FEMur.Loads.ElementLoad elementLoad;

                if (kind == TargetKind.Element)
                {
                    // Up-front length check for actual element
                    double elementLength = lineElement.Points != null && lineElement.Points.Count >= 2
                        ? lineElement.Points[0].DistanceTo(lineElement.Points[1])
                        : 0.0;
                    // The 1e-6 tolerance absorbs rounding: with length 3000, offsets 1500 and
                    // 1500.0000005 still pass, but 1500 and 1500.01 are rejected.
                    if (elementLength > 0 && oS + oE > elementLength + 1e-6)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input[{i}]: OffsetStart + OffsetEnd ({oS + oE}) exceeds element length ({elementLength}). Skipped.");
                        continue;
                    }

                    // Check for potential discontinuity at the peak when offsets sum to length but qStart != qEnd
                    bool valuesDifferAtPeak = Math.Abs(qS.X - qE.X) > 1e-12 || Math.Abs(qS.Y - qE.Y) > 1e-12 || Math.Abs(qS.Z - qE.Z) > 1e-12;
                    // Example: with L = 3000, oS = 1000 and oE = 2000 the offsets meet at one
                    // point; qS = (0,0,-1) with qE = (0,0,-2) triggers the warning, yet the load
                    // is still built.
                    if ((elementLength > 0 && Math.Abs((oS + oE) - elementLength) < 1e-6) && valuesDifferAtPeak)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{i}]: a+b=L (triangle) with qStart != qEnd causes a discontinuity at the peak.");
                    }

                    elementLoad = new FEMur.Loads.ElementLoad(lineElement, qS, qE, mS, mE, oS, oE, local)
                    {
                        LoadCase = loadCase
                    };
                }
                else
                {
                    // ID targets get no length or peak checks here, since no geometry is at hand;
                    // elementId comes from ResolveTarget.
                    elementLoad = new FEMur.Loads.ElementLoad(elementId, qS, qE, mS, mE, oS, oE, local)
                    {
                        LoadCase = loadCase
                    };
                }

                loads.Add(elementLoad);
            }

            // Skipped items leave no gap, so an output index can differ from the input index that
            // produced it.
            DA.SetDataList(0, loads);
        }

        /// <summary>
        /// Checks run in a fixed order: wrapped LineElement, bare LineElement, other element types
        /// (rejected), then string, integer and number forms of an ID. The out values are reset
        /// first so every return path leaves them assigned, with elementId at -1 unless an ID is
        /// found.
        /// </summary>
        private TargetKind ResolveTarget(object item, int index, out LineElement lineElement, out int elementId)
        {
            lineElement = null;
            elementId = -1;

            // A GH_Element whose Value is not a LineElement fails this test and falls through to
            // the later checks.
            if (item is GH_Element gh_elem && gh_elem.Value is LineElement le)
            {
                lineElement = le;
                return TargetKind.Element;
            }
            if (item is LineElement le2)
            {
                lineElement = le2;
                return TargetKind.Element;
            }
            // Only non-line elements reach this point, because both LineElement cases returned
            // earlier.
            if (item is ElementBase otherElement)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{index}]: Element type '{otherElement.GetType().Name}' is not supported. Only LineElements can have distributed loads. Skipped.");
                return TargetKind.Invalid;
            }

            if (item is GH_String gh_str)
            {
                // The text must parse as a whole integer: "12" gives 12, while "12.0" or "abc" are
                // rejected.
                if (int.TryParse(gh_str.Value, out elementId))
                {
                    return TargetKind.Id;
                }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{index}]: String value '{gh_str.Value}' cannot be parsed as an integer element ID. Skipped.");
                return TargetKind.Invalid;
            }
            if (item is GH_Integer gh_int)
            {
                elementId = gh_int.Value;
                return TargetKind.Id;
            }
            if (item is GH_Number gh_num)
            {
                // A number counts as an ID only if it lies within 1e-10 of a whole number: 5.0
                // gives 5, and 5.5 is rejected.
                if (Math.Abs(gh_num.Value - Math.Round(gh_num.Value)) < 1e-10)
                {
                    elementId = (int)Math.Round(gh_num.Value);
                    return TargetKind.Id;
                }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{index}]: GH_Number value '{gh_num.Value}' is not an integer. Skipped.");
                return TargetKind.Invalid;
            }
            // These cases accept bare boxed values that arrive without a Grasshopper wrapper, and
            // use the same whole-number rule.
            if (item is int intVal)
            {
                elementId = intVal;
                return TargetKind.Id;
            }
            if (item is double dblVal)
            {
                if (Math.Abs(dblVal - Math.Round(dblVal)) < 1e-10)
                {
                    elementId = (int)Math.Round(dblVal);
                    return TargetKind.Id;
                }
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{index}]: Double value '{dblVal}' is not an integer. Skipped.");
                return TargetKind.Invalid;
            }

            // A null item matches none of the patterns above, so it always ends up here.
            if (item == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{index}]: Null input is skipped.");
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input[{index}]: Invalid input type '{item.GetType().Name}'. Only LineElement or integer (element ID) are accepted. Skipped.");
            }
            return TargetKind.Invalid;
        }

        protected override Bitmap Icon => Properties.Resources.TrapezpodalLoad;

        /// <summary>
        /// Saved definitions find this component by this GUID, so it must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new("C3D4E5F6-A7B8-4901-C2DE-F01234567890");
    }
}
