namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// One fluorescence packet of a run: the reads of one channel at one cycle, for every well.
    /// Stage, step, cycle and channel are 0-based.
    /// </summary>
    public class FluorescenceInfo
    {
        public byte Stage { get; set; }

        public byte Step { get; set; }

        public int Cycle { get; set; }

        public int Channel { get; set; }

        /// <summary>
        /// The block temperature, in degrees.
        /// </summary>
        public double Temp { get; set; }

        /// <summary>
        /// The temperature at which the channel was read, in degrees.
        /// </summary>
        public double ChannelTemp { get; set; }

        /// <summary>
        /// The gain the channel was read with.
        /// </summary>
        public byte Gain { get; set; }

        /// <summary>
        /// The amplifier gear of the reads.
        /// </summary>
        public int gears { get; set; }

        /// <summary>
        /// The instrument's ratio of the gear.
        /// </summary>
        public double k { get; set; }

        /// <summary>
        /// The raw reads, [well][read].
        /// </summary>
        public double[][] Flrs { get; set; }
    }
}
