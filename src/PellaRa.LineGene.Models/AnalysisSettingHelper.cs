using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Makes the default per-assay analysis settings and fits the setting collections to the
    /// assays of an experiment, keeping the settings of assays still there.
    /// </summary>
    public static class AnalysisSettingHelper
    {
        #region Ct
        /// <summary>
        /// One threshold setting per detector and channel of the assays used on the plate.
        /// </summary>
        public static void PrepareCtAssaySettings(CtAssayAnalysisSettingCollection settings, Experiment exper)
        {
            PrepareCtAssaySettings(settings, exper.Plate.GetUsedAssays());
        }

        /// <summary>
        /// One threshold setting per detector and channel of every assay of the experiment, as
        /// nothing is on the plate's results yet.
        /// </summary>
        public static void PrepareCtAssaySettingsForNoResult(CtAssayAnalysisSettingCollection settings, Experiment exper)
        {
            PrepareCtAssaySettings(settings, GetAllAssays(exper));
        }

        private static void PrepareCtAssaySettings(CtAssayAnalysisSettingCollection settings, IEnumerable<Assay> assays)
        {
            var oldSettings = settings.ToArray();
            settings.Clear();
            foreach (var assay in assays)
            {
                var detectorName = GetDetectorName(assay);
                if (settings.Any(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex))
                {
                    continue;
                }
                var setting = oldSettings.FirstOrDefault(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex)
                    ?? new CtAssayAnalysisSetting() { DetectorName = detectorName, ChannelIndex = assay.ChannelIndex, AutomaticThreshold = true };
                settings.Add(setting);
            }
        }
        #endregion

        #region SNP
        public static SnpDetectorAnalysisSetting CreateDefaultSnpDetectorAnalysisSettingByTubeName(string detectorName, string tubeName)
        {
            return new SnpDetectorAnalysisSetting() { DetectorName = detectorName, tubeName = tubeName };
        }

        /// <summary>
        /// One setting per detector and tube: of the detectors used on the plate, or of every
        /// detector when the experiment has no result.
        /// </summary>
        public static void PrepareSnpDetectorSettings(SnpDetectorAnalysisSettingCollection settings, Experiment exper)
        {
            IEnumerable<Detector> detectors = exper.HasResult() ? exper.Plate.GetUsedDetectors() : exper.Detector_Collection;
            var oldSettings = settings.ToArray();
            settings.Clear();
            foreach (var detector in detectors)
            {
                foreach (var tubeName in detector.Assays.Select(x => x.TubeName).Distinct())
                {
                    var setting = oldSettings.FirstOrDefault(x => x.DetectorName == detector.Name && x.tubeName == tubeName)
                        ?? CreateDefaultSnpDetectorAnalysisSettingByTubeName(detector.Name, tubeName);
                    settings.Add(setting);
                }
            }
        }
        #endregion

        #region Melt
        /// <summary>
        /// Analyses the whole temperature range, with peaks from 50 degrees up.
        /// </summary>
        public static MeltAssayAnalysisSetting CreateDefaultMeltAssayAnalysisSetting(Assay assay)
        {
            return new MeltAssayAnalysisSetting()
            {
                DetectorName = GetDetectorName(assay),
                AssayName = assay.Name,
                ChannelIndex = assay.ChannelIndex,
                MinTem = 0.0,
                MaxTem = 100.0,
                MinTm = 50.0,
            };
        }

        /// <summary>
        /// One setting per assay used on the plate (every assay when there is no result). Does
        /// nothing while the melt analysis is not set up (null settings).
        /// </summary>
        public static void PrepareMeltDetectorSettings(MeltAssayAnalysisSettingCollection settings, Experiment exper)
        {
            if (settings == null)
            {
                return;
            }
            var oldSettings = settings.ToArray();
            settings.Clear();
            foreach (var assay in GetAnalysedAssays(exper))
            {
                var detectorName = GetDetectorName(assay);
                var setting = oldSettings.FirstOrDefault(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex && x.AssayName == assay.Name)
                    ?? CreateDefaultMeltAssayAnalysisSetting(assay);
                settings.Add(setting);
            }
        }
        #endregion

        #region HRM
        public static HRMAssayAnalysisSetting CreateDefaultHRMAssayAnalysisSetting(Assay assay)
        {
            return new HRMAssayAnalysisSetting() { Assay = assay };
        }

        /// <summary>
        /// One setting per assay used on the plate (every assay when there is no result), each
        /// linked to the experiment's assay. Does nothing while the HRM analysis is not set up
        /// (null settings).
        /// </summary>
        public static void PrepareHrmDetectorSettings(HRMAssayAnalysisSettingCollection settings, Experiment exper)
        {
            if (settings == null)
            {
                return;
            }
            var oldSettings = settings.DeepClone();
            settings.Clear();
            foreach (var assay in GetAnalysedAssays(exper))
            {
                var setting = oldSettings.Find(assay);
                if (setting == null)
                {
                    setting = CreateDefaultHRMAssayAnalysisSetting(assay);
                }
                else
                {
                    setting.Assay = assay;
                }
                settings.Add(setting);
            }
        }
        #endregion

        #region Imported standard curves
        /// <summary>
        /// Drops the used curves that are no longer imported or whose assay is no longer used on
        /// the plate.
        /// </summary>
        public static void PrepeareUsedImportedStdCurves(Experiment exper)
        {
            var setting = exper.Analysis.Setting.StdCurveSetting.ImportedSetting;
            var assays = exper.Plate.GetUsedAssays();
            setting.UsedAssays.RemoveAll(curve =>
                !setting.ImportedAssays.Any(x => x.AreEqual(curve))
                || !assays.Any(assay => GetDetectorName(assay) == curve.DetectorName && assay.ChannelIndex == curve.ChannelIndex));
        }

        /// <summary>
        /// Uses, for each assay on the plate that has none yet, the imported curve of the same
        /// detector and channel.
        /// </summary>
        public static void SuggestUsedImportedStdCurves(Experiment exper)
        {
            var setting = exper.Analysis.Setting.StdCurveSetting.ImportedSetting;
            foreach (var assay in exper.Plate.GetUsedAssays())
            {
                var detectorName = GetDetectorName(assay);
                if (setting.UsedAssays.Any(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex))
                {
                    continue;
                }
                var curve = setting.ImportedAssays.FirstOrDefault(x => x.DetectorName == detectorName && x.ChannelIndex == assay.ChannelIndex);
                if (curve != null)
                {
                    setting.UsedAssays.Add(curve.DeepClone());
                }
            }
        }
        #endregion

        private static IEnumerable<Assay> GetAnalysedAssays(Experiment exper)
        {
            return exper.HasResult() ? exper.Plate.GetUsedAssays() : GetAllAssays(exper);
        }

        private static IEnumerable<Assay> GetAllAssays(Experiment exper)
        {
            return exper.Detector_Collection.SelectMany(x => x.Assays);
        }

        private static string GetDetectorName(Assay assay)
        {
            return assay.Detector == null ? null : assay.Detector.Name;
        }
    }
}
