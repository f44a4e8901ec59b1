/*
 * The host's part, as Grasshopper does it, and no more. Load reads the plug-in assembly from its
 * file; RunAssemblyPriorities runs every GH_AssemblyPriority it holds (TabProperties names the FEMur
 * tab); ComponentTypes are its public non-abstract GH_Components with a public parameterless
 * constructor, the ones the host lists in its toolbar, and Create makes one of them by type name.
 * Wiring goes through the host's own calls: values and upstream outputs become volatile data of an
 * input parameter, CollectData and ComputeData solve, an output parameter's VolatileData is read
 * back, and RuntimeMessages gives the warnings and errors. A solver that works in the background
 * reports "Solving..." and asks for a new solution once its worker is done; with no document to
 * schedule it, Solve runs that solution itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace FEMur.Example
{
    /// <summary>
    /// Loads the plug-in and drives its components through the host's calls.
    /// </summary>
    public sealed class PluginHost
    {
        /// <summary>Message of a component whose background solve is still running.</summary>
        private const string SolvingMessage = "Solving...";

        /// <summary>Longest wait for a background solve.</summary>
        private static readonly TimeSpan SolveTimeout = TimeSpan.FromMinutes(5);

        private PluginHost(Assembly plugin)
        {
            Plugin = plugin;
        }

        /// <summary>The loaded plug-in assembly.</summary>
        public Assembly Plugin { get; }

        /// <summary>FEMurGH.dll beside this program.</summary>
        public static string DefaultPluginPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FEMurGH.dll");

        /// <summary>Loads the plug-in assembly from <paramref name="path"/>.</summary>
        public static PluginHost Load(string path) => new PluginHost(Assembly.LoadFrom(path));

        /// <summary>
        /// The components the host offers: public, non-abstract GH_Components with a public
        /// parameterless constructor.
        /// </summary>
        public IEnumerable<Type> ComponentTypes => Plugin.GetExportedTypes()
            .Where(t => t.IsClass && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t)
                        && t.GetConstructor(Type.EmptyTypes) != null);

        /// <summary>Runs the PriorityLoad of every GH_AssemblyPriority of the plug-in.</summary>
        public List<GH_LoadingInstruction> RunAssemblyPriorities() => Plugin.GetExportedTypes()
            .Where(t => t.IsClass && !t.IsAbstract && typeof(GH_AssemblyPriority).IsAssignableFrom(t))
            .Select(t => ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad())
            .ToList();

        /// <summary>One instance of every component, as the host creates them for its toolbar.</summary>
        public List<GH_Component> CreateAllComponents() =>
            ComponentTypes.Select(t => (GH_Component)Activator.CreateInstance(t)).ToList();

        /// <summary>A new component of the type named <paramref name="typeName"/> (e.g. "BeamElement").</summary>
        public GH_Component Create(string typeName) =>
            (GH_Component)Activator.CreateInstance(ComponentTypes.Single(t => t.Name == typeName));

        /// <summary>Adds <paramref name="values"/> to the input named <paramref name="input"/> (name or nickname).</summary>
        public static void SetInput(GH_Component component, string input, params object[] values) =>
            Input(component, input).AddVolatileDataList(new GH_Path(0), values);

        /// <summary>
        /// Wires the output <paramref name="output"/> of <paramref name="from"/> into the input
        /// <paramref name="input"/> of <paramref name="to"/>.
        /// </summary>
        public static void Connect(GH_Component from, string output, GH_Component to, string input) =>
            Input(to, input).AddVolatileDataList(new GH_Path(0), Output(from, output).ToList());

        /// <summary>
        /// Solves <paramref name="component"/>; a background solve is waited for and its result
        /// taken by the next solution, as the host's scheduled solution would.
        /// </summary>
        public static void Solve(GH_Component component)
        {
            component.CollectData();
            component.ComputeData();
            DateTime deadline = DateTime.UtcNow + SolveTimeout;
            while (component.RuntimeMessages(GH_RuntimeMessageLevel.Blank).Contains(SolvingMessage) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(10);
                component.ComputeData();
            }
        }

        /// <summary>The items of the output named <paramref name="output"/> (name or nickname).</summary>
        public static IEnumerable<IGH_Goo> Output(GH_Component component, string output) =>
            component.Params.Output.Single(p => p.Name == output || p.NickName == output).VolatileData.AllData(true);

        /// <summary>The values inside the goo of an output, e.g. Vector3d for a vector output.</summary>
        public static List<T> Values<T>(GH_Component component, string output) =>
            Output(component, output).Select(goo => goo.ScriptVariable()).OfType<T>().ToList();

        /// <summary>The warnings and errors of <paramref name="component"/>, each with its nickname.</summary>
        public static IEnumerable<string> Problems(GH_Component component) =>
            new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error }
                .SelectMany(level => component.RuntimeMessages(level).Select(text => $"{component.NickName} {level}: {text}"));

        private static IGH_Param Input(GH_Component component, string input) =>
            component.Params.Input.Single(p => p.Name == input || p.NickName == input);
    }
}
