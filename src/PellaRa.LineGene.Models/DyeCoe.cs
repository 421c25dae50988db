using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Crosstalk coefficients of one dye: the intensity the dye gives in each channel, and the
    /// same per melt temperature from StartTemp on, measured at the given channel gains.
    /// </summary>
    [Serializable]
    public class DyeCoe : ISerializable
    {
        private const int schema = 1;

        /// <param name="startTemp">First melt temperature (°C).</param>
        /// <param name="tempCount">Number of melt temperatures, one degree apart.</param>
        public DyeCoe(byte startTemp, byte tempCount)
        {
            StartTemp = startTemp;
            Intensities = new double[AppConsts.ChannelCount];
            MeltIntensities = new double[AppConsts.ChannelCount][];
            for (int i = 0; i < MeltIntensities.Length; i++)
            {
                MeltIntensities[i] = new double[tempCount];
            }
        }

        public string DyeName { get; set; }

        public byte StartTemp { get; private set; }

        /// <summary>
        /// The channel gains the coefficients were measured with.
        /// </summary>
        public byte[] Gains { get; set; }

        /// <summary>
        /// Intensity per channel (zero-based).
        /// </summary>
        public double[] Intensities { get; private set; }

        /// <summary>
        /// Intensity per channel (zero-based) and melt temperature (index 0 is StartTemp).
        /// </summary>
        public double[][] MeltIntensities { get; private set; }

        /// <summary>
        /// Sets the intensity of a channel at a melt temperature in °C.
        /// </summary>
        public void SetMeltIntensity(int channelIndex, int temp, double intensity)
        {
            MeltIntensities[channelIndex][temp - StartTemp] = intensity;
        }

        #region Serialize
        protected DyeCoe(SerializationInfo info, StreamingContext context)
        {
            DyeName = info.GetString("DyeName");
            StartTemp = info.GetByte("StartTemp");
            Gains = (byte[])info.GetValue("Gains", typeof(byte[]));
            Intensities = (double[])info.GetValue("Intensities", typeof(double[]));
            // Melt intensities are stored flat, channel after channel.
            var tempCount = info.GetInt32("MeltTempCount");
            var melt = (double[])info.GetValue("MeltIntensities", typeof(double[]));
            MeltIntensities = new double[Intensities.Length][];
            for (int i = 0; i < MeltIntensities.Length; i++)
            {
                MeltIntensities[i] = new double[tempCount];
                Array.Copy(melt, i * tempCount, MeltIntensities[i], 0, tempCount);
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("DyeName", DyeName);
            info.AddValue("StartTemp", StartTemp);
            info.AddValue("Gains", Gains);
            info.AddValue("Intensities", Intensities);
            info.AddValue("MeltTempCount", MeltIntensities.Length == 0 ? 0 : MeltIntensities[0].Length);
            info.AddValue("MeltIntensities", MeltIntensities.SelectMany(x => x).ToArray());
        }
        #endregion
    }
}
