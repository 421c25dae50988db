/*
 * Derives a per-well fluorescence proportion calibration from an experiment's standard wells and
 * saves it to a file named after the instrument serial number. Save reanalyzes a deep copy with
 * the proportion calibration removed and a default analysis setting. FindWellAssays then picks one
 * dye whose standard task appears in every well with a usable Ct and a single known concentration.
 * That dye's channel supplies each well's fluorescence rise over the three cycles just before the
 * earliest Ct, and each rise is scaled against the largest one. Each rejection path logs a warning
 * and throws an ApplicationException with the same localized message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Services
{
    public static class AmplificationEfficiencyHelper
    {
        /// <summary>
        /// Created on first use by the Logger getter rather than when the type loads.
        /// </summary>
        private static ILogger _logger;
        private static ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = LogManager.GetCurrentClassLogger();
                }
                return _logger;
            }
        }

        /// <summary>
        /// Requires quantitative results and throws without them; it also throws when
        /// FindWellAssays finds no suitable dye.
        /// </summary>
        public static void Save(Experiment exper)
        {
            if (!exper.HasQuanResult())
            {
                Logger.Warn("No quantitative results");
                throw new ApplicationException(I18nHelper.GetMessage("AmplificationEfficiency.InvalidExperiment"));
            }
            
            // Working on a clone keeps the reanalysis, the cleared calibration and the replaced
            // setting off the caller's experiment.
            Experiment standardExper = exper.DeepClone();
            standardExper.Calibration.FlrProportion = null;
            standardExper.Analysis.Setting = AnalysisHelper.CreateDefaultAnalysisSetting(standardExper);
            ServiceHelper.GetAnalysisService().Analyze(standardExper);

            var dyeAssays = FindWellAssays(standardExper);

            // Every assay in the map has the same dye, so the first one's channel stands for all
            // wells.
            byte channelIndex = dyeAssays.Values.First().ChannelIndex;
            var ctResults = standardExper.Analysis.Result.WcResults.Where(x => x.ChannelIndex == channelIndex).OrderBy(x => x.WellIndex).ToArray();
            // The window ends three cycles before the earliest Ct in that channel. A minimum Ct of
            // 20.7 gives (int)17.7 = 17, so each well's rise is the intensity at index 20 minus
            // the intensity at index 17.
            int maxCycle = (int)(ctResults.Min(x => x.Ct) - 3);
            double[] deltaRn = new double[standardExper.GetWellCount()];
            for (int i = 0; i < standardExper.GetWellCount(); i++)
            {
                double[] intensities = standardExper.Analysis.CtData.GetIntensities(channelIndex, i);
                deltaRn[i] = intensities[maxCycle + 3] - intensities[maxCycle];
            }
            double maxDeltaRn = deltaRn.Max();
            // Each rise is divided by the largest and rounded to three places, so the strongest
            // well gets 1.0; rises of 500 and 1000 give 0.5 and 1.0.
            double[] proportions = deltaRn.Select(x => Math.Round(x / maxDeltaRn, 3)).ToArray();
            
            for (int i = 0; i < proportions.Length; i++)
            {
                // A proportion under 0.1 is logged with its one-based tube number and replaced by
                // 1. A rise of 50 against a maximum of 1000 gives 0.05, which is stored as 1.
                if (proportions[i] < 0.1)
                {
                    Logger.Warn("Proportion of tube {0} is {1}", i + 1, proportions[i]);
                    proportions[i] = 1;
                }
            }

            CaliFlrProportion calibration = new CaliFlrProportion();
            calibration.Proportions = proportions;
            var properties = new StringProperties();
            // A null or empty serial number falls back to a fixed default, which also selects the
            // file the calibration is written to.
            string serialNo = string.IsNullOrEmpty(exper.RunInfo.SerialNo) ? "600000" : exper.RunInfo.SerialNo;
            properties.Set("SerialNo", serialNo);
            AppHelper.ConfigFile.GetFlrProportionFile(serialNo).Save(calibration, properties);
        }

        /// <summary>
        /// Returns a map from each well to one assay, all with the same dye, or throws. Dyes are
        /// tried in the order they first occur among the wells' standard tasks.
        /// </summary>
        private static Dictionary<Well, Assay> FindWellAssays(Experiment exper)
        {
            var wellAssayTasks = exper.Plate.Wells.Select(x => new { Well = x, Tasks = x.FindAssayTasks(y => y.TaskType == AssayTaskType.Standard) }).ToArray();
            // The list has one entry per plate well, so this fails only when the plate holds fewer
            // wells than the experiment's well count.
            if (wellAssayTasks.Length < exper.GetWellCount())
            {
                Logger.Warn("Not enough standard task in all tubes.");
                throw new ApplicationException(I18nHelper.GetMessage("AmplificationEfficiency.InvalidExperiment"));
            }
            //find the defined dye name
            string[] dyeNames = wellAssayTasks.SelectMany(x => x.Tasks.Select(task => task.Assay.DyeName)).Distinct().ToArray();
            Dictionary<Well, Assay> wellAssays = new Dictionary<Well, Assay>();
            double curKnowTargetConc = -1;
            var ctResults = exper.Analysis.Result.WcResults;
            foreach (var dyeName in dyeNames)
            {
                // Each dye starts from an empty map, and curKnowTargetConc is set again from that
                // dye's first well.
                wellAssays.Clear();
                foreach (var item in wellAssayTasks)
                {
                    //Find all tests which are running this dye
                    Assay assay = item.Tasks.Where(x => x.Assay.DyeName == dyeName).Select(x => x.Assay).FirstOrDefault();
                    if (assay == null)
                    {
                        // A break abandons this dye at the first well that lacks it. The partial
                        // map is then rejected by the count check below unless a later dye covers
                        // every well.
                        break;
                    }
                    
                    CtWcResult ctResult = ctResults.FirstOrDefault(x => x.WellIndex == item.Well.WellIndex 
                        && x.ChannelIndex == assay.ChannelIndex);
                    // Requiring a Ct of at least 3 in every well keeps Save's start index, the
                    // minimum Ct minus 3, at zero or above.
                    if (ctResult == null || ctResult.Ct < 3)
                    {
                        break;
                    }

                    var assayTask = item.Tasks.Where(x => x.Detector == assay.Detector).First();
                    if (wellAssays.Count > 0)
                    {
                        // Every well for one dye must carry the known concentration of the first
                        // well. The values are compared as exact doubles, so 10 and 10.0001 do not
                        // match.
                        if (curKnowTargetConc != assayTask.KnownConcentration)
                        {
                            break;
                        }
                    }
                    else
                    {
                        curKnowTargetConc = item.Tasks.Where(x => x.Detector == assay.Detector).First().KnownConcentration;
                    }
                    wellAssays.Add(item.Well, assay);
                }

                // The search stops at the first dye that covers every well, and later dyes are not
                // tried.
                if (wellAssays.Count == exper.GetWellCount())
                {
                    break;
                }
            }

            // This is reached with a partial map when the last dye tried fell short.
            if (wellAssays.Count != exper.GetWellCount())
            {
                Logger.Warn("Not found the dye of standard task in all tubes.");
                throw new ApplicationException(I18nHelper.GetMessage("AmplificationEfficiency.InvalidExperiment"));
            }

            return wellAssays;
        }
    }
}
