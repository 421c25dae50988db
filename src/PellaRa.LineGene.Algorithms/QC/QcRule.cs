/*
 * Holds one quality control rule's id, enabled flag and limits, and stores them through
 * ISerializable under fixed names.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Algorithms.QC
{
    /// <summary>
    /// A quality control rule (one of KnownQcRules) with its limits; what a limit means is told
    /// with each rule id.
    /// </summary>
    [Serializable]
    public class QcRule : ISerializable
    {
        /// <summary>
        /// Written with each rule under "schema"; the reading constructor does not read it back.
        /// </summary>
        private const int schema = 1;

        /// <summary>
        /// A new rule is enabled, with both limits 0 until set.
        /// </summary>
        public QcRule(string id)
        {
            Id = id;
            IsEnabled = true;
        }

        public string Id { get; private set; }

        public bool IsEnabled { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        #region Serialize
        /// <summary>
        /// Reads back the names written by GetObjectData; a renamed key there breaks reading stored
        /// rules.
        /// </summary>
        protected QcRule(SerializationInfo info, StreamingContext context)
        {
            Id = info.GetString("Id");
            IsEnabled = info.GetBoolean("IsEnabled");
            MinValue = info.GetDouble("MinValue");
            MaxValue = info.GetDouble("MaxValue");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Id", Id);
            info.AddValue("IsEnabled", IsEnabled);
            info.AddValue("MinValue", MinValue);
            info.AddValue("MaxValue", MaxValue);
        }
        #endregion
    }
}
