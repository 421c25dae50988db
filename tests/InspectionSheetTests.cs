/*
 * Drives inspection-sheet printing, report settings, report rows and the spreadsheet exports using
 * analysed experiments from AnalysedExperiments.Create and each report type's "default" template
 * in the work root. Sheets are rendered to page bitmaps through PreviewPageRenderer rather than
 * sent to a printer. The template document given to InspectionSheetPrinter is inspected
 * afterwards, because its fields, table and curve are filled in place for each sheet and keep the
 * last sheet's values. Tests that switch the static AppHelper.IsMeltReport flag, or write config
 * and template files into the shared folders, undo that in finally blocks, since later tests share
 * the same work root and static state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using PellaRa.LineGene.Services.Reports;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    /// <summary>
    /// The caller's theme (the calvetix theme formats Ct values with two decimals).
    /// </summary>
    public class InspectionSheetTests
    {
        /// <summary>
        /// xUnit creates a fresh instance per test, so the environment is ensured before each test.
        /// </summary>
        public InspectionSheetTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// Every test prints with the template named "default" of the given report type.
        /// </summary>
        private static ReportDocument LoadTemplate(ReportType reportType)
        {
            return ReportDocument.Load(ReportConfigHelper.GetTemplatePath(reportType, "default"));
        }

        /// <summary>
        /// What InspectionSheetHelper.Print shows in its preview dialog: the printer's pages.
        /// </summary>
        private static int RenderPageCount(InspectionSheetPrinter printer, Size pageSize)
        {
            // Renders every page of the printer's document, checks each page against the expected
            // size, then disposes the bitmaps before returning their number.
            var pages = PreviewPageRenderer.RenderPages(printer.GetPrintDocument());
            Assert.All(pages, x => Assert.Equal(pageSize, x.Size));
            pages.ToList().ForEach(x => x.Dispose());
            return pages.Count;
        }

        private static string Field(ReportDocument doc, string field)
        {
            // Returns the text of the first data field bound to the column; First throws if the
            // template has no such field.
            return doc.Elements.OfType<ReportDataFieldElement>().First(x => x.DataField == field).Text;
        }

        private static DataRow Row(ReportDocument doc)
        {
            // The template must hold exactly one table, and after filling that table has exactly
            // one row, the current sheet's sample.
            return doc.Elements.OfType<ReportTableElement>().Single().Data.Rows.Cast<DataRow>().Single();
        }

        private static LineCurveData[] Lines(ReportDocument doc)
        {
            // The template must hold exactly one curve element; its lines are those of the current
            // sheet.
            return doc.Elements.OfType<ReportCurveElement>().Single().Lines.ToArray();
        }

        private static void PrintAll(IEnumerable<ExperReportItem> items)
        {
            // Only items and assays marked printed become sheets, so each item and each of its
            // assays is marked.
            foreach (var item in items)
            {
                item.IsPrinted = true;
                item.AqAssays.ToList().ForEach(x => x.IsPrinted = true);
            }
        }

        [Fact]
        public void Inspection_sheets_of_each_report_type_are_laid_out_and_filled_from_the_analysed_experiment()
        {
            // Landscape A4 in these units, the portrait size checked later with width and height
            // swapped.
            var landscape = new Size(1169, 827);
            var exper = AnalysedExperiments.Create(ExperimentType.Absolute);
            PrintAll(exper.Report.Items);
            // A value set in the report setting's properties fills the matching data field of the
            // sheet.
            exper.Report.Setting.Properties.Set(KnownColumns.HospitalName, "City Hospital");
            var doc = LoadTemplate(ReportType.Absolute);
            Assert.Equal(2, RenderPageCount(new InspectionSheetPrinter(exper, ReportType.Absolute, doc), landscape));
            // The fields, table and curve keep the last sheet's values: S2, 1e6 copies.
            Assert.Equal("City Hospital", Field(doc, KnownColumns.HospitalName));
            Assert.Equal("S2", Field(doc, KnownColumns.SampleId));
            Assert.Equal("Patient S2", Field(doc, KnownColumns.Name));
            Assert.Equal("HBV", Field(doc, KnownColumns.TestItem));
            var assay = exper.Report.Items.Single(x => x.SampleId == "S2").AqAssays.Single();
            // The S2 assay measures about 1e6 copies, and its table cell holds
            // ConcentrationHelper's formatted string of that value.
            Assert.InRange(assay.DetectResult, 0.9e6, 1.1e6);
            Assert.Equal(ConcentrationHelper.Format(assay.DetectResult), Row(doc)[KnownColumns.AqTestResult]);
            Assert.Equal(I18nHelper.GetEnumText(AqResultConclusion.Positive), Row(doc)[KnownColumns.AqConclusion]);
            var curve = Lines(doc).Single();
            Assert.Equal(30, curve.Points.Length);
            Assert.InRange(curve.Points.Last().Y, 19000, 20000);

            // Two sheets of an A4_2 template share one portrait A4 page, the second in its lower half.
            doc.PaperName = PaperNames.A4_2;
            // Setting the template to A4_2 and the setting to A4 packs both sheets onto a single
            // portrait page.
            exper.Report.Setting.PaperName = "A4";
            var page = PreviewPageRenderer.RenderPages(new InspectionSheetPrinter(exper, ReportType.Absolute, doc).GetPrintDocument()).Single();
            Assert.Equal(new Size(827, 1169), page.Size);
            // Checks the rows from Height*3/4 to the bottom, which are 876 to 1167 for a height of
            // 1169; any non-white pixel there shows that the second sheet was drawn.
            Assert.Contains(Enumerable.Range(page.Height * 3 / 4, page.Height / 4),
                y => Enumerable.Range(0, page.Width).Any(x => page.GetPixel(x, y).ToArgb() != Color.White.ToArgb()));
            page.Dispose();

            // The melt report is chosen by a static flag, which the finally block clears so later
            // tests start without it.
            AppHelper.IsMeltReport = true;
            try
            {
                exper = AnalysedExperiments.Create(ExperimentType.Melt);
                PrintAll(exper.Report.MeltItems);
                doc = LoadTemplate(ReportType.Melt);
                // A column for the text form of the melt reference is added so that its cell can
                // be checked below.
                doc.Elements.OfType<ReportTableElement>().Single().Columns.Add(new ReportTableColumn { DataField = KnownColumns.MeltReferenceTxt });
                Assert.Equal(2, RenderPageCount(new InspectionSheetPrinter(exper, ReportType.Melt, doc), landscape));
                // The last of the two melt sheets is well A2, whose assay cell reads "HBV - HPV".
                Assert.Equal("A2", Field(doc, KnownColumns.Well));
                Assert.Equal("HBV - HPV", Row(doc)[KnownColumns.Assay]);
                Assert.Equal("85", Row(doc)[KnownColumns.MeltResult]);
                Assert.Equal("83-87", Row(doc)[KnownColumns.MeltReference]);
                Assert.Equal("83-87", Row(doc)[KnownColumns.MeltReferenceTxt]);
                Assert.Equal(I18nHelper.GetMessage("Report.Melt.Positive"), Row(doc)[KnownColumns.MeltConclusion]);
                // The highest point of the melt curve lies within 0.5 of the reported melt result
                // of 85.
                var peak = Lines(doc).Single().Points.OrderBy(x => x.Y).Last();
                Assert.InRange(peak.X, 84.5, 85.5);
            }
            finally
            {
                AppHelper.IsMeltReport = false;
            }

            exper = AnalysedExperiments.Create(ExperimentType.SNP);
            PrintAll(exper.Report.Items);
            doc = LoadTemplate(ReportType.Snp);
            // Three printed SNP samples give three sheets, and the last one is S3.
            Assert.Equal(3, RenderPageCount(new InspectionSheetPrinter(exper, ReportType.Snp, doc), landscape));
            Assert.Equal("S3", Field(doc, KnownColumns.SampleId));
            Assert.Equal(I18nHelper.GetEnumText(SnpGenotype.Second), Field(doc, KnownColumns.Genotype));
            // The other genotypes' reference points, then the current sample's point.
            Assert.Equal(new object[] { SnpGenotype.First, SnpGenotype.Both }, Lines(doc).Take(2).Select(x => x.Tag));
            // The last line's tag is the analysed well result, not a bare genotype value.
            Assert.Equal(SnpGenotype.Second, ((SnpWdResult)Lines(doc).Last().Tag).Genotype);
        }

        [Fact]
        public void Printing_without_a_template_or_for_an_unknown_report_type_fails_before_the_preview()
        {
            // A new experiment from the editor is enough here, since each call below throws before
            // it would need analysed data.
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
            // A null template name throws an ArgumentException or a subtype, and the experiment's
            // report setting is still non-null afterwards.
            Assert.ThrowsAny<ArgumentException>(() => InspectionSheetHelper.Print(exper, null, true, ReportType.Absolute));
            Assert.NotNull(exper.Report.Setting);
            // A name with no template file throws FileNotFoundException, and the printer's
            // constructor refuses the unset report type.
            Assert.Throws<FileNotFoundException>(() => InspectionSheetHelper.Print(exper, "missing", true, ReportType.Absolute));
            Assert.Throws<NotImplementedException>(() => new InspectionSheetPrinter(exper, ReportType.Unsetted, LoadTemplate(ReportType.Absolute)));
        }

        /// <summary>
        /// Two kits, each with one SNP detector on FAM and HEX; results are matched by their cond
        /// string. The "default*" template prints the CYP2C19 kit and "nudt15" prints NUDT15, and
        /// two result fields are mapped to report field names.
        /// </summary>
        private const string Custom1Config = @"<?xml version=""1.0"" encoding=""utf-8""?>
<report>
  <kits>
    <kit name=""CYP2C19"">
      <detectors><snpDetector name=""CYP2C19"" dye1=""FAM"" dye2=""HEX"" /></detectors>
      <results>
        <result cond=""10"">
          <geneType>*1/*1</geneType>
          <medication>Usual dose</medication>
        </result>
        <result cond=""11"">
          <geneType>*1/*2</geneType>
          <medication>Lower dose</medication>
        </result>
      </results>
    </kit>
    <kit name=""NUDT15""><detectors><snpDetector name=""NUDT15"" dye1=""FAM"" dye2=""HEX"" /></detectors><results /></kit>
  </kits>
  <templates><template fileName=""default*"" kits=""CYP2C19"" /><template fileName=""nudt15"" kits=""NUDT15"" /></templates>
  <fields><field name=""GeneType"" nameInReport=""GeneType"" /><field name=""Medication"" nameInReport=""Medication"" /></fields>
</report>";

        [Fact]
        public void The_custom_report_judges_each_sample_by_the_kits_of_report_xml_and_prints_them()
        {
            var exper = AnalysedExperiments.Create(ExperimentType.SNP);
            exper.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting(1000, 35, NegativeJudgementTargets.Ct);
            var configPath = Path.Combine(ReportConfigHelper.GetConfigDir(ReportType.Custom1), "report.xml");
            var otherTemplate = ReportConfigHelper.GetTemplatePath(ReportType.Custom1, "nudt15");
            // With no report.xml the custom report is unused, and asking for its config throws
            // ApplicationException.
            Assert.False(Custom1ReportHelper.IsUsed);
            Assert.Throws<ApplicationException>(() => Custom1ReportHelper.GetCustom1ReportConfig(exper));
            // The config and a second template copied from default go into the shared folders and
            // are removed in finally, so other tests again see no custom report.
            File.WriteAllText(configPath, Custom1Config);
            File.Copy(ReportConfigHelper.GetTemplatePath(ReportType.Custom1, "default"), otherTemplate);
            try
            {
                Assert.True(Custom1ReportHelper.IsUsed);
                // Results are computed and cached here; GetCachedSampleKitResults below reads that
                // cache.
                exper.PrepareSampleCustom1Reports();
                // Conditions per detector dye (FAM, HEX): S1 "10", S2 "11", S3 "01" has no rule.
                var results = Custom1ReportHelper.GetCachedSampleKitResults(exper);
                Assert.Equal(new[] { "S1", "S2", "S3" }, results.Select(x => x.SampleId));
                // S3's cond matches no rule, so its gene type is null while the cond itself is
                // still kept.
                Assert.Equal(new[] { "*1/*1", "*1/*2", null }, results.Select(x => x.Result.GeneType));
                Assert.Equal("01", results[2].Result.Cond);

                // Only the templates whose kits' detectors run in the experiment are offered.
                string templateName = "nudt15";
                // The NUDT15 detector does not run in this experiment, so nudt15 is not offered
                // and the requested name is replaced through the ref argument.
                Assert.Equal(new[] { "default" }, Custom1ReportHelper.GetTemplateNames(exper, ref templateName));
                Assert.Equal("default", templateName);

                string detectorName, dyeName;
                // A detector name containing ':' survives the encode/decode round trip, while a
                // title holding only a dye name throws ArgumentOutOfRangeException.
                Custom1ReportHelper.DecodeAqAssayTitle(Custom1ReportHelper.EncodeAqAssayTitle("CYP:2C19", "FAM"), out detectorName, out dyeName);
                Assert.Equal(new[] { "CYP:2C19", "FAM" }, new[] { detectorName, dyeName });
                Assert.Throws<ArgumentOutOfRangeException>(() => Custom1ReportHelper.DecodeAqAssayTitle("FAM", out detectorName, out dyeName));

                // Print: the report rows chosen, the printer's provider told the template's kits.
                var rows = new SampleReportEditor(exper).GetReportSamples(ReportType.Custom1).ToArray();
                // Each dye of the detector becomes one test item named detector:dye, and detect
                // results are held as strings.
                Assert.Equal(new[] { "CYP2C19:FAM", "CYP2C19:HEX" }, rows[1].AqTestItems.Select(x => x.TestItem));
                Assert.Equal("12.4", rows[1].AqTestItems[0].DetectResult);
                // Marking two of the three rows printed gives two sheets.
                rows[0].Report.IsPrinted = rows[1].Report.IsPrinted = true;
                var doc = LoadTemplate(ReportType.Custom1);
                var printer = new InspectionSheetPrinter(exper, ReportType.Custom1, doc);
                ((Custom1InspectionSheetValueProvider)printer.GetValueProvider()).SetKitNames(
                    Custom1ReportHelper.GetCustom1ReportConfig(exper).FindTemplateByFileName(templateName).KitNames);
                Assert.Equal(2, RenderPageCount(printer, new Size(1169, 827)));
                Assert.Equal("S2", Field(doc, KnownColumns.SampleId));
                // The last sheet, S2 with cond "11", takes its gene type and medication from that
                // rule of report.xml.
                Assert.Equal("*1/*2", Field(doc, "GeneType"));
                Assert.Equal("Lower dose", Field(doc, "Medication"));
                Assert.Equal("FALSE", Field(doc, "MetabolismVelocity"));
            }
            finally
            {
                File.Delete(configPath);
                File.Delete(otherTemplate);
            }
        }

        [Fact]
        public void Report_settings_and_templates_live_in_the_report_type_folders_with_a_default_template()
        {
            // Only SNP and absolute experiments map to a report type here; melt throws
            // NotSupportedException.
            Assert.Equal(ReportType.Snp, ReportConfigHelper.SnpOrAbsoluteReportType(ExperimentType.SNP));
            Assert.Equal(ReportType.Absolute, ReportConfigHelper.SnpOrAbsoluteReportType(ExperimentType.Absolute));
            Assert.Throws<NotSupportedException>(() => ReportConfigHelper.SnpOrAbsoluteReportType(ExperimentType.Melt));

            var dir = ReportConfigHelper.GetTemplateDir(ReportType.Snp);
            var settingPath = Path.Combine(dir, "report_print.cfg");
            var mine = ReportConfigHelper.GetTemplatePath(ReportType.Snp, "A4 mine");
            // Deleting the settings file makes the lookups below start with nothing stored, and
            // the copied template adds a second name.
            File.Delete(settingPath);
            File.Copy(ReportConfigHelper.GetTemplatePath(ReportType.Snp, "default"), mine);
            try
            {
                string defaultName = null;
                // With nothing stored, the null default name is filled in with "default".
                Assert.Equal(new[] { "A4 mine", "default" }, ReportConfigHelper.GetTemplateNames(ReportType.Snp, ref defaultName));
                Assert.Equal("default", defaultName);
                ReportConfigHelper.SetDefaultTemplateName(ReportType.Snp, "A4 mine");
                // The stored name resolves to the path of its template file.
                Assert.Equal(mine, ReportConfigHelper.GetDefaultTemplatePath(ReportType.Snp));
                // A stored name without its template falls back to the "default" one.
                ReportConfigHelper.SetDefaultTemplateName(ReportType.Snp, "gone");
                Assert.Equal(Path.Combine(dir, "default.rpt"), ReportConfigHelper.GetDefaultTemplatePath(ReportType.Snp));
                // No template at all: no name and no path.
                Assert.Empty(ReportConfigHelper.GetTemplateNames(ReportType.Unsetted, ref defaultName));
                Assert.Null(defaultName);
                Assert.Null(ReportConfigHelper.GetDefaultTemplatePath(ReportType.Unsetted));

                // With no stored file LoadSetting returns null unless defaults are asked for. The
                // defaults differ by type: "Template" paper for SNP and "A4" for the custom
                // report.
                Assert.Null(ReportConfigHelper.LoadSetting(ReportType.Snp));
                var setting = ReportConfigHelper.LoadSetting(ReportType.Snp, true);
                Assert.Equal(new[] { "Template", "default" }, new[] { setting.PaperName, setting.DefaultTemplateName });
                Assert.Equal("A4", ReportConfigHelper.LoadSetting(ReportType.Custom1, true).PaperName);

                setting.PaperName = "A5";
                setting.Properties.Set(KnownColumns.HospitalName, "City Hospital");
                // The paper name and the properties both survive a save and a reload.
                ReportConfigHelper.SaveSettting(ReportType.Snp, setting);
                setting = ReportConfigHelper.LoadSetting(ReportType.Snp, true);
                Assert.Equal("A5", setting.PaperName);
                Assert.Equal("City Hospital", setting.Properties.Get(KnownColumns.HospitalName));
            }
            finally
            {
                File.Delete(settingPath);
                File.Delete(mine);
                // report.def in the same folder is removed as well.
                File.Delete(Path.Combine(dir, "report.def"));
            }
        }

        [Fact]
        public void The_report_designer_is_started_beside_the_entry_program_with_the_known_controls()
        {
            var dir = ReportConfigHelper.GetTemplateDir(ReportType.Absolute);
            var output = Path.Combine(dir, "ReportDesigner.out.txt");
            File.Delete(output);
            // The test host has no entry program (GetEntryAssembly is null), so the caller runs in
            // a domain whose entry program is the designer stand-in (run there once without
            // arguments): the ReportDesigner.exe beside it is then itself.
            var domain = AppDomain.CreateDomain("Caller", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportDesigner.exe"));
                // Static state is kept per application domain, so the work root is passed over as
                // domain data for the callback to read.
                domain.SetData("WorkRoot", TestEnvironment.WorkRoot);
                // DoCallBack runs the static method inside the new domain.
                domain.DoCallBack(StartAbsoluteDesigner);
            }
            finally
            {
                // The domain is unloaded even if the callback throws.
                AppDomain.Unload(domain);
            }

            string text = null;
            // The designer is started without waiting, so the file is polled every 50 ms for up to
            // 200 tries, about 10 seconds, until a Known= line appears.
            for (int i = 0; i < 200 && (text == null || !text.Contains("Known=")); i++)
            {
                System.Threading.Thread.Sleep(50);
                text = File.Exists(output) ? File.ReadAllText(output) : null;
            }
            var lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The first four lines give the language, report type, template folder and default
            // template file the designer received.
            Assert.Equal(new[] { "Lang=EN", "ReportType=1", "TemplateDir=" + dir, "File=" + Path.Combine(dir, "default.rpt") }, lines.Take(4));
            var known = File.ReadAllLines(ReportConfigHelper.GetDesignKnownControlFilePath(ReportType.Absolute));
            // Then comes one Known= line for each entry of the known-controls file, in the same
            // order.
            Assert.Equal(known.Select(x => "Known=" + x), lines.Skip(4));
            // The known-controls file holds no repeated entry.
            Assert.Equal(known.Distinct(), known);
            var sampleId = ColumnHelper.ColumnSetting.Columns.First(x => x.Name == KnownColumns.SampleId).GetLocalizedName();
            // Columns appear under their localized names: the sample id is offered both as a label
            // and as a data field, while the colour column is never a data field.
            Assert.Contains("Label," + sampleId, known);
            Assert.Contains("DataField," + sampleId, known);
            var color = ColumnHelper.ColumnSetting.Columns.First(x => x.Name == KnownColumns.Color).GetLocalizedName();
            Assert.DoesNotContain("DataField," + color, known);
        }

        private static void StartAbsoluteDesigner()
        {
            // The new domain starts with its own statics, so AppHelper is initialised from the
            // passed work root before the designer is started.
            AppHelper.Initialize((string)AppDomain.CurrentDomain.GetData("WorkRoot"));
            InspectionSheetHelper.StartDesigner(ReportType.Absolute);
        }

        [Fact]
        public void Report_rows_give_each_report_type_its_rows_and_edit_them()
        {
            var exper = AnalysedExperiments.Create(ExperimentType.Absolute);
            var editor = new SampleReportEditor(exper);
            Assert.Equal(exper.ColumnSetting.GetAbsoluteReportColumns(), editor.Columns);
            // Identifying and computed columns are read-only, while sampling time can be typed in.
            Assert.All(new[] { KnownColumns.SampleId, KnownColumns.Ct, KnownColumns.Well, KnownColumns.TestItem, KnownColumns.Genotype },
                x => Assert.False(editor.CanInput(x)));
            Assert.True(editor.CanInput(KnownColumns.SamplingTime));
            Assert.True(editor.IsAassayColumn(KnownColumns.ReferenceConcentration));
            Assert.False(editor.IsAassayColumn(KnownColumns.SamplingTime));

            // Rows come in report item order, S1 then S2, and S2 sits in well A1.
            var rows = editor.GetReportSamples(ReportType.Absolute).ToArray();
            Assert.Equal(new[] { "S1", "S2" }, rows.Select(x => x.GetValue(KnownColumns.SampleId)));
            Assert.Equal("HBV", rows[1].GetValue(KnownColumns.TestItem));
            Assert.Equal("A1", rows[1].GetValue(KnownColumns.Well));
            // SetValue writes through to the report item's properties, so the experiment sees the
            // edit.
            rows[1].SetValue(KnownColumns.SamplingTime, "09:00");
            Assert.Equal("09:00", rows[1].GetValue(KnownColumns.SamplingTime));
            Assert.Equal("09:00", exper.Report.Items[1].Properties.Get(KnownColumns.SamplingTime));

            var assay = rows[1].AqTestItems.Single();
            // Each assay becomes a test item titled dye(test item), and a sample without a result
            // has a null detect result.
            Assert.Equal("FAM(HBV DNA)", assay.TestItem);
            Assert.Equal(ConcentrationHelper.Format(assay.AssayReport.DetectResult), assay.DetectResult);
            Assert.Equal(I18nHelper.GetEnumText(AqResultConclusion.Positive), assay.Conclusion);
            Assert.Null(rows[0].AqTestItems.Single().DetectResult);
            var changes = new List<string>();
            assay.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // Setting the same value again raises no second PropertyChanged, and the flag reaches
            // the report's assay.
            assay.IsPrinted = true;
            assay.IsPrinted = true;
            Assert.Equal(new[] { nameof(assay.IsPrinted) }, changes);
            Assert.True(exper.Report.Items[1].AqAssays.Single().IsPrinted);

            var snp = AnalysedExperiments.Create(ExperimentType.SNP);
            editor = new SampleReportEditor(snp);
            Assert.Equal(snp.ColumnSetting.GetSnpReportColumns(), editor.Columns);
            rows = editor.GetReportSamples(ReportType.Snp).ToArray();
            Assert.Equal(new[] { "A1", "A2", "A3" }, rows.Select(x => x.GetValue(KnownColumns.Well)));
            // SNP rows are listed by well and carry no assay items.
            Assert.All(rows, x => Assert.Null(x.AqTestItems));

            AppHelper.IsMeltReport = true;
            try
            {
                var melt = AnalysedExperiments.Create(ExperimentType.Melt);
                rows = new SampleReportEditor(melt).GetReportSamples(ReportType.Melt).ToArray();
                Assert.Equal(new[] { "A1", "A2" }, rows.Select(x => x.GetValue(KnownColumns.Well)));
                // Melt rows wrap the report's melt items, and each test item refers to that item's
                // assay.
                Assert.Equal(melt.Report.MeltItems[1].AqAssays[0], rows[1].AqTestItems.Single().AssayReport);
            }
            finally
            {
                AppHelper.IsMeltReport = false;
            }

            // A relative experiment has no report columns.
            Assert.Throws<NotImplementedException>(() => new SampleReportEditor(ExperimentEditor.CreateExperiment(ExperimentType.Relative, PlateType.Pt96)));
        }

        [Fact]
        public void The_result_summary_and_the_inspection_schedule_are_written_to_copies_of_their_xls_templates()
        {
            var exper = AnalysedExperiments.Create(ExperimentType.Absolute);
            exper.Report.Setting.Properties.Set(KnownColumns.HospitalName, "City Hospital");
            var summaryPath = Path.Combine(AppHelper.Config.GetTempDir(), "summary.xls");
            var schedulePath = Path.Combine(AppHelper.Config.GetTempDir(), "schedule.xls");
            // A file already at the summary path is overwritten, since the export must still read
            // back as a valid workbook.
            File.WriteAllText(summaryPath, "replaced");
            InspectionResultSummaryHelper.Export(exper, summaryPath);
            InspectionScheduleHelper.Export(exper, schedulePath);

            var summary = ReadSheet(summaryPath);
            // Row 0 holds the run start date and the report name with the hospital, row 1 the
            // headers, and then one row per sample follows.
            Assert.Equal(exper.RunInfo.StartTime.ToString(I18nHelper.GetMessage("InspectionResultSummary.DateFormat")), summary[0][0]);
            Assert.Equal(I18nHelper.GetMessage("InspectionResultSummary.ReportNameA", "City Hospital"), summary[0][1]);
            Assert.Equal("Sample ID", summary[1][0]);
            var unit = I18nHelper.GetMessage("ConcentrationUnits").Split(',').First();
            var s2 = ConcentrationHelper.Format(exper.Report.Items[1].AqAssays[0].DetectResult);
            Assert.Equal(new[] { "S1", "Patient S1", "", "", "", "", "HBV DNA", "", "", I18nHelper.GetEnumText(AqResultConclusion.Negative) }, summary[2]);
            // Keeps indices 0, 1, 6, 8 and 9 of S2's row: id, name, test item, the value with the
            // first concentration unit, and the conclusion.
            Assert.Equal(new[] { "S2", "Patient S2", "HBV DNA", s2 + " " + unit, I18nHelper.GetEnumText(AqResultConclusion.Positive) },
                summary[3].Where((x, i) => i < 2 || i == 6 || i > 7));
            // Only the title row, the header row and the two sample rows are written.
            Assert.Equal(4, summary.Count);

            var schedule = ReadSheet(schedulePath);
            Assert.Equal(I18nHelper.GetMessage("InspectionSchedule.ReportNameA", "City Hospital"), schedule[0][1]);
            // From row 3 on, column 1 lists wells A1 to A5; A1 is a standard with no sample, and
            // A5 holds S2 as an unknown.
            Assert.Equal(new[] { "A1", "A2", "A3", "A4", "A5" }, schedule.Skip(3).Select(x => x[1]));
            Assert.Equal(new[] { "", "S2", "HBV DNA", I18nHelper.GetMessage("InspectionSchedule.AssayTaskType.Standard"),
                I18nHelper.GetMessage("InspectionSchedule.AssayTaskType.Unknown") },
                new[] { schedule[3][0], schedule[7][0], schedule[7][8], schedule[3][3], schedule[7][3] });

            // Only absolute and SNP experiments have the templates.
            Assert.Throws<NotSupportedException>(() => InspectionScheduleHelper.Export(
                ExperimentEditor.CreateExperiment(ExperimentType.Melt, PlateType.Pt96), schedulePath));
        }

        private static List<string[]> ReadSheet(string path)
        {
            // NPOI's HSSF reader opens the .xls file. LastRowNum is the last row's index, hence
            // the +1, and LastCellNum is one past the last cell. A missing row becomes an empty
            // array and a missing cell becomes null, which keeps cell indices aligned with the
            // columns.
            using (var stream = File.OpenRead(path))
            {
                var sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(stream).GetSheetAt(0);
                return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r))
                    .Select(row => row == null ? new string[0] : Enumerable.Range(0, row.LastCellNum).Select(c => row.GetCell(c) == null ? null : row.GetCell(c).StringCellValue).ToArray())
                    .ToList();
            }
        }
    }
}
