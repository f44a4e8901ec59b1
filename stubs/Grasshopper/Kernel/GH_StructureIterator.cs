/*
 * Stand-in for the host (Grasshopper): the IGH_DataAccess handed to SolveInstance for one iteration of a
 * solution (see GH_Component.ComputeData). Item-access inputs give the item of this iteration, or their last
 * item once they run out (longest-list matching); list-access inputs give all their items. Values are turned
 * into the requested type as the host does: the goo itself when it is of that type, else the goo's CastTo,
 * else a new goo of the requested type that casts from it; a failed conversion is reported as an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>Data access of one SolveInstance call.</summary>
    internal sealed class GH_StructureIterator : IGH_DataAccess
    {
        private readonly GH_Component _component;

        internal GH_StructureIterator(GH_Component component, int iteration)
        {
            _component = component;
            Iteration = iteration;
        }

        public int Iteration { get; }

        public bool GetData<T>(int index, ref T destination)
        {
            List<IGH_Goo> items = _component.Params.Input[index].VolatileData.AllData(false).ToList();
            if (items.Count == 0) return false;
            IGH_Goo goo = items[Math.Min(Iteration, items.Count - 1)];
            if (goo == null) return false;
            if (!Cast(goo, out T value)) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            List<IGH_Goo> items = _component.Params.Input[index].VolatileData.AllData(false).ToList();
            if (items.Count == 0) return false;
            foreach (IGH_Goo goo in items)
            {
                if (goo == null)
                {
                    if (!typeof(T).IsValueType) list.Add(default);
                    continue;
                }
                if (Cast(goo, out T value)) list.Add(value);
            }
            return true;
        }

        public bool SetData(int paramIndex, object data) =>
            Output(paramIndex).AppendData(PathOf(paramIndex), data, _component);

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            if (data == null) return false;
            bool ok = true;
            GH_Path path = PathOf(paramIndex);
            IGH_ParamData output = Output(paramIndex);
            output.EnsurePath(path);
            foreach (object item in data) ok &= output.AppendData(path, item, _component);
            return ok;
        }

        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            if (tree == null) return false;
            bool ok = true;
            IGH_ParamData output = Output(paramIndex);
            foreach (GH_Path path in tree.Paths)
            {
                output.EnsurePath(path);
                foreach (object item in tree.get_Branch(path)) ok &= output.AppendData(path, item, _component);
            }
            return ok;
        }

        private IGH_ParamData Output(int paramIndex) => (IGH_ParamData)_component.Params.Output[paramIndex];

        /// <summary>Item outputs fill branch {0}; list outputs get one branch per iteration when there are several.</summary>
        private GH_Path PathOf(int paramIndex) =>
            _component.Params.Output[paramIndex].Access == GH_ParamAccess.item || _component.IterationCount <= 1
                ? new GH_Path(0)
                : new GH_Path(0, Iteration);

        private bool Cast<T>(IGH_Goo goo, out T value)
        {
            if (GH_Convert.TryCastGoo(goo, out value)) return true;
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid cast: " + goo.TypeName + " » " + typeof(T).Name);
            return false;
        }
    }
}
