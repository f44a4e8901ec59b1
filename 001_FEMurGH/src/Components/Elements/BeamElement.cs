/*
 * Turns a list of curves into FEMur beam (frame) elements and outputs the segment end points with
 * near-identical coordinates merged. SolveInstance splits each curve into straight segments: a
 * polyline into all of its segments, a straight curve into one line and any other curve into its
 * chord, with a warning. Segments shorter than 1e-6 are dropped, and every remaining segment
 * becomes one FEMur.Elements.BeamElement with the given material, cross section and beta angle.
 * Node and element ids stay -1 until the model is assembled. The component class shares its name
 * with the core type, so the core type is always written in full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using FEMur.Materials;
using FEMur.CrossSections;

namespace FEMurGH.Components.Elements;

/// <summary>
/// Creates beam elements (six DOFs a node, bending, torsion and shear) from lines or polylines.
/// </summary>
public class BeamElement : GH_Component
{
    public BeamElement()
        : base(
            "BeamElement (FEMur)",
            "be",
            "Convert lines or polylines to beam elements for structural analysis. Nodes at the same coordinates are shared. NodeId and ElementId are automatically assigned during Assembly. Before Assembly, they are set to -1.",
            "FEMur",
            "1-3.Element"
        ) { }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    public override Guid ComponentGuid => new Guid("07FD629A-452B-48D7-B81F-EC58557F8285");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddCurveParameter(
            "Polylines",
            "PL",
            "Polylines or lines to convert to beam elements",
            GH_ParamAccess.list
        );
        pManager.AddGenericParameter(
            "Material",
            "M",
            "Material for beams",
            GH_ParamAccess.item
        );
        pManager.AddGenericParameter(
            "CrossSection",
            "CS",
            "Cross section for beams (CrossSection_Beam)",
            GH_ParamAccess.item
        );
        pManager.AddNumberParameter(
            "BetaAngle[°]",
            "β",
            "Local coordinate system rotation angle (degrees)",
            GH_ParamAccess.item,
            0.0
        );
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(
            new Param_Element(),
            "BeamElements",
            "BE",
            "Beam elements",
            GH_ParamAccess.list
        );
        pManager.AddPointParameter(
            "Points",
            "P",
            "Endpoint points of BeamElement",
            GH_ParamAccess.list
        );
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        List<Curve> curves = new();
        Material? material = null;
        CrossSection_Beam? crossSection = null;
        double betaAngle = 0.0;

        // Each required input returns early when it has no data; the beta angle stays 0.0 when
        // unconnected.
        if (!DA.GetDataList(0, curves))
            return;
        if (!DA.GetData(1, ref material))
            return;
        if (!DA.GetData(2, ref crossSection))
            return;
        DA.GetData(3, ref betaAngle);

        // Inputs that are present but hold no object are reported instead of building elements
        // without a material or section.
        if (material == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Material is null.");
            return;
        }

        if (crossSection == null)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "CrossSection_Beam is null.");
            return;
        }

        List<Line> lines = new();
        foreach (var curve in curves)
        {
            if (curve.TryGetPolyline(out Polyline polyline))
            {
                for (int i = 0; i < polyline.SegmentCount; i++)
                {
                    lines.Add(polyline.SegmentAt(i));
                }
            }
            else if (curve.IsLinear())
            {
                lines.Add(new Line(curve.PointAtStart, curve.PointAtEnd));
            }
            else
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Non-linear curves are approximated as lines from start to end points"
                );
                lines.Add(new Line(curve.PointAtStart, curve.PointAtEnd));
            }
        }

        var beamElements = new List<FEMur.Elements.BeamElement>();
        var points = new List<GH_Point>();
        int skippedCount = 0;

        foreach (var line in lines)
        {
            if (line.Length < 1e-6)
            {
                skippedCount++;
                continue;
            }

            beamElements.Add(FEMur.Elements.BeamElement.FromPoints(
                line.From.ToFEMurPoint3(),
                line.To.ToFEMurPoint3(),
                material,
                crossSection,
                betaAngle
            ));
            points.Add(new GH_Point(line.From));
            points.Add(new GH_Point(line.To));
        }

        if (skippedCount > 0)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                $"Skipped {skippedCount} zero-length segments (< {1e-6:E3})"
            );
        }

        // A point shared by adjacent segments was added once per segment; points whose
        // coordinates round to the same multiple of 1e-6 are merged, first-seen order kept.
        const double pointTolerance = 1e-6;
        var uniquePoints = points
            .GroupBy(p => (
                Math.Round(p.Value.X / pointTolerance) * pointTolerance,
                Math.Round(p.Value.Y / pointTolerance) * pointTolerance,
                Math.Round(p.Value.Z / pointTolerance) * pointTolerance
            ))
            .Select(g => g.First())
            .ToList();

        DA.SetDataList(0, beamElements);
        DA.SetDataList(1, uniquePoints);
    }

    protected override System.Drawing.Bitmap Icon =>
        FEMurGH.Properties.Resources.BeamElement;
}
