/*
 * What the component tests share, on top of the start's PluginHost: Run sets named inputs and
 * solves as the host does; Assemble and Analyse wire parts through AssembleModel and the static
 * analysis; Preview draws a component's viewport preview into a recording DisplayPipeline and Texts
 * reads its texts back; Field reads a private field of a canvas face and Track a slider's track;
 * Render draws a face into a bitmap on every channel, and At and Click press a point or the middle of
 * a control on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FEMur.Example;
using FEMur.Models;
using FEMurGH.Components.Models;
using FEMurGH.Components.Solver;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Display;
using Xunit;

namespace FEMur.Tests
{
    internal static class TestHost
    {
        /// <summary>Sets the named inputs (a non-text sequence becomes a list) and solves as the host does.</summary>
        public static T Run<T>(T component, params (string Input, object Value)[] inputs) where T : GH_Component
        {
            foreach (var (input, value) in inputs)
                PluginHost.SetInput(component, input, value is IEnumerable list && !(value is string) ? list.Cast<object>().ToArray() : new[] { value });
            PluginHost.Solve(component);
            return component;
        }

        /// <summary>AssembleModel fed with the parts: values, or the goo of an upstream output.</summary>
        public static GH_Component Assemble(IEnumerable<object> elements, IEnumerable<object> supports, IEnumerable<object> loads, IEnumerable<object> joints = null) =>
            Run(new AssembleModel(), ("Elements", elements), ("Supports", supports), ("Loads", loads), ("Joints", joints ?? new object[0]));

        /// <summary>The static analysis of <paramref name="model"/>: a Model, or the goo of AssembleModel's output.</summary>
        public static GH_Component Analyse(object model, bool run = true) => Run(new RunAnalysis(), ("Model", model), ("Run", run));

        /// <summary>The parts assembled and analysed, both without a warning or an error; the analysed model.</summary>
        public static Model Analyse(IEnumerable<object> elements, IEnumerable<object> supports, IEnumerable<object> loads)
        {
            GH_Component assemble = Assemble(elements, supports, loads);
            Assert.Empty(PluginHost.Problems(assemble));
            GH_Component analysis = Analyse(PluginHost.Output(assemble, "Model"));
            Assert.Empty(PluginHost.Problems(analysis));
            return PluginHost.Values<Model>(analysis, "AnalyzedModel").Single();
        }

        /// <summary>The component's viewport preview, meshes then wires, drawn into a recording pipeline.</summary>
        public static DisplayPipeline Preview(GH_Component view)
        {
            var display = new DisplayPipeline();
            var args = new GH_PreviewArgs(display, new RhinoViewport());
            view.DrawViewportMeshes(args);
            view.DrawViewportWires(args);
            return display;
        }

        public static List<string> Texts(DisplayPipeline display) =>
            display.Calls.Where(c => c.Method == "Draw2dText").Select(c => (string)c.Arguments[0]).ToList();

        /// <summary>A private field of <paramref name="owner"/>, such as a control rectangle of a canvas face.</summary>
        public static object Field(object owner, string name) =>
            owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>The track of the face's slider labelled <paramref name="label"/>.</summary>
        public static RectangleF Track(GH_Component view, string label)
        {
            object slider = ((IEnumerable)Field(view.Attributes, "_sliders")).Cast<object>()
                .Single(s => (string)s.GetType().GetField("Label").GetValue(s) == label);
            return (RectangleF)slider.GetType().GetField("Track").GetValue(slider);
        }

        /// <summary>Renders the canvas face on white into <paramref name="bitmap"/>, every channel, and returns the canvas to click on.</summary>
        public static GH_Canvas Render(GH_Component component, out Bitmap bitmap)
        {
            bitmap = new Bitmap(400, 800);
            var canvas = new GH_Canvas { Graphics = Graphics.FromImage(bitmap) };
            canvas.Graphics.Clear(Color.White);
            component.Attributes.Pivot = new PointF(20, 20);
            component.Attributes.ExpireLayout();
            foreach (GH_CanvasChannel channel in Enum.GetValues(typeof(GH_CanvasChannel)))
                component.Attributes.RenderToCanvas(canvas, channel);
            return canvas;
        }

        public static GH_Canvas Render(GH_Component component) => Render(component, out _);

        /// <summary>A left click at (<paramref name="x"/>, <paramref name="y"/>), on the nearest pixel.</summary>
        public static GH_CanvasMouseEvent At(GH_Canvas canvas, float x, float y) =>
            new GH_CanvasMouseEvent(canvas.Viewport, new MouseEventArgs(MouseButtons.Left, 1, (int)Math.Round(x), (int)Math.Round(y), 0));

        public static GH_CanvasMouseEvent At(GH_Canvas canvas, RectangleF target) =>
            At(canvas, target.Left + target.Width / 2, target.Top + target.Height / 2);

        /// <summary>Presses the middle of <paramref name="target"/>.</summary>
        public static GH_ObjectResponse Click(GH_Component component, GH_Canvas canvas, RectangleF target) =>
            component.Attributes.RespondToMouseDown(canvas, At(canvas, target));

        /// <summary>Renders the face, checks that each named control is drawn (its left edge is not white) and clicks its middle.</summary>
        public static void RenderAndClick(GH_Component component, params string[] controlFields)
        {
            GH_Canvas canvas = Render(component, out Bitmap bitmap);
            foreach (string field in controlFields)
            {
                var control = (RectangleF)Field(component.Attributes, field);
                Assert.NotEqual(Color.White.ToArgb(), bitmap.GetPixel((int)control.Left, (int)(control.Top + control.Height / 2)).ToArgb());
                Assert.Equal(GH_ObjectResponse.Handled, Click(component, canvas, control));
            }
        }
    }
}
