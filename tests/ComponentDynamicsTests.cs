/*
 * The dynamic result components as the host runs them. A 3 m steel column, fixed at its foot, carries
 * 2000 kg at its top (the weight of a point load turned into mass by LoadToMass) and is shaken by a
 * one-second sine ground motion; RunModalAnalysis and RunTimeHistory solve it and feed EigenModes,
 * EigenModeView, TimeHistoryResponses, TimeHistorySnapshot, TimeHistoryView and MaxResponses, whose
 * outputs are checked against closed forms and the core's results. The previews are drawn into a
 * recording DisplayPipeline, and the two canvas faces render into a Bitmap, hold their tabs and
 * answer slider and button clicks (no animation timer is started, so no display is needed).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Example;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Results;
using FEMur.Supports;
using FEMurGH.Components.Results;
using FEMurGH.Components.Solver;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;
using Direction = FEMurGH.Components.Results.DeformationView.DeformationDirection;

namespace FEMur.Tests
{
    public class ComponentDynamicsTests
    {
        private const double H = 3000, Mass = 2000, Dt = 0.005, E = 200000;
        private static readonly Point3d Top = new Point3d(0, 0, H);

        /// <summary>
        /// The column: two beams of a 100 x 200 box (weak axis bends in Y), the top mass from a DL weight
        /// of Mass·g through LoadToMass, and a ground acceleration of 1000 sin(2πt) mm/s² in X for 1 s.
        /// </summary>
        private static Model Column()
        {
            var steel = new Material_Isotropic("Steel", "S", E, 0.3, 0);
            var section = new CrossSection_Box("100x200", 100, 200, 0, 0);
            var wave = TimeFunction.FromInterval(0.01, Enumerable.Range(0, 101).Select(i => 1000 * Math.Sin(2 * Math.PI * i * 0.01)));
            return Model.Assemble(
                new ElementBase[]
                {
                    BeamElement.FromPoints(new Point3(0, 0, 0), new Point3(0, 0, H / 2), steel, section),
                    BeamElement.FromPoints(new Point3(0, 0, H / 2), new Point3(0, 0, H), steel, section),
                },
                new SupportBase[] { Support.AtPoint(new Point3(0, 0, 0), Enumerable.Repeat(SupportCondition.Fixed, 6).ToArray(), new double[6]) },
                new Load[]
                {
                    new PointLoad(new Point3(0, 0, H), new FEMur.Geometry.Vector3(0, 0, -Mass * 9.806), new FEMur.Geometry.Vector3(0, 0, 0)) { LoadCase = "DL" },
                    new LoadToMass(new List<LoadToMassEntry> { new LoadToMassEntry("DL", 1.0) }),
                    new GroundMotion(GroundMotionDirection.X, wave) { LoadCase = "EQ" },
                },
                new Joint[0]);
        }

        private static readonly Lazy<Model> Modal = new Lazy<Model>(() =>
            PluginHost.Values<Model>(Run(new RunModalAnalysis(), ("Model", Column()), ("N", 2), ("Run", true)), "AnalyzedModel").Single());

        /// <summary>The column after RunTimeHistory, 1.5 s (0.5 s of free vibration) in steps of 5 ms.</summary>
        private static readonly Lazy<Model> History = new Lazy<Model>(() =>
            PluginHost.Values<Model>(Run(new RunTimeHistory(), ("Model", Column()), ("dt", Dt), ("D", 1.5), ("Run", true)),
                "AnalyzedModel").Single());

        private static TimeHistoryResult Eq => History.Value.TimeHistoryResults["EQ"];
        private static int NodeAt(Model m, double z) => m.Nodes.Single(n => n.Position.Z == z).Id;

        private static Line LastLine(DisplayPipeline d) => (Line)d.Calls.Last(c => c.Method == "DrawLine").Arguments[0];

        [Fact]
        public void EigenModes_GiveTheCantileverPeriodsAndMassNormalizedShapes_OfTheSelfWeightMass()
        {
            var modes = Run(new EigenModes(), ("AM", Modal.Value));
            Assert.Empty(PluginHost.Problems(modes));

            // T = 2π √(m / (3EI/H³)); the first mode bends about the weak axis (in Y), the second in X.
            double Period(double b, double h) => 2 * Math.PI * Math.Sqrt(Mass / 1000 / (3 * E * (b * h * h * h / 12) / Math.Pow(H, 3)));
            var periods = PluginHost.Values<double>(modes, "T");
            Assert.Equal(Modal.Value.EigenResult.Periods, periods);
            Assert.InRange(periods[0] / Period(200, 100), 0.995, 1.005);
            Assert.InRange(periods[1] / Period(100, 200), 0.995, 1.005);
            Assert.Equal(1 / periods[0], PluginHost.Values<double>(modes, "f")[0], 9);

            // The whole mass sits on one node: each mode carries all of it in its direction, and the
            // mass-normalized top displacement is 1/√m with B = √m (kg).
            var ratios = PluginHost.Values<Vector3d>(modes, "MR");
            Assert.Equal(1, ratios[0].Y, 6);
            Assert.Equal(1, ratios[1].X, 6);
            Assert.Equal(Math.Sqrt(Mass), Math.Abs(PluginHost.Values<Vector3d>(modes, "B")[1].X), 6);
            var shapes = modes.Params.Output.Single(p => p.NickName == "u").VolatileData;
            Assert.Equal(2, shapes.PathCount);
            var topShape = ((Grasshopper.Kernel.Types.GH_Vector)shapes.get_Branch(new Grasshopper.Kernel.Data.GH_Path(1))[2]).Value;
            Assert.Equal(1 / Math.Sqrt(Mass), Math.Abs(topShape.X), 9);
        }

        [Fact]
        public void EigenModeView_DrawsTheAutoScaledModeWithItsLegend_AndTheAnimationSliderSwingsIt()
        {
            var view = Run(new EigenModeView { IsDisplaySettingsTabExpanded = true }, ("AM", Modal.Value), ("Mode", 2));
            Assert.Empty(PluginHost.Problems(view));

            // AutoScale: the top moves a tenth of the 3 m diagonal, along the sign of the mode shape.
            double sign = Math.Sign(Modal.Value.EigenResult.GetModeShape(1, NodeAt(Modal.Value, H)).Ux);
            var top = PluginHost.Values<Curve>(view, "DM").Last().PointAtEnd;
            Assert.Equal(sign * 300, top.X, 6);
            Assert.Equal(H, top.Z, 6);

            var display = Preview(view);
            Assert.Equal(new Line(new Point3d(0, 0, 0), new Point3d(0, 0, H / 2)), display.Calls.First(c => c.Method == "DrawLine").Arguments[0]);
            Assert.Equal(sign * 300, LastLine(display).To.X, 6);
            var eigen = Modal.Value.EigenResult;
            Assert.Contains($"Mode 2   T = {eigen.Periods[1]:F3} [s]   f = {eigen.Frequencies[1]:F3} [Hz]", Texts(display));
            Assert.Contains("Meff  X = 100.0 %   Y = 0.0 %   Z = 0.0 %", Texts(display));

            // Pressing the Animation slider at its left end sets the phase to -1: the preview swings to
            // the mirrored shape without a new solution.
            var canvas = Render(view);
            RectangleF track = Track(view, "Animation");
            Assert.Equal(GH_ObjectResponse.Capture, view.Attributes.RespondToMouseDown(canvas, At(canvas, track.Left, track.Top + track.Height / 2)));
            Assert.Equal(GH_ObjectResponse.Release, view.Attributes.RespondToMouseUp(canvas, At(canvas, track.Left, track.Top)));
            Assert.Equal(-1, view.AnimationPhase);
            Assert.False(view.IsAnimating);
            Assert.Equal(-sign * 300, LastLine(Preview(view)).To.X, 6);
        }

        [Fact]
        public void TimeHistoryResponses_TraceTheTopOfTheCoreSolve_AndItsGraphSpansWidthAndHeight()
        {
            int top = NodeAt(History.Value, H);
            TimeHistoryResponses Trace(object node, int quantity) =>
                Run(new TimeHistoryResponses(), ("AM", History.Value), ("P|ID", node), ("Q", quantity), ("W", 1500.0));

            var displacement = Trace(Top, 0);
            Assert.Empty(PluginHost.Problems(displacement));
            var times = PluginHost.Values<double>(displacement, "T");
            Assert.Equal(301, times.Count);
            Assert.Equal(Enumerable.Range(0, 301).Select(s => Eq.GetDisplacement(s, top).Ux), PluginHost.Values<double>(displacement, "V"));
            var envelope = Eq.Envelope.GetNode(top, EnvelopeQuantity.Displacement).Get(0);
            double peak = PluginHost.Values<double>(displacement, "Pk").Single();
            Assert.Equal(envelope.MaxAbs, Math.Abs(peak), 9);
            Assert.Equal(envelope.TimeAtMaxAbs, PluginHost.Values<double>(displacement, "TPk").Single(), 9);
            var box = PluginHost.Values<Curve>(displacement, "G").Single().GetBoundingBox(false);
            Assert.Equal(1500, box.Max.X, 9);
            Assert.Equal(300, peak > 0 ? box.Max.Y : -box.Min.Y, 9);

            // Absolute acceleration is the relative one plus the ground's 1000 sin(2πt); the base reaction
            // is the top mass (2 t) times the absolute acceleration.
            var relative = PluginHost.Values<double>(Trace(top, 2), "V");
            var absolute = PluginHost.Values<double>(Trace(top, 3), "V");
            var reaction = PluginHost.Values<double>(Trace(new Point3d(0, 0, 0), 4), "V");
            for (int s = 0; s < times.Count; s += 20) // on the samples of the wave
            {
                double ground = times[s] <= 1 ? 1000 * Math.Sin(2 * Math.PI * times[s]) : 0;
                Assert.Equal(relative[s] + ground, absolute[s], 6);
                Assert.Equal(Mass / 1000 * absolute[s], reaction[s], 6);
            }
        }

        [Fact]
        public void TimeHistorySnapshot_TurnsTheNearestStoredStepIntoAStaticResult()
        {
            int top = NodeAt(History.Value, H);
            var snapshot = Run(new TimeHistorySnapshot(), ("AM", History.Value), ("LC", "EQ"), ("T", 0.4012));
            Assert.Empty(snapshot.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
            Assert.Equal(80, PluginHost.Values<int>(snapshot, "S").Single());
            Assert.Equal(0.4, PluginHost.Values<double>(snapshot, "T").Single(), 9);
            Assert.Equal("TH:EQ@t=0.40", PluginHost.Values<string>(snapshot, "RN").Single());

            Result result = PluginHost.Values<Model>(snapshot, "AM").Single().Result;
            Assert.Equal("TH:EQ@t=0.40", result.LoadCaseName);
            Assert.Equal(Eq.GetDisplacement(80, top).Ux, result.NodalDisplacements.Single(d => d.NodeId == top).Ux, 9);
            Assert.Equal(Eq.GetReactions(80)[0].Fx, result.ReactionForces.Single().Fx, 6);
            Assert.Equal(2, result.ElementStresses.Count);

            // A time past the end takes the last step and says so.
            snapshot.Params.Input[2].ClearData();
            PluginHost.SetInput(snapshot, "T", 9.0);
            PluginHost.Solve(snapshot);
            Assert.Equal(300, PluginHost.Values<int>(snapshot, "S").Single());
            Assert.Contains("nearest stored time", Assert.Single(snapshot.RuntimeMessages(GH_RuntimeMessageLevel.Remark)));
        }

        [Fact]
        public void TimeHistoryView_ShowsTheScaledShapeAtTheInputTime_AndItsTimeSliderMovesThePreview()
        {
            int top = NodeAt(History.Value, H);
            var view = Run(new TimeHistoryView(), ("AM", History.Value), ("S", 100.0), ("T", 0.5));
            Assert.Empty(PluginHost.Problems(view));
            Assert.Equal(100, PluginHost.Values<int>(view, "S").Single());
            Assert.Equal(100 * Eq.GetDisplacement(100, top).Ux, PluginHost.Values<Curve>(view, "DM").Last().PointAtEnd.X, 6);
            var display = Preview(view);
            Assert.Equal(100 * Eq.GetDisplacement(100, top).Ux, LastLine(display).To.X, 6);
            Assert.Contains("EQ   t = 0.500 [s]   Step 100", Texts(display));

            // With Time[s] wired the play button and the time slider do nothing.
            var canvas = Render(view);
            RectangleF play = (RectangleF)Field(view.Attributes, "playButton");
            Assert.Equal(GH_ObjectResponse.Handled, view.Attributes.RespondToMouseDown(canvas, At(canvas, play.X + 6, play.Y + 6)));
            Assert.False(view.IsAnimating);
            RectangleF track = Track(view, "Time");
            Assert.Equal(GH_ObjectResponse.Handled, view.Attributes.RespondToMouseDown(canvas, At(canvas, track.Right, track.Top + 7)));
            Assert.Equal(0, view.SliderTime);

            // Unwired, the slider's right end shows the last step at once, and the outputs follow on release.
            view.Params.Input[3].ClearData();
            PluginHost.Solve(view);
            canvas = Render(view);
            track = Track(view, "Time");
            Assert.Equal(GH_ObjectResponse.Capture, view.Attributes.RespondToMouseDown(canvas, At(canvas, track.Right, track.Top + 7)));
            Assert.Equal(1.5, view.SliderTime, 9);
            Assert.Equal(100 * Eq.GetDisplacement(300, top).Ux, LastLine(Preview(view)).To.X, 6);
            view.Attributes.RespondToMouseUp(canvas, At(canvas, track.Right, track.Top + 7));
            PluginHost.Solve(view);
            Assert.Equal(300, PluginHost.Values<int>(view, "S").Single());
        }

        [Fact]
        public void MaxResponses_ReadTheCoreEnvelopes_OfNodesSupportsAndBeams()
        {
            int top = NodeAt(History.Value, H), foot = NodeAt(History.Value, 0);
            var max = Run(new MaxResponses(), ("AM", History.Value), ("Q", 2));
            Assert.Empty(PluginHost.Problems(max));
            var ids = PluginHost.Values<int>(max, "ID");
            Assert.Equal(History.Value.Nodes.Select(n => n.Id).OrderBy(i => i), ids.OrderBy(i => i));
            var acceleration = Eq.Envelope.GetNode(top, EnvelopeQuantity.AbsoluteAcceleration).Get(0);
            Assert.Equal(acceleration.MaxAbs, PluginHost.Values<Vector3d>(max, "MaxT")[ids.IndexOf(top)].X, 9);
            Assert.Equal(acceleration.TimeAtMaxAbs, PluginHost.Values<Vector3d>(max, "TMaxT")[ids.IndexOf(top)].X, 9);

            // The only support: its shear peaks with the top's absolute acceleration (F = m a), and its
            // moment is the shear times the height, equal to the foot end moment of the lower beam.
            Assert.Equal(new[] { foot }, PluginHost.Values<int>(max, "SID"));
            Assert.Equal(Mass / 1000 * acceleration.MaxAbs, PluginHost.Values<Vector3d>(max, "MaxRF").Single().X, 6);
            double moment = PluginHost.Values<Vector3d>(max, "MaxRM").Single().Y;
            Assert.Equal(Mass / 1000 * acceleration.MaxAbs * H, moment, 3);
            Assert.Equal(2, PluginHost.Values<int>(max, "EID").Count);
            Assert.Equal(moment, PluginHost.Values<Vector3d>(max, "MaxM").Max(v => v.Length), 3);

            // A position off the model is skipped with a warning; the matched node is kept.
            var some = Run(new MaxResponses(), ("AM", History.Value), ("P|ID", new object[] { Top, new Point3d(5, 5, 5) }));
            Assert.Equal(new[] { top }, PluginHost.Values<int>(some, "ID"));
            Assert.Contains(some.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("No node found"));
        }

        [Fact]
        public void DynamicResultComponents_ReportMissingResultsCasesModesAndReactions()
        {
            var noModes = Run(new EigenModes(), ("AM", History.Value));
            Assert.Contains("RunModalAnalysis", Assert.Single(noModes.RuntimeMessages(GH_RuntimeMessageLevel.Error)));

            var view = Run(new EigenModeView(), ("AM", Modal.Value), ("Mode", 3));
            Assert.Equal("ModeIndex 3 is out of range (1..2).", Assert.Single(view.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            // The first mode moves only in Y: Dz finds nothing to draw.
            view = Run(new EigenModeView { SelectedDirection = Direction.Dz }, ("AM", Modal.Value));
            Assert.Contains("no modal displacement", Assert.Single(view.RuntimeMessages(GH_RuntimeMessageLevel.Warning)));
            Assert.Empty(PluginHost.Values<Curve>(view, "DM"));

            var unknown = Run(new TimeHistoryResponses(), ("AM", History.Value), ("LC", "Wind"), ("P|ID", Top));
            Assert.Equal("Load case 'Wind' has no time history result. Available: EQ", Assert.Single(unknown.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            var free = Run(new TimeHistoryResponses(), ("AM", History.Value), ("P|ID", Top), ("Q", 4));
            Assert.Contains("has no support reaction", Assert.Single(free.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
            Assert.Empty(PluginHost.Output(free, "V"));
        }

        [Fact]
        public void ViewFaces_DrawAndHoldEveryTabInTheirBounds()
        {
            var eigen = new EigenModeView
            {
                ShowContour = false, SelectedDirection = Direction.Dzx, IsLegendSettingsTabExpanded = true,
                IsDisplaySettingsTabExpanded = true, UseAutoScale = false, Scale = 0.4, AnimationPhase = -0.25, AnimationSpeed = 3,
            };
            var history = new TimeHistoryView
            {
                ShowCrossSection = true, SelectedDirection = Direction.Dy, IsLegendSettingsTabExpanded = true,
                DisplayDecimals = 1, SliderTime = 0.75, AnimationSpeed = 20, LegendLocationY = 0.3,
            };
            foreach (GH_Component face in new GH_Component[] { eigen, history })
            {
                Render(face, out Bitmap bitmap);
                RectangleF tab = (RectangleF)Field(face.Attributes, "displaySettingsArea");
                Assert.NotEqual(Color.White.ToArgb(), bitmap.GetPixel((int)(tab.Left + 4), (int)(tab.Top + tab.Height / 2)).ToArgb());
                Assert.True(face.Attributes.Bounds.Contains((RectangleF)Field(face.Attributes, "legendGroupArea")), face.NickName);
            }
        }
    }
}
