/*
 * The static result components (3.Result) as the host runs them: creators feed AssembleModel, the
 * static analysis solves, and the analysed model goes into each result component (ModelMass takes
 * an unsolved one). Outputs are checked against closed forms - a cantilever beam, a membrane plate
 * in tension, a plate strip bent as a cantilever, a plate on surface springs - and every strain
 * energy against the work of its loads, 1/2 F.u. Selection branches (nodes, elements, load cases)
 * are grouped with them. ShellForceView's preview is read from a recording DisplayPipeline, and its
 * canvas face renders into a Bitmap and answers clicks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FEMur.Common.Units;
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Example;
using FEMur.Geometry;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Supports;
using FEMurGH.Common.Drawing;
using FEMurGH.Components.Models;
using FEMurGH.Components.Results;
using FEMurGH.Components.Solver;
using FEMurGH.Goo;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;
using C = FEMurGH.Components.Loads;
using S = FEMurGH.Components.Supports;

namespace FEMur.Tests
{
    public class ComponentResultsTests
    {
        private const double L = 2000, F = 1000, E = 205000, Nu = 0.3;
        private const double A = 500, T = 10, P = 5000; // plate element size, thickness, nodal load
        private static readonly Material Steel = new Material_Isotropic("Steel", "S", E, Nu, 7.85e-6);
        private static readonly CrossSection_Beam Section = new CrossSection_Box("100x200", 100, 200, 0, 0);

        /// <summary>Vectors equal to 1e-6 (N, N*mm, kg).</summary>
        private static void Near(IEnumerable<Vector3d> expected, IEnumerable<Vector3d> actual) =>
            Assert.All(expected.Zip(actual, (e, a) => (e - a).Length).Append(expected.Count() - actual.Count()), gap => Assert.Equal(0, gap, 6));

        private static Support Restrain(Point3 at, params int[] dofs) => Support.AtPoint(at,
            Enumerable.Range(0, 6).Select(d => dofs.Contains(d) ? SupportCondition.Fixed : SupportCondition.Free).ToArray(), new double[6]);

        private static Support Fixed(Point3 at) => Restrain(at, 0, 1, 2, 3, 4, 5);

        private static PointLoad Load(Point3 at, Vector3 force, string loadCase = "DL") =>
            new PointLoad(at, force, new Vector3(0, 0, 0)) { LoadCase = loadCase };

        private static ShellElement Quad(double x0) => ShellElement.FromPoints(new[] { new Point3(x0, 0, 0), new Point3(x0 + A, 0, 0),
            new Point3(x0 + A, A, 0), new Point3(x0, A, 0) }, Steel, new CrossSection_Shell(T));

        private static BeamElement Beam() => BeamElement.FromPoints(new Point3(0, 0, 0), new Point3(L, 0, 0), Steel, Section);

        /// <summary>A 2 m cantilever along X fixed at the origin: case DL pushes its tip down by F, case LL sideways by F.</summary>
        private static Model Cantilever() => Analyse(new object[] { Beam() }, new object[] { Fixed(new Point3(0, 0, 0)) },
            new object[] { Load(new Point3(L, 0, 0), new Vector3(0, 0, -F)), Load(new Point3(L, 0, 0), new Vector3(0, F, 0), "LL") });

        /// <summary>Timoshenko tip deflection of the cantilever bent about the section axis of inertia b·h³/12.</summary>
        private static double TipDeflection(double b, double h) =>
            F * L * L * L / (3 * E * b * h * h * h / 12) + F * L / (5.0 / 6.0 * E / (2 * (1 + Nu)) * b * h);

        /// <summary>One 500 mm square plate, its left edge held in X (one corner in Y), pulled along X by P at both right corners.</summary>
        private static Model MembranePlate() => Analyse(new object[] { Quad(0) },
            new object[] { Fixed(new Point3(0, 0, 0)), Restrain(new Point3(0, A, 0), 0, 2, 3, 4, 5),
                Restrain(new Point3(A, 0, 0), 2, 3, 4, 5), Restrain(new Point3(A, A, 0), 2, 3, 4, 5) },
            new object[] { Load(new Point3(A, 0, 0), new Vector3(P, 0, 0)), Load(new Point3(A, A, 0), new Vector3(P, 0, 0)) });

        /// <summary>A strip of two plates, 1000 x 500, clamped at x = 0 and pushed down by P at both tip corners.</summary>
        private static Model PlateStrip() => Analyse(new object[] { Quad(0), Quad(A) },
            new object[] { Fixed(new Point3(0, 0, 0)), Fixed(new Point3(0, A, 0)) },
            new object[] { Load(new Point3(2 * A, 0, 0), new Vector3(0, 0, -P)), Load(new Point3(2 * A, A, 0), new Vector3(0, 0, -P)) });

        [Fact]
        public void NodalDisplacements_PickNodesByPointIdOrText_ForTheNamedCaseOrTheSumOfAll()
        {
            Model model = Cantilever();
            var picked = Run(new NodalDisplacements(), ("AM", model), ("LC", "DL"),
                ("P|ID", new object[] { new Point3d(L, 0, 0), 1, "0", 1.5, "x", new Point3d(5, 5, 5) }));

            var d = PluginHost.Values<Vector3d>(picked, "D");
            Assert.Equal(3, d.Count);
            Assert.Equal(-TipDeflection(100, 200), d[0].Z, 9);
            Assert.Equal(d[0], d[1]);
            Assert.Equal(Vector3d.Zero, d[2]);
            Assert.Equal(3, picked.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Count); // 1.5, "x", and no node at (5, 5, 5)

            // No case named: the sum of DL and LL, every node.
            var all = Run(new NodalDisplacements(), ("AM", model));
            Vector3d tip = PluginHost.Values<Vector3d>(all, "D")[1];
            Assert.Equal(TipDeflection(200, 100), tip.Y, 9);
            Assert.Equal(d[0].Z, tip.Z, 12);
        }

        [Fact]
        public void ReactionForces_OfTheNamedCase_ZeroWithAWarningAtAFreeNode_ErrorForAnUnknownCase()
        {
            var reactions = Run(new ReactionForces(), ("AM", Cantilever()), ("P|ID", new object[] { 0, 1 }), ("LC", new[] { "LL", "XX" }));

            Near(new[] { new Vector3d(0, -F, 0), Vector3d.Zero }, PluginHost.Values<Vector3d>(reactions, "RF"));
            Near(new[] { new Vector3d(0, 0, -F * L), Vector3d.Zero }, PluginHost.Values<Vector3d>(reactions, "RM"));
            Assert.Equal(new[] { "Node ID 1 has no support condition. Reaction force is zero." }, reactions.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Equal(new[] { "Load case 'XX' not found in results. Available: DL, LL" }, reactions.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void BeamForces_AddTheNamedCases_IgnoreBlankNames_AndGiveNothingForAnUnknownCase()
        {
            Model model = Cantilever();
            Vector3d Mi(params string[] cases) => PluginHost.Values<Vector3d>(Run(new BeamForces(), ("AM", model), ("LC", cases)), "Mi").Single();

            Vector3d both = Mi("DL", "LL");
            Near(new[] { both, both }, new[] { Mi("DL") + Mi("LL"), Mi(" ") });
            Assert.Equal(F * L, System.Math.Abs(both.Y), 6);
            Assert.Equal(F * L, System.Math.Abs(both.Z), 6);

            var mid = Run(new BeamForces(), ("AM", model));
            Near(new[] { both / 2 }, PluginHost.Values<Vector3d>(mid, "Mmid"));
            Assert.Equal(0, PluginHost.Values<Vector3d>(mid, "Mj").Single().Length, 6);

            var unknown = Run(new BeamForces(), ("AM", model), ("LC", "XX"));
            Assert.Empty(PluginHost.Values<Vector3d>(unknown, "Fi"));
            Assert.Contains("No element stresses available for the specified load cases.", unknown.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Single(unknown.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void DeformationEnergy_OfTheCantilever_IsHalfTheWorkOfItsLoad()
        {
            Model model = Cantilever();
            double work = 0.5 * F * TipDeflection(100, 200);

            var one = Run(new DeformationEnergy(), ("AM", model), ("LC", "DL"), ("E|ID", new object[] { 0, 7 }));
            Assert.Equal(work, PluginHost.Values<double>(one, "U_total").Single(), 9);
            Assert.Equal(work, PluginHost.Values<double>(one, "U_elem").Single(), 9);
            Assert.Equal(0, PluginHost.Values<double>(one, "U_axial").Single());
            Assert.Equal(new[] { "Input[1]: Element ID 7 not found in model." }, one.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            // Both cases: their works add, and without elements only the totals are given.
            var both = Run(new DeformationEnergy(), ("AM", model));
            Assert.Equal(work + 0.5 * F * TipDeflection(200, 100), PluginHost.Values<double>(both, "U_total").Single(), 9);
            Assert.Empty(PluginHost.Values<double>(both, "U_elem"));
        }

        [Fact]
        public void ShellForces_TensionIsLoadOverWidth_BendingStressIsSixMOverTSquared_TopAgainstBottom()
        {
            Model model = MembranePlate();
            var forces = Run(new ShellForces(), ("AM", model));
            Assert.Empty(PluginHost.Problems(forces));

            double n = 2 * P / A, sigma = n / T;
            Assert.Equal(new[] { model.Elements[0].Id }, PluginHost.Values<int>(forces, "ID"));
            Assert.Equal(model.Elements[0].NodeIds, PluginHost.Values<int>(forces, "NID"));
            Near(Enumerable.Repeat(new Vector3d(n, 0, 0), 4), PluginHost.Values<Vector3d>(forces, "N"));
            Near(Enumerable.Repeat(new Vector3d(sigma, 0, 0), 4), PluginHost.Values<Vector3d>(forces, "SBot"));
            Near(Enumerable.Repeat(new Vector3d(sigma, sigma, 0), 4), PluginHost.Values<Vector3d>(forces, "vM"));
            Assert.All(PluginHost.Values<Vector3d>(forces, "Tmax"), v => Assert.Equal(sigma / 2, v.X, 9));

            // The bent strip: two branches of four nodes; the top face in tension, the bottom in compression.
            var bent = Run(new ShellForces(), ("AM", PlateStrip()));
            Assert.Equal(2, bent.Params.Output[1].VolatileData.PathCount);
            var m = PluginHost.Values<Vector3d>(bent, "M");
            Near(m.Select(v => 6 * v / (T * T)), PluginHost.Values<Vector3d>(bent, "STop"));
            Near(m.Select(v => -6 * v / (T * T)), PluginHost.Values<Vector3d>(bent, "SBot"));
            Assert.True(m[0].X > 0);
        }

        [Fact]
        public void ShellDeformationEnergy_IsHalfTheWorkOfTheLoads_AsMembraneOrBendingEnergy()
        {
            // Tension: u = 2P / (E t) at both loaded corners; all of it membrane energy.
            var membrane = Run(new ShellDeformationEnergy(), ("AM", MembranePlate()));
            double work = 0.5 * 2 * P * (2 * P / (E * T));
            Assert.Equal(work, PluginHost.Values<double>(membrane, "Sum").Single(), 9);
            Assert.Equal(work, PluginHost.Values<double>(membrane, "Em").Single(), 9);
            Assert.Equal(0, PluginHost.Values<double>(membrane, "Eb").Single(), 9);

            // Bending: the two elements' energies add up to the work of the tip loads.
            Model strip = PlateStrip();
            double tip = strip.Results["DL"].NodalDisplacements.Where(d => d.Uz != 0).Min(d => d.Uz);
            var bending = Run(new ShellDeformationEnergy(), ("AM", strip));
            Assert.Equal(0.5 * 2 * P * -tip, PluginHost.Values<double>(bending, "Sum").Single(), 6);
            Assert.Equal(PluginHost.Values<double>(bending, "E"), PluginHost.Values<double>(bending, "Eb"));
            Assert.All(PluginHost.Values<double>(bending, "Em"), e => Assert.Equal(0, e, 9));

            // An element as drawn (no id yet) is found by its centroid; the sum covers it alone.
            var second = Run(new ShellDeformationEnergy(), ("AM", strip), ("E|ID", new GH_Element(Quad(A))));
            Assert.Equal(new[] { strip.Elements[1].Id }, PluginHost.Values<int>(second, "ID"));
            Assert.Equal(PluginHost.Values<double>(bending, "E")[1], PluginHost.Values<double>(second, "Sum").Single());

            // The beam energy component leaves shells out and says so.
            var beams = Run(new DeformationEnergy(), ("AM", strip));
            Assert.Equal(0, PluginHost.Values<double>(beams, "U_total").Single());
            Assert.Contains("Use ShellDeformationEnergy", beams.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        }

        [Fact]
        public void SurfaceSpringReactions_ArePressureTimesTributaryArea_FilteredByTheModelsElements()
        {
            var plate = new List<object> { new GH_Element(Quad(0)), new GH_Element(Quad(A)) };
            var pressure = Run(new C.SurfaceLoad(), ("SE", plate), ("P", 0.001));
            var springs = Run(new S.SurfaceSpringSupport(), ("SE", plate), ("K", new Vector3d(0.01, 0.01, 0.01)));
            Model model = Analyse(plate, PluginHost.Output(springs, "S"), PluginHost.Output(pressure, pressure.Params.Output[0].Name));

            var all = Run(new SurfaceSpringReactions(), ("AM", model));
            Assert.Empty(PluginHost.Problems(all));
            Assert.Equal(8, PluginHost.Values<double>(all, "P").Count);
            Assert.All(PluginHost.Values<double>(all, "P"), p => Assert.Equal(0.001, p, 12));
            Near(Enumerable.Repeat(new Vector3d(0, 0, 0.001 * A * A / 4), 8), PluginHost.Values<Vector3d>(all, "RF"));
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 1, 1, 1 }, PluginHost.Values<int>(all, "EID"));
            Assert.Equal(new Point3d(A, A, 0), PluginHost.Values<Point3d>(all, "N")[2]);
            Assert.All(PluginHost.Values<bool>(all, "IC"), Assert.True);

            // The model's own elements (as DeconstructModel gives them) select; a drawn element has no id yet.
            var decon = Run(new DeconstructModel(), ("M", model));
            var second = Run(new SurfaceSpringReactions(), ("AM", model), ("SE", PluginHost.Output(decon, "E").Skip(1).ToList()));
            Assert.Equal(new[] { 1, 1, 1, 1 }, PluginHost.Values<int>(second, "EID"));
            var drawn = Run(new SurfaceSpringReactions(), ("AM", model), ("SE", plate[1]));
            Assert.Equal(new[] { "None of the given shell elements carry a surface spring." }, drawn.RuntimeMessages(GH_RuntimeMessageLevel.Warning));

            var none = Run(new SurfaceSpringReactions(), ("AM", Cantilever()));
            Assert.Single(none.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(PluginHost.Values<double>(none, "P"));
        }

        [Fact]
        public void ModelMass_LumpsHalfOfTheBeamOnEachEndWithoutASolve_WhileTheResultComponentsWaitForOne()
        {
            Model model = PluginHost.Values<Model>(Assemble(new object[] { Beam() }, new object[0], new object[0]), "Model").Single();

            var mass = Run(new ModelMass(), ("M", model));
            double half = 7.85e-6 * 100 * 200 * L / 2;
            Near(new[] { new Vector3d(half, half, half), new Vector3d(half, half, half) }, PluginHost.Values<Vector3d>(mass, "M"));
            Near(new[] { new Vector3d(2 * half, 2 * half, 2 * half) }, PluginHost.Values<Vector3d>(mass, "TM"));

            var displacements = Run(new NodalDisplacements(), ("AM", model));
            Assert.Equal(new[] { "Model has not been solved yet." }, displacements.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Same(model, PluginHost.Values<Model>(displacements, "AM").Single());
        }

        private static List<Mesh> Meshes(DisplayPipeline display) =>
            display.Calls.Where(c => c.Method == "DrawMeshFalseColors").Select(c => (Mesh)c.Arguments[0]).ToList();

        [Fact]
        public void ShellForceView_ColoursTheStripByItsMoment_PerElementOrSmoothedAtSharedNodes_AndStressesOnSlabs()
        {
            Model strip = PlateStrip();
            var view = new ShellForceView
            {
                SelectedForceType = ShellForceType.Mx, DisplayMode = ShellDisplayMode.Element, ShowNumbers = true,
                SelectedForceUnit = ForceUnit.kN, SelectedLengthUnit = LengthUnit.m,
            };
            Run(view, ("AnalyzedModel", strip));
            Assert.Empty(PluginHost.Problems(view));

            // Element centres at x = 250 and 750: Mx = 2P (1000 - x) / 500 = 15 and 5 kN*m/m; the larger is red, the smaller blue.
            var display = Preview(view);
            var meshes = Meshes(display);
            Assert.Equal(2, meshes.Count);
            Assert.All(Enumerable.Range(0, 4), k => Assert.Equal(ColorGradient.Map(1), meshes[0].VertexColors[k]));
            Assert.All(Enumerable.Range(0, 4), k => Assert.Equal(ColorGradient.Map(0), meshes[1].VertexColors[k]));
            var texts = Texts(display);
            Assert.Equal(new[] { "15.000", "5.000", "Mx [kN*m/m] (element local)", "15.000", "5.000", "10.000" }, texts.Take(6));

            // A legend maximum in display units: 15 sits half-way between 5 and 25.
            view.LegendMaxOverride = 25;
            view.ComputeData();
            Assert.Equal(ColorGradient.Map(0.5), Meshes(Preview(view))[0].VertexColors[0]);

            // Smoothed: the corners the elements share (x = 500) take one averaged value.
            view.LegendMaxOverride = double.NaN;
            view.DisplayMode = ShellDisplayMode.NodalSmoothed;
            view.ComputeData();
            meshes = Meshes(Preview(view));
            Assert.Equal(meshes[0].VertexColors[1], meshes[1].VertexColors[0]);
            Assert.NotEqual(ColorGradient.Map(1), meshes[0].VertexColors[1]);

            // A stress varies through the thickness: slabs t thick, tension on top (red), compression below (blue).
            view.SelectedForceType = ShellForceType.SigmaX;
            view.ComputeData();
            Assert.True(view.UseCrossSection);
            Mesh slab = Meshes(Preview(view))[0];
            Assert.Equal(8, slab.Vertices.Count);
            Assert.Equal(new[] { -T / 2, T / 2 }, new[] { slab.Vertices[0].Z, slab.Vertices[4].Z }.Select(z => (double)z));
            Assert.Equal(ColorGradient.Map(0), slab.VertexColors[0]);
            Assert.Equal(ColorGradient.Map(1), slab.VertexColors[4]);
        }

        [Fact]
        public void ShellForceViewFace_RendersItsTabs_AndItsRadioTabAndSliderClicksChangeTheSettings()
        {
            var view = new ShellForceView();
            GH_Canvas canvas = Render(view, out Bitmap bitmap);
            object attributes = view.Attributes;

            // σx is the 13th radio: it selects the stress and locks the cross-section box on.
            var sigmaX = (RectangleF)((IList)Field(attributes, "_componentRadios"))[12];
            Assert.NotEqual(Color.White.ToArgb(), bitmap.GetPixel((int)sigmaX.Left, (int)(sigmaX.Top + sigmaX.Height / 2)).ToArgb());
            Assert.Equal(GH_ObjectResponse.Handled, Click(view, canvas, sigmaX));
            Assert.Equal(ShellForceType.SigmaX, view.SelectedForceType);
            Assert.Equal(GH_ObjectResponse.Handled, Click(view, canvas, (RectangleF)Field(attributes, "crossSectionCheckBox")));
            Assert.False(view.ShowCrossSection);
            Assert.True(view.UseCrossSection);

            // The display tab opens; its first radio picks per-element colours, its first slider the text size.
            Assert.Equal(GH_ObjectResponse.Handled, Click(view, canvas, (RectangleF)Field(attributes, "displaySettingsArea")));
            Assert.True(view.IsDisplaySettingsTabExpanded);
            Assert.Equal(GH_ObjectResponse.Handled, Click(view, canvas, (RectangleF)((IList)Field(attributes, "_displayModeRadios"))[0]));
            Assert.Equal(ShellDisplayMode.Element, view.DisplayMode);
            RectangleF track = Track(view, "TextSize");
            Assert.Equal(GH_ObjectResponse.Capture, Click(view, canvas, track));
            double t = (System.Math.Round(track.Left + track.Width / 2) - track.Left) / track.Width; // the click lands on a whole pixel
            Assert.Equal(System.Math.Round(1 + 49 * t), view.TextSize);
        }

    }
}
