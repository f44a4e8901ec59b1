/*
 * Turns a list of curves into FEMur truss elements and outputs the segment end points with
 * near-identical coordinates merged. The component's mode picks the element kind: plain,
 * tension-only or compression-only. SolveInstance splits each curve into straight segments, drops
 * segments shorter than 1e-6, builds one element per remaining segment and records its two end
 * points in a cache. The mode is changed from the canvas through SetMode, which expires the
 * solution so SolveInstance runs again with the new element kind. Write and Read store the mode
 * and the cached end points in the document file under per-index keys, and Read relies on the
 * count key that Write produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GH_IO.Serialization;
using FEMur.Materials;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;

namespace FEMurGH.Components.Elements;

public class TrussElement : GH_Component
{
    /// <summary>
    /// Read in SolveInstance to pick the element kind and by the attributes to draw which radio
    /// button is filled; it stays Normal unless a saved file or a click changes it.
    /// </summary>
    private TrussMode _mode = TrussMode.Normal;
    public TrussMode Mode => _mode;

    /// <summary>
    /// Called from the canvas radio buttons. ExpireSolution(true) marks the outputs stale and
    /// requests a recompute, so the new mode takes effect without touching the inputs; otherwise
    /// the outputs would keep the old element kind until some input changed.
    /// </summary>
    public void SetMode(TrussMode mode)
    {
        _mode = mode;
        ExpireSolution(true);
    }

    // Data cache for serialization (FEMur objects cannot be serialized directly)
    private List<ElementData> _cachedElementData = new();

    /// <summary>
    /// Holds the two FEMur end points of one created element. Entry i matches the i-th element of
    /// the TrussElements output, because both lists grow in the same loop step.
    /// </summary>
    private class ElementData
    {
        public Point3 Point1 { get; set; }
        public Point3 Point2 { get; set; }
    }

    public TrussElement()
        : base(
            "TrussElement (FEMur)",
            "te",
            "Convert polylines to truss elements for structural analysis. Nodes at the same coordinates are shared. NodeId and ElementId are automatically assigned during Assembly. Before Assembly, they are set to -1.",
            "FEMur",
            "1-3.Element"
        ) { }


    public override void CreateAttributes()
    {
        m_attributes = new TrussElementAttributes(this);
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    public override Guid ComponentGuid => new Guid("B1E629C8-0ED9-4A0B-9120-F8A3EBE4A371");

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddCurveParameter(
            "Polylines",
            "PL",
            "Polylines or lines to convert to truss elements",
            GH_ParamAccess.list
        );
        pManager.AddGenericParameter(
            "Material",
            "M",
            "Material for trusses",
            GH_ParamAccess.item
        );
        pManager.AddGenericParameter(
            "CrossSection",
            "CS",
            "Cross section for trusses (CrossSection_Beam)",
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
            "TrussElements",
            "TE",
            "Truss elements",
            GH_ParamAccess.list
        );
        pManager.AddPointParameter(
            "Points",
            "P",
            "Endpoint points of TrussElement",
            GH_ParamAccess.list
        );
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        List<Curve> curves = new();
        Material? material = null;
        CrossSection_Beam? crossSection = null;
        double betaAngle = 0.0;

        // Each required input returns early when it has no data, leaving the outputs empty for
        // this run; the beta angle is optional and stays 0.0 when unconnected.
        if (!DA.GetDataList(0, curves))
            return;
        if (!DA.GetData(1, ref material))
            return;
        if (!DA.GetData(2, ref crossSection))
            return;
        DA.GetData(3, ref betaAngle);

        // Catches inputs that are present but hold no object, reporting an error instead of
        // building elements with a null material or section.
        if (material == null)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Error,
                $"Material is null."
            );
            return;
        }

        if (crossSection == null)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Error,
                $"CrossSection_Beam is null."
            );
            return;
        }

        // Polyline を Line に分解
        List<Line> lines = new();
        // Order of tests: a polyline is split into all of its segments, a straight curve becomes
        // one line, and anything else is replaced by the chord from start to end. A three-vertex
        // polyline therefore yields two lines, while an arc yields one.
        foreach (var curve in curves)
        {
            if (curve.TryGetPolyline(out Polyline polyline))
            {
                // Polyline の各セグメントを Line にする
                for (int i = 0; i < polyline.SegmentCount; i++)
                {
                    lines.Add(polyline.SegmentAt(i));
                }
            }
            else if (curve.IsLinear())
            {
                // 真っ直ぐな線の場合
                lines.Add(new Line(curve.PointAtStart, curve.PointAtEnd));
            }
            else
            {
                // 曲線の場合は近似（または警告）
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    $"Non-linear curves are approximated as lines from start to end points"
                );
                lines.Add(new Line(curve.PointAtStart, curve.PointAtEnd));
            }
        }

        // Line から TrussElement を作成
        var trussElements = new List<FEMur.Elements.TrussElement>();
        var points = new List<GH_Point>();
        int skippedCount = 0;

        // Cleared before the loop so the cache reflects only the segments of this run and matches
        // what Write will store.
        _cachedElementData.Clear();

        foreach (var line in lines)
        {
            // ゼロ長さチェック
            if (line.Length < 1e-6)
            {
                skippedCount++;
                continue;
            }

            // Convert Rhino Point3d to FEMur.Geometry.Point3
            var start = line.From.ToFEMurPoint3();
            var end = line.To.ToFEMurPoint3();

            // Create appropriate TrussElement type based on Mode
            FEMur.Elements.TrussElement element = _mode switch
            {
                TrussMode.TensionOnly => TensionOnlyTrussElement.FromPoints(
                    start,
                    end,
                    material,
                    crossSection,
                    betaAngle
                ),
                TrussMode.CompressionOnly => CompressionOnlyTrussElement.FromPoints(
                    start,
                    end,
                    material,
                    crossSection,
                    betaAngle
                ),
                _ => FEMur.Elements.TrussElement.FromPoints(
                    start,
                    end,
                    material,
                    crossSection,
                    betaAngle
                ),
            };

            trussElements.Add(element);
            // Both end points are added for every element, so a point shared by adjacent segments
            // appears more than once here and is merged below.
            points.Add(new GH_Point(line.From));
            points.Add(new GH_Point(line.To));

            // Cache element data for serialization
            _cachedElementData.Add(new ElementData { Point1 = start, Point2 = end });
        }

        if (skippedCount > 0)
        {
            AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                $"Skipped {skippedCount} zero-length segments (< {1e-6:E3})"
            );
        }

        // 重複除去: 同じ座標の点は1つにまとめる（One big truss 相当）
        const double pointTolerance = 1e-6;
        // Each coordinate is snapped to the nearest multiple of 1e-6 to form the grouping key, and
        // the first point of each group is kept in first-seen order. Example: a polyline through
        // (0,0,0), (1,0,0), (1,1,0) gives the segment points (0,0,0), (1,0,0), (1,0,0), (1,1,0);
        // the two copies of (1,0,0) share a key, so three points come out.
        var uniquePoints = points
            .GroupBy(p => (
                Math.Round(p.Value.X / pointTolerance) * pointTolerance,
                Math.Round(p.Value.Y / pointTolerance) * pointTolerance,
                Math.Round(p.Value.Z / pointTolerance) * pointTolerance
            ))
            .Select(g => g.First())
            .ToList();

        DA.SetDataList(0, trussElements);
        DA.SetDataList(1, uniquePoints);
    }

    public override bool Write(GH_IWriter writer)
    {
        // The mode is stored as its integer value; the count is written first so Read knows how
        // many indexed key sets to fetch.
        writer.SetInt32("TrussMode", (int)_mode);
        writer.SetInt32("ElementDataCount", _cachedElementData.Count);
        // Keys carry the index as a suffix, for example P1X_0 through P2Z_0 for the first element,
        // six doubles per entry.
        for (int i = 0; i < _cachedElementData.Count; i++)
        {
            var data = _cachedElementData[i];
            writer.SetDouble($"P1X_{i}", data.Point1.X);
            writer.SetDouble($"P1Y_{i}", data.Point1.Y);
            writer.SetDouble($"P1Z_{i}", data.Point1.Z);
            writer.SetDouble($"P2X_{i}", data.Point2.X);
            writer.SetDouble($"P2Y_{i}", data.Point2.Y);
            writer.SetDouble($"P2Z_{i}", data.Point2.Z);
        }
        return base.Write(writer);
    }

    public override bool Read(GH_IReader reader)
    {
        // Each block is read only when its key exists, so a file without these keys keeps the
        // Normal mode and an empty cache.
        if (reader.ItemExists("TrussMode"))
        {
            _mode = (TrussMode)reader.GetInt32("TrussMode");
        }
        // Cleared before loading so entries from an earlier state of this instance are not kept
        // alongside the file's entries.
        _cachedElementData.Clear();
        if (reader.ItemExists("ElementDataCount"))
        {
            int count = reader.GetInt32("ElementDataCount");
            for (int i = 0; i < count; i++)
            {
                var data = new ElementData
                {
                    Point1 = new Point3(
                        reader.GetDouble($"P1X_{i}"),
                        reader.GetDouble($"P1Y_{i}"),
                        reader.GetDouble($"P1Z_{i}")
                    ),
                    Point2 = new Point3(
                        reader.GetDouble($"P2X_{i}"),
                        reader.GetDouble($"P2Y_{i}"),
                        reader.GetDouble($"P2Z_{i}")
                    ),
                };
                _cachedElementData.Add(data);
            }
        }
        return base.Read(reader);
    }

    protected override System.Drawing.Bitmap Icon =>
        FEMurGH.Properties.Resources.TrussElement;
}
