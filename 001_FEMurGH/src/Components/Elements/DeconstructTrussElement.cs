/*
 * Grasshopper component that takes one FEMur element, checks that it is a TrussElement, and splits
 * it into its ID, node IDs, axis line, material, cross-section and beta angle. SolveInstance reads
 * input 0, stops with an error on missing or non-truss input, and otherwise writes outputs 0 to 5
 * by index. Those indices must match the order in which RegisterOutputParams declares the outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FEMurGH.Extensions;
using FEMurGH.Params;
using FEMurGH.Properties;
using Grasshopper.Kernel;
using Rhino.Geometry;
using FEMur.Elements;
using FEMur.CrossSections;
using FEMur.Materials;

// ReSharper disable once CheckNamespace
namespace FEMurGH.Components.Elements;

/// <summary>
///     Deconstruct TrussElement component - extracts components from a TrussElement
/// </summary>
public class DeconstructTrussElement : GH_Component
{
    /// <summary>
    /// Registers the display name, nickname, description, the "FEMur" tab and the "1-3.Element"
    /// subcategory.
    /// </summary>
    public DeconstructTrussElement()
        : base("Deconstruct TrussElement (FEMur)", "DeTE", "Deconstruct a TrussElement into its components",
            "FEMur", "1-3.Element")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new Param_Element(), "TrussElement", "TE", "TrussElement to deconstruct",
            GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddIntegerParameter("ElementID", "EID", "Element ID", GH_ParamAccess.item);
        // List access is used because an element carries several node IDs: the i-node and the
        // j-node.
        pManager.AddIntegerParameter("NodeIDs", "NID", "Node IDs (i-node, j-node)", GH_ParamAccess.list);
        pManager.AddLineParameter("Line", "L", "Element axis line (from i-node to j-node)", GH_ParamAccess.item);
        pManager.AddParameter(new Param_Material(), "Material", "M", "Material of the element", GH_ParamAccess.item);
        pManager.AddParameter(new Param_CrossSection(), "CrossSection", "CS", "Cross-section of the element", GH_ParamAccess.item);
        // The value is passed through exactly as the element stores it, with no unit conversion in
        // this component.
        pManager.AddNumberParameter("BetaAngle[°]", "β", "Local coordinate system rotation angle (degrees)", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Get TrussElement from input
        ElementBase elementBase = null;
        // Both a failed read and a null element end the solve with an error and set no outputs.
        if (!DA.GetData(0, ref elementBase) || elementBase == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "TrussElement is required");
            return;
        }

        // Verify it's a TrussElement
        if (elementBase is not FEMur.Elements.TrussElement trussElement)
        {
            // Elements of any other type are rejected, and the message names their runtime type.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input is not a TrussElement. Got: {elementBase.GetType().Name}");
            return;
        }

        // Extract element ID
        var elementId = trussElement.Id;

        // Extract node IDs
        var nodeIds = trussElement.NodeIds ?? new List<int>();

        // Extract element line (from Points: I and J points)
        var elementLine = Line.Unset;
        // With fewer than two points the line stays Line.Unset, and any points past the first two
        // are ignored.
        if (trussElement.Points != null && trussElement.Points.Count >= 2)
        {
            var i = trussElement.Points[0];
            var j = trussElement.Points[1];
            elementLine = new Line(new Point3d(i.X, i.Y, i.Z), new Point3d(j.X, j.Y, j.Z));
        }

        // Extract material
        var material = trussElement.Material;

        // Extract cross-section
        var crossSection = trussElement.CrossSection;

        // Extract beta angle
        var betaAngle = trussElement.BetaAngle;

        // Set outputs
        DA.SetData(0, elementId);
        // A null NodeIds list is replaced above with an empty list, so this output is empty rather
        // than null.
        DA.SetDataList(1, nodeIds);
        DA.SetData(2, elementLine);
        DA.SetData(3, material);
        DA.SetData(4, crossSection);
        DA.SetData(5, betaAngle);
    }

    protected override Bitmap Icon => Resources.DeconstructTrussElement;

    /// <summary>
    /// Grasshopper identifies the component by this GUID, so changing it breaks saved definitions.
    /// </summary>
    public override Guid ComponentGuid => new Guid("C2F73AD9-1FEA-4B1C-A231-09B4FCF5B482");
}
