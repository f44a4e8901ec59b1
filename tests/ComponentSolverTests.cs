/*
 * Tests of the 1-7.Model, 2.Solver and 4.IO components as the host runs them, wired from the
 * creator components: the modal and time-history analyses of a cantilever against the core solvers
 * (and the closed form), the background solve of FEMurAsyncComponent (progress, a re-solve that
 * leaves a running solve alone, a superseded and a cancelled solve, the cached result), the Sync
 * mode chosen from the context menu (every item solved at once; kept through Write and Read; the
 * progress bar on the canvas face), the rigid diaphragm and model settings feeding AssembleModel,
 * DeconstructModel, and the gates and failures of ExportMgt and ImportMgt.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FEMur.Example;
using FEMur.Models;
using FEMur.Results;
using FEMur.Solver;
using FEMurGH.Common;
using FEMurGH.Common.UI;
using FEMurGH.Components.CrossSections;
using FEMurGH.Components.Export;
using FEMurGH.Components.Loads;
using FEMurGH.Components.Models;
using FEMurGH.Components.Solver;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;

namespace FEMur.Tests
{
    public class ComponentSolverTests
    {
        private const double L = 4000, E = Frames.E, Density = 7.85e-6, Side = 100;
        private static readonly Point3d Tip = new Point3d(L, 0, 0);

        /// <summary>Replaces what the input <paramref name="input"/> holds, as rewiring it on the canvas does.</summary>
        private static void Reset(GH_Component component, string input, params object[] values)
        {
            component.Params.Input.Single(p => p.NickName == input).ClearData();
            PluginHost.SetInput(component, input, values);
        }

        /// <summary>
        /// A steel cantilever of <paramref name="segments"/> beams along X, 100x100 solid, fixed at the
        /// origin, built with the example's beams and supports (the Steel preset's density) and
        /// AssembleModel; <paramref name="loads"/> feeds its Loads.
        /// </summary>
        private static Model Cantilever(int segments, GH_Component loads = null)
        {
            var host = PluginHost.Load(PluginHost.DefaultPluginPath);
            var frame = new FrameResult();
            var section = Run(new CrossSection_Rectangle(), ("B", Side), ("H", Side));
            var beams = Frames.Beams(host, frame, section,
                new PolylineCurve(Enumerable.Range(0, segments + 1).Select(i => new Point3d(L * i / segments, 0, 0))));
            var support = Frames.Supports(host, frame, new Point3d(0, 0, 0));
            var assemble = Assemble(PluginHost.Output(beams, "BeamElements"), PluginHost.Output(support, "Supports"),
                loads == null ? Enumerable.Empty<object>() : PluginHost.Output(loads, "Loads"));
            Assert.Empty(frame.Problems.Concat(PluginHost.Problems(assemble)));
            return PluginHost.Values<Model>(assemble, "Model").Single();
        }

        /// <summary>The cantilever with a 1 kN downward step load at its tip in load case "TH", from the load creators.</summary>
        private static Model SteppedCantilever(int segments)
        {
            var step = Run(new TimeFunctionComponent(), ("T", new[] { 0.0, 1.0 }), ("V", new[] { 1.0, 1.0 }));
            var load = Run(new TimeHistoryPointLoadComponent(), ("P|ID", Tip), ("F", new Vector3d(0, 0, -1000)),
                ("Fn", PluginHost.Output(step, "Function")));
            return Cantilever(segments, load);
        }

        private static RunModalAnalysis Modal(int modes, params object[] models)
        {
            var modal = new RunModalAnalysis();
            PluginHost.SetInput(modal, "M", models);
            PluginHost.SetInput(modal, "N", modes);
            PluginHost.SetInput(modal, "Run", true);
            return modal;
        }

        private static RunTimeHistory TimeHistory(Model model, double dt, double duration, int outputInterval = 1)
        {
            var th = new RunTimeHistory();
            PluginHost.SetInput(th, "M", model);
            PluginHost.SetInput(th, "dt", dt);
            PluginHost.SetInput(th, "D", duration);
            PluginHost.SetInput(th, "OI", outputInterval);
            PluginHost.SetInput(th, "Run", true);
            return th;
        }

        private static bool IsSolving(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Blank).Contains("Solving...");

        [Fact]
        public void RunModalAnalysis_GivesTheCoresFrequenciesOfTheCantilever_AndServesTheCachedResultAgain()
        {
            Model model = Cantilever(20);
            var modal = Modal(3, model);
            PluginHost.Solve(modal);

            Assert.Empty(PluginHost.Problems(modal));
            Model solved = PluginHost.Values<Model>(modal, "AM").Single();
            Assert.Null(model.EigenResult);
            Assert.Equal(new EigenSolver { NumModes = 3 }.Solve(model).Frequencies, solved.EigenResult.Frequencies);
            // f1 = 1.8751² √(EI / (ρA L⁴)) / 2π, ρ in t/mm³.
            double i = Math.Pow(Side, 4) / 12, a = Side * Side;
            double f1 = 1.8751 * 1.8751 * Math.Sqrt(E * i / (Density / 1000 * a * Math.Pow(L, 4))) / (2 * Math.PI);
            Assert.Equal(f1, solved.EigenResult.Frequencies[0], 0.01 * f1);
            Assert.Equal((ProgressBarState.Done, 1.0, "Async"), (modal.ProgressState, modal.ProgressValue, modal.Message));

            // Unchanged input: the finished result comes back at once, no new solve.
            modal.ComputeData();
            Assert.False(IsSolving(modal));
            Assert.Same(solved, PluginHost.Values<Model>(modal, "AM").Single());

            // A range error of the solver is named as one, and the model passes through unsolved.
            Reset(modal, "N", 0);
            PluginHost.Solve(modal);
            Assert.Contains(modal.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.StartsWith("Input error: NumModes must be positive"));
            Assert.Same(model, PluginHost.Values<Model>(modal, "AM").Single());
        }

        [Fact]
        public void RunTimeHistory_StepLoadFromTheCreators_FollowsTheCoreSolver_AndRejectsAnUnknownScheme()
        {
            Model model = SteppedCantilever(4);
            var th = TimeHistory(model, 0.001, 0.5);
            PluginHost.Solve(th);

            Assert.Equal(new[] { "TH" }, PluginHost.Values<string>(th, "LC"));
            Assert.Contains(PluginHost.Values<string>(th, "W"), w => w.Contains("No Damping"));
            TimeHistoryResult result = PluginHost.Values<Model>(th, "AM").Single().TimeHistoryResults["TH"];
            TimeHistoryResult core = new TimeHistorySolver { TimeStep = 0.001, Duration = 0.5 }.Solve(model).Results["TH"];
            int tip = model.Nodes.Single(n => n.Position.X == L).Id;
            Assert.Equal(501, result.Times.Count);
            Assert.Equal(Enumerable.Range(0, 501).Select(s => core.GetDisplacement(s, tip).Uz),
                         Enumerable.Range(0, 501).Select(s => result.GetDisplacement(s, tip).Uz));
            Assert.True(result.GetDisplacement(100, tip).Uz < 0);

            Reset(th, "Sc", 2);
            PluginHost.Solve(th);
            Assert.Contains("Scheme must be 0 (AverageAcceleration) or 1 (LinearAcceleration).", th.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(PluginHost.Output(th, "AM"));
        }

        [Fact]
        public void AsyncSolve_ShowsProgress_KeepsARunningSolveForTheSameInput_AndDropsASupersededOrCancelledOne()
        {
            Model model = SteppedCantilever(2);
            // 500 000 steps: long enough to be caught running.
            var th = TimeHistory(model, 1e-5, 5.0, 1000);
            th.CollectData();
            th.ComputeData();
            Assert.True(IsSolving(th));
            Assert.Empty(PluginHost.Output(th, "AM"));
            SpinWait.SpinUntil(() => th.ProgressValue > 0.15, TimeSpan.FromSeconds(20));
            double reached = th.ProgressValue;
            Assert.Equal(ProgressBarState.Running, th.ProgressState);
            Assert.InRange(reached, 0.15, 0.99);

            // The same input again: the running solve goes on (its progress is not restarted).
            th.ComputeData();
            Assert.True(IsSolving(th));
            Assert.True(th.ProgressValue >= reached);

            // A changed input supersedes it: only the new solve's result comes out.
            Reset(th, "D", 0.05);
            PluginHost.Solve(th);
            Assert.Equal(0.05, PluginHost.Values<Model>(th, "AM").Single().TimeHistoryResults["TH"].Times.Last(), 9);

            // Run off while solving: the solve is cancelled, the model passes through and the bar is drawn empty.
            Reset(th, "D", 5.0);
            th.ComputeData();
            SpinWait.SpinUntil(() => th.ProgressValue > 0.15, TimeSpan.FromSeconds(20));
            Reset(th, "Run", false);
            th.ComputeData();
            Assert.Same(model, PluginHost.Values<Model>(th, "AM").Single());
            Assert.Equal(ProgressBarState.Idle, th.ProgressState);
            Assert.Equal(Color.FromArgb(230, 230, 230), BarColour(th));
        }

        [Fact]
        public void SyncMode_FromTheMenu_SolvesEveryModelAtOnce_IsKeptByWriteAndRead_AndTheBarShowsTheState()
        {
            Model coarse = Cantilever(4), fine = Cantilever(8);
            var modal = Modal(1, coarse, fine);
            PluginHost.Solve(modal);
            Assert.Single(PluginHost.Output(modal, "AM"));
            Assert.Contains(modal.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.StartsWith("This component solves one model at a time."));

            // The context menu's "Synchronous" item (its menu needs a display; its handler does not).
            typeof(FEMurAsyncComponent<RunModalAnalysis.SolveInput, RunModalAnalysis.SolveOutput>)
                .GetMethod("Menu_SyncClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(modal, new object[] { null, EventArgs.Empty });
            Assert.Equal((SolverExecutionMode.Sync, "Sync", ProgressBarState.Idle), (modal.ExecutionMode, modal.Message, modal.ProgressState));
            modal.ComputeData();
            Assert.Equal(new[] { coarse.Nodes.Count, fine.Nodes.Count }, PluginHost.Values<Model>(modal, "AM").Select(m => m.EigenResult.ModeShapes[0].Count));
            Assert.Equal(ProgressBarState.Done, modal.ProgressState);

            var chunk = new GH_Chunk("Component");
            modal.Write(chunk);
            var read = new RunModalAnalysis();
            read.Read(chunk);
            Assert.Equal((SolverExecutionMode.Sync, "Sync"), (read.ExecutionMode, read.Message));

            // The bar under the face: filled green when done, the grey track of an idle component.
            Assert.Equal(Color.FromArgb(115, 189, 73), BarColour(modal));
            Assert.Equal(Color.FromArgb(230, 230, 230), BarColour(read));
        }

        private static Color BarColour(GH_Component component)
        {
            Render(component, out Bitmap bitmap);
            var bar = (RectangleF)Field(component.Attributes, "barArea");
            Assert.True(component.Attributes.Bounds.Contains(bar));
            return bitmap.GetPixel((int)(bar.Left + bar.Width / 2), (int)(bar.Top + bar.Height / 2));
        }

        private static Brep Rectangle(params Point3d[] corners) =>
            Brep.CreatePlanarBreps(new Curve[] { new PolylineCurve(corners.Append(corners[0])) }, 0.01)[0];

        [Fact]
        public void RigidDiaphragm_ThroughTheSettings_TiesTheFloorNodesInAssembleModel_AndRefusesAWall()
        {
            // A floor over the two column tops at z = 3000, not reaching the third at x = 9000; a beam crossing the first column.
            Brep floor = Rectangle(new Point3d(-10, -10, 3000), new Point3d(6010, -10, 3000), new Point3d(6010, 10, 3000), new Point3d(-10, 10, 3000));
            var diaphragm = Run(new RigidDiaphragm(), ("Srf", floor));
            var settings = Run(new AssembleModelSettings(), ("Tol", -1.0), ("RD", PluginHost.Output(diaphragm, "RD")), ("IE", true));
            Assert.Contains("Node Tolerance must be non-negative. Using default value.", settings.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            var section = Run(new CrossSection_Rectangle(), ("B", Side), ("H", Side));
            var columns = Frames.Beams(PluginHost.Load(PluginHost.DefaultPluginPath), new FrameResult(), section,
                new[] { 0.0, 6000, 9000 }.Select(x => (Curve)new LineCurve(new Point3d(x, 0, 0), new Point3d(x, 0, 3000)))
                    .Append(new LineCurve(new Point3d(0, -500, 1500), new Point3d(0, 500, 1500))).ToArray());
            var assemble = Run(new AssembleModel(), ("Elements", PluginHost.Output(columns, "BeamElements")), ("Settings", PluginHost.Output(settings, "Settings")));
            Model model = PluginHost.Values<Model>(assemble, "Model").Single();
            Assert.Equal(0.001, model.NodeTolerance);
            // The cross beam at mid-height cuts the first column: both are split at a new node.
            Assert.Equal((9, 6), (model.Nodes.Count, model.Elements.Count));
            Assert.Equal(model.Nodes.Where(n => n.Position.Z == 3000 && n.Position.X < 9000).Select(n => n.Id).OrderBy(id => id),
                         model.RigidDiaphragms.Single().NodeIds.OrderBy(id => id));

            Brep wall = Rectangle(new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 0, 1000), new Point3d(0, 0, 1000));
            var refused = Run(new RigidDiaphragm(), ("Srf", wall));
            Assert.Contains(refused.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.StartsWith("Surface must be horizontal"));
            Assert.Empty(PluginHost.Output(refused, "RD"));
        }

        [Fact]
        public void DeconstructModel_GivesBackTheAssembledParts()
        {
            Model model = SteppedCantilever(2);
            var deconstruct = Run(new DeconstructModel(), ("M", model));

            Assert.Equal(model.Elements, PluginHost.Values<FEMur.Elements.ElementBase>(deconstruct, "E"));
            Assert.Equal(model.Supports, PluginHost.Values<FEMur.Supports.SupportBase>(deconstruct, "S"));
            Assert.Equal(model.Loads, PluginHost.Values<FEMur.Loads.Load>(deconstruct, "L"));
            Assert.Empty(PluginHost.Output(deconstruct, "J"));
        }

        [Fact]
        public void Mgt_WritesAndReadsOnlyWhenToggled_AddsTheExtension_AndReportsAFailedImport()
        {
            string dir = Path.Combine(Path.GetTempPath(), "femur-h14-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Model model = Cantilever(2);
                string stem = Path.Combine(dir, "cantilever");
                var idle = Run(new ExportMgt(), ("M", model), ("FP", stem));
                Assert.Equal((stem, false), (PluginHost.Values<string>(idle, "FP").Single(), PluginHost.Values<bool>(idle, "S").Single()));
                Assert.Empty(Directory.GetFiles(dir));

                var export = Run(new ExportMgt(), ("M", model), ("FP", stem), ("E", true));
                Assert.Equal((stem + ".mgt", true), (PluginHost.Values<string>(export, "FP").Single(), PluginHost.Values<bool>(export, "S").Single()));
                Assert.True(File.Exists(stem + ".mgt"));

                var notYet = Run(new ImportMgt(), ("FP", stem + ".mgt"));
                Assert.False(PluginHost.Values<bool>(notYet, "S").Single());
                Assert.Empty(PluginHost.Output(notYet, "M"));

                var missing = Run(new ImportMgt(), ("FP", stem), ("I", true));
                Assert.Contains(missing.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.StartsWith("Import failed: "));
                Assert.False(PluginHost.Values<bool>(missing, "S").Single());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
