/*
 * Stand-in for the host (Grasshopper): the base of canvas attributes. The layout is stale when the attributes
 * are new or ExpireLayout was called; RenderToCanvas lays out first in that case and then renders one channel
 * on the canvas's Graphics. Mouse events are ignored unless a subclass handles them.
 */
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    /// <summary>Canvas face of an object of type <typeparamref name="T"/>.</summary>
    public abstract class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        private bool _layoutExpired = true;

        /// <summary>Attributes of <paramref name="owner"/>.</summary>
        protected GH_Attributes(T owner)
        {
            Owner = owner;
        }

        /// <summary>The object drawn.</summary>
        public T Owner { get; }

        public virtual RectangleF Bounds { get; set; }

        public virtual PointF Pivot { get; set; }

        public bool Selected { get; set; }

        public void ExpireLayout() => _layoutExpired = true;

        public void PerformLayout()
        {
            Layout();
            _layoutExpired = false;
        }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            if (_layoutExpired) PerformLayout();
            Render(canvas, canvas.Graphics, channel);
        }

        /// <summary>Computes <see cref="Bounds"/>; the base places an empty box at the pivot.</summary>
        protected virtual void Layout() => Bounds = new RectangleF(Pivot, SizeF.Empty);

        /// <summary>Draws one channel.</summary>
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;

        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}
