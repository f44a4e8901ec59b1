/*
 * The plug-in's load and support components (1-5.Load, 1-6.Support) run as the host runs them and
 * wired as on the canvas: creators feed AssembleModel, the static analysis (or the time history
 * one) solves, and each load is checked where its job ends, by the resultant and lever arm that the
 * solve's reactions give, by the masses it adds, or by the displacement it imposes. Deconstructors
 * take the creators' outputs back apart; LoadToMass's canvas face renders, its check box answers a
 * click and its setting round-trips through the archive. Error paths the jobs rest on are grouped
 * with them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FEMur.Common;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Example;
using FEMur.Geometry;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Results;
using FEMur.Supports;
using FEMurGH.Components.Models;
using FEMurGH.Components.Solver;
using FEMurGH.Goo;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;
using C = FEMurGH.Components.Loads;
using S = FEMurGH.Components.Supports;

namespace FEMur.Tests
{
    /// <summary>
    /// Each test builds loads or supports through the plug-in's components, feeds their outputs
    /// into AssembleModel beside core beams or shells, and reads reactions, displacements or masses
    /// back from the solved model. The static constants below are therefore the numbers every
    /// expected value is worked from.
    /// </summary>
    public class ComponentLoadsTests
    {
        /// <summary>
        /// Span in mm, shared by every beam-based test. Loads are in N/mm, so a uniform q of 2 over
        /// this span gives the 4000 N resultant checked below.
        /// </summary>
        private const double L = 2000;
        /// <summary>
        /// The density is per mm³, so Density·A·L gives the beam mass in kg that the gravity and
        /// LoadToMass tests expect.
        /// </summary>
        private static readonly Material Steel = new Material_Isotropic("Steel", "S", 205000, 0.3, 7.85e-6);
        /// <summary>
        /// Only A and the beam's own stiffness matter here: A feeds the mass checks, and E·A/L sets
        /// the spring stiffness in the spring support test.
        /// </summary>
        private static readonly CrossSection_Beam Section = new FEMur.CrossSections.CrossSection_Box("100x200", 100, 200, 0, 0);
        /// <summary>
        /// Used as the zero start intensity of the triangular load.
        /// </summary>
        private static readonly Vector3d Zero = Vector3d.Zero;

        /// <summary>
        /// Wraps a core beam in goo, so it can be handed to a component input as if it had come
        /// from a wire.
        /// </summary>
        private static GH_Element Beam(Point3 a, Point3 b) => new GH_Element(BeamElement.FromPoints(a, b, Steel, Section));

        /// <summary>
        /// All six DOFs are fixed. The second array gives six zero values alongside the conditions.
        /// </summary>
        private static Support Fixed(Point3 at) =>
            Support.AtPoint(at, Enumerable.Repeat(SupportCondition.Fixed, 6).ToArray(), new double[6]);

        /// <summary>The goo of each component's first output, as wired into AssembleModel's Loads.</summary>
        private static IEnumerable<object> Outputs(params GH_Component[] components) =>
            components.SelectMany(c => PluginHost.Output(c, c.Params.Output[0].Name));

        /// <summary>The 2 m cantilever along X, fixed at the origin, with the given loads solved.</summary>
        private static Model Cantilever(params GH_Component[] loads) =>
            Analyse(new[] { Beam(new Point3(0, 0, 0), new Point3(L, 0, 0)) }, new[] { Fixed(new Point3(0, 0, 0)) }, Outputs(loads));

        /// <summary>
        /// Returns the node's Id, not its index in model.Nodes. Single throws if no node, or more
        /// than one node, lies within 1e-6 of the point, so a duplicated node at the root would
        /// fail the lookup rather than pick one.
        /// </summary>
        private static int NodeAt(Model model, Point3 p) => model.Nodes.Single(n => n.Position.DistanceTo(p) < 1e-6).Id;

        /// <summary>
        /// The reaction at the origin node for one load case. Each load case is looked up by the LC
        /// name given to its load component.
        /// </summary>
        private static ReactionForce Root(Model model, string loadCase) => model.Results[loadCase].GetReaction(NodeAt(model, new Point3(0, 0, 0)));

        [Fact]
        public void DistributedLoads_ReachTheSolveWithTheirResultantAndLeverArm()
        {
            // One element list is shared by all three load components, so they all load the same
            // beam.
            var beam = new[] { Beam(new Point3(0, 0, 0), new Point3(L, 0, 0)) };
            // L set to false is read back as Local = false by the deconstructor test, so q is
            // taken in global axes here.
            var uniform = Run(new C.ElementLoad(), ("E|ID", beam), ("q", new Vector3d(0, 0, -2)), ("L", false), ("LC", "EL"));
            var triangle = Run(new C.TrapezoidalLoad(), ("E|ID", beam), ("qS", Zero), ("qE", new Vector3d(0, 0, -3)), ("L", false), ("LC", "TL"));
            // Equal start and end intensities with only oS given. The expected values below treat
            // the first 500 mm as a ramp from zero up to q.
            var partial = Run(new C.TrapezoidalLoadOffset(), ("E|ID", beam), ("qS", new Vector3d(0, 0, -2)), ("qE", new Vector3d(0, 0, -2)),
                ("oS", 500.0), ("L", false), ("LC", "TO"));

            // The three loads are given different LC names, so one solve yields three separate
            // cases, each with its own reactions.
            Model model = Cantilever(uniform, triangle, partial);

            // Resultant and moment about the root: q·L at L/2; q·L/2 at 2L/3; the offset load rises
            // from 0 to q over its first 500 mm (q·250 at 1000/3), then stays at q (q·1500 at 1250).
            var expected = new Dictionary<string, (double Force, double Moment)>
            {
                // Worked: EL is 2·2000 = 4000 N at 1000 mm, giving 4e6. TL is 3·2000/2 = 3000 N at
                // 1333.3 mm, also 4e6. TO is 500 N at 333.3 mm plus 3000 N at 1250 mm, giving
                // about 3.9167e6.
                ["EL"] = (4000, 4000 * L / 2), ["TL"] = (3000, 3000 * 2 * L / 3), ["TO"] = (3500, 500 * 1000 / 3.0 + 3000 * 1250),
            };
            // Every case is checked the same way: root Fz equals the resultant, and −My equals the
            // moment about the root.
            foreach (var entry in expected)
            {
                // A downward load makes the root react upward, so the expected resultant is
                // positive.
                Assert.Equal(entry.Value.Force, Root(model, entry.Key).Fz, 6);
                // A downward force F at x gives the applied moment (x,0,0)×(0,0,−F) = +xF about Y,
                // so the reaction is −xF and its negation is compared. The looser precision suits
                // values near 4e6.
                Assert.Equal(entry.Value.Moment, -Root(model, entry.Key).My, 3);
            }
        }

        [Fact]
        public void TrapezoidalLoadOffset_RejectsOffsetsLongerThanTheElementOrNegative_ElementLoadSkipsNonIntegerIds()
        {
            // This element has a known 2000 mm length, so the offsets can be checked at creation
            // time.
            var beam = Beam(new Point3(0, 0, 0), new Point3(L, 0, 0));
            // The two items break different rules. The beam's 1500 + 600 = 2100 exceeds 2000, and
            // item 4 has a start offset of −1. The single oE value of 600 is used for both items.
            var offset = Run(new C.TrapezoidalLoadOffset(), ("E|ID", new object[] { beam, new GH_Integer(4) }), ("qS", new Vector3d(0, 0, -1)),
                ("oS", new[] { 1500.0, -1.0 }), ("oE", 600.0));
            Assert.Equal(2, offset.RuntimeMessages(GH_RuntimeMessageLevel.Error).Count);
            // Once both items are rejected, the TL output is left empty.
            Assert.Empty(PluginHost.Output(offset, "TL"));

            // An integer, a non-integral number and a numeric string. Only values that are
            // integers, whether typed or parsed from text, become element IDs.
            var byId = Run(new C.ElementLoad(), ("E|ID", new object[] { new GH_Integer(3), new GH_Number(2.5), new GH_String("7") }), ("q", new Vector3d(0, 0, -1)));
            // The order of the IDs follows the input order, with the 2.5 dropped.
            Assert.Equal(new[] { 3, 7 }, PluginHost.Values<ElementLoad>(byId, "EL").Select(l => l.ElementId));
            Assert.Contains(byId.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("'2.5' is not an integer"));
        }

        [Fact]
        public void TrapezoidalLoadOffset_ByIds_LeftOutAtAssemblyWhenItsOffsetsExceedTheElement()
        {
            // By ID the element lengths are unknown here. ID 0 gets offsets of 1500 + 1000 = 2500,
            // and ID 1 gets 500 + 500 = 1000.
            var load = Run(new C.TrapezoidalLoadOffset(), ("E|ID", new object[] { new GH_Integer(0), new GH_Integer(1) }),
                ("qS", new Vector3d(0, 0, -1)), ("qE", new Vector3d(0, 0, -1)), ("oS", new[] { 1500.0, 500.0 }), ("oE", new[] { 1000.0, 500.0 }));
            // Two 2000 mm beams with no supports. Only assembly is run, so the model needs no
            // supports to be checked.
            GH_Component assemble = Assemble(new[] { Beam(new Point3(0, 0, 0), new Point3(L, 0, 0)), Beam(new Point3(L, 0, 0), new Point3(2 * L, 0, 0)) },
                new object[0], Outputs(load));

            // The length rule is applied at assembly instead, once the element with that ID is
            // known.
            Assert.Contains(assemble.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("OffsetStart + OffsetEnd (2500) exceeds element length (2000)"));
            // Only the load on element 1 reaches the model, so an offending load is dropped
            // without failing the assembly.
            Assert.Equal(1, ((ElementLoad)Assert.Single(PluginHost.Values<Model>(assemble, "Model").Single().Loads)).ElementId);
        }

        [Fact]
        public void Deconstructors_GiveBackWhatTheCreatorsMade()
        {
            var beam = new[] { Beam(new Point3(0, 0, 0), new Point3(L, 0, 0)) };
            // A uniform global load, deconstructed below and later wired into the wrong
            // deconstructor.
            var global = Run(new C.ElementLoad(), ("E|ID", beam), ("q", new Vector3d(0, 0, -2)), ("L", false));
            var deEl = new C.DeconstructElementLoad();
            PluginHost.Connect(global, "EL", deEl, "EL");
            PluginHost.Solve(deEl);
            // The intensity comes back unchanged, which shows that global loads are not turned
            // into local axes when they are stored.
            Assert.Equal(new Vector3d(0, 0, -2), PluginHost.Values<Vector3d>(deEl, "q").Single());
            Assert.False(PluginHost.Values<bool>(deEl, "Local").Single());
            // Problems gathers both warnings and errors, so this asserts a clean round trip.
            Assert.Empty(PluginHost.Problems(deEl));

            var trap = Run(new C.TrapezoidalLoadOffset(), ("E|ID", beam), ("qS", new Vector3d(0, 0, -1)), ("qE", new Vector3d(0, 0, -3)),
                ("oS", 100.0), ("oE", 200.0), ("L", false));
            var deTl = new C.DeconstructTrapezoidalLoad();
            PluginHost.Connect(trap, "TL", deTl, "TL");
            PluginHost.Solve(deTl);
            Assert.Equal(new Vector3d(0, 0, -1), PluginHost.Values<Vector3d>(deTl, "qS").Single());
            Assert.Equal(new Vector3d(0, 0, -3), PluginHost.Values<Vector3d>(deTl, "qE").Single());
            // Both offsets survive as given. The 300 mm total is well within the 2000 mm beam, so
            // nothing was trimmed.
            Assert.Equal(new[] { 100.0, 200.0 }, new[] { PluginHost.Values<double>(deTl, "oS").Single(), PluginHost.Values<double>(deTl, "oE").Single() });
            // The element load deconstructor shows the start of a trapezoid and says so.
            var deElTrap = new C.DeconstructElementLoad();
            // The trapezoidal load is fed into the element load deconstructor's EL input.
            PluginHost.Connect(trap, "TL", deElTrap, "EL");
            PluginHost.Solve(deElTrap);
            // Exactly one warning is expected, flagging that only the start of the trapezoid is
            // reported.
            Assert.Single(deElTrap.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            // Given by node ID 5, so no geometry is involved. Both a force and a moment are set,
            // so the deconstructor can be checked on each.
            var point = Run(new C.PointLoad(), ("P|ID", new GH_Integer(5)), ("F", new Vector3d(1, 2, 3)), ("M", new Vector3d(4, 5, 6)));
            var dePl = new C.DeconstructPointLoad();
            PluginHost.Connect(point, "PL", dePl, "PL");
            PluginHost.Solve(dePl);
            // The node ID survives the round trip unchanged.
            Assert.Equal(5, PluginHost.Values<int>(dePl, "NID").Single());
            Assert.Equal(new Vector3d(4, 5, 6), PluginHost.Values<Vector3d>(dePl, "M").Single());
            // A load of another kind is an error.
            var wrong = new C.DeconstructPointLoad();
            // The ElementLoad output is wired into the PointLoad input, so the deconstructor
            // receives a load of the wrong kind.
            PluginHost.Connect(global, "EL", wrong, "PL");
            PluginHost.Solve(wrong);
            // The error message names the type it actually got.
            Assert.Contains("Input is not a PointLoad. Got: ElementLoad", wrong.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void GravityLoadAndBodyForce_WeighTheBeamAndItsNodalMass()
        {
            // Density·A·L, using the same section and span as the cantilever.
            double beamMass = Steel.Density * Section.A * L;   // kg
            // Gravity with no inputs. It lands in case DL, which the reaction check below reads.
            var gravity = Run(new C.GravityLoad());
            // 100 kg in each direction at the tip, placed by point.
            var mass = Run(new C.NodalMass(), ("P|ID", new Point3d(L, 0, 0)), ("M", new Vector3d(100, 100, 100)));
            // −2 in Z in case BF. The checks below scale this by the mass and by 9.81, so it acts
            // as 2 g downward on all mass in the model.
            var body = Run(new C.BodyForce(), ("F", new Vector3d(0, 0, -2)), ("LC", "BF"));

            Model model = Cantilever(gravity, mass, body);

            // The DL root force is the beam weight alone, so gravity does not weigh the 100 kg
            // nodal mass.
            Assert.Equal(beamMass * 9.81, Root(model, "DL").Fz, 6);
            // The body force does include the nodal mass: 2·(beam + 100 kg)·9.81.
            Assert.Equal(2 * (beamMass + 100) * 9.81, Root(model, "BF").Fz, 6);
            // Once the beam's share, 2·m·9.81 at L/2, is taken from |My|, the rest is the 100 kg
            // tip mass at 2 g with lever arm L.
            Assert.Equal(100 * 9.81 * L * 2, System.Math.Abs(Root(model, "BF").My) - 2 * beamMass * 9.81 * L / 2, 3);

            // The second item has a negative X mass, so only the first item is kept.
            var negative = Run(new C.NodalMass(), ("P|ID", new object[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) }),
                ("M", new[] { new Vector3d(1, 1, 1), new Vector3d(-1, 0, 0) }));
            Assert.Single(PluginHost.Values<NodalMass>(negative, "NM"));
            Assert.Contains("1 item(s) have a negative mass or inertia component and were skipped.", negative.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void LoadToMass_TurnsTheWeightOfItsCasesIntoMass_ItsCheckBoxDropsADirection()
        {
            // A 9806 N downward point load at the tip, in the default DL case.
            var weight = Run(new C.PointLoad(), ("P|ID", new Point3d(L, 0, 0)), ("F", new Vector3d(0, 0, -9806)));
            var toMass = new C.LoadToMass();
            // Attributes must exist before the component can be rendered or clicked.
            toMass.CreateAttributes();
            GH_Canvas canvas = Render(toMass, out Bitmap bitmap);
            // The box rectangle is read from the attributes' field so that its centre can be
            // sampled and clicked.
            var box = (RectangleF)Field(toMass.Attributes, "checkX");
            // The filled dot of the ticked box is drawn.
            Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel((int)(box.X + box.Width / 2), (int)(box.Y + box.Height / 2)).ToArgb());
            // The click is reported as handled and unticks X.
            Assert.Equal(GH_ObjectResponse.Handled, Click(toMass, canvas, box));
            Assert.False(toMass.ApplyX);
            var chunk = new GH_Chunk("Component");
            // Write and Read go through a chunk, so the unticked X must survive the archive. Z,
            // never clicked, stays ticked.
            toMass.Write(chunk);
            var read = new C.LoadToMass();
            read.Read(chunk);
            Assert.False(read.ApplyX);
            Assert.True(read.ApplyZ);

            // The weight to be turned into mass is taken from DL, where the point load above sits.
            Run(read, ("LC", "DL"));
            // Both the point load and the configured LoadToMass go into one model.
            Model model = Cantilever(weight, read);
            var table = ModelMassCalculator.ComputeNodalMasses(model, new List<string>());
            // FindIndex gives the position in model.Nodes, which is how the mass table is indexed,
            // not the node Id.
            int tip = model.Nodes.FindIndex(n => n.Position.DistanceTo(new Point3(L, 0, 0)) < 1e-6);
            // Half of the beam mass, lumped at the tip node.
            double half = Steel.Density * Section.A * L / 2;
            // Index 0 is X. The tip holds only the beam's half, with none of the converted weight.
            Assert.Equal(half, table.MassKgByDof[0][tip], 6);
            // Index 2 is Z. The 9806 N weight comes back as 1000 kg on top of the beam's half, so
            // the conversion divides by 9.806.
            Assert.Equal(half + 1000, table.MassKgByDof[2][tip], 6);

            // Three cases with two factors is rejected. The error message lists 0, 1 or one factor
            // per case as the accepted counts.
            var mismatch = Run(new C.LoadToMass(), ("LC", new[] { "DL", "LL", "SL" }), ("F", new[] { 1.0, 0.5 }));
            Assert.Contains("Factors count (2) must be 0, 1, or equal to LoadCases count (3).", mismatch.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void LoadCombination_IsSolvedAsItsOwnCase_ExtraInputsAreNumbered_DuplicatesMerge()
        {
            // The dead load has no LC given, so it falls in DL.
            var dead = Run(new C.PointLoad(), ("P|ID", new Point3d(L, 0, 0)), ("F", new Vector3d(0, 0, -1000)));
            var live = Run(new C.PointLoad(), ("P|ID", new Point3d(L, 0, 0)), ("F", new Vector3d(0, 0, -500)), ("LC", "LL"));
            var combination = new C.LoadCombination();
            // A third input may be inserted after C1 and C2.
            Assert.True(combination.CanInsertParameter(GH_ParameterSide.Input, 2));
            combination.Params.RegisterInputParam(combination.CreateParameter(GH_ParameterSide.Input, 2), 2);
            // Maintenance renames the inserted parameter to C3, continuing the numbering.
            combination.VariableParameterMaintenance();
            Assert.Equal("C3", combination.Params.Input[2].NickName);
            // " DL " matches DL once trimmed. It counts as a duplicate and is merged rather than
            // making a third case.
            Run(combination, ("C1", "DL"), ("C2", "LL"), ("C3", " DL "));
            Assert.Contains("Duplicate load case names were merged.", combination.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            // The combination is solved as its own case, named from its distinct inputs joined by
            // '+'.
            Model model = Cantilever(dead, live, combination);
            // 1000 + 500 at unit factors.
            Assert.Equal(1500, Root(model, "DL+LL").Fz, 6);

            // Two names that are the same leave only one distinct case, which is an error.
            var single = Run(new C.LoadCombination(), ("C1", "DL"), ("C2", "DL"));
            Assert.Contains("At least 2 distinct load case names are required.", single.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void SortLoads_PutsEachKindInItsOwnOutput()
        {
            var p = new Point3(0, 0, 0);
            var v = new Vector3(0, 0, -1);
            var zero = new Vector3(0, 0, 0);
            // One load of each kind. The five-argument ElementLoad is expected in a different
            // output from the two-argument one.
            var loads = new Load[]
            {
                new PointLoad(p, v, zero), new ElementLoad(1, v), new ElementLoad(1, zero, v, zero, zero), new GravityLoad(v),
                new BodyForce(v), new LoadToMass(), new PointDisplacement(p, v, zero), new NodalMass(p, v),
                new SurfaceLoad(2, v), new FloorLoad(), Damping.Rayleigh(0.1, 0.001),
            };
            // The whole array goes into one list input.
            var sort = Run(new C.SortLoads(), ("L", loads));

            Assert.Empty(PluginHost.Problems(sort));
            // Output i must hold exactly load i, and the very same instance, so the loads are not
            // copied or rebuilt on the way through.
            for (int i = 0; i < 10; i++)
                Assert.Same(loads[i], PluginHost.Values<Load>(sort, sort.Params.Output[i].Name).Single());
        }

        /// <summary>A 1 m square of 2×2 shells in the XY plane.</summary>
        private static List<ShellElement> Plate()
        {
            // Four quads of 500 mm, so nodes sit on a 3×3 grid, and the springs below give one
            // item per shell.
            var shells = new List<ShellElement>();
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++)
                    shells.Add(ShellElement.FromPoints(new[] { new Point3(i * 500, j * 500, 0), new Point3((i + 1) * 500, j * 500, 0),
                        new Point3((i + 1) * 500, (j + 1) * 500, 0), new Point3(i * 500, (j + 1) * 500, 0) }, Steel, new CrossSection_Shell(10)));
            // All four shells are 10 mm thick.
            return shells;
        }

        [Fact]
        public void SurfaceLoadOnSurfaceSprings_SettlesThePlateByPressureOverStiffness()
        {
            var plate = Plate();
            // A pressure of 0.001 N/mm² on every shell.
            var pressure = Run(new C.SurfaceLoad(), ("SE", plate), ("P", 0.001));
            // 0.01 N/mm³ in each direction.
            var springs = Run(new S.SurfaceSpringSupport(), ("SE", plate), ("K", new Vector3d(0.01, 0.01, 0.01)));
            // One surface spring per shell, so four items.
            Assert.Equal(4, PluginHost.Values<SurfaceSpring>(springs, "S").Count);

            // The springs alone hold the plate, and no point supports are given.
            Model model = Analyse(plate, PluginHost.Output(springs, "S"), Outputs(pressure));

            // Uniform pressure on a uniform Winkler bed: a rigid settlement of p / k.
            Assert.All(model.Nodes, n => Assert.Equal(-0.1, model.Results["DL"].GetDisplacement(n.Id).Uz, 6));

            // A beam given where shells are expected.
            var beams = Run(new C.SurfaceLoad(), ("SE", Beam(new Point3(0, 0, 0), new Point3(1, 0, 0))), ("P", 1.0));
            // No surface load is made from the beam, which is an error. One warning is also
            // expected alongside it.
            Assert.Contains("No surface loads were created.", beams.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Single(beams.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void FloorRegionAndFloorLoad_SpreadThePressureOnTheEdgeBeams()
        {
            // Corners of a 2000 mm square, listed in order round the edge.
            var corners = new[] { new Point3(0, 0, 0), new Point3(L, 0, 0), new Point3(L, L, 0), new Point3(0, L, 0) };
            // The modulo closes the loop, giving a fourth beam from the last corner back to the
            // first.
            var beams = Enumerable.Range(0, 4).Select(i => Beam(corners[i], corners[(i + 1) % 4])).ToArray();
            // The floor region is built from the four edge beams.
            var region = Run(new C.FloorRegion(), ("E", beams));
            var floor = new C.FloorLoadComponent();
            PluginHost.Connect(region, "S", floor, "S");
            // Only P is set, so the mode and direction keep their defaults. The deconstructor
            // shows the direction as (0,0,−1).
            Run(floor, ("P", 0.001));
            Assert.Empty(PluginHost.Problems(floor));

            // All four corners are fixed, so the whole floor load reaches the reactions.
            Model model = Analyse(beams, corners.Select(Fixed), Outputs(floor));
            // Total vertical reaction is p·area = 0.001·4e6 = 4000 N, however the pressure is
            // shared among the beams.
            Assert.Equal(0.001 * L * L, model.Results["DL"].ReactionForces.Sum(r => r.Fz), 6);

            var deconstruct = new C.DeconstructFloorLoad();
            PluginHost.Connect(floor, "FL", deconstruct, "FL");
            PluginHost.Solve(deconstruct);
            // The deconstructed surface has a bounding box reaching the far corner (L, L, 0).
            var box = PluginHost.Values<Brep>(deconstruct, "S").Single().GetBoundingBox(true);
            Assert.Equal(new Point3d(L, L, 0), box.Max);
            Assert.Equal(0.001, PluginHost.Values<double>(deconstruct, "P").Single());
            Assert.Equal(new Vector3d(0, 0, -1), PluginHost.Values<Vector3d>(deconstruct, "D").Single());

            // A mode of 3 is outside the range 0 to 2 given in the error message.
            var badMode = Run(new C.FloorLoadComponent(), ("S", PluginHost.Output(region, "S").First()), ("P", 0.001), ("M", 3));
            Assert.Contains("Unknown mode '3'. Use 0 = TwoWay, 1 = OneWayX, or 2 = OneWayY.", badMode.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void PointDisplacement_ImposesTheTipSettlement()
        {
            // −10 mm in Z is imposed at the free tip.
            var settle = Run(new C.PointDisplacement(), ("P|ID", new Point3d(L, 0, 0)), ("D", new Vector3d(0, 0, -10)));
            Model model = Cantilever(settle);
            // The tip moves exactly by the imposed value, asserted to 9 decimals.
            Assert.Equal(-10, model.Results["DL"].GetDisplacement(NodeAt(model, new Point3(L, 0, 0))).Uz, 9);

            // No displacement is given. One warning is raised, but a PointDisplacement is still
            // produced.
            var zero = Run(new C.PointDisplacement(), ("P|ID", new GH_Integer(1)));
            Assert.Single(zero.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Single(PluginHost.Values<PointDisplacement>(zero, "PD"));
        }

        [Fact]
        public void SpringSupport_CarriesTheAxialLoadTogetherWithTheBeam_AndDeconstructs()
        {
            const double F = 1000;
            // The beam's own axial stiffness. The spring below is given the same stiffness in X.
            double axial = Steel.E * Section.A / L;
            // T gives one stiffness per translation. The −5 in Y comes back as Free with zero
            // stiffness.
            var spring = Run(new S.SpringSupport(), ("P|ID", new Point3d(L, 0, 0)), ("T", new Vector3d(axial, -5, 0)));
            var push = Run(new C.PointLoad(), ("P|ID", new Point3d(L, 0, 0)), ("F", new Vector3d(F, 0, 0)));

            // The root is fixed and the tip spring is added, both as support inputs.
            Model model = Analyse(new[] { Beam(new Point3(0, 0, 0), new Point3(L, 0, 0)) },
                new object[] { Fixed(new Point3(0, 0, 0)) }.Concat(PluginHost.Output(spring, "Supports")), Outputs(push));
            // The beam and the spring act in parallel, so u = F / (2·E·A/L).
            Assert.Equal(F / (2 * axial), model.Results["DL"].GetDisplacement(NodeAt(model, new Point3(L, 0, 0))).Ux, 9);

            var deconstruct = new S.DeconstructSupport();
            PluginHost.Connect(spring, "Supports", deconstruct, "S");
            PluginHost.Solve(deconstruct);
            // One entry per DOF, in the order DX, DY, DZ, RX, RY, RZ.
            Assert.Equal(new[] { "DX:Spring", "DY:Free", "DZ:Free", "RX:Free", "RY:Free", "RZ:Free" }, PluginHost.Values<string>(deconstruct, "T"));
            // The negative Y stiffness reads as 0.
            Assert.Equal(new Vector3d(axial, 0, 0), PluginHost.Values<Vector3d>(deconstruct, "TK").Single());

            // A surface spring has no node, so a warning is raised and no node ID is output.
            var surface = Run(new S.DeconstructSupport(), ("S", new SurfaceSpring(0, new Vector3(0, 0, 1))));
            Assert.Single(surface.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(PluginHost.Output(surface, "NID"));
        }

        [Fact]
        public void TimeHistoryLoads_ReachTheTimeHistorySolve()
        {
            // 1 gal steps: 10 mm/s² at the samples after the first.
            var function = Run(new C.TimeFunctionComponent(), ("dt", 0.01), ("V", new[] { 0.0, 1, 1, 1, 1 }), ("U", 2));
            // Five samples at 0.01 s give four intervals, 0.04 s.
            Assert.Equal(0.04, PluginHost.Values<double>(function, "D").Single(), 12);
            Assert.Equal(10, PluginHost.Values<double>(function, "Pk").Single(), 12);

            var ground = new C.GroundMotionComponent();
            var pattern = new C.TimeHistoryLoadComponent();
            var point = new C.TimeHistoryPointLoadComponent();
            // The point load's function input is named Fn, since its F is the force vector.
            foreach (var c in new GH_Component[] { ground, pattern, point }) PluginHost.Connect(function, "F", c, c is C.TimeHistoryPointLoadComponent ? "Fn" : "F");
            // Dir 1 with scale 2. The last ground acceleration checked below is (0, 20, 0), so
            // direction 1 is Y and the 10 mm/s² peak is doubled.
            Run(ground, ("Dir", 1), ("S", 2.0), ("LC", "GM"));
            // The pattern takes its spatial shape from the static DL case, which the dead point
            // load fills.
            Run(pattern, ("Src", "DL"), ("LC", "THL"));
            Run(point, ("P|ID", new Point3d(L, 0, 0)), ("F", new Vector3d(0, 0, -100)), ("LC", "THP"));
            var damping = Run(new C.DampingComponent(), ("f1", 1.0), ("h1", 0.02), ("f2", 10.0), ("h2", 0.02));
            // Equal ratios h at ω1, ω2: α = 2h·ω1·ω2 / (ω1 + ω2), β = 2h / (ω1 + ω2).
            double w1 = 2 * System.Math.PI, w2 = 20 * System.Math.PI;
            // With ω1 = 6.283 and ω2 = 62.83 rad/s, α = 0.04·394.8/69.12 ≈ 0.2285.
            Assert.Equal(0.04 * w1 * w2 / (w1 + w2), PluginHost.Values<double>(damping, "a").Single(), 12);
            // β = 0.04/69.12 ≈ 5.79e-4.
            Assert.Equal(0.04 / (w1 + w2), PluginHost.Values<double>(damping, "b").Single(), 12);
            var dead = Run(new C.PointLoad(), ("P|ID", new Point3d(L, 0, 0)), ("F", new Vector3d(0, 0, -1000)));

            GH_Component assemble = Assemble(new[] { Beam(new Point3(0, 0, 0), new Point3(L, 0, 0)) }, new[] { Fixed(new Point3(0, 0, 0)) },
                Outputs(ground, pattern, point, damping, dead));
            // The run only happens when Run is true.
            var history = Run(new RunTimeHistory(), ("Model", PluginHost.Output(assemble, "Model")), ("Run", true));

            Assert.Empty(PluginHost.Problems(history));
            // Only the three time history cases come back. The static DL and the damping are not
            // listed as cases.
            Assert.Equal(new[] { "GM", "THL", "THP" }, PluginHost.Values<string>(history, "LC").OrderBy(s => s));
            Model model = PluginHost.Values<Model>(history, "AnalyzedModel").Single();
            var results = model.TimeHistoryResults;
            // The last sample is 1 gal, or 10 mm/s², scaled by 2.
            Assert.Equal(new Vector3(0, 20, 0), results["GM"].GetGroundAcceleration(results["GM"].Times.Count - 1));
            // The step loads push the tip down (the dead load is the pattern of THL).
            int tip = NodeAt(model, new Point3(L, 0, 0));
            // The minimum Uz over all steps must be below zero for both step-load cases.
            foreach (var loadCase in new[] { "THL", "THP" })
                Assert.True(Enumerable.Range(0, results[loadCase].Times.Count).Min(s => results[loadCase].GetDisplacement(s, tip).Uz) < 0);

            // With the T and R inputs given instead of frequencies, α comes out 0.
            var modal = Run(new C.DampingComponent(), ("T", 2), ("R", new[] { 0.05 }));
            Assert.Equal(0.0, PluginHost.Values<double>(modal, "a").Single());
            // Only f1 is given, leaving the other three inputs missing, and two warnings are
            // expected.
            var missing = Run(new C.DampingComponent(), ("f1", 1.0));
            Assert.Equal(2, missing.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count);
        }
    }
}
