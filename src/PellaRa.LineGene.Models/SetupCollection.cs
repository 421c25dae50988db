/*
 * Makes a Collection<T> that can be frozen against changes and that saves itself as a plain array
 * plus its frozen flag. Every insert, replace, remove and clear passes through CheckNotFrozen
 * first. On load, the serialization constructor only stores the array and the flag.
 * OnDeserialization then adds the items and restores the flag, once the formatter has finished the
 * whole graph.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Base of the setup collections (wells, tasks, detectors, assays, dyes, samples). A frozen
    /// collection refuses changes. The items are saved with the collection and put back once the
    /// whole graph is read, because the formatter fills arrays of objects late.
    /// </summary>
    [Serializable]
    public abstract class SetupCollection<T> : Collection<T>, ISerializable, IDeserializationCallback
    {
        private const int schema = 1;

        private bool _isFrozen;

        private T[] _loadedItems;

        private bool _loadedIsFrozen;

        protected SetupCollection()
        {
        }

        protected bool IsFrozen
        {
            get { return _isFrozen; }
            set { _isFrozen = value; }
        }

        #region Change checks
        /// <summary>
        /// Collection&lt;T&gt; routes Add and Insert here, the indexer setter to SetItem, Remove
        /// and RemoveAt to RemoveItem, and Clear to ClearItems, so these four overrides cover every
        /// change.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            CheckNotFrozen();
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            CheckNotFrozen();
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckNotFrozen();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            CheckNotFrozen();
            base.ClearItems();
        }

        private void CheckNotFrozen()
        {
            if (_isFrozen)
            {
                throw new InvalidOperationException(GetType().Name + " is frozen.");
            }
        }
        #endregion

        #region Serialize
        protected SetupCollection(SerializationInfo info, StreamingContext context)
        {
            _loadedItems = (T[])info.GetValue("Items", typeof(T[]));
            _loadedIsFrozen = info.GetBoolean("IsFrozen");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The items are copied out as an array because the array, not the collection's inner
            // list, is what gets written.
            var items = new T[Count];
            CopyTo(items, 0);
            info.AddValue("schema", schema);
            info.AddValue("Items", items);
            info.AddValue("IsFrozen", _isFrozen);
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // Items are added while _isFrozen is still false, and the flag is restored only
            // afterwards. Restoring it first would make a saved frozen collection throw on its
            // first Add. Clearing _loadedItems makes any later callback do nothing.
            if (_loadedItems != null)
            {
                foreach (var item in _loadedItems)
                {
                    Add(item);
                }
                _loadedItems = null;
                _isFrozen = _loadedIsFrozen;
            }
        }
        #endregion
    }
}
