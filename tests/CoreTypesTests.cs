/*
 * Tests of the core's model-layer value types through the code that uses them: load-case
 * superposition of section forces and reactions, display-unit factors, point matching by
 * tolerance, and the frame flag of the beam loads that gravity and floor loads produce.
 */
using FEMur.Common.Units;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Nodes;
using FEMur.Results;
using Xunit;

namespace FEMur.Tests
{
    /// <summary>
    /// Each test builds core values directly, without the plug-in host, and checks them through the
    /// methods that consume them.
    /// </summary>
    public class CoreTypesTests
    {
        /// <summary>
        /// Fills every writable property of an ElementStress, taken in name order, with start,
        /// start + 1, start + 2 and so on, so start 1 gives 1 to 18 and start 100 gives 100 to 117.
        /// </summary>
        private static ElementStress Stress(int id, double start)
        {
            // 18 distinct values, so a component dropped or crossed in AddScaled shows up.
            var s = new ElementStress(id);
            // Name order puts each property at the same index in every call, so the combine test
            // can match the sums index by index.
            var p = typeof(ElementStress).GetProperties().Where(x => x.CanWrite).OrderBy(x => x.Name).ToList();
            for (int i = 0; i < p.Count; i++) p[i].SetValue(s, start + i);
            return s;
        }

        [Fact]
        public void Combine_SumsEverySectionForceComponentAndReaction()
        {
            // Two load cases with different names that share element 7 and reaction node 3, so
            // Combine has to add their values and keep none of them apart.
            var a = new Result { LoadCaseName = "DL" };
            a.ElementStresses.Add(Stress(7, 1));
            a.ReactionForces.Add(new ReactionForce(3, 1, 2, 3, 4, 5, 6));
            var b = new Result { LoadCaseName = "LL" };
            b.ElementStresses.Add(Stress(7, 100));
            b.ReactionForces.Add(new ReactionForce(3, 10, 20, 30, 40, 50, 60));

            var c = Result.Combine(new List<Result> { a, b });

            var sum = c.GetElementStress(7);
            var props = typeof(ElementStress).GetProperties().Where(x => x.CanWrite).OrderBy(x => x.Name).ToList();
            Assert.Equal(18, props.Count);
            // Property i holds 1 + i in case a and 100 + i in case b, so the sum is 101 + 2i: 101
            // for i = 0 and 135 for i = 17.
            for (int i = 0; i < props.Count; i++)
                Assert.Equal(101.0 + 2 * i, (double)props[i].GetValue(sum));
            // After the node id, the six ReactionForce arguments are read back by GetReactionAt at
            // indices 0 to 5, and each pair adds up (1 + 10 = 11, and so on); index 6 lies outside
            // that range and throws.
            var r = c.GetReaction(3);
            Assert.Equal(new[] { 11.0, 22, 33, 44, 55, 66 }, Enumerable.Range(0, 6).Select(r.GetReactionAt));
            Assert.Throws<ArgumentOutOfRangeException>(() => r.GetReactionAt(6));
        }

        [Fact]
        public void UnitConverter_ScalesInternalUnitsToTheChosenOnes()
        {
            // Forces in N over lengths in mm already give N/mm², which is MPa, so the factor is 1.
            Assert.Equal(1.0, UnitConverter.GetPressureConversionFactor(ForceUnit.N, LengthUnit.mm));
            Assert.Equal("MPa", UnitConverter.GetPressureUnitSymbol(ForceUnit.N, LengthUnit.mm));

            // 1 N/mm² = 1000 kN/m², 1 N/mm = 1 kN/m, 1 N = 0.001 kN.
            Assert.Equal(1000.0, UnitConverter.GetPressureConversionFactor(ForceUnit.kN, LengthUnit.m), 9);
            Assert.Equal("kPa", UnitConverter.GetPressureUnitSymbol(ForceUnit.kN, LengthUnit.m));
            Assert.Equal(1.0, UnitConverter.GetDistributedLoadConversionFactor(ForceUnit.kN, LengthUnit.m), 12);
            Assert.Equal(1e-3, UnitConverter.GetForceConversionFactor(ForceUnit.kN), 15);
            Assert.Equal(1e-3, UnitConverter.GetDistributedLoadConversionFactor(ForceUnit.kN, LengthUnit.mm), 15);
            // The moment symbol and the length symbol are joined here by the test itself to form
            // the per-length moment unit.
            Assert.Equal("kN*m/m", UnitConverter.GetMomentUnitSymbol(ForceUnit.kN, LengthUnit.m) + "/" + UnitConverter.GetLengthUnitSymbol(LengthUnit.m));
            Assert.Equal("kN/mm", UnitConverter.GetDistributedLoadUnitSymbol(ForceUnit.kN, LengthUnit.mm));
        }

