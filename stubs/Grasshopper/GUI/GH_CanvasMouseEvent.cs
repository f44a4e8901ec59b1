/*
 * Stand-in for the host (Grasshopper): a mouse event on the canvas, carrying the button and the canvas point.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI
{
    /// <summary>A mouse event in canvas coordinates.</summary>
    public class GH_CanvasMouseEvent
    {
        /// <summary>The event <paramref name="e"/> (control coordinates) seen through <paramref name="viewport"/>.</summary>
        public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
        {
            Button = e.Button;
            CanvasLocation = viewport.UnprojectPoint(e.Location);
        }

        /// <summary>The button pressed.</summary>
        public MouseButtons Button { get; }

        /// <summary>Where the event happened, in canvas coordinates.</summary>
        public PointF CanvasLocation { get; }
    }
}
