/*
 * Holds a dye's name and the 1-based optical channel that reads it, compares two dyes by those two
 * values, and writes and reads them through ISerializable along with a schema number.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// A fluorescent dye and the optical channel (1-based) that reads it.
    /// </summary>
    [Serializable]
    public class Dye : ISerializable
    {
        private const int schema = 1;

        public string Name { get; set; }

        public byte Channel { get; set; }

        public Dye()
        {
        }

        /// <summary>
        /// Compares by value rather than by reference: false for null, true only when both name and
        /// channel match, so two separately created dyes with the same values count as equal.
        /// </summary>
        public bool AreEqual(Dye other)
        {
            return other != null && Name == other.Name && Channel == other.Channel;
        }

        #region Serialize
        /// <summary>
        /// Reads back the keys that GetObjectData writes, so the key names in both methods must
        /// stay in step.
        /// </summary>
        protected Dye(SerializationInfo info, StreamingContext context)
        {
            Name = info.GetString("Name");
            Channel = info.GetByte("Channel");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Name", Name);
            info.AddValue("Channel", Channel);
        }
        #endregion
    }
}
