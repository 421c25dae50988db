using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Relative
{
    /// <summary>
    /// What a relative quantification reads and fills: the setting, the per-sample results of
    /// the detectors and the result to fill; from a gene study (its merged experiment) or from
    /// one experiment.
    /// </summary>
    public class RqAnalysisContext
    {
        public RqAnalysisContext(GeneStudyInfo studyInfo)
        {
            Setting = studyInfo.RqSetting;
            Result = studyInfo.RqResult;
            Detectors = studyInfo.MergedExperiment.Detectors;
            ScResults = studyInfo.MergedExperiment.ScResults;
        }

        internal RqAnalysisContext(Experiment exper)
        {
            Setting = exper.Analysis.Setting.RqSetting;
            Result = exper.Analysis.Result.RqResult;
            Detectors = exper.Detector_Collection;
            ScResults = exper.Analysis.Result.ScResults;
        }

        internal RqAnalysisSetting Setting { get; private set; }

        internal RqResult Result { get; private set; }

        internal IEnumerable<Detector> Detectors { get; private set; }

        internal CtScResultCollection ScResults { get; private set; }
    }
}
