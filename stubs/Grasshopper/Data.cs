// Stand-in for Grasshopper's data trees (Grasshopper.Kernel.Data.GH_Path, GH_Structure<T>, Grasshopper.DataTree<T>):
// branches of items kept sorted by their path, as Grasshopper keeps them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        public int[] Indices { get; }
        public GH_Path(params int[] indices) { Indices = (int[])indices.Clone(); }
        public int this[int index] => Indices[index];

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Indices.Length, other.Indices.Length); i++)
                if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Indices.Length.CompareTo(other.Indices.Length);
        }
        public override bool Equals(object obj) => obj is GH_Path p && CompareTo(p) == 0;
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    // What SetDataTree reads from a GH_Structure or a DataTree.
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => m_data.Keys;
        public IList<List<T>> Branches => m_data.Values;
        public int PathCount => m_data.Count;
        public int DataCount => m_data.Values.Sum(b => b.Count);
        public bool IsEmpty => m_data.Count == 0;

        public IList get_Branch(int index) => m_data.Values[index];
        public IList get_Branch(GH_Path path) => m_data.TryGetValue(path, out var b) ? b : null;
        public T get_DataItem(int index)
        {
            foreach (var b in m_data.Values)
            {
                if (index < b.Count) return index < 0 ? default(T) : b[index];
                index -= b.Count;
            }
            return default(T);
        }
        public T get_DataItem(GH_Path path, int index)
        {
            var b = m_data.TryGetValue(path, out var l) ? l : null;
            return b != null && index >= 0 && index < b.Count ? b[index] : default(T);
        }
        public bool PathExists(GH_Path path) => m_data.ContainsKey(path);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!m_data.TryGetValue(path, out var b)) m_data.Add(path, b = new List<T>());
            return b;
        }
        public bool RemovePath(GH_Path path) => m_data.Remove(path);
        public void Clear() => m_data.Clear();

        public void Append(T data) => Append(data, m_data.Count == 0 ? new GH_Path(0) : m_data.Keys[m_data.Count - 1]);
        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public GH_Structure<T> Duplicate()
        {
            var copy = new GH_Structure<T>();
            foreach (var kv in m_data)
                copy.m_data.Add(kv.Key, kv.Value.Select(x => x == null ? x : (T)x.Duplicate()).ToList());
            return copy;
        }

        public List<T> FlattenData() => this.ToList();

        public IEnumerator<T> GetEnumerator() => m_data.Values.SelectMany(b => b).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    public class DataTree<T> : IGH_Structure
    {
        readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => m_data.Keys;
        public IList get_Branch(GH_Path path) => m_data.TryGetValue(path, out var b) ? b : null;

        List<T> EnsurePath(GH_Path path)
        {
            if (!m_data.TryGetValue(path, out var b)) m_data.Add(path, b = new List<T>());
            return b;
        }
        GH_Path Last => m_data.Count == 0 ? new GH_Path(0) : m_data.Keys[m_data.Count - 1];
        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AddRange(IEnumerable<T> data) => EnsurePath(Last).AddRange(data);
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public override string ToString() => $"Tree ({m_data.Count} branches)";
    }
}
