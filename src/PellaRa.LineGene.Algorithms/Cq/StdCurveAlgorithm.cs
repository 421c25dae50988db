/*
 * Fits a standard curve per used assay from the Cts of its standard wells and turns well Cts into
 * concentrations. Fit reads the Cts already stored in the experiment's WcResults, so the Ct step
 * must run first. Each curve's threshold is copied from the assay's Ct setting, where the Ct step
 * writes an automatic threshold. Execute replaces StandardResults with the fitted curves, then
 * picks a curve for each used assay and inverts it for every well that has a Ct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Cq
{
    /// <summary>
    /// Standard curves (Ct = Slope * log10(concentration) + Intercept, fitted by least squares
    /// on the standards) and the concentrations read off them.
    /// </summary>
    internal static class StdCurveAlgorithm
    {
        /// <summary>
        /// The curve of each used assay whose standards (not omitted, known concentration above
        /// 0, with a Ct) have at least two concentrations.
        /// </summary>
        public static List<StandardCurve> Fit(Experiment exper)
        {
            var curves = new List<StandardCurve>();
            var wcResults = exper.Analysis.Result.WcResults;
            // SamplingCycleCount is the number of reads in the analysed Ct stages, not the number
            // of reads in the whole run.
            int cycleCount = CtAlgorithm.GetUsedReads(exper).Length;
            foreach (var assay in exper.Plate.GetUsedAssays())
            {
                var x = new List<double>();
                var y = new List<double>();
                // Omitted wells are skipped, and only the first matching standard task of a well
                // counts; a Ct of 0 means none was found, so those wells add no point.
                foreach (var well in exper.Plate.Wells.Where(w => !w.Omit))
                {
                    var task = well.FindAssayTasks(t => t.Assay == assay && t.TaskType == AssayTaskType.Standard && t.KnownConcentration > 0).FirstOrDefault();
                    var wcResult = task == null ? null : wcResults.FirstOrDefault(r => r.WellIndex == well.WellIndex && r.ChannelIndex == assay.ChannelIndex);
                    if (wcResult != null && wcResult.Ct > 0)
                    {
                        // The fit is on log10 of the concentration, so for example 1000 copies
                        // gives x = 3.
                        x.Add(Math.Log10(task.KnownConcentration));
                        y.Add(wcResult.Ct);
                    }
                }
                double slope, intercept;
                // A slope needs at least two distinct concentrations, since replicates at one
                // concentration alone give none; a zero slope is refused because Execute divides
                // by it.
                if (x.Distinct().Count() >= 2 && Statistics.FitLine(x, y, out slope, out intercept) && slope != 0)
                {
                    var detectorName = AnalysisData.GetDetectorName(assay);
                    var setting = exper.Analysis.Setting.CtSetting.AssaySettings.FirstOrDefault(s => s.DetectorName == detectorName && s.ChannelIndex == assay.ChannelIndex);
                    curves.Add(new StandardCurve()
                    {
                        DetectorName = detectorName,
                        ChannelIndex = assay.ChannelIndex,
                        Slope = slope,
                        Intercept = intercept,
                        Threshold = setting == null ? 0 : setting.Threshold,
                        SamplingCycleCount = cycleCount,
                    });
                }
            }
            return curves;
        }

        /// <summary>
        /// Keeps the experiment's own curves in the result and gives every well with a Ct the
        /// concentration from the curve of its assay: the imported one in use, else its own.
        /// </summary>
        public static void Execute(AnalysisData data)
        {
            var exper = data.Experiment;
            var ownCurves = Fit(exper);
            // StandardResults is cleared and refilled even when imported curves are in use, so it
            // holds only the experiment's own fits.
            data.Result.StandardResults.Clear();
            data.Result.StandardResults.AddRange(ownCurves);

            var stdCurveSetting = data.Setting.StdCurveSetting;
            foreach (var assay in exper.Plate.GetUsedAssays())
            {
                var detectorName = AnalysisData.GetDetectorName(assay);
                Func<StandardCurve, bool> isOfAssay = x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex;
                // An imported curve wins only when the imported setting is in use and one matches
                // detector and channel; otherwise the experiment's own fit is used.
                var curve = (stdCurveSetting.IsUsedImportedSetting ? stdCurveSetting.ImportedSetting.UsedAssays.FirstOrDefault(isOfAssay) : null)
                    ?? ownCurves.FirstOrDefault(isOfAssay);
                if (curve == null || curve.Slope == 0)
                {
                    continue;
                }
                foreach (var well in data.GetWells(assay))
                {
                    var wcResult = data.Result.WcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex && x.ChannelIndex == assay.ChannelIndex);
                    if (wcResult != null && wcResult.Ct > 0)
                    {
                        // This inverts Ct = Slope * log10(c) + Intercept; with Slope -3.3,
                        // Intercept 40 and Ct 26.8, (26.8 - 40) / -3.3 = 4, giving 10^4 = 10000.
                        wcResult.Concentration = Math.Pow(10, (wcResult.Ct - curve.Intercept) / curve.Slope);
                    }
                }
            }
        }
    }
}
