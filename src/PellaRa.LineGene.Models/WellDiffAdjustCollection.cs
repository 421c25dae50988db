/*
 * Holds a slope and intercept pair for one well, and a list of such pairs. WellDiffAdjust
 * serializes its two doubles by name along with a schema number. The collection only passes the
 * serialization info and context on to its ModelList base.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The linear correction of one well: intensity * Slop + Intercept.
    /// </summary>
    [Serializable]
    public class WellDiffAdjust : ISerializable
    {
        private const int schema = 1;

        public WellDiffAdjust()
        {
        }

        public double Slop { get; set; }

        public double Intercept { get; set; }

        #region Serialize
        protected WellDiffAdjust(SerializationInfo info, StreamingContext context)
        {
            // GetDouble throws a SerializationException if the stream lacks either named value;
            // the schema entry is not read.
            Slop = info.GetDouble("Slop");
            Intercept = info.GetDouble("Intercept");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Slop", Slop);
            info.AddValue("Intercept", Intercept);
        }
        #endregion
    }

    /// <summary>
    /// The well-difference corrections of an instrument, indexed by zero-based well.
    /// </summary>
    [Serializable]
    public class WellDiffAdjustCollection : ModelList<WellDiffAdjust>
    {
        public WellDiffAdjustCollection()
        {
        }

        /// <summary>
        /// Passes deserialization on so the base can rebuild the list's items.
        /// </summary>
        protected WellDiffAdjustCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
