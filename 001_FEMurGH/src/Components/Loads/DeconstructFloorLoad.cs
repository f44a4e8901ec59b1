/*
 * Splits a FEMur FloorLoad back into its components: surface, pressure, distribution mode,
 * direction, Local flag and load case. The surface is not stored on the load, so BuildSurface
 * rebuilds a planar Brep from the stored corner points. A failed rebuild only warns, and the other
 * outputs are still set, so the numeric data stays usable even without geometry.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using FEMur.Loads;
using FEMurGH.Params;
using FEMurGH.Extensions;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Deconstruct a FloorLoad into its components: Surface, Pressure, Mode, Direction, IsLocal, LoadCase.
    /// The surface is rebuilt from the stored panel corners, so the output can be fed back
    /// into the FloorLoad component to replay the load.
    /// </summary>
    public class DeconstructFloorLoad : GH_Component
    {
        public DeconstructFloorLoad()
          : base("Deconstruct FloorLoad (FEMur)", "DeFL",
              "Deconstruct a FloorLoad into its components",
              "FEMur", "1-5.Load")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon => Properties.Resources.DeconstructFloorLoad;

        public override Guid ComponentGuid => new Guid("5C819073-130F-4408-9B2F-7324E44AF6DD");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "FloorLoad", "FL", "FloorLoad to deconstruct", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("Surface", "S", "Floor surface rebuilt from the stored panel corners (can be fed back into FloorLoad)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Pressure[N/mm2]", "P", "Surface pressure [N/mm2]", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Mode", "M", "Distribution mode as an integer: 0 = TwoWay, 1 = OneWayX, 2 = OneWayY", GH_ParamAccess.item);
            pManager.AddVectorParameter("Direction", "D", "Load direction vector (unit direction; the magnitude comes from Pressure)", GH_ParamAccess.item);
            pManager.AddBooleanParameter("isLocal", "L", "False: Direction is in the global coordinate system. True: Direction is in the panel-local system whose Z axis is the surface normal", GH_ParamAccess.item);
            pManager.AddTextParameter("LoadCase", "LC", "Load case name", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            FEMur.Loads.Load load = null;
            // An unwired input and a null item are both rejected with the same error.
            if (!DA.GetData(0, ref load) || load == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "FloorLoad is required");
                return;
            }

            // The input type is checked with an as-cast, because Param_Load can carry any Load
            // subtype.
            FloorLoad floorLoad = load as FloorLoad;
            if (floorLoad == null)
            {
                string type = load.GetType().Name;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input is not a FloorLoad. Got: {type}");
                return;
            }

            // A null result, for example from fewer than three corners, leaves Surface as null
            // while the remaining outputs are still written below.
            Brep surface = BuildSurface(floorLoad.Corners);
            if (surface == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not rebuild a surface from the stored panel corners.");
            }

            DA.SetData(0, surface);
            DA.SetData(1, floorLoad.Pressure);
            // The mode enum is cast to its integer, which the Mode output describes as 0 = TwoWay,
            // 1 = OneWayX and 2 = OneWayY.
            DA.SetData(2, (int)floorLoad.Mode);
            DA.SetData(3, floorLoad.Direction.ToRhinoVector3d());
            DA.SetData(4, floorLoad.IsLocal);
            DA.SetData(5, floorLoad.LoadCase);
        }

        /// <summary>
        /// Rebuilds a planar surface from the FEMur panel corners.
        /// </summary>
        private static Brep BuildSurface(List<FEMur.Geometry.Point3> corners)
        {
            // At least three corners are needed to enclose an area; a null list and a two-point
            // list both return null.
            if (corners == null || corners.Count < 3) return null;

            var points = new List<Point3d>();
            foreach (var c in corners)
            {
                points.Add(c.ToRhinoPoint3d());
            }
            // Close the polyline so CreatePlanarBreps sees a full boundary
            points.Add(points[0]);

            // With four corners the polyline has five points, the last repeating the first.
            var curve = new Polyline(points).ToNurbsCurve();
            if (curve == null) return null;

            // Without an active Rhino document, for example when running headless, a fixed
            // tolerance of 0.001 is used.
            double tolerance = Rhino.RhinoDoc.ActiveDoc != null
                ? Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance
                : 0.001;

            Brep[] breps = Brep.CreatePlanarBreps(new List<Curve> { curve }, tolerance);
            if (breps == null || breps.Length == 0) return null;
            // Only the first Brep is returned, even if CreatePlanarBreps produced several from the
            // boundary.
            return breps[0];
        }
    }
}
