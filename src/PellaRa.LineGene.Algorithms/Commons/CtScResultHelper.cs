using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// Replicate results: means and standard deviations of the wells of a sample.
    /// </summary>
    public static class CtScResultHelper
    {
        /// <summary>
        /// Replaces the sample results of the assay: one per sample and task type over the wells
        /// that run the assay and are not omitted. Wells without a sample are not replicates of
        /// anything and get none.
        /// </summary>
        public static void Calculate(Experiment exper, Assay assay)
        {
            var scResults = exper.Analysis.Result.ScResults;
            var detectorName = assay.Detector == null ? null : assay.Detector.Name;
            scResults.RemoveAll(x => x.DetectorName == detectorName && x.AssayName == assay.Name && x.ChannelIndex == assay.ChannelIndex);

            var groups = exper.Plate.Wells
                .Where(well => !well.Omit && !string.IsNullOrEmpty(well.SampleId))
                .SelectMany(well => well.FindAssayTasks(task => task.Assay == assay).Select(task => new { Well = well, task.TaskType }))
                .GroupBy(x => new { x.Well.SampleId, x.TaskType });
            foreach (var group in groups)
            {
                var scResult = new CtScResult(group.Key.SampleId, assay, group.Key.TaskType);
                var wcResults = exper.Analysis.Result.WcResults
                    .Where(x => group.Any(y => y.Well.WellIndex == x.WellIndex))
                    .ToArray();
                Calculate(scResult, wcResults);
                scResults.Add(scResult);
            }
        }

        /// <summary>
        /// Mean and SD of the Cts and of the concentrations of the replicate wells in the result's
        /// channel; wells without a Ct (or concentration) do not count, and 0 stands for none.
        /// </summary>
        public static void Calculate(CtScResult scResult, CtWcResult[] wcResults)
        {
            wcResults = wcResults.Where(x => x.ChannelIndex == scResult.ChannelIndex).ToArray();
            var cts = wcResults.Where(x => x.Ct > 0).Select(x => x.Ct).ToArray();
            var concentrations = wcResults.Where(x => x.Ct > 0 && x.Concentration > 0).Select(x => x.Concentration).ToArray();
            scResult.CtMean = Statistics.Mean(cts);
            scResult.CtSD = Statistics.StandardDeviation(cts);
            scResult.ConcentrationMean = Statistics.Mean(concentrations);
            scResult.ConcentrationSD = Statistics.StandardDeviation(concentrations);
        }
    }
}
