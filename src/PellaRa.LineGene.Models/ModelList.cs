using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A list of models that saves its items. The items are put back once the whole graph is
    /// read (the formatter fills arrays of objects late), so no half-read array is copied.
    /// </summary>
    [Serializable]
    public abstract class ModelList<T> : List<T>, ISerializable, IDeserializationCallback
    {
        private const int schema = 1;

        [NonSerialized]
        private T[] _loadedItems;

        protected ModelList()
        {
        }

        #region Serialize
        protected ModelList(SerializationInfo info, StreamingContext context)
        {
            _loadedItems = (T[])info.GetValue("Items", typeof(T[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Items", ToArray());
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            if (_loadedItems != null)
            {
                AddRange(_loadedItems);
                _loadedItems = null;
            }
        }
        #endregion
    }
}
