/*
 * The plug-in's part creators and their deconstructors (sections, material, truss/shell elements,
 * joints) run as the host runs them: inputs set on the parameters, upstream outputs handed on as
 * wires, then the outputs and runtime messages read back. The element and joint creators feed
 * AssembleModel and the static analysis, and the displacements are checked against values worked
 * by hand. The truss and joint canvas faces render into a bitmap and answer clicks; their settings
 * and the material preset survive Write and Read.
 */
using System.Collections.Generic;
using System.Linq;
using CrossSection = FEMur.CrossSections.CrossSection;
using CrossSection_Beam = FEMur.CrossSections.CrossSection_Beam;
using FEMur.Example;
using FEMur.Materials;
using FEMurGH.Components.CrossSections;
using FEMurGH.Components.Elements;
using FEMurGH.Components.Joints;
using FEMurGH.Components.Loads;
using FEMurGH.Components.Materials;
using FEMurGH.Components.Models;
using FEMurGH.Components.Results;
using FEMurGH.Components.Solver;
using FEMurGH.Components.Supports;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;
using CoreTruss = FEMur.Elements.TrussElement;

namespace FEMur.Tests
{
    /// <summary>
    /// Components are chained through their outputs' goo, as wires would chain them, and are
    /// checked against hand-worked section properties and displacements.
    /// </summary>
    public class ComponentPartsTests
    {
        /// <summary>The goo of an output, to be wired into another component's input.</summary>
        private static object[] Wire(GH_Component component, string output) => PluginHost.Output(component, output).ToArray<object>();

        /// <summary>
        /// Bundles a few items into one input list.
        /// </summary>
        private static object[] Items(params object[] items) => items;

        /// <summary>E = 200000 N/mm², ν = 0.3 from the Steel preset.</summary>
        private static OneDMaterial Steel() => Run(new OneDMaterial(), ("E", Items(200000.0)));

        /// <summary>A = 1000 mm², I = J = 1e6 mm⁴, no shear areas (no shear deformation).</summary>
        private static CrossSection_Custom Section() =>
            Run(new CrossSection_Custom(), ("A", Items(1000.0)), ("Iyy", Items(1e6)), ("Izz", Items(1e6)), ("J", Items(1e6)));

        /// <summary>A support at each point with the DOFs named in <paramref name="free"/> released.</summary>
        private static object[] Supports(Point3d[] points, params string[] free)
        {
            // Each DOF named in free is set to false. The rest keep the component's default, which
            // these tests rely on as held.
            var support = new Support();
            PluginHost.SetInput(support, "P|ID", points.Cast<object>().ToArray());
            foreach (string dof in free) PluginHost.SetInput(support, dof, false);
            // Run solves the support component before its Supports output is read.
            return Wire(Run(support), "Supports");
        }

