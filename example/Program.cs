/*
 * The start. Loads FEMurGH.dll from beside the program, runs its assembly priority, creates every
 * component the way the host does and prints how many there are, then solves the example frames
 * (a cantilever and a portal) through the real components and prints node displacements, support
 * reactions and beam section forces, with the cantilever's tip deflection beside its closed form.
 * Exits with 1 when a frame gives no result or any component reports a warning or an error.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Grasshopper;
using Rhino.Geometry;

namespace FEMur.Example
{
    /// <summary>Console entry point.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            PluginHost host = PluginHost.Load(args.Length > 0 ? args[0] : PluginHost.DefaultPluginPath);
            Console.WriteLine($"Loaded {host.Plugin.GetName().Name} from {host.Plugin.Location}");
            foreach (var instruction in host.RunAssemblyPriorities())
            {
                Console.WriteLine($"Assembly priority: {instruction}");
            }
            var server = Instances.ComponentServer;
            Console.WriteLine($"Tab FEMur: short name {server.GetCategoryShortName("FEMur")}, symbol {server.GetCategorySymbolName("FEMur")}");
            var components = host.CreateAllComponents();
            Console.WriteLine($"Components created: {components.Count}");
            foreach (var group in components.GroupBy(c => c.SubCategory).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                Console.WriteLine($"  {group.Key,-18} {group.Count(),3}");
            }

            bool ok = true;
            foreach (FrameResult frame in new[] { Frames.Cantilever(host), Frames.Portal(host) })
            {
                ok &= Print(frame);
            }

            return ok ? 0 : 1;
        }

        /// <summary>Prints one frame's results; false when it has none or a component complained.</summary>
        private static bool Print(FrameResult frame)
        {
            Console.WriteLine();
            Console.WriteLine($"== {frame.Name}: {frame.Nodes.Count} nodes, {frame.Beams.Count} beams, solved: {frame.Model?.IsSolved == true}");
            foreach (string problem in frame.Problems)
            {
                Console.WriteLine($"  ! {problem}");
            }
            if (frame.Model?.IsSolved != true || frame.Displacements.Count != frame.Nodes.Count)
            {
                return false;
            }

            Console.WriteLine("  Node displacements [mm] / rotations [rad]");
            for (int i = 0; i < frame.Nodes.Count; i++)
            {
                Console.WriteLine($"    {P(frame.Nodes[i])}  u = {V(frame.Displacements[i], "F4")}  r = {V(frame.Rotations[i], "E3")}");
            }

            Console.WriteLine("  Support reactions [N] / [Nmm]");
            for (int i = 0; i < frame.SupportPoints.Count && i < frame.ReactionForces.Count; i++)
            {
                Console.WriteLine($"    {P(frame.SupportPoints[i])}  F = {V(frame.ReactionForces[i], "F1")}  M = {V(frame.ReactionMoments[i], "F0")}");
            }

            Console.WriteLine("  Beam section forces (local x, y, z) [N] / moments [Nmm] at i, mid, j");
            for (int i = 0; i < frame.Beams.Count && i < frame.ForcesI.Count; i++)
            {
                Console.WriteLine($"    {P(frame.Beams[i].From)} -> {P(frame.Beams[i].To)}");
                Console.WriteLine($"      i   N,V = {V(frame.ForcesI[i], "F1")}  M = {V(frame.MomentsI[i], "F0")}");
                Console.WriteLine($"      mid N,V = {V(frame.ForcesMid[i], "F1")}  M = {V(frame.MomentsMid[i], "F0")}");
                Console.WriteLine($"      j   N,V = {V(frame.ForcesJ[i], "F1")}  M = {V(frame.MomentsJ[i], "F0")}");
            }

            if (frame.Name == "Cantilever")
            {
                double tip = frame.Displacements[frame.Nodes.FindIndex(p => p.X == Frames.CantileverLength)].Z;
                Console.WriteLine($"  Tip deflection {tip:F4} mm; closed form -(PL^3/3EI + PL/kGA) = {-CantileverClosedForm():F4} mm");
            }

            return frame.Problems.Count == 0;
        }

        /// <summary>
        /// Tip deflection of the example cantilever by Timoshenko beam theory: PL³/(3EI) bending
        /// plus PL/(kGA) shear, k = 5/6 for a rectangle.
        /// </summary>
        public static double CantileverClosedForm()
        {
            double p = Frames.CantileverLoad, l = Frames.CantileverLength, b = Frames.CantileverB, h = Frames.CantileverH;
            double i = b * h * h * h / 12.0;
            double g = Frames.E / (2.0 * (1.0 + Frames.Nu));
            return p * l * l * l / (3.0 * Frames.E * i) + p * l / (5.0 / 6.0 * g * b * h);
        }

        private static string P(Point3d p) => $"({p.X:F0}, {p.Y:F0}, {p.Z:F0})";

        private static string V(Vector3d v, string format) =>
            $"({v.X.ToString(format)}, {v.Y.ToString(format)}, {v.Z.ToString(format)})";
    }
}
