/*
 * Exposes one FEMur BeamElement as separate Grasshopper outputs: element ID, node IDs, axis line,
 * material, cross-section and beta angle. SolveInstance reads a single element and stops with an
 * error, setting no outputs, when the input is missing, null or not a beam. Otherwise it copies
 * each property to its output slot in turn, and the only conversion it makes is turning the first
 * two element points into a Rhino line.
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
///     Deconstruct BeamElement component - extracts components from a BeamElement
/// </summary>
public class DeconstructBeamElement : GH_Component
{
    public DeconstructBeamElement()
        : base("Deconstruct BeamElement (FEMur)", "DeBE", "Deconstruct a BeamElement into its components",
            "FEMur", "1-3.Element")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.secondary;

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddParameter(new Param_Element(), "BeamElement", "BE", "BeamElement to deconstruct",
            GH_ParamAccess.item);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddIntegerParameter("ElementID", "EID", "Element ID", GH_ParamAccess.item);
        pManager.AddIntegerParameter("NodeIDs", "NID", "Node IDs (i-node, j-node)", GH_ParamAccess.list);
        pManager.AddLineParameter("Line", "L", "Element axis line (from i-node to j-node)", GH_ParamAccess.item);
        pManager.AddParameter(new Param_Material(), "Material", "M", "Material of the element", GH_ParamAccess.item);
        pManager.AddParameter(new Param_CrossSection(), "CrossSection", "CS", "Cross-section of the element", GH_ParamAccess.item);
        pManager.AddNumberParameter("BetaAngle[°]", "β", "Local coordinate system rotation angle (degrees)", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // Get BeamElement from input
        ElementBase elementBase = null;
        // A failed read and a null element give the same error, and returning here leaves every
        // output empty for this solution.
        if (!DA.GetData(0, ref elementBase) || elementBase == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "BeamElement is required");
            return;
        }

        // Verify it's a BeamElement
        if (elementBase is not FEMur.Elements.BeamElement beamElement)
        {
            // The element parameter accepts any element type, so trusses and shells can arrive
            // here. The message names the actual runtime type, for example "Got: ShellElement".
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input is not a BeamElement. Got: {elementBase.GetType().Name}");
            return;
        }

        // Extract element ID
        var elementId = beamElement.Id;

        // Extract node IDs
        var nodeIds = beamElement.NodeIds ?? new List<int>();

        // Extract element line (from Points: I and J points)
        var elementLine = Line.Unset;
        // When Points is null or has fewer than two entries, the line output stays Line.Unset.
        // When there are more than two points, only the first two are used, taken as the i and j
        // ends.
        if (beamElement.Points != null && beamElement.Points.Count >= 2)
        {
            var i = beamElement.Points[0];
            var j = beamElement.Points[1];
            // Only X, Y and Z are copied into Rhino Point3d values, which are structs, so the
            // output line does not refer back to the element's point list.
            elementLine = new Line(new Point3d(i.X, i.Y, i.Z), new Point3d(j.X, j.Y, j.Z));
        }

        // Extract material
        var material = beamElement.Material;

        // Extract cross-section
        var crossSection = beamElement.CrossSection;

        // Extract beta angle
        var betaAngle = beamElement.BetaAngle;

        // Set outputs
        DA.SetData(0, elementId);
        // A null NodeIds was swapped for an empty list above, so this output is an empty list
        // rather than null.
        DA.SetDataList(1, nodeIds);
        DA.SetData(2, elementLine);
        DA.SetData(3, material);
        DA.SetData(4, crossSection);
        // BetaAngle is passed on exactly as stored; the output is labelled in degrees and no unit
        // conversion happens here.
        DA.SetData(5, betaAngle);
    }

    protected override Bitmap Icon => Resources.Deconstruct_BeamElement;

    public override Guid ComponentGuid => new Guid("E2F3A4B5-C6D7-8E9F-0A1B-2C3D4E5F6A7B");
}
