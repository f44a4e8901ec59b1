/*
 * The linear static analysis as the plug-in runs it: a model assembled from parts located by
 * geometry, LinearStaticSolver.Solve, then the analysed model's results. Closed-form checks for a
 * two-bar truss, a propped beam through a released joint, a prescribed displacement and a simply
 * supported plate; a wall whose reference axis lies along its normal; load combinations next to a
 * rejected one; a tension-only brace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Results;
using FEMur.Solver;
using FEMur.Supports;
using Xunit;

namespace FEMur.Tests
{
    /// <summary>
    /// Each test solves a small model with LinearStaticSolver and checks the results against a
    /// closed form or against equilibrium.
    /// </summary>
    public class StaticAnalysisTests
    {
        /// <summary>
        /// E and Nu feed both the material and the closed-form checks; density is zero.
        /// </summary>
        private const double E = 200000, Nu = 0.3;
        private static readonly Material Steel = new Material_Isotropic("Steel", "S", E, Nu, 0);
        private static readonly CrossSection_Beam Square = new CrossSection_Box("100x100", 100, 100, 0, 0);
        /// <summary>
        /// Square serves the beams and plates; Bar serves the truss members.
        /// </summary>
        private static readonly CrossSection_Beam Bar = new CrossSection_Box("10x10", 10, 10, 0, 0);

        /// <summary>
        /// z defaults to 0, so most models here lie in the XY plane.
        /// </summary>
        private static Point3 P(double x, double y, double z = 0) => new Point3(x, y, z);
        private static Vector3 V(double x, double y, double z) => new Vector3(x, y, z);
        private static readonly Vector3 Zero = new Vector3(0, 0, 0);

        /// <summary>
        /// Each index names one of six degrees of freedom to fix; with no index given, all six are
        /// fixed. Unnamed entries keep the enum's default value, and all six values are zero.
        /// </summary>
        private static Support Fix(Point3 p, params int[] dofs)
        {
            var types = new SupportCondition[6];
            foreach (int d in dofs.Length == 0 ? new[] { 0, 1, 2, 3, 4, 5 } : dofs) types[d] = SupportCondition.Fixed;
            return Support.AtPoint(p, types, new double[6]);
        }

        /// <summary>
        /// Single throws if no node lies within 1e-6 of the point, or if more than one does.
        /// </summary>
        private static int NodeAt(Model model, Point3 p) => model.Nodes.Single(n => n.Position.DistanceTo(p) < 1e-6).Id;

        /// <summary>
        /// The outcome is returned as well as the analysed model, because tests read its per-case
        /// Results and Warnings.
        /// </summary>
        private static (Model Analysed, SolveOutcome Outcome) Solve(IEnumerable<ElementBase> elements, IEnumerable<SupportBase> supports,
            IEnumerable<Load> loads, IEnumerable<Joint> joints = null)
        {
            var model = Model.Assemble(elements, supports, loads, joints ?? new Joint[0]);
            var outcome = new LinearStaticSolver().Solve(model);
            return (model.WithResults(outcome), outcome);
        }

        /// <summary>Tip flexibility of a Timoshenko cantilever bending about local y (load along Z).</summary>
        private static double CantileverFlexibility(double length)
            => Math.Pow(length, 3) / (3 * E * Square.Iyy) + length / (Steel.G * Square.Asz);

        /// <summary>
        /// Records every reported value in order, so the test can check the last one.
        /// </summary>
        private sealed class Recorder : IProgress<double>
        {
            public readonly List<double> Values = new List<double>();
            public void Report(double value) => Values.Add(value);
        }

        [Fact]
        public void Solve_ReportsProgressToCompletion_AndHonoursCancellation()
        {
            var model = Model.Assemble(new[] { BeamElement.FromPoints(P(0, 0), P(1000, 0), Steel, Square) }, new[] { Fix(P(0, 0)) },
                new Load[] { new PointLoad(P(1000, 0), V(0, 0, -1), Zero) }, new Joint[0]);
            var progress = new Recorder();

            new LinearStaticSolver { Progress = progress }.Solve(model);

            // The last report must be exactly 1.0, meaning completion.
            Assert.Equal(1.0, progress.Values.Last());
            using var cancelled = new System.Threading.CancellationTokenSource();
            cancelled.Cancel();
            // The token is already cancelled before Solve starts. ThrowsAny also accepts
            // subclasses of OperationCanceledException.
            Assert.ThrowsAny<OperationCanceledException>(() => new LinearStaticSolver { CancellationToken = cancelled.Token }.Solve(model));
        }

        [Fact]
        public void TwoBarTruss_BarForcesAndApexDeflection()
        {
            const double F = 10000;
            var apex = P(1000, 0, 1000);
            // Bases fix X, Y and Z; the apex is fixed only in Y, which leaves it free in the
            // truss's XZ plane.
            var (model, _) = Solve(
                new ElementBase[] { TrussElement.FromPoints(P(0, 0), apex, Steel, Bar), TrussElement.FromPoints(P(2000, 0), apex, Steel, Bar) },
                new[] { Fix(P(0, 0), 0, 1, 2), Fix(P(2000, 0), 0, 1, 2), Fix(apex, 1) },
                new Load[] { new PointLoad(apex, V(0, 0, -F), Zero) });

            double barLength = Math.Sqrt(2) * 1000;
            // Both bars lie at 45°, so vertical equilibrium 2·N·sin 45° = F gives N = F/√2 in
            // compression, for example 7071.07 for F = 10000.
            foreach (var stress in model.Result.ElementStresses)
                Assert.Equal(-F / Math.Sqrt(2), stress.Fx_mid, 6);
            // δ = Σ N·n·L / EA with n = N/F for both bars.
            double expected = 2 * (F / 2) * barLength / (E * Bar.A);
            Assert.Equal(-expected, model.Result.GetDisplacement(NodeAt(model, apex)).Uz, 9);
        }

        [Fact]
        public void Combination_IsSolvedAsItsOwnCase_RejectedOneBecomesWarning()
        {
            const double L = 2000;
            var dead = new PointLoad(P(L, 0), V(0, 0, -1000), Zero) { LoadCase = "DL" };
            var live = new PointLoad(P(L, 0), V(0, 0, -500), Zero) { LoadCase = "LL" };
            var (model, outcome) = Solve(
                new[] { BeamElement.FromPoints(P(0, 0), P(L, 0), Steel, Square) },
                new[] { Fix(P(0, 0)) },
                new Load[] { dead, live, new LoadCombination(new[] { "DL", "LL" }), new LoadCombination(new[] { "DL", "SNOW" }) });

            // The primary cases come first, then the combination keyed by its names joined with
            // '+'. The combination with a missing case gets no entry.
            Assert.Equal(new[] { "DL", "LL", "DL+LL" }, outcome.Results.Keys);
            Assert.Equal(new[] { false, false, true }, outcome.Results.Values.Select(r => r.IsCombinationCase));
            int tip = NodeAt(model, P(L, 0));
            // Tip load 1000 + 500 = 1500 times the cantilever's flexibility.
            Assert.Equal(-1500 * CantileverFlexibility(L), outcome.Results["DL+LL"].GetDisplacement(tip).Uz, 9);
            Assert.Equal(1500, outcome.Results["DL+LL"].GetReaction(NodeAt(model, P(0, 0))).Fz, 6);
            // The warning names both the rejected combination and its missing case.
            Assert.Contains(outcome.Warnings, w => w.Contains("DL+SNOW") && w.Contains("SNOW not found"));
            // The representative result superposes the two primary cases, not the combination.
            Assert.Equal(-1500 * CantileverFlexibility(L), model.Result.GetDisplacement(tip).Uz, 9);
        }

        [Fact]
        public void TensionOnlyBraceGoesSlack_OtherBraceCarriesTheWholeLoad_InputStateKept()
        {
            const double F = 5000, L = 1000;
            var left = TensionOnlyTrussElement.FromPoints(P(-L, 0), P(0, 0), Steel, Bar);
            var right = TensionOnlyTrussElement.FromPoints(P(0, 0), P(L, 0), Steel, Bar);
            // The middle node is fixed in Y and Z only, so it can move along X. The load -F pushes
            // it left, compressing the left brace and stretching the right one.
            var model = Model.Assemble(new ElementBase[] { left, right },
                new[] { Fix(P(-L, 0), 0, 1, 2), Fix(P(L, 0), 0, 1, 2), Fix(P(0, 0), 1, 2) },
                new Load[] { new PointLoad(P(0, 0), V(-F, 0, 0), Zero) }, new Joint[0]);

            var outcome = new LinearStaticSolver().Solve(model);

            var result = outcome.Results["DL"];
            // With the left brace slack, only the right brace's EA/L resists, so Ux = -F·L/(E·A).
            Assert.Equal(-F * L / (E * Bar.A), result.GetDisplacement(NodeAt(model, P(0, 0))).Ux, 9);
            var stresses = result.ElementStresses;
            Assert.Equal(0, stresses[0].Fx_mid, 9);          // the left brace would be compressed: slack
            Assert.Equal(F, stresses[1].Fx_mid, 6);          // the right brace is stretched
            // After the solve every element still reports IsActive, so the slack state from the
            // analysis is not left on the input elements.
            Assert.All(model.Elements.Cast<StatusTrussElementBase>(), e => Assert.True(e.IsActive));
        }

        [Fact]
        public void ReleasedJoint_PinnedEndCarriesNoMoment()
        {
            const double L = 3000, q = 2;
            var beam = BeamElement.FromPoints(P(0, 0), P(L, 0), Steel, Square);
            // The test clears only flag 10; the assertions below show that this frees My at end j.
            var joint = new Joint(beam, "pin at j");
            joint.IsFixedArray[10] = false;
            // Both ends are fixed, and a uniform load q acts along global -Z over the whole
            // length.
            var (model, _) = Solve(new[] { beam }, new[] { Fix(P(0, 0)), Fix(P(L, 0)) },
                new Load[] { new ElementLoad(beam, V(0, 0, -q), V(0, 0, -q), Zero, Zero, local: false) }, new[] { joint });

            // Propped cantilever (shear deformation shifts these by about 0.1 %).
            var stress = model.Result.ElementStresses.Single();
            Assert.Equal(0, stress.My_j, 1);
            // Propped cantilever: fixed-end moment qL²/8 = 2·3000²/8 = 2,250,000, within ±0.5 %.
            Assert.InRange(Math.Abs(stress.My_i) / (q * L * L / 8), 0.995, 1.005);
            // Reactions 5qL/8 = 3750 at the fixed end and 3qL/8 = 2250 at the pinned end.
            Assert.InRange(model.Result.GetReaction(NodeAt(model, P(0, 0))).Fz / (5 * q * L / 8), 0.995, 1.005);
            Assert.InRange(model.Result.GetReaction(NodeAt(model, P(L, 0))).Fz / (3 * q * L / 8), 0.995, 1.005);
        }

        [Fact]
        public void PrescribedDisplacement_IsImposed_AndItsForceIsReported()
        {
            const double L = 2000, delta = -10;
            // The tip is driven 10 down in Z, with no force load at all.
            var (model, _) = Solve(
                new[] { BeamElement.FromPoints(P(0, 0), P(L, 0), Steel, Square) },
                new[] { Fix(P(0, 0)) },
                new Load[] { new PointDisplacement(P(L, 0), V(0, 0, delta), Zero) });

            int tip = NodeAt(model, P(L, 0));
            Assert.Equal(delta, model.Result.GetDisplacement(tip).Uz, 9);
            // Force is the prescribed displacement divided by the flexibility. The tip reaction
            // equals it and the fixed end's reaction opposes it.
            double force = delta / CantileverFlexibility(L);
            Assert.Equal(force, model.Result.GetReaction(tip).Fz, 3);
            Assert.Equal(-force, model.Result.GetReaction(NodeAt(model, P(0, 0))).Fz, 3);
        }

        [Fact]
        public void Wall_WithReferenceAlongItsNormal_DeflectsAsWithTheDefaultAxes()
        {
            // A wall in the XZ plane, fixed at its foot and pushed along X at its top corners.
            Point3[] corners = { P(0, 0, 0), P(1000, 0, 0), P(1000, 0, 1000), P(0, 0, 1000) };
            // Runs the whole analysis for one choice of reference axis; null means the default
            // axes.
            double TopUx(Vector3? reference)
            {
                var (model, _) = Solve(new[] { ShellElement.FromPoints(corners, Steel, new CrossSection_Shell(10), reference) },
                    new[] { Fix(corners[0]), Fix(corners[1]) },
                    new Load[] { new PointLoad(corners[2], V(1000, 0, 0), Zero), new PointLoad(corners[3], V(1000, 0, 0), Zero) });
                return model.Result.GetDisplacement(NodeAt(model, corners[2])).Ux;
            }

            double expected = TopUx(null);
            Assert.True(expected > 0);
            // (0, 1, 0) is the normal of the XZ wall, yet Ux must match the default case to 9
            // decimals.
            Assert.Equal(expected, TopUx(V(0, 1, 0)), 9);
        }

        [Fact]
        public void SimplySupportedSquarePlate_UnderPressure_MatchesNavierSolution()
        {
            const double a = 1000, t = 10, q = 0.001;
            const int n = 16;
            var shell = new CrossSection_Shell(t);
            var elements = new List<ElementBase>();
            var loads = new List<Load>();
            // 16 elements per side, so h = 62.5.
            double h = a / n;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    var corners = new[] { P(i * h, j * h), P((i + 1) * h, j * h), P((i + 1) * h, (j + 1) * h), P(i * h, (j + 1) * h) };
                    elements.Add(ShellElement.FromPoints(corners, Steel, shell));
                    // Each element gets a pressure load at its centre point.
                    loads.Add(new SurfaceLoad(P((i + 0.5) * h, (j + 0.5) * h), V(0, 0, -q)));
                }
            }
            var supports = new List<Support>();
            for (int k = 0; k <= n; k++)
            {
                // Each edge grid point is fixed in X, Y and Z. Corners come up twice, for example
                // (0, 0) for k = 0.
                foreach (var p in new[] { P(k * h, 0), P(k * h, a), P(0, k * h), P(a, k * h) })
                    supports.Add(Fix(p, 0, 1, 2));
            }

            // Grouping by position keeps one support per point, removing the corner duplicates.
            var (model, _) = Solve(elements, supports.GroupBy(s => (s.Position.Value.X, s.Position.Value.Y)).Select(g => g.First()), loads);

            // Plate flexural rigidity D = Et³/(12(1 − ν²)).
            double d = E * t * t * t / (12 * (1 - Nu * Nu));
            // Navier's centre deflection of a simply supported square plate, 0.00406·qa⁴/D.
            double navier = 0.00406 * q * Math.Pow(a, 4) / d;
            double centre = model.Result.GetDisplacement(NodeAt(model, P(a / 2, a / 2))).Uz;
            // The default residual bending flexibility makes the element converge from above (1.02 at 16×16).
            Assert.InRange(-centre / navier, 0.99, 1.04);
            // One stress result for each of the 256 shell elements.
            Assert.Equal(n * n, model.Result.ShellStresses.Count);
            // The reactions carry the whole pressure, q·a² = 0.001·1000² = 1000.
            Assert.Equal(q * a * a, model.Result.ReactionForces.Sum(r => r.Fz), 6);
        }
    }
}
