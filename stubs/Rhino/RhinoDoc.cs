/*
 * Stand-in for the host (RhinoCommon): RhinoDoc, ViewTable and RhinoApp. One document stands for the open
 * model (millimetre units, absolute tolerance 0.001); views have nothing to redraw; calls meant for the UI
 * thread run at once on the calling thread. Only the members that the plug-in, the example and the tests call.
 */
using System;

namespace Rhino
{
    /// <summary>The model document.</summary>
    public class RhinoDoc
    {
        private RhinoDoc() { }

        /// <summary>The open document.</summary>
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        /// <summary>Model absolute tolerance: 0.001 (model units, mm).</summary>
        public double ModelAbsoluteTolerance => 0.001;

        /// <summary>The views of the document.</summary>
        public ViewTable Views { get; } = new ViewTable();
    }

    /// <summary>The views of a document.</summary>
    public class ViewTable
    {
        internal ViewTable() { }

        /// <summary>Redraws the views (nothing to redraw in the stand-in).</summary>
        public void Redraw() { }
    }

    /// <summary>The application.</summary>
    public static class RhinoApp
    {
        /// <summary>Runs <paramref name="method"/> with <paramref name="args"/>; the stand-in has no UI thread,
        /// so it runs at once on the calling thread.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);
    }
}
