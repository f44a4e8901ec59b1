/*
 * The plug-in's creator components for beams, fixed supports, point loads and the Box, Circle and
 * H sections, run as the host runs them: inputs set on the parameters, CollectData, ComputeData,
 * then the outputs' volatile data and the runtime messages. Each checks the core object that the
 * component hands on, plus the error paths: a box wall that leaves no opening and mismatched load
 * lists.
 */
using System.Collections.Generic;
using System.Linq;
using FEMur.CrossSections;
using FEMur.Example;
using FEMur.Geometry;
using FEMur.Materials;
using FEMur.Supports;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;
using BeamComponent = FEMurGH.Components.Elements.BeamElement;
using BoxComponent = FEMurGH.Components.CrossSections.CrossSection_Box;
using CircleComponent = FEMurGH.Components.CrossSections.CrossSection_Circle;
using HComponent = FEMurGH.Components.CrossSections.CrossSection_H;
using PointLoadComponent = FEMurGH.Components.Loads.PointLoad;
using SupportComponent = FEMurGH.Components.Supports.Support;

namespace FEMur.Tests
{
    /// <summary>
    /// Each test runs one creator component through Run and reads the core objects from its output
    /// parameters.
    /// </summary>
    public class CreatorComponentTests
    {
        /// <summary>
        /// Steel with E = 205000, Poisson's ratio 0.3 and density 7.85e-6; the same values are
        /// built in the core type tests.
        /// </summary>
        private static readonly Material Steel = new Material_Isotropic("Steel", "S", 205000, 0.3, 7.85e-6);

