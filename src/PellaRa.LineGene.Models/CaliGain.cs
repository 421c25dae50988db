using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The channel gains of a run. A new CaliGain is the default gain: type Default and
    /// AppConsts.DefaultGain on every channel.
    /// </summary>
    [Serializable]
    public class CaliGain : ISerializable
    {
        private const int schema = 1;

        public CaliGain()
        {
            GainType = GainType.Default;
            Gains = Enumerable.Repeat(AppConsts.DefaultGain, AppConsts.ChannelCount).ToArray();
        }

        public GainType GainType { get; set; }

        /// <summary>
        /// One gain per channel (index 0 is channel 1).
        /// </summary>
        public byte[] Gains { get; set; }

        /// <summary>
        /// Target intensities of the automatic gain, one per channel; null when not set.
        /// </summary>
        public double[] AutoGainTargetIntensities { get; set; }

        #region Serialize
        protected CaliGain(SerializationInfo info, StreamingContext context)
        {
            GainType = (GainType)info.GetValue("GainType", typeof(GainType));
            Gains = (byte[])info.GetValue("Gains", typeof(byte[]));
            AutoGainTargetIntensities = (double[])info.GetValue("AutoGainTargetIntensities", typeof(double[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("GainType", GainType);
            info.AddValue("Gains", Gains);
            info.AddValue("AutoGainTargetIntensities", AutoGainTargetIntensities);
        }
        #endregion
    }
}
