/*
 * Stand-in for the host (GH_IO): an in-memory archive. A GH_Chunk holds named items (each optionally
 * indexed, as arrays are written) and child chunks, and is both the writer and the reader, so what is
 * written reads back unchanged. Reading an absent item throws, as reading a key that was never written is a
 * fault; ItemExists and TryGetString are the tolerant calls.
 */
using System;
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    /// <summary>One chunk of an archive: typed items and child chunks.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<(string Name, int Index), object> _items = new Dictionary<(string, int), object>();
        private readonly List<GH_Chunk> _chunks = new List<GH_Chunk>();

        /// <summary>Creates an empty chunk.</summary>
        public GH_Chunk(string name) { Name = name; }

        public string Name { get; }

        public GH_IWriter CreateChunk(string name)
        {
            var chunk = new GH_Chunk(name);
            _chunks.Add(chunk);
            return chunk;
        }

        public GH_IReader FindChunk(string name) => _chunks.Find(c => c.Name == name);

        public bool ItemExists(string itemName) => _items.ContainsKey((itemName, -1));

        public void SetBoolean(string itemName, bool itemValue) => _items[(itemName, -1)] = itemValue;
        public void SetBoolean(string itemName, int itemIndex, bool itemValue) => _items[(itemName, itemIndex)] = itemValue;
        public void SetInt32(string itemName, int itemValue) => _items[(itemName, -1)] = itemValue;
        public void SetInt32(string itemName, int itemIndex, int itemValue) => _items[(itemName, itemIndex)] = itemValue;
        public void SetDouble(string itemName, double itemValue) => _items[(itemName, -1)] = itemValue;
        public void SetDouble(string itemName, int itemIndex, double itemValue) => _items[(itemName, itemIndex)] = itemValue;
        public void SetString(string itemName, string itemValue) => _items[(itemName, -1)] = itemValue;
        public void SetString(string itemName, int itemIndex, string itemValue) => _items[(itemName, itemIndex)] = itemValue;

        public bool GetBoolean(string itemName) => Get<bool>(itemName, -1);
        public bool GetBoolean(string itemName, int itemIndex) => Get<bool>(itemName, itemIndex);
        public int GetInt32(string itemName) => Get<int>(itemName, -1);
        public int GetInt32(string itemName, int itemIndex) => Get<int>(itemName, itemIndex);
        public double GetDouble(string itemName) => Get<double>(itemName, -1);
        public double GetDouble(string itemName, int itemIndex) => Get<double>(itemName, itemIndex);
        public string GetString(string itemName) => Get<string>(itemName, -1);
        public string GetString(string itemName, int itemIndex) => Get<string>(itemName, itemIndex);

        public bool TryGetString(string itemName, ref string value)
        {
            if (!_items.TryGetValue((itemName, -1), out object stored) || !(stored is string s)) return false;
            value = s;
            return true;
        }

        /// <summary>The stored item; an absent item or one of another type throws.</summary>
        private T Get<T>(string itemName, int itemIndex)
        {
            string label = itemIndex < 0 ? itemName : itemName + "(" + itemIndex + ")";
            if (!_items.TryGetValue((itemName, itemIndex), out object stored))
                throw new KeyNotFoundException("Item '" + label + "' does not exist in chunk '" + Name + "'.");
            if (stored is T value) return value;
            if (stored == null && default(T) == null) return default;
            throw new InvalidCastException("Item '" + label + "' in chunk '" + Name + "' is a " +
                stored.GetType().Name + ", not a " + typeof(T).Name + ".");
        }
    }
}
