/*
 * Tests for saving, loading, upgrading and archiving experiment files, and for the recent-open
 * lists those files feed. ExperimentFiles builds the shared inputs: a short finished run, and a
 * unique path under the experiment directory so that tests never overwrite each other's files.
 * Each test class calls TestEnvironment.Ensure in its constructor. xUnit builds a new instance for
 * every test, so this setup runs before each one. The recent-list tests also clear the 96-well and
 * 48-well lists first, because those lists live in shared configuration.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.Configs;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using PellaRa.LineGene.Services.Impl;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    /// <summary>
    /// Experiments for the file tests: the absolute setup run on the stand-in.
    /// </summary>
    internal static class ExperimentFiles
    {
        /// <summary>
        /// The absolute setup after a short run on the instrument stand-in.
        /// </summary>
        public static Experiment CreateFinished()
        {
            // A finished run is needed wherever RunInfo start and end times or raw data are read,
            // as in the save-name and archive tests.
            var exper = TestEnvironment.CreateAbsolute();
            // Stage 1 is cut to 3 cycles so that the run on the bench ends quickly while still
            // producing reads.
            exper.Run_Program.Stages[1].CycleCount = 3;
            // The bench is disposed right after the run. The returned experiment keeps its RunInfo
            // and RawData.
            using (var bench = new Bench())
            {
                bench.Run(exper);
            }
            return exper;
        }

        /// <summary>
        /// The unique name from NewName keeps files from separate tests and runs apart. The caller
        /// passes the extension, so the same helper serves the pcr, tablet and comma-named paths.
        /// </summary>
        public static string NewPath(string ext)
        {
            return Path.Combine(AppHelper.Config.GetExperimentDir(), TestEnvironment.NewName("e") + ext);
        }
    }

    public class ExperimentFileTests
    {
        /// <summary>
        /// The extension is read from the message table, so the tests follow whatever extension the
        /// application is configured to use.
        /// </summary>
        private static readonly string PcrExt = I18nHelper.GetMessage("PcrFileExt.Experiment");

        public ExperimentFileTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void Save_stamps_the_version_and_load_gives_back_the_setup_as_a_stopped_run()
        {
            var exper = TestEnvironment.CreateAbsolute();
            // The archived flag, the Replaying state and the missing column setting are set up on
            // purpose. The load below must clear the flag, report Stopped and fill in the default
            // columns.
            exper.Experiment_Property.Properties.Set("IsArchived", bool.TrueString);
            exper.RunState = RunStatus.Replaying;
            exper.ColumnSetting = null;
            var path = ExperimentFiles.NewPath(PcrExt);
            ExperimentFileHelper.Save(path, exper);

            var loaded = ExperimentFileHelper.AutoLoad(path);
            // Save writes the version property, so the loaded copy carries it even though the
            // source never set it.
            Assert.Equal("20201031", loaded.Experiment_Property.Properties.Get("FileVersion"));
            Assert.Null(loaded.Experiment_Property.Properties.Get("IsArchived"));
            Assert.Equal(RunStatus.Stopped, loaded.RunState);
            Assert.Equal(ColumnHelper.ColumnSetting.Columns.Select(x => x.Name), loaded.ColumnSetting.Columns.Select(x => x.Name));
            Assert.Equal(exper.Experiment_Property.Name, loaded.Experiment_Property.Name);
            // The first three wells hold the standards. Wells 4 and 5 have no known concentration,
            // so they read back as 0.
            Assert.Equal(new[] { 1e6, 1e5, 1e4, 0, 0 }, loaded.Plate.Wells.Take(5).Select(w => w.Tasks[0].KnownConcentration));
            // The assay in a loaded well task must be the same object as the one in the loaded
            // detector, not a separate copy. This shows that references are re-linked on load.
            Assert.Same(loaded.Detector_Collection[0].Assays[0], loaded.Plate.Wells[3].Tasks[0].AssayTasks[0].Assay);

            // A missing path fails with FileNotFoundException instead of returning null.
            Assert.Throws<FileNotFoundException>(() => ExperimentFileHelper.Load(path + ".missing"));

            // A replaying run with reads is analysed as it is loaded.
            var run = AnalysisRuns.Absolute;
            run.RunState = RunStatus.Replaying;
            // An empty result is saved with the run, so the non-empty WcResults below can only
            // come from analysis during Load.
            run.Analysis.Result = new AnalysisResult();
            ExperimentFileHelper.Save(path, run);
            Assert.NotEmpty(ExperimentFileHelper.Load(path).Analysis.Result.WcResults);
        }

        [Fact]
        public void The_tablet_format_is_json_and_auto_load_reads_it_back_by_its_extension()
        {
            var exper = TestEnvironment.CreateAbsolute();
            exper.Experiment_Property.Properties.Set("IsArchived", bool.TrueString);
            var path = ExperimentFiles.NewPath(I18nHelper.GetMessage("PcrFileExt.Android"));
            ExperimentFileHelper.SaveAndroidExperiment(path, exper);

            // The tablet format is plain JSON, so its fields are checked directly instead of
            // through the loader.
            var json = JObject.Parse(File.ReadAllText(path));
            Assert.Equal(96, (int)json["WellCount"]);
            Assert.Equal("Absolute", (string)json["ExperimentType"]);
            // Only the 5 wells that hold tasks are written, not all 96 wells of the plate.
            Assert.Equal(5, json["Wells"].Count());
            Assert.Equal("Standard", (string)json["Wells"][0]["Tasks"][0]["AssayTasks"][0]["TaskType"]);
            Assert.Equal(exper.Experiment_Property.Name, ExperimentFileHelper.LoadAndroid(path).Name);

            // AutoLoad picks the reader from the extension. Here it reaches the tablet reader and
            // still drops the archived flag.
            var loaded = ExperimentFileHelper.AutoLoad(path);
            Assert.Null(loaded.Experiment_Property.Properties.Get("IsArchived"));
            Assert.Equal(exper.Detector_Collection[0].Name, loaded.Detector_Collection[0].Name);
            Assert.Equal(exper.Sample_Collection.Select(x => x.SampleId), loaded.Sample_Collection.Select(x => x.SampleId));
            Assert.Equal(new[] { 1e6, 1e5, 1e4, 0, 0 }, loaded.Plate.Wells.Take(5).Select(w => w.Tasks[0].KnownConcentration));
            // Well 5 (index 4) keeps its Negative task type through the round trip.
            Assert.Equal(AssayTaskType.Negative, loaded.Plate.Wells[4].Tasks[0].TaskType);
            Assert.Throws<FileNotFoundException>(() => ExperimentFileHelper.LoadAndroid(path + ".missing"));
        }

        [Fact]
        public void The_save_file_name_gets_the_run_start_time_once()
        {
            var exper = ExperimentFiles.CreateFinished();
            exper.Experiment_Property.Name = "Run: A";
            // The colon is removed from the name, and the run start time is appended with an
            // underscore.
            Assert.Equal(string.Format("Run A_{0:yyyyMMdd_HHmmss}", exper.RunInfo.StartTime), ExperimentFileHelper.GetSaveFileName(exper));
            exper.Experiment_Property.Name = "Run 202103";
            // This name comes back unchanged, so no second time stamp is added.
            Assert.Equal("Run 202103", ExperimentFileHelper.GetSaveFileName(exper));
            exper.Experiment_Property.Name = null;
            // With no name, only the start-time stamp remains.
            Assert.Matches(@"^\d{8}_\d{6}$", ExperimentFileHelper.GetSaveFileName(exper));
            var setup = TestEnvironment.CreateAbsolute();
            setup.Experiment_Property.Name = "Setup";
            // An experiment that has not run gets no time stamp.
            Assert.Equal("Setup", ExperimentFileHelper.GetSaveFileName(setup));
        }

        [Fact]
        public void An_older_file_runs_the_upgrade_steps_above_its_version()
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Relative, PlateType.Pt96);
            var detector = exper.Detector_Collection[0];
            // A second assay is added to the same detector, and both go into well A1. That gives
            // the upgrade steps a two-assay detector to split.
            detector.Assays.Add(exper.CreateAssay(detector));
            exper.Plate.Wells[0].Tasks.AddAssayTask(detector.Assays[0], AssayTaskType.Unknown, 0);
            exper.Plate.Wells[0].Tasks.AddAssayTask(detector.Assays[1], AssayTaskType.Unknown, 0);
            var newPath = ExperimentFiles.NewPath(PcrExt);
            ExperimentFileHelper.Save(newPath, exper);
            var oldPath = ExperimentFiles.NewPath(PcrExt);
            // The version is cleared, and the file is written through the raw model saver instead
            // of ExperimentFileHelper.Save, which would stamp the version again. The file
            // therefore loads as an older version.
            exper.Experiment_Property.Properties.Set("FileVersion", null);
            ModelFileHelper.CreateModelFile<Experiment>(oldPath).Save(exper);

            var current = ExperimentFileHelper.Load(newPath);
            Assert.Single(current.Detector_Collection);
            // A current-version file keeps the single detector with both of its assays.
            Assert.Equal(detector.Assays.Select(x => x.Name), current.Detector_Collection[0].Assays.Select(x => x.Name));

            // 20111221 names the assays GOI and HKG; 20120521 moves HKG into an endogenous control.
            var old = ExperimentFileHelper.Load(oldPath);
            Assert.Equal(2, old.Detector_Collection.Count);
            var control = old.Detector_Collection[1];
            Assert.True(control.IsEndogenousControl);
            // The control detector is named from the original detector plus the HKG constant, and
            // it holds the dye of the second assay.
            Assert.Equal(detector.Name + AppConsts.HKG, control.Name);
            Assert.Equal(detector.Assays[1].DyeName, control.Assays.Single().DyeName);
            // After the upgrade, well A1 has one task per detector, in the order original first
            // and control second.
            Assert.Equal(new[] { detector.Name, control.Name }, old.Plate.Wells[0].Tasks.Select(x => x.Detector.Name));
            Assert.Equal("REF.", old.GetReferenceSampleId());
        }

        [Fact]
        public void Archive_saves_a_dated_marked_copy_of_a_finished_run_and_refuses_the_rest()
        {
            // The cast gives access to Set, so the archive directory can be changed for this test.
            var config = (GenericUserConfig)AppHelper.UserConfig;
            var archiveDir = Path.Combine(TestEnvironment.WorkRoot, TestEnvironment.NewName("archive"));
            var exper = ExperimentFiles.CreateFinished();
            config.Set("experiment_archived_directory", "");
            // With the archive directory set empty, Archive must throw a plain Exception before
            // writing anything.
            Assert.Throws<Exception>(() => ExperimentArchiveService.Archive(exper));
            config.Set("experiment_archived_directory", archiveDir);

            var path = ExperimentArchiveService.Archive(exper);
            var end = exper.RunInfo.EndTime;
            // The archive path is built as archive directory, then a year folder, then a
            // year-and-month folder. The file name is the end time to the second, the instrument
            // text, the experiment name and the archive extension.
            Assert.Equal(Path.Combine(archiveDir, end.ToString("yyyy"), end.ToString("yyyyMM"),
                end.ToString("yyyyMMddHHmmss") + "-LGQ960400001-" + exper.Experiment_Property.Name + I18nHelper.GetMessage("PcrFileExt.Archived")), path);
            // Archive leaves the experiment in memory unmarked. Only the written copy carries
            // IsArchived and ArchivedTime.
            Assert.Null(exper.Experiment_Property.Properties.Get("IsArchived"));
            var archived = ExperimentFileHelper.Load(path);
            Assert.Equal(bool.TrueString, archived.Experiment_Property.Properties.Get("IsArchived"));
            Assert.NotNull(archived.Experiment_Property.Properties.Get("ArchivedTime"));
            Assert.Equal(exper.RawData.Count, archived.RawData.Count);

            // A second archive of the same run is refused with an ApplicationException whose
            // message names the earlier archive path.
            var ex = Assert.Throws<ApplicationException>(() => ExperimentArchiveService.Archive(exper));
            Assert.Equal(I18nHelper.GetMessage("FailedToArchivedBecauseOfExperimentHasArchivedA", path), ex.Message);
            exper.RunState = RunStatus.Running;
            // A running experiment and a stopped setup that never ran are both refused.
            Assert.Throws<Exception>(() => ExperimentArchiveService.Archive(exper));
            var setup = TestEnvironment.CreateAbsolute();
            setup.RunState = RunStatus.Stopped;
            Assert.Throws<Exception>(() => ExperimentArchiveService.Archive(setup));
        }
    }

    public class RecentOpenExperTests
    {
        public RecentOpenExperTests()
        {
            TestEnvironment.Ensure();
            // Both well-count lists are emptied so that each test sees only the entries it opens
            // itself.
            RecentOpenExperHelper.ClearRecentOpenExperItems(96);
            RecentOpenExperHelper.ClearRecentOpenExperItems(48);
        }

        /// <summary>
        /// The experiment is saved under a fresh path, so every call gives a distinct recent-list
        /// entry even for the same experiment.
        /// </summary>
        private static string SaveNew(Experiment exper)
        {
            var path = ExperimentFiles.NewPath(I18nHelper.GetMessage("PcrFileExt.Experiment"));
            ExperimentFileHelper.Save(path, exper);
            return path;
        }

        [Fact]
        public void Opened_experiments_and_templates_are_listed_by_well_count_until_cleared()
        {
            var exper = TestEnvironment.CreateAbsolute();
            var path96 = SaveNew(exper);
            var path48 = SaveNew(ExperimentEditor.CreateExperiment(ExperimentType.Melt, PlateType.Pt48));
            var name = TestEnvironment.NewName("t");
            var templatePath = ExperimentTemplateService.GetTemplateFullPath("Tests", name);
            // The template is saved with target and plate contents, so the experiment reopened
            // from the template still has a plate.
            ServiceHelper.GetExperimentTemplateService().Save("Tests", templatePath, exper, ExperTemplateContents.Target | ExperTemplateContents.Plate, false);
            var androidPath = ExperimentFiles.NewPath(I18nHelper.GetMessage("PcrFileExt.Android"));
            ExperimentFileHelper.SaveAndroidExperiment(androidPath, exper);

            // Opening through the helper also returns the experiment. Its 5 wells with tasks show
            // it was loaded in full.
            Assert.Equal(5, RecentOpenExperHelper.Open(path96).Plate.Wells.Count(w => w.Tasks.Count > 0));
            RecentOpenExperHelper.Open(path48);
            Assert.Equal("Tests", RecentOpenExperHelper.Open("Tests", name).TemplateSetting.TemplateCategory);
            // The tablet file is opened too, but the 96-well list checked below holds only the pcr
            // file and the template.
            Assert.Equal(96, RecentOpenExperHelper.OpenAndroid(androidPath).WellCount);

            var items = RecentOpenExperHelper.GetRecentOpenExperItems(96).ToArray();
            // Entries are kept per well count, in the order they were opened, oldest first.
            Assert.Equal(new[] { path96, templatePath }, items.Select(x => x.FilePath));
            Assert.True(items[1].IsTemplate());
            Assert.Equal(name, items[1].TemplateName);
            Assert.Equal(path48, RecentOpenExperHelper.GetRecentOpenExperItems(48).Single().FilePath);
            // A recent item that points to a template reopens it by category and name, and the
            // template name is set on the result.
            var reopened = (Experiment)RecentOpenExperHelper.Open(items[1]);
            Assert.Equal(name, reopened.TemplateSetting.TemplateName);

            RecentOpenExperHelper.ClearRecentOpenExperItems(96);
            Assert.Empty(RecentOpenExperHelper.GetRecentOpenExperItems(96));
            // Clearing the 96-well list leaves the 48-well list untouched.
            Assert.Equal(path48, RecentOpenExperHelper.GetRecentOpenExperItems(48).Single().FilePath);
        }

        [Fact]
        public void A_full_list_keeps_the_newest_twenty()
        {
            var exper = TestEnvironment.CreateAbsolute();
            // The list limit plus one files are opened. With a limit of twenty, that is 21 opens.
            var paths = Enumerable.Range(0, RecentOpenExperHelper.MaxRecentOpenExperCount + 1).Select(i => SaveNew(exper)).ToArray();
            foreach (var path in paths)
            {
                RecentOpenExperHelper.Open(path);
            }
            // The first path opened drops out, and the other twenty keep their opening order.
            Assert.Equal(paths.Skip(1), RecentOpenExperHelper.GetRecentOpenExperItems(96).Select(x => x.FilePath));
        }

        [Fact]
        public void A_path_with_a_comma_is_listed()
        {
            // The file name holds a comma. It must come back as one whole path, so the stored list
            // has to keep commas inside a path.
            var path = ExperimentFiles.NewPath(",1" + I18nHelper.GetMessage("PcrFileExt.Experiment"));
            ExperimentFileHelper.Save(path, TestEnvironment.CreateAbsolute());
            RecentOpenExperHelper.Open(path);
            Assert.Equal(path, RecentOpenExperHelper.GetRecentOpenExperItems(96).Single().FilePath);
        }
    }
}
