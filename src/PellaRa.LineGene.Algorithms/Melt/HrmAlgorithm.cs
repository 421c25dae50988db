/*
 * Builds high resolution melt results for each HRM assay setting: each well's melt curve is
 * rescaled so its fitted pre-melt line maps to 100 and its post-melt line to 0, then compared
 * point by point with the mean rescaled curve of the non-omitted wells. Execute drives the flow
 * and calls Normalize, which calls Fit for each region.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Melt
{
    /// <summary>
    /// High resolution melt: each curve is normalised between lines fitted to its pre-melt and
    /// post-melt regions (100 before, 0 after the melt), and compared with the reference curve,
    /// the mean of the assay's normalised curves.
    /// </summary>
    internal static class HrmAlgorithm
    {
        // The pre-melt and post-melt regions are the first and last tenth of the range.
        private const double RegionShare = 0.1;

        public static void Execute(AnalysisData data)
        {
            var exper = data.Experiment;
            var hrmResult = data.Result.HRMResult;
            // Old results are cleared first, so each run replaces them and an early return leaves
            // none.
            hrmResult.AssayResults.Clear();
            var settings = data.Setting.HRMSetting.HRMAssaySettings;
            int stageIndex = MeltCurve.GetStageIndex(exper, data.Setting.HRMSetting.HRMUsedStageIndex);
            if (settings == null || stageIndex < 0)
            {
                return;
            }
            foreach (var setting in settings)
            {
                // With both temperature limits 0 the range filter is off, so every read of the
                // stage is used.
                var curve = new MeltCurve(data, stageIndex, setting.ChannelIndex, 0, 0);
                var assayResult = new HRMAssayResult() { DetectorName = setting.DetectorName, ChannelIndex = setting.ChannelIndex };
                var wells = MeltCurve.GetWells(exper, setting.DetectorName, setting.ChannelIndex, setting.AssayName);
                foreach (var well in wells)
                {
                    assayResult.HRMWcResults.Add(new HRMWcResult()
                    {
                        WellIndex = well.WellIndex,
                        TempData = curve.Temps,
                        AlignedData = Normalize(curve.Temps, curve.GetIntensities(well.WellIndex)),
                    });
                }
                // Omitted wells still get aligned and difference data but do not shape the
                // reference.
                var counted = assayResult.HRMWcResults.Where(x => !wells.First(w => w.WellIndex == x.WellIndex).Omit).ToArray();
                // Each point of the reference is the counted wells' mean there, or 0 when every
                // well is omitted.
                var reference = curve.Temps.Select((t, i) => counted.Length == 0 ? 0 : counted.Average(x => x.AlignedData[i])).ToArray();
                foreach (var wcResult in assayResult.HRMWcResults)
                {
                    wcResult.DifferenceData = wcResult.AlignedData.Select((x, i) => x - reference[i]).ToArray();
                }
                hrmResult.AssayResults.Add(assayResult);
            }
        }

        /// <summary>
        /// 100 * (F - post) / (pre - post), with pre and post the lines through the regions;
        /// 0 where the two lines meet.
        /// </summary>
        private static double[] Normalize(double[] temps, double[] intensities)
        {
            int n = intensities.Length;
            // Each region is a tenth of the reads, at least 2: 50 reads give 5, and 25 give 2
            // because Math.Round rounds 2.5 to even.
            int size = Math.Max(2, (int)Math.Round(n * RegionShare));
            var result = new double[n];
            // Overlapping regions, as with under 4 reads, leave all zeros.
            if (n < 2 * size)
            {
                return result;
            }
            double preSlope, preIntercept, postSlope, postIntercept;
            Fit(temps, intensities, 0, size, out preSlope, out preIntercept);
            Fit(temps, intensities, n - size, size, out postSlope, out postIntercept);
            for (int i = 0; i < n; i++)
            {
                double pre = preSlope * temps[i] + preIntercept;
                double post = postSlope * temps[i] + postIntercept;
                // The equality check avoids dividing by zero where the lines cross.
                result[i] = pre == post ? 0 : 100 * (intensities[i] - post) / (pre - post);
            }
            return result;
        }

        private static void Fit(double[] temps, double[] intensities, int start, int count, out double slope, out double intercept)
        {
            var x = new List<double>(temps.Skip(start).Take(count));
            var y = new List<double>(intensities.Skip(start).Take(count));
            // When Statistics.FitLine reports failure, the region becomes a flat line at its mean.
            if (!Statistics.FitLine(x, y, out slope, out intercept))
            {
                slope = 0;
                intercept = y.Average();
            }
        }
    }
}
