/*
 * Splits a mixed list of FEMur elements into three lists by runtime type: beams, trusses and
 * shells. SolveInstance makes one pass over the input. Each element is tested against BeamElement,
 * then TrussElement, then ShellElement, and goes into the list of the first type it matches.
 * Within each output the input order is kept. Elements of any other type are dropped without a
 * warning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMurGH.Params;
using FEMurGH.Properties;
using Grasshopper.Kernel;
using FEMur.Elements;

// ReSharper disable once CheckNamespace
namespace FEMurGH.Components.Elements;

/// <summary>
///     Sorts a list of elements by type into BeamElements, TrussElements and ShellElements
/// </summary>
public class SortElement : GH_Component
{
    public SortElement()
        : base("SortElement (FEMur)", "SortE", "Sort elements by type into BeamElements, TrussElements and ShellElements",
            "FEMur", "1-3.Element")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new Param_Element(), "Elements", "E", "Mixed elements to sort by type",
            GH_ParamAccess.list);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(new Param_Element(), "BeamElements", "BE", "Beam elements", GH_ParamAccess.list);
        pManager.AddParameter(new Param_Element(), "TrussElements", "TE", "Truss elements", GH_ParamAccess.list);
        pManager.AddParameter(new Param_Element(), "ShellElements", "SE", "Shell elements", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Get elements from input
        var inputElements = new List<ElementBase>();
        // When the element list cannot be read, the component reports an error and sets no
        // outputs.
        if (!DA.GetDataList(0, inputElements))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Elements are required");
            return;
        }

        var beamElements = new List<FEMur.Elements.BeamElement>();
        var trussElements = new List<FEMur.Elements.TrussElement>();
        var shellElements = new List<FEMur.Elements.ShellElement>();

        foreach (var element in inputElements)
        {
            // The checks run in order, so an element matching more than one pattern goes only to
            // the first matching list and is never duplicated.
            if (element is FEMur.Elements.BeamElement beamElement)
            {
                beamElements.Add(beamElement);
            }
            else if (element is FEMur.Elements.TrussElement trussElement)
            {
                trussElements.Add(trussElement);
            }
            else if (element is FEMur.Elements.ShellElement shellElement)
            {
                // An element that matches none of the three types, including a null entry, falls
                // through here and appears in no output.
                shellElements.Add(shellElement);
            }
        }

        // Set outputs
        DA.SetDataList(0, beamElements);
        DA.SetDataList(1, trussElements);
        // Every output is set even when its list is empty, so all three sockets always carry a
        // list after a successful read.
        DA.SetDataList(2, shellElements);
    }

    protected override Bitmap Icon => Resources.SortElement;

    public override Guid ComponentGuid => new Guid("D3A84BE0-2AFB-4C2D-B342-1AC5D0A6C593");
}
