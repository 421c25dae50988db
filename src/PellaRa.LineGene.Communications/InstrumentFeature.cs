using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// What the connected instrument is, as its handshake reports it.
    /// </summary>
    public class InstrumentFeature
    {
        public InstrumentFeature(int version, PlateType plateType, byte channelCount)
        {
            Version = version;
            PlateType = plateType;
            ChannelCount = channelCount;
        }

        /// <summary>
        /// The instrument generation.
        /// </summary>
        public int Version { get; private set; }

        public PlateType PlateType { get; private set; }

        public int ChannelCount { get; private set; }
    }
}
