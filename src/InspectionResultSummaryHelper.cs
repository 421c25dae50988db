/*
 * Builds the inspection result summary spreadsheet for one experiment. Export copies an .xls
 * template, chosen by the experiment's report type, to the output path, opens the copy, fills it
 * through ExportCore and saves it in place. ExportCore writes a localized date and a title
 * containing the hospital name into the header. It then walks the inspection sheets of the nested
 * value provider and writes one row per assay result, starting at row 2. The nested provider
 * decides how the assay label, concentration and conclusion texts are formed, and it prints every
 * assay item.
 */
using System.Data;
using System.IO;
using PellaRa.LineGene.Commons.Excel;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.Reports;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 检测结果汇总表
    /// </summary>
    public class InspectionResultSummaryHelper
    {
        /// <summary>
        /// Any existing output file is deleted first, because File.Copy without the overwrite flag
        /// throws when the destination already exists.
        /// </summary>
        public static void Export(Experiment exper, string outputPath)
        {
            var templatePath = GetExcelTemplatePath(exper);

            if (File.Exists(outputPath))
            {
                File.Delete(outputPath);
            }

            File.Copy(templatePath, outputPath);

            using (var excelHelper = new ExcelWrapper(outputPath))
            {
                ExportCore(exper, excelHelper.Book);

                excelHelper.Book.Save(excelHelper.Book.ExcelPath);
            }
        }

        private static string GetExcelTemplatePath(Experiment exper)
        {
            var templateDir = ReportConfigHelper.GetConfigDir(ReportConfigHelper.SnpOrAbsoluteReportType(exper.Experiment_Property.ExperimentType));
            return Path.Combine(templateDir, "inspection_result_summary.xls");
        }

        /// <summary>
        /// Indexes into the 10-cell row buffer. Index 6 is skipped while the patient fields are
        /// written, so the assay name can go there; 8 and 9 come after the bed number at 7.
        /// </summary>
        private const int ColAssay = 6;
        private const int ColResult = 8;
        private const int ColConclusion = 9;

        private static void ExportCore(Experiment exper, ExcelWorkbook excelBook)
        {
            var currentSheet = excelBook.GetSheet(0);

            // The header date is the run's start time, formatted with a pattern taken from the
            // localized messages.
            currentSheet.SetCellText(0, 0, exper.RunInfo.StartTime.ToString(I18nHelper.GetMessage("InspectionResultSummary.DateFormat")));

            // The hospital name comes from the shared print setting, which falls back to the
            // default absolute report setting when the experiment has none.
            var hospitalName = InspectionScheduleHelper.GetReportPrintSetting(exper).Properties.Get(KnownColumns.HospitalName);

            currentSheet.SetCellText(0, 1, I18nHelper.GetMessage("InspectionResultSummary.ReportNameA", hospitalName));

            var printedValueProvider = new _ValueProvider(exper);

            // One buffer is reused for every row, so any cell that is not rewritten keeps the
            // previous row's value.
            var rowData = new string[10];

            var currRow = 2;

            for (var isheet = 0; isheet < printedValueProvider.InspectionSheetCount; ++isheet)
            {
                // The provider must be positioned on a sheet first, because GetDataFieldValue and
                // GetAssayResults read from the current sheet.
                printedValueProvider.SetCurrentInspectionSheet(isheet);

                var icol = 0;
                rowData[icol++] = printedValueProvider.GetDataFieldValue(KnownColumns.SampleId);
                rowData[icol++] = printedValueProvider.GetDataFieldValue(KnownColumns.Name);
                rowData[icol++] = printedValueProvider.GetDataFieldValue(KnownColumns.Sex);
                rowData[icol++] = printedValueProvider.GetDataFieldValue(KnownColumns.Age);
                rowData[icol++] = printedValueProvider.GetDataFieldValue(KnownColumns.SampleName);
                rowData[icol++] = printedValueProvider.GetDataFieldValue(KnownColumns.Department);
                // Leaves index 6 for the assay name written in the inner loop.
                icol++;
                rowData[icol++] = printedValueProvider.GetDataFieldValue(KnownColumns.BedNo);

                foreach (DataRow row in printedValueProvider.GetAssayResults().Rows)
                {
                    rowData[ColAssay] = row[KnownColumns.Assay].ToString();
                    rowData[ColResult] = row[KnownColumns.CalculatedConcentration].ToString();
                    // The unit is appended only to a non-empty result. An empty concentration,
                    // which the provider returns for results of zero or below, stays blank with no
                    // unit.
                    if (!string.IsNullOrEmpty(rowData[ColResult]))
                    {
                        rowData[ColResult] += " " + printedValueProvider.GetDataFieldValue(KnownColumns.ConcentrationUnit);
                    }
                    rowData[ColConclusion] = row[KnownColumns.AqConclusion].ToString();

                    currentSheet.SetRowText(currRow, rowData);

                    ++currRow;

                    // Clears sample id, name, sex and age, so these show only on the first result
                    // row of each sheet. Sample name, department and bed number repeat on every
                    // row.
                    rowData[0] = rowData[1] = rowData[2] = rowData[3] = string.Empty;
                }
            }
        }

        #region Nested classes

        private class _ValueProvider : AbsoluteInspectionSheetValueProvider
        {
            public _ValueProvider(Experiment exper) : base(exper, 100, false)
            {

            }

            /// <summary>
            /// Requests a table with only the three columns that ExportCore reads: assay,
            /// calculated concentration and conclusion.
            /// </summary>
            public DataTable GetAssayResults()
            {
                return GetAbsoluteTestResult(null, new[] { KnownColumns.Assay, KnownColumns.CalculatedConcentration, KnownColumns.AqConclusion });
            }
            
            /// <summary>
            /// Picks the assay label in this order. A named assay gives its name. An unnamed assay
            /// whose detector has exactly one assay gives the detector name. Any other assay gives
            /// the dye name. When the report has more than one detector, the detector name is put
            /// in front of the name or dye name, for example detector "D1" with dye "FAM" gives "D1
            /// FAM".
            /// </summary>
            protected override string GetAbsoluteTestItemValue(AqReportAssayItemEx item, string columnName)
            {
                var aqItem = item.AqAssay;

                if (columnName == KnownColumns.Assay)
                {
                    if (!string.IsNullOrEmpty(item.Assay.Name))
                    {
                        if (_currentOneReport.DetectorCount > 1)
                            return item.Assay.Detector.Name + " " + item.Assay.Name;
                        return item.Assay.Name;
                    }

                    if (item.Assay.Detector.Assays.Count == 1)
                        return item.Assay.Detector.Name;

                    if (_currentOneReport.DetectorCount > 1)
                        return item.Assay.Detector.Name + " " + item.Assay.DyeName;
                    return item.Assay.DyeName;
                }

                if (columnName == KnownColumns.CalculatedConcentration)
                {
                    // A detect result of zero or below is shown as an empty cell instead of a
                    // formatted number.
                    if (aqItem.DetectResult <= 0)
                        return string.Empty;
                    return ConcentrationHelper.Format(aqItem.DetectResult);
                }

                if (columnName == KnownColumns.AqConclusion)
                {
                    // The conclusion enum is turned into its localized text.
                    return I18nHelper.GetEnumText(aqItem.Conclusion);
                }

                // Columns other than the three requested in GetAssayResults get null.
                return null;
            }

            /// <summary>
            /// Overridden so that no assay item is filtered out of the summary.
            /// </summary>
            protected override bool IsPrinted(AqReportAssayItem item)
            {
                return true;
            }
        }

        #endregion
    }
}
