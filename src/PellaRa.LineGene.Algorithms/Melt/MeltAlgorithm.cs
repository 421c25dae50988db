using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Melt
{
    /// <summary>
    /// Melt curves: -dF/dT over temperature and its peaks. A peak is a local maximum that
    /// reaches the threshold, at or above the assay's lowest Tm; its temperature and height
    /// are refined by a parabola through the three points around it.
    /// </summary>
    internal static class MeltAlgorithm
    {
        // The peak threshold is this share of the highest -dF/dT of the assay's wells.
        private const double PeakThresholdShare = 0.1;

        /// <summary>
        /// Replaces the melt results: one per assay setting, with a result for every well that
        /// runs the assay. An HRM experiment without melt settings uses the default setting of
        /// each of its HRM assays.
        /// </summary>
        public static void Execute(AnalysisData data)
        {
            var exper = data.Experiment;
            var meltResult = data.Result.MeltResult;
            meltResult.AssayResults.Clear();
            int stageIndex = MeltCurve.GetStageIndex(exper, data.Setting.MeltSetting.UsedStageIndex);
            var settings = data.Setting.MeltSetting.AssaySettings;
            if (settings == null && data.Setting.HRMSetting.HRMAssaySettings != null)
            {
                settings = new MeltAssayAnalysisSettingCollection();
                settings.AddRange(data.Setting.HRMSetting.HRMAssaySettings.Where(x => x.Assay != null)
                    .Select(x => AnalysisSettingHelper.CreateDefaultMeltAssayAnalysisSetting(x.Assay)));
            }
            if (stageIndex < 0 || settings == null)
            {
                return;
            }
            foreach (var setting in settings)
            {
                meltResult.AssayResults.Add(Analyze(data, stageIndex, setting));
            }
        }

        private static MeltAssayResult Analyze(AnalysisData data, int stageIndex, MeltAssayAnalysisSetting setting)
        {
            var curve = new MeltCurve(data, stageIndex, setting.ChannelIndex, setting.MinTem, setting.MaxTem);
            var assayResult = new MeltAssayResult() { DetectorName = setting.DetectorName, ChannelIndex = setting.ChannelIndex };
            var wells = MeltCurve.GetWells(data.Experiment, setting.DetectorName, setting.ChannelIndex, setting.AssayName);
            foreach (var well in wells)
            {
                var intensities = curve.GetIntensities(well.WellIndex);
                assayResult.WcResults.Add(new MeltWcResult()
                {
                    WellIndex = well.WellIndex,
                    ChannelIndex = setting.ChannelIndex,
                    StartTemp = curve.Temps.Length > 0 ? curve.Temps[0] : 0,
                    EndTemp = curve.Temps.Length > 0 ? curve.Temps[curve.Temps.Length - 1] : 0,
                    Intensities = intensities,
                    Derivatives = curve.GetNegativeDerivatives(intensities),
                });
            }

            var counted = assayResult.WcResults.Where(x => !wells.First(w => w.WellIndex == x.WellIndex).Omit).ToArray();
            double highest = counted.Select(x => x.Derivatives.DefaultIfEmpty(0).Max()).DefaultIfEmpty(0).Max();
            double threshold = PeakThresholdShare * highest;
            foreach (var wcResult in assayResult.WcResults)
            {
                wcResult.Peaks = FindPeaks(curve.Temps, wcResult.Derivatives, threshold, setting.MinTm);
                wcResult.ValidPeakCount = wcResult.Peaks.Length;
            }
            return assayResult;
        }

        /// <summary>
        /// The peaks reaching the threshold at or above minTm, highest first.
        /// </summary>
        private static MeltPeak[] FindPeaks(double[] temps, double[] d, double threshold, double minTm)
        {
            var peaks = new List<MeltPeak>();
            if (threshold <= 0)
            {
                return peaks.ToArray();
            }
            for (int i = 1; i < d.Length - 1; i++)
            {
                if (d[i] > d[i - 1] && d[i] >= d[i + 1] && d[i] >= threshold)
                {
                    double curvature = d[i - 1] - 2 * d[i] + d[i + 1];
                    double offset = curvature == 0 ? 0 : 0.5 * (d[i - 1] - d[i + 1]) / curvature;
                    double h = temps[i + 1] - temps[i];
                    double temp = temps[i] + offset * h;
                    if (temp >= minTm)
                    {
                        peaks.Add(new MeltPeak(temp, d[i] - 0.25 * (d[i - 1] - d[i + 1]) * offset));
                    }
                }
            }
            return peaks.OrderByDescending(x => x.Derivative).ToArray();
        }
    }
}
