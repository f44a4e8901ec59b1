/*
 * Tests of the three result views as the host runs them: a cantilever solved with the core goes into
 * the view, its preview is drawn into a recording DisplayPipeline and read back (the beam's moment
 * diagram, the support's reaction arrows, the deformed line); the canvas faces render into a Bitmap
 * and answer a click on a check box; the beam view's settings survive Write and Read.
 */
using System.Collections.Generic;
using System.Linq;
using FEMur.Common.Units;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Solver;
using FEMur.Supports;
using FEMurGH.Components.Results;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;

namespace FEMur.Tests
{
    public class ResultViewTests
    {
        private const double L = 2000, F = 1000;

        /// <summary>A 2 m cantilever along X, fixed at the origin, with 1 kN downwards at its tip, solved.</summary>
        private static Model SolvedCantilever()
        {
            var steel = new Material_Isotropic("Steel", "S", 200000, 0.3, 0);
            var section = new CrossSection_Box("100x100", 100, 100, 0, 0);
            var fixedAll = Enumerable.Repeat(SupportCondition.Fixed, 6).ToArray();
            var model = Model.Assemble(
                new ElementBase[] { BeamElement.FromPoints(new Point3(0, 0, 0), new Point3(L, 0, 0), steel, section) },
                new SupportBase[] { Support.AtPoint(new Point3(0, 0, 0), fixedAll, new double[6]) },
                new Load[] { new PointLoad(new Point3(L, 0, 0), new Vector3(0, 0, -F), new Vector3(0, 0, 0)) },
                new FEMur.Joints.Joint[0]);
            return model.WithResults(new LinearStaticSolver().Solve(model));
        }

        [Fact]
        public void BeamForceView_DrawsTheAutoScaledMomentDiagramWithEndLabels_AndItsFilledBoxToggles()
        {
            var view = new BeamForceView
            {
                SelectedForceType = BeamForceView.SectionForceType.My,
                SelectedForceUnit = ForceUnit.kN,
                SelectedLengthUnit = LengthUnit.m,
            };
            Run(view, ("AM", SolvedCantilever()));
            Assert.Empty(view.RuntimeMessages(GH_RuntimeMessageLevel.Error));

            var display = Preview(view);
            // 2 m sampled every 0.5 m: four filled quads; AutoScale puts the fixed-end moment a tenth of
            // the 2 m diagonal away from the beam.
            var meshes = display.Calls.Where(c => c.Method == "DrawMeshShaded").Select(c => (Mesh)c.Arguments[0]).ToList();
            Assert.Equal(4, meshes.Count);
            double offset = meshes.SelectMany(m => Enumerable.Range(0, m.Vertices.Count).Select(i => new Point3d(m.Vertices[i])))
                .Max(p => System.Math.Sqrt(p.Y * p.Y + p.Z * p.Z));
            Assert.Equal(200, offset, 6);
            // Labels in kN*m at the fixed end, the middle and the tip, and the legend's title.
            var texts = Texts(display);
            Assert.Contains(texts, t => t.TrimStart('-') == "2.000");
            Assert.Contains(texts, t => t.TrimStart('-') == "1.000");
            Assert.Contains("My [kN*m]", texts);

            RenderAndClick(view, "filledCheckBox");
            Assert.False(view.ShowFilled);
            view.ComputeData();
            Assert.DoesNotContain(Preview(view).Calls, c => c.Method == "DrawMeshShaded");
        }

        [Fact]
        public void BeamForceView_SettingsRoundTripThroughWriteAndRead()
        {
            var view = new BeamForceView
            {
                SelectedForceType = BeamForceView.SectionForceType.Mz,
                ShowNumbers = false,
                Scale = 0.5,
                ContourSegmentLength = 250,
                LegendMaxOverride = 3.5,
                SelectedForceUnit = ForceUnit.kN,
                IsLegendSettingsTabExpanded = true,
            };
            view.SliderConfigs["Scale"] = new FEMurGH.Common.Settings.SliderConfig(0, 5, 1);
            var chunk = new GH_Chunk("Component");
            view.Write(chunk);

            var read = new BeamForceView();
            read.Read(chunk);
            Assert.Equal(BeamForceView.SectionForceType.Mz, read.SelectedForceType);
            Assert.False(read.ShowNumbers);
            Assert.Equal(0.5, read.Scale);
            Assert.Equal(250, read.ContourSegmentLength);
            Assert.Equal(3.5, read.LegendMaxOverride);
            Assert.True(double.IsNaN(read.LegendMinOverride));
            Assert.Equal(ForceUnit.kN, read.SelectedForceUnit);
            Assert.True(read.IsLegendSettingsTabExpanded);
            Assert.Equal(5, read.SliderConfigs["Scale"].Max);
        }

        [Fact]
        public void ReactionForceView_DrawsTheSupportForceArrow_AndItsMyToggleAddsTheMomentArc()
        {
            var view = Run(new ReactionForceView { SelectedForceUnit = ForceUnit.kN, SelectedLengthUnit = LengthUnit.m }, ("AM", SolvedCantilever()));

            // Only Fz is non-zero: one arrow pushing the support node upwards, a tenth of the diagonal long.
            var display = Preview(view);
            var arrow = Assert.Single(display.Calls, c => c.Method == "DrawArrow");
            Assert.Equal(new Line(new Point3d(0, 0, -200), new Point3d(0, 0, 0)), arrow.Arguments[0]);
            Assert.Equal(new[] { "1.000 kN" }, Texts(display));

            RenderAndClick(view, "myRadio");
            Assert.True(view.ShowMy);
            view.ComputeData();
            display = Preview(view);
            Assert.Contains("-2.000 kN*m", Texts(display));
            Assert.Equal(34, display.Calls.Count(c => c.Method == "DrawLine")); // 32 arc segments and a two-line head
        }

        [Fact]
        public void DeformationView_OutputsAndDrawsTheScaledDeflectedLine()
        {
            Model model = SolvedCantilever();
            double tipUz = model.Result.NodalDisplacements.Single(d => d.NodeId == model.Nodes.Single(n => n.Position.X == L).Id).Uz;
            var view = Run(new FEMurGH.Components.Results.DeformationView.DeformationView(), ("AM", model), ("S", 20.0));

            var curve = Assert.IsType<GH_Curve>(Assert.Single(view.Params.Output[1].VolatileData.AllData(true))).Value;
            Assert.Equal(20 * tipUz, curve.PointAtEnd.Z, 6);
            Assert.Equal(L, curve.PointAtEnd.X, 6);

            // The grey undeformed line first, then the contour segments ending at the deflected tip.
            var lines = Preview(view).Calls.Where(c => c.Method == "DrawLine").Select(c => (Line)c.Arguments[0]).ToList();
            Assert.Equal(new Line(new Point3d(0, 0, 0), new Point3d(L, 0, 0)), lines[0]);
            Assert.Equal(20 * tipUz, lines[lines.Count - 1].To.Z, 6);
        }
    }
}