        /// <summary>Assembles the parts, runs the static analysis and returns the displacements at <paramref name="at"/>.</summary>
        private static List<Vector3d> Displacements(object[] elements, object[] supports, object[] loads, object[] joints,
            Point3d[] at, out GH_Component analysis)
        {
            // joints may be null, meaning no joints are given.
            var model = Assemble(elements, supports, loads, joints);
            // A model error would make the displacements meaningless, so the helper fails fast
            // here.
            Assert.Empty(model.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            analysis = Analyse(Wire(model, "Model"));
            // One vector per point in at, in the same order, which callers index into.
            var nodal = Run(new NodalDisplacements(), ("AM", Wire(analysis, "AM")), ("P|ID", at.Cast<object>().ToArray()));
            return PluginHost.Values<Vector3d>(nodal, "D");
        }

        /// <summary>
        /// A single point load at a point, already turned into goo for the Loads input.
        /// </summary>
        private static object[] PointLoad(Point3d at, Vector3d force) =>
            Wire(Run(new FEMurGH.Components.Loads.PointLoad(), ("P|ID", Items(at)), ("F", Items(force))), "PointLoads");

        /// <summary>
        /// Each row holds the creator, its inputs, a core section built by hand with placeholder
        /// name "x" (the name is compared separately), and the expected name. In the Custom row Asy
        /// is −5 but the expected core value is 0.
        /// </summary>
        public static IEnumerable<object[]> Creators() => new[]
        {
            new object[] { new CrossSection_Pipe(), new[] { ("D", 114.3), ("t", 3.2) },
                new FEMur.CrossSections.CrossSection_Circle("x", 114.3, 3.2), "○-114x3" },
            new object[] { new CrossSection_C(), new[] { ("H", 200.0), ("B", 80.0), ("t_w", 6.0), ("t_f", 10.0) },
                new FEMur.CrossSections.CrossSection_C("x", 200, 80, 6, 10), "[-200x80x6x10" },
            new object[] { new CrossSection_CLipped(), new[] { ("H", 100.0), ("A", 50.0), ("B", 20.0), ("t", 2.3) },
                new FEMur.CrossSections.CrossSection_CLipped("x", 100, 50, 20, 2.3), "C-100x50x20x2.3" },
            new object[] { new CrossSection_T(), new[] { ("H", 200.0), ("B", 100.0), ("t_w", 5.5), ("t_f", 8.0), ("r", 10.0) },
                new FEMur.CrossSections.CrossSection_T("x", 200, 100, 5.5, 8, 10), "T-200x100x5.5x8" },
            new object[] { new CrossSection_Custom(), new[] { ("A", 1000.0), ("Iyy", 2e6), ("Izz", 3e6), ("J", 4e6), ("Asy", -5.0), ("Asz", 700.0) },
                new FEMur.CrossSections.CrossSection_Custom("x", 1000, 2e6, 3e6, 4e6, 0, 700), "Custom" },
        };

        /// <summary>
        /// Eight properties are compared as one array with exact equality. Any swap in the order in
        /// which a creator passes its dimensions to the core would show up as a mismatch.
        /// </summary>
        [Theory]
        [MemberData(nameof(Creators))]
        public void SectionCreator_HandsItsDimensionsToTheCoreInOrderAndNamesTheSection(GH_Component creator, (string, double)[] inputs,
            CrossSection_Beam expected, string name)
        {
            // The tuples are recast to (string, object) to match Run's input pairs.
            var section = (CrossSection_Beam)PluginHost.Values<CrossSection>(
                Run(creator, inputs.Select(i => (i.Item1, (object)i.Item2)).ToArray()), "CS").Single();

            Assert.Equal(expected.GetType(), section.GetType());
            // The name is compared verbatim. For the pipe, 114.3 × 3.2 prints as 114x3.
            Assert.Equal(name, section.Name);
            Assert.Equal(new[] { expected.A, expected.Asy, expected.Asz, expected.Iyy, expected.Izz, expected.J, expected.Cy, expected.Cz },
                new[] { section.A, section.Asy, section.Asz, section.Iyy, section.Izz, section.J, section.Cy, section.Cz });
        }

        [Fact]
        public void DeconstructCrossSection_GivesTheAngleSectionsPropertiesWorkedByHand()
        {
            // An L section with legs of 100 and 75 mm, 6.5 mm thick, wired straight into the
            // deconstructor.
            var parts = Run(new DeconstructCrossSection(), ("CS", Wire(Run(new CrossSection_L(),
                ("A", Items(100.0)), ("B", Items(75.0)), ("t", Items(6.5))), "CS")));

            double Number(string output) => PluginHost.Values<double>(parts, output).Single();
            Assert.Equal("L-100x75x6.5", PluginHost.Values<string>(parts, "Name").Single());
            // Legs 100×6.5 and (75−6.5)×6.5; shear areas 5/6 of each leg; J = (A + B − t)·t³/3.
            Assert.Equal(650 + 68.5 * 6.5, Number("A"), 9);
            // Each shear area uses the full leg length: 406.25 for the 75 leg and about 541.67 for
            // the 100 leg.
            Assert.Equal(5.0 / 6 * 75 * 6.5, Number("Asy"), 9);
            Assert.Equal(5.0 / 6 * 100 * 6.5, Number("Asz"), 9);
            // 168.5·274.625/3 ≈ 15424.8 mm⁴.
            Assert.Equal(168.5 * 6.5 * 6.5 * 6.5 / 3, Number("J"), 6);
            // Centroid height above the heel: (650·50 + 445.25·3.25) / 1095.25; width: (650·3.25 + 445.25·40.75) / 1095.25.
            Assert.Equal((650 * 50 + 445.25 * 3.25) / 1095.25, Number("Cy"), 9);
            // ≈ 18.495 mm.
            Assert.Equal((650 * 3.25 + 445.25 * 40.75) / 1095.25, Number("Cz"), 9);
        }

        [Fact]
        public void SectionChecks_RejectAClosedPipeAZeroShellAZeroAreaAndAShellInTheBeamDeconstructor()
        {
            // A 50 mm wall on a 100 mm diameter reaches the centre.
            var pipe = Run(new CrossSection_Pipe(), ("D", Items(100.0)), ("t", Items(50.0)));
            Assert.Single(pipe.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // The rejected pipe gives no section at all.
            Assert.Empty(PluginHost.Output(pipe, "CS"));

            Assert.Contains("Thickness must be positive.", Run(new CrossSection_Shell(), ("t", Items(0.0))).RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // Only A is invalid here. The other inputs are the same as in the valid Section
            // helper.
            var custom = Run(new CrossSection_Custom(), ("A", Items(0.0)), ("Iyy", Items(1e6)), ("Izz", Items(1e6)), ("J", Items(1e6)));
            Assert.Contains("A must be greater than 0.", custom.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(PluginHost.Output(custom, "CS"));

            var shell = Run(new CrossSection_Shell(), ("t", Items(12.0)));
            // A shell is named from its thickness.
            Assert.Equal("PL-12", PluginHost.Values<CrossSection>(shell, "CS").Single().Name);
            var parts = Run(new DeconstructCrossSection(), ("CS", Wire(shell, "CS")));
            // A shell section is refused by the beam section deconstructor, and no properties are
            // output.
            Assert.Contains("Input is not a beam cross-section. Got: CrossSection_Shell", parts.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(PluginHost.Output(parts, "A"));
        }

        [Fact]
        public void Material_PresetSurvivesWriteAndRead_AGivenGIsKept_AndANonIsotropicνComesFromEAndG()
        {
            // The preset is what the right-click menu sets; a file holds it as an int (2 = Concrete).
            var chunk = new GH_Chunk("Component");
            // The chunk is written by hand, as a file would hold it, with no component involved.
            chunk.SetInt32("MaterialPreset", 2);
            var material = new OneDMaterial();
            material.Read(chunk);
            var saved = new GH_Chunk("Component");
            // Written back out, so a second Read proves the preset survives the whole round trip.
            material.Write(saved);
            var reread = new OneDMaterial();
            reread.Read(saved);
            // Setting G by hand overrides the preset's shear modulus.
            Run(reread, ("G", Items(11000.0)));

            var parts = Run(new Deconstruct1DMaterial(), ("Mat", Wire(reread, "Mat")));
            double Number(string output) => PluginHost.Values<double>(parts, output).Single();
            Assert.Equal("Concrete", PluginHost.Values<string>(parts, "Name").Single());
            // ν stays at the preset's 0.2 even with G given. It is not worked out from 30000/22000
            // − 1.
            Assert.Equal(new[] { 2.4e-6, 30000, 11000, 0.2 }, new[] { Number("ρ"), Number("E"), Number("G"), Number("ν") });

            // ν = E / 2G − 1 = 1000 / 800 − 1, with a warning and a remark.
            parts = Run(new Deconstruct1DMaterial(), ("Mat", Items(new Material_Orthotropic("O", "Timber", 5e-7, 1000, 500, 500, 400, 300, 300, 0.3, 0.3, 0.3))));
            Assert.Equal(0.25, Number("ν"), 12);
            Assert.Single(parts.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            // One warning and one remark are expected for the derived ν.
            Assert.Single(parts.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
        }

        [Fact]
        public void TrussElement_BarsAlongAPolylineCarryTheirAxialLoadInTheAnalysis()
        {
            // The repeated vertex gives a zero-length segment, which is skipped.
            var polyline = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 0, 0), new Point3d(2000, 0, 0) });
            // Four vertices give three segments, one of them zero-length.
            var truss = Run(new TrussElement(), ("PL", Items(polyline)), ("M", Wire(Steel(), "Mat")), ("CS", Wire(Section(), "CS")));
            // Only the two real bars are made.
            Assert.Equal(2, PluginHost.Values<CoreTruss>(truss, "TE").Count);
            // Three points come back, matching the distinct vertices.
            Assert.Equal(3, PluginHost.Output(truss, "P").Count());
            // One warning is raised for the skipped zero-length segment.
            Assert.Single(truss.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            var ends = new[] { new Point3d(1000, 0, 0), new Point3d(2000, 0, 0) };
            // The origin is fully held. Both ends keep every DOF but X held, so the bars act in
            // pure axial tension.
            var u = Displacements(Wire(truss, "TE"), Supports(new[] { new Point3d(0, 0, 0) }).Concat(Supports(ends, "DX")).ToArray(),
                PointLoad(ends[1], new Vector3d(10000, 0, 0)), null, ends, out _);

            // Each bar stretches F·L / (E·A) = 10000·1000 / (200000·1000) = 0.05 mm.
            Assert.Equal(0.05, u[0].X, 9);
            // The two bars act in series, so 2·0.05 mm.
            Assert.Equal(0.10, u[1].X, 9);
        }

        [Fact]
        public void TrussElement_CanvasRadioPicksTheKind_TheModeSurvivesWriteAndRead_AndPulledCompressionBarsAreRegularized()
        {
            var truss = new TrussElement();
            // The canvas face is clicked on the radio button, which sets the mode.
            RenderAndClick(truss, "compressionRadio");
            Assert.Equal(TrussMode.CompressionOnly, truss.Mode);
            var chunk = new GH_Chunk("Component");
            truss.Write(chunk);
            var reread = new TrussElement();
            reread.Read(chunk);
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(1000, 0, 0));
            Run(reread, ("PL", Items(line)), ("M", Wire(Steel(), "Mat")), ("CS", Wire(Section(), "CS")));
            // The mode read back from the archive decides which core element type is built.
            Assert.IsType<FEMur.Elements.CompressionOnlyTrussElement>(PluginHost.Values<CoreTruss>(reread, "TE").Single());

            // Pulled, the only bar goes inactive: the analysis warns of the mechanism instead of failing.
            var tip = new Point3d(1000, 0, 0);
            // The bar is fixed at the origin and free only in X at the tip, then pulled in
            // tension.
            Displacements(Wire(reread, "TE"), Supports(new[] { new Point3d(0, 0, 0) }).Concat(Supports(new[] { tip }, "DX")).ToArray(),
                PointLoad(tip, new Vector3d(1000, 0, 0)), null, new[] { tip }, out GH_Component analysis);
            Assert.Empty(analysis.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // The W output carries the regularisation warning. No error is expected.
            Assert.Contains(PluginHost.Values<string>(analysis, "W"), w => w.Contains("automatic regularization"));
        }

        [Fact]
        public void DeconstructTrussAndBeamElement_GiveBackTheirPartsAndRejectTheOtherKind()
        {
            var material = Wire(Steel(), "Mat");
            var section = Wire(Section(), "CS");
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 1000, 0));
            // β is given as 15 so that it can be read back.
            var truss = Run(new TrussElement(), ("PL", Items(line)), ("M", material), ("CS", section), ("β", Items(15.0)));
            var beam = Run(new FEMurGH.Components.Elements.BeamElement(), ("PL", Items(line)), ("M", material), ("CS", section));

            var trussParts = Run(new DeconstructTrussElement(), ("TE", Wire(truss, "TE")));
            Assert.Equal(new Line(new Point3d(0, 0, 0), new Point3d(0, 1000, 0)), PluginHost.Values<Line>(trussParts, "L").Single());
            Assert.Equal(15.0, PluginHost.Values<double>(trussParts, "β").Single());
            // The Custom section's name shows that the section object came through.
            Assert.Equal("Custom", PluginHost.Values<CrossSection>(trussParts, "CS").Single().Name);

            // A beam element given to the truss deconstructor.
            Assert.Contains("Input is not a TrussElement. Got: BeamElement",
                Run(new DeconstructTrussElement(), ("TE", Wire(beam, "BeamElements"))).RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Contains("Input is not a BeamElement. Got: TrussElement",
                Run(new DeconstructBeamElement(), ("BE", Wire(truss, "TE"))).RuntimeMessages(GH_RuntimeMessageLevel.Error));
            // The beam runs from the origin to (0, 1000, 0), so its length is 1000.
            Assert.Equal(1000, PluginHost.Values<Line>(Run(new DeconstructBeamElement(), ("BE", Wire(beam, "BeamElements"))), "L").Single().Length, 9);
        }

        /// <summary>Shell elements, 10 mm thick, from a unit quad (1 m) and, when asked, a triangle beside it.</summary>
        private static GH_Component Shells(bool withTriangle)
        {
            // Vertex 4 at (2000, 0, 0) is used only by the triangle.
            var mesh = new Mesh();
            foreach (var p in new[] { new Point3d(0, 0, 0), new Point3d(1000, 0, 0), new Point3d(1000, 1000, 0), new Point3d(0, 1000, 0), new Point3d(2000, 0, 0) })
                mesh.Vertices.Add(p);
            mesh.Faces.AddFace(0, 1, 2, 3);
            // The triangle shares the quad's edge from vertex 1 to vertex 2.
            if (withTriangle) mesh.Faces.AddFace(1, 4, 2);
            return Run(new FEMurGH.Components.Elements.ShellElement(), ("M", Items(mesh)), ("Mat", Wire(Steel(), "Mat")),
                ("CS", Wire(Run(new CrossSection_Shell(), ("t", Items(10.0))), "CS")));
        }

        [Fact]
        public void ShellElement_APlateInUniaxialTensionStretchesAndNarrowsAsTheClosedForm()
        {
            // A single 1000 mm quad, 10 mm thick.
            var shells = Shells(false);

            // Out-of-plane DOFs held everywhere; the left edge held in X, its lower corner also in Y,
            // the lower right corner in Y; 5 kN pulls on each right corner.
            var supports = Supports(new[] { new Point3d(0, 0, 0) })
                .Concat(Supports(new[] { new Point3d(0, 1000, 0) }, "DY"))
                .Concat(Supports(new[] { new Point3d(1000, 0, 0) }, "DX"))
                .Concat(Supports(new[] { new Point3d(1000, 1000, 0) }, "DX", "DY")).ToArray();
            // Two corner loads add up to 10 kN over a 1000 × 10 mm edge.
            var loads = PointLoad(new Point3d(1000, 0, 0), new Vector3d(5000, 0, 0))
                .Concat(PointLoad(new Point3d(1000, 1000, 0), new Vector3d(5000, 0, 0))).ToArray();
            // Only the top right corner is read.
            var u = Displacements(Wire(shells, "SE"), supports, loads, null, new[] { new Point3d(1000, 1000, 0) }, out _).Single();

            // σ = 10000 / (1000·10) = 1 N/mm²: u = σ·L / E = 0.005 mm, v = −ν·σ·B / E = −0.0015 mm.
            Assert.Equal(0.005, u.X, 9);
            // The closed-form values are met to 9 decimals, so the quad carries the uniform stress
            // with no discretisation error.
            Assert.Equal(-0.0015, u.Y, 9);
        }

        [Fact]
        public void DeconstructShellElement_GivesFacesThicknessAndAxes_AndSortElementSplitsByKind()
        {
            // The quad and the triangle together, to get both face sizes.
            var shells = Shells(true);
            var line = new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 0, 1000));
            var truss = Run(new TrussElement(), ("PL", Items(line)), ("M", Wire(Steel(), "Mat")), ("CS", Wire(Section(), "CS")));
            // The mode is changed after a first run, and Solve rebuilds the output so that it
            // holds a tension-only bar.
            truss.SetMode(TrussMode.TensionOnly);
            PluginHost.Solve(truss);

            // Both shells and the truss go into one input. The truss must be skipped.
            var parts = Run(new DeconstructShellElement(), ("SE", Wire(shells, "SE").Concat(Wire(truss, "TE")).ToArray()));
            // The quad's face has 4 vertices and the triangle's has 3.
            Assert.Equal(new[] { 4, 3 }, PluginHost.Values<Mesh>(parts, "F").Select(m => m.Vertices.Count));
            Assert.Equal(new[] { 10.0, 10.0 }, PluginHost.Values<double>(parts, "t"));
            // Both faces lie in the XY plane.
            Assert.All(PluginHost.Values<Vector3d>(parts, "Z"), z => Assert.Equal(new Vector3d(0, 0, 1), z));
            Assert.All(PluginHost.Values<Vector3d>(parts, "X"), x => Assert.Equal(new Vector3d(1, 0, 0), x));
            Assert.Contains("Skipped 1 element(s) that are not ShellElements.", parts.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            // The same mixed list is sorted by kind.
            var sorted = Run(new SortElement(), ("E", Wire(shells, "SE").Concat(Wire(truss, "TE")).ToArray()));
            // No beams were given, so BE is empty.
            Assert.Empty(PluginHost.Output(sorted, "BE"));
            // The tension-only mode is kept through the sort.
            Assert.IsType<FEMur.Elements.TensionOnlyTrussElement>(PluginHost.Values<CoreTruss>(sorted, "TE").Single());
            Assert.Equal(2, PluginHost.Output(sorted, "SE").Count());
        }

        /// <summary>Two 1 m beams along X from the origin, sharing the node at x = 1000.</summary>
        private static GH_Component TwoBeams() => Run(new FEMurGH.Components.Elements.BeamElement(),
            ("PL", Items(new LineCurve(new Point3d(0, 0, 0), new Point3d(1000, 0, 0)), new LineCurve(new Point3d(1000, 0, 0), new Point3d(2000, 0, 0)))),
            ("M", Wire(Steel(), "Mat")), ("CS", Wire(Section(), "CS")));

        /// <summary>Midspan deflection of the two beams, both far ends fixed, 1 kN down at midspan.</summary>
        private static double MidspanDeflection(GH_Component beams, object[] joints)
        {
            // The node shared by the two beams.
            var mid = new Point3d(1000, 0, 0);
            // Both far ends are fully held, since no DOF is released.
            return Displacements(Wire(beams, "BeamElements"), Supports(new[] { new Point3d(0, 0, 0), new Point3d(2000, 0, 0) }),
                PointLoad(mid, new Vector3d(0, 0, -1000)), joints, new[] { mid }, out _).Single().Z;
        }

        [Fact]
        public void JointComponent_CanvasReleasesTheSecondBeamsStartIntoAHingeThatTheAnalysisHonours()
        {
            // Two beams meet at x = 1000.
            var beams = TwoBeams();
            var joint = new JointComponent();
            // The three start rotation boxes are clicked in turn.
            RenderAndClick(joint, "startRxCheckBox", "startRyCheckBox", "startRzCheckBox");
            // Skip(1) gives only the second beam, whose start is the shared midspan node.
            Run(joint, ("E|ID", Wire(beams, "BeamElements").Skip(1).ToArray()));
            var made = PluginHost.Values<FEMur.Joints.Joint>(joint, "J").Single();
            Assert.Equal("Pin-Rigid", made.Name);
            // Twelve flags: translations then rotations at the start, then at the end. Only
            // indices 3 to 5, the start rotations, are released.
            Assert.Equal(Enumerable.Range(0, 12).Select(i => i is < 3 or > 5), made.IsFixed);

            // Fixed-fixed, P·(2L)³ / 192EI = 1000·8e9 / (192·2e11); hinged at midspan the two
            // cantilevers share the load: P·L³ / (3EI + 3EI) = 1e12 / 1.2e12.
            Assert.Equal(-8e12 / 3.84e13, MidspanDeflection(beams, null), 9);
            // −1e12/1.2e12 ≈ −0.8333 mm, four times the fixed-fixed value.
            Assert.Equal(-1e12 / 1.2e12, MidspanDeflection(beams, Wire(joint, "J")), 9);
        }

        [Fact]
        public void JointComponent_ReleasesSurviveWriteAndRead_AndIdsAreTakenFromIntegersAndText()
        {
            var joint = new JointComponent();
            // StartRY is toggled in code, without the canvas.
            joint.ToggleStartRY();
            var chunk = new GH_Chunk("Component");
            joint.Write(chunk);
            var reread = new JointComponent();
            reread.Read(chunk);
            // The release survives Write and Read.
            Assert.True(reread.StartRY);

            var shell = Wire(Shells(false), "SE");
            // 4.0 counts as an integer and "5" parses as one. The 2.5, the "x" and the shell
            // element give no joint.
            Run(reread, ("E|ID", Items(new GH_Integer(3), new GH_Number(4.0), new GH_String("5"), new GH_Number(2.5), new GH_String("x")).Concat(shell).ToArray()));

            var joints = PluginHost.Values<FEMur.Joints.Joint>(reread, "J");
            // Joints are made in input order.
            Assert.Equal(new[] { 3, 4, 5 }, joints.Select(j => j.ElementId));
            Assert.All(joints, j => Assert.Equal("Partial-Rigid", j.Name));
            // Index 4 is the start's RY, which is released in every joint made.
            Assert.All(joints, j => Assert.False(j.IsFixed[4]));
            // Three warnings are expected alongside the three joints made.
            Assert.Equal(3, reread.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count);
        }

        [Fact]
        public void JointProperty_SpringAtTheFixedEndIsDeconstructedAndSoftensTheBeam()
        {
            var beams = TwoBeams();
            // Take(1) gives the first beam, whose start is the fixed support at the origin. The
            // "x" item is expected to raise the single warning below.
            var property = Run(new JointProperty(), ("E|ID", Wire(beams, "BeamElements").Take(1).Concat(Items(new GH_String("x"))).ToArray()),
                ("SR", Items(new Vector3d(-1, 5e6, 0))));
            // One warning is raised. The −1 and 0 in SR are not warned about.
            Assert.Single(property.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            var parts = Run(new DeconstructJoint(), ("J", Wire(property, "J")));
            // The −1 and the 0 read back as fixed. Only the second component is a spring.
            Assert.Equal(new[] { true, false, true }, PluginHost.Values<bool>(parts, "iRF"));
            // The fixed components carry infinite stiffness.
            Assert.Equal(new Vector3d(double.PositiveInfinity, 5e6, double.PositiveInfinity), PluginHost.Values<Vector3d>(parts, "iRK").Single());
            // The 1 in the name marks which component is a spring.
            Assert.Equal("Spring(1)-Rigid", PluginHost.Values<FEMur.Joints.Joint>(property, "J").Single().Name);

            // Solved by hand on the free DOFs (beam end rotation at the spring, midspan w and θ) with
            // EI = 2e11, L = 1000, k = 5e6: w = −0.3626543209876543 mm.
            Assert.Equal(-0.3626543209876543, MidspanDeflection(beams, Wire(property, "J")), 9);
        }
    }
}
