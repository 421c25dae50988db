using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Algorithms.Cq;
using PellaRa.LineGene.Algorithms.Melt;
using PellaRa.LineGene.Algorithms.Relative;
using PellaRa.LineGene.Algorithms.Snp;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// The analysis of an experiment for one reason. The common analysis makes all results
    /// afresh: Cts and baseline-corrected curves, standard curves and concentrations, replicate
    /// results, and by experiment type SNP calls or relative quantities; melt (and HRM) results
    /// when the run has melt reads. A changed setting recomputes only its part, or all when
    /// there is nothing to recompute from.
    /// </summary>
    public class AnalysisAlgorithm
    {
        private readonly AnalysisReason _reason;

        internal AnalysisAlgorithm(AnalysisReason reason)
        {
            _reason = reason;
        }

        public void Execute(Experiment exper)
        {
            if (exper.Analysis.Setting == null)
            {
                return;
            }
            if (exper.Analysis.Result == null || exper.Analysis.CtData == null)
            {
                AnalyzeAll(exper);
                return;
            }
            switch (_reason)
            {
                case AnalysisReason.SnpCycleChanged:
                case AnalysisReason.SnpSettingChanged:
                    SnpAlgorithm.Execute(new AnalysisData(exper));
                    break;
                case AnalysisReason.MeltThresholdChanged:
                    MeltAlgorithm.Execute(new AnalysisData(exper));
                    break;
                case AnalysisReason.PrePostMeltRegionChanged:
                    HrmAlgorithm.Execute(new AnalysisData(exper));
                    break;
                default:
                    AnalyzeAll(exper);
                    break;
            }
        }

        private static void AnalyzeAll(Experiment exper)
        {
            var oldResult = exper.Analysis.Result;
            exper.Analysis.Result = new AnalysisResult();
            exper.Analysis.CtData = new CtData();
            if (oldResult != null)
            {
                // Genotypes set by hand are kept (SnpAlgorithm takes them over).
                exper.Analysis.Result.SnpResult.WdResults.AddRange(oldResult.SnpResult.WdResults.FindAll(x => x.IsManual));
            }
            var data = new AnalysisData(exper);
            var type = exper.Experiment_Property.ExperimentType;

            if (exper.HasQuanResult())
            {
                CtAlgorithm.Execute(data);
                StdCurveAlgorithm.Execute(data);
                foreach (var assay in exper.Plate.GetUsedAssays())
                {
                    CtScResultHelper.Calculate(exper, assay);
                }
                if (type == ExperimentType.Relative)
                {
                    new RelativeAnalysisAlgorithm().Execute(new RqAnalysisContext(exper));
                }
            }
            if (type == ExperimentType.SNP && exper.HasQuanResult())
            {
                SnpAlgorithm.Execute(data);
            }
            else
            {
                exper.Analysis.Result.SnpResult.WdResults.Clear();
            }
            if (exper.HasMeltResult())
            {
                MeltAlgorithm.Execute(data);
                if (type == ExperimentType.HRM)
                {
                    HrmAlgorithm.Execute(data);
                }
            }
        }
    }
}
