/*
 * Tests of the components that join the creators' parts into a model and analyse it, driven
 * through the host's part as the example does it (volatile data in, CollectData/ComputeData,
 * output volatile data and runtime messages out): AssembleModel (shared nodes, unmatched parts,
 * settings, preview), the static analysis (solve, pass-through, a saved and reread model, missing
 * model, failing solve), and the example's frames: the cantilever's tip deflection against the
 * Timoshenko closed form and the portal's reactions against its loads.
 */
using FEMur.CrossSections;
using FEMur.Elements;
using FEMur.Example;
using FEMur.Geometry;
using FEMur.Joints;
using FEMur.Loads;
using FEMur.Materials;
using FEMur.Models;
using FEMur.Supports;
using FEMurGH.Common.Settings;
using FEMurGH.Components.Models;
using FEMurGH.Components.Solver;
using FEMurGH.Goo;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;
using static FEMur.Tests.TestHost;

namespace FEMur.Tests;

/// <summary>
/// Each test builds parts from the shared steel and box section below, runs a component through the
/// TestHost helpers, and reads its outputs and runtime messages by parameter name, such as "Model"
/// and "AnalyzedModel".
/// </summary>
public class ModelComponentTests
{
    /// <summary>
    /// Every beam made through Beam uses this one material, so the beams in a test differ only in
    /// their end points.
    /// </summary>
    private static readonly Material Steel = new Material_Isotropic("Isotropic", "Steel", 205000, 0.3, 7.85e-6);
    private static readonly CrossSection_Beam Section = new CrossSection_Box("□-100x200", 100, 200, 0, 0);

    private static BeamElement Beam(Point3 a, Point3 b) => BeamElement.FromPoints(a, b, Steel, Section);

    /// <summary>
    /// All six conditions are Fixed, and the six values come from a fresh double array, so they are
    /// all zero.
    /// </summary>
    private static Support Fixed(Point3 at) =>
        Support.AtPoint(at, Enumerable.Repeat(SupportCondition.Fixed, 6).ToArray(), new double[6]);

    /// <summary>
    /// Assembles one beam 2000 long along X, fixed at the origin and carrying the given loads.
    /// Single throws unless the "Model" output holds exactly one model, so a failed assembly fails
    /// the calling test here. With no loads it gives the unloaded model that the failed-solve test
    /// needs.
    /// </summary>
    private static Model AssembledModel(params object[] loads) => PluginHost.Values<Model>(
        Assemble(new[] { Beam(new Point3(0, 0, 0), new Point3(2000, 0, 0)) }, new[] { Fixed(new Point3(0, 0, 0)) }, loads), "Model").Single();

