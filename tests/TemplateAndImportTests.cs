/*
 * Tests of experiment templates, XML experiment import and the target library editor. One prepared
 * experiment is saved as templates with three sets of content flags and reopened, showing what
 * each flag keeps or drops. The templates are then listed both directly and through the template
 * list file. LoadXml wraps an Experiment fragment in a Root document, writes it to a temp file and
 * reads it with XmlExperSerializer for a given plate type. The target library test repeats save,
 * reload, backup and restore for four experiment types.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using PellaRa.LineGene.Services.Impl;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    public class TemplateAndImportTests
    {
        public TemplateAndImportTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void Templates_keep_what_their_contents_flags_choose_and_are_listed()
        {
            var service = ServiceHelper.GetExperimentTemplateService();
            // The source experiment carries a sample, a standard task, a reference Ct, a negative
            // judgement setting, custom gains and a threshold, so each content flag has something
            // to keep or drop.
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
            var assay = exper.Detector_Collection[0].Assays[0];
            exper.Sample_Collection.Add(exper.CreateSample("S1"));
            exper.Plate.Wells[0].SampleId = "S1";
            exper.Plate.Wells[0].Tasks.AddAssayTask(assay, AssayTaskType.Standard, 100);
            assay.ReferenceCt = 35;
            exper.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting(1, 38, NegativeJudgementTargets.None);
            exper.Calibration.Gain.Gains = new byte[] { 11, 12, 13, 14 };
            exper.Analysis.Setting = AnalysisHelper.CreateDefaultAnalysisSetting(exper);
            exper.Analysis.Setting.CtSetting.AssaySettings.Add(new CtAssayAnalysisSetting { DetectorName = "D", Threshold = 123 });

            var category = TestEnvironment.NewName("cat");
            // Target and Program are in every save, and the three templates differ only in their
            // extra flags.
            var basic = ExperTemplateContents.Target | ExperTemplateContents.Program;
            var saves = new[]
            {
                ("all", basic | ExperTemplateContents.Sample | ExperTemplateContents.Plate | ExperTemplateContents.Gain
                    | ExperTemplateContents.ThresholdAndBaseline | ExperTemplateContents.YinAndYangParam),
                ("plate", basic | ExperTemplateContents.Plate),
                ("basic", basic),
            };
            foreach (var (name, contents) in saves)
            {
                // The path comes from GetTemplateFullPath for the category and name. The last
                // argument is false here, while the tablet save below passes true.
                service.Save(category, ExperimentTemplateService.GetTemplateFullPath(category, name), exper, contents, false);
            }
            // Saving templates leaves the source experiment's samples as they were.
            Assert.Single(exper.Sample_Collection);
            var tabletPath = Path.Combine(AppHelper.Config.GetTempDir(), TestEnvironment.NewName("t") + I18nHelper.GetMessage("PcrFileExt.AndroidTemplate"));
            service.Save(category, tabletPath, exper, basic, true);
            // The tablet file is read back through AutoLoad and holds no samples and one detector.
            var tablet = ExperimentFileHelper.AutoLoad(tabletPath);
            Assert.Empty(tablet.Sample_Collection);
            Assert.Single(tablet.Detector_Collection);

            var all = service.Open(category, "all");
            // Opening names the experiment with the template name and an underscore, and sets the
            // template category.
            Assert.StartsWith("all_", all.Experiment_Property.Name);
            Assert.Equal(category, all.TemplateSetting.TemplateCategory);
            Assert.Equal("S1", all.Plate.Wells[0].SampleId);
            Assert.Equal(100, all.Plate.Wells[0].Tasks[0].KnownConcentration);
            Assert.Equal(new byte[] { 11, 12, 13, 14 }, all.Calibration.Gain.Gains);
            Assert.Equal(35, all.Detector_Collection[0].Assays[0].ReferenceCt);
            // The Gain and YinAndYangParam flags turn on the matching TemplateSetting switches.
            Assert.True(all.TemplateSetting.IsUseTemplateGain && all.TemplateSetting.IsUseYinAndYangParam);
            // The threshold of 123 moves into TemplateSetting.AssaySettings, while
            // Analysis.Setting is cleared and the run state is reset to Unknown.
            Assert.Contains(all.TemplateSetting.AssaySettings, x => x.Threshold == 123);
            Assert.Null(all.Analysis.Setting);
            Assert.Equal(RunStatus.Unknown, all.RunState);

            var plate = service.Open(category, "plate");
            Assert.Empty(plate.Sample_Collection);
            // Plate without Sample keeps the well's task but clears its sample ID and the sample
            // list.
            Assert.Null(plate.Plate.Wells[0].SampleId);
            Assert.Single(plate.Plate.Wells[0].Tasks);

            var basicExper = service.Open(category, "basic");
            Assert.Empty(basicExper.Plate.Wells[0].Tasks);
            Assert.Single(basicExper.Detector_Collection);
            // Only target and program survive. The program keeps its three steps, and the gains
            // fall back to the values of a new CaliGain.
            Assert.Equal(3, basicExper.Run_Program.Stages.Sum(x => x.Steps.Count));
            Assert.Equal(new CaliGain().Gains, basicExper.Calibration.Gain.Gains);
            // Without their flags, the reference Ct, the default negative judgement and the
            // template assay settings all come back null.
            Assert.Null(basicExper.Detector_Collection[0].Assays[0].ReferenceCt);
            Assert.Null(basicExper.AnalysisSetting2.DefaultNegativeJudgementSetting);
            Assert.Null(basicExper.TemplateSetting.AssaySettings);
            Assert.False(basicExper.TemplateSetting.IsUseTemplateGain || basicExper.TemplateSetting.IsUseYinAndYangParam);

            Assert.Contains(category, service.GetTemplateCategries());
            // The templates were saved as all, plate, basic but are listed as all, basic, plate.
            Assert.Equal(new[] { "all", "basic", "plate" }, service.GetAllTemplates().Where(x => x.Key == category).Select(x => x.Value));
            // A name with no template file throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => service.Open(category, "none"));

            // The list file names templates of any folder; a well count limits a line to that plate size.
            var dir = AppHelper.Config.GetTemplateDir();
            var listPath = Path.Combine(dir, TemplateListFileHelper.FileName);
            // Each line holds a name, a category, a path and an optional well count. The paths p96
            // and p48 are not real files.
            File.WriteAllLines(listPath, new[]
            {
                "all," + category + "," + ExperimentTemplateService.GetTemplateFullPath(category, "all"),
                "plate," + category + ",p96,96",
                "basic," + category + ",p48,48",
            });
            try
            {
                var items = service.GetAllTemplates(96).ToArray();
                // With 96 wells, the line without a count and the one for 96 are listed and the
                // 48-well line is left out. A missing count reads as 0.
                Assert.Equal(new[] { "all", "plate" }, items.Select(x => x.TemplateName));
                Assert.Equal(new[] { 0, 96 }, items.Select(x => x.WellCount));
                Assert.All(items, x => Assert.Equal(category, x.TemplateCategory));
                // The file path is returned as written in the list line, without checking that it
                // exists.
                Assert.Equal("p48", service.GetAllTemplates(48).Last().FilePath);
                // A listed entry can be opened by its category and name.
                Assert.NotNull(service.Open(items[0].TemplateCategory, items[0].TemplateName));
            }
            finally
            {
                // The list file is deleted in finally so that it does not affect later listings.
                File.Delete(listPath);
            }
        }

        private static Experiment LoadXml(string experimentXml, PlateType plateType)
        {
            var path = Path.Combine(AppHelper.Config.GetTempDir(), TestEnvironment.NewName("exper") + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The fragment sits inside a Root element after an XML declaration. With no Experiment
            // element under Root, the loader returns null, as the last check of the next test
            // shows.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Root>\n" + experimentXml + "\n</Root>\n");
            return new XmlExperSerializer().Load(path, plateType);
        }

        [Fact]
        public void Experiment_xml_gives_program_detectors_wells_gains_and_thresholds()
        {
            // Detectors 1 and 2 share the name HBV, and the two tasks of well A1 point at them, so
            // the import has to merge both.
            var exper = LoadXml(@"<Experiment Type=""Absolute"" Name=""Imported"" Comment=""from xml"">
  <ReferenceDye>ROX</ReferenceDye>
  <ConcentrationUnit>copies/ml</ConcentrationUnit>
  <Protocol>
    <Hotlid>105</Hotlid>
    <LiqQuant>25</LiqQuant>
    <Stages>
      <Stage Type=""Quantification"">
        <CycleCount>35</CycleCount>
        <Steps>
          <Step Temp=""95"" Time=""00:00:15"" Rate=""4"" Sampling=""false"" />
          <Step Temp=""60"" Time=""00:00:30"" Rate=""3.5"" Sampling=""true"">
            <GradTemp>2</GradTemp>
          </Step>
        </Steps>
      </Stage>
      <Stage Type=""Melt"">
        <StepTemp>0.5</StepTemp>
        <StepHoldingTime>00:00:10</StepHoldingTime>
        <Steps>
          <Step Temp=""95"" Time=""00:00:05"" Rate=""0.2"" Sampling=""true"">
            <Dissociation>true</Dissociation>
          </Step>
        </Steps>
      </Stage>
      <Stage Type=""End"">
        <Steps>
          <Step Temp=""8"" Time=""00:00:01"" Rate=""4"" Sampling=""false"" />
        </Steps>
      </Stage>
    </Stages>
  </Protocol>
  <Detectors>
    <Detector Id=""1"" Name=""HBV"" Dye=""FAM"" />
    <Detector Id=""2"" Name=""HBV"" Dye=""HEX"" />
    <Detector Id=""3"" Name=""IC"" Dye=""CY5"" />
  </Detectors>
  <Wells>
    <Well Name=""A1"" SampleId=""Std1"">
      <Tasks>
        <Task DetectorId=""1"" Type=""Standard"">
          <Concentration>1000</Concentration>
        </Task>
        <Task DetectorId=""2"" Type=""Unknown"" />
      </Tasks>
    </Well>
    <Well Name=""B2"" SampleId=""P1"">
      <Tasks>
        <Task DetectorId=""3"" Type=""Negative"" />
      </Tasks>
    </Well>
  </Wells>
  <Gain Type=""Custom"">
    <CustomGains>10, 20, 30, 40</CustomGains>
    <AutoGainTargetIntensities>1000,2000</AutoGainTargetIntensities>
  </Gain>
  <Thresholds>
    <Threshold AutomaticThreshold=""false"" ChannelIndex=""2"" DetectorName=""IC"">150</Threshold>
  </Thresholds>
</Experiment>", PlateType.Pt96);

            Assert.Equal("Imported", exper.Experiment_Property.Name);
            Assert.Equal("from xml", exper.Experiment_Property.Comment);
            Assert.Equal("ROX", exper.Experiment_Property.PassiveReferenceDyeName);
            Assert.Equal("copies/ml", exper.Experiment_Property.ConcentrationUnit);
            var program = exper.Run_Program;
            // Hotlid 105 switches the cover on at that temperature, and LiqQuant becomes the tube
            // volume.
            Assert.True(program.IsCoverEnabled);
            Assert.Equal(105, program.CoverTemp);
            Assert.Equal(25, program.TubeVolume);
            Assert.Equal(new[] { RunStageType.Quantification, RunStageType.Melt, RunStageType.End }, program.Stages.Select(x => x.StageType).ToArray());
            var quan = program.Stages[0];
            Assert.Equal(35, quan.CycleCount);
            // The hh:mm:ss times give the holding seconds. Sampling becomes IsScan and Rate
            // becomes the ramp rate.
            Assert.Equal(new[] { 15, 30 }, quan.Steps.Select(x => x.HoldingSeconds));
            Assert.True(quan.Steps[1].IsScan && !quan.Steps[0].IsScan);
            Assert.Equal(3.5, quan.Steps[1].RampRate);
            Assert.Equal(2, quan.Steps[1].GradTemp);
            // The melt stage's StepHoldingTime stays on the stage, while its StepTemp of 0.5 is
            // found on the step.
            Assert.Equal(10, program.Stages[1].StepHoldingSeconds);
            Assert.Equal(0.5, program.Stages[1].Steps[0].StepTemp);
            Assert.True(program.Stages[1].Steps[0].IsDissociation);
            // The End step's one-second time reads as int.MaxValue.
            Assert.Equal(int.MaxValue, program.Stages[2].Steps[0].HoldingSeconds);

            // The two HBV detectors become one detector with FAM and HEX assays.
            Assert.Equal(new[] { "HBV", "IC" }, exper.Detector_Collection.Select(x => x.Name));
            Assert.Equal(new[] { "FAM", "HEX" }, exper.Detector_Collection[0].Assays.Select(x => x.DyeName));
            var a1 = exper.Plate.Wells.First(x => x.Name == "A1");
            Assert.Equal("Std1", a1.SampleId);
            // The tasks for detectors 1 and 2 merge into one task that holds both task types, with
            // the standard's 1000 as the known concentration.
            Assert.Single(a1.Tasks);
            Assert.Equal(new[] { AssayTaskType.Standard, AssayTaskType.Unknown }, a1.Tasks[0].AssayTasks.Select(x => x.TaskType).ToArray());
            Assert.Equal(1000, a1.Tasks[0].KnownConcentration);
            Assert.Equal("IC", exper.Plate.Wells.First(x => x.Name == "B2").Tasks[0].DetectorName);
            // Samples are made from the wells' sample IDs and listed as P1 then Std1, though the
            // wells give Std1 first.
            Assert.Equal(new[] { "P1", "Std1" }, exper.Sample_Collection.Select(x => x.SampleId));

            Assert.Equal(GainType.Custom, exper.Calibration.Gain.GainType);
            // The spaced list "10, 20, 30, 40" parses to four gains, and the next channel holds
            // AppConsts.DefaultGain.
            Assert.Equal(new byte[] { 10, 20, 30, 40, AppConsts.DefaultGain }, exper.Calibration.Gain.Gains.Take(5));
            // Two target intensities are read and the next slot is 0.
            Assert.Equal(new double[] { 1000, 2000, 0 }, exper.Calibration.Gain.AutoGainTargetIntensities.Take(3));
            var threshold = exper.AnalysisSetting2.AssaySettings.Single();
            // The threshold keeps its detector name, channel index 2, value 150 and the manual
            // setting.
            Assert.Equal(("IC", (byte)2, 150.0, false), (threshold.DetectorName, threshold.ChannelIndex, threshold.Threshold, threshold.AutomaticThreshold));
        }

        [Fact]
        public void Experiment_xml_detectors_follow_the_experiment_type()
        {
            const string detectors = @"<Detectors>
    <Detector Id=""1"" Name=""G1"" Dye=""FAM"">
      <EndogenousControl>true</EndogenousControl>
    </Detector>
    <Detector Id=""2"" Name=""G1"" Dye=""HEX"" />
  </Detectors>";
            var snp = LoadXml(@"<Experiment Type=""SNP"" Name=""s"">" + detectors + "</Experiment>", PlateType.Pt48);
            // SNP merges the two same-named dyes into one detector. With no Protocol element, the
            // program has no stages.
            Assert.Equal(new[] { "FAM", "HEX" }, snp.Detector_Collection.Single().Assays.Select(x => x.DyeName));
            Assert.Empty(snp.Run_Program.Stages);

            var relative = LoadXml(@"<Experiment Type=""Relative"" Name=""r"">" + detectors + "</Experiment>", PlateType.Pt48);
            // Relative keeps each dye as its own detector with its EndogenousControl flag, and a
            // missing flag reads as false.
            Assert.Equal(2, relative.Detector_Collection.Count);
            Assert.Equal(new[] { true, false }, relative.Detector_Collection.Select(x => x.IsEndogenousControl));

            // Elements written back to back are each read.
            var packed = LoadXml(@"<Experiment Type=""Absolute"" Name=""p""><ReferenceDye>ROX</ReferenceDye><ConcentrationUnit>copies/ml</ConcentrationUnit></Experiment>", PlateType.Pt48);
            Assert.Equal("copies/ml", packed.Experiment_Property.ConcentrationUnit);

            // An SNP detector with a single dye throws a plain Exception with this message.
            var ex = Assert.Throws<Exception>(() => LoadXml(@"<Experiment Type=""SNP"" Name=""s"">
  <Detectors>
    <Detector Id=""1"" Name=""G1"" Dye=""FAM"" />
  </Detectors>
</Experiment>", PlateType.Pt48));
            Assert.Equal("Detectors of SNP is wrong.", ex.Message);
            // A root with no Experiment element gives null.
            Assert.Null(LoadXml("<Other />", PlateType.Pt48));
        }

        [Fact]
        public void Target_library_of_each_type_saves_its_targets_and_restores_an_edited_one()
        {
            // For each type, a new detector with one extra assay is saved and reloaded, then
            // backed up, edited and restored.
            foreach (var type in new[] { ExperimentType.Absolute, ExperimentType.Relative, ExperimentType.SNP, ExperimentType.HRM })
            {
                var editor = new TargetLibraryEditor(type, PlateType.Pt96);
                var detector = editor.CreateDetector();
                detector.Name = TestEnvironment.NewName("target");
                editor.Detectors.Add(detector);
                editor.CurrentDetector = detector;
                var count = detector.Assays.Count;
                // The second argument to CreateAssay is true only for SNP.
                detector.Assays.Add(editor.CreateAssay("Tube2", type == ExperimentType.SNP));
                editor.Save();

                // A new editor reloads the library from its file, and the detector is found by its
                // generated name.
                editor = new TargetLibraryEditor(type, PlateType.Pt96);
                var saved = editor.Detectors.Single(x => x.Name == detector.Name);
                Assert.Equal(count + 1, saved.Assays.Count);
                // Every saved assay's dye is one of the editor's dyes.
                Assert.All(saved.Assays, x => Assert.Contains(x.Dye, editor.Dyes));

                editor.CurrentDetector = saved;
                editor.BackupCurrentDetector();
                saved.Name = "edited";
                saved.Assays.Clear();
                // Restore brings back the name and every assay removed after
                // BackupCurrentDetector.
                editor.RestoreCurrentDetector();
                Assert.Equal(detector.Name, saved.Name);
                Assert.Equal(count + 1, saved.Assays.Count);
                Assert.All(saved.Assays, x => Assert.Contains(x.Dye, editor.Dyes));
            }

            // A relative library saved before 2012-06-07 is not read.
            var props = new StringProperties();
            props.Set("SaveTime", "2012/06/06 10:00:00");
            // The file still holds the relative detectors saved above, so only the SaveTime
            // property makes the load come back empty.
            AppHelper.ConfigFile.GetRelativeDetectorFile().Save(new TargetLibraryEditor(ExperimentType.Relative, PlateType.Pt96).Detectors, props);
            Assert.Empty(new TargetLibraryEditor(ExperimentType.Relative, PlateType.Pt96).Detectors);
        }
    }
}
