using System.Collections.Generic;

namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// The PMT (photomultiplier) of one channel.
    /// </summary>
    public class PMTInfo
    {
        /// <summary>
        /// Sensitivity in percent of the nominal one (100 = nominal).
        /// </summary>
        public double Sensitivity { get; set; }
    }

    /// <summary>
    /// The PMT parameters of the instrument, one per channel.
    /// </summary>
    public class PMTInfoCollection : List<PMTInfo>
    {
    }
}
