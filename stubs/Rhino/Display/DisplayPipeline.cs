/*
 * Stand-in for the host (RhinoCommon): DisplayPipeline, RhinoViewport and DisplayMaterial. The pipeline draws
 * nothing; it records every draw call (method name and arguments) in Calls, so that a preview can be checked
 * by reading what was drawn. Only the members that the plug-in, the example and the tests call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Display
{
    /// <summary>One recorded draw call.</summary>
    public sealed class DrawCall
    {
        internal DrawCall(string method, params object[] arguments)
        {
            Method = method;
            Arguments = arguments;
        }

        /// <summary>Name of the pipeline method that was called, e.g. "DrawLine".</summary>
        public string Method { get; }

        /// <summary>The arguments in the order of the method's parameters (geometry copied where mutable).</summary>
        public IReadOnlyList<object> Arguments { get; }
    }

    /// <summary>A display pipeline that records its draw calls instead of drawing.</summary>
    public class DisplayPipeline
    {
        private readonly List<DrawCall> _calls = new List<DrawCall>();

        /// <summary>Everything drawn so far, in order.</summary>
        public IReadOnlyList<DrawCall> Calls => _calls;

        /// <summary>Records a screen-space rectangle.</summary>
        public void Draw2dRectangle(Rectangle rectangle, Color strokeColor, int thickness, Color fillColor) =>
            _calls.Add(new DrawCall(nameof(Draw2dRectangle), rectangle, strokeColor, thickness, fillColor));

        /// <summary>Records a text at a screen position.</summary>
        public void Draw2dText(string text, Color color, Point2d screenCoordinate, bool middleJustified, int height) =>
            _calls.Add(new DrawCall(nameof(Draw2dText), text, color, screenCoordinate, middleJustified, height));

        /// <summary>Records a screen-oriented text at a world position.</summary>
        public void Draw2dText(string text, Color color, Point3d worldCoordinate, bool middleJustified, int height) =>
            _calls.Add(new DrawCall(nameof(Draw2dText), text, color, worldCoordinate, middleJustified, height));

        /// <summary>Records an arrow along a line (head at line.To).</summary>
        public void DrawArrow(Line line, Color color, double screenSize, double relativeSize) =>
            _calls.Add(new DrawCall(nameof(DrawArrow), line, color, screenSize, relativeSize));

        /// <summary>Records a circle.</summary>
        public void DrawCircle(Circle circle, Color color, int thickness) =>
            _calls.Add(new DrawCall(nameof(DrawCircle), circle, color, thickness));

        /// <summary>Records a curve (a copy of it).</summary>
        public void DrawCurve(Curve curve, Color color, int thickness) =>
            _calls.Add(new DrawCall(nameof(DrawCurve), curve?.DuplicateCurve(), color, thickness));

        /// <summary>Records a line.</summary>
        public void DrawLine(Line line, Color color, int thickness) =>
            _calls.Add(new DrawCall(nameof(DrawLine), line, color, thickness));

        /// <summary>Records a line between two points.</summary>
        public void DrawLine(Point3d from, Point3d to, Color color, int thickness) =>
            _calls.Add(new DrawCall(nameof(DrawLine), from, to, color, thickness));

        /// <summary>Records a mesh shaded by its vertex colours (a copy of it).</summary>
        public void DrawMeshFalseColors(Mesh mesh) =>
            _calls.Add(new DrawCall(nameof(DrawMeshFalseColors), mesh?.DuplicateMesh()));

        /// <summary>Records a mesh shaded with a material (a copy of the mesh). The FilledDiagram of
        /// BeamForceRenderer carries a mesh and a DisplayMaterial for this call.</summary>
        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) =>
            _calls.Add(new DrawCall(nameof(DrawMeshShaded), mesh?.DuplicateMesh(), material));

        /// <summary>Records a polyline (its points).</summary>
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) =>
            _calls.Add(new DrawCall(nameof(DrawPolyline), polyline?.ToList(), color, thickness));
    }

    /// <summary>A viewport: only its size in pixels.</summary>
    public class RhinoViewport
    {
        /// <summary>Size in pixels (800 × 600 unless set).</summary>
        public Size Size { get; set; } = new Size(800, 600);
    }

    /// <summary>A shading material.</summary>
    public class DisplayMaterial
    {
        /// <summary>Creates a material of the given diffuse colour.</summary>
        public DisplayMaterial(Color diffuse)
        {
            Diffuse = diffuse;
        }

        /// <summary>Diffuse colour.</summary>
        public Color Diffuse { get; set; }

        /// <summary>Transparency, 0 (opaque) to 1.</summary>
        public double Transparency { get; set; }
    }
}
