/*
 * Brings experiment objects loaded from older files up to the current model. A registry sorted by
 * file version maps versions to upgrade actions. Upgrade runs, in ascending order, each action
 * registered for a version later than the file's, then fills in a default analysis setting and
 * turns off automatic reanalysis for non-normal experiments. The static constructor registers all
 * actions before first use. RelativeExperUpgrader201205 handles one step for relative experiments:
 * it splits two-assay detectors and turns reference-gene wells into a reference sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Services.ExperimentEditHelpers;


namespace PellaRa.LineGene.Services.ExperFileUpgraders
{
    internal static class ExperFileUpgrader
    {
        private class UpgraderInfo
        {
            public readonly int FileVersion;
            public readonly Action<Experiment> Upgrade;          
            
            public UpgraderInfo(int fileVersion, Action<Experiment> upgrader)
            {
                FileVersion = fileVersion;
                Upgrade = upgrader;
            }
        }

        static List<UpgraderInfo> _upgraders = new List<UpgraderInfo>();

        public static void Upgrade(Experiment exper, int fileVersion)
        {
            // The comparison is strict: a file of version 20111228 skips both 20111228 actions and
            // starts at 20111230.
            foreach (var upgrader in _upgraders.Where(x => x.FileVersion > fileVersion))
            {
                upgrader.Upgrade(exper);
            }

            if (exper.HasResult() && exper.Analysis.Setting == null)
            {
                exper.Analysis.Setting = AnalysisHelper.CreateDefaultAnalysisSetting(exper);
            }

            //除了常规数据文件，其他的数据文件不自动分析
            if (exper.HasResult() && !exper.IsNormalExperiment())
            {
                // Because this is the last step, it overrides any action above that set
                // IsNeedAnalyzeAgain to true.
                exper.Analysis.IsNeedAnalyzeAgain = false;
            }
        }

        /// <summary>
        /// Inserts before the first entry with a greater version, keeping the list ascending. Equal
        /// versions stay in registration order, so the two 20111228 actions run in the order they
        /// are registered below.
        /// </summary>
        public static void RegistryUpgrader(int fileVersion, Action<Experiment> upgrade)
        {
            var item = _upgraders.FirstOrDefault(x => x.FileVersion > fileVersion);
            if (item == null)
            {
                _upgraders.Add(new UpgraderInfo(fileVersion, upgrade));
            }
            else
            {
                _upgraders.Insert(_upgraders.IndexOf(item), new UpgraderInfo(fileVersion, upgrade));
            }
        }

        static ExperFileUpgrader()
        {
            // Assumes every detector of a relative experiment has at least two assays; with fewer,
            // the indexing throws.
            RegistryUpgrader(20111221, exper =>
            {
                if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
                {
                    foreach (Detector detector in exper.Detector_Collection)
                    {
                        detector.Assays[0].Name = AppConsts.GOI;
                        detector.Assays[1].Name = AppConsts.HKG;
                    }
                }
            });

            RegistryUpgrader(20111228 , exper =>
            {
                if (exper.HasQuanResult())
                {
                    //因为可以在改后针对某个化验项重新计算，所以旧的将被清楚
                    exper.Analysis.Result.ScResults.Clear();
                    //如果需要重新分析这里就不用用先算一步了
                    if (!exper.Analysis.IsNeedAnalyzeAgain)
                    {
                        foreach (var assay in exper.GetPlateUsedAssays())
                        {
                       CtScResultHelper.Calculate(exper, assay);
                        }
                    }
                }
            });

            RegistryUpgrader(20111228, exper =>
            {
                if (exper.HasResult())
                {
                    if (exper.Calibration.CrosstalkEnabled)
                    {
                        // Every channel starts at the maximum gain. A dye with a matching DyeCoe
                        // overwrites its own channel slot with that DyeCoe's gain; Channel is
                        // one-based, so channel 2 uses index 1. The combined array is then given
                        // to every DyeCoe.
                        byte[] gains = new byte[AppConsts.ChannelCount];
                        for (int i = 0; i < gains.Length; i++)
                        {
                            gains[i] = (byte)GainSettingConfig.MaxGainNum;
                        }
                        DyeCoeCollection dyeCoes = exper.Calibration.Crosstalk.DyeCoes;
                        foreach (Dye dye in exper.Dye_Collection)
                        {
                            DyeCoe item = dyeCoes.FirstOrDefault(x => x.DyeName == dye.Name);
                            if (item != null)
                            {
                                gains[dye.Channel - 1] = item.Gains[dye.Channel - 1];
                            }
                        }
                        foreach (DyeCoe item in dyeCoes)
                        {
                            // All DyeCoes share this one array object, so a later change made
                            // through any of them is seen by all.
                            item.Gains = gains;
                        } 
                    }
                }
            });

            RegistryUpgrader(20111230, exper =>
            {
                if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative && exper.HasQuanResult())
                {
                    // Acts only when standard results already exist and no reanalysis is pending:
                    // the standard results are dropped and reanalysis is requested.
                    if (!exper.Analysis.IsNeedAnalyzeAgain && exper.Analysis.Result.StandardResults.Count > 0)
                    {
                        exper.Analysis.Result.StandardResults.Clear();
                        exper.Analysis.IsNeedAnalyzeAgain = true;
                    }
                }
            });

            RegistryUpgrader(20120521, exper =>
            {
                if (exper.Experiment_Property.ExperimentType != ExperimentType.Relative)
                {
                    return;
                }

                //相对定量实验中，需要处理EndogenousControlAssayName属性的旧值“内标”
                RelativeExperUpgrader201205.Upgrade(exper);
            });

            RegistryUpgrader(20120612, exper =>
            {
                if (!exper.HasQuanResult() || exper.Analysis.Setting == null)
                {
                    return;
                }

                if (!exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
                {
                    return;
                }

                //由于原来的实验是在标曲信息中固定写进的方法设置，想要应用导入的新方法，
                //只能使原来的实验重新分析
                exper.Analysis.IsNeedAnalyzeAgain = true;
                // Ct, ExWc and standard results are removed so that no result computed with the
                // old setting remains until reanalysis.
                exper.Analysis.Result.ClearCtResult();
                exper.Analysis.Result.ExWcResults.Clear();
                exper.Analysis.Result.StandardResults.Clear();
            });

            RegistryUpgrader(20120618, exper =>
            {
                // Skips when reanalysis is pending or there are no Sc results. Otherwise it clears
                // the Sc results and recalculates them for each assay the plate uses.
                if (!exper.HasQuanResult() || exper.Analysis.Setting == null || exper.Analysis.IsNeedAnalyzeAgain)
                {
                    return;
                }

                if (exper.Analysis.Result.ScResults.Count == 0)
                {
                    return;
                }

                exper.Analysis.Result.ScResults.Clear();
                foreach (var assay in exper.Plate.GetUsedAssays())
                {
                    CtScResultHelper.Calculate(exper, assay);
                }
            });

            RegistryUpgrader(20120712, exper =>
            {
                if (!exper.HasMeltResult() || exper.Analysis.Setting == null)
                {
                    return;
                }

                //由于旧的文件中熔解分析设置中没有序列化阈值矩阵集合属性，所以
                //要做特殊处理
                AnalysisHelper.InitializeDefaultMeltAnalysisSetting(exper.Analysis.Setting.MeltSetting, exper);
            });

            RegistryUpgrader(20120724, exper =>
            {
                if (!exper.HasMeltResult() || exper.Analysis.Setting == null)
                {
                    return;
                }

                //LG-1353由于在前一个新建版本2.1.0.7的代码中，没有处理对于导入的没有熔解分析阶段的文件，
                //没有指派熔解分析所使用的阶段，为了文件分析结果显示，这里补充处理
                if (exper.Analysis.Setting.MeltSetting.UsedStageIndex < 0)
                {
                    // A negative index means no stage is assigned. First throws if the experiment
                    // has no analyzable melt stage.
                    exper.Analysis.Setting.MeltSetting.UsedStageIndex = exper.GetCanAnalyzedMeltStageIndexes().First();
                }
            });
            
            RegistryUpgrader(20120829, exper =>
            {
                if (!exper.HasQuanResult())
                {
                    return;
                }

                //在一个实验里不存在证实的和拟证实的结果
                var negativeSetting = NegativeJudgementHelper.GetDefaultSetting();
                // Judges by concentration. A reference concentration is copied from the report
                // properties only when it is present and parses as a double; otherwise the
                // default's value stays.
                negativeSetting.Judgement = NegativeJudgementTargets.Concentration;

                //LG-1824 为了在误差评估中准确判断标曲阳性及检出下限作准备
                if (exper.Report != null &&
                    exper.Report.Setting != null &&
                    exper.Report.Setting.Properties.Get(KnownColumns.ReferenceConcentration) != null)
                {
                    String sReferenceConcentration = exper.Report.Setting.Properties.Get(KnownColumns.ReferenceConcentration);
                    double dReferenceConcentration = 0;
                    if (double.TryParse(sReferenceConcentration, out dReferenceConcentration))
                    {
                        negativeSetting.ReferenceConcentration = dReferenceConcentration;
                    }
                }

                exper.AnalysisSetting2.DefaultNegativeJudgementSetting = negativeSetting;
            });
        }
    }

    /// <summary>
    /// 相对定量升级器201205。
    /// </summary>
    internal static class RelativeExperUpgrader201205
    {
        private static ILogger log = LogManager.Default.GetLogger(typeof(RelativeExperUpgrader201205));

        /// <summary>
        /// Order matters. Detectors are split first, then each well's two-assay tasks are split,
        /// then reference wells are handled. Finally, any results and the analysis setting are
        /// reset because they no longer match the plate.
        /// </summary>
        public static void Upgrade(Experiment exper)
        {
            //对于要转成内标的检测项进行处理
            List<Detector> newDetectors = new List<Detector>();
            foreach (Detector detector in exper.Detector_Collection)
            {
                 // Only detectors with exactly two assays whose second is named "HKG" are split.
                 // The second assay moves to a new endogenous-control detector named after the old
                 // one plus "HKG", and both assays lose their names.
                 if (detector.Assays.Count == 2 && detector.Assays[1].Name == "HKG")
                {
                    Detector newDetector = new Detector()
                    {
                        Name = detector.Name + detector.Assays[1].Name,
                        IsEndogenousControl = true
                    };
                    Assay movedAssay = detector.Assays[1];
                    detector.Assays.RemoveAt(1);
                    movedAssay.Name = null;
                    newDetector.Assays.Add(movedAssay);
                    newDetectors.Add(newDetector);

                    detector.Assays[0].Name = null;
                }
            }
            // New detectors are added after the loop so that the collection is not changed while
            // it is being enumerated.
            foreach (Detector newDetector in newDetectors)
            {
                exper.Detector_Collection.Add(newDetector);
            }

            UpgradePlateForDetectorTask(exper);
            UpgradePlateForReferenceSample(exper);

            //如果有分析结果就清除
            if (exper.HasResult())
            {
                exper.Analysis.Result.ClearCtResult();
                exper.Analysis.Result.RqResult.Clear();
                exper.Analysis.IsNeedAnalyzeAgain = true;
                exper.Analysis.Setting = AnalysisHelper.CreateDefaultAnalysisSetting(exper);
            }
        }

        /// <summary>
        /// Tasks with two assay tasks are copied to an array first, because AddAssayTask changes
        /// well.Tasks. From each one, the assay task whose assay's detector differs from the task's
        /// detector is removed and re-added as its own task with the same type and known
        /// concentration. First throws if there is no such assay task.
        /// </summary>
        static void UpgradePlateForDetectorTask(Experiment exper)
        {
            foreach (Well well in exper.Plate.Wells)
            {
                DetectorTask[] detectorTasks = (from x in well.Tasks
                                      where x.AssayTasks.Count == 2
                                      select x).ToArray();
                for (int i = 0; i < detectorTasks.Length; i++)
                {
                    DetectorTask detectorTask = detectorTasks[i];
                    var movedTask = detectorTask.AssayTasks.First(x => x.Assay.Detector != detectorTask.Detector);
                    detectorTask.AssayTasks.Remove(movedTask);
                    well.Tasks.AddAssayTask(movedTask.Assay, detectorTask.TaskType, detectorTask.KnownConcentration);
                } 
            }
        }

        /// <summary>
        /// Reference-gene wells become Negative tasks on a single reference sample. If any such
        /// well also has other task types, it logs a warning and stops, changing nothing here.
        /// </summary>
        static void UpgradePlateForReferenceSample(Experiment exper)
        {
            //将参照标准化胜利的化验项转成参照化验项

            Well[] referenceWells = (from x in exper.Plate.Wells
                                     where x.Tasks.Any(y => y.TaskType == AssayTaskType.ReferenceGene)
                                     select x).ToArray();
            if (referenceWells.Any(x => x.Tasks.Any(y => y.TaskType != AssayTaskType.ReferenceGene)))
            {
                //这种情况不能升级了
                log.Warn("同一孔中有标准较比和非标准较比化验项，无法升级。");
                return;
            }

            // An existing sample is reused only when all reference wells share one non-empty
            // sample ID that no other well uses. For example, wells A1 and A2 both on S1, with S1
            // used nowhere else, reuse S1. With no reference wells the list is empty, so a new
            // sample is still created.
            string[] sampleIds = referenceWells.Select(x => x.SampleId).Distinct().ToArray();
            bool isNeedCreateRefSample = true;
            if (sampleIds.Length == 1 && 
              !string.IsNullOrEmpty(sampleIds[0]) &&
               exper.Plate.Wells.Where(x => !referenceWells.Contains(x)).All(x => x.SampleId != sampleIds[0]))
            {
                isNeedCreateRefSample = false;
            }

            if (isNeedCreateRefSample)
            {
                //需要新建样本
                Sample refSample = ExperimentEditor.CreateSample(exper, "REF.");
                exper.Sample_Collection.Add(refSample);
                // The ID is stored both as the ReferenceSampleId property and through
                // SetReferenceSampleId, and the loop below reads it back through
                // GetReferenceSampleId.
                exper.Experiment_Property.Properties.Set("ReferenceSampleId", refSample.SampleId);

                //LG-1419 目前需要使用参照样本的功能为了兼容。
                exper.SetReferenceSampleId(refSample.SampleId); 
            }
            else
            {
                //设置为已有样本
                exper.Experiment_Property.Properties.Set("ReferenceSampleId", sampleIds[0]);

                //LG-1419 目前需要使用参照样本的功能为了兼容。
                exper.SetReferenceSampleId(sampleIds[0]);
            }

            //修改任务
            foreach (Well well in referenceWells)
            {
                //将参照任务转成阴性任务
                foreach (DetectorTask detectorTask in well.Tasks)
                {
                    foreach (AssayTask assayTask in detectorTask.AssayTasks)
                    {
                        assayTask.TaskType = AssayTaskType.Negative;
                    }
                }

                //孔的样本换成参照样本
                well.SampleId = exper.GetReferenceSampleId();
            }
        }
    }
}
