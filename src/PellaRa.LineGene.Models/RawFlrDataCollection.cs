using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The fluorescence reads of a run, in the order they came. Lock SyncObj while the run adds
    /// to it.
    /// </summary>
    [Serializable]
    public class RawFlrDataCollection : ModelList<RawFlrData>
    {
        [NonSerialized]
        private readonly object _syncObj = new object();

        public RawFlrDataCollection()
        {
        }

        /// <summary>
        /// The object to lock while reading or changing the collection across threads.
        /// </summary>
        public object SyncObj
        {
            get { return _syncObj; }
        }

        /// <summary>
        /// Copies every read with copies of its arrays.
        /// </summary>
        public RawFlrDataCollection DeepClone()
        {
            var clone = new RawFlrDataCollection();
            lock (_syncObj)
            {
                clone.AddRange(this.Select(x => x.DeepClone()));
            }
            return clone;
        }

        #region Serialize
        protected RawFlrDataCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            lock (_syncObj)
            {
                base.GetObjectData(info, context);
            }
        }
        #endregion
    }
}