    [Fact]
    public void AssembleModel_SharesNodesTiesPartsAndWarnsOfPartsThatMatchNothing()
    {
        // Both beams use this point, the first as its end and the second as its start, so assembly
        // has to merge them into one node.
        var corner = new Point3(1000, 0, 0);
        // Element id -1 and twelve flags: the first nine are true and the last three false,
        // matching the three circles asserted for the preview. Its start and end points are those
        // of the second beam, which is how assembly ties it to element 1.
        var hinge = new Joint(-1, Enumerable.Range(0, 12).Select(i => i < 9).ToArray(), new double[3], new double[3], new double[3], new double[3])
        {
            StartPoint = corner,
            EndPoint = new Point3(1000, 1000, 0),
        };
        // The support at (5000, 0, 0) lies on no beam end; it is the part behind the "no node lies
        // within" warning. The load sits on the second beam's far end.
        GH_Component assemble = Assemble(new[] { Beam(new Point3(0, 0, 0), corner), Beam(corner, new Point3(1000, 1000, 0)) },
            new[] { Fixed(new Point3(0, 0, 0)), Fixed(new Point3(5000, 0, 0)) },
            new[] { new PointLoad(new Point3(1000, 1000, 0), new Vector3(0, 0, -1000), new Vector3(0, 0, 0)) }, new[] { hinge });

        Model model = PluginHost.Values<Model>(assemble, "Model").Single();
        // Origin, corner and far end: the shared corner is counted once.
        Assert.Equal(3, model.Nodes.Count);
        // Node ids in element order, 0→1 and 1→2. The repeated 1 shows that both beams reference
        // the merged corner.
        Assert.Equal(new[] { 0, 1, 1, 2 }, model.Elements.SelectMany(e => e.NodeIds));
        // Only the origin support survives, on node 0; the support that matches nothing is dropped
        // rather than tied to a node.
        Assert.Equal(0, Assert.Single(model.Supports).NodeId);
        Assert.Equal(2, ((PointLoad)Assert.Single(model.Loads)).NodeId);
        // Element 1 is the second beam, whose end points the hinge repeats.
        Assert.Equal(1, Assert.Single(model.Joints).ElementId);
        Assert.Contains(assemble.RuntimeMessages(GH_RuntimeMessageLevel.Warning), m => m.Contains("no node lies within"));

        // Preview: three local-axis arrows per element, and the released end rotations of the hinge.
        DisplayPipeline display = Preview(assemble);
        List<DrawCall> arrows = display.Calls.Where(c => c.Method == "DrawArrow").ToList();
        // Three arrows for each of the two elements.
        Assert.Equal(6, arrows.Count);
        // The first arrow starts at the first beam's midpoint, (500, 0, 0), and runs 200 along X,
        // that beam's axis.
        Assert.Equal(new Line(new Point3d(500, 0, 0), new Point3d(700, 0, 0)), arrows[0].Arguments[0]);
        Assert.Equal(3, display.Calls.Count(c => c.Method == "DrawCircle"));

        // No element: the required input's error, and no model.
        var empty = Run(new AssembleModel(), ("Elements", null));
        // With a null element input the component reports the required-input error and puts
        // nothing on "Model".
        Assert.Contains("Elements are required", empty.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        Assert.Empty(PluginHost.Output(empty, "Model"));
    }

    [Fact]
    public void AssembleModel_AppliesTheSettingsToleranceSplitFlagsAndRigidDiaphragms()
    {
        // A floor at z = 3000 over the left part of the beam: the beam's far end lies in its plane
        // but outside its boundary, and the column bases lie below it.
        Brep floor = Brep.CreatePlanarBreps(new Curve[]
        {
            new PolylineCurve(new[] { new Point3d(-1, -1, 3000), new Point3d(4000, -1, 3000), new Point3d(4000, 1000, 3000), new Point3d(-1, 1000, 3000), new Point3d(-1, -1, 3000) }),
        }, 0.01)[0];
        // Node tolerance 5.0 and one rigid diaphragm on the floor's only face, with splitting at
        // nodes switched on.
        var settings = new ModelSettings(5.0, new List<RigidDiaphragmSetting> { new RigidDiaphragmSetting(floor.Faces[0], 1.0) })
        {
            SplitElementsAtNodes = true,
        };

        // A column at x = 0 up to z = 3000, a beam starting 2 above that column top and running to
        // (6000, 0, 3000), and a second column running down from (3000, 0, 3000).
        var assemble = Run(new AssembleModel(), ("Elements", new[]
        {
            Beam(new Point3(0, 0, 0), new Point3(0, 0, 3000)),
            Beam(new Point3(0, 0, 3002), new Point3(6000, 0, 3000)),
            Beam(new Point3(3000, 0, 3000), new Point3(3000, 0, 0)),
        }), ("Settings", settings));

        Model model = PluginHost.Values<Model>(assemble, "Model").Single();
        // 3002 lies within the 5 mm tolerance of 3000; the beam is split at the second column's top.
        Assert.Equal(5, model.Nodes.Count);
        // The first column, the beam split at (3000, 0, 3000) into two pieces, and the second
        // column.
        Assert.Equal(4, model.Elements.Count);
        // The settings' tolerance is carried onto the assembled model.
        Assert.Equal(5.0, model.NodeTolerance);
        var diaphragm = Assert.Single(model.RigidDiaphragms);
        // The floor spans x from -1 to 4000, so only the two column tops join the diaphragm.
        // (6000, 0, 3000) lies in its plane but outside it, and the bases at z = 0 lie below it.
        // The Z > 2999 filter holds whether the merged top keeps z 3000 or 3002.
        Assert.Equal(
            model.Nodes.Where(n => n.Position.Z > 2999 && n.Position.X < 4000).Select(n => n.Id).OrderBy(id => id),
            diaphragm.NodeIds.OrderBy(id => id));
    }

    [Fact]
    public void RunAnalysis_SolvesEveryLoadCaseOrPassesTheModelThroughWhenNotRun()
    {
        // This load sets no LoadCase; the keys asserted below show it landing in "DL", beside the
        // "LL" load.
        var down = new PointLoad(new Point3(2000, 0, 0), new Vector3(0, 0, -1000), new Vector3(0, 0, 0));
        var side = new PointLoad(new Point3(2000, 0, 0), new Vector3(0, 1000, 0), new Vector3(0, 0, 0)) { LoadCase = "LL" };
        Model model = AssembledModel(down, side);

        GH_Component analysis = Analyse(model);
        Model solved = PluginHost.Values<Model>(analysis, "AnalyzedModel").Single();
        Assert.True(solved.IsSolved);
        // The input model stays unsolved, so analysis gives back a separate solved model rather
        // than changing its input.
        Assert.False(model.IsSolved);
        Assert.Equal(new[] { "DL", "LL" }, solved.Results.Keys.OrderBy(k => k));
        // Entries go six per node, so 6 + 2 is the third entry of node 1, the tip. It is negative
        // under the downward load.
        Assert.True(solved.Results["DL"].DisplacementVector[6 + 2] < 0);
        Assert.Empty(PluginHost.Output(analysis, "Warnings"));

        GH_Component idle = Analyse(model, run: false);
        // With run off, the same instance passes through, not a copy.
        Assert.Same(model, PluginHost.Values<Model>(idle, "AnalyzedModel").Single());
    }

    [Fact]
    public void AnalysedModel_SavedAndReadBackThroughItsGoo_SolvesToTheSameDisplacements()
    {
        Model solved = PluginHost.Values<Model>(Analyse(AssembledModel(
            new PointLoad(new Point3(2000, 0, 0), new Vector3(0, 0, -1000), new Vector3(0, 0, 0)))), "AnalyzedModel").Single();
        // Writing into a GH_Chunk and reading into a fresh GH_Model is what saving and reopening a
        // document does with the model.
        var chunk = new GH_Chunk("Model");
        new GH_Model(solved).Write(chunk);
        var read = new GH_Model();
        read.Read(chunk);

        GH_Component again = Analyse(read.Value);
        Assert.Empty(PluginHost.Problems(again));
        Model resolved = PluginHost.Values<Model>(again, "AnalyzedModel").Single();
        // Exact equality with no tolerance: the reread model must reproduce geometry, material,
        // supports and loads well enough to give identical numbers.
        Assert.Equal(solved.Results["DL"].DisplacementVector.ToArray(), resolved.Results["DL"].DisplacementVector.ToArray());
    }

    [Fact]
    public void RunAnalysis_ReportsAMissingModelAndAFailedSolve()
    {
        GH_Component missing = Analyse(null);
        // A null model gives the required-input error and no analysed model.
        Assert.Contains("Model is required", missing.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        Assert.Empty(PluginHost.Output(missing, "AnalyzedModel"));

        // No load case: the solver's error, and the model passes through unsolved.
        Model unloaded = AssembledModel();
        // With no load case to solve, the error carries the "Solver error: " prefix, yet one
        // unsolved model is still put out.
        GH_Component failed = Analyse(unloaded);
        Assert.Contains(failed.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.StartsWith("Solver error: "));
        Assert.False(PluginHost.Values<Model>(failed, "AnalyzedModel").Single().IsSolved);
    }

    [Fact]
    public void Example_CantileverTipDeflectionMatchesTheTimoshenkoClosedForm()
    {
        FrameResult cantilever = Frames.Cantilever(PluginHost.Load(PluginHost.DefaultPluginPath));

        double p = Frames.CantileverLoad, l = Frames.CantileverLength, b = Frames.CantileverB, h = Frames.CantileverH;
        // Shear modulus from isotropy: G = E / (2(1 + ν)).
        double g = Frames.E / (2 * (1 + Frames.Nu));
        // Bending term PL³/(3EI) with I = bh³/12, plus shear term PL/(κGA) with κ = 5/6 and A =
        // bh.
        double expected = p * l * l * l / (3 * Frames.E * (b * h * h * h / 12)) + p * l / (5.0 / 6.0 * g * b * h);
        Assert.Empty(cantilever.Problems);
        Vector3d tip = cantilever.Displacements[cantilever.Nodes.IndexOf(new Point3d(l, 0, 0))];
        // The tolerance is relative, 1e-9 of the expected value; the sign is negative because the
        // load acts downwards.
        Assert.Equal(-expected, tip.Z, 1e-9 * expected);
        Assert.Equal(p, cantilever.ReactionForces.Single().Z, 1e-6);
        // The fixed-end moment is P·L. Abs drops its sign, which depends on the element's axes.
        Assert.Equal(p * l, Math.Abs(cantilever.MomentsI.Single().Y), 1e-3);
    }

    [Fact]
    public void Example_PortalReactionsBalanceItsLoads()
    {
        FrameResult portal = Frames.Portal(PluginHost.Load(PluginHost.DefaultPluginPath));

        Assert.Empty(portal.Problems);
        Assert.Equal(5, portal.Nodes.Count);
        Assert.Equal(4, portal.ForcesI.Count);
        // Global equilibrium: the horizontal reactions sum to the negative of the horizontal load,
        // and the vertical ones sum to the vertical load constant.
        Assert.Equal(-Frames.PortalHorizontalLoad, portal.ReactionForces.Sum(f => f.X), 1e-6);
        Assert.Equal(Frames.PortalVerticalLoad, portal.ReactionForces.Sum(f => f.Z), 1e-6);
    }
}
