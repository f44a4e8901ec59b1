/*
 * Stand-in for the host (Grasshopper): data trees. A GH_Path addresses a branch ({0}, {0;2} ...); a
 * GH_Structure keeps its branches sorted by path, each a list of goo (nulls allowed).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The address of a branch in a data tree.</summary>
    public sealed class GH_Path : IComparable<GH_Path>
    {
        private readonly int[] _indices;

        /// <summary>A path of one element.</summary>
        public GH_Path(int index) { _indices = new[] { index }; }

        /// <summary>A path of several elements.</summary>
        public GH_Path(params int[] indices) { _indices = (int[])indices.Clone(); }

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(_indices.Length, other._indices.Length); i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return _indices.Length.CompareTo(other._indices.Length);
        }
    }

    /// <summary>A data tree of unknown goo type.</summary>
    public interface IGH_Structure
    {
        /// <summary>Number of branches.</summary>
        int PathCount { get; }

        /// <summary>The branch paths in order.</summary>
        IList<GH_Path> Paths { get; }

        /// <summary>The branch at <paramref name="path"/>, or null.</summary>
        IList get_Branch(GH_Path path);

        /// <summary>All items, branch by branch.</summary>
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>A data tree of goo of type <typeparamref name="T"/>.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        /// <summary>An empty tree.</summary>
        public GH_Structure() { }

        public int DataCount => _branches.Values.Sum(b => b.Count);

        public int PathCount => _branches.Count;

        public IList<GH_Path> Paths => _branches.Keys;

        /// <summary>The branch at <paramref name="path"/>, or null.</summary>
        public List<T> this[GH_Path path] => _branches.TryGetValue(path, out List<T> b) ? b : null;

        IList IGH_Structure.get_Branch(GH_Path path) => this[path];

        /// <summary>Appends an item to the branch at <paramref name="path"/> (created when missing).</summary>
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        /// <summary>The branch at <paramref name="path"/>, created empty when missing.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out List<T> branch))
            {
                branch = new List<T>();
                _branches.Add(path, branch);
            }
            return branch;
        }

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) =>
            _branches.Values.SelectMany(b => b).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();

        /// <summary>Removes all branches.</summary>
        public void Clear() => _branches.Clear();
    }
}
