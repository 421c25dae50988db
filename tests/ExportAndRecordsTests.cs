/*
 * Tests for the export and record-keeping paths of analysed experiments. These cover which export
 * items each experiment type offers, the tab-separated text export to one file or to a folder, the
 * experiment and template record tables, and the sample query database. The helpers turn a set of
 * export flags into selected items, find a row in the text output by section title and first cell,
 * and parse numbers with the current culture. Tests that need a user answer set
 * TestEnvironment.MsgBox.Answer, which is shared by all tests, and put it back to Yes in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.DataQuery;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    public class ExportAndRecordsTests
    {
        /// <summary>
        /// Setup holds the items every Excel export offers on top of the text items.
        /// </summary>
        private const ExperExportItems Setup = ExperExportItems.Detector | ExperExportItems.Sample | ExperExportItems.Plate | ExperExportItems.RunProgram;
        private const ExperExportItems Quan = ExperExportItems.QuanRawData | ExperExportItems.QuanAmpData | ExperExportItems.QuanResult;
        private const ExperExportItems Hrm = ExperExportItems.HRMRaw | ExperExportItems.HRMAligned | ExperExportItems.HRMDifference;
        /// <summary>
        /// NpoiQuan and NpoiMelt are the result sheets of the NPOI Excel export. The melt sheets
        /// apply only when the run has a melt result.
        /// </summary>
        private const ExperExportItems NpoiQuan = ExperExportItems.EndPointResults | ExperExportItems.QuanAmpResults
            | ExperExportItems.QuanCtResults | ExperExportItems.QuantPlateResults | ExperExportItems.QuanSummary;
        private const ExperExportItems NpoiMelt = ExperExportItems.MeltAmpResults | ExperExportItems.MeltDerResults
            | ExperExportItems.MeltPeakResults | ExperExportItems.MeltPlateResults | ExperExportItems.MeltSummary;

        public ExportAndRecordsTests()
        {
            TestEnvironment.Ensure();
        }

        private static string NewPath(string prefix)
        {
            return Path.Combine(AppHelper.Config.GetTempDir(), TestEnvironment.NewName(prefix));
        }

        /// <summary>
        /// Each export flag included in items becomes a selected item. Its file name is the flag's
        /// name, so a folder export writes, for example, QuanRawData.txt.
        /// </summary>
        private static ExperExportSelectItem[] SelectItems(ExperExportItems items)
        {
            return ExperExportHelper.GetAllExportItems().Where(x => items.HasFlag(x))
                .Select(x => new ExperExportSelectItem(x, ExperExportToTextService.SR(x)) { FileName = x.ToString(), IsSelected = true })
                .ToArray();
        }

        /// <summary>The cells of the first row that starts with the given cell, after the section title.</summary>
        private static string[] Row(string[] lines, ExperExportItems section, string first)
        {
            // The search skips lines until the section title, then takes the first line starting
            // with the given cell and a tab. This matches the cell exactly, so "A1" does not match
            // "A10".
            return lines.SkipWhile(x => x != ExperExportToTextService.SR(section)).First(x => x.StartsWith(first + "\t")).Split('\t');
        }

        private static double Number(string cell)
        {
            // The current culture is used, so a decimal written with that culture's separator
            // parses back.
            return double.Parse(cell, CultureInfo.CurrentCulture);
        }

        [Fact]
        public void Every_text_item_of_an_analysed_absolute_relative_snp_melt_and_hrm_run_exports_to_one_file()
        {
            var expected = new Dictionary<ExperimentType, ExperExportItems>
            {
                { ExperimentType.Absolute, Quan },
                { ExperimentType.Relative, Quan | ExperExportItems.RelativeResult },
                { ExperimentType.SNP, Quan | ExperExportItems.SnpResult },
                { ExperimentType.Melt, Quan | ExperExportItems.MeltRawData | ExperExportItems.MeltResult },
                { ExperimentType.HRM, Quan | ExperExportItems.MeltRawData | Hrm },
            };
            var allItems = ExperExportHelper.GetAllExportItems();
            foreach (var pair in expected)
            {
                var exper = AnalysedExperiment.Create(pair.Key);
                var items = ExperExportHelper.GetAvailableExportTextItems(exper);
                Assert.Equal(pair.Value, items);
                // The melt detail item is added when the run has a melt result, except for HRM.
                var meltDetail = exper.HasMeltResult() && pair.Key != ExperimentType.HRM ? ExperExportItems.MeltDetailResult : ExperExportItems.None;
                Assert.Equal(Setup | items | meltDetail, ExperExportHelper.GetAvailableExportExcelItems(exper));
                // The old Excel format offers the same items as the new one, minus the
                // amplification data.
                Assert.Equal(Setup | items & ~ExperExportItems.QuanAmpData | meltDetail, ExperExportHelper.GetAvailableExportOldExcelItems(exper));
                var npoi = NpoiQuan | (exper.HasMeltResult() ? NpoiMelt : 0)
                    | (pair.Key == ExperimentType.SNP ? ExperExportItems.AllelicDisResults : 0)
                    | (pair.Key == ExperimentType.Relative ? ExperExportItems.GeneExpressionResults : 0);
                Assert.Equal(npoi, ExperExportHelper.GetNPOIAvailableExportExcelItems(exper));

                var file = NewPath("export") + ".txt";
                // The file is written first, so the export must overwrite an existing file. The
                // first line checked below proves the old content is gone.
                File.WriteAllText(file, "stale");
                new ExperExportToTextService(false).Export(exper, SelectItems(items), file);
                var lines = File.ReadAllLines(file);
                var titles = allItems.Select(ExperExportToTextService.SR).ToArray();
                // Sections come in the service's fixed order: raw data, results, then HRM.
                var order = new[] { ExperExportItems.QuanRawData, ExperExportItems.QuanAmpData, ExperExportItems.MeltRawData, ExperExportItems.QuanResult,
                    ExperExportItems.RelativeResult, ExperExportItems.SnpResult, ExperExportItems.MeltResult, ExperExportItems.HRMRaw,
                    ExperExportItems.HRMAligned, ExperExportItems.HRMDifference };
                Assert.Equal(ExperExportToTextService.SR(ExperExportItems.QuanRawData), lines[0]);
                // Titles can repeat within the output, so they are made distinct before comparing
                // them with the expected order.
                Assert.Equal(order.Where(x => items.HasFlag(x)).Select(ExperExportToTextService.SR), lines.Where(titles.Contains).Distinct());
                // In well A1's raw-data row, 7 + 40 = 47 tab-separated cells are expected.
                Assert.Equal(7 + 40, Row(lines, ExperExportItems.QuanRawData, "A1").Length);

                var quan = Row(lines, ExperExportItems.QuanResult, "A5");
                // Well index 4 is labelled A5. Its exported Ct must match the analysed Ct to 2
                // decimal places.
                Assert.Equal(exper.Analysis.Result.WcResults.First(x => x.WellIndex == 4 && x.ChannelIndex == 0).Ct, Number(quan[6]), 2);
                if (pair.Key == ExperimentType.Absolute)
                {
                    // 1e3 copies against the standards of 1e6, 1e5 and 1e4 copies.
                    Assert.InRange(Number(quan[9]), 900, 1100);
                    // Well A6 has no quantity in column 10, so the cell is empty.
                    Assert.Equal("", Row(lines, ExperExportItems.QuanResult, "A6")[9]);
                }
                else if (pair.Key == ExperimentType.Relative)
                {
                    // S3 holds a tenth of the target of the reference sample S2 against the same control.
                    Assert.Equal("0", Row(lines, ExperExportItems.RelativeResult, "S2")[5]);
                    // A tenth as much target gives log2(10), about 3.32, compared to one decimal
                    // place. The reference sample S2 shows 0.
                    Assert.Equal(Math.Log(10, 2), Number(Row(lines, ExperExportItems.RelativeResult, "S3")[5]), 1);
                }
                else if (pair.Key == ExperimentType.SNP)
                {
                    Func<string, string> genotype = well => Row(lines, ExperExportItems.SnpResult, well)[7];
                    Assert.Equal(I18nHelper.GetMessage("ExportToText.SnpGenotype.First"), genotype("A1"));
                    Assert.Equal(I18nHelper.GetMessage("ExportToText.SnpGenotype.Both"), genotype("A2"));
                    // Column 11 of the A1 row is "-".
                    Assert.Equal("-", Row(lines, ExperExportItems.SnpResult, "A1")[10]);
                }
                else if (pair.Key == ExperimentType.Melt)
                {
                    var peak = Row(lines, ExperExportItems.MeltResult, "A2");
                    Assert.Equal("1", peak[6]);
                    // Column 8 of the A2 peak row must lie between 82.3 and 82.9.
                    Assert.InRange(Number(peak[7]), 82.3, 82.9);
                    Assert.Contains(I18nHelper.GetMessage("ExportToText.DerivativeData"), lines);
                }
                else
                {
                    foreach (var section in new[] { ExperExportItems.HRMRaw, ExperExportItems.HRMAligned, ExperExportItems.HRMDifference })
                    {
                        // Each of the three HRM sections has 60 in column 2 of the A6 row.
                        Assert.Equal(60, Number(Row(lines, section, "A6")[1]));
                    }
                }
            }
        }

        [Fact]
        public void Export_to_a_folder_writes_one_file_per_item_and_overwrites_only_when_the_user_agrees()
        {
            var exper = AnalysedExperiment.Create(ExperimentType.Absolute);
            var folder = Directory.CreateDirectory(NewPath("exportdir")).FullName;
            var items = SelectItems(ExperExportItems.QuanRawData | ExperExportItems.QuanResult);
            // An item's file name is used as given, upper-case extension included.
            items[1].FileName = "Quan.TXT";
            var files = new[] { Path.Combine(folder, "QuanRawData.txt"), Path.Combine(folder, "Quan.TXT") };
            var service = new ExperExportToTextService(true);
            // A folder target writes one file per selected item and nothing else.
            service.Export(exper, items, folder);
            Assert.Equal(files.OrderBy(x => x), Directory.GetFiles(folder).OrderBy(x => x));
            Assert.StartsWith(ExperExportToTextService.SR(ExperExportItems.QuanResult), File.ReadAllText(files[1]));
            try
            {
                File.WriteAllText(files[0], "old");
                // When the user answers No to overwriting, the existing file keeps its content.
                // When the answer is Yes, the file is replaced.
                TestEnvironment.MsgBox.Answer = MsgBoxResult.No;
                service.Export(exper, items, folder);
                Assert.Equal("old", File.ReadAllText(files[0]));
                TestEnvironment.MsgBox.Answer = MsgBoxResult.Yes;
                service.Export(exper, items, folder);
                Assert.StartsWith(ExperExportToTextService.SR(ExperExportItems.QuanRawData), File.ReadAllText(files[0]));
            }
            finally
            {
                // The shared answer is put back even if an assertion fails, so later tests are not
                // affected.
                TestEnvironment.MsgBox.Answer = MsgBoxResult.Yes;
            }
        }

        [Fact]
        public void Experiment_records_are_saved_found_queried_updated_deleted_recovered_and_cleared()
        {
            var service = new ExperService();
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
            exper.Experiment_Property.Name = TestEnvironment.NewName("rec_");
            // The purpose is cleared on purpose. The stored record must then read "Normal".
            exper.Experiment_Property.Purpose = null;
            var info = ExperManagementHelper.SetExperFileInfo(exper, true, AnalysedExperiment.SerialNo);
            info.ExperFullPath = NewPath("rec") + "\\run_1\\a.pcrx";
            // The insert reports one affected row. The record is then found by its creation time.
            Assert.Equal(1, service.InsertExperData(info));
            var stored = service.GetExperFileInfoByCreateTime(info.CreateTime);
            Assert.Equal(new object[] { exper.Experiment_Property.Name, "Absolute", 96, "Normal", AnalysedExperiment.SerialNo, false },
                new object[] { stored.ExperName, stored.ExperType, stored.PlateType, stored.Purpose, stored.SerialNo, stored.Deleted });
            int id = stored.ExperID;
            Assert.Equal(id, service.findExperInfoByPath(info.ExperFullPath).ExperID);

            exper.Experiment_Property.ExperID = id.ToString();
            exper.Experiment_Property.Comment = "by id";
            // Updating by id needs ExperID set in the experiment properties, which
            // SetExperFileInfo carries into the record.
            Assert.Equal(1, service.UpdateExperData(ExperManagementHelper.SetExperFileInfo(exper, false)));
            Assert.Equal("by id", service.GetExperFileInfoByID(id).Notes);
            var byPath = service.GetExperFileInfoByID(id);
            byPath.Notes = "by path";
            // The record can also be updated by its file path.
            Assert.Equal(1, service.updateExperDataByPath(byPath));
            Assert.Equal("by path", service.GetExperFileInfoByID(id).Notes);

            // A search that finds nothing comes back as null, so the lambda turns it into an empty
            // list.
            Func<bool, QueryCond[], IEnumerable<int>> query = (deleted, conds) =>
            {
                var cond = new UpperExperQueryCond { isDeleted = deleted };
                cond.queryConds.AddRange(conds);
                var found = service.GetAllExperData(cond);
                return found == null ? new int[0] : found.Select(x => x.ExperID);
            };
            Assert.Contains(id, query(false, new QueryCond[0]));
            var conds = new[]
            {
                new QueryCond { Name = "ExperName", Operator = "like", Value = exper.Experiment_Property.Name.Substring(2) },
                new QueryCond { Name = "CreateTime", Operator = "=", Value = DateTime.Today },
                new QueryCond { Name = "ExperID", Operator = ">=", Value = id },
                new QueryCond { Name = "ExperFullPath", Operator = "like", Value = "\\run_1\\" },
            };
            Assert.Equal(new[] { id }, query(false, conds));
            // The same search repeated finds the same record.
            Assert.Equal(new[] { id }, query(false, conds));
            Assert.Empty(query(false, new[] { new QueryCond { Name = "ExperName", Operator = "=", Value = "none" } }));
            // An operator outside the accepted set is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => query(false, new[] { new QueryCond { Name = "ExperName", Operator = "; drop table Experiment", Value = "x" } }));

            // A soft delete hides the record from lookup by id and from the normal search, but
            // keeps it for the deleted search and for recovery.
            Assert.Equal(1, service.DeleteExperData(id, false));
            Assert.Null(service.GetExperFileInfoByID(id));
            Assert.Contains(id, query(true, new QueryCond[0]));
            Assert.DoesNotContain(id, query(false, new QueryCond[0]));
            Assert.Equal(1, service.RecoverExperData(id));
            Assert.NotNull(service.GetExperFileInfoByID(id));
            // A hard delete removes the record, so it is no longer found by path either.
            Assert.Equal(1, service.DeleteExperData(id, true));
            Assert.Null(service.findExperInfoByPath(info.ExperFullPath));

            var ids = new List<int>();
            for (int i = 0; i < 2; i++)
            {
                var more = ExperManagementHelper.SetExperFileInfo(exper, true);
                more.ExperFullPath = NewPath("rec") + ".pcrx";
                service.InsertExperData(more);
                ids.Add(service.findExperInfoByPath(more.ExperFullPath).ExperID);
            }
            // Three ids are cleared, but the first one was already removed, so 2 rows are
            // affected.
            Assert.Equal(2, service.ClearExperData(ids.Concat(new[] { id }).ToList()));
            Assert.All(ids, x => Assert.Null(service.GetExperFileInfoByID(x)));
        }

        [Fact]
        public void Template_records_are_saved_found_listed_updated_and_deleted()
        {
            var service = new TemplateService();
            var info = new TemplateInfo
            {
                TemplateCategory = "Absolute",
                TemplateName = TestEnvironment.NewName("tpl"),
                TemplateFullPath = NewPath("tpl") + ".pcrt",
                CreateTime = DateTime.Now,
                UpdateTime = DateTime.Now,
                PlateType = 96,
            };
            Assert.Equal(1, service.SaveTemplateData(info));
            var stored = service.FindTemplate(new TemplateInfo { TemplateFullPath = info.TemplateFullPath });
            Assert.Equal(info.TemplateName, stored.TemplateName);
            Assert.Contains(service.GetTemplateDatas(), x => x.TemplateID == stored.TemplateID);
            stored.TemplateName = "renamed";
            stored.PlateType = 48;
            // After the plate type changes to 48, the record still reads back by id but drops out
            // of GetTemplateDatas.
            Assert.Equal(1, service.UpdateTemplateData(stored));
            Assert.Equal("renamed", service.GetTemplateData(stored.TemplateID).TemplateName);
            Assert.DoesNotContain(service.GetTemplateDatas(), x => x.TemplateID == stored.TemplateID);
            Assert.Equal(1, service.DeleteTemplateData(stored.TemplateID));
            Assert.Null(service.GetTemplateData(stored.TemplateID));
            // Once deleted, the template is found neither by id nor by path.
            Assert.Null(service.FindTemplate(info));
        }

        [Fact]
        public void Analysed_samples_go_to_the_query_database_one_experiment_or_a_batch_and_are_queried_and_deleted()
        {
            var accessor = new DataAccessor(AppHelper.Config.GetDataQueryFilePath());
            // The query database is shared by the tests, so it is emptied first to make the row
            // counts below exact.
            accessor.DeleteByAll();
            var exper = AnalysedExperiment.Create(ExperimentType.Absolute);
            // The report takes the saved default negative judgement; a model test leaves a refused file there.
            FileHelper.Delete(AppHelper.ConfigFile.GetDefaultNegativeJudgementSettingFile().FilePath);
            exper.PrepareSampleReports();
            // A column setting with a sampling time among the query columns, as a user may keep.
            exper.ColumnSetting.SetNames(ColumnHelper.Categoies.Query, exper.ColumnSetting.GetQueryColumns().Select(x => x.Name).Concat(new[] { KnownColumns.SamplingTime }));
            exper.Sample_Collection.First().Set(KnownColumns.SamplingTime, "2024-05-01 09:30");
            new ExperToDbExporter(exper, accessor).Execute();
            var samples = accessor.Query(null).ToList();
            // One row is stored for each sample, in sample order.
            Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5", "S6" }, samples.Select(x => x[KnownColumns.SampleId]));
            var s5 = samples[4];
            Assert.Equal(new[] { "FAM", exper.Detector_Collection[0].Name }, new[] { s5[KnownColumns.Dye], s5[KnownColumns.TestItem] });
            Assert.InRange(double.Parse(s5[KnownColumns.Ct], CultureInfo.CurrentCulture), 20, 30);
            Assert.Equal(40, s5[KnownColumns.Fluorescence].Split(',').Length);
            // S6 has no Ct, so its row has no Ct key at all.
            Assert.False(samples[5].ContainsKey(KnownColumns.Ct));
            // The stored sampling time gains seconds in this normalized form.
            Assert.Equal("2024-05-01 09:30:00", samples[0][KnownColumns.SamplingTime]);

            var ids = accessor.GetIDsBySampleIds(new[] { "S1", "S2", "S3", "S4", "S5", "S6" });
            try
            {
                // When the user answers No to replacing stored samples, the ids stay the same.
                // When the answer is Yes, the rows are written again with new, higher ids while
                // the row count stays 6.
                TestEnvironment.MsgBox.Answer = MsgBoxResult.No;
                new ExperToDbExporter(exper, accessor).Execute();
                Assert.Equal(ids, accessor.GetIDsBySampleIds(new[] { "S1", "S2", "S3", "S4", "S5", "S6" }));
                TestEnvironment.MsgBox.Answer = MsgBoxResult.Yes;
                new ExperToDbExporter(exper, accessor).Execute();
            }
            finally
            {
                TestEnvironment.MsgBox.Answer = MsgBoxResult.Yes;
            }
            Assert.Equal(6, accessor.Query(null).Count());
            Assert.True(accessor.GetIDBySampleId("S1") > ids.Max());

            Func<QueryCond[], IEnumerable<string>> query = conds =>
                (accessor.Query(conds) ?? new Dictionary<string, string>[0]).Select(x => x[KnownColumns.SampleId]);
            Assert.Equal(new[] { "S4" }, query(new[] { new QueryCond { Name = KnownColumns.SampleId, Operator = "like", Value = "4" } }));
            // Ct is compared as a number, so only S3 and S5 lie above 18.5.
            Assert.Equal(new[] { "S3", "S5" }, query(new[] { new QueryCond { Name = KnownColumns.Ct, Operator = ">", Value = 18.5 } }));
            Assert.Equal(new[] { "S1" }, query(new[]
            {
                new QueryCond { Name = KnownColumns.SamplingTime, Operator = "=", Value = new DateTime(2024, 5, 1, 17, 0, 0) },
                new QueryCond { Name = KnownColumns.Dye, Operator = "=", Value = "FAM" },
            }));
            Assert.Empty(query(new[] { new QueryCond { Name = KnownColumns.SampleId, Operator = "=", Value = "S9" } }));

            Assert.True(accessor.DeleteByID(accessor.GetIDBySampleId("S4")) > 0);
            // After a delete, the lookup by sample id returns -1.
            Assert.Equal(-1, accessor.GetIDBySampleId("S4"));
            Assert.True(accessor.DeleteByIDs(accessor.GetIDsBySampleIds(new[] { "S1", "S2" })) > 0);
            Assert.Equal(new[] { "S3", "S5", "S6" }, query(null));

            // A batch replaces every stored row; the SNP run adds one row per allele of each sample.
            var snp = AnalysedExperiment.Create(ExperimentType.SNP);
            new ExperToDbExporter(new List<Experiment> { exper, snp }, accessor).BatchExecute();
            // The absolute run's 6 rows plus the SNP run's 12 give 6 + 12 = 18.
            Assert.Equal(6 + 12, accessor.Query(null).Count());

            // S6 also runs a HEX assay in an omitted well, so it has no HEX replicate result.
            var hex = exper.CreateAssayWithDye(exper.Dye_Collection[1]);
            exper.Detector_Collection[0].Assays.Add(hex);
            exper.Plate.Wells[7].SampleId = "S6";
            exper.Plate.Wells[7].Tasks.AddAssayTask(hex, AssayTaskType.Unknown, 0);
            exper.Plate.Wells[7].Omit = true;
            ServiceHelper.GetAnalysisService().Analyze(exper);
            new ExperToDbExporter(new List<Experiment> { exper }, accessor).BatchExecute();
            // This batch holds only the changed run, so it replaces the 18 rows with 7. The extra
            // row comes from S6's HEX assay.
            Assert.Equal(7, accessor.Query(null).Count());
            accessor.DeleteByAll();
            // An empty database gives null from Query, not an empty list.
            Assert.Null(accessor.Query(null));
        }
    }
}
