using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Crosstalk gain coefficients of one channel: the signal intensity at each gain step, and
    /// the highest gain step (one-based) before the background saturates.
    /// </summary>
    [Serializable]
    public class ChannelGain : ISerializable
    {
        private const int schema = 1;

        /// <param name="channel">Zero-based channel.</param>
        /// <param name="gainCount">Number of gain steps.</param>
        public ChannelGain(byte channel, int gainCount)
        {
            Channel = channel;
            Intensities = new double[gainCount];
        }

        /// <summary>
        /// Zero-based channel.
        /// </summary>
        public byte Channel { get; private set; }

        public byte MaxGain { get; set; }

        /// <summary>
        /// Intensity per gain step (index 0 is gain 1).
        /// </summary>
        public double[] Intensities { get; private set; }

        #region Serialize
        protected ChannelGain(SerializationInfo info, StreamingContext context)
        {
            Channel = info.GetByte("Channel");
            MaxGain = info.GetByte("MaxGain");
            Intensities = (double[])info.GetValue("Intensities", typeof(double[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Channel", Channel);
            info.AddValue("MaxGain", MaxGain);
            info.AddValue("Intensities", Intensities);
        }
        #endregion
    }
}
