using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// Turns the raw reads of one channel at one cycle into one intensity per well.
    /// </summary>
    public class RunAlgorithm
    {
        internal RunAlgorithm()
        {
        }

        /// <summary>
        /// The mean of the AppConsts.RawFlrCount reads of each well; Flrs holds them well by well.
        /// </summary>
        public double[] Execute(RunChannelFlr flr)
        {
            int readCount = AppConsts.RawFlrCount;
            var intensities = new double[flr.Flrs.Length / readCount];
            for (int well = 0; well < intensities.Length; well++)
            {
                double sum = 0;
                for (int k = 0; k < readCount; k++)
                {
                    sum += flr.Flrs[well * readCount + k];
                }
                intensities[well] = sum / readCount;
            }
            return intensities;
        }
    }
}
