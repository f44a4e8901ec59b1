/*
 * Tests of the core's model-layer value types through the code that uses them: load-case
 * superposition of section forces and reactions, isotropic shear modulus, display-unit factors,
 * joint release masks and springs, effective support stiffness, point matching by tolerance,
 * vector rules, the integer codes the plug-in stores and casts, and the frame flag of the beam
 * loads that gravity and floor loads produce.
 */
using FEMur.Common.Units;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Nodes;
using FEMur.Results;
using FEMur.Supports;
using Xunit;

namespace FEMur.Tests
{
    public class CoreTypesTests
    {
        private static ElementStress Stress(int id, double start)
        {
            // 18 distinct values, so a component dropped or crossed in AddScaled shows up.
            var s = new ElementStress(id);
            var p = typeof(ElementStress).GetProperties().Where(x => x.CanWrite).OrderBy(x => x.Name).ToList();
            for (int i = 0; i < p.Count; i++) p[i].SetValue(s, start + i);
            return s;
        }

        [Fact]
        public void Combine_SumsEverySectionForceComponentAndReaction()
        {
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
            for (int i = 0; i < props.Count; i++)
                Assert.Equal(101.0 + 2 * i, (double)props[i].GetValue(sum));
            var r = c.GetReaction(3);
            Assert.Equal(new[] { 11.0, 22, 33, 44, 55, 66 }, Enumerable.Range(0, 6).Select(r.GetReactionAt));
            Assert.Throws<ArgumentOutOfRangeException>(() => r.GetReactionAt(6));
        }

        [Fact]
        public void IsotropicMaterial_DerivesShearModulusUnlessGiven()
        {
            var steel = new Material_Isotropic("Isotropic", "S", 205000, 0.3, 7.85e-6);
            Assert.Equal(205000 / 2.6, steel.G, 9);
            Assert.Equal(80000, new Material_Isotropic("Isotropic", "S", 205000, 0.3, 7.85e-6, 80000).G);

            var ortho = new Material_Orthotropic("Wood", "W", 5e-7, 10000, 500, 400, 600, 50, 700, 0.4, 0.3, 0.02);
            Assert.Equal((10000.0, 600.0, 0.4, 5e-7), (ortho.E, ortho.G, ortho.Nu, ortho.Density));
        }

        [Fact]
        public void UnitConverter_ScalesInternalUnitsToTheChosenOnes()
        {
            Assert.Equal(1.0, UnitConverter.GetPressureConversionFactor(ForceUnit.N, LengthUnit.mm));
            Assert.Equal("MPa", UnitConverter.GetPressureUnitSymbol(ForceUnit.N, LengthUnit.mm));

            // 1 N/mm² = 1000 kN/m², 1 N/mm = 1 kN/m, 1 N = 0.001 kN.
            Assert.Equal(1000.0, UnitConverter.GetPressureConversionFactor(ForceUnit.kN, LengthUnit.m), 9);
            Assert.Equal("kPa", UnitConverter.GetPressureUnitSymbol(ForceUnit.kN, LengthUnit.m));
            Assert.Equal(1.0, UnitConverter.GetDistributedLoadConversionFactor(ForceUnit.kN, LengthUnit.m), 12);
            Assert.Equal(1e-3, UnitConverter.GetForceConversionFactor(ForceUnit.kN), 15);
            Assert.Equal(1e-3, UnitConverter.GetDistributedLoadConversionFactor(ForceUnit.kN, LengthUnit.mm), 15);
            Assert.Equal("kN*m/m", UnitConverter.GetMomentUnitSymbol(ForceUnit.kN, LengthUnit.m) + "/" + UnitConverter.GetLengthUnitSymbol(LengthUnit.m));
            Assert.Equal("kN/mm", UnitConverter.GetDistributedLoadUnitSymbol(ForceUnit.kN, LengthUnit.mm));
        }

        [Fact]
        public void Joint_ReleasesWrittenThroughTheArrayShowInTheMaskAndSprings()
        {
            var joint = new Joint(5, "Custom");
            Assert.True(joint.IsStartRigid() && joint.IsEndRigid());

            joint.IsFixedArray[10] = false;
            Assert.False(joint.IsFixed[10]);
            Assert.True(joint.IsStartRigid());
            Assert.False(joint.IsEndRigid());

            var copy = joint.DeepCopy();
            joint.IsFixedArray[0] = false;
            Assert.True(copy.IsFixed[0]);
            Assert.False(copy.IsFixed[10]);

            var springs = new Joint(5, new bool[12], new[] { 1.0, 2, 3 }, new[] { 4.0, 5, 6 }, new[] { 7.0, 8, 9 }, new[] { 10.0, 11, 12 });
            Assert.Equal(Enumerable.Range(1, 12).Select(i => (double)i), Enumerable.Range(0, 12).Select(springs.GetSpringStiffness));
        }

