/*
 * Edits the stored target library of detectors for one experiment type. The constructor builds an
 * empty experiment of that type and loads the saved detector file into its detector collection, if
 * the file exists. Later edits go through CurrentDetector, and Save writes the whole collection
 * back to the same file. BackupCurrentDetector and RestoreCurrentDetector bracket an edit so it
 * can be undone.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using System;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    public class TargetLibraryEditor
    {
        private readonly Experiment _exper;
        private readonly IModelFile2<DetectorCollection> _detectorFile;
        private Detector _detectorBackup;

        public DetectorCollection Detectors { get { return _exper.Detector_Collection; } }

        public ExperimentType ExperimentType { get { return _exper.Experiment_Property.ExperimentType; } }

        public DyeCollection Dyes { get { return _exper.Dye_Collection; } }

        public Detector CurrentDetector { get; set; }

        public TargetLibraryEditor(ExperimentType experType, PlateType plateType)
        {
            _exper = ExperimentEditor.CreateExperiment(experType, plateType);
            _exper.Detector_Collection.Clear();

            if (experType == ExperimentType.Absolute)
            {
                _detectorFile = AppHelper.ConfigFile.GetAbsoluteDetectorFile();
            }
            else if (experType == ExperimentType.Relative)
            {
                _detectorFile = AppHelper.ConfigFile.GetRelativeDetectorFile();
            }
            else if (experType == ExperimentType.SNP)
            {
                _detectorFile = AppHelper.ConfigFile.GetSnpDetectorFile();
            }
            else if (experType == ExperimentType.HRM)
            {
                _detectorFile = AppHelper.ConfigFile.GetHRMDetectorFile();
            }

            if (_detectorFile.Exists())
            {
                // Any exception ends loading silently and keeps the detectors added before it, so
                // the editor opens with a partial or empty library.
                try
                {
                    var data = _detectorFile.Load();

                    // 在新版本(2012.6.7)之前，相对定量检测通道的染料设置未遵循报告染料设置
                    // 因此需要将旧的检测线文件丢弃(2012.6.7)
                    string saveTime = data.Properties.Get("SaveTime").Replace("/", "").Replace("-", "").Replace(".", "");
                    // SaveTime has its separators removed and is compared as text with 20120607. A
                    // Relative file saved as 2011-12-01 becomes 20111201, sorts earlier and is
                    // dropped whole, while files of other types load whatever their date.
                    if (experType != ExperimentType.Relative || "20120607".CompareTo(saveTime) <= 0)
                    {
                        foreach (var detector in data.Model)
                        {
                            // 注意：不同版本译码的目标库文件中的染料可能已经不适合新版本了，需要重建
                            //       这里的判断是不严谨的，这种情况可能存在误判(2012.6.7)
                            foreach (var assay in detector.Assays)
                            {
                                // Dyes are re-bound by name to the new experiment's dye
                                // collection. A detector with any assay whose dye name is not
                                // found is skipped rather than loaded.
                                assay.Dye = _exper.Dye_Collection.Where(x => x.Name == assay.DyeName).FirstOrDefault();
                            }

                            // 如果有 Null 探针，说明该检测线文件是不合法的
                            if (!detector.Assays.Any(x => x.Dye == null))
                            {
                                this._exper.Detector_Collection.Add(detector);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // 忽略异常
                }
            }
        }

        public Detector CreateDetector()
        {
            return ExperimentEditor.CreateDetector(_exper);
        }

        public Assay CreateAssay(string tubeName, bool isSNP)
        {
            // CurrentDetector must be set first, since the new assay is built for it.
            return ExperimentEditor.CreateAssaybyTubeName(_exper, CurrentDetector, tubeName, isSNP);
        }

        public void Save()
        {
            _detectorFile.Save(_exper.Detector_Collection);
        }

        public void BackupCurrentDetector()
        {
            // Takes a deep copy, so later edits to CurrentDetector do not reach the backup.
            this._detectorBackup = CurrentDetector.DeepClone();
        }

        public void RestoreCurrentDetector()
        {
            if (this._detectorBackup == null)
            {
                return;
            }

            // Overwrites whichever detector is current now with the backup's name, tube flag and
            // assays, rebinding each dye by name with First, which throws if the name is missing.
            // Clearing the backup afterwards makes a second call do nothing.
            CurrentDetector.Assays.Clear();

            CurrentDetector.Name = _detectorBackup.Name;
            CurrentDetector.IsSameTube = _detectorBackup.IsSameTube;

            foreach (var assay in _detectorBackup.Assays)
            {
                assay.Dye = _exper.Dye_Collection.Where(x=>x.Name == assay.DyeName).First();
                CurrentDetector.Assays.Add(assay);
            }
            _detectorBackup = null;
        }
    }
}
