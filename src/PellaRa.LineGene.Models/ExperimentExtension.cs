/*
 * Converts an experiment's setup between the desktop Experiment model and the tablet
 * JsonModel.Experiment, in both directions. Going out, it reads the properties, gains, program,
 * detectors with their assays, samples and occupied wells. Each assay a task refers to becomes its
 * position in the detector's assay list. Coming in, it builds a fresh experiment and fills it in
 * order: plate and properties, dyes, program, detectors, samples, then wells. This order matters
 * because assays look up dyes and wells look up detectors and assays by name or position. Unknown
 * plates, dyes or enum names raise InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Converts an experiment setup to and from the tablet format (JsonModel.Experiment). Run
    /// data, results and reports are not part of the tablet format.
    /// </summary>
    public static class ExperimentExtension
    {
        #region Experiment -> tablet

        /// <summary>
        /// Enum values go out as their names, colors as ARGB integers and gains as ints. The inward
        /// Convert reverses each of these. Assays are written in their list order, so the
        /// AssayIndex values match the assay order the inward conversion rebuilds.
        /// </summary>
        public static JsonModel.Experiment Convert(this Experiment exper)
        {
            var prop = exper.Experiment_Property;
            // Without a column setting, every sample gets an empty Values map. Otherwise each
            // sample gets one entry per sample column name, holding sample.Get for that column.
            var sampleColumns = exper.ColumnSetting == null ? new string[0]
                : exper.ColumnSetting.GetSampleColumns().Select(x => x.Name).ToArray();
            // Only wells with a sample id or at least one task are written. The inward conversion
            // leaves the other wells as the new plate created them.
            return new JsonModel.Experiment()
            {
                Name = prop.Name,
                Comment = prop.Comment,
                ExperimentType = prop.ExperimentType.ToString(),
                Purpose = prop.Purpose,
                PassiveReferenceDyeName = prop.PassiveReferenceDyeName,
                ConcentrationUnit = prop.ConcentrationUnit,
                ValidChannelCount = prop.ValidChannelCount,
                WellCount = exper.Plate.PlateType.WellCount,
                Properties = prop.Properties.Items.ToDictionary(x => x.Key, x => x.Value),
                GainType = exper.Calibration.Gain.GainType.ToString(),
                Gains = exper.Calibration.Gain.Gains == null ? null : exper.Calibration.Gain.Gains.Select(x => (int)x).ToArray(),
                Program = Convert(exper.Run_Program),
                Detectors = exper.Detector_Collection.Select(detector => new JsonModel.Detector()
                {
                    Name = detector.Name,
                    IsEndogenousControl = detector.IsEndogenousControl,
                    IsSameTube = detector.IsSameTube,
                    TubeArrangement = detector.TubeArrangement,
                    Assays = detector.Assays.Select(assay => new JsonModel.Assay()
                    {
                        Name = assay.Name,
                        DyeName = assay.DyeName,
                        TubeName = assay.TubeName,
                        Color = assay.RenderSetting.BackColor.ToArgb(),
                        Judgement = assay.Judgement.ToString(),
                        ReferenceCt = assay.ReferenceCt,
                        ReferenceConcentration = assay.ReferenceConcentration,
                        PrintReferenceValue = assay.PrintReferenceValue,
                        QualityTemp = assay.QualityTemp,
                        PositiveTemp = assay.PositiveTemp,
                    }).ToList(),
                }).ToList(),
                Samples = exper.Sample_Collection.Select(sample => new JsonModel.Sample()
                {
                    SampleId = sample.SampleId,
                    Color = sample.RenderSetting.BackColor.ToArgb(),
                    Values = sampleColumns.ToDictionary(x => x, x => sample.Get(x)),
                }).ToList(),
                Wells = exper.Plate.Wells
                    .Where(well => !string.IsNullOrEmpty(well.SampleId) || well.Tasks.Count > 0)
                    .Select(well => new JsonModel.Well()
                    {
                        Index = well.WellIndex,
                        SampleId = well.SampleId,
                        Tasks = well.Tasks.Select(task => new JsonModel.DetectorTask()
                        {
                            DetectorName = task.Detector.Name,
                            AssayTasks = task.AssayTasks.Select(assayTask => new JsonModel.AssayTask()
                            {
                                AssayIndex = task.Detector.Assays.IndexOf(assayTask.Assay),
                                TaskType = assayTask.TaskType.ToString(),
                                KnownConcentration = assayTask.KnownConcentration,
                            }).ToList(),
                        }).ToList(),
                    }).ToList(),
            };
        }

        /// <summary>
        /// Copies the program header and every stage and step field one to one, writing the stage
        /// type by name.
        /// </summary>
        private static JsonModel.RunProgram Convert(RunProgram program)
        {
            return new JsonModel.RunProgram()
            {
                RunMode = program.RunMode,
                IsCoverEnabled = program.IsCoverEnabled,
                CoverTemp = program.CoverTemp,
                TubeVolume = program.TubeVolume,
                Stages = program.Stages.Select(stage => new JsonModel.RunStage()
                {
                    StageType = stage.StageType.ToString(),
                    CycleCount = stage.CycleCount,
                    StepHoldingSeconds = stage.StepHoldingSeconds,
                    Steps = stage.Steps.Select(step => new JsonModel.RunStep()
                    {
                        TargetTemp = step.TargetTemp,
                        HoldingSeconds = step.HoldingSeconds,
                        RampRate = step.RampRate,
                        IsScan = step.IsScan,
                        IsDissociation = step.IsDissociation,
                        IsContinueScan = step.IsContinueScan,
                        StepTemp = step.StepTemp,
                        ExtionTargetTemp = step.ExtionTargetTemp,
                        ExtionBeginCycle = step.ExtionBeginCycle,
                        GradTemp = step.GradTemp,
                    }).ToList(),
                }).ToList(),
            };
        }

        #endregion

        #region tablet -> Experiment

        /// <summary>
        /// Builds an experiment from a tablet experiment. Dyes are the program's dyes in use
        /// (DyeHelper.UsedDyes), found by name; columns are the program's sample columns.
        /// </summary>
        public static Experiment Convert(JsonModel.Experiment data)
        {
            // The plate is chosen by well count alone. For example, WellCount 48 gives Pt48, while
            // any count none of the four plates has gives null.
            var plateType = new[] { PlateType.Pt96, PlateType.Pt48, PlateType.Pt16, PlateType.Pt01 }
                .FirstOrDefault(x => x.WellCount == data.WellCount);
            if (plateType == null)
            {
                throw new InvalidDataException("Unknown plate of " + data.WellCount + " wells.");
            }
            // The channel count is cast to byte, so a value above 255 wraps; 256 becomes 0.
            var exper = new Experiment(ParseEnum<ExperimentType>(data.ExperimentType), (byte)data.ValidChannelCount, plateType);

            var prop = exper.Experiment_Property;
            prop.Name = data.Name;
            prop.Comment = data.Comment;
            prop.Purpose = data.Purpose;
            prop.PassiveReferenceDyeName = data.PassiveReferenceDyeName;
            prop.ConcentrationUnit = data.ConcentrationUnit;
            // A null map adds nothing. Each key is set on the new experiment's own
            // StringProperties.
            if (data.Properties != null)
            {
                foreach (var item in data.Properties)
                {
                    prop.Properties.Set(item.Key, item.Value);
                }
            }
            // A null gain type keeps the value the new Calibration starts with.
            if (data.GainType != null)
            {
                exper.Calibration.Gain.GainType = ParseEnum<GainType>(data.GainType);
            }
            if (data.Gains != null)
            {
                // Each gain is cast back to byte, so an out-of-range value wraps; 300 becomes 44.
                exper.Calibration.Gain.Gains = data.Gains.Select(x => (byte)x).ToArray();
            }

            // Dyes come from DyeHelper.UsedDyes, not from the tablet data, and are frozen before
            // any assay looks them up by name.
            exper.Dye_Collection.Add(DyeHelper.UsedDyes);
            exper.Dye_Collection.Freeze();
            // The column setting is taken from ColumnHelper.ColumnSetting rather than from the
            // tablet data.
            exper.ColumnSetting = ColumnHelper.ColumnSetting;

            if (data.Program != null)
            {
                // Run_Program is filled in place rather than replaced. RunInfo.Program, set to
                // this same object by the Experiment constructor, therefore sees the same stages.
                // A null program leaves the empty program as constructed.
                Convert(data.Program, exper.Run_Program);
            }

            // Null lists here and below are treated as empty.
            foreach (var item in data.Detectors ?? new List<JsonModel.Detector>())
            {
                var detector = new Detector()
                {
                    Name = item.Name,
                    IsEndogenousControl = item.IsEndogenousControl,
                    IsSameTube = item.IsSameTube,
                    TubeArrangement = item.TubeArrangement,
                };
                foreach (var assayItem in item.Assays ?? new List<JsonModel.Assay>())
                {
                    // The match is by exact dye name. An assay whose dye is not among the used
                    // dyes stops the whole conversion.
                    var dye = exper.Dye_Collection.FirstOrDefault(x => x.Name == assayItem.DyeName);
                    if (dye == null)
                    {
                        throw new InvalidDataException("The dye " + assayItem.DyeName + " is not in use.");
                    }
                    // The assay is pointed back at its detector before being added, so the link
                    // exists as soon as the detector is complete.
                    var assay = new Assay()
                    {
                        Detector = detector,
                        Name = assayItem.Name,
                        Dye = dye,
                        TubeName = assayItem.TubeName,
                        ReferenceCt = assayItem.ReferenceCt,
                        ReferenceConcentration = assayItem.ReferenceConcentration,
                        PrintReferenceValue = assayItem.PrintReferenceValue,
                        QualityTemp = assayItem.QualityTemp,
                        PositiveTemp = assayItem.PositiveTemp,
                    };
                    // A null judgement keeps the value a new Assay starts with.
                    if (assayItem.Judgement != null)
                    {
                        assay.Judgement = ParseEnum<NegativeJudgementTargets>(assayItem.Judgement);
                    }
                    assay.RenderSetting.BackColor = Color.FromArgb(assayItem.Color);
                    detector.Assays.Add(assay);
                }
                // Detectors must all be added before the wells are read, because tasks find their
                // detector by name in this collection.
                exper.Detector_Collection.Add(detector);
            }

            foreach (var item in data.Samples ?? new List<JsonModel.Sample>())
            {
                var sample = new Sample(item.SampleId);
                sample.RenderSetting.BackColor = Color.FromArgb(item.Color);
                foreach (var value in item.Values ?? new Dictionary<string, string>())
                {
                    sample.Set(value.Key, value.Value);
                }
                exper.Sample_Collection.Add(sample);
            }

            foreach (var item in data.Wells ?? new List<JsonModel.Well>())
            {
                // item.Index is used directly as a position in Plate.Wells, so it must lie within
                // the plate's well count.
                var well = exper.Plate.Wells[item.Index];
                well.SampleId = item.SampleId;
                foreach (var taskItem in item.Tasks ?? new List<JsonModel.DetectorTask>())
                {
                    // First throws InvalidOperationException when no detector has the name. If two
                    // detectors share a name, the first one added is used.
                    var detector = exper.Detector_Collection.First(x => x.Name == taskItem.DetectorName);
                    var task = new DetectorTask();
                    foreach (var assayTaskItem in taskItem.AssayTasks ?? new List<JsonModel.AssayTask>())
                    {
                        // AssayIndex is a position in the detector's Assays, the same position the
                        // outward conversion wrote with IndexOf.
                        var assayTask = task.AddAssayTask(detector.Assays[assayTaskItem.AssayIndex], ParseEnum<AssayTaskType>(assayTaskItem.TaskType));
                        assayTask.KnownConcentration = assayTaskItem.KnownConcentration;
                    }
                    well.Tasks.Add(task);
                }
            }
            return exper;
        }

        private static void Convert(JsonModel.RunProgram data, RunProgram program)
        {
            program.RunMode = data.RunMode;
            program.IsCoverEnabled = data.IsCoverEnabled;
            program.CoverTemp = data.CoverTemp;
            program.TubeVolume = data.TubeVolume;
            // Existing stages are cleared first so the program ends with exactly the tablet's
            // stages.
            program.Stages.Clear();
            foreach (var stageItem in data.Stages ?? new List<JsonModel.RunStage>())
            {
                // Each stage type name must parse to a declared RunStageType, or the whole
                // conversion fails.
                var stage = new RunStage(ParseEnum<RunStageType>(stageItem.StageType))
                {
                    CycleCount = stageItem.CycleCount,
                    StepHoldingSeconds = stageItem.StepHoldingSeconds,
                };
                foreach (var stepItem in stageItem.Steps ?? new List<JsonModel.RunStep>())
                {
                    stage.Steps.Add(new RunStep()
                    {
                        TargetTemp = stepItem.TargetTemp,
                        HoldingSeconds = stepItem.HoldingSeconds,
                        RampRate = stepItem.RampRate,
                        IsScan = stepItem.IsScan,
                        IsDissociation = stepItem.IsDissociation,
                        IsContinueScan = stepItem.IsContinueScan,
                        StepTemp = stepItem.StepTemp,
                        ExtionTargetTemp = stepItem.ExtionTargetTemp,
                        ExtionBeginCycle = stepItem.ExtionBeginCycle,
                        GradTemp = stepItem.GradTemp,
                    });
                }
                program.Stages.Add(stage);
            }
        }

        /// <summary>
        /// Parses an enum by name and rejects anything that is not a declared member. Enum.TryParse
        /// also accepts numeric strings, so "7" parses, but IsDefined rejects it unless 7 is a
        /// member. A null name fails TryParse and so also throws.
        /// </summary>
        private static T ParseEnum<T>(string name) where T : struct
        {
            T value;
            if (!Enum.TryParse(name, out value) || !Enum.IsDefined(typeof(T), value))
            {
                throw new InvalidDataException(string.Format("Unknown {0} '{1}'.", typeof(T).Name, name));
            }
            return value;
        }

        #endregion
    }
}
