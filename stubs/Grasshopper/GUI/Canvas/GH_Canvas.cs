/*
 * Stand-in for the host (Grasshopper): the canvas. It is no window (a Windows Forms control needs a display,
 * which tests run without); it carries the Graphics that attributes render on, e.g. one made from a Bitmap,
 * and a viewport that neither pans nor zooms, so canvas, control and screen coordinates coincide. A new
 * canvas becomes the active one.
 */
using System.Drawing;

namespace Grasshopper.GUI.Canvas
{
    /// <summary>The drawing surface of the editor.</summary>
    public class GH_Canvas
    {
        /// <summary>A canvas, made the active one.</summary>
        public GH_Canvas()
        {
            Instances.ActiveCanvas = this;
        }

        /// <summary>The graphics that attributes render on.</summary>
        public Graphics Graphics { get; set; }

        /// <summary>The mapping between canvas and control coordinates.</summary>
        public GH_Viewport Viewport { get; } = new GH_Viewport();

        /// <summary>Asks for a repaint; the host repaints by calling the attributes' render, which the stand-in leaves to its caller.</summary>
        public void Refresh() { }

        /// <summary>The screen point of a control point (the canvas sits at the screen origin).</summary>
        public Point PointToScreen(Point p) => p;
    }

    /// <summary>Maps canvas coordinates to control coordinates (the identity in the stand-in).</summary>
    public sealed class GH_Viewport
    {
        /// <summary>Control point of a canvas point.</summary>
        public PointF ProjectPoint(PointF pt) => pt;

        /// <summary>Canvas point of a control point.</summary>
        public PointF UnprojectPoint(PointF pt) => pt;
    }

    /// <summary>The passes in which the canvas draws its objects.</summary>
    public enum GH_CanvasChannel
    {
        /// <summary>Groups, drawn first.</summary>
        Groups = 0,
        /// <summary>Wires between parameters.</summary>
        Wires = 1,
        /// <summary>The objects themselves.</summary>
        Objects = 2,
        /// <summary>Overlays, drawn last.</summary>
        Overlay = 3,
    }

    /// <summary>What an object did with a mouse event.</summary>
    public enum GH_ObjectResponse
    {
        /// <summary>Not handled; the canvas goes on.</summary>
        Ignore = 0,
        /// <summary>Handled; following mouse events go to this object until it releases.</summary>
        Capture = 1,
        /// <summary>Handled, and the capture ends.</summary>
        Release = 2,
        /// <summary>Handled.</summary>
        Handled = 3,
    }
}
