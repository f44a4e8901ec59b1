/*
 * Stand-in for the host (Grasshopper): parameters. A parameter holds its data as a tree of goo of its type T;
 * whatever is added is converted to T first (T itself; another goo's CastTo; a new T's CastFrom of the value
 * or of the goo's raw value; any value for the generic IGH_Goo parameter, wrapped as the host wraps it).
 * A value that does not convert is stored as null and the parameter reports the host's conversion error.
 * Persistent parameters also hold the value set by a component's Add...Parameter default, which CollectData
 * puts in place when nothing else was added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>What the data access of a solution needs from an output parameter.</summary>
    internal interface IGH_ParamData
    {
        /// <summary>Converts <paramref name="data"/> and appends it to the branch; reports a failure on <paramref name="reporter"/>.</summary>
        bool AppendData(GH_Path path, object data, IGH_ActiveObject reporter);

        /// <summary>Makes sure the branch exists (an empty list output still has its branch).</summary>
        void EnsurePath(GH_Path path);
    }

    /// <summary>Base of every parameter holding goo of type <typeparamref name="T"/>.</summary>
    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_ParamData where T : class, IGH_Goo
    {
        /// <summary>The volatile data.</summary>
        protected GH_Structure<T> m_data = new GH_Structure<T>();

        /// <summary>True while <see cref="m_data"/> holds the persistent data copied in by CollectData.</summary>
        private protected bool m_dataIsPersistent;

        /// <summary>Sets the names and the access.</summary>
        protected GH_Param(string name, string nickname, string description, string category, string subcategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subcategory)
        {
            Access = access;
        }

        public bool Optional { get; set; }

        public GH_ParamAccess Access { get; set; }

        IGH_Structure IGH_Param.VolatileData => m_data;

        public int VolatileDataCount => m_data.DataCount;

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            DropPersistentCopy();
            List<T> branch = m_data.EnsurePath(path);
            foreach (object data in list) branch.Add(Convert(data, this));
        }

        public void ClearData()
        {
            m_data.Clear();
            m_dataIsPersistent = false;
        }

        bool IGH_ParamData.AppendData(GH_Path path, object data, IGH_ActiveObject reporter)
        {
            T goo = Convert(data, reporter);
            m_data.Append(goo, path);
            return data == null || goo != null;
        }

        void IGH_ParamData.EnsurePath(GH_Path path) => m_data.EnsurePath(path);

        private void DropPersistentCopy()
        {
            if (m_dataIsPersistent) ClearData();
        }

        /// <summary>Converts a value to the parameter's goo type; null (and an error on <paramref name="reporter"/>) when it does not convert.</summary>
        internal T Convert(object data, IGH_ActiveObject reporter)
        {
            if (data == null) return null;
            if (data is T same) return same;
            if (typeof(T) == typeof(IGH_Goo)) return (T)GH_Convert.ToGoo(data);

            var goo = data as IGH_Goo;
            if (goo != null && GH_Convert.TryCastGoo(goo, out T cast)) return cast;
            var target = (T)Activator.CreateInstance(typeof(T));
            if (target.CastFrom(data)) return target;
            object raw = goo?.ScriptVariable();
            if (raw != null && !ReferenceEquals(raw, data) && target.CastFrom(raw)) return target;

            string from = goo != null ? goo.TypeName : data.GetType().Name;
            reporter.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + from + " to " + target.TypeName);
            return null;
        }
    }

    /// <summary>A parameter that can also hold data of its own (set by a default value).</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        /// <summary>Sets the names; the access starts as item.</summary>
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory, GH_ParamAccess.item) { }

        /// <summary>The parameter's own data.</summary>
        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();

        /// <summary>Replaces the persistent data with <paramref name="values"/> (converted to the goo type).</summary>
        public bool SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            var path = new GH_Path(0);
            foreach (object value in values) PersistentData.Append(Convert(value, this), path);
            return true;
        }

        /// <summary>Takes the persistent data when nothing was added as volatile data.</summary>
        public override void CollectData()
        {
            if (m_data.DataCount > 0 || PersistentData.DataCount == 0) return;
            foreach (GH_Path path in PersistentData.Paths)
                foreach (T item in PersistentData[path])
                    m_data.Append((T)item?.Duplicate(), path);
            m_dataIsPersistent = true;
        }

        /// <summary>Asks the user for one value (the stand-in has no prompts: it cancels).</summary>
        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;

        /// <summary>Asks the user for several values (the stand-in has no prompts: it cancels).</summary>
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
    }
}