        [Fact]
        public void SpatialPointMap_MatchesPointsWithinTheToleranceDistance()
        {
            // The map matches points by a tolerance distance of 0.01.
            var map = new SpatialPointMap<int>(0.01);
            map.Add(new Point3(-100, 0, 5), 1);

            // An offset of 0.006 on x and on y is about 0.0085 away in straight-line distance,
            // which is inside 0.01.
            Assert.True(map.TryGetValue(new Point3(-100.006, 0.006, 5), out int found));
            Assert.Equal(1, found);
            // Within the tolerance on every axis, but 0.0139 away.
            Assert.False(map.ContainsKey(new Point3(-100.008, 0.008, 5.008)));
            Assert.Equal(5.0, new Point3(0, 0, 0).DistanceTo(new Point3(3, 0, -4)));
        }

        [Fact]
        public void GravityGivesLocalBeamLoads_FloorLoadGivesGlobalOnes()
        {
            // A 1000 by 1000 square in the z = 0 plane, with nodes 1 to 4 taken around its edge.
            var nodes = new List<Node> { new Node(1, new Point3(0, 0, 0)), new Node(2, new Point3(1000, 0, 0)),
                                         new Node(3, new Point3(1000, 1000, 0)), new Node(4, new Point3(0, 1000, 0)) };
            var steel = new Material_Isotropic("Isotropic", "S", 205000, 0.3, 7.85e-6);
            // Zero for both wall arguments; the self-weight check below uses this section's area
            // of 100 × 200 = 20000.
            var section = new CrossSection_Box("R", 100, 200, 0, 0);
            var beams = new List<ElementBase>();
            // Beam i runs from node i + 1 to node (i + 1) % 4 + 1, which gives 1-2, 2-3, 3-4 and
            // 4-1; the modulo closes the square.
            for (int i = 0; i < 4; i++)
                beams.Add(new BeamElement(i + 1, i + 1, (i + 1) % 4 + 1, steel, section));

            // Self-weight is projected on the beam axes, so it is a local load.
            var g = new GravityLoad().ToEquivalentElementLoad(beams[0], nodes);
            Assert.True(g.Local);
            // 7.85e-6 × 20000 × 9810 × 1e-3 ≈ 1.540 per unit length. The first beam lies along X
            // and gravity has no X part, so the local axial component is 0.
            Assert.Equal(7.85e-6 * 20000 * 9810 * 1e-3, g.QLocalStart.Length(), 9);
            Assert.Equal(0.0, g.QLocalStart.X, 12);

            // A floor load acts along its global direction.
            var floor = new FloorLoad(nodes.Select(n => n.Position).ToList(), 0.01, FloorLoadMode.TwoWay, new Vector3(0, 0, -1), false);
            var loads = FloorLoadDistributor.Distribute(floor, beams, nodes, 1e-3, null);
            // Two-way spreading over the square gives a load to each of the four edge beams.
            Assert.Equal(4, loads.Select(l => l.ElementId).Distinct().Count());
            Assert.All(loads, l => Assert.False(l.Local));
            Assert.All(loads, l => Assert.True(l.QGlobalStart.Z <= 0 && l.QGlobalEnd.Z <= 0 && l.QGlobalStart.X == 0));
        }
    }
}
