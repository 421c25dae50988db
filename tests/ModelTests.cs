/*
 * Tests of the settings helpers, run against real files: plot minimum intensities that snap to
 * presets, selectable columns saved and reloaded, the default negative judgement file and its type
 * check, and per-instrument reference gains read from a CSV. Each test builds its data, calls a
 * helper and asserts what comes back. The negative judgement test deletes its file at the start
 * and deletes both files at the end, so earlier runs do not change its result.
 */
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so TestEnvironment.Ensure runs before each
        /// one.
        /// </summary>
        public ModelTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void Plot_minimum_intensities_are_kept_per_view_and_snap_to_the_presets()
        {
            var viewState = new ViewState();
            // Nothing has been set yet, so the melt view reads 0.
            Assert.Equal(0, AmplificationPlotMinIntensityHelper.GetIntensityForMeltAnalysis(viewState));
            // The three views keep separate values, and each set value reads back as a larger
            // preset: 7100 becomes 8000, 100 becomes 1000 and 30000 becomes 40000.
            AmplificationPlotMinIntensityHelper.SetIntensityForRun(viewState, 7100);
            AmplificationPlotMinIntensityHelper.SetIntensityForQuanAnalysis(viewState, 100);
            AmplificationPlotMinIntensityHelper.SetIntensityForMeltAnalysis(viewState, 30000);
            Assert.Equal(8000, AmplificationPlotMinIntensityHelper.GetIntensityForRun(viewState));
            Assert.Equal(1000, AmplificationPlotMinIntensityHelper.GetIntensityForQuanAnalysis(viewState));
            Assert.Equal(40000, AmplificationPlotMinIntensityHelper.GetIntensityForMeltAnalysis(viewState));
        }

        [Fact]
        public void Selectable_columns_save_load_and_leave_only_the_other_enum_columns_addable()
        {
            var department = new SelectableColumn(ColumnHelper.ColumnSetting.Columns.First(c => c.Name == KnownColumns.Department));
            department.AddSelectItem("Surgery");
            department.AddSelectItem("Cardiology");
            SelectableColumnHelper.Save(new[] { department });

            var loaded = SelectableColumnHelper.Load().Single();
            Assert.Equal(KnownColumns.Department, loaded.ColumnName);
            Assert.Equal(new[] { "Surgery", "Cardiology" }, loaded.SelectItems);

            // Department is already selected and is left out. Sex is also left out although it was
            // never saved, while Doctor is offered.
            var addable = SelectableColumnHelper.GetAddableColumns(new[] { loaded }).Select(c => c.Name).ToList();
            Assert.Contains(KnownColumns.Doctor, addable);
            Assert.DoesNotContain(KnownColumns.Department, addable);
            Assert.DoesNotContain(KnownColumns.Sex, addable);
        }

        [Fact]
        public void The_default_negative_judgement_setting_saves_loads_and_its_file_refuses_another_model()
        {
            var file = AppHelper.ConfigFile.GetDefaultNegativeJudgementSettingFile();
            // Deleting the file first makes GetDefaultSetting fall back to its defaults of 1000
            // and All.
            FileHelper.Delete(file.FilePath);
            var setting = NegativeJudgementHelper.GetDefaultSetting();
            Assert.Equal(1000, setting.ReferenceConcentration);
            Assert.Equal(NegativeJudgementTargets.All, setting.Judgement);

            NegativeJudgementHelper.SaveDefaultSetting(new NegativeJudgementSetting(500, 35, NegativeJudgementTargets.Ct));
            setting = NegativeJudgementHelper.GetDefaultSetting();
            Assert.Equal(500, setting.ReferenceConcentration);
            Assert.Equal(35, setting.ReferenceCt);
            Assert.Equal(NegativeJudgementTargets.Ct, setting.Judgement);
            // Saving stamps a SaveTime property into the file alongside the model.
            Assert.NotNull(file.Load().Properties.Get("SaveTime"));

            using (var stream = File.OpenRead(file.FilePath))
            {
                Assert.Equal(typeof(NegativeJudgementSetting), ModelFileHelper.DetectModelType(stream));
                // DetectModelType leaves the stream at position 0, so the caller can go on reading
                // the same stream from the start.
                Assert.Equal(0, stream.Position);
            }
            AppHelper.ConfigFile.GetQcSettingFile().Save(new QcSetting());
            // After the file is overwritten with a QC setting file, loading fails with
            // InvalidDataException instead of returning a model of another type.
            File.Copy(AppHelper.ConfigFile.GetQcSettingFile().FilePath, file.FilePath, true);
            Assert.Throws<InvalidDataException>(() => NegativeJudgementHelper.GetDefaultSetting());
            FileHelper.Delete(file.FilePath);
            FileHelper.Delete(AppHelper.ConfigFile.GetQcSettingFile().FilePath);
        }

        [Fact]
        public void Template_reference_gains_are_read_from_the_instrument_csv()
        {
            var path = AppHelper.Config.GetTemplateReferenceGainFilePath("SN0001");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "category,name,gains\nHBV,Kit A,5,,7\nHBV,Kit B,1,2\n", Encoding.ASCII);
            // The empty cell between 5 and 7 reads as 0, and the gains start after the category
            // and name columns.
            Assert.Equal(new byte[] { 5, 0, 7 }, TemplateReferenceGainHelper.GetGain("SN0001", "HBV", "Kit A"));
            Assert.Null(TemplateReferenceGainHelper.GetGain("SN0001", "HBV", "Kit C"));
            // An unknown kit name gives null, and so does a serial that has no CSV.
            Assert.Null(TemplateReferenceGainHelper.GetGain("SN0002", "HBV", "Kit A"));
        }
    }
}
