/*
 * Turns a list of line elements or integer element IDs and a list of distributed load vectors into
 * FEMur ElementLoad objects, each with a zero distributed moment and the chosen load case.
 * SolveInstance pairs the two lists by index. When either list holds a single item, that item is
 * repeated for every entry of the other list. Each item is sorted by its runtime type, and any
 * item that gives neither a LineElement nor a whole-number ID is skipped with a warning. A
 * per-instance list of element IDs is stored with the document by Write and restored by Read.
 * MergeWithCache and ExtractElementIds work on that list and on the same kinds of input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Loads;
using FEMurGH.Extensions;
using FEMurGH.Goo;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads;

/// <summary>
/// Grasshopper component to create FEMur ElementLoads
/// Supports distributed loads on line elements
/// </summary>
public class ElementLoad : GH_Component
{
    // Class members for element caching
    private List<int> _cachedElementIds = new();

    /// <summary>
    /// Initializes a new instance of the ElementLoad class.
    /// </summary>
    public ElementLoad()
        : base("ElementLoad (FEMur)", "ElementLoad",
            "Create FEMur ElementLoads",
            "FEMur", "1-5.Load") { }

    /// <summary>
    /// Gets the exposure level of the component in the toolbar.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.primary;

    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        // A generic list parameter, so items usually arrive wrapped as GH_Element, GH_String,
        // GH_Integer or GH_Number, which is why SolveInstance tests for those wrapper types as
        // well as raw values.
        pManager.AddGenericParameter("Elements | ElementIDs", "E|ID", "LineElements or element IDs to apply distributed load",
            GH_ParamAccess.list);
        pManager.AddVectorParameter("Load[N/mm]", "q", "Distributed load vector [N/mm]",
            GH_ParamAccess.list);
        pManager.AddBooleanParameter("Local", "L",
            "True: Local coordinate system, False: Global coordinate system",
            GH_ParamAccess.item, true);
        pManager.AddTextParameter("LoadCase", "LC", "Load case name",
            GH_ParamAccess.item, "DL");

        // With no vectors connected, SolveInstance uses one zero vector, which is then repeated
        // for every element.
        pManager[1].Optional = true;
        pManager[3].Optional = true;
    }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(new Param_Load(), "ElementLoads", "EL", "FEMur ElementLoads",
            GH_ParamAccess.list);
    }

    /// <summary>
    /// This is the main solution method for ElementLoad component.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // These defaults match the registered defaults and stay in place when a GetData call below
        // fails.
        var elementsOrIds = new List<object>();
        var loadDirections = new List<Vector3d>();
        var isLocal = true;
        var loadCase = "DL";

        // get input
        if (!DA.GetDataList(0, elementsOrIds) || elementsOrIds.Count == 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No elements provided");
            return;
        }

        // The single zero vector added here is broadcast to every element, so each element still
        // gets a load, just with zero magnitude.
        if (!DA.GetDataList(1, loadDirections) || loadDirections.Count == 0)
        {
            // Default to zero load if not provided
            loadDirections.Add(Vector3d.Zero);
        }

        // The return values are ignored; a failed read keeps isLocal true and loadCase "DL".
        DA.GetData(2, ref isLocal);
        DA.GetData(3, ref loadCase);

        // process load
        var loads = new List<FEMur.Loads.ElementLoad>();

        var elemCount = elementsOrIds.Count;
        var loadCount = loadDirections.Count;

        // Example: 3 elements with 1 load gives three loads, and 1 element with 3 loads gives
        // three loads on that element. 3 elements with 2 loads stops here with no output set.
        if (elemCount > 1 && loadCount > 1 && elemCount != loadCount)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Element count ({elemCount}) and Load count ({loadCount}) must match when both are greater than 1");
            return;
        }

        var maxCount = Math.Max(elemCount, loadCount);

        for (var i = 0; i < maxCount; i++)
        {
            // Math.Min clamps the index, so a one-item list keeps returning its only item. When
            // the counts are equal, index i is used on both lists.
            var currentElemOrId = elementsOrIds[Math.Min(i, elemCount - 1)];
            var currentLoad = loadDirections[Math.Min(i, loadCount - 1)].ToFEMurVector3();
            // Only the force part is set by this component; every load built below gets this zero
            // moment.
            var zeroMoment = new Vector3(0, 0, 0);

            // Object型に対して個別にElementLoadを作成
            FEMur.Loads.ElementLoad? femurLoad = null;

            // Case 1: GH_Element型の場合
            if (currentElemOrId is GH_Element ghElement && ghElement.Value is LineElement lineElement)
            {
                // A GH_Element whose Value is not a LineElement does not match here and falls
                // through to the type checks that follow.
                femurLoad = new FEMur.Loads.ElementLoad(lineElement, currentLoad, zeroMoment, isLocal);
            }

            // Case 2: 要素型の場合
            else if (currentElemOrId is LineElement lineEl)
            {
                femurLoad = new FEMur.Loads.ElementLoad(lineEl, currentLoad, zeroMoment, isLocal);
            }
            
            // Case 3: 抽象要素型の場合
            else if (currentElemOrId is ElementBase elBase)
            {
                if (elBase is LineElement)
                {
                    femurLoad = new FEMur.Loads.ElementLoad(elBase, currentLoad, zeroMoment, isLocal);
                }
                else
                {
                    // Any other element kind is rejected, because distributed loads are only built
                    // for line elements.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Element type '{elBase.GetType().Name}' is not supported. " +
                        "Only LineElements can have distributed loads. Skipped.");
                    continue;
                }
            }

            // Case 4: 文字型、整数型、数値型の場合
            else
            {
                int elementId = -1;
                // Sub-case 4.1: STRING型
                if (currentElemOrId is GH_String ghString)
                {
                    // int.TryParse accepts strings such as "12" or "-3", but "12.0" fails and is
                    // skipped. No range check is made on the parsed ID.
                    if (int.TryParse(ghString.Value, out elementId))
                    {
                        femurLoad = new FEMur.Loads.ElementLoad(elementId, currentLoad, zeroMoment, isLocal);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: String value '{ghString.Value}' cannot be parsed as an integer element ID. Skipped.");
                        continue;

                    }
                }

                // Sub-case 4.2: GH_Integer / GH_Numberの場合（整数変換）
                else if (currentElemOrId is GH_Integer ghInt)
                {
                    elementId = ghInt.Value;
                    femurLoad = new FEMur.Loads.ElementLoad(elementId, currentLoad, zeroMoment, isLocal);
                } else if (currentElemOrId is GH_Number ghNum)
                {
                    var doubleValue = ghNum.Value;
                    // A value within 1e-10 of a whole number is taken as an ID: 5.0 becomes 5,
                    // while 5.5 is skipped with a warning.
                    if (Math.Abs(doubleValue - Math.Round(doubleValue)) < 1e-10)
                    {
                        elementId = (int)Math.Round(doubleValue);
                        femurLoad = new FEMur.Loads.ElementLoad(elementId, currentLoad, zeroMoment, isLocal);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: GH_Number value '{doubleValue}' is not an integer. Skipped.");
                        continue;
                    }
                }

                // Sub-case 4.3: NATIVEINT型
                else if (currentElemOrId is int intValue)
                {
                    elementId = intValue;
                    femurLoad = new FEMur.Loads.ElementLoad(elementId, currentLoad, zeroMoment, isLocal);
                }

                // Sub-case 4.4: 数値の場合（整数変換チェック）
                else if (currentElemOrId is double dblValue)
                {
                    if (Math.Abs(dblValue - Math.Round(dblValue)) < 1e-10)
                    {                        
                        elementId = (int)Math.Round(dblValue);
                        femurLoad = new FEMur.Loads.ElementLoad(elementId, currentLoad, zeroMoment, isLocal);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Input[{i}]: Double value '{dblValue}' is not an integer. Skipped.");
                        continue;
                    }
                }
                else if (currentElemOrId == null)
                {
                    // The `is` patterns above are all false for null, so a null item reaches this
                    // branch.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Null input is skipped.");
                    continue;                    
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Invalid input type '{currentElemOrId.GetType().Name}'. " +
                        "Only LineElement or integer (element ID) are accepted. Skipped.");
                    continue;
                }
            }

            // Common load case assignment
            if (femurLoad != null)
            {
                // Every branch that did not continue has set femurLoad, and each load gets the
                // same load case string.
                femurLoad.LoadCase = loadCase;
                // Skipped items leave no gap, so an output index can differ from its input index
                // once any item has been skipped.
                loads.Add(femurLoad);
            }
        }

        // output
        DA.SetDataList(0, loads);
    }

    // =========================================================================
    // Element caching
    // =========================================================================

    private List<int> MergeWithCache(List<int> inputIds)
    {
        // Case 1: no cache, use input as is
        if (_cachedElementIds.Count == 0) return inputIds;

        // Case 2: all input IDs are valid
        if (inputIds.All(id => id >= 0)) return inputIds;

        // Case 3: merge invalid IDs with cache
        if (inputIds.Count == _cachedElementIds.Count)
        {
            // Positional merge: a negative input ID is replaced by the cached ID at the same
            // index, if that cached ID is non-negative. Example: input [5,-1,7] with cache [2,3,4]
            // gives [5,3,7]; input [-1] with cache [-1] stays [-1].
            var result = new List<int>();
            for (var i = 0; i < inputIds.Count; i++)
            {
                result.Add(inputIds[i] < 0 && _cachedElementIds[i] >= 0
                    ? _cachedElementIds[i]
                    : inputIds[i]);
            }

            return result;
        }

        // Case 4: ignore cache if the element count changed
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
            $"Element count changed from {_cachedElementIds.Count} to {inputIds.Count}. Cache ignored.");
        // The lists can only be paired by position when their lengths agree, so with any other
        // length the input is returned unchanged.
        return inputIds;
    }

    /// <summary>
    /// Helper method to extract element IDs from elements or integer IDs
    /// </summary>
    private List<int> ExtractElementIds(List<object> elementsOrIds)
    {
        // Follows the same type order as SolveInstance but collects only IDs. Skipped items are
        // dropped, so the result can be shorter than the input, which changes how MergeWithCache
        // pairs it with the cache.
        var ids = new List<int>();

        for (var i = 0; i < elementsOrIds.Count; i++)
        {
            var item = elementsOrIds[i];

            if (item == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Input[{i}]: Null input is skipped.");
                continue;
            }

            // Handle GH_Element type first
            if (item is GH_Element ghElement)
            {
                // Only the element's Id is read, so the element itself is not kept.
                if (ghElement.Value is LineElement lineElement)
                {
                    ids.Add(lineElement.Id);
                }
                else if (ghElement.Value != null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Element type '{ghElement.Value.GetType().Name}' is not supported. " +
                        "Only LineElements can have distributed loads. Skipped.");
                }
                // A wrapper whose Value is null is skipped here without a warning, unlike the
                // other skipped cases.
                continue;
            }

            // Handle direct LineElement type
            if (item is LineElement lineEl)
            {
                ids.Add(lineEl.Id);
                continue;
            }

            // Handle base element types
            if (item is ElementBase elBase)
            {
                // Line elements were taken by the check above, so any ElementBase reaching here is
                // a different element kind.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"Input[{i}]: Element type '{elBase.GetType().Name}' is not supported. " +
                    "Only LineElements can have distributed loads. Skipped.");
                continue;
            }

            // Handle string input
            if (item is GH_String ghString)
            {
                // As in SolveInstance, only plain integer text parses; decimal text is reported
                // and skipped.
                if (int.TryParse(ghString.Value, out int parsedId))
                {
                    ids.Add(parsedId);
                    continue;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: String value '{ghString.Value}' cannot be parsed as an integer element ID. Skipped.");
                    continue;
                }
            }

            // Handle GH_Integer input
            if (item is GH_Integer ghInt)
            {
                ids.Add(ghInt.Value);
                continue;
            }

            // Handle GH_Number input (with integer check)
            if (item is GH_Number ghNum)
            {
                var doubleValue = ghNum.Value;
                // Uses the same 1e-10 whole-number tolerance as SolveInstance, so both paths
                // accept and reject the same numbers.
                if (Math.Abs(doubleValue - Math.Round(doubleValue)) < 1e-10)
                {
                    ids.Add((int)Math.Round(doubleValue));
                    continue;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: GH_Number value '{doubleValue}' is not an integer. Skipped.");
                    continue;
                }
            }

            // Handle native int input
            if (item is int intValue)
            {
                ids.Add(intValue);
                continue;
            }

            // Handle double input (with integer check)
            if (item is double dblValue)
            {
                if (Math.Abs(dblValue - Math.Round(dblValue)) < 1e-10)
                {
                    ids.Add((int)Math.Round(dblValue));
                    continue;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}]: Double value '{dblValue}' is not an integer. Skipped.");
                    continue;
                }
            }

            // Unsupported type - skip and report
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                $"Input[{i}]: Invalid input type '{item.GetType().Name}'. " +
                "Only LineElement or integer (element ID) are accepted. Skipped.");
        }

        return ids;
    }

    /// <summary>
    /// Serializes the component's internal state.
    /// </summary>
    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        // The count is written first so that Read knows how many ElementId_i keys to fetch. The
        // keys must keep exactly these names for saved documents to load back.
        writer.SetInt32("ElementIdCount", _cachedElementIds.Count);
        for (var i = 0; i < _cachedElementIds.Count; i++)
        {
            writer.SetInt32($"ElementId_{i}", _cachedElementIds[i]);
        }

        // Calling the base last saves the component's standard state alongside the cached IDs.
        return base.Write(writer);
    }

    /// <summary>
    /// Deserializes the component's internal state.
    /// </summary>
    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // Clearing first stops a repeated read from appending to IDs already held.
        _cachedElementIds.Clear();

        // A document without the count key leaves the cache empty, and MergeWithCache then returns
        // its input as is.
        if (reader.ItemExists("ElementIdCount"))
        {
            var count = reader.GetInt32("ElementIdCount");
            for (var i = 0; i < count; i++)
            {
                _cachedElementIds.Add(reader.GetInt32($"ElementId_{i}"));
            }
        }

        // The base read restores the component's standard state after the cached IDs.
        return base.Read(reader);
    }

    /// <summary>
    /// Provides an Icon for the component.
    /// </summary>
    protected override System.Drawing.Bitmap Icon =>
        Properties.Resources.ElementLoad;

    /// <summary>
    /// Gets the unique ID for this component.
    /// </summary>
    public override Guid ComponentGuid => new Guid("F8C2D4E6-A1B3-4C5D-9E7F-2A3B4C5D6E7F");
}
