/*
 * Records the reference gain measured for one dye under its name and 1-based channel, and saves
 * and restores the three values through ISerializable along with a schema number.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The reference gain measured for one dye.
    /// </summary>
    [Serializable]
    public class DyeReferenceGain : ISerializable
    {
        private const int schema = 1;

        public DyeReferenceGain()
        {
        }

        public string DyeName { get; set; }

        /// <summary>
        /// One-based channel of the dye.
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// Held as a byte, so the gain lies between 0 and 255.
        /// </summary>
        public byte Gain { get; set; }

        #region Serialize
        /// <summary>
        /// Reads each value with the type that GetObjectData writes, an Int32 for Channel and a
        /// byte for Gain, so changing a property type means changing both methods.
        /// </summary>
        protected DyeReferenceGain(SerializationInfo info, StreamingContext context)
        {
            DyeName = info.GetString("DyeName");
            Channel = info.GetInt32("Channel");
            Gain = info.GetByte("Gain");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DyeName", DyeName);
            info.AddValue("Channel", Channel);
            info.AddValue("Gain", Gain);
        }
        #endregion
    }
}
