/*
 * The plug-in's creator components for beams, fixed supports, point loads and the Box, Circle and
 * H sections, run as the host runs them: inputs set on the parameters, CollectData, ComputeData,
 * then the outputs' volatile data and the runtime messages. Each checks the core object that the
 * component hands on, plus the error paths: a missing material, a box wall that leaves no opening
 * and mismatched load lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FEMur.CrossSections;
using FEMur.Geometry;
using FEMur.Materials;
using FEMur.Supports;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using BeamComponent = FEMurGH.Components.Elements.BeamElement;
using BoxComponent = FEMurGH.Components.CrossSections.CrossSection_Box;
using CircleComponent = FEMurGH.Components.CrossSections.CrossSection_Circle;
using HComponent = FEMurGH.Components.CrossSections.CrossSection_H;
using PointLoadComponent = FEMurGH.Components.Loads.PointLoad;
using SupportComponent = FEMurGH.Components.Supports.Support;

namespace FEMur.Tests
{
    public class CreatorComponentTests
    {
        private static readonly Material Steel = new Material_Isotropic("Steel", "S", 205000, 0.3, 7.85e-6);

        /// <summary>
        /// Sets input i to inputs[i] (a non-text sequence becomes a list, null leaves the input to its
        /// default), then collects and computes as the host does.
        /// </summary>
        private static T Run<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                if (inputs[i] is IEnumerable list && !(inputs[i] is string))
                    component.Params.Input[i].AddVolatileDataList(new GH_Path(0), list);
                else if (inputs[i] != null)
                    component.Params.Input[i].AddVolatileData(new GH_Path(0), 0, inputs[i]);
            }
            component.CollectData();
            component.ComputeData();
            return component;
        }

        /// <summary>The values behind the goo of output <paramref name="index"/>.</summary>
        private static List<T> Output<T>(GH_Component component, int index) =>
            component.Params.Output[index].VolatileData.AllData(true).Select(g => g.ScriptVariable()).Cast<T>().ToList();

        [Fact]
        public void BeamElement_SplitsPolylineIntoBeamsWithMaterialSectionAndBeta()
        {
            var section = new FEMur.CrossSections.CrossSection_Box("R", 100, 200, 0, 0);
            var polyline = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 1000, 0) });

            var component = Run(new BeamComponent(), new[] { polyline }, Steel, section, 30.0);

            var beams = Output<FEMur.Elements.BeamElement>(component, 0);
            Assert.Equal(2, beams.Count);
            Assert.All(beams, b =>
            {
                Assert.Equal(section.A, ((CrossSection_Beam)b.CrossSection).A);
                Assert.Equal(Steel.E, b.Material.E);
                Assert.Equal(30.0, b.BetaAngle);
                Assert.Equal(-1, b.Id);
            });
            Assert.Equal(new Point3(1000, 0, 0), beams[1].Points[0]);
            Assert.Equal(new Point3(1000, 1000, 0), beams[1].Points[1]);
            // The corner shared by both segments comes out once.
            Assert.Equal(3, Output<Point3d>(component, 1).Count);
        }

        [Fact]
        public void BeamElement_WithoutMaterialReportsTheMissingInputAndMakesNothing()
        {
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(1000, 0, 0));

            var component = Run(new BeamComponent(), new[] { line }, null, new FEMur.CrossSections.CrossSection_Circle("C", 50, 0));

            Assert.Contains("Input parameter M failed to collect data", component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(component.Params.Output[0].VolatileData.AllData(true));
        }

        [Fact]
        public void Support_FixesChosenDofsAtPointsAndNodeIds()
        {
            // Rotations switched off: pinned supports.
            var component = Run(new SupportComponent(), new object[] { new Point3d(0, 0, 0), new GH_Integer(7) },
                null, null, null, false, false, false);

            var supports = Output<FEMur.Supports.Support>(component, 0);
            Assert.Equal(2, supports.Count);
            var pinned = new[] { SupportCondition.Fixed, SupportCondition.Fixed, SupportCondition.Fixed,
                SupportCondition.Free, SupportCondition.Free, SupportCondition.Free };
            Assert.All(supports, s => Assert.Equal(pinned, s.Types));
            Assert.Equal(new Point3(0, 0, 0), supports[0].Position);
            Assert.Equal(-1, supports[0].NodeId);
            Assert.Null(supports[1].Position);
            Assert.Equal(7, supports[1].NodeId);
        }

        [Fact]
        public void PointLoad_GivesForceAndMomentForEachPointInItsLoadCase()
        {
            var component = Run(new PointLoadComponent(), new object[] { new Point3d(1000, 0, 0), new GH_Integer(3) },
                new[] { new Vector3d(0, 0, -1000) }, null, "LL");

            var loads = Output<FEMur.Loads.PointLoad>(component, 0);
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
            var points = new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(2, 0, 0) };
            var component = Run(new PointLoadComponent(), points, new[] { new Vector3d(1, 0, 0), new Vector3d(2, 0, 0) });

            Assert.Contains("Input count (3) and Force count (2) must match when both are greater than 1",
                component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(component.Params.Output[0].VolatileData.AllData(true));
        }

        [Fact]
        public void CrossSectionBox_GivesTheCoreTubeAndRejectsASolidWall()
        {
            var tube = Output<CrossSection_Beam>(Run(new BoxComponent(), null, 100.0, 200.0, 10.0), 0).Single();
            var expected = new FEMur.CrossSections.CrossSection_Box("x", 100, 200, 10, 0);
            Assert.Equal(expected.A, tube.A);
            Assert.Equal(expected.J, tube.J);
            Assert.Equal("□-100x200x10", tube.Name);

            var solid = Run(new BoxComponent(), null, 100.0, 200.0, 50.0);
            Assert.Single(solid.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(solid.Params.Output[0].VolatileData.AllData(true));
        }

        [Fact]
        public void CrossSectionCircle_GivesTheSolidBar()
        {
            var bar = Output<CrossSection_Beam>(Run(new CircleComponent(), null, 50.0), 0).Single();

            Assert.Equal(System.Math.PI * 50 * 50 / 4, bar.A, 9);
            Assert.Equal("●-50", bar.Name);
        }

        [Fact]
        public void CrossSectionH_PassesItsDimensionsToTheCoreInOrder()
        {
            // H = 400, B = 200, t_w = 8, t_f = 13, r = 16.
            var h = Output<CrossSection_Beam>(Run(new HComponent(), null, 400.0, 200.0, 8.0, 13.0, 16.0), 0).Single();

            var expected = new FEMur.CrossSections.CrossSection_H("x", 200, 400, 13, 8, 16);
            Assert.Equal(expected.A, h.A);
            Assert.Equal(expected.Iyy, h.Iyy);
            Assert.Equal(expected.Izz, h.Izz);
            Assert.Equal("H-400x200x8x13", h.Name);
        }
    }
}
