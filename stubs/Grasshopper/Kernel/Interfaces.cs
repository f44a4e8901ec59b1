/*
 * Stand-in for the host (Grasshopper): the kernel interfaces. Besides the members the plug-in uses, they carry
 * the host's part that the example and the tests drive under Grasshopper's names: runtime messages,
 * CollectData, a parameter's volatile data, layout/render/mouse calls of attributes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Rhino.Display;

namespace Grasshopper.Kernel
{
    /// <summary>Names and description of an object.</summary>
    public interface IGH_InstanceDescription
    {
        /// <summary>Full name.</summary>
        string Name { get; set; }
        /// <summary>Short name shown on the canvas.</summary>
        string NickName { get; set; }
        /// <summary>Description.</summary>
        string Description { get; set; }
    }

    /// <summary>An object that can live in a document.</summary>
    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
    }

    /// <summary>A document object that takes part in solutions.</summary>
    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        /// <summary>A locked (disabled) object does not solve.</summary>
        bool Locked { get; set; }
        /// <summary>The most severe level among the current runtime messages.</summary>
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        /// <summary>Adds a runtime message (an identical message is kept once).</summary>
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        /// <summary>Gathers the input data for a solution.</summary>
        void CollectData();
    }

    /// <summary>A component: an active object with input and output parameters.</summary>
    public interface IGH_Component : IGH_ActiveObject
    {
        /// <summary>The input and output parameters.</summary>
        GH_ComponentParamServer Params { get; }
        /// <summary>Text shown under the component.</summary>
        string Message { get; set; }
    }

    /// <summary>A parameter: holds the data that flows into or out of a component.</summary>
    public interface IGH_Param : IGH_ActiveObject
    {
        /// <summary>An optional input may stay empty without stopping the solution.</summary>
        bool Optional { get; set; }
        /// <summary>How SolveInstance receives the data.</summary>
        GH_ParamAccess Access { get; set; }
        /// <summary>The data of the current solution.</summary>
        IGH_Structure VolatileData { get; }
        /// <summary>Number of items (nulls included) in <see cref="VolatileData"/>.</summary>
        int VolatileDataCount { get; }
        /// <summary>Appends values (each converted to the parameter's goo type) to a branch.</summary>
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        /// <summary>Removes all volatile data.</summary>
        void ClearData();
    }

    /// <summary>The canvas face of a document object.</summary>
    public interface IGH_Attributes
    {
        /// <summary>Canvas rectangle occupied by the object.</summary>
        RectangleF Bounds { get; set; }
        /// <summary>Canvas point the layout starts from (top left).</summary>
        PointF Pivot { get; set; }
        /// <summary>Marks the layout stale; the next render lays out again.</summary>
        void ExpireLayout();
        /// <summary>Draws one channel on <see cref="GH_Canvas.Graphics"/>.</summary>
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        /// <summary>Mouse button pressed on the canvas.</summary>
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        /// <summary>Mouse button released.</summary>
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        /// <summary>Mouse double-clicked.</summary>
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    /// <summary>What SolveInstance reads its inputs from and writes its outputs to, for one iteration.</summary>
    public interface IGH_DataAccess
    {
        /// <summary>Zero-based number of the current SolveInstance call within the solution.</summary>
        int Iteration { get; }
        /// <summary>The input's item for this iteration, converted to <typeparamref name="T"/>; false when there is none or it does not convert.</summary>
        bool GetData<T>(int index, ref T destination);
        /// <summary>All items of the input, converted to <typeparamref name="T"/> and appended to <paramref name="list"/>; false when the input holds no data.</summary>
        bool GetDataList<T>(int index, List<T> list);
        /// <summary>Sets the output's item for this iteration.</summary>
        bool SetData(int paramIndex, object data);
        /// <summary>Sets the output's list for this iteration.</summary>
        bool SetDataList(int paramIndex, IEnumerable data);
        /// <summary>Adds a whole tree to the output.</summary>
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    /// <summary>An object that draws into the Rhino viewports.</summary>
    public interface IGH_PreviewObject
    {
        /// <summary>True when the preview is switched off.</summary>
        bool Hidden { get; set; }
    }

    /// <summary>The arguments of a preview draw.</summary>
    public interface IGH_PreviewArgs
    {
        /// <summary>The pipeline to draw with.</summary>
        DisplayPipeline Display { get; }
        /// <summary>The viewport being drawn.</summary>
        RhinoViewport Viewport { get; }
    }

    /// <summary>A component whose parameters the user can add and remove.</summary>
    public interface IGH_VariableParameterComponent
    {
    }
}
