/*
 * Keeps the QC rules an experiment is checked against in one list that Rules exposes for editing
 * in place, and round-trips that list through runtime serialization in two steps: the
 * serialization constructor stashes the stored array, and the deserialization callback appends it
 * to the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PellaRa.LineGene.Algorithms.QC;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Quality control setting: the rules checked on an experiment.
    /// </summary>
    [Serializable]
    public class QcSetting : ISerializable, IDeserializationCallback
    {
        private const int schema = 1;

        private readonly List<QcRule> _rules = new List<QcRule>();

        [NonSerialized]
        private QcRule[] _loadedRules;

        public QcSetting()
        {
        }

        public IList<QcRule> Rules
        {
            get { return _rules; }
        }

        #region Serialize
        protected QcSetting(SerializationInfo info, StreamingContext context)
        {
            _loadedRules = (QcRule[])info.GetValue("Rules", typeof(QcRule[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Rules", _rules.ToArray());
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // Null when the object came from the public constructor or when the callback already
            // ran, so the stored rules are never appended twice.
            if (_loadedRules != null)
            {
                _rules.AddRange(_loadedRules);
                _loadedRules = null;
            }
        }
        #endregion
    }
}
