/*
 * Builds and edits Experiment objects for setup, calibration measurement runs and reporting. New
 * experiments get a default run program, frozen dye list, column setting and first detector. The
 * special measurement experiments then replace that program and those detectors with fixed ones.
 * Before a run, PrepareRunAndValidate ties the experiment to an instrument serial number, loads
 * gain, crosstalk, baseline and proportion data for that serial, and returns blocking errors or
 * collected warnings. Report methods rebuild report items from analysis results, reusing earlier
 * items where they match. Creation helpers pick names and colors by scanning what the experiment
 * already holds but do not add the new object, so callers must add each object before creating the
 * next one to keep names and colors distinct.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.CustomReport201604;

namespace PellaRa.LineGene.Services.ExperimentEditHelpers
{
    public static class ExperimentEditor
    {
        /// <summary>
        /// Shared logger for this static class. The validity checks use it for warnings, and
        /// PrepareRunAndValidate uses it for baseline load failures.
        /// </summary>
        internal static ILogger logger = LogManager.GetCurrentClassLogger();

        #region Methods

        #region  Create Objetc

        /// <summary>
        /// Format with one placeholder for a DateTime. It yields eight date digits, an underscore
        /// and six time digits, for example "yyyyMMdd_HHmmss" filled from DateTime.Now.
        /// </summary>
        public static readonly string ExperimentNameTimeFormat = "{0:yyyyMMdd_HHmmss}";

        /// <summary>
        /// Returns a fresh timestamp name when no old name is given. An old name that already
        /// contains six consecutive digits anywhere comes back unchanged. Any other old name gets
        /// "_" plus the timestamp appended, so "Run" becomes "Run_" followed by the timestamp.
        /// Calling it again on its own output returns the same name.
        /// </summary>
        public static string CreateExperimentName(string oldExperimentName = null)
        {
            if (string.IsNullOrEmpty(oldExperimentName))
            {
                return string.Format(ExperimentNameTimeFormat, DateTime.Now);
            }

            // The pattern is not anchored, so "Sample123456x" or a name holding a seven-digit run
            // also counts as already stamped and is returned as is.
            if (Regex.IsMatch(oldExperimentName, @"\d{6}")) return oldExperimentName;

            return oldExperimentName + "_" + string.Format(ExperimentNameTimeFormat, DateTime.Now);
        }

        /// <summary>
        /// Builds a new experiment of the given type from the application's used dyes, valid
        /// channel count and column setting. It adds the default stages and one detector from
        /// CreateDetector. It throws ApplicationException when an SNP or Relative experiment would
        /// have dyes on fewer than two distinct channels.
        /// </summary>
        public static Experiment CreateExperiment(ExperimentType experType, PlateType plateType)
        {
            // SNP detectors take their two alleles from the first two channel groups (see
            // CreateDetector), so at least two distinct channels must be present. Relative
            // experiments are held to the same minimum.
            if ((experType == ExperimentType.SNP || experType == ExperimentType.Relative)
                 && DyeHelper.UsedDyes.GroupBy(x => x.Channel).Count() < 2
                )
            {
                throw new ApplicationException("Cannot create experiment because of no dye.");
            }

            var exper = new Experiment(experType, AppHelper.Config.GetValidChannelCount(), plateType);

            exper.Experiment_Property.Name = CreateExperimentName();
            exper.Experiment_Property.LangName = I18nHelper.GetCurrentLangName();
            exper.Experiment_Property.Properties.Set("SoftVersion", AppHelper.SoftVersion);

            if (!AppHelper.IsMedical)
            {
                exper.Experiment_Property.Properties.Set("isProfessionalVersion", "true");
            }
            else
            {
                //医用版固定试样池为临床
                exper.Run_Program.RunMode = 1;
            }

            exper.Experiment_Property.Purpose = ExperimentPurpose.Normal;

            // Stage order is Final, then Quantification, then Melt for melt experiments only. Each
            // stage gets its default steps from CreateRunStage.
            exper.Run_Program.Stages.Add(CreateRunStage(exper, RunStageType.Final));
            exper.Run_Program.Stages.Add(CreateRunStage(exper, RunStageType.Quantification));
            if (experType == ExperimentType.Melt)
            {
                exper.Run_Program.Stages.Add(CreateRunStage(exper, RunStageType.Melt));
            }

            // The dyes must be in Dye_Collection before CreateDetector runs at the end, because
            // detector and assay creation read Dye_Collection[0] and its channel groups.
            exper.Dye_Collection.Add(DyeHelper.UsedDyes);
            exper.Dye_Collection.Freeze();

            exper.ColumnSetting = ColumnHelper.ColumnSetting;
            exper.Detector_Collection.Add(CreateDetector(exper));

            return exper;
        }

        /// <summary>
        /// Extension that builds a detector for the experiment's type without adding it to
        /// Detector_Collection. Relative and Melt get a named detector with one assay from
        /// CreateDetectorNew. Absolute gets one assay on the first dye, or a null dye when there
        /// are none. SNP gets two assays in the same tube, one per allele.
        /// </summary>
        public static Detector CreateDetector(this Experiment exper)
        {
            Detector detector;
            if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative
                || exper.Experiment_Property.ExperimentType == ExperimentType.Melt)
            {
                detector = exper.CreateDetectorNew();
            }
            else
            {
                detector = exper.CreateDetectorWithoutAssay();
            }

            if (exper.Experiment_Property.ExperimentType == ExperimentType.Absolute)
            {
                detector.Assays.Add(exper.CreateAssayWithDye((exper.Dye_Collection.Count > 0) ? exper.Dye_Collection[0] : null));
            }
            else if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
            {
                // GroupBy keeps the order in which channels first appear in Dye_Collection, so
                // "first" and "second" mean the channels of the earliest-listed dyes, not the
                // lowest channel numbers. Skip(1).First() throws when only one channel is present.
                var dyeGroup = exper.Dye_Collection.GroupBy(x => x.Channel);
                // Colors of assays already in the experiment. The detector being built is not in
                // Detector_Collection yet, so the first allele's color is appended below; this
                // gives the second allele a different color.
                var usedColors = exper.Detector_Collection.SelectMany(x => x.Assays.Select(y => y.RenderSetting.BackColor)).ToList();
                Assay assayItem;

                assayItem = new Assay()
                {
                    Dye = dyeGroup.First().First(),
                    TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + 1,
                    Name = I18nHelper.GetMessage("SetupView.Target.Allele1")
                };
                assayItem.RenderSetting.BackColor = GetNewColor(ColorTables.AssayColors, usedColors);
                detector.Assays.Add(assayItem);
                usedColors.Add(assayItem.RenderSetting.BackColor);

                assayItem = new Assay()
                {
                    Dye = dyeGroup.Skip(1).First().First(),
                    TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + 1,
                    Name = I18nHelper.GetMessage("SetupView.Target.Allele2")
                };
                assayItem.RenderSetting.BackColor = GetNewColor(ColorTables.AssayColors, usedColors);
                detector.Assays.Add(assayItem);
                // Both alleles share tube name "TubeName" + 1, which matches IsSameTube.
                detector.IsSameTube = true;
            }

            return detector;
        }

        /// <summary>
        /// Detector with no assays and the first unused default name. The loop tries i = 1, 2, 3
        /// and so on until the localized name formatted with i is not taken. With detectors already
        /// named for 1 and 2, the result is named for 3.
        /// </summary>
        public static Detector CreateDetectorWithoutAssay(this Experiment exper)
        {
            Detector detector = new Detector();
            int i = 0;
            detector.TubeArrangement = "Horizontal";
            while (++i > 0)
            {
                detector.Name = I18nHelper.GetMessage("CreateDetector.DefaultNameA", i);
                if (!exper.Detector_Collection.Any(x => x.Name == detector.Name)) break;
            }

            return detector;
        }
        /// <summary>
        /// Like CreateDetectorWithoutAssay but names the detector by appending i to the "Object"
        /// message. For Relative and Melt it also adds one assay on the first dye, renamed to match
        /// the detector. Other types return the detector with no assays.
        /// </summary>
        public static Detector CreateDetectorNew(this Experiment exper)
        {
            Detector detector = new Detector();
            int i = 0;
            detector.TubeArrangement = "Horizontal";
            while (++i > 0)
            {
                detector.Name = I18nHelper.GetMessage("SetupView.Target.Object") + i;
                if (!exper.Detector_Collection.Any(x => x.Name == detector.Name)) break;
            }
            if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
            {
                detector.Assays.Add(exper.CreateAssayWithDye((exper.Dye_Collection.Count > 0) ? exper.Dye_Collection[0] : null));
                detector.Assays[0].Name = detector.Name;
            }
            else if (exper.Experiment_Property.ExperimentType == ExperimentType.Melt)
            {
                detector.Assays.Add(exper.CreateAssayWithDye((exper.Dye_Collection.Count > 0) ? exper.Dye_Collection[0] : null));
                detector.Assays[0].Name = detector.Name;
            }

            return detector;
        }

        /// <summary>
        /// Dispatches on isSNP. The non-SNP path ignores tubeName and alleleNumber, uses the first
        /// dye, and lets the two-argument overload choose its own object and tube names.
        /// </summary>
        public static Assay CreateAssayWithTube(this Experiment exper, Detector detector, string tubeName, bool isSNP, int alleleNumber)
        {
            if (isSNP)
                return CreateAssayWithTubeSnp(exper, detector, tubeName, alleleNumber);
            else
                return exper.CreateAssayWithTube(detector, exper.Dye_Collection.Count > 0 ? exper.Dye_Collection[0] : null);
        }
        /// <summary>
        /// Builds one SNP allele assay for an existing detector in the given tube. It uses the
        /// lowest unused "Allele" + j name within that detector. alleleNumber 1 takes the first
        /// channel group's first dye and 2 takes the second group's. Any other value returns the
        /// blank Assay created below with only a color assigned.
        /// </summary>
        private static Assay CreateAssayWithTubeSnp(Experiment exper, Detector detector, string tubeName, int alleleNumber)
        {
            var dyeGroup = exper.Dye_Collection.GroupBy(x => x.Channel);
            var usedColors = exper.Detector_Collection.SelectMany(x => x.Assays.Select(y => y.RenderSetting.BackColor)).ToList();
            Assay assayItem = new Assay();

            int j = 0;
            string alleleName = I18nHelper.GetMessage("SetupView.Target.Allele");
            // Scans j = 1, 2, … against this detector's assay names only. With "Allele1" present,
            // the name becomes "Allele2" whichever allele number is requested.
            while (++j > 0)
            {
                alleleName = I18nHelper.GetMessage("SetupView.Target.Allele") + j;
                if (!detector.Assays.Any(x => x.Name == alleleName)) break;
            }
            if (alleleNumber == 1)
                assayItem = new Assay()
                {
                    Dye = dyeGroup.First().First(),
                    TubeName = tubeName,
                    Name = alleleName
                };
            if (alleleNumber == 2)
                assayItem = new Assay()
                {
                    Dye = dyeGroup.Skip(1).First().First(),
                    TubeName = tubeName,
                    Name = alleleName
                };
            // The color is chosen against every assay in the experiment. The new assay is not
            // added, so the caller must add it before creating another for the colors to differ.
            assayItem.RenderSetting.BackColor = GetNewColor(ColorTables.AssayColors, usedColors);

            return assayItem;
        }

        /// <summary>
        /// Creates an assay in the named tube on the first dye whose channel is not yet used by
        /// that tube. It throws ApplicationException with a localized message when no channel is
        /// free. Names and color come from CreateAssayWithDyeAndTubeName.
        /// </summary>
        public static Assay CreateAssaybyTubeName(this Experiment exper, Detector detector, string tubeName, bool isSNP)
        {
            var tubeAssays = detector.Assays.Where(x => x.TubeName == tubeName).ToList();
            // Only assays of this detector in this tube count. The same channel may already be
            // used in another tube.
            byte[] usedChannels = tubeAssays.Select(x => x.Dye.Channel).Distinct().ToArray();

            // When the passive reference dye is named "ROX", channel 3 is also treated as taken.
            // For example, a tube using channels 1 and 2 excludes {1, 2, 3}, so the first listed
            // dye on channel 4 or higher is picked.
            if ("ROX".Equals(exper.Experiment_Property.PassiveReferenceDyeName))
            {
                // Copies the used channels into an array one slot longer and puts channel 3 in the
                // last slot.
                byte[] usedAndReferenceChannels = new byte[usedChannels.Length + 1];
                int i = 0;
                foreach (var usedChannel in usedChannels)
                {
                    usedAndReferenceChannels[i++] = usedChannel;
                }
                usedAndReferenceChannels[usedChannels.Length] = 3;

                var dye = exper.Dye_Collection.Where(x => Array.IndexOf(usedAndReferenceChannels, x.Channel) < 0).FirstOrDefault();
                if (dye == null)
                {
                    throw new ApplicationException(I18nHelper.GetMessage("CannotCreateAssayBecauseOfNoAvaliableChannel"));
                }

                return exper.CreateAssayWithDyeAndTubeName(detector, dye, tubeName, isSNP);
            }

            {
                // Without that reference dye, only the channels the tube already uses are
                // excluded.
                var dye = exper.Dye_Collection.Where(x => Array.IndexOf(usedChannels, x.Channel) < 0).FirstOrDefault();
                if (dye == null)
                {
                    throw new ApplicationException(I18nHelper.GetMessage("CannotCreateAssayBecauseOfNoAvaliableChannel"));
                }

                return exper.CreateAssayWithDyeAndTubeName(detector, dye, tubeName, isSNP);
            }
        }

        /// <summary>
        /// Picks the first dye whose channel no assay of the detector uses, across all its tubes,
        /// and throws when none is left. CreateAssayWithDye always names the result Object1 in tube
        /// 1, without checking the detector's existing names.
        /// </summary>
        public static Assay CreateAssay(this Experiment exper, Detector detector)
        {
            byte[] usedChannels = detector.Assays.Select(x => x.Dye.Channel).Distinct().ToArray();

            var dye = exper.Dye_Collection.Where(x => Array.IndexOf(usedChannels, x.Channel) < 0).FirstOrDefault();
            if (dye == null)
            {
                throw new ApplicationException(I18nHelper.GetMessage("CannotCreateAssayBecauseOfNoAvaliableChannel"));
            }

            return exper.CreateAssayWithDye(dye);
        }

        /// <summary>
        /// Assay for the given dye, which may be null. It takes the lowest unused "Object" + i name
        /// and the lowest unused "TubeName" + j tube within the detector. A detector holding
        /// Object1 in tube 1 yields Object2 in tube 2, so each call puts the new assay in its own
        /// tube.
        /// </summary>
        public static Assay CreateAssayWithTube(this Experiment exper, Detector detector, Dye dye)
        {
            var item = new Assay() { Dye = dye };

            int i = 0;
            while (++i > 0)
            {
                item.Name = I18nHelper.GetMessage("SetupView.Target.Object") + i;
                if (!detector.Assays.Any(x => x.Name == item.Name)) break;
            }

            int j = 0;
            while (++j > 0)
            {
                item.TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + j;
                if (!detector.Assays.Any(x => x.TubeName == item.TubeName)) break;
            }

            // The color is chosen against all assays in the experiment, not only this detector,
            // using the least-used rule in GetNewColor.
            var usedColors = exper.Detector_Collection.SelectMany(x => x.Assays.Select(y => y.RenderSetting.BackColor)).ToArray();
            item.RenderSetting.BackColor = GetNewColor(ColorTables.AssayColors, usedColors);

            return item;
        }

        /// <summary>
        /// Assay on a given dye and tube, named with the lowest unused "Object" + i in the
        /// detector. isSNP does not change the name produced. The color follows the same
        /// experiment-wide rule as the other creators.
        /// </summary>
        public static Assay CreateAssayWithDyeAndTubeName(this Experiment exper, Detector detector, Dye dye, string tubeName, bool isSNP)
        {
            Assay assayItem = new Assay() { Dye = dye };

            string objectName = I18nHelper.GetMessage("SetupView.Target.Object") + 1;
            // The names are taken once before the loop. The loop only reads them and the new assay
            // is not added here, so the snapshot stays accurate.
            List<string> assayNames = detector.Assays.Select(x => x.Name).ToList();
            int i = 0;
            while (++i > 0)
            {
                if (isSNP)
                    objectName = I18nHelper.GetMessage("SetupView.Target.Object") + i;
                else
                    objectName = I18nHelper.GetMessage("SetupView.Target.Object") + i;
                if (!assayNames.Contains(objectName))
                    break;
            }

            assayItem.TubeName = tubeName;
            assayItem.Name = objectName;

            var usedColors = exper.Detector_Collection.SelectMany(x => x.Assays.Select(y => y.RenderSetting.BackColor)).ToArray();
            assayItem.RenderSetting.BackColor = GetNewColor(ColorTables.AssayColors, usedColors);

            return assayItem;
        }

        /// <summary>
        /// Assay always named Object1 in tube 1, whatever the detector or experiment already holds.
        /// Callers that need other names overwrite them, as CreateDetectorNew and the private
        /// CreateDetector do.
        /// </summary>
        public static Assay CreateAssayWithDye(this Experiment exper, Dye dye)
        {
            var item = new Assay() { Dye = dye };
            item.TubeName = I18nHelper.GetMessage("SetupView.Target.TubeName") + 1;
            item.Name = I18nHelper.GetMessage("SetupView.Target.Object") + 1;

            var usedColors = exper.Detector_Collection.SelectMany(x => x.Assays.Select(y => y.RenderSetting.BackColor)).ToArray();
            item.RenderSetting.BackColor = GetNewColor(ColorTables.AssayColors, usedColors);

            return item;
        }

        /// <summary>
        /// Creates a sample, not added to Sample_Collection, from a column-name to value map. The
        /// SampleId key is required; without it ArgumentException is thrown. Only keys that match a
        /// column in the experiment's ColumnSetting are copied; other keys are ignored. The color
        /// is the least-used sample color among existing samples.
        /// </summary>
        public static Sample CreateSample(this Experiment exper, Dictionary<string, string> properties)
        {
            if (!properties.ContainsKey(KnownColumns.SampleId))
            {
                throw new ArgumentException(string.Format("Column '{0}' not found.", KnownColumns.SampleId));
            }

            Sample item = new Sample(properties[KnownColumns.SampleId]);
            foreach (var x in exper.ColumnSetting.Columns)
            {
                // SampleId was already passed to the constructor, so the loop skips it instead of
                // setting it a second time.
                if (properties.ContainsKey(x.Name) && x.Name != KnownColumns.SampleId)
                    item.Set(x.Name, properties[x.Name]);
            }

            var usedColors = exper.Sample_Collection.Select(x => x.RenderSetting.BackColor).ToArray();
            item.RenderSetting.BackColor = GetNewColor(ColorTables.SampleColors, usedColors);

            return item;
        }

        /// <summary>
        /// Convenience overload. For every sample column typed Number or DateTime, it fills the
        /// column's string form of the current time, then delegates to the dictionary overload.
        /// </summary>
        public static Sample CreateSample(this Experiment exper, string sampleId)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { KnownColumns.SampleId, sampleId }
            };

            foreach (var x in exper.ColumnSetting.GetSampleColumns().Where(x => x.DataType == ColumnDataType.Number || x.DataType == ColumnDataType.DateTime))
            {
                properties.Add(x.Name, x.AsString(DateTime.Now));
            }

            return exper.CreateSample(properties);
        }

        /// <summary>
        /// Picks the least-used color in the table, and among equals the earliest one. Each color
        /// maps to (use count &lt;&lt; 16) + its table index, so the minimum is the lowest count
        /// and then the lowest index; &amp; 0xffff recovers the index. With table [A, B, C] and
        /// used [A, B], the keys are 65536, 65537 and 2, so C is chosen. With used [A, B, C, A], B
        /// (65537) wins. This holds while the table has fewer than 65536 entries, and an empty
        /// table makes Min throw.
        /// </summary>
        private static Color GetNewColor(Color[] avilableColors, IEnumerable<Color> usedColors)
        {
            int index = 0;
            // index is captured by the lambda and increments once per table entry, because ToArray
            // enumerates the projection exactly once in table order.
            int[] positions = avilableColors.Select(x =>
            {
                return
                  (usedColors.Where(y => x == y).Count() << 16)
                  + (index++);
            })
            .ToArray();

            return avilableColors[positions.Min() & 0xffff];
        }

        /// <summary>
        /// Creates a stage of the given type with its default steps, each tied to the stage through
        /// the RunStep(stage) constructor. Stage types not listed here come back with no steps.
        /// </summary>
        public static RunStage CreateRunStage(this Experiment exper, RunStageType stageType)
        {
            RunStage stage = new RunStage(stageType);
            if (stageType == RunStageType.Final)
            {
                stage.Steps.Add(new RunStep(stage) { TargetTemp = 95, RampRate = 6, HoldingSeconds = 20 });
            }
            else if (stageType == RunStageType.Quantification)
            {
                // Quantification defaults to 40 cycles of two steps; only the 60-degree step
                // scans.
                stage.CycleCount = 40;
                stage.Steps.Add(new RunStep(stage) { TargetTemp = 95, RampRate = 6, HoldingSeconds = 15 });
                stage.Steps.Add(new RunStep(stage) { TargetTemp = 60, RampRate = 6, HoldingSeconds = 20, IsScan = true });
            }
            else if (stageType == RunStageType.Melt)
            {
                stage.Steps.Add(new RunStep(stage) { TargetTemp = 95, RampRate = 6, HoldingSeconds = 15 });
                stage.Steps.Add(new RunStep(stage) { TargetTemp = 60, RampRate = 6, HoldingSeconds = 60, });
                // The final melt step is the dissociation step: it ramps at 0.2 to 95 and scans in
                // 0.3 increments, with discrete rather than continuous scanning.
                // StepHoldingSeconds on the stage is set to 20.
                stage.Steps.Add(new RunStep(stage) { TargetTemp = 95, RampRate = 0.2, HoldingSeconds = 15, IsDissociation = true, IsScan = true, StepTemp = 0.3, IsContinueScan = false });
                stage.StepHoldingSeconds = 20;
            }
            else if (stageType == RunStageType.End)
            {
                // The end hold uses int.MaxValue seconds as its holding time.
                stage.Steps.Add(new RunStep(stage) { TargetTemp = 8, RampRate = 6, HoldingSeconds = int.MaxValue });
            }

            return stage;
        }

        /// <summary>
        /// Copies only target temperature, holding time and ramp rate from the given step. Scan,
        /// dissociation and step-temperature settings stay at RunStep defaults, and no parent stage
        /// is passed.
        /// </summary>
        public static RunStep CreateRunStep(this Experiment exper, RunStep currentStep)
        {
            var step = new RunStep();
            step.TargetTemp = currentStep.TargetTemp;
            step.HoldingSeconds = currentStep.HoldingSeconds;
            step.RampRate = currentStep.RampRate;

            return step;
        }

        /// <summary>
        /// Options for the passive reference dye; an empty string is always the first entry.
        /// Non-normal experiments get an empty array. While running or after results exist, only
        /// the current choice is offered besides empty, so the reference cannot be switched.
        /// Otherwise every dye name in the experiment is offered.
        /// </summary>
        public static string[] GetAvailablePassiveReferenceDyes(this Experiment exper)
        {
            List<string> list = new List<string>();
            if (ExperimentPurpose.IsNormalExperiment(exper))
            {
                if (exper.RunState == RunStatus.Running || exper.HasResult())
                {
                    list.Add(string.Empty);
                    if (!string.IsNullOrEmpty(exper.Experiment_Property.PassiveReferenceDyeName))
                    {
                        list.Add(exper.Experiment_Property.PassiveReferenceDyeName);
                    }
                }
                else
                {
                    list.Add(string.Empty);
                    list.AddRange(exper.Dye_Collection.Select(x => x.Name));
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Task types offered per experiment type. Absolute and Relative share one list, and Melt
        /// and SNP share another that adds the property types. Any other type gets an empty array.
        /// </summary>
        public static AssayTaskType[] GetAvailableTaskTypes(this Experiment exper)
        {
            List<AssayTaskType> list = new List<AssayTaskType>();
            if (exper.Experiment_Property.ExperimentType == ExperimentType.Absolute)
            {
                list.Add(AssayTaskType.Unknown);
                list.Add(AssayTaskType.Positive);
                list.Add(AssayTaskType.Negative);
                list.Add(AssayTaskType.Standard);
                list.Add(AssayTaskType.Skip);
                list.Add(AssayTaskType.SampleCopy);
            }
            else if (exper.Experiment_Property.ExperimentType == ExperimentType.Melt)
            {
                list.Add(AssayTaskType.Unknown);
                list.Add(AssayTaskType.Negative);
                list.Add(AssayTaskType.Standard);
                list.Add(AssayTaskType.NegativeProperty);
                list.Add(AssayTaskType.PositiveProperty);
                list.Add(AssayTaskType.SampleProperty);
                list.Add(AssayTaskType.Skip);
                list.Add(AssayTaskType.SampleCopy);
            }
            else if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
            {
                list.Add(AssayTaskType.Unknown);
                list.Add(AssayTaskType.Negative);
                list.Add(AssayTaskType.Standard);
                list.Add(AssayTaskType.NegativeProperty);
                list.Add(AssayTaskType.PositiveProperty);
                list.Add(AssayTaskType.SampleProperty);
                list.Add(AssayTaskType.Skip);
                list.Add(AssayTaskType.SampleCopy);
            }
            else if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
            {
                list.Add(AssayTaskType.Unknown);
                list.Add(AssayTaskType.Positive);
                list.Add(AssayTaskType.Negative);
                list.Add(AssayTaskType.Standard);
                list.Add(AssayTaskType.Skip);
                list.Add(AssayTaskType.SampleCopy);
            }
            return list.ToArray();
        }

        public static bool CanUseAutoGain(this Experiment exper)
        {
            return ExperimentPurpose.IsNormalExperiment(exper)
                || ExperimentPurpose.IsCrosstalkCorrectionParameterMeasurement(exper);
        }

        /// <summary>
        /// Reassigns assay colors in table order, detector by detector and assay by assay, wrapping
        /// around the table. This drops the least-used rule and can repeat colors once the table is
        /// exhausted.
        /// </summary>
        public static void ResetAssayRenderSetting(this Experiment exper)
        {
            ResetRenderSettingBackColor(
                exper.Detector_Collection.SelectMany(x => x.Assays).Select(x => x.RenderSetting).ToArray(),
                ColorTables.AssayColors);
        }

        public static void ResetSampleRenderSetting(this Experiment exper)
        {
            ResetRenderSettingBackColor(
                exper.Sample_Collection.Select(x => x.RenderSetting).ToArray(),
                ColorTables.SampleColors);
        }

        #endregion  Create Objetc

        /// <summary>
        /// Detector with a single assay on the given dye, both named detectorName, for the
        /// calibration experiments. The assay color is picked against Detector_Collection at call
        /// time, so callers add each detector before building the next.
        /// </summary>
        private static Detector CreateDetector(Experiment exper, string detectorName, Dye dye)
        {
            var detector = new Detector() { Name = detectorName };
            var assay = exper.CreateAssayWithDye(dye);
            assay.Name = detectorName;
            detector.Assays.Add(assay);
            return detector;
        }
        /// <summary>
        /// Assigns colors round robin. With a table of three colors and five settings, the indexes
        /// used are 0, 1, 2, 0, 1.
        /// </summary>
        private static void ResetRenderSettingBackColor(IEnumerable<RenderSetting> renderSettings, Color[] colors)
        {
            int i = 0;
            foreach (var item in renderSettings)
            {
                item.BackColor = colors[i];
                i = (i + 1) % colors.Length;
            }
        }

        #region CreatePlate

        /// <summary>
        /// Relative experiment repurposed for proportion measurement. The program becomes one
        /// 40-cycle stage of a single scanning step at 30. It has one detector "F&lt;n&gt;" per
        /// channel n that has a dye, and well i gets an Unknown task for detector i's first assay.
        /// Gain type is Default, so PrepareRunAndValidate fills the gains from reference data.
        /// </summary>
        public static Experiment CreateProportionMeasurementExperiment(PlateType plateType)
        {
            // CreateExperiment's default stages and detector are built first and then cleared
            // below. Only its dyes, properties and plate carry over.
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Relative, plateType);
            exper.Experiment_Property.Name = I18nHelper.GetMessage("ProportionMeasurement.Experiment.Name") + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            exper.Experiment_Property.Comment = I18nHelper.GetMessage("ProportionMeasurement.Experiment.Comment");
            exper.Experiment_Property.Purpose = ExperimentPurpose.ProportionMeasurement;

            var stage = new RunStage(RunStageType.Quantification) { CycleCount = 40 };
            stage.Steps.Add(new RunStep() { TargetTemp = 30, HoldingSeconds = 5, RampRate = 4, IsScan = true });
            exper.Run_Program.Stages.Clear();
            exper.Run_Program.Stages.Add(stage);

            exper.Detector_Collection.Clear();
            for (int iChannel = 0; iChannel < exper.GetValidChannelCount(); iChannel++)
            {
                // Channels are 1-based on dyes, hence iChannel + 1. A channel with no dye gets no
                // detector.
                var dye = exper.Dye_Collection.Where(x => x.Channel == iChannel + 1).FirstOrDefault();
                if (dye != null)
                {
                    var detector = CreateDetector(exper, $"F{iChannel + 1}", dye);
                    exper.Detector_Collection.Add(detector);
                }
            }

            // This assumes one detector per valid channel. If a channel has no dye, fewer
            // detectors exist and Detector_Collection[i] throws.
            for (int i = 0; i < exper.GetValidChannelCount(); i++)
            {
                var detectorTask = new DetectorTask();
                detectorTask.AddAssayTask(exper.Detector_Collection[i].Assays[0], AssayTaskType.Unknown);

                exper.Plate.Wells[i].Tasks.Add(detectorTask);
            }

            exper.Calibration.Gain.GainType = GainType.Default;

            return exper;
        }

        /// <summary>
        /// Ties the experiment to the instrument and checks it before a run. Blocking problems
        /// return a PrepareRunResult holding one localized message; otherwise the result is success
        /// with any warnings, or null when there are none. It mutates the experiment throughout:
        /// RunInfo, ScanMethod, GainSetting, calibration data, auto-gain arrays and gains. The
        /// RunInfo fields are set before the early returns, so they change even when validation
        /// fails.
        /// </summary>
        public static PrepareRunResult PrepareRunAndValidate(this Experiment exper, IInstrument instrument)
        {
            string serialNo = instrument.SerialNo;
            if (string.IsNullOrEmpty(serialNo))
            {
                // An instrument without a serial number is rejected, because the serial selects
                // every calibration file loaded below.
                throw new ArgumentNullException("serialNo");
            }
            List<string> warningMsgs = new List<string>();

            exper.RunInfo.SerialNo = serialNo;
            exper.RunInfo.InstrumentVersion = instrument.InstFeature.Version;
            if (exper.Detector_Collection.Count == 0)
            {
                return new PrepareRunResult(I18nHelper.GetMessage("Setup.PleaseSetDetector"));
            }
            if (!exper.Plate.Wells.Any(x => x.Tasks.Count > 0))
            {
                return new PrepareRunResult(I18nHelper.GetMessage("Setup.PleaseSetPlate"));
            }

            // The scan method comes from the user configuration on every call. When not every row
            // is scanned, one warning is added if any non-scanned row has tasks; the loop breaks
            // after the first such row so the message is not repeated.
            exper.ScanMethod = ScanMethodHelper.Parse(AppHelper.UserConfig.ScanMethod);
            if (!exper.ScanMethod.IsScanAll)
            {
                for (int i = 0; i < exper.Plate.PlateType.RowCount; i++)
                {
                    if (!exper.ScanMethod.IsScanLine(i))
                    {
                        if (exper.Plate.GetRowWells(i).Any(x => x.Tasks.Count > 0))
                        {
                            warningMsgs.Add(I18nHelper.GetMessage("Setup.HasAssayInNotScanRow"));
                            break;
                        }
                    }
                }
            }

            // Loads "<config dir>/<serial>/basegain.ini" into the static GainSettingConfig, then
            // copies each value into a new GainSetting owned by the experiment. The order matters:
            // SetGainConfig must run before the copies.
            string basegainConfigFile = Path.Combine(Path.Combine(AppHelper.Config.GetConfigDir(), exper.RunInfo.SerialNo), "basegain.ini");
            GainSettingConfig.SetGainConfig(basegainConfigFile);
            GainSetting gainSetting = new GainSetting();
            gainSetting.GainZoom = GainSettingConfig.GainZoom;
            gainSetting.CrosstalkFlag = GainSettingConfig.CrosstalkFlag;
            gainSetting.AddGainValuePer3Cycle = GainSettingConfig.AddGainValuePer3Cycle;
            gainSetting.CrosstalkStartCycleGain = GainSettingConfig.CrosstalkStartCycleGain;
            gainSetting.BaselineStartCycleGain = GainSettingConfig.BaselineStartCycleGain;
            gainSetting.MaxGainNum = GainSettingConfig.MaxGainNum;
            gainSetting.PMTVoltageGain1 = GainSettingConfig.PMTVoltageGain1;
            gainSetting.PMTVoltageGain2 = GainSettingConfig.PMTVoltageGain2;
            gainSetting.PMTVoltageGain3 = GainSettingConfig.PMTVoltageGain3;
            gainSetting.PMTVoltageGain4 = GainSettingConfig.PMTVoltageGain4;
            gainSetting.PMTVoltageGain5 = GainSettingConfig.PMTVoltageGain5;
            gainSetting.PMTVoltageGain6 = GainSettingConfig.PMTVoltageGain6;
            gainSetting.PMTVoltageGain7 = GainSettingConfig.PMTVoltageGain7;
            gainSetting.PMTVoltageGain8 = GainSettingConfig.PMTVoltageGain8;
            exper.GainSetting = gainSetting;

            // For crosstalk gain measurement, the cycle count is three per gain step, so
            // MaxGainNum 10 gives 30 cycles. A mismatch with RunInfo.Program's first stage only
            // raises a warning. The count is clamped to AppConsts.MaxCycleCount and written to
            // both program copies. Stage 0 must exist.
            if (exper.Experiment_Property.Purpose == ExperimentPurpose.CrosstalkGainParameterMeasurement)
            {
                // 串扰增益参数测量
                int cycleCount = exper.GainSetting.MaxGainNum * 3;
                if (cycleCount != exper.RunInfo.Program.Stages[0].CycleCount)
                {
                    warningMsgs.Add(I18nHelper.GetMessage("Setup.CrosstalkGainCycleCountIsChanged"));
                }

                if (cycleCount > AppConsts.MaxCycleCount)
                {
                    warningMsgs.Add(I18nHelper.GetMessage("Setup.CycleCountOutOfRange"));
                    cycleCount = AppConsts.MaxCycleCount;
                }

                exper.RunInfo.Program.Stages[0].CycleCount = cycleCount;
                exper.Run_Program.Stages[0].CycleCount = cycleCount;
            }
            // Baseline measurement uses the same three-cycles-per-gain rule, clamp and dual write
            // as above.
            if (ExperimentPurpose.IsBaselineMeasurement(exper))
            {
                // 串扰外背景测量
                int cycleCount = exper.GainSetting.MaxGainNum * 3;
                if (cycleCount != exper.RunInfo.Program.Stages[0].CycleCount)
                {
                    warningMsgs.Add(I18nHelper.GetMessage("Setup.BaselineCycleCountIsChanged"));
                }

                if (cycleCount > AppConsts.MaxCycleCount)
                {
                    warningMsgs.Add(I18nHelper.GetMessage("Setup.CycleCountOutOfRange"));
                    cycleCount = AppConsts.MaxCycleCount;
                }
                // On instrument version 4 the count is forced to 5 after the warning and clamp, so
                // the mismatch warning reflects the computed count rather than 5.
                if (AppConsts.InstrumentVersion == 4 || PcrInstrument.Current.InstFeature.Version.ToString() == "4")
                {
                    cycleCount = 5;
                }
                exper.RunInfo.Program.Stages[0].CycleCount = cycleCount;
                exper.Run_Program.Stages[0].CycleCount = cycleCount;
            }

            var crosstalkFile = AppHelper.ConfigFile.GetCrosstalkFile(serialNo);
            // Crosstalk calibration is loaded only when the serial's file exists; otherwise the
            // existing Calibration.Crosstalk is left as it was.
            if (crosstalkFile.Exists())
            {
                exper.Calibration.Crosstalk = crosstalkFile.Load().Model;
            }

            // A baseline measurement does not load a baseline. For other runs, a missing file adds
            // no warning. A file that fails to load is logged and warned as no data. A baseline
            // with fewer channels than the experiment or a different well count is warned as
            // invalid and not applied.
            if (!ExperimentPurpose.IsBaselineMeasurement(exper))
            {
                var baselineFile = AppHelper.ConfigFile.GetBaselineFile(serialNo);
                if (baselineFile.Exists())
                {
                    CaliBackground baseline = null;
                    try
                    {
                        baseline = baselineFile.Load().GetModel(serialNo);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }

                    if (baseline == null)
                    {
                        warningMsgs.Add(I18nHelper.GetMessage("Setup.NoBaselineData"));
                    }
                    else if (baseline.ChannelCount < exper.GetValidChannelCount() || baseline.WellCount != exper.GetWellCount())
                    {
                        warningMsgs.Add(I18nHelper.GetMessage("Setup.InvalidBaseline"));
                    }
                    else
                    {
                        exper.Baseline = baseline;
                    }
                }
            }

            // The fluorescence proportion calibration is applied only to normal experiments.
            if (ExperimentPurpose.IsNormalExperiment(exper))
            {
                var flrProportionFile = AppHelper.ConfigFile.GetFlrProportionFile(serialNo);
                if (flrProportionFile.Exists())
                {
                    exper.Calibration.FlrProportion = flrProportionFile.Load().GetModel(serialNo);
                }
            }

            // The defaults are reset to eight channels at 1000 on every call. Existing target
            // intensities and well indexes are kept; only null ones are filled, the targets as a
            // copy of the defaults and the wells with -1 for each of eight channels.
            exper.AutoGainDefaultTargetIntensities = new double[] { 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000 };
            if (exper.AutoGainTargetIntensities == null)
            {
                exper.AutoGainTargetIntensities = exper.AutoGainDefaultTargetIntensities.ToArray();
            }
            if (exper.AutoGainWellIndexes == null)
            {
                exper.AutoGainWellIndexes = new short[] { -1, -1, -1, -1, -1, -1, -1, -1 };
            }

            // Gains are rebuilt only for GainType.Default. Template gains are tried first when the
            // template asks for them; reference gains for this serial are the fallback, and dyes
            // without a measured reference gain are named in a warning.
            if (exper.Calibration.Gain.GainType == GainType.Default)
            {
                byte[] gains = null;
                if (exper.TemplateSetting != null && exper.TemplateSetting.IsUseTemplateGain)
                {
                    gains = TemplateReferenceGainHelper.GetGain(serialNo, exper.TemplateSetting.TemplateCategory, exper.TemplateSetting.TemplateName);
                }

                if (gains == null)
                {
                    gains = ReferenceGainHelper.GetReferenceGains(exper, serialNo, out var noGainDyeNames);
                    if (noGainDyeNames != null && noGainDyeNames.Count() > 0)
                    {
                        warningMsgs.Add(I18nHelper.GetMessage("Setup.UseDefaultGainReplaceNotMeasuredRefrenceGainOfDyeA", string.Join(",", noGainDyeNames)));
                    }
                }

                // Zero entries become AppConsts.DefaultGain, changing the returned array in place.
                // The list is then padded with DefaultGain up to AppConsts.ChannelCount. For
                // example, [0, 40] with ChannelCount 4 becomes [D, 40, D, D]; null gives all D; a
                // longer array is kept whole.
                var paddedGains = new List<byte>();
                if (gains != null)
                {
                    for (int i = 0; i < gains.Length; i++)
                    {
                        if (gains[i] == 0)
                            gains[i] = AppConsts.DefaultGain;
                    }
                    paddedGains.AddRange(gains);
                }
                while (paddedGains.Count < AppConsts.ChannelCount)
                {
                    paddedGains.Add(AppConsts.DefaultGain);
                }
                exper.Calibration.Gain.Gains = paddedGains.ToArray();
            }

            // Purpose-specific plate checks. The crosstalk result code maps 1 to one dye per well,
            // 2 to no Unknown task, 3 to no Negative task, and 0 passes.
            if (ExperimentPurpose.IsReferenceGainMeasurement(exper))
            {
                // 参考增益测量
                if (!exper.IsValidReferenceGainMeasurement())
                {
                    return new PrepareRunResult(I18nHelper.GetMessage("Setup.InvalidReferenceGainMeasurementExperiment"));
                }
            }
            else if (ExperimentPurpose.IsCrosstalkMeasurement(exper))
            {
                // 串扰测量
                int result = exper.IsValidCrosstalkMeasurement();
                if (result == 1)
                {
                    return new PrepareRunResult(I18nHelper.GetMessage("Setup.AWellCanOnlyBePlacedADye"));
                }
                else if (result == 2)
                {
                    return new PrepareRunResult(I18nHelper.GetMessage("Setup.SetUpPlateDetectorsUnknownProperty"));
                }
                else if (result == 3)
                {
                    return new PrepareRunResult(I18nHelper.GetMessage("Setup.SetUpPlateDetectorsNegativeProperty"));
                }
            }

            // Warns when there are quantification or final stages but none of their steps scans. A
            // program without such stages gets no warning.
            var quanStages = exper.Run_Program.Stages.Where(x => x.StageType == RunStageType.Quantification || x.StageType == RunStageType.Final).ToArray();
            if (quanStages.Length > 0)
            {
                if (!quanStages.Any(x => x.Steps.Any(y => y.IsScan)))
                {
                    warningMsgs.Add(I18nHelper.GetMessage("Setup.NoQuanSamplingPoint"));
                }
            }
            
            // The channel check runs last and can only add a warning, never block the run.
            CheckChannelCountForExperiment2Instrument(exper, warningMsgs);
            return new PrepareRunResult(true, warningMsgs.Count > 0 ? warningMsgs.ToArray() : null);
        }

        /// <summary>
        /// Warns when the highest sampling channel the experiment uses exceeds the channel count of
        /// the instrument with the recorded serial. RunInfo.SerialNo must already be set, as
        /// PrepareRunAndValidate does.
        /// </summary>
        private static void CheckChannelCountForExperiment2Instrument(Experiment exper, List<string> warningMsgs)
        {
            if (exper.GetSamplingChannels().Max() > PcrInstrument.GetInstrumentChannelCount(exper.RunInfo.SerialNo))
            {
                warningMsgs.Add(I18nHelper.GetMessage("Setup.ExperimentUsedChannelGreaterThanInstrument"));
            }
        }

        /// <summary>
        /// Relative experiment for baseline measurement. It runs MaxGainNum * 3 cycles of one
        /// scanning step at 60, with one "F&lt;n&gt;" detector per channel that has a dye. Every
        /// well gets a Negative task for every detector, so each well holds as many tasks as there
        /// are detectors. The passive reference is cleared and custom default gains are set.
        /// </summary>
        public static Experiment CreateBaselineMeasurementExperiment(PlateType plateType)
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Relative, plateType);
            exper.Experiment_Property.Name = I18nHelper.GetMessage("BaselineMeasurement.Experiment.Name") + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            exper.Experiment_Property.Comment = I18nHelper.GetMessage("BaselineMeasurement.Experiment.Comment");
            exper.Experiment_Property.Purpose = ExperimentPurpose.BaselineMeasurement;

            // MaxGainNum is read from the static GainSettingConfig as last loaded.
            // PrepareRunAndValidate reloads that config for the serial and recomputes this count
            // before the run.
            int maxGainNum = GainSettingConfig.MaxGainNum;

            var stage = new RunStage(RunStageType.Quantification) { CycleCount = maxGainNum * 3 };
            stage.Steps.Add(new RunStep() { TargetTemp = 60, HoldingSeconds = 25, RampRate = 4, IsScan = true });
            exper.Run_Program.Stages.Clear();
            exper.Run_Program.Stages.Add(stage);

            exper.Detector_Collection.Clear();
            for (int iChannel = 0; iChannel < exper.GetValidChannelCount(); iChannel++)
            {
                var dye = exper.Dye_Collection.Where(x => x.Channel == iChannel + 1).FirstOrDefault();
                if (dye != null)
                {
                    var detector = CreateDetector(exper, $"F{iChannel + 1}", dye);
                    exper.Detector_Collection.Add(detector);
                }
            }

            foreach (var detector in exper.Detector_Collection)
            {
                foreach (var item in exper.Plate.Wells)
                {
                    var detectorTask = new DetectorTask();
                    detectorTask.AddAssayTask(detector.Assays.First(), AssayTaskType.Negative);
                    item.Tasks.Add(detectorTask);
                }
            }

            exper.Experiment_Property.PassiveReferenceDyeName = null;
            exper.Calibration.Gain.GainType = GainType.Custom;
            exper.Calibration.Gain.Gains = GainHelper.GetDefaultCustomGains();

            return exper;
        }

        /// <summary>
        /// Relative experiment with a 3-cycle scanning stage and then a melt stage from 30 to 90 in
        /// steps of 1, scanning. Detectors cover at most channels 1 and 2, and no plate tasks are
        /// set. Gain type is left as CreateExperiment produced it.
        /// </summary>
        public static Experiment CreateCrosstalkCorrectionParameterMeasurementExperiment(PlateType plateType)
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Relative, plateType);
            exper.Experiment_Property.Name = I18nHelper.GetMessage("CrosstalkCorrectionParameterMeasurement.Experiment.Name") + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            exper.Experiment_Property.Comment = I18nHelper.GetMessage("CrosstalkCorrectionParameterMeasurement.Experiment.Comment");
            exper.Experiment_Property.Purpose = ExperimentPurpose.CrosstalkCorrectionParameterMeasurement;

            exper.Run_Program.Stages.Clear();
            var stage = new RunStage(RunStageType.Quantification) { CycleCount = 3 };
            stage.Steps.Add(new RunStep() { TargetTemp = 60, HoldingSeconds = 25, RampRate = 4, IsScan = true });
            exper.Run_Program.Stages.Add(stage);

            stage = new RunStage(RunStageType.Melt) { StepHoldingSeconds = 35 };
            stage.Steps.Add(new RunStep() { TargetTemp = 30, HoldingSeconds = 5, RampRate = 4 });
            stage.Steps.Add(new RunStep() { TargetTemp = 90, HoldingSeconds = 5, RampRate = 4, StepTemp = 1, IsDissociation = true, IsScan = true });
            exper.Run_Program.Stages.Add(stage);

            exper.Detector_Collection.Clear();
            for (int iChannel = 0; iChannel < Math.Min((byte)2, exper.Experiment_Property.ValidChannelCount); iChannel++)
            {
                var dye = exper.Dye_Collection.Where(x => x.Channel == iChannel + 1).FirstOrDefault();
                if (dye != null)
                {
                    var detector = CreateDetector(exper, $"F{iChannel + 1}", dye);
                    exper.Detector_Collection.Add(detector);
                }
            }

            exper.Experiment_Property.PassiveReferenceDyeName = null;

            return exper;
        }

        /// <summary>
        /// Relative experiment for crosstalk gain measurement. Its single scanning stage has
        /// MaxGainNum * 3 cycles, which PrepareRunAndValidate recomputes and clamps. Detectors
        /// cover at most channels 1 and 2, and the plate is left for the user to fill.
        /// </summary>
        public static Experiment CreateCrosstalkGainParameterMeasurementExperiment(PlateType plateType)
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Relative, plateType);
            exper.Experiment_Property.Name = I18nHelper.GetMessage("CrosstalkGainParameterMeasurement.Experiment.Name") + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            exper.Experiment_Property.Comment = I18nHelper.GetMessage("CrosstalkGainParameterMeasurement.Experiment.Comment");
            exper.Experiment_Property.Purpose = ExperimentPurpose.CrosstalkGainParameterMeasurement;

            int maxGainNum = GainSettingConfig.MaxGainNum;

            var stage = new RunStage(RunStageType.Quantification) { CycleCount = maxGainNum * 3 };
            stage.Steps.Add(new RunStep() { TargetTemp = 60, HoldingSeconds = 25, RampRate = 4, IsScan = true });

            exper.Run_Program.Stages.Clear();
            exper.Run_Program.Stages.Add(stage);

            exper.Detector_Collection.Clear();
            for (int iChannel = 0; iChannel < Math.Min((byte)2, exper.Experiment_Property.ValidChannelCount); iChannel++)
            {
                var dye = exper.Dye_Collection.Where(x => x.Channel == iChannel + 1).FirstOrDefault();
                if (dye != null)
                {
                    var detector = CreateDetector(exper, $"F{iChannel + 1}", dye);
                    exper.Detector_Collection.Add(detector);
                }
            }

            exper.Experiment_Property.PassiveReferenceDyeName = null;

            return exper;
        }

        /// <summary>
        /// Returns a code instead of a bool so PrepareRunAndValidate can choose the message. The
        /// checks run in order and the first failure wins: 1 when any well has more than one assay
        /// task, 2 when no well has an Unknown task, 3 when no well has a Negative task, otherwise
        /// 0.
        /// </summary>
        private static int IsValidCrosstalkMeasurement(this Experiment exper)
        {
            if (exper.Plate.Wells.Any(x =>
                  x.FindAssayTasks(y => true).Count() > 1)
                )
            {
                logger.Warn("A well can only be placed a dye.");
                return 1;
            }
            if (!exper.Plate.Wells.Any(x =>
              x.FindAssayTasks(y => y.TaskType == AssayTaskType.Unknown).Count() > 0)
              )
            {
                logger.Warn("Not found unknown dye in plate.");
                return 2;
            }
            if (!exper.Plate.Wells.Any(x =>
              x.FindAssayTasks(y => y.TaskType == AssayTaskType.Negative).Count() > 0)
              )
            {
                logger.Warn("Not found water in plate.");
                return 3;
            }

            return 0;
        }

        /// <summary>
        /// Relative experiment with 21 cycles of one scanning step at 60 and no detectors.
        /// GainType.TemplateGain makes PrepareRunAndValidate skip its Default-gain rebuild.
        /// </summary>
        public static Experiment CreateReferenceGainMeasurementExperiment(PlateType plateType)
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Relative, plateType);
            exper.Experiment_Property.Name = I18nHelper.GetMessage("ReferenceGainMeasurement.Experiment.Name") + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            exper.Experiment_Property.Comment = I18nHelper.GetMessage("ReferenceGainMeasurement.Experiment.Comment");
            exper.Experiment_Property.Purpose = ExperimentPurpose.ReferenceGainMeasurement;

            exper.Run_Program.Stages.Clear();
            var stage = new RunStage(RunStageType.Quantification) { CycleCount = 21 };
            stage.Steps.Add(new RunStep() { TargetTemp = 60, HoldingSeconds = 30, RampRate = 4, IsScan = true });
            exper.Run_Program.Stages.Add(stage);

            exper.Detector_Collection.Clear();

            exper.Calibration.Gain.GainType = GainType.TemplateGain;
            exper.Experiment_Property.PassiveReferenceDyeName = null;

            return exper;
        }

        /// <summary>
        /// The plate is valid only when every well holds at most one assay task, at least one task
        /// is Unknown, and no channel carries more than one distinct dye among the dyes used on the
        /// plate. Each failure is logged and returns false.
        /// </summary>
        private static bool IsValidReferenceGainMeasurement(this Experiment exper)
        {
            if (exper.Plate.Wells.Any(x =>
              x.FindAssayTasks(y => true).Count() > 1)
              )
            {
                logger.Warn("A well can only be placed a dye.");
                return false;
            }

            if (!exper.Plate.Wells.Any(x =>
              x.FindAssayTasks(y => y.TaskType == AssayTaskType.Unknown).Count() > 0)
              )
            {
                logger.Warn("Not found unknown dye in plate.");
                return false;
            }

            if (exper.GetPlateUsedDyes().GroupBy(x => x.Channel).Any(x => x.Count() > 1))
            {
                logger.Warn("There are more than two dyes in one channel.");
                return false;
            }

            return true;
        }

        //定量报告
        public static void PrepareSampleCustom1Reports(this Experiment exper)
        {
            // Rebuilds Custom1Items with one item per sample ID. The old items are deep-cloned
            // first so an item for the same sample can be reused with its state, such as
            // IsPrinted. Without a quantification result the list is left empty. Settings and the
            // default negative judgement are loaded only when missing.
            var prevReportItems = exper.Report.Custom1Items.DeepClone();

            exper.Report.Custom1Items.Clear();

            if (!exper.HasQuanResult())
            {
                return;
            }

            if (exper.Report.Custom1Setting == null)
            {
                exper.Report.Custom1Setting = ReportConfigHelper.LoadSetting(ReportType.Custom1, true);
            }
            if (exper.AnalysisSetting2.DefaultNegativeJudgementSetting == null)
            {
                exper.AnalysisSetting2.DefaultNegativeJudgementSetting = NegativeJudgementHelper.GetDefaultSetting();
            }

            // Wells without a sample ID are ignored. All wells sharing a sample ID feed one report
            // item.
            var sampleWellGroups = exper.Plate.Wells.Where(x => !string.IsNullOrEmpty(x.SampleId)).GroupBy(x => x.SampleId).ToList();
            var scResults = exper.Analysis.Result.ScResults;
            var njSetting = exper.AnalysisSetting2.DefaultNegativeJudgementSetting;
            foreach (var wellsBySampleId in sampleWellGroups)
            {
                var sampleId = wellsBySampleId.Key;
                // Unknown and Standard tasks from all the sample's wells, with duplicates removed,
                // ordered by detector name and then channel. That order is the assay order in the
                // report.
                var assayTasks = wellsBySampleId
                    .SelectMany(x => x.FindAssayTasks(at => at.TaskType == AssayTaskType.Unknown || at.TaskType == AssayTaskType.Standard)).Distinct()
                    .OrderBy(x => x.Detector.Name).ThenBy(x => x.ChannelIndex).ToArray();
                // A reused item keeps its own fields but gets its assay list rebuilt below.
                var reportItem = prevReportItems.FirstOrDefault(x => x.SampleId == sampleId);
                if (reportItem == null)
                {
                    reportItem = new ExperReportItem() { SampleId = sampleId, IsPrinted = false };
                }
                else
                {
                    reportItem.AqAssays.Clear();
                }
                exper.Report.Custom1Items.Add(reportItem);

                foreach (var assayTask in assayTasks)
                {
                    var aqAssay = new AqReportAssayItem()
                    {
                        ChannelIndex = assayTask.ChannelIndex,
                        Title = Custom1ReportHelper.EncodeAqAssayTitle(assayTask.Detector.Name, assayTask.Assay.DyeName),
                    };

                    CtScResult scResult = null;
                    if (assayTask.TaskType == AssayTaskType.Unknown)
                    {
                        // Unknown tasks use the precomputed sample result. When none is found,
                        // scResult stays null and SetAqAssayResult records 0.
                        scResult = scResults.Find(sampleId, assayTask);
                    }
                    else if (assayTask.TaskType == AssayTaskType.Standard)
                    {
                        // Standard tasks get a result computed here from the well results on this
                        // channel within the sample's wells. If any of those wells has Ct <= 0,
                        // both means are set to -1; AutoDecide later shows that as 0 with no
                        // conclusion.
                        scResult = new CtScResult(wellsBySampleId.Key, assayTask.Assay, assayTask.TaskType);
                        var wcResults = exper.Analysis.Result.WcResults
                            .Where(x => x.ChannelIndex == assayTask.ChannelIndex && wellsBySampleId.Any(well => well.WellIndex == x.WellIndex)).ToArray();
                        if (wcResults.Any(x => x.Ct <= 0))
                        {
                            scResult.CtMean = -1;
                            scResult.ConcentrationMean = -1;
                        }
                        else
                        {
                            CtScResultHelper.Calculate(scResult, wcResults);
                        }
                    }
                    SetAqAssayResult(aqAssay, assayTask.Assay, scResult, njSetting);

                    reportItem.AqAssays.Add(aqAssay);
                }
            }

            // Conclusions are decided after every item is filled. Kit results are computed last,
            // from the completed Custom1 items.
            AutoDecideAbsoluteQuanAssayConclusion(exper.Report.Custom1Items);

            Custom1ReportKitResultHelper.CalculateSampleKitResults(exper);
        }

        /// <summary>
        /// Rebuilds Report.Items with one item per sample, detector and report well index from
        /// Unknown tasks. The previous report is deep-cloned to reuse matching items. Without a
        /// quantification result the list stays empty.
        /// </summary>
        public static void PrepareSampleReports(this Experiment exper)
        {
            var prevReportInfo = exper.Report.DeepClone();

            exper.Report.Items.Clear();

            if (!exper.HasQuanResult())
            {
                return;
            }

            ReportType reportType = exper.Experiment_Property.ExperimentType.SnpOrAbsoluteReportType();
            if (exper.Report.Setting == null)
            {
                exper.Report.Setting = ReportConfigHelper.LoadSetting(reportType, true);
            }

            if (exper.AnalysisSetting2.DefaultNegativeJudgementSetting == null)
            {
                exper.AnalysisSetting2.DefaultNegativeJudgementSetting = NegativeJudgementHelper.GetDefaultSetting();
            }
            var njSetting = exper.AnalysisSetting2.DefaultNegativeJudgementSetting;

            IList<ExperReportItem> reportItems = new List<ExperReportItem>();

            foreach (var well in exper.Plate.Wells)
            {
                if (string.IsNullOrEmpty(well.SampleId)) continue;
                var assayTasks = well.FindAssayTasks(x => x.TaskType == AssayTaskType.Unknown);

                // Absolute experiments use well index 0, so all wells of a sample collapse into
                // one item per detector. Other types keep one item per well.
                int reportWellIndex = exper.Experiment_Property.ExperimentType == ExperimentType.Absolute ? 0 : well.WellIndex;
                foreach (var task in assayTasks)
                {
                    if (!reportItems.Any(x => x.SampleId == well.SampleId && x.DetectorName == task.Detector.Name && x.WellIndex == reportWellIndex))
                    {
                        var reportItem = prevReportInfo.Items.Find(well.SampleId, task.Detector.Name, reportWellIndex);
                        if (reportItem != null)
                        {
                            // A matched old item is cloned and kept. For Absolute only its assay
                            // list is rebuilt from the sample results; other types reuse the clone
                            // unchanged.
                            var newReportItem = reportItem.DeepClone();
                            if (exper.Experiment_Property.ExperimentType == ExperimentType.Absolute)
                            {
                                newReportItem.AqAssays.Clear();
                                // Only Unknown sample results for this sample and detector are
                                // used, in channel order.
                                foreach (var scChannelResult in exper.Analysis.Result.ScResults
                                    .Where(x => x.SampleId == newReportItem.SampleId && x.DetectorName == newReportItem.DetectorName && x.TaskType == AssayTaskType.Unknown)
                                    .OrderBy(x => x.ChannelIndex).ToArray()
                                    )
                                {
                                    // The assay must match both channel and name; First throws
                                    // when none does.
                                    var assay = task.Detector.Assays.First(x => x.ChannelIndex == scChannelResult.ChannelIndex && x.Name == scChannelResult.AssayName);
                                    AqReportAssayItem aqAssay;
                                    if (assay != null)
                                    {
                                        // The entry is taken from the snapshot item, not the
                                        // cleared clone. Matching on channel and tube keeps its
                                        // IsPrinted and any field SetAqAssayResult does not
                                        // overwrite. A new entry inherits the item's print state,
                                        // with null counted as false.
                                        aqAssay = reportItem.AqAssays.Where(x => x.ChannelIndex == scChannelResult.ChannelIndex && x.TubeName == assay.TubeName).FirstOrDefault();
                                    }
                                    else
                                    {
                                        aqAssay = reportItem.AqAssays.Find(scChannelResult.ChannelIndex);
                                    }
                                    if (aqAssay == null)
                                    {
                                        aqAssay = new AqReportAssayItem() { ChannelIndex = scChannelResult.ChannelIndex, IsPrinted = newReportItem.IsPrinted.GetValueOrDefault() };
                                    }
                                    aqAssay.TubeName = assay.TubeName;
                                    newReportItem.AqAssays.Add(aqAssay);
                                    // Under the "calvetix" theme, the report setting's reference
                                    // concentration is updated per assay before SetAqAssayResult
                                    // runs. It therefore reflects the entry's existing judgement
                                    // and reference value, and the last assay processed wins.
                                    if (AppHelper.CurrentTheme.GetThemeName().Equals("calvetix"))
                                    {
                                        if (aqAssay.IsJudgeByCt)
                                        {
                                            exper.Report.Setting.Properties.Set("ReferenceConcentration", null);
                                        }
                                        else
                                        {
                                            exper.Report.Setting.Properties.Set("ReferenceConcentration", aqAssay.ReferenceValue.ToString());
                                        }
                                    }

                                    SetAqAssayResult(aqAssay, assay, scChannelResult, njSetting);
                                }

                                // Derives a three-state print flag: true when every assay is
                                // printed, false when none are, null when mixed. For example, 1 of
                                // 3 printed gives null. An empty assay list counts as all printed
                                // and gives true.
                                var printedAssayCount = newReportItem.AqAssays.Count(x => x.IsPrinted);
                                if (printedAssayCount == newReportItem.AqAssays.Count)
                                {
                                    newReportItem.IsPrinted = true;
                                }
                                else if (printedAssayCount == 0)
                                {
                                    newReportItem.IsPrinted = false;
                                }
                                else
                                {
                                    newReportItem.IsPrinted = null;
                                }
                            }

                            reportItems.Add(newReportItem);
                        }
                        else
                        {
                            reportItems.Add(CreateReportItem(exper, well, task.Detector, njSetting));
                        }
                    }
                }
            }

            // Items are sorted by well index, then sample ID, then detector name before being
            // copied into the report collection.
            reportItems = reportItems.OrderBy(x => x.WellIndex)
                .ThenBy(x => x.SampleId)
                .ThenBy(x => x.DetectorName)
                .ToList();
            foreach (var item in reportItems)
            {
                exper.Report.Items.Add(item);
            }

            AutoDecideAbsoluteQuanAssayConclusion(exper.Report.Items);
        }

        /// <summary>
        /// Rebuilds Report.MeltItems from Unknown tasks, with one item per sample, detector and
        /// report well index and no result values. It neither reuses earlier items nor requires a
        /// quantification result.
        /// </summary>
        public static void PrepareSampleMeltReports(this Experiment exper)
        {
            exper.Report.MeltItems.Clear();

            if (exper.Report.MeltSetting == null)
            {
                exper.Report.MeltSetting = ReportConfigHelper.LoadSetting(ReportType.Melt, true);
            }

            if (exper.AnalysisSetting2.DefaultNegativeJudgementSetting == null)
            {
                exper.AnalysisSetting2.DefaultNegativeJudgementSetting = NegativeJudgementHelper.GetDefaultSetting();
            }

            IList<ExperReportItem> reportItems = new List<ExperReportItem>();

            foreach (var well in exper.Plate.Wells)
            {
                if (string.IsNullOrEmpty(well.SampleId)) continue;
                var assayTasks = well.FindAssayTasks(x => x.TaskType == AssayTaskType.Unknown);

                int reportWellIndex = exper.Experiment_Property.ExperimentType == ExperimentType.Absolute ? 0 : well.WellIndex;
                foreach (var task in assayTasks)
                {
                    if (!reportItems.Any(x => x.SampleId == well.SampleId && x.DetectorName == task.Detector.Name && x.WellIndex == reportWellIndex))
                    {
                        var reportItem = new ExperReportItem() { SampleId = well.SampleId, DetectorName = task.Detector.Name, WellIndex = reportWellIndex, IsPrinted = false };
                        // Tube name + dye name keys track which tube and dye pairs the item
                        // already lists, so wells sharing the sample add each pair only once.
                        var addedTubeDyes = new List<string>();
                        foreach (var unknownTask in assayTasks)
                        {
                            if (task.Detector.Name == unknownTask.Detector.Name)
                            {
                                addedTubeDyes.Add(unknownTask.Assay.TubeName + unknownTask.Assay.DyeName);
                                AqReportAssayItem aqAssayItem = new AqReportAssayItem()
                                {
                                    ChannelIndex = unknownTask.Assay.ChannelIndex,
                                    IsPrinted = false,
                                    TubeName = unknownTask.Assay.TubeName,
                                };
                                reportItem.AqAssays.Add(aqAssayItem);
                            }
                        }

                        // Other wells with the same sample ID add assay entries for the same
                        // detector whose tube and dye pair is not yet listed.
                        foreach (var otherWell in exper.Plate.Wells)
                        {
                            if (!otherWell.AreEqual(well) && otherWell.SampleId == well.SampleId)
                            {
                                var otherWellTasks = otherWell.FindAssayTasks(y => y.TaskType == AssayTaskType.Unknown);
                                foreach (var unknownTask in otherWellTasks)
                                {
                                    if (!addedTubeDyes.Contains(unknownTask.Assay.TubeName + unknownTask.Assay.DyeName))
                                    {
                                        if (task.Detector.Name == unknownTask.Detector.Name)
                                        {
                                            addedTubeDyes.Add(unknownTask.Assay.TubeName + unknownTask.Assay.DyeName);
                                            AqReportAssayItem aqAssayItem = new AqReportAssayItem()
                                            {
                                                ChannelIndex = unknownTask.Assay.ChannelIndex,
                                                IsPrinted = false,
                                                TubeName = unknownTask.Assay.TubeName,
                                            };
                                            reportItem.AqAssays.Add(aqAssayItem);
                                        }
                                    }
                                }
                            }
                        }

                        // The run start time is recorded only when the report columns include the
                        // sampling-time column.
                        if (exper.ColumnSetting.ReportColumnNames().Any(x => x == KnownColumns.SamplingTime))
                        {
                            reportItem.Properties.Add(KnownColumns.SamplingTime, exper.RunInfo.StartTime.ToString());
                        }
                        reportItems.Add(reportItem);
                    }
                }
            }

            reportItems = reportItems.OrderBy(x => x.WellIndex)
                .ThenBy(x => x.SampleId)
                .ThenBy(x => x.DetectorName)
                .ToList();
            foreach (var item in reportItems)
            {
                exper.Report.MeltItems.Add(item);
            }
        }

        /// <summary>
        /// Decides each assay's conclusion. A negative detect result is reset to 0 with no
        /// conclusion, and a reference value &lt;= 0 also gives none. By Ct, a result is positive
        /// when 1 &lt; Ct &lt; reference, so Ct 28 with reference 35 is positive while Ct 1 or 36
        /// is negative. By concentration, a result is positive only when above the reference.
        /// </summary>
        public static void AutoDecideAbsoluteQuanAssayConclusion(ExperReportItemCollection items)
        {
            foreach (var item in items)
            {
                foreach (var aqAssay in item.AqAssays)
                {
                    if (aqAssay.DetectResult >= 0)
                    {
                        if (aqAssay.ReferenceValue <= 0)
                        {
                            aqAssay.Conclusion = AqResultConclusion.None;
                        }
                        else if (aqAssay.IsJudgeByCt)
                        {
                            if (aqAssay.DetectResult > 1 && aqAssay.DetectResult < aqAssay.ReferenceValue)
                            {
                                aqAssay.Conclusion = AqResultConclusion.Positive;
                            }
                            else
                            {
                                aqAssay.Conclusion = AqResultConclusion.Negative;
                            }
                        }
                        else if (aqAssay.DetectResult > aqAssay.ReferenceValue)
                        {
                            aqAssay.Conclusion = AqResultConclusion.Positive;
                        }
                        else
                        {
                            aqAssay.Conclusion = AqResultConclusion.Negative;
                        }
                    }
                    else
                    {
                        aqAssay.DetectResult = 0;
                        aqAssay.Conclusion = AqResultConclusion.None;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new report item. For Absolute it adds one assay entry per sample result of
        /// this sample and detector, in channel order, with any task type, each filled through
        /// SetAqAssayResult. For other types it only records the well index and adds no assays.
        /// </summary>
        private static ExperReportItem CreateReportItem(this Experiment exper,
            Well well, Detector detector, NegativeJudgementSetting defaultNjSetting)
        {
            var reportItem = new ExperReportItem() { SampleId = well.SampleId, DetectorName = detector.Name, IsPrinted = false };

            if (exper.Experiment_Property.ExperimentType == ExperimentType.Absolute)
            {
                foreach (var scChannelResult in exper.Analysis.Result.ScResults
                    .Where(x => x.SampleId == well.SampleId && x.DetectorName == detector.Name)
                    .OrderBy(x => x.ChannelIndex).ToArray()
                    )
                {
                    AqReportAssayItem aqAssay = new AqReportAssayItem()
                    {
                        ChannelIndex = scChannelResult.ChannelIndex,
                        IsPrinted = false
                    };
                    reportItem.AqAssays.Add(aqAssay);

                    // The assay must match channel and name; First throws if no assay of the
                    // detector matches.
                    Assay assay = detector.Assays.First(x => x.ChannelIndex == scChannelResult.ChannelIndex && x.Name == scChannelResult.AssayName);
                    aqAssay.TubeName = assay.TubeName;
                    SetAqAssayResult(aqAssay, assay, scChannelResult, defaultNjSetting);
                }
            }
            else
            {
                reportItem.WellIndex = well.WellIndex;
            }

            if (exper.ColumnSetting.ReportColumnNames().Any(x => x == KnownColumns.SamplingTime))
            {
                reportItem.Properties.Add(KnownColumns.SamplingTime, exper.RunInfo.StartTime.ToString());
            }

            return reportItem;
        }

        /// <summary>
        /// Picks the judgement source for an assay. None follows the default setting, using its
        /// reference and print value; if that default is neither Ct nor Concentration, nothing is
        /// written. Ct and Concentration use the assay's own reference and fall back to the default
        /// print value when the assay's is empty. A null result records 0.
        /// </summary>
        private static void SetAqAssayResult(AqReportAssayItem aqAssay, Assay assay, CtScResult scResult, NegativeJudgementSetting defaultNjSetting)
        {
            switch (assay.Judgement)
            {
                case NegativeJudgementTargets.None:
                    // 跟随系统默认设置
                    if (defaultNjSetting.Judgement == NegativeJudgementTargets.Ct)
                    {
                        SetAqAssayResult(aqAssay,
                            true, scResult != null ? scResult.CtMean : 0, defaultNjSetting.ReferenceCt, defaultNjSetting.PrintReferenceValue);
                    }
                    else if (defaultNjSetting.Judgement == NegativeJudgementTargets.Concentration)
                    {
                        SetAqAssayResult(aqAssay,
                            false, scResult != null ? scResult.ConcentrationMean : 0, defaultNjSetting.ReferenceConcentration, defaultNjSetting.PrintReferenceValue);
                    }
                    break;
                case NegativeJudgementTargets.Ct:
                    SetAqAssayResult(aqAssay,
                        true, scResult != null ? scResult.CtMean : 0, assay.ReferenceCt,
                        string.IsNullOrEmpty(assay.PrintReferenceValue)
                        ? defaultNjSetting.PrintReferenceValue
                        : assay.PrintReferenceValue);
                    break;
                case NegativeJudgementTargets.Concentration:
                    SetAqAssayResult(aqAssay,
                       false, scResult != null ? scResult.ConcentrationMean : 0, assay.ReferenceConcentration,
                       string.IsNullOrEmpty(assay.PrintReferenceValue)
                       ? defaultNjSetting.PrintReferenceValue
                       : assay.PrintReferenceValue);
                    break;
            }
        }

        /// <summary>
        /// Writes the result and judgement fields. A missing reference becomes 0, which AutoDecide
        /// treats as no conclusion, and an empty print value is stored as null.
        /// </summary>
        private static void SetAqAssayResult(AqReportAssayItem aqAssay, bool isJudgeByCt, double detectResult,
            double? referenceValue, string printReferenceValue)
        {
            aqAssay.DetectResult = detectResult;
            aqAssay.IsJudgeByCt = isJudgeByCt;

            if (referenceValue.HasValue)
            {
                aqAssay.ReferenceValue = referenceValue.Value;
            }
            else
            {
                aqAssay.ReferenceValue = 0;
            }

            if (!string.IsNullOrEmpty(printReferenceValue))
            {
                aqAssay.PrintReferenceValue = printReferenceValue;
            }
            else
            {
                aqAssay.PrintReferenceValue = null;
            }
        }
        #endregion CreatePlate

        /// <summary>
        /// 导入实验方案对象
        /// </summary>
        public static void ImportSetup(this Experiment destExper, Experiment srcExper, ImportFileSetupOptions importFlags)
        {
            // Copies selected setup parts from another experiment of the same type. All checks run
            // before any copying, so a thrown ApplicationException leaves the target unchanged.
            // Copied objects are deep clones. Related-object links are rebuilt whenever plate or
            // targets were copied.
            if (destExper.Experiment_Property.ExperimentType != srcExper.Experiment_Property.ExperimentType)
            {
                throw new ApplicationException(I18nHelper.GetMessage("ImportSetup.CannotImportBecauseOfExperimentTypeNotSame"));
            }

            // Plate import requires an equal plate type because wells are copied one for one.
            if (importFlags.HasFlag(ImportFileSetupOptions.Plate) && !destExper.Plate.PlateType.AreEqual(srcExper.Plate.PlateType))
            {
                throw new ApplicationException(I18nHelper.GetMessage("ImportSetup.CannotImportPlateBecauseOfPlateTypeNotSame"));
            }

            #region Check

            if (importFlags.HasFlag(ImportFileSetupOptions.Target))
            {
                if (destExper.Plate.Wells.Any(x => x.Tasks.Count > 0))
                {
                    throw new ApplicationException(I18nHelper.GetMessage("ImportSetup.CannotImportDetectorBecauseOfDetectorIsUsed"));
                }
                // Source assays may not use a channel beyond the configured valid count. An empty
                // source detector list, or a detector with no assays, makes Max throw.
                if (srcExper.Detector_Collection.Max(x => x.Assays.Max(y => y.Dye.Channel)) > AppHelper.Config.GetValidChannelCount())
                {
                    throw new ApplicationException(I18nHelper.GetMessage("ImportSetup.CannotImportDetectorBecauseOfChannelNotMatch"));
                }
                // Every source dye must exist by name in the target's dye list, since the target's
                // dyes are not replaced.
                if (srcExper.Detector_Collection.SelectMany(x => x.Assays.Select(y => y.Dye)).Distinct().ToArray()
                    .Any(x => !destExper.Dye_Collection.Any(y => y.Name == x.Name))
                    )
                {
                    throw new ApplicationException(I18nHelper.GetMessage("ImportSetup.CannotImportDetectorBecauseOfDyeNotExist"));
                }
            }
            if (importFlags.HasFlag(ImportFileSetupOptions.Sample))
            {
                // Sample import is refused once any target well has a sample ID.
                if (destExper.Plate.Wells.Any(x => !string.IsNullOrEmpty(x.SampleId)))
                {
                    throw new ApplicationException(I18nHelper.GetMessage("ImportSetup.CannotImportSampleBecauseOfSampleIsUsed"));
                }
            }

            #endregion Check

            #region Copy

            if (importFlags.HasFlag(ImportFileSetupOptions.Target))
            {
                destExper.Detector_Collection.Clear();
                foreach (var item in srcExper.Detector_Collection)
                {
                    destExper.Detector_Collection.Add(item.DeepClone());
                }
                // The passive reference dye travels with the targets because it depends on the
                // dyes they use.
                destExper.Experiment_Property.PassiveReferenceDyeName = srcExper.Experiment_Property.PassiveReferenceDyeName;
            }

            if (importFlags.HasFlag(ImportFileSetupOptions.Sample))
            {
                destExper.Sample_Collection.Clear();
                foreach (var item in srcExper.Sample_Collection)
                {
                    destExper.Sample_Collection.Add(item.DeepClone());
                }
            }

            if (importFlags.HasFlag(ImportFileSetupOptions.Plate))
            {
                // The wells collection is unfrozen to allow Clear and Add, then frozen again
                // afterwards.
                destExper.Plate.Wells.Unfreeze();
                destExper.Plate.Wells.Clear();
                foreach (var item in srcExper.Plate.Wells)
                {
                    destExper.Plate.Wells.Add(item.DeepClone());
                }
                destExper.Plate.Wells.Freeze();

                destExper.ViewState.SetPlateSampleColumnName(srcExper.ViewState.GetPlateSampleColumnName());
                destExper.Experiment_Property.ConcentrationUnit=srcExper.Experiment_Property.ConcentrationUnit;
            }

            if (importFlags.HasFlag(ImportFileSetupOptions.Program))
            {
                // The program is updated from a clone rather than replaced, so the target keeps
                // its own Run_Program instance.
                destExper.Run_Program.UpdateFrom(srcExper.Run_Program.DeepClone());
            }

            #endregion Copy

            if (importFlags.HasFlag(ImportFileSetupOptions.Plate) || importFlags.HasFlag(ImportFileSetupOptions.Target))
            {
                Experiment.AssociateRelatedObjects(destExper);
            }
        }

        /// <summary>
        /// Absolute experiment for well calibration measurement, using the baseline measurement's
        /// localized name and comment. The program is one non-scanning Final step at 60 for 120
        /// seconds. It has no detectors, no passive reference and custom default gains.
        /// </summary>
        public static Experiment CreateWellCofeeMeasurementExperiment(PlateType plateType)
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, plateType);
            exper.Experiment_Property.Name = I18nHelper.GetMessage("BaselineMeasurement.Experiment.Name") + "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            exper.Experiment_Property.Comment = I18nHelper.GetMessage("BaselineMeasurement.Experiment.Comment");
            exper.Experiment_Property.Purpose = ExperimentPurpose.WellCalMeasurement;

            //勿动：否则有兼容问题
            var stage = new RunStage(RunStageType.Final);
            stage.Steps.Add(new RunStep() { TargetTemp = 60, HoldingSeconds = 120, RampRate = 4, IsScan = false });
            exper.Run_Program.Stages.Clear();
            exper.Run_Program.Stages.Add(stage);

            exper.Detector_Collection.Clear();

            exper.Experiment_Property.PassiveReferenceDyeName = null;
            exper.Calibration.Gain.GainType = GainType.Custom;
            exper.Calibration.Gain.Gains = GainHelper.GetDefaultCustomGains();

            return exper;
        }
        #endregion Methods
    }
}
