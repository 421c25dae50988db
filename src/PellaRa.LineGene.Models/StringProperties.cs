/*
 * Stores string values by name in an ordered list, so names keep the order of their first Set.
 * Get, Set, Add and the indexer all find a name through the same linear IndexOf scan. Set replaces
 * a value in place, so a name never appears twice. Serialization writes the names and values as
 * two parallel arrays plus a schema number, and the deserializing constructor rebuilds the pairs
 * in the same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Named string values kept in insertion order; a missing name reads as null.
    /// </summary>
    [Serializable]
    public class StringProperties : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// A list keeps insertion order for Items and serialization; the cost is that every lookup
        /// is a linear scan.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public StringProperties()
        {
        }

        public IEnumerable<KeyValuePair<string, string>> Items
        {
            get { return _items; }
        }

        public string this[string name]
        {
            get { return Get(name); }
            set { Set(name, value); }
        }

        public string Get(string name)
        {
            var index = IndexOf(name);
            // A name stored with a null value also reads as null, so Get cannot tell it apart from
            // a missing name.
            return index < 0 ? null : _items[index].Value;
        }

        /// <summary>
        /// Sets the value of a name, adding the name when it is not there yet.
        /// </summary>
        public void Set(string name, string value)
        {
            var index = IndexOf(name);
            if (index < 0)
            {
                _items.Add(new KeyValuePair<string, string>(name, value));
            }
            else
            {
                // Replacing at the same index keeps the position: with [a, b], Set("a", "x") gives
                // [a=x, b].
                _items[index] = new KeyValuePair<string, string>(name, value);
            }
        }

        public void Add(string name, string value)
        {
            // Because this delegates to Set, adding an existing name overwrites its value instead
            // of throwing or adding a duplicate.
            Set(name, value);
        }

        private int IndexOf(string name)
        {
            // String == is ordinal and case-sensitive, so "Key" and "key" are different names;
            // FindIndex returns -1 when no name matches.
            return _items.FindIndex(item => item.Key == name);
        }

        public StringProperties DeepClone()
        {
            var clone = new StringProperties();
            // The pairs are structs holding immutable strings, so copying them gives a list that
            // is independent of the original.
            clone._items.AddRange(_items);
            return clone;
        }

        #region Serialize
        protected StringProperties(SerializationInfo info, StreamingContext context)
        {
            var names = (string[])info.GetValue("Names", typeof(string[]));
            var values = (string[])info.GetValue("Values", typeof(string[]));
            // Expects Names and Values to be parallel arrays of equal length, as GetObjectData
            // writes them; the schema value is not read here.
            for (int i = 0; i < names.Length; i++)
            {
                _items.Add(new KeyValuePair<string, string>(names[i], values[i]));
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Names", _items.ConvertAll(item => item.Key).ToArray());
            info.AddValue("Values", _items.ConvertAll(item => item.Value).ToArray());
        }
        #endregion
    }
}
