using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Cq
{
    /// <summary>
    /// Threshold Ct: the mean of the early cycles is subtracted from each curve (the baseline),
    /// and the Ct is the cycle, interpolated between two reads, where the corrected
    /// curve crosses the threshold for the last time.
    /// </summary>
    internal static class CtAlgorithm
    {
        public const string Name = "Threshold";

        // Baseline reads: cycles 3 to 15, ended 2 cycles before a curve's rise (its first read
        // 1% of the rise above the start) when that comes earlier.
        private const int BaselineStart = 2;
        private const int BaselineEnd = 14;
        private const double RiseShare = 0.01;

        // The automatic threshold is 10 times the baseline noise, and at least 5% of the
        // largest rise of the assay's wells.
        private const double NoiseFactor = 10;
        private const double MinThresholdShare = 0.05;

        private class Curve
        {
            public double[] Delta;
            public double Noise;
        }

        /// <summary>
        /// The reads of the analysed stages, in run order.
        /// </summary>
        public static int[] GetUsedReads(Experiment exper)
        {
            var stages = exper.Analysis.Setting.CtSetting.UsedStages ?? new int[0];
            return Enumerable.Range(0, exper.RawData.Count).Where(i => stages.Contains(exper.RawData[i].StageIndex)).ToArray();
        }

        /// <summary>
        /// Fills the baseline-corrected curves of every well in the channels of the used assays,
        /// and the Ct of each well of each used assay. An automatic threshold is written back to
        /// the assay's setting.
        /// </summary>
        public static void Execute(AnalysisData data)
        {
            var exper = data.Experiment;
            var reads = GetUsedReads(exper);
            if (reads.Length == 0)
            {
                return;
            }
            var assays = exper.Plate.GetUsedAssays();
            var curves = new Dictionary<int, Curve>();
            foreach (var channel in assays.Select(x => (int)x.ChannelIndex).Distinct())
            {
                for (int well = 0; well < exper.GetWellCount(); well++)
                {
                    var raw = reads.Select(r => data.GetIntensity(r, channel, well)).ToArray();
                    var curve = CreateCurve(raw);
                    curves[channel * exper.GetWellCount() + well] = curve;
                    exper.Analysis.CtData.SetIntensities(channel, well, curve.Delta);
                }
            }

            foreach (var assay in assays)
            {
                int channel = assay.ChannelIndex;
                var wells = data.GetWells(assay);
                var assayCurves = wells.Select(x => curves[channel * exper.GetWellCount() + x.WellIndex]).ToArray();
                double threshold = GetThreshold(data, assay, wells.Where(x => !x.Omit).Select(x => curves[channel * exper.GetWellCount() + x.WellIndex]).ToArray());
                for (int i = 0; i < wells.Length; i++)
                {
                    double ct = FindCt(assayCurves[i], threshold);
                    if (!data.Result.WcResults.Any(x => x.WellIndex == wells[i].WellIndex && x.ChannelIndex == channel))
                    {
                        data.Result.WcResults.Add(new CtWcResult() { WellIndex = wells[i].WellIndex, ChannelIndex = (byte)channel, Ct = ct });
                    }
                }
            }
        }

        /// <summary>
        /// The threshold of an assay: that of the imported standard curve it uses, else the
        /// user's, else the automatic one (then kept in the setting).
        /// </summary>
        private static double GetThreshold(AnalysisData data, Assay assay, Curve[] curves)
        {
            var detectorName = AnalysisData.GetDetectorName(assay);
            var stdCurveSetting = data.Setting.StdCurveSetting;
            if (stdCurveSetting.IsUsedImportedSetting)
            {
                var imported = stdCurveSetting.ImportedSetting.UsedAssays.FirstOrDefault(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex);
                if (imported != null && imported.Threshold > 0)
                {
                    return imported.Threshold;
                }
            }
            var setting = data.Setting.CtSetting.AssaySettings.FirstOrDefault(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex);
            if (setting != null && !setting.AutomaticThreshold)
            {
                return setting.Threshold;
            }
            double noise = curves.Length == 0 ? 0 : Math.Sqrt(curves.Average(x => x.Noise * x.Noise));
            double rise = curves.Length == 0 ? 0 : curves.Max(x => x.Delta.Length == 0 ? 0 : x.Delta.Max());
            double threshold = Math.Max(NoiseFactor * noise, MinThresholdShare * rise);
            if (setting != null)
            {
                setting.Threshold = threshold;
            }
            return threshold;
        }

        /// <summary>
        /// Subtracts the mean of the baseline reads; Noise is their SD.
        /// </summary>
        private static Curve CreateCurve(double[] raw)
        {
            int end = Math.Min(GetBaselineEnd(raw), raw.Length - 1);
            int start = Math.Max(0, Math.Min(BaselineStart, end - 2));
            var baseline = raw.Skip(start).Take(end - start + 1).ToArray();
            double level = Statistics.Mean(baseline);
            return new Curve() { Delta = raw.Select(x => x - level).ToArray(), Noise = Statistics.StandardDeviation(baseline) };
        }

        /// <summary>
        /// The last baseline read: BaselineEnd, or 2 reads before the rise of a curve that rises
        /// above its noise (estimated from the median second difference) before that.
        /// </summary>
        private static int GetBaselineEnd(double[] raw)
        {
            int first = BaselineStart + 2;
            if (raw.Length <= first + 1)
            {
                return BaselineEnd;
            }
            var secondDifferences = Enumerable.Range(1, raw.Length - 2).Select(i => Math.Abs(raw[i - 1] - 2 * raw[i] + raw[i + 1])).OrderBy(x => x).ToArray();
            double noise = secondDifferences[secondDifferences.Length / 2] / (0.6745 * Math.Sqrt(6));
            double start = (raw[BaselineStart] + raw[BaselineStart + 1] + raw[BaselineStart + 2]) / 3;
            double rise = raw.Max() - start;
            if (rise <= NoiseFactor * noise)
            {
                return BaselineEnd;
            }
            double level = Math.Max(RiseShare * rise, 3 * noise);
            for (int i = first + 1; i < raw.Length && i - 2 < BaselineEnd; i++)
            {
                if (raw[i] - start > level)
                {
                    return Math.Max(first, i - 2);
                }
            }
            return BaselineEnd;
        }

        /// <summary>
        /// The 1-based cycle where the curve last crosses the threshold upwards; 0 when it never
        /// rises above its noise, ends below the threshold or starts above it.
        /// </summary>
        private static double FindCt(Curve curve, double threshold)
        {
            var y = curve.Delta;
            if (threshold <= 0 || y.Length < 2 || y[y.Length - 1] < threshold || y.Max() < NoiseFactor * curve.Noise)
            {
                return 0;
            }
            int i = y.Length - 1;
            while (i >= 0 && y[i] >= threshold)
            {
                i--;
            }
            if (i < 0)
            {
                return 0;
            }
            // Below the threshold the rise is exponential, so the crossing is interpolated on
            // the logarithm when both reads are above 0.
            if (y[i] > 0)
            {
                return (i + 1) + Math.Log(threshold / y[i]) / Math.Log(y[i + 1] / y[i]);
            }
            return (i + 1) + (threshold - y[i]) / (y[i + 1] - y[i]);
        }
    }
}
