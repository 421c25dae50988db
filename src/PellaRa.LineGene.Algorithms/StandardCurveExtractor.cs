using System.Collections.Generic;
using PellaRa.LineGene.Algorithms.Cq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// Takes the standard curves out of an analysed experiment, for use in another one.
    /// </summary>
    public class StandardCurveExtractor
    {
        /// <summary>
        /// The curves fitted on the experiment's own standards; none without results.
        /// </summary>
        public IEnumerable<StandardCurve> Extract(Experiment exper)
        {
            if (exper.Analysis.Result == null || exper.Analysis.Setting == null)
            {
                return new StandardCurve[0];
            }
            return StdCurveAlgorithm.Fit(exper);
        }
    }
}
