namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The raw reads of one channel at one cycle, handed to the run algorithm.
    /// </summary>
    public class RunChannelFlr
    {
        public byte Stage { get; set; }

        public int Cycle { get; set; }

        public int Channel { get; set; }

        public double Temp { get; set; }

        public double ChannelTemp { get; set; }

        /// <summary>
        /// The reads of all wells in a row, AppConsts.RawFlrCount per well.
        /// </summary>
        public double[] Flrs { get; set; }
    }
}
