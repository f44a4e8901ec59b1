/*
 * Builds FEMur NodalMass objects from points or node IDs, each paired with a translational mass
 * vector and a rotational inertia vector. NodeReferenceParser first turns the mixed inputs into
 * items. The masses and inertias are then broadcast across those items: a list of one value is
 * reused for every item, and a longer list must match the item count. An entry with any negative
 * component is dropped and counted in one error. An all-zero entry is kept and only noted in a
 * remark.
 */
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using FEMur.Geometry;
using FEMur.Loads;
using FEMurGH.Common.Utils;
using FEMurGH.Extensions;

namespace FEMurGH.Components.Loads
{
    /// <summary>
    /// Nodal Mass Component for FEMur (reads Global coordinates)
    /// </summary>
    public class NodalMass : GH_Component
    {
        public NodalMass() : base(
            "NodalMass (FEMur)",
            "NodalMass",
            "Create FEMur NodalMasses from positions or node IDs (Global coordinates). Nodal masses are used by the eigenvalue analysis and by BodyForce; they do not create static loads by themselves",
            "FEMur",
            "1-5.Load")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Positions | NodeIDs", "P|ID", "Positions or node IDs where masses are applied", GH_ParamAccess.list);
            pManager.AddVectorParameter("Mass[kg]", "M", "Translational lumped mass [kg] per global direction (X, Y, Z). Single value applies to all points, or one per point", GH_ParamAccess.list);
            pManager.AddVectorParameter("Inertia[kg·mm²]", "I", "Rotational mass moment of inertia [kg·mm²] about the global X, Y and Z axes. Single value applies to all points, or one per point", GH_ParamAccess.list);
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Params.Param_Load(), "NodalMasses", "NM", "FEMur NodalMasses", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var points = new List<object>();
            var masses = new List<Vector3d>();
            var inertias = new List<Vector3d>();

            if (!DA.GetDataList(0, points) || points.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No positions or node IDs provided");
                return;
            }

            if (!DA.GetDataList(1, masses) || masses.Count == 0)
            {
                // With no mass input, a single zero vector stands in. Every item then gets zero
                // mass, and the broadcasting below still has an element to index.
                masses.Add(Vector3d.Zero);
            }

            if (!DA.GetDataList(2, inertias) || inertias.Count == 0)
            {
                inertias.Add(Vector3d.Zero);
            }

            // Parse mixed inputs into positions and node IDs,
            // reporting each failed item through the supplied callback.
            var items = NodeReferenceParser.Parse(points, msg =>
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg));

            if (items.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No valid positions or node IDs found.");
                return;
            }

            int pointsCount = items.Count;
            int massesCount = masses.Count;
            int inertiasCount = inertias.Count;

            // A count of 1 on either side always passes because it broadcasts. For example, 3
            // items with 1 mass passes, while 3 items with 2 masses stops with no output.
            if (pointsCount > 1 && massesCount > 1 && pointsCount != massesCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input count ({pointsCount}) and Mass count ({massesCount}) must match when both are greater than 1");
                return;
            }

            if (pointsCount > 1 && inertiasCount > 1 && pointsCount != inertiasCount)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Input count ({pointsCount}) and Inertia count ({inertiasCount}) must match when both are greater than 1");
                return;
            }

            // The longest list sets the loop length, and Min clamps each index to the last element
            // of its own list. For example, 1 item with 2 masses and 3 inertias passes both checks
            // and gives 3 entries on that one item, using masses[0], masses[1] and masses[1].
            int processCount = System.Math.Max(pointsCount, System.Math.Max(massesCount, inertiasCount));
            var nodalMasses = new List<FEMur.Loads.NodalMass>(processCount);
            int negativeCount = 0;
            int zeroCount = 0;

            for (int i = 0; i < processCount; i++)
            {
                var item = items[System.Math.Min(i, pointsCount - 1)];
                var mass = masses[System.Math.Min(i, massesCount - 1)];
                var inertia = inertias[System.Math.Min(i, inertiasCount - 1)];

                var femMass = mass.ToFEMurVector3();
                var femInertia = inertia.ToFEMurVector3();

                FEMur.Loads.NodalMass nodalMass = null;

                // An item that is neither a Point3 nor an int leaves nodalMass null and produces
                // no entry and no message.
                if (item is Point3 p)
                {
                    nodalMass = new FEMur.Loads.NodalMass(p, femMass, femInertia);
                }
                else if (item is int id)
                {
                    nodalMass = new FEMur.Loads.NodalMass(id, femMass, femInertia);
                }

                if (nodalMass != null)
                {
                    // Reject negative components; a zero mass/inertia is harmless and only worth noting.
                    if (nodalMass.HasNegativeComponent())
                    {
                        negativeCount++;
                        continue;
                    }
                    if (!nodalMass.HasAnyMass())
                    {
                        zeroCount++;
                    }
                    nodalMasses.Add(nodalMass);
                }
            }

            // The totals are reported once after the loop rather than once per item.
            if (negativeCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"{negativeCount} item(s) have a negative mass or inertia component and were skipped.");
            }

            if (zeroCount > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"{zeroCount} item(s) have zero mass and inertia; they do not affect the analysis.");
            }

            // The list can be empty when every entry was negative. In that case an empty list goes
            // out alongside the error.
            DA.SetDataList(0, nodalMasses);
        }

        protected override Bitmap Icon => Properties.Resources.NodalMass;

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("A35852DD-936A-4B5A-944B-613149274C7D"); }
        }
    }
}
