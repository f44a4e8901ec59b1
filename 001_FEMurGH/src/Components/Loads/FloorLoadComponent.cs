/*
 * Builds a FEMur floor load from one planar, four-cornered surface plus pressure, distribution
 * mode, direction, local-axis flag and load case name. SolveInstance reads and checks the inputs
 * in order: surface, pressure, mode, direction, then geometry. TryParseMode turns the mode integer
 * into a FloorLoadMode. TryExtractQuadrilateralCorners reduces the face's outer boundary to
 * exactly four corners and orders them so their winding agrees with the face normal. Only when
 * every check passes is a FloorLoad built and sent to the single output.
 */
using System;
using System.Collections.Generic;
using FEMur.Geometry;
using FEMur.Loads;
using FEMurGH.Extensions;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Grasshopper component that creates a FEMur FloorLoad (surface pressure)
    /// </summary>
    public class FloorLoadComponent : GH_Component
    {
        public FloorLoadComponent()
            : base("FloorLoad (FEMur)", "FloorLoad",
                "Create a FEMur floor load (surface pressure). The load is distributed to the edge beams as trapezoidal line loads when the model is assembled. Planar quadrilateral panels are supported.",
                "FEMur", "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface", "S",
                "Floor surface (planar quadrilateral surface, e.g. from FloorRegion)",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Pressure[N/mm2]", "P",
                "Surface pressure [N/mm2]. Positive value acts in the load direction",
                GH_ParamAccess.item);
            // Any integer other than 0, 1 or 2 is accepted here but rejected later in
            // SolveInstance through TryParseMode.
            pManager.AddIntegerParameter("Mode", "M",
                "Distribution mode as an integer: 0 = TwoWay (45-degree), 1 = OneWayX, 2 = OneWayY " +
                "(OneWay spans along the global X/Y axis projected onto the panel plane)",
                GH_ParamAccess.item, 0);
            // A zero-length vector passes registration but is rejected in SolveInstance when its
            // length is below 1e-12.
            pManager.AddVectorParameter("Direction", "D",
                "Load direction vector (normalized internally; the magnitude comes from Pressure). Default: global -Z",
                GH_ParamAccess.item, new Vector3d(0, 0, -1));
            pManager.AddBooleanParameter("isLocal", "L",
                "False: Direction is in the global coordinate system. " +
                "True: Direction is in the panel-local system whose Z axis is the surface normal " +
                "(X = first boundary edge direction)",
                GH_ParamAccess.item, false);
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item, "DL");

            // Inputs 0 (Surface) and 1 (Pressure) stay required; the optional ones fall back to
            // the defaults registered above.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "FloorLoad", "FL", "FEMur FloorLoad", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals start at the same defaults as the registered parameters, so an optional
            // GetData that fetches nothing leaves a sensible value.
            Brep surface = null;
            double pressure = 0;
            int modeValue = 0;
            Vector3d direction = new Vector3d(0, 0, -1);
            bool isLocal = false;
            string loadCase = "DL";

            if (!DA.GetData(0, ref surface) || surface == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Surface is required");
                return;
            }

            if (!DA.GetData(1, ref pressure))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Pressure is required");
                return;
            }

            // Return values are ignored on purpose; a failed read keeps the preset default.
            DA.GetData(2, ref modeValue);
            DA.GetData(3, ref direction);
            DA.GetData(4, ref isLocal);
            DA.GetData(5, ref loadCase);

            // The mode is checked before the direction and the geometry, so a bad mode is reported
            // even when the surface is also invalid.
            if (!TryParseMode(modeValue, out FloorLoadMode mode))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    $"Unknown mode '{modeValue}'. Use 0 = TwoWay, 1 = OneWayX, or 2 = OneWayY.");
                return;
            }

            if (direction.Length < 1e-12)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Direction vector must be non-zero.");
                return;
            }

            // 四角形パネルの検出
            double tol = RhinoDoc.ActiveDoc != null ? RhinoDoc.ActiveDoc.ModelAbsoluteTolerance : 0.001;
            // The tolerance is the active document's absolute tolerance, or 0.001 when no document
            // is open. It governs the planarity test, removal of the closing point and skipping of
            // near-duplicate corners.
            if (!TryExtractQuadrilateralCorners(surface, tol, out var corners, out string error))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                return;
            }

            // The pressure goes through unchanged; this component does not check its sign or
            // magnitude.
            var load = new FloorLoad(corners, pressure, mode, direction.ToFEMurVector3(), isLocal, loadCase);
            DA.SetData(0, load);
        }

        /// <summary>
        /// Maps 0/1/2 to TwoWay/OneWayX/OneWayY. On failure, mode is still set to TwoWay only
        /// because out parameters must be assigned, so callers must test the return value.
        /// </summary>
        private static bool TryParseMode(int value, out FloorLoadMode mode)
        {
            switch (value)
            {
                case 0:
                    mode = FloorLoadMode.TwoWay;
                    return true;
                case 1:
                    mode = FloorLoadMode.OneWayX;
                    return true;
                case 2:
                    mode = FloorLoadMode.OneWayY;
                    return true;
                default:
                    mode = FloorLoadMode.TwoWay;
                    return false;
            }
        }

        /// <summary>
        /// Rejects multi-face Breps, non-planar faces, faces without an outer loop, boundaries that
        /// are not polylines, and boundaries that do not reduce to four corners. In each case it
        /// returns false with a message in error and corners left null.
        /// </summary>
        private static bool TryExtractQuadrilateralCorners(Brep brep, double tol, out List<Point3> corners, out string error)
        {
            corners = null;
            error = null;

            if (brep.Faces.Count != 1)
            {
                error = "The Surface input must be a single face.";
                return false;
            }

            var face = brep.Faces[0];
            if (!face.IsPlanar(tol))
            {
                error = "The floor surface must be planar.";
                return false;
            }

            var loop = face.OuterLoop;
            if (loop == null)
            {
                error = "The floor surface has no outer boundary loop.";
                return false;
            }

            // TryGetPolyline fails for boundaries with curved segments, so an arc-edged panel ends
            // here.
            var curve = loop.To3dCurve();
            if (curve == null || !curve.TryGetPolyline(out var polyline))
            {
                error = "The surface boundary must be a polyline with four corners.";
                return false;
            }

            // 終点重複の除去 + 同一直線上の中間点の除去(四角形判定の安定化)
            var pts = new List<Point3d>(polyline);
            // A closed polyline repeats its start point at the end; dropping it stops the cyclic
            // prev/next lookups below from meeting a zero-length edge. A rectangle's five points
            // become four.
            if (pts.Count > 1 && pts[0].DistanceTo(pts[pts.Count - 1]) < tol)
            {
                pts.RemoveAt(pts.Count - 1);
            }

            // Walks the ring cyclically and keeps a point only when it is apart from its
            // predecessor and the direction turns there. For example, (0,0), (5,0), (10,0),
            // (10,5), (0,5) loses (5,0), because both adjacent edges point along +X, which leaves
            // four corners.
            var deduped = new List<Point3d>();
            for (int i = 0; i < pts.Count; i++)
            {
                var prev = pts[(i - 1 + pts.Count) % pts.Count];
                var curr = pts[i];
                var next = pts[(i + 1) % pts.Count];
                // The comparison uses the previous raw point, not the last kept one.
                if (curr.DistanceTo(prev) < tol) continue;
                var d1 = curr - prev;
                var d2 = next - curr;
                if (d1.Length < 1e-12 || d2.Length < 1e-12) continue;
                d1.Unitize();
                d2.Unitize();
                // For unit vectors, the cross product's length is the sine of the turn angle, so
                // 1e-4 treats turns below about 1e-4 radians as straight.
                if (Vector3d.CrossProduct(d1, d2).Length < 1e-4) continue; // 同一直線上
                deduped.Add(curr);
            }

            // Triangles, pentagons and the like fail here; the message reports how many corners
            // remained.
            if (deduped.Count != 4)
            {
                error = $"The floor surface must be a quadrilateral (found {deduped.Count} corners).";
                return false;
            }

            // 頂点の並び順をサーフェス法線の向きにそろえる
            var domainU = face.Domain(0);
            var domainV = face.Domain(1);
            // The face is planar, so the normal at the middle of the parameter domain serves for
            // the whole panel. Flipping it when OrientationIsReversed gives the Brep face's
            // outward sense rather than the underlying surface's.
            var normal = face.NormalAt(domainU.Mid, domainV.Mid);
            if (face.OrientationIsReversed) normal.Reverse();

            var e1 = deduped[1] - deduped[0];
            var e2 = deduped[2] - deduped[1];
            // The cross product of the first two edges gives the corner winding. For (0,0), (1,0),
            // (1,1), (0,1) it is +Z, so against a -Z face normal the dot product is -1 and the
            // list is reversed.
            if (Vector3d.CrossProduct(e1, e2) * normal < 0)
            {
                deduped.Reverse();
            }

            corners = new List<Point3>();
            foreach (var p in deduped)
            {
                corners.Add(p.ToFEMurPoint3());
            }

            return true;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.FloorLoad; }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID, so changing
            // it breaks existing files.
            get { return new Guid("8E2A47D1-5B93-4F06-A1C8-73D2E9B0F455"); }
        }
    }
}
