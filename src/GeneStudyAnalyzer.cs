/*
 * Builds one combined view of a gene study's experiments and runs relative quantification on it.
 * MergeExperiments takes dyes and detectors by name and samples by id, keeping the first seen. It
 * keeps wells with a sample and only Unknown tasks, renumbering them into one sequential virtual
 * index space across all experiments, and remaps each experiment's well Ct results to those
 * indexes. From these it computes per-sample results for each detector. Analyze merges first, then
 * clears the study's Rq setting and result, or prepares them and runs RelativeAnalysisAlgorithm on
 * a context built from the study.
 */
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Algorithms.Relative;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 基因研究对象分析器
    /// </summary>
    public static class GeneStudyAnalyzer
    {
        /// <summary>
        /// 分析研究对象，主要是进行清数据，并自动分析
        /// </summary>
        /// <param name="studyInfo"></param>
        public static void Analyze(GeneStudyInfo studyInfo)
        {
            MergeExperiments(studyInfo);

            // With no experiments there is nothing to analyse, so setting and result are cleared
            // rather than left stale.
            if (studyInfo.Experiments.Count == 0)
            {
                studyInfo.RqSetting = null;
                studyInfo.RqResult = null;
            }
            else
            {
                if (studyInfo.RqSetting == null)
                {
                    // The first experiment's setting is cloned only when the study has none, so an
                    // existing study setting is kept.
                    studyInfo.RqSetting = studyInfo.Experiments.First().RqSetting.DeepClone();
                }
                // A fresh result object is created before every run, so earlier results are not
                // carried into the new analysis.
                studyInfo.RqResult = new RqResult();
                RqAnalysisContext ctx = new RqAnalysisContext(studyInfo);
                RelativeAnalysisAlgorithm algo = new RelativeAnalysisAlgorithm();
                algo.Execute(ctx);
            }
        }
        /// <summary>
        /// 合并实验项
        /// </summary>
        /// <param name="studyInfo">要合并的研究对象</param>
        public static void MergeExperiments(GeneStudyInfo studyInfo)
        {
            MergedStudyExperiment mergedExper = new MergedStudyExperiment();

            // Declared outside the experiment loop, so numbering continues across experiments: if
            // the first experiment keeps 3 wells (0, 1, 2), the second experiment's first kept
            // well becomes 3.
            short virtualWellIndex = 0;
            foreach (var studyExper in studyInfo.Experiments)
            {
                //合并各个实验的dye
                foreach (var dye in studyExper.Dyes)
                {
                    // On a name clash the dye from the earliest experiment is kept; detectors and
                    // samples below follow the same first-wins rule.
                    if (!mergedExper.Dyes.Any(x => x.Name == dye.Name))
                    {
                        mergedExper.Dyes.Add(dye);
                    }
                }
                //合并各个实验内使用的detector
                foreach (var detector in studyExper.Detectors)
                {
                    if (!mergedExper.Detectors.Any(x => x.Name == detector.Name))
                    {
                        mergedExper.Detectors.Add(detector);
                    }
                }
                //合并sample
                foreach (var sample in studyExper.Samples)
                {
                    if (!mergedExper.Samples.Any(x => x.SampleId == sample.SampleId))
                    {
                        mergedExper.Samples.Add(sample);
                    }
                }
                //合并wells
                //1. 去除没有样本的孔
                //2. 去除含有非Copies任务的孔
                var virtualWellIndexes = new System.Collections.Generic.Dictionary<short, short>();
                foreach (var well in studyExper.Wells)
                {
                    if (string.IsNullOrEmpty(well.SampleId))
                    {
                        continue;
                    }
                    // A well is dropped as a whole if any of its tasks is not an Unknown (sample) task.
                    if (well.Tasks.Any(x => x.TaskType != AssayTaskType.Unknown))
                    {
                        continue;
                    }
                    // Dictionary.Add throws if two wells in one experiment share a WellIndex.
                    virtualWellIndexes.Add(well.WellIndex, virtualWellIndex);
                    Well vWell = new Well(virtualWellIndex);
                    vWell.SampleId = well.SampleId;
                    foreach (var task in well.Tasks)
                    {
                        if (task.TaskType == AssayTaskType.Unknown)
                        {
                            vWell.Tasks.Add(task);
                        }
                    }
                    mergedExper.Wells.Add(vWell);
                    virtualWellIndex++;
                }

                //合并wc_results
                foreach (var wc in studyExper.WcResults)
                {
                    // Results belonging to dropped wells are skipped.
                    if (!virtualWellIndexes.ContainsKey(wc.WellIndex))
                    {
                        continue;
                    }
                    // The result is cloned before its index is rewritten, leaving the experiment's
                    // own result with its original index.
                    var vWc = wc.DeepClone();
                    vWc.WellIndex = virtualWellIndexes[wc.WellIndex];
                    mergedExper.WcResults.Add(vWc);
                }

                MergedStudyExperiment.AssociateRelatedObjects(mergedExper);
            }
            //计算合并的sc_results
            CalculateScResult(mergedExper);

            studyInfo.MergedExperiment = mergedExper;
        }

        /// <summary>
        /// For each detector, wells with a task on that detector are grouped by sample id, and each
        /// group yields one CtScResult computed from all Ct results of the group's wells. For
        /// example, wells 0 and 4 holding sample S give one result for S from the Ct results at
        /// indexes 0 and 4.
        /// </summary>
        private static void CalculateScResult(MergedStudyExperiment mergedExper)
        {
            //为每个引物结果assay构造样本结果。
            foreach (var detector in mergedExper.Detectors)
            {
                var samples = mergedExper.Wells
                .Where(x => x.Tasks.Any(t => t.Detector == detector))
                .ToArray()
                .GroupBy(x => x.SampleId)
                .ToArray();
                for (int i = 0; i < samples.Length; i++)
                {
                    var sample = samples[i];
                    var sc = new CtScResult(
                            sample.First().SampleId,
                            detector.Assays[0],
                            AssayTaskType.Unknown
                        );
                    var wcs = mergedExper
                    .WcResults
                    .Where(x => sample.Any(y => y.WellIndex == x.WellIndex))
                    .ToArray();
                    CtScResultHelper.Calculate(sc, wcs);
                    mergedExper.ScResults.Add(sc);
                }
            }
        }
    }
}
