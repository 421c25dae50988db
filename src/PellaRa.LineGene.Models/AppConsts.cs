namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Fixed values of the program and the instrument generation it drives.
    /// </summary>
    public static class AppConsts
    {
        /// <summary>
        /// Optical channels of the instrument; gain arrays and intensity tables have this size.
        /// </summary>
        public const byte ChannelCount = 8;

        /// <summary>
        /// Gain of a channel that has no calibrated or custom gain.
        /// </summary>
        public const byte DefaultGain = 5;

        public const int MaxCycleCount = 99;

        /// <summary>
        /// Fewest cycles a group of stages needs to be analysed.
        /// </summary>
        public const int MinSamplingPointCount = 5;

        /// <summary>
        /// Instrument generation; from 4 on no PMT sensitivity scaling is applied.
        /// </summary>
        public const int InstrumentVersion = 3;

        /// <summary>
        /// Start temperature of a melt ramp that has no step before it.
        /// </summary>
        public const int RoomTemp = 25;

        /// <summary>
        /// Raw readings the instrument sends per well and channel.
        /// </summary>
        public const int RawFlrCount = 3;

        /// <summary>
        /// Assay names of the two-assay detectors of old relative files: gene of interest and
        /// housekeeping gene.
        /// </summary>
        public const string GOI = "GOI";

        public const string HKG = "HKG";
    }
}
