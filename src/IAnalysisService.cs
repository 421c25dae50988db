/*
 * Declares the analysis operations on an experiment: full or automatic analysis, listing Ct
 * algorithms, and re-running parts after an SNP cycle, SNP setting, melt threshold or melt region
 * change.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public interface IAnalysisService
    {
        void AutoAnalyze(Experiment exper);

        CtAnalysisAlgInfo[] GetCtAlgorithmInfos(Experiment exper);

        void Analyze(Experiment exper);

        void ExcuteForSnpCycleChanged(Experiment exper, int cycleIndex);

        void ExcuteForSnpSettingChanged(Experiment exper);

        void ExcuteForMeltThresholdChanged(Experiment exper);

        void ExcuteForPrePostMeltRegionChanged(Experiment exper);
    }
}
