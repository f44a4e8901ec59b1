/*
 * Turns a network of beam elements or curves into planar surfaces, one set per enclosed region,
 * for use as FloorLoad input. Inputs are converted to Rhino curves by ToCurve; unusable items are
 * skipped with a warning. The curves must lie in one fitted plane within tolerance. They are
 * projected onto that plane and split into bounded regions by Curve.CreateBooleanRegions. Each
 * region yields its boundary curves and the planar Breps built from them.
 */
using System;
using System.Collections.Generic;
using FEMur.Elements;
using FEMurGH.Extensions;
using FEMurGH.Goo;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Grasshopper component that extracts enclosed floor regions (surfaces)
    /// from a network of beam lines
    /// </summary>
    public class FloorRegion : GH_Component
    {
        public FloorRegion()
            : base("FloorRegion (FEMur)", "FloorRegion",
                "Extract enclosed floor regions (surfaces) from a network of beam elements or lines. Use the output surfaces as FloorLoad input.",
                "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // List access: each item is converted separately by ToCurve, and items it cannot
            // convert are warned about and dropped.
            pManager.AddGenericParameter("Elements", "E",
                "Beam elements or lines/curves that form the floor boundary network",
                GH_ParamAccess.list);
            // A missing, zero or negative value keeps the document tolerance (0.001 when no
            // document is open).
            pManager.AddNumberParameter("Tolerance", "T",
                "Tolerance for coplanarity check and region extraction. Default: document absolute tolerance",
                GH_ParamAccess.item);

            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Surfaces", "S", "Extracted floor region surfaces", GH_ParamAccess.list);
            pManager.AddCurveParameter("Boundaries", "B",
                "Boundary curves of each region (for inspection and labeling)", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var inputs = new List<object>();
            if (!DA.GetDataList(0, inputs) || inputs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Elements are required");
                return;
            }

            double tol = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            double inputTol = 0;
            if (DA.GetData(1, ref inputTol) && inputTol > 0)
            {
                tol = inputTol;
            }

            // 入力を曲線へ変換
            var curves = new List<Curve>();
            // The index in the warning is the item's position in the input list, so the user can
            // find the bad item.
            for (int i = 0; i < inputs.Count; i++)
            {
                var curve = ToCurve(inputs[i]);
                if (curve == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        $"Input[{i}] is not a beam element or line/curve and was ignored.");
                    continue;
                }
                curves.Add(curve);
            }

            // The count is taken after unusable inputs were skipped, so four inputs with two bad
            // ones still fail here.
            if (curves.Count < 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "At least 3 curves are required to form a closed region.");
                return;
            }

            // 共平面性の確認: 曲線の端点と中点から平面へのあてはめを行い、最大偏差がトレランスを超えないか
            var sample = new List<Point3d>();
            foreach (var c in curves)
            {
                sample.Add(c.PointAtStart);
                sample.Add(c.PointAtEnd);
                sample.Add(c.PointAt(c.Domain.Mid));
            }

            // Any fit result other than Success stops the component with an error.
            if (Plane.FitPlaneToPoints(sample, out Plane plane) != PlaneFitResult.Success)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Cannot fit a plane to the input curves.");
                return;
            }

            double maxDist = 0;
            foreach (var p in sample)
            {
                double d = Math.Abs(plane.DistanceTo(p));
                if (d > maxDist) maxDist = d;
            }

            // The largest absolute point-to-plane distance is compared with the tolerance; for
            // example, 0.0005 against 0.001 passes.
            if (maxDist > tol)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Input curves are not coplanar: the maximum deviation from the fitted plane ({maxDist:F6}) " +
                    $"exceeds the tolerance ({tol:F6}).");
                return;
            }

            // 閉領域の抽出
            var projected = new List<Curve>();
            foreach (var c in curves)
            {
                // Projection removes the small out-of-plane offsets allowed above, so region
                // finding works on exactly coplanar curves. A curve whose projection returns null
                // is left out.
                var pc = Curve.ProjectToPlane(c, plane);
                if (pc != null) projected.Add(pc);
            }

            var surfaces = new List<Brep>();
            var boundaries = new List<Curve>();

            // combineRegions is false, so two bays sharing a beam stay two regions instead of
            // merging. The regions object is disposed when the using block ends.
            using (var regions = Curve.CreateBooleanRegions(projected, plane, false, tol))
            {
                if (regions == null || regions.RegionCount == 0)
                {
                    // No regions is only a warning, and both outputs are left unset.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No closed regions were found in the input network.");
                    return;
                }

                for (int i = 0; i < regions.RegionCount; i++)
                {
                    // A region can have more than one boundary curve, for example an outer loop
                    // plus a hole.
                    var regionCurves = regions.RegionCurves(i);
                    if (regionCurves == null || regionCurves.Length == 0) continue;

                    foreach (var bc in regionCurves)
                    {
                        // Copies are stored because the region curves belong to the regions object
                        // that is disposed after the loop.
                        var dup = bc.DuplicateCurve();
                        if (dup != null) boundaries.Add(dup);
                    }

                    // All of a region's curves go in together, so holes are cut. The call can
                    // return several Breps, so the number of surfaces need not equal the number of
                    // regions or boundaries.
                    var srfs = Brep.CreatePlanarBreps(regionCurves, tol);
                    if (srfs != null)
                    {
                        surfaces.AddRange(srfs);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                            $"Region {i} could not be converted to a planar surface.");
                    }
                }
            }

            DA.SetDataList(0, surfaces);
            DA.SetDataList(1, boundaries);
        }

        /// <summary>
        /// Tries each accepted input form in turn and returns a new curve, or null when none
        /// matches. For LineElement, only the first two Points are used, and elements with fewer
        /// than two points fall through to null.
        /// </summary>
        private static Curve ToCurve(object input)
        {
            if (input is GH_Element ghElement && ghElement.Value is LineElement element)
            {
                if (element.Points != null && element.Points.Count >= 2)
                {
                    return new LineCurve(element.Points[0].ToRhinoPoint3d(), element.Points[1].ToRhinoPoint3d());
                }
            }

            if (input is LineElement rawElement)
            {
                if (rawElement.Points != null && rawElement.Points.Count >= 2)
                {
                    return new LineCurve(rawElement.Points[0].ToRhinoPoint3d(), rawElement.Points[1].ToRhinoPoint3d());
                }
            }

            // A GH_Curve holding null fails this test and, matching nothing below, yields null.
            if (input is GH_Curve ghCurve && ghCurve.Value != null)
            {
                return ghCurve.Value.DuplicateCurve();
            }

            if (input is GH_Line ghLine)
            {
                return new LineCurve(ghLine.Value);
            }

            if (input is Curve curve)
            {
                return curve.DuplicateCurve();
            }

            if (input is Line line)
            {
                return new LineCurve(line);
            }

            return null;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.FloorRegion; }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("D64B91E7-0C2A-4E8F-B9D3-51A6C87F20E9"); }
        }
    }
}
