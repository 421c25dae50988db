/*
 * Holds the crosstalk calibration of an instrument as two collections: dye coefficients and
 * per-channel gain coefficients. The public constructor creates both empty for callers to fill.
 * Serialization stores them under the names "DyeCoes" and "Gains".
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Crosstalk calibration of an instrument: the dye coefficients and the channel gain
    /// coefficients.
    /// </summary>
    [Serializable]
    public class CaliCrosstalk : ISerializable
    {
        private const int schema = 1;

        /// <summary>
        /// Both collections start empty rather than null, so callers can add to them at once.
        /// </summary>
        public CaliCrosstalk()
        {
            DyeCoes = new DyeCoeCollection();
            Gains = new ChannelGainCollection();
        }

        public DyeCoeCollection DyeCoes { get; private set; }

        public ChannelGainCollection Gains { get; private set; }

        #region Serialize
        /// <summary>
        /// The property setters are private, so this and the public constructor are the only places
        /// the collections are assigned.
        /// </summary>
        protected CaliCrosstalk(SerializationInfo info, StreamingContext context)
        {
            DyeCoes = (DyeCoeCollection)info.GetValue("DyeCoes", typeof(DyeCoeCollection));
            Gains = (ChannelGainCollection)info.GetValue("Gains", typeof(ChannelGainCollection));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DyeCoes", DyeCoes);
            info.AddValue("Gains", Gains);
        }
        #endregion
    }
}
