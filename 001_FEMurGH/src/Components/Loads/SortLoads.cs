/*
 * Splits one mixed list of loads into ten typed output lists, one per load category, so that
 * downstream components can wire each kind separately. Each input item is unwrapped from its goo
 * wrapper and sorted by runtime type in a single switch. Element loads are split further into
 * uniform and trapezoidal by comparing their start and end values. Null items are skipped quietly,
 * unreadable or unknown items raise a warning, and time-history excitations and damping are
 * dropped. The outputs carry the same goo wrappers that came in, not bare loads.
 */
using System;
using System.Collections.Generic;
using FEMur.Loads;
using FEMurGH.Goo;
using FEMurGH.Params;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Separate a mixed list of FEMur Loads into one list per load type.
    /// </summary>
    public class SortLoads : GH_Component
    {
        public SortLoads()
            : base(
                  "Sort Loads (FEMur)",
                  "SortL",
                  "Sort a list of Loads by type (PointLoad, ElementLoad, TrapezoidalLoad, GravityLoad, BodyForce, LoadToMass, PointDisplacement, NodalMass, SurfaceLoad, FloorLoad)",
                  "FEMur",
                  "1-5.Load") { }

        /// <summary>
        /// Secondary exposure puts the component in the second group of its ribbon panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Load(), "Loads", "L", "Mixed list of Loads", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output indices 0 to 9 follow this registration order, and the SetDataList calls at
            // the end of SolveInstance use the same numbering, so reordering outputs here means
            // reordering those calls too.
            pManager.AddParameter(new Param_Load(), "PointLoads", "PL", "PointLoad items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "ElementLoads", "EL", "ElementLoad (uniform distributed) items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "TrapezoidalLoads", "TL", "TrapezoidalLoad items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "GravityLoads", "GL", "GravityLoad (*SELFWEIGHT) items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "BodyForces", "BF", "BodyForce (*NBODYFORCE) items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "LoadToMass", "LM", "LoadToMass (*LOADTOMASS) items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "PointDisplacements", "PD", "PointDisplacement items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "NodalMasses", "NM", "NodalMass items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "SurfaceLoads", "SL", "SurfaceLoad (shell pressure) items", GH_ParamAccess.list);
            pManager.AddParameter(new Param_Load(), "FloorLoads", "FL", "FloorLoad items", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var loads = new List<IGH_Goo>();
            // With no data on the input, the component returns without setting any output.
            if (!DA.GetDataList(0, loads))
            {
                return;
            }

            // Each output has its own bucket, and each bucket holds the incoming GH_Load wrapper
            // itself rather than a new one.
            var pointLoads = new List<GH_Load>();
            var elementLoads = new List<GH_Load>();
            var trapezoidalLoads = new List<GH_Load>();
            var gravityLoads = new List<GH_Load>();
            var bodyForces = new List<GH_Load>();
            var loadToMass = new List<GH_Load>();
            var pointDisplacements = new List<GH_Load>();
            var nodalMasses = new List<GH_Load>();
            var surfaceLoads = new List<GH_Load>();
            var floorLoads = new List<GH_Load>();

            foreach (var goo in loads)
            {
                if (goo == null)
                {
                    continue;
                }
                // A goo that is not a load, or a load wrapper with a null Value, gets a warning
                // naming its runtime type and is left out of every list.
                if (goo is not GH_Load ghLoad || ghLoad.Value == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Could not read Load from input: " + goo.GetType().Name);
                    continue;
                }

                var load = ghLoad.Value;

                // A switch takes the first case whose type matches, so if one listed load type
                // derives from another, the earlier case decides where the load lands. NodalMass
                // and PointDisplacement are tested before PointLoad.
                switch (load)
                {
                    case FEMur.Loads.NodalMass:
                        nodalMasses.Add(ghLoad);
                        break;
                    case FEMur.Loads.PointDisplacement:
                        pointDisplacements.Add(ghLoad);
                        break;
                    case FEMur.Loads.PointLoad:
                        pointLoads.Add(ghLoad);
                        break;
                    case FEMur.Loads.ElementLoad eload:
                        // A trapezoidal element load (differing start/end intensity or offsets) is a separate category
                        // from a uniform element load.
                        bool isUniform = eload.OffsetStart == 0
                            && eload.OffsetEnd == 0
                            && eload.QLocalStart.EqualsWithTolerance(eload.QLocalEnd, 1e-10)
                            && eload.MLocalStart.EqualsWithTolerance(eload.MLocalEnd, 1e-10)
                            && eload.QGlobalStart.EqualsWithTolerance(eload.QGlobalEnd, 1e-10)
                            && eload.MGlobalStart.EqualsWithTolerance(eload.MGlobalEnd, 1e-10);
                        // Example: with zero offsets, QLocalStart and QLocalEnd both (0,0,-10),
                        // and the other pairs equal, the load counts as uniform. Changing
                        // QLocalEnd to (0,0,-20), or setting any non-zero offset even with equal
                        // ends, sends it to TrapezoidalLoads. Offsets are compared exactly, while
                        // the force and moment pairs are compared within 1e-10.
                        if (isUniform)
                        {
                            elementLoads.Add(ghLoad);
                        }
                        else
                        {
                            trapezoidalLoads.Add(ghLoad);
                        }
                        break;
                    case FEMur.Loads.GravityLoad:
                        gravityLoads.Add(ghLoad);
                        break;
                    case FEMur.Loads.BodyForce:
                        bodyForces.Add(ghLoad);
                        break;
                    case FEMur.Loads.LoadToMass:
                        loadToMass.Add(ghLoad);
                        break;
                    // The name is fully qualified because the SurfaceLoad component class in this
                    // namespace hides the load type of the same name.
                    case FEMur.Loads.SurfaceLoad:
                        surfaceLoads.Add(ghLoad);
                        break;
                    case FloorLoad:
                        floorLoads.Add(ghLoad);
                        break;
                    case ITimeHistoryExcitation _:
                    case Damping _:
                        // Silently ignored.
                        break;
                    // Any other load type gets a warning and appears in no output.
                    default:
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Unknown load type: " + load.GetType().Name);
                        break;
                }
            }

            // An empty bucket still sets its output, as an empty list.
            DA.SetDataList(0, pointLoads);
            DA.SetDataList(1, elementLoads);
            DA.SetDataList(2, trapezoidalLoads);
            DA.SetDataList(3, gravityLoads);
            DA.SetDataList(4, bodyForces);
            DA.SetDataList(5, loadToMass);
            DA.SetDataList(6, pointDisplacements);
            DA.SetDataList(7, nodalMasses);
            DA.SetDataList(8, surfaceLoads);
            DA.SetDataList(9, floorLoads);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.SortLoad;

        public override Guid ComponentGuid => new("F3A7B2C1-D4E5-4F6A-8B9C-0D1E2F3A4B5C");
    }
}
