using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// The analysis algorithms: the Ct algorithms offered and the analysis run for a reason.
    /// </summary>
    public class AnalysisAlgorithms
    {
        internal AnalysisAlgorithms()
        {
        }

        /// <summary>
        /// The Ct algorithms offered. The threshold algorithm takes its baseline from fixed early
        /// cycles, so only its threshold can be edited.
        /// </summary>
        public CtAnalysisAlgInfo[] GetCtAlgorithmInfos()
        {
            return new[]
            {
                new CtAnalysisAlgInfo() { Name = Cq.CtAlgorithm.Name, CanEditBaseline = false, CanEditThreshold = true },
            };
        }

        public AnalysisAlgorithm GetAlgorithm(AnalysisReason reason)
        {
            return new AnalysisAlgorithm(reason);
        }
    }
}
