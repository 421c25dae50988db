using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Snp
{
    /// <summary>
    /// SNP allele calls. The first and second assays of a detector's tube are the two alleles
    /// (X, Y). With Ct data an allele is present when it has a Ct at or below its threshold (any
    /// Ct when the threshold is 0); with fluorescence data (the baseline-corrected intensity at
    /// the setting's cycle) when it reaches its threshold (the allele's Ct threshold when 0).
    /// </summary>
    internal static class SnpAlgorithm
    {
        /// <summary>
        /// Replaces the calls of every well of each detector setting; a genotype set by hand is
        /// kept, with new data.
        /// </summary>
        public static void Execute(AnalysisData data)
        {
            var exper = data.Experiment;
            var wdResults = data.Result.SnpResult.WdResults;
            var manual = wdResults.Where(x => x.IsManual).ToArray();
            wdResults.Clear();
            foreach (var setting in data.Setting.SnpSetting.DetectorSettings)
            {
                var detector = exper.Detector_Collection.FirstOrDefault(x => x.Name == setting.DetectorName);
                if (detector == null)
                {
                    continue;
                }
                var alleles = detector.Assays.Where(x => x.TubeName == setting.tubeName).Take(2).ToArray();
                foreach (var well in exper.Plate.Wells)
                {
                    if (!well.FindAssayTasks(task => alleles.Contains(task.Assay)).Any())
                    {
                        continue;
                    }
                    var wdResult = new SnpWdResult() { WellIndex = well.WellIndex, DetectorName = detector.Name };
                    bool[] present = new bool[2];
                    for (int i = 0; i < alleles.Length; i++)
                    {
                        double threshold = i == 0 ? setting.XCtThreshold : setting.YCtThreshold;
                        if (setting.DataKind == SnpAnalysisDataKind.FamFluorescence)
                        {
                            var wcResult = data.Result.WcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex && x.ChannelIndex == alleles[i].ChannelIndex);
                            wdResult.Data[i] = wcResult == null || wcResult.Ct <= 0 ? 0 : wcResult.Ct;
                            present[i] = wdResult.Data[i] > 0 && (threshold <= 0 || wdResult.Data[i] <= threshold);
                        }
                        else
                        {
                            wdResult.Data[i] = GetFluorescence(exper, alleles[i].ChannelIndex, well.WellIndex, setting.CycleIndex);
                            if (threshold <= 0)
                            {
                                threshold = GetCtThreshold(data, alleles[i]);
                            }
                            present[i] = threshold > 0 && wdResult.Data[i] >= threshold;
                        }
                    }
                    wdResult.Genotype = present[0] && present[1] ? SnpGenotype.Both
                        : present[0] ? SnpGenotype.First
                        : present[1] ? SnpGenotype.Second
                        : SnpGenotype.ND;
                    var old = manual.FirstOrDefault(x => x.WellIndex == well.WellIndex && x.DetectorName == detector.Name);
                    if (old != null)
                    {
                        wdResult.Genotype = old.Genotype;
                        wdResult.IsManual = true;
                    }
                    wdResults.Add(wdResult);
                }
            }
        }

        /// <summary>
        /// The baseline-corrected intensity at the 0-based cycle (the last one when -1 or past
        /// the end).
        /// </summary>
        private static double GetFluorescence(Experiment exper, int channel, int wellIndex, int cycleIndex)
        {
            var intensities = exper.Analysis.CtData.GetIntensities(channel, wellIndex);
            if (intensities == null || intensities.Length == 0)
            {
                return 0;
            }
            return intensities[cycleIndex < 0 || cycleIndex >= intensities.Length ? intensities.Length - 1 : cycleIndex];
        }

        private static double GetCtThreshold(AnalysisData data, Assay assay)
        {
            var detectorName = AnalysisData.GetDetectorName(assay);
            var setting = data.Setting.CtSetting.AssaySettings.FirstOrDefault(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex);
            return setting == null ? 0 : setting.Threshold;
        }
    }
}
