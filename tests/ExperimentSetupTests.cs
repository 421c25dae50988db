/*
 * Tests how experiments are built and prepared: the default layout for each experiment type, the
 * six calibration experiments, detector and assay creation with dye channel allocation, partial
 * setup import, run validation against an instrument, and the helpers for the reference dye and Ct
 * settings. Most tests start from TestEnvironment.CreateAbsolute, a ready-made absolute setup. A
 * few start from ExperimentEditor.CreateExperiment to get an empty one. The validation test runs
 * against a Bench instrument given a serial text and disposes it afterwards.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    public class ExperimentSetupTests
    {
        public ExperimentSetupTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void Experiments_of_each_type_get_their_program_detectors_assays_and_samples()
        {
            // Every value of ExperimentType is covered, so a newly added type must also fit these
            // defaults.
            foreach (ExperimentType type in Enum.GetValues(typeof(ExperimentType)))
            {
                var e = ExperimentEditor.CreateExperiment(type, PlateType.Pt48);
                Assert.Equal(48, e.Plate.Wells.Count);
                // Melt experiments get one more stage than the others: 3 instead of 2.
                Assert.Equal(type == ExperimentType.Melt ? 3 : 2, e.Run_Program.Stages.Count);
                Assert.Single(e.Detector_Collection);
                // SNP starts with two assays, HRM with none, and every other type with one.
                Assert.Equal(type == ExperimentType.SNP ? 2 : type == ExperimentType.HRM ? 0 : 1, e.Detector_Collection[0].Assays.Count);
            }
            var snp = ExperimentEditor.CreateExperiment(ExperimentType.SNP, PlateType.Pt96).Detector_Collection[0];
            // The two SNP assays must sit on different dye channels.
            Assert.NotEqual(snp.Assays[0].Dye.Channel, snp.Assays[1].Dye.Channel);

            Assert.Matches(@"^\d{8}_\d{6}$", ExperimentEditor.CreateExperimentName());
            Assert.Matches(@"^run_\d{8}_\d{6}$", ExperimentEditor.CreateExperimentName("run"));
            // A name that already has a time-stamp suffix is returned unchanged, with no second
            // suffix.
            Assert.Equal("run_20240101_120000", ExperimentEditor.CreateExperimentName("run_20240101_120000"));

            var exper = TestEnvironment.CreateAbsolute();
            var detector = exper.CreateDetector();
            // A new detector gets a name that differs from the existing one.
            Assert.NotEqual(exper.Detector_Collection[0].Name, detector.Name);
            exper.Detector_Collection.Add(detector);
            // Assays are added until there is one per dye. Each one takes a free channel, so the
            // channels come out distinct.
            while (detector.Assays.Count < exper.Dye_Collection.Count)
            {
                detector.Assays.Add(exper.CreateAssay(detector));
            }
            Assert.Equal(exper.Dye_Collection.Count, detector.Assays.Select(x => x.Dye.Channel).Distinct().Count());
            // With every channel in use, one more assay is refused with an ApplicationException.
            var ex = Assert.Throws<ApplicationException>(() => exper.CreateAssay(detector));
            Assert.Equal(I18nHelper.GetMessage("CannotCreateAssayBecauseOfNoAvaliableChannel"), ex.Message);
            var first = exper.Detector_Collection[0];
            // Adding a second assay to the first detector's tube gives channel 2.
            first.Assays.Add(exper.CreateAssaybyTubeName(first, first.Assays[0].TubeName, false));
            Assert.Equal(2, first.Assays[1].Dye.Channel);
            exper.Experiment_Property.PassiveReferenceDyeName = "ROX";
            // Once a passive reference dye is named, the next assay created for that tube is
            // expected on channel 4.
            Assert.Equal(4, exper.CreateAssaybyTubeName(first, first.Assays[0].TubeName, false).Dye.Channel);
            // The list of passive reference dyes starts with one extra entry for no dye, followed
            // by every dye name in collection order.
            Assert.Equal(new[] { "" }.Concat(exper.Dye_Collection.Select(x => x.Name)), exper.GetAvailablePassiveReferenceDyes());

            Assert.Equal(5, exper.Sample_Collection.Count);
            // Each of the 5 samples gets its own back color.
            Assert.Equal(5, exper.Sample_Collection.Select(x => x.RenderSetting.BackColor).Distinct().Count());
            Assert.Contains(AssayTaskType.Standard, exper.GetAvailableTaskTypes());
            Assert.True(exper.CanUseAutoGain());
            exper.ResetAssayRenderSetting();
            exper.ResetSampleRenderSetting();
            // Resetting the render settings gives sample i color i of the sample color table. Here
            // the fifth sample gets entry 4.
            Assert.Equal(ColorTables.SampleColors[4], exper.Sample_Collection[4].RenderSetting.BackColor);

            var stage = exper.CreateRunStage(RunStageType.End);
            // A new End stage starts with a step at target 8.
            Assert.Equal(8, stage.Steps[0].TargetTemp);
            var step = exper.CreateRunStep(exper.Run_Program.Stages[1].Steps[1]);
            // A step created from stage 1, step 1 has target 60 and does not scan.
            Assert.Equal(60, step.TargetTemp);
            Assert.False(step.IsScan);
        }

        [Fact]
        public void The_six_calibration_experiments_are_set_up_for_their_measurement()
        {
            var proportion = ExperimentEditor.CreateProportionMeasurementExperiment(PlateType.Pt96);
            // The proportion experiment puts one channel in each well: well i holds the dye on
            // channel i+1. The well just after the last channel stays empty.
            for (int i = 0; i < proportion.GetValidChannelCount(); i++)
            {
                Assert.Equal(i + 1, proportion.Plate.Wells[i].Tasks[0].Assays[0].Dye.Channel);
            }
            Assert.Empty(proportion.Plate.Wells[proportion.GetValidChannelCount()].Tasks);

            var baseline = ExperimentEditor.CreateBaselineMeasurementExperiment(PlateType.Pt96);
            // The baseline experiment fills every well with one task per detector and uses a
            // custom gain.
            Assert.True(baseline.Plate.Wells.All(x => x.Tasks.Count == baseline.Detector_Collection.Count));
            Assert.Equal(GainType.Custom, baseline.Calibration.Gain.GainType);

            foreach (var crosstalk in new[] {
                ExperimentEditor.CreateCrosstalkCorrectionParameterMeasurementExperiment(PlateType.Pt96),
                ExperimentEditor.CreateCrosstalkGainParameterMeasurementExperiment(PlateType.Pt96) })
            {
                // Both crosstalk experiments have detectors F1 and F2, on channels 1 and 2.
                Assert.Equal(new[] { "F1", "F2" }, crosstalk.Detector_Collection.Select(x => x.Name));
                Assert.Equal(new byte[] { 1, 2 }, crosstalk.Detector_Collection.Select(x => x.Assays[0].Dye.Channel));
            }
            // The crosstalk gain experiment refuses auto gain.
            Assert.False(ExperimentEditor.CreateCrosstalkGainParameterMeasurementExperiment(PlateType.Pt96).CanUseAutoGain());

            var refGain = ExperimentEditor.CreateReferenceGainMeasurementExperiment(PlateType.Pt96);
            // The reference-gain experiment has no detectors and uses the template gain.
            Assert.Empty(refGain.Detector_Collection);
            Assert.Equal(GainType.TemplateGain, refGain.Calibration.Gain.GainType);

            var wellCal = ExperimentEditor.CreateWellCofeeMeasurementExperiment(PlateType.Pt96);
            Assert.Equal(ExperimentPurpose.WellCalMeasurement, wellCal.Experiment_Property.Purpose);
            // The well calibration experiment offers no passive reference dyes at all, not even
            // the no-dye entry.
            Assert.Empty(wellCal.GetAvailablePassiveReferenceDyes());

            // The crosstalk experiments are left out of this check. These four must have no
            // passive reference dye and a purpose other than Normal.
            foreach (var e in new[] { proportion, baseline, refGain, wellCal })
            {
                Assert.Null(e.Experiment_Property.PassiveReferenceDyeName);
                Assert.NotEqual(ExperimentPurpose.Normal, e.Experiment_Property.Purpose);
            }
        }

        [Fact]
        public void ImportSetup_copies_each_part_and_refuses_what_does_not_fit()
        {
            var src = TestEnvironment.CreateAbsolute();
            // The source is given a reference dye and 33 cycles, so each imported part can be
            // traced in the destination.
            src.Experiment_Property.PassiveReferenceDyeName = "ROX";
            src.Run_Program.Stages[1].CycleCount = 33;

            var dest = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
            // Importing the target brings the detectors and the passive reference dye as new
            // objects. Samples are not imported with them.
            dest.ImportSetup(src, ImportFileSetupOptions.Target);
            Assert.Equal("ROX", dest.Experiment_Property.PassiveReferenceDyeName);
            Assert.NotSame(src.Detector_Collection[0], dest.Detector_Collection[0]);
            Assert.Empty(dest.Sample_Collection);
            dest.ImportSetup(src, ImportFileSetupOptions.Sample);
            Assert.Equal(src.Sample_Collection.Select(x => x.SampleId), dest.Sample_Collection.Select(x => x.SampleId));
            // Importing samples does not fill any wells.
            Assert.Empty(dest.Plate.Wells[0].Tasks);
            dest.ImportSetup(src, ImportFileSetupOptions.Plate | ImportFileSetupOptions.Program);
            Assert.Equal("S1", dest.Plate.Wells[0].SampleId);
            // Imported plate tasks point to the destination's own detector objects, not to the
            // source's.
            Assert.Same(dest.Detector_Collection[0], dest.Plate.Wells[0].Tasks[0].Detector);
            Assert.Equal(33, dest.Run_Program.Stages[1].CycleCount);

            void Refused(Experiment d, ImportFileSetupOptions flags, string key)
            {
                var ex = Assert.Throws<ApplicationException>(() => d.ImportSetup(src, flags));
                Assert.Equal(I18nHelper.GetMessage(key), ex.Message);
            }
            // Importing into an experiment of another type or another plate size is refused with
            // the matching message.
            Refused(ExperimentEditor.CreateExperiment(ExperimentType.Melt, PlateType.Pt96), ImportFileSetupOptions.Program, "ImportSetup.CannotImportBecauseOfExperimentTypeNotSame");
            Refused(ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt48), ImportFileSetupOptions.Plate, "ImportSetup.CannotImportPlateBecauseOfPlateTypeNotSame");
            // The destination's detectors and samples are now used by its plate, so importing them
            // again is refused.
            Refused(dest, ImportFileSetupOptions.Target, "ImportSetup.CannotImportDetectorBecauseOfDetectorIsUsed");
            Refused(dest, ImportFileSetupOptions.Sample, "ImportSetup.CannotImportSampleBecauseOfSampleIsUsed");
        }

        [Fact]
        public void PrepareRunAndValidate_lets_a_valid_experiment_run_and_names_what_is_missing()
        {
            // The bench is built with a serial text, and the experiment must record it in
            // RunInfo.SerialNo.
            using (var bench = new Bench("LGQ9604P6A1"))
            {
                var instrument = bench.Inst;
                var exper = TestEnvironment.CreateAbsolute();
                var result = exper.PrepareRunAndValidate(instrument);
                Assert.True(result.CanRun);
                Assert.Equal("LGQ9604P6A1", exper.RunInfo.SerialNo);
                // No reference gain is measured on this instrument: the dye runs on the default gain.
                Assert.Contains(I18nHelper.GetMessage("Setup.UseDefaultGainReplaceNotMeasuredRefrenceGainOfDyeA", "FAM"), result.Messages);
                // With no measured reference gain for FAM, channel 0 gets the application's
                // default gain, and a message says so.
                Assert.Equal(AppConsts.DefaultGain, exper.Calibration.Gain.Gains[0]);

                exper.Detector_Collection.Clear();
                result = exper.PrepareRunAndValidate(instrument);
                Assert.False(result.CanRun);
                // Without detectors, validation stops with this single message.
                Assert.Equal(new[] { I18nHelper.GetMessage("Setup.PleaseSetDetector") }, result.Messages);

                exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
                // A new experiment with detectors but no used wells gets only the plate message.
                Assert.Equal(new[] { I18nHelper.GetMessage("Setup.PleaseSetPlate") }, exper.PrepareRunAndValidate(instrument).Messages);

                var crosstalk = ExperimentEditor.CreateCrosstalkCorrectionParameterMeasurementExperiment(PlateType.Pt96);
                var task = new DetectorTask();
                task.AddAssayTask(crosstalk.Detector_Collection[0].Assays[0], AssayTaskType.Unknown);
                task.AddAssayTask(crosstalk.Detector_Collection[1].Assays[0], AssayTaskType.Unknown);
                crosstalk.Plate.Wells[0].Tasks.Add(task);
                // One well holding assays of two dyes breaks the calibration rule of one dye per
                // well.
                Assert.Equal(new[] { I18nHelper.GetMessage("Setup.AWellCanOnlyBePlacedADye") }, crosstalk.PrepareRunAndValidate(instrument).Messages);
            }

            using (var noSerial = new Bench(""))
            {
                // An empty instrument serial fails before validation with ArgumentNullException on
                // the serialNo parameter.
                var ex = Assert.Throws<ArgumentNullException>(() => TestEnvironment.CreateAbsolute().PrepareRunAndValidate(noSerial.Inst));
                Assert.Equal("serialNo", ex.ParamName);
            }
        }

        [Fact]
        public void ExperimentHelper_follows_the_reference_dye_and_the_Ct_algorithm()
        {
            var exper = TestEnvironment.CreateAbsolute();
            // Without a passive reference dye name, there is no reference detector.
            Assert.Null(exper.GetReferenceDyeDetector());
            exper.Experiment_Property.PassiveReferenceDyeName = "ROX";
            var detector = exper.GetReferenceDyeDetector();
            Assert.Equal("ROX", detector.Assays[0].DyeName);
            Assert.Equal(I18nHelper.GetMessage("TargetName.ReferenceDye"), detector.Name);
            // Asking again returns the same detector instance, not a new one.
            Assert.Same(detector, exper.GetReferenceDyeDetector());
            exper.Experiment_Property.PassiveReferenceDyeName = "HEX";
            // Changing the dye name changes the dye of the detector returned.
            Assert.Equal("HEX", exper.GetReferenceDyeDetector().Assays[0].DyeName);
            exper.Experiment_Property.PassiveReferenceDyeName = null;
            Assert.Null(exper.GetReferenceDyeDetector());

            var setting = AnalysisHelper.CreateDefaultAnalysisSetting(exper).CtSetting;
            Assert.Equal(AlgorithmManager.DefaultCtAlgorithmName, setting.AlgorithmName);
            // The default Ct algorithm allows editing the threshold but not the baseline.
            Assert.False(setting.CanEditBaseline());
            Assert.True(setting.CanEditThreshold());
            setting.AlgorithmName = "NoSuchAlgorithm";
            Assert.False(setting.CanEditBaseline());
            // An unknown algorithm name allows neither.
            Assert.False(setting.CanEditThreshold());
        }
    }
}
