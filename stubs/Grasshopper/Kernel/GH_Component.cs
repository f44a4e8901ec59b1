/*
 * Stand-in for the host (Grasshopper): components. The constructor registers the inputs and outputs through
 * the two parameter managers, as the host does. The host's part of a solution, driven by the example and
 * the tests: CollectData() lets each input take its default value when nothing was added to it;
 * ComputeData() clears the outputs and messages, reports each required input that holds no data with the
 * host's warning (and then does not solve), and otherwise calls SolveInstance once per item of the longest
 * item-access input (shorter inputs repeat their last item; list-access inputs get their whole list every
 * time). The inputs' branches are read as one list, as on a single branch. Outputs keep what SolveInstance
 * sets: item outputs collect one item per iteration in branch {0}; list outputs get branch {0} or, with more
 * than one iteration, {0;i}. An exception thrown by SolveInstance becomes an error message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>Base of every component.</summary>
    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject
    {
        /// <summary>Sets the names and registers the parameters.</summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }

        public string Message { get; set; }

        public bool Hidden { get; set; }

        /// <summary>Number of SolveInstance calls of the last solution.</summary>
        internal int IterationCount { get; private set; }

        /// <summary>Declares the inputs.</summary>
        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        /// <summary>Declares the outputs.</summary>
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        /// <summary>Computes one iteration.</summary>
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        /// <summary>Adds the component's items, then those of <see cref="AppendAdditionalComponentMenuItems"/>.</summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);

        /// <summary>Adds a component's own context-menu items.</summary>
        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public virtual bool IsPreviewCapable => false;

        public virtual BoundingBox ClippingBox => BoundingBox.Empty;

        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }

        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        /// <summary>Writes the names and the preview flag.</summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Hidden", Hidden);
            return base.Write(writer);
        }

        /// <summary>Restores the names and the preview flag.</summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            if (reader.ItemExists("Hidden")) Hidden = reader.GetBoolean("Hidden");
            return base.Read(reader);
        }

        /// <summary>Drops the outputs and messages of the last solution. With no document around, nothing re-solves
        /// until the host calls <see cref="ComputeData"/> again.</summary>
        public override void ExpireSolution(bool recompute)
        {
            ClearRuntimeMessages();
            foreach (IGH_Param p in Params.Output) p.ClearData();
        }

        public override void CollectData()
        {
            foreach (IGH_Param p in Params.Input) p.CollectData();
        }

        public override void ComputeData()
        {
            ClearRuntimeMessages();
            foreach (IGH_Param p in Params.Output) p.ClearData();
            IterationCount = 0;
            if (Locked) return;

            bool missing = false;
            foreach (IGH_Param p in Params.Input)
            {
                if (!p.Optional && p.VolatileDataCount == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + p.NickName + " failed to collect data");
                    missing = true;
                }
            }
            if (missing) return;

            int iterations = 1;
            foreach (IGH_Param p in Params.Input)
                if (p.Access == GH_ParamAccess.item) iterations = Math.Max(iterations, p.VolatileDataCount);
            IterationCount = iterations;

            for (int i = 0; i < iterations; i++)
            {
                try
                {
                    SolveInstance(new GH_StructureIterator(this, i));
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + ex.Message);
                }
            }
        }

        /// <summary>Registers <paramref name="parameter"/> in <paramref name="list"/> under the given names; returns its index.</summary>
        private static int RegisterParam(List<IGH_Param> list, IGH_Param parameter, string name, string nickname, string description,
            GH_ParamAccess access)
        {
            parameter.Name = name;
            parameter.NickName = nickname;
            parameter.Description = description;
            parameter.Access = access;
            list.Add(parameter);
            return list.Count - 1;
        }

        /// <summary>Registers a built-in parameter, with a default value when <paramref name="hasDefault"/>.</summary>
        private static int Register<TGoo>(List<IGH_Param> list, GH_PersistentParam<TGoo> parameter, string name, string nickname,
            string description, GH_ParamAccess access, bool hasDefault = false, object @default = null) where TGoo : class, IGH_Goo
        {
            if (hasDefault) parameter.SetPersistentData(@default);
            return RegisterParam(list, parameter, name, nickname, description, access);
        }

        /// <summary>Registers the inputs of a component.</summary>
        public class GH_InputParamManager
        {
            private readonly List<IGH_Param> _list;

            internal GH_InputParamManager(GH_Component owner) { _list = owner.Params.Input; }

            /// <summary>Number of inputs registered so far.</summary>
            public int ParamCount => _list.Count;

            /// <summary>The input at <paramref name="index"/>.</summary>
            public IGH_Param this[int index] => _list[index];

            /// <summary>Registers <paramref name="parameter"/> as an input; returns its index.</summary>
            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access) =>
                RegisterParam(_list, parameter, name, nickname, description, access);

            private int Add<TGoo>(GH_PersistentParam<TGoo> parameter, string name, string nickname, string description,
                GH_ParamAccess access, bool hasDefault = false, object @default = null) where TGoo : class, IGH_Goo =>
                Register(_list, parameter, name, nickname, description, access, hasDefault, @default);

            /// <summary>Boolean input with a default.</summary>
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) =>
                Add(new Param_Boolean(), name, nickname, description, access, true, @default);
            /// <summary>Brep input.</summary>
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Brep(), name, nickname, description, access);
            /// <summary>Curve input.</summary>
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access);
            /// <summary>Input of any data.</summary>
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access);
            /// <summary>Integer input with a default.</summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) =>
                Add(new Param_Integer(), name, nickname, description, access, true, @default);
            /// <summary>Mesh input.</summary>
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Mesh(), name, nickname, description, access);
            /// <summary>Number input.</summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);
            /// <summary>Number input with a default.</summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) =>
                Add(new Param_Number(), name, nickname, description, access, true, @default);
            /// <summary>Surface input.</summary>
            public int AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Surface(), name, nickname, description, access);
            /// <summary>Text input.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);
            /// <summary>Text input with a default.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) =>
                Add(new Param_String(), name, nickname, description, access, true, @default);
            /// <summary>Vector input.</summary>
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Vector(), name, nickname, description, access);
            /// <summary>Vector input with a default.</summary>
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d @default) =>
                Add(new Param_Vector(), name, nickname, description, access, true, @default);
        }

        /// <summary>Registers the outputs of a component.</summary>
        public class GH_OutputParamManager
        {
            private readonly List<IGH_Param> _list;

            internal GH_OutputParamManager(GH_Component owner) { _list = owner.Params.Output; }

            /// <summary>Registers <paramref name="parameter"/> as an output; returns its index.</summary>
            public int AddParameter(IGH_Param parameter, string name, string nickname, string description, GH_ParamAccess access) =>
                RegisterParam(_list, parameter, name, nickname, description, access);

            private int Add<TGoo>(GH_PersistentParam<TGoo> parameter, string name, string nickname, string description,
                GH_ParamAccess access) where TGoo : class, IGH_Goo =>
                Register(_list, parameter, name, nickname, description, access);

            /// <summary>Boolean output.</summary>
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Boolean(), name, nickname, description, access);
            /// <summary>Brep output.</summary>
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Brep(), name, nickname, description, access);
            /// <summary>Curve output.</summary>
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Curve(), name, nickname, description, access);
            /// <summary>Output of any data.</summary>
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_GenericObject(), name, nickname, description, access);
            /// <summary>Integer output.</summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Integer(), name, nickname, description, access);
            /// <summary>Line output.</summary>
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Line(), name, nickname, description, access);
            /// <summary>Mesh output.</summary>
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Mesh(), name, nickname, description, access);
            /// <summary>Number output.</summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Number(), name, nickname, description, access);
            /// <summary>Point output.</summary>
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Point(), name, nickname, description, access);
            /// <summary>Text output.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_String(), name, nickname, description, access);
            /// <summary>Vector output.</summary>
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) =>
                Add(new Param_Vector(), name, nickname, description, access);
        }
    }

    /// <summary>The input and output parameters of a component.</summary>
    public class GH_ComponentParamServer
    {
        /// <summary>The inputs, top to bottom.</summary>
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();

        /// <summary>The outputs, top to bottom.</summary>
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        /// <summary>Inserts an input at <paramref name="index"/> (how the host adds a variable parameter).</summary>
        public bool RegisterInputParam(IGH_Param new_param, int index)
        {
            Input.Insert(index, new_param);
            return true;
        }
    }
}
