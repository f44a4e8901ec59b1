/*
 * Stand-in for the host (Grasshopper): the application-wide instances. The active canvas is the canvas made
 * last (none until one is made); the component server keeps the tab settings of the plug-in's priority load.
 */
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    /// <summary>The application-wide instances.</summary>
    public static class Instances
    {
        /// <summary>The canvas the user works on, or null.</summary>
        public static GH_Canvas ActiveCanvas { get; internal set; }

        /// <summary>The component server.</summary>
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();

        /// <summary>Repaints the active canvas.</summary>
        public static void RedrawCanvas() => ActiveCanvas?.Refresh();
    }
}
