/*
 * The dynamic solvers on models the plug-in would pass them: the first natural frequency of a
 * cantilever with distributed mass (EigenSolver) and the response of a single-degree-of-freedom
 * oscillator to a suddenly applied load (TimeHistorySolver), both against closed forms.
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
    public class DynamicAnalysisTests
    {
        private const double E = 200000;
        private static Point3 P(double x, double y, double z = 0) => new Point3(x, y, z);
        private static readonly Vector3 Zero = new Vector3(0, 0, 0);

        private static Support Fix(Point3 p, params int[] dofs)
        {
            var types = new SupportCondition[6];
            foreach (int d in dofs) types[d] = SupportCondition.Fixed;
            return Support.AtPoint(p, types, new double[6]);
        }

        [Fact]
        public void CantileverFirstNaturalFrequency_MatchesEulerBernoulli()
        {
            const double L = 4000, density = 7.85e-6; // kg/mm³
            const int segments = 20;
            var steel = new Material_Isotropic("Steel", "S", E, 0.3, density);
            var section = new CrossSection_Box("100x100", 100, 100, 0, 0);
            var beams = Enumerable.Range(0, segments)
                .Select(i => (ElementBase)BeamElement.FromPoints(P(L * i / segments, 0), P(L * (i + 1) / segments, 0), steel, section));
            var model = Model.Assemble(beams, new[] { Fix(P(0, 0), 0, 1, 2, 3, 4, 5) }, new Load[0], new Joint[0]);

            var eigen = new EigenSolver { NumModes = 1 }.Solve(model);

            // ω₁ = 1.8751² √(EI / (ρA L⁴)), ρ in t/mm³ so that ω is in rad/s.
            double omega = 1.8751 * 1.8751 * Math.Sqrt(E * section.Iyy / (density / 1000 * section.A * Math.Pow(L, 4)));
            Assert.InRange(eigen.Frequencies[0] / (omega / (2 * Math.PI)), 0.99, 1.01);
        }

        [Fact]
        public void SingleDofStepLoad_FollowsUndampedClosedForm()
        {
            const double length = 1000, area = 100, massKg = 1000, force = 1000;
            var bar = TrussElement.FromPoints(P(0, 0), P(length, 0), new Material_Isotropic("Steel", "S", E, 0.3, 0),
                new CrossSection_Box("10x10", 10, 10, 0, 0));
            var step = TimeFunction.FromTimes(new[] { 0.0, 1.0 }, new[] { 1.0, 1.0 });
            var model = Model.Assemble(new[] { bar },
                new[] { Fix(P(0, 0), 0, 1, 2), Fix(P(length, 0), 1, 2) },
                new Load[]
                {
                    new NodalMass(P(length, 0), new Vector3(massKg, massKg, massKg)),
                    new TimeHistoryPointLoad(P(length, 0), new Vector3(force, 0, 0), Zero, step) { LoadCase = "Step" },
                },
                new Joint[0]);

            double k = E * area / length, omega = Math.Sqrt(k / (massKg / 1000)), period = 2 * Math.PI / omega;
            var solver = new TimeHistorySolver { TimeStep = period / 400, Duration = period };
            var outcome = solver.Solve(model);

            var th = outcome.Results["Step"];
            int tip = model.Nodes.Single(n => n.Position.DistanceTo(P(length, 0)) < 1e-9).Id;
            for (int s = 0; s < th.Times.Count; s += 50)
            {
                double exact = force / k * (1 - Math.Cos(omega * th.Times[s]));
                Assert.Equal(exact, th.GetDisplacement(s, tip).Ux, 4);
            }
            Assert.Equal(2 * force / k, th.Envelope.GetNode(tip, EnvelopeQuantity.Displacement).Get(0).Max, 4);
        }
    }
}
