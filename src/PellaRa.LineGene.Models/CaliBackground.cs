/*
 * Stores one background intensity for each combination of well, channel and gain step in a single
 * flat array of WellCount × ChannelCount × GainCount doubles. GetIntensity and SetIntensity both
 * turn the three zero-based indexes into a slot through IndexOf, which rejects any index outside
 * its own count. The counts are fixed once the object is built. Serialization writes the three
 * counts and the whole array under fixed names, and the protected constructor reads them back.
 */
using System;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Background (baseline) intensities of an instrument, one per well, channel and gain step.
    /// Indexes are zero-based.
    /// </summary>
    [Serializable]
    public class CaliBackground : ISerializable
    {
        /// <summary>
        /// Stored with the data under "schema"; the reading constructor does not use it.
        /// </summary>
        private const int schema = 1;

        /// <summary>
        /// Well-major layout: all gains of channel 0 of well 0 come first, then channel 1, and so
        /// on.
        /// </summary>
        private readonly double[] _intensities;

        /// <summary>
        /// A zero count gives an empty array, and IndexOf then rejects every index.
        /// </summary>
        public CaliBackground(int wellCount, int channelCount, int gainCount)
        {
            WellCount = wellCount;
            ChannelCount = channelCount;
            GainCount = gainCount;
            _intensities = new double[wellCount * channelCount * gainCount];
        }

        public int WellCount { get; private set; }

        public int ChannelCount { get; private set; }

        public int GainCount { get; private set; }

        public double GetIntensity(int wellIndex, int channelIndex, int gainIndex)
        {
            return _intensities[IndexOf(wellIndex, channelIndex, gainIndex)];
        }

        public void SetIntensity(int wellIndex, int channelIndex, int gainIndex, double intensity)
        {
            _intensities[IndexOf(wellIndex, channelIndex, gainIndex)] = intensity;
        }

        private int IndexOf(int wellIndex, int channelIndex, int gainIndex)
        {
            // Each index is checked against its own count, because the flat formula alone would
            // not catch a bad channel. With ChannelCount 4, channel 4 of well 0 would land on
            // channel 0 of well 1 without an error.
            if (wellIndex < 0 || wellIndex >= WellCount || channelIndex < 0 || channelIndex >= ChannelCount
                || gainIndex < 0 || gainIndex >= GainCount)
            {
                throw new ArgumentOutOfRangeException(string.Format("well {0}, channel {1}, gain {2}", wellIndex, channelIndex, gainIndex));
            }
            // Example: with ChannelCount 4 and GainCount 8, well 2, channel 1, gain 3 gives
            // (2*4+1)*8+3 = 75.
            return (wellIndex * ChannelCount + channelIndex) * GainCount + gainIndex;
        }

        #region Serialize
        /// <summary>
        /// Restores the counts and the array from the entries GetObjectData wrote.
        /// </summary>
        protected CaliBackground(SerializationInfo info, StreamingContext context)
        {
            WellCount = info.GetInt32("WellCount");
            ChannelCount = info.GetInt32("ChannelCount");
            GainCount = info.GetInt32("GainCount");
            _intensities = (double[])info.GetValue("Intensities", typeof(double[]));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("WellCount", WellCount);
            info.AddValue("ChannelCount", ChannelCount);
            info.AddValue("GainCount", GainCount);
            info.AddValue("Intensities", _intensities);
        }
        #endregion
    }
}