        [Fact]
        public void Support_ReportsEffectiveStiffnessPerCondition()
        {
            var types = new[] { SupportCondition.Fixed, SupportCondition.Spring, SupportCondition.Free,
                                default, SupportCondition.Spring, SupportCondition.Fixed };
            var s = Support.AtPoint(new Point3(1, 2, 3), types, new[] { 9.0, 500, 9, 9, 70, 9 });

            Assert.Equal(-1, s.NodeId);
            Assert.Equal(SupportCondition.Free, types[3]); // a fresh condition array means "free"
            Assert.Equal(new[] { Support.PenaltyStiffness, 500, 0, 0, 70, Support.PenaltyStiffness }, s.Stiffness);
            Assert.Equal(500, s.SpringStiffness[1]);
            Assert.Equal(9, s.SpringStiffness[0]);
        }

        [Fact]
        public void SpatialPointMap_MatchesPointsWithinTheToleranceDistance()
        {
            var map = new SpatialPointMap<int>(0.01);
            map.Add(new Point3(-100, 0, 5), 1);

            Assert.True(map.TryGetValue(new Point3(-100.006, 0.006, 5), out int found));
            Assert.Equal(1, found);
            // Within the tolerance on every axis, but 0.0139 away.
            Assert.False(map.ContainsKey(new Point3(-100.008, 0.008, 5.008)));
            Assert.Equal(5.0, new Point3(0, 0, 0).DistanceTo(new Point3(3, 0, -4)));
        }

        [Fact]
        public void Vector3_FollowsTheRightHandRuleAndComparesPerComponent()
        {
            var z = Vector3.Cross(new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            Assert.Equal((0.0, 0.0, 1.0), (z.X, z.Y, z.Z));
            var v = (new Vector3(3, 0, 4) - new Vector3(0, 0, 0)) * 2 + new Vector3(0, 1, 0);
            Assert.Equal(Math.Sqrt(101), v.Length(), 12);
            Assert.Equal(0.6, Vector3.Normalize(new Vector3(3, 0, 4)).X, 12);
            Assert.Equal(50.0, Vector3.Dot(new Vector3(3, 0, 4), v), 12);

            Assert.True(new Vector3(1, 2, 3).EqualsWithTolerance(new Vector3(1 + 5e-11, 2 - 5e-11, 3), 1e-10));
            Assert.False(new Vector3(1, 2, 3).EqualsWithTolerance(new Vector3(1, 2, 3 + 2e-10), 1e-10));
        }

        [Fact]
        public void IntegerCodesStoredByThePlugInMapToTheirMeaning()
        {
            // The plug-in casts 0..4 to TimeFunctionUnit; NonDimensional is the serializer's name for 0.
            Assert.Equal(9806.65, TimeFunction.GetUnitFactor((TimeFunctionUnit)4));
            Assert.Equal(10.0, TimeFunction.GetUnitFactor((TimeFunctionUnit)2));
            Assert.Throws<ArgumentException>(() => TimeFunction.FromTimes(new[] { 0.0, 1 }, new[] { 0.0, 1 },
                TimeFunctionUnit.NonDimensional, 1.0, TimeFunctionNormalization.PeakVelocity, 5.0));

            var fn = TimeFunction.FromTimes(new[] { 0.0, 1 }, new[] { 0.0, 1 });
            Assert.Equal(GroundMotionDirection.Z, new GroundMotion((GroundMotionDirection)2, fn).Direction);
        }

        [Fact]
        public void GravityGivesLocalBeamLoads_FloorLoadGivesGlobalOnes()
        {
            var nodes = new List<Node> { new Node(1, new Point3(0, 0, 0)), new Node(2, new Point3(1000, 0, 0)),
                                         new Node(3, new Point3(1000, 1000, 0)), new Node(4, new Point3(0, 1000, 0)) };
            var steel = new Material_Isotropic("Isotropic", "S", 205000, 0.3, 7.85e-6);
            var section = new CrossSection_Box("R", 100, 200, 0, 0);
            var beams = new List<ElementBase>();
            for (int i = 0; i < 4; i++)
                beams.Add(new BeamElement(i + 1, i + 1, (i + 1) % 4 + 1, steel, section));

            // Self-weight is projected on the beam axes, so it is a local load.
            var g = new GravityLoad().ToEquivalentElementLoad(beams[0], nodes);
            Assert.True(g.Local);
            Assert.Equal(7.85e-6 * 20000 * 9810 * 1e-3, g.QLocalStart.Length(), 9);
            Assert.Equal(0.0, g.QLocalStart.X, 12);

            // A floor load acts along its global direction.
            var floor = new FloorLoad(nodes.Select(n => n.Position).ToList(), 0.01, FloorLoadMode.TwoWay, new Vector3(0, 0, -1), false);
            var loads = FloorLoadDistributor.Distribute(floor, beams, nodes, 1e-3, null);
            Assert.Equal(4, loads.Select(l => l.ElementId).Distinct().Count());
            Assert.All(loads, l => Assert.False(l.Local));
            Assert.All(loads, l => Assert.True(l.QGlobalStart.Z <= 0 && l.QGlobalEnd.Z <= 0 && l.QGlobalStart.X == 0));
        }
    }
}