        [Fact]
        public void BeamElement_SplitsPolylineIntoBeamsWithMaterialSectionAndBeta()
        {
            // A core section object goes straight into the CS input, with no section component in
            // between.
            var section = new FEMur.CrossSections.CrossSection_Box("R", 100, 200, 0, 0);
            var polyline = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 1000, 0) });

            // Three vertices give two straight segments, and each segment becomes one beam.
            var component = Run(new BeamComponent(), ("PL", polyline), ("M", Steel), ("CS", section), ("β", 30.0));

            var beams = PluginHost.Values<FEMur.Elements.BeamElement>(component, "BE");
            Assert.Equal(2, beams.Count);
            Assert.All(beams, b =>
            {
                Assert.Equal(section.A, ((CrossSection_Beam)b.CrossSection).A);
                Assert.Equal(Steel.E, b.Material.E);
                Assert.Equal(30.0, b.BetaAngle);
                // Every beam comes out with Id -1, so the creator itself assigns no ids.
                Assert.Equal(-1, b.Id);
            });
            // The second beam starts at the corner and ends at the last vertex, so the beams
            // follow the polyline's order.
            Assert.Equal(new Point3(1000, 0, 0), beams[1].Points[0]);
            Assert.Equal(new Point3(1000, 1000, 0), beams[1].Points[1]);
            // The corner shared by both segments comes out once.
            Assert.Equal(3, PluginHost.Values<Point3d>(component, "P").Count);
        }

        [Fact]
        public void Support_FixesChosenDofsAtPointsAndNodeIds()
        {
            // Rotations switched off: pinned supports.
            var component = Run(new SupportComponent(), ("P|ID", new object[] { new Point3d(0, 0, 0), new GH_Integer(7) }),
                ("RX", false), ("RY", false), ("RZ", false));

            // Each item of P|ID gives one support: a point gives a position, an integer gives a
            // node id.
            var supports = PluginHost.Values<FEMur.Supports.Support>(component, "Supports");
            Assert.Equal(2, supports.Count);
            // Conditions are ordered as the three translations followed by the three rotations;
            // RX, RY and RZ are off, so the rotations are Free.
            var pinned = new[] { SupportCondition.Fixed, SupportCondition.Fixed, SupportCondition.Fixed,
                SupportCondition.Free, SupportCondition.Free, SupportCondition.Free };
            Assert.All(supports, s => Assert.Equal(pinned, s.Types));
            Assert.Equal(new Point3(0, 0, 0), supports[0].Position);
            Assert.Equal(-1, supports[0].NodeId);
            // A support given by node id has no position, and one given by a point has NodeId -1.
            Assert.Null(supports[1].Position);
            Assert.Equal(7, supports[1].NodeId);
        }

        [Fact]
        public void PointLoad_GivesForceAndMomentForEachPointInItsLoadCase()
        {
            // One force is shared by both items, and the moment, which is not set, comes out as
            // zero.
            var component = Run(new PointLoadComponent(), ("P|ID", new object[] { new Point3d(1000, 0, 0), new GH_Integer(3) }),
                ("F", new Vector3d(0, 0, -1000)), ("LC", "LL"));

            var loads = PluginHost.Values<FEMur.Loads.PointLoad>(component, "PointLoads");
            Assert.Equal(2, loads.Count);
            Assert.All(loads, l =>
            {
                Assert.Equal(new Vector3(0, 0, -1000), l.Force);
                Assert.Equal(new Vector3(0, 0, 0), l.Moment);
                Assert.Equal("LL", l.LoadCase);
            });
            Assert.Equal(new Point3(1000, 0, 0), loads[0].Position);
            Assert.Equal(3, loads[1].NodeId);
        }

        [Fact]
        public void PointLoad_ForceCountThatMatchesNeitherOneNorThePointsIsAnError()
        {
            // Three points and two forces: the force count is neither 1 nor the point count.
            var points = new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 0, 0) };
            var component = Run(new PointLoadComponent(), ("P|ID", points), ("F", new[] { new Vector3d(1, 0, 0), new Vector3d(2, 0, 0) }));

            Assert.Contains("Input count (3) and Force count (2) must match when both are greater than 1",
                component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(PluginHost.Output(component, "PointLoads"));
        }

        [Fact]
        public void CrossSectionBox_GivesTheCoreTubeAndRejectsASolidWall()
        {
            // A 10 mm wall on 100 × 200 leaves a 80 × 180 opening, and the component's tube must
            // equal the core box built from the same numbers.
            var tube = PluginHost.Values<CrossSection_Beam>(Run(new BoxComponent(), ("B", 100.0), ("H", 200.0), ("t", 10.0)), "CS").Single();
            var expected = new FEMur.CrossSections.CrossSection_Box("x", 100, 200, 10, 0);
            Assert.Equal(expected.A, tube.A);
            Assert.Equal(expected.J, tube.J);
            Assert.Equal("□-100x200x10", tube.Name);

            // Two 50 mm walls fill the 100 mm width and leave no opening, which gives exactly one
            // error and no section.
            var solid = Run(new BoxComponent(), ("B", 100.0), ("H", 200.0), ("t", 50.0));
            Assert.Single(solid.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(PluginHost.Output(solid, "CS"));
        }

        [Fact]
        public void CrossSectionCircle_GivesTheSolidBar()
        {
            var bar = PluginHost.Values<CrossSection_Beam>(Run(new CircleComponent(), ("D", 50.0)), "CS").Single();

            // π × 50² / 4 ≈ 1963.5, the area of a solid round bar.
            Assert.Equal(System.Math.PI * 50 * 50 / 4, bar.A, 9);
            Assert.Equal("●-50", bar.Name);
        }

        [Fact]
        public void CrossSectionH_PassesItsDimensionsToTheCoreInOrder()
        {
            // H = 400, B = 200, t_w = 8, t_f = 13, r = 16.
            var h = PluginHost.Values<CrossSection_Beam>(Run(new HComponent(), ("H", 400.0), ("B", 200.0), ("t_w", 8.0), ("t_f", 13.0), ("r", 16.0)), "CS").Single();

            // The core takes B before H and t_f before t_w, while the component takes H, B, t_w,
            // t_f, r. Equal A, Iyy and Izz show that the values are reordered correctly.
            var expected = new FEMur.CrossSections.CrossSection_H("x", 200, 400, 13, 8, 16);
            Assert.Equal(expected.A, h.A);
            Assert.Equal(expected.Iyy, h.Iyy);
            Assert.Equal(expected.Izz, h.Izz);
            // The name lists H, B, t_w and t_f, but not r.
            Assert.Equal("H-400x200x8x13", h.Name);
        }
    }
}
