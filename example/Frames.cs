/*
 * Two small steel frames wired through the plug-in's real components, as a user wires them on the
 * canvas: a cross section and a material feed BeamElement, Support and PointLoad locate themselves
 * by position, AssembleModel joins the parts into a model, the static analysis solves it, and
 * NodalDisplacements, ReactionForces and BeamForces read the results back. The cantilever (a
 * rectangular section, fixed at one end, a vertical load at its tip) has a closed-form tip
 * deflection; the portal (H-section columns and a two-segment beam, fixed bases, a horizontal load
 * at a beam end and a vertical one at midspan) shows a frame with more than one member.
 */
using System.Collections.Generic;
using System.Linq;
using FEMur.Elements;
using FEMur.Models;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace FEMur.Example
{
    /// <summary>What the result components give for one frame.</summary>
    public sealed class FrameResult
    {
        /// <summary>Name of the frame.</summary>
        public string Name { get; set; }

        /// <summary>The analysed model (output of the static analysis).</summary>
        public Model Model { get; set; }

        /// <summary>Node positions, in the model's node order.</summary>
        public List<Point3d> Nodes { get; } = new List<Point3d>();

        /// <summary>Translations [mm] of every node, in node order.</summary>
        public List<Vector3d> Displacements { get; set; }

        /// <summary>Rotations [rad] of every node, in node order.</summary>
        public List<Vector3d> Rotations { get; set; }

        /// <summary>The support positions, in the order of the reactions.</summary>
        public List<Point3d> SupportPoints { get; set; }

        /// <summary>Reaction forces [N] at <see cref="SupportPoints"/>.</summary>
        public List<Vector3d> ReactionForces { get; set; }

        /// <summary>Reaction moments [Nmm] at <see cref="SupportPoints"/>.</summary>
        public List<Vector3d> ReactionMoments { get; set; }

        /// <summary>End points of the beam elements, in the order of the section forces.</summary>
        public List<Line> Beams { get; } = new List<Line>();

        /// <summary>Section forces [N] at the i-end of each beam (local x, y, z).</summary>
        public List<Vector3d> ForcesI { get; set; }

        /// <summary>Section moments [Nmm] at the i-end of each beam.</summary>
        public List<Vector3d> MomentsI { get; set; }

        /// <summary>Section forces [N] at the mid-point of each beam.</summary>
        public List<Vector3d> ForcesMid { get; set; }

        /// <summary>Section moments [Nmm] at the mid-point of each beam.</summary>
        public List<Vector3d> MomentsMid { get; set; }

        /// <summary>Section forces [N] at the j-end of each beam.</summary>
        public List<Vector3d> ForcesJ { get; set; }

        /// <summary>Section moments [Nmm] at the j-end of each beam.</summary>
        public List<Vector3d> MomentsJ { get; set; }

        /// <summary>Warnings and errors of every component on the way.</summary>
        public List<string> Problems { get; } = new List<string>();
    }

    /// <summary>The example frames.</summary>
    public static class Frames
    {
        /// <summary>Young's modulus [N/mm2] given to the material.</summary>
        public const double E = 205000.0;

        /// <summary>Poisson's ratio given to the material.</summary>
        public const double Nu = 0.3;

        /// <summary>Cantilever: length [mm], section width and height [mm], tip load [N] (downwards).</summary>
        public const double CantileverLength = 3000.0, CantileverB = 200.0, CantileverH = 400.0, CantileverLoad = 10000.0;

        /// <summary>Portal: span and height [mm], horizontal and vertical load [N].</summary>
        public const double PortalSpan = 6000.0, PortalHeight = 3000.0, PortalHorizontalLoad = 20000.0, PortalVerticalLoad = 50000.0;

        /// <summary>
        /// A cantilever along global X, fixed at the origin, with <see cref="CantileverLoad"/> in
        /// -Z at its free end.
        /// </summary>
        public static FrameResult Cantilever(PluginHost host)
        {
            var result = new FrameResult { Name = "Cantilever" };
            var fixedEnd = new Point3d(0, 0, 0);
            var tip = new Point3d(CantileverLength, 0, 0);

            GH_Component section = Run(host, "CrossSection_Rectangle", result, c =>
            {
                PluginHost.SetInput(c, "B", CantileverB);
                PluginHost.SetInput(c, "H", CantileverH);
            });
            GH_Component beams = Beams(host, result, section, new LineCurve(fixedEnd, tip));
            GH_Component supports = Supports(host, result, fixedEnd);
            GH_Component loads = Run(host, "PointLoad", result, c =>
            {
                PluginHost.SetInput(c, "P|ID", tip);
                PluginHost.SetInput(c, "F", new Vector3d(0, 0, -CantileverLoad));
            });

            Analyse(host, result, beams, supports, loads, new List<Point3d> { fixedEnd });
            return result;
        }

        /// <summary>
        /// A portal in the XZ plane: two fixed columns and a beam of two segments, with
        /// <see cref="PortalHorizontalLoad"/> in +X at the top of the left column and
        /// <see cref="PortalVerticalLoad"/> in -Z at midspan.
        /// </summary>
        public static FrameResult Portal(PluginHost host)
        {
            var result = new FrameResult { Name = "Portal" };
            var leftBase = new Point3d(0, 0, 0);
            var rightBase = new Point3d(PortalSpan, 0, 0);
            var leftTop = new Point3d(0, 0, PortalHeight);
            var midspan = new Point3d(PortalSpan / 2, 0, PortalHeight);
            var rightTop = new Point3d(PortalSpan, 0, PortalHeight);

            GH_Component section = Run(host, "CrossSection_H", result, c =>
            {
                PluginHost.SetInput(c, "H", 300.0);
                PluginHost.SetInput(c, "B", 300.0);
                PluginHost.SetInput(c, "t_w", 10.0);
                PluginHost.SetInput(c, "t_f", 15.0);
                PluginHost.SetInput(c, "r", 13.0);
            });
            GH_Component beams = Beams(host, result, section,
                new LineCurve(leftBase, leftTop),
                new PolylineCurve(new[] { leftTop, midspan, rightTop }),
                new LineCurve(rightBase, rightTop));
            GH_Component supports = Supports(host, result, leftBase, rightBase);
            GH_Component loads = Run(host, "PointLoad", result, c =>
            {
                PluginHost.SetInput(c, "P|ID", leftTop, midspan);
                PluginHost.SetInput(c, "F", new Vector3d(PortalHorizontalLoad, 0, 0), new Vector3d(0, 0, -PortalVerticalLoad));
            });

            Analyse(host, result, beams, supports, loads, new List<Point3d> { leftBase, rightBase });
            return result;
        }

        /// <summary>Beam elements along <paramref name="curves"/> with a steel material and <paramref name="section"/>.</summary>
        public static GH_Component Beams(PluginHost host, FrameResult result, GH_Component section, params Curve[] curves)
        {
            GH_Component material = Run(host, "OneDMaterial", result, c =>
            {
                PluginHost.SetInput(c, "E", E);
                PluginHost.SetInput(c, "ν", Nu);
            });
            return Run(host, "BeamElement", result, c =>
            {
                PluginHost.SetInput(c, "PL", curves);
                PluginHost.Connect(material, "Material", c, "Material");
                PluginHost.Connect(section, "CrossSection", c, "CrossSection");
            });
        }

        /// <summary>Fixed supports (every DOF, the Support component's default) at <paramref name="points"/>.</summary>
        public static GH_Component Supports(PluginHost host, FrameResult result, params Point3d[] points) =>
            Run(host, "Support", result, c => PluginHost.SetInput(c, "P|ID", points.Cast<object>().ToArray()));

        /// <summary>
        /// Assembles and solves the model, then reads displacements of every node, reactions at
        /// <paramref name="supportPoints"/> and section forces of every beam into <paramref name="result"/>.
        /// </summary>
        private static void Analyse(PluginHost host, FrameResult result, GH_Component beams, GH_Component supports,
            GH_Component loads, List<Point3d> supportPoints)
        {
            GH_Component model = Run(host, "AssembleModel", result, c =>
            {
                PluginHost.Connect(beams, "BeamElements", c, "Elements");
                PluginHost.Connect(supports, "Supports", c, "Supports");
                PluginHost.Connect(loads, "PointLoads", c, "Loads");
            });
            GH_Component analysis = Run(host, "RunAnalysis", result, c =>
            {
                PluginHost.Connect(model, "Model", c, "Model");
                PluginHost.SetInput(c, "Run", true);
            });
            result.Model = PluginHost.Values<Model>(analysis, "AnalyzedModel").Single();
            result.Nodes.AddRange(result.Model.Nodes.Select(n => new Point3d(n.Position.X, n.Position.Y, n.Position.Z)));

            GH_Component displacements = Run(host, "NodalDisplacements", result,
                c => PluginHost.Connect(analysis, "AnalyzedModel", c, "AnalyzedModel"));
            result.Displacements = PluginHost.Values<Vector3d>(displacements, "D");
            result.Rotations = PluginHost.Values<Vector3d>(displacements, "R");

            result.SupportPoints = supportPoints;
            GH_Component reactions = Run(host, "ReactionForces", result, c =>
            {
                PluginHost.Connect(analysis, "AnalyzedModel", c, "AnalyzedModel");
                PluginHost.SetInput(c, "P|ID", supportPoints.Cast<object>().ToArray());
            });
            result.ReactionForces = PluginHost.Values<Vector3d>(reactions, "RF");
            result.ReactionMoments = PluginHost.Values<Vector3d>(reactions, "RM");

            GH_Component forces = Run(host, "BeamForces", result,
                c => PluginHost.Connect(analysis, "AnalyzedModel", c, "AnalyzedModel"));
            foreach (BeamElement beam in result.Model.Elements.OfType<BeamElement>())
            {
                result.Beams.Add(new Line(result.Nodes[NodeIndex(result.Model, beam.NodeIds[0])], result.Nodes[NodeIndex(result.Model, beam.NodeIds[1])]));
            }
            result.ForcesI = PluginHost.Values<Vector3d>(forces, "Fi");
            result.MomentsI = PluginHost.Values<Vector3d>(forces, "Mi");
            result.ForcesMid = PluginHost.Values<Vector3d>(forces, "Fmid");
            result.MomentsMid = PluginHost.Values<Vector3d>(forces, "Mmid");
            result.ForcesJ = PluginHost.Values<Vector3d>(forces, "Fj");
            result.MomentsJ = PluginHost.Values<Vector3d>(forces, "Mj");
        }

        /// <summary>Creates the component <paramref name="typeName"/>, lets <paramref name="wire"/> set its inputs, and solves it.</summary>
        private static GH_Component Run(PluginHost host, string typeName, FrameResult result, System.Action<GH_Component> wire)
        {
            GH_Component component = host.Create(typeName);
            wire(component);
            PluginHost.Solve(component);
            result.Problems.AddRange(PluginHost.Problems(component));
            return component;
        }

        private static int NodeIndex(Model model, int nodeId) => model.Nodes.FindIndex(n => n.Id == nodeId);
    }
}
