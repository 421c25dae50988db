/*
 * Builds the inspection schedule spreadsheet from an experiment's plate layout. Export copies an
 * .xls template, chosen by report type, to the output path, fills it through ExportCore and saves
 * it in place. ExportCore writes a date and a title containing the hospital name. It then writes
 * one row per assay task of each well that has tasks, starting at row 3. Sample details are looked
 * up by the well's sample id. GetReportPrintSetting is public and is also used by the result
 * summary export.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Commons.Excel;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Models.Extensions;
using PellaRa.LineGene.Services.Reports;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 检验登记表
    /// </summary>
    public static class InspectionScheduleHelper
    {
        /// <summary>
        /// An existing output file is deleted first, because File.Copy without overwrite throws
        /// when the target exists.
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
            return Path.Combine(templateDir, "inspection_schedule.xls");
        }

        /// <summary>
        /// Indexes in the 10-cell row buffer. The task type goes into slot 3 and the assay into
        /// slot 8, the two slots skipped while the sample fields are filled.
        /// </summary>
        private const int ColAssay = 8;
        private const int ColTaskType = 3;

        private static void ExportCore(Experiment exper, ExcelWorkbook excelBook)
        {
            var currentSheet = excelBook.GetSheet(0);

            if (exper.RunState == RunStatus.Unknown)
            {
                // Sets to current date when not run.
                currentSheet.SetCellText(0, 0, DateTime.Now.ToString(I18nHelper.GetMessage("InspectionSchedule.DateFormat")));
            }
            else
            {
                // Once the experiment has run, the date is the run's start time, in the localized
                // pattern.
                currentSheet.SetCellText(0, 0, exper.RunInfo.StartTime.ToString(I18nHelper.GetMessage("InspectionSchedule.DateFormat")));
            }

            var hospitalName = GetReportPrintSetting(exper).Properties.Get(KnownColumns.HospitalName);

            currentSheet.SetCellText(0, 1, I18nHelper.GetMessage("InspectionSchedule.ReportNameA", hospitalName));

            var rowData = new string[10];

            // Data rows start at row 3, below the template's header rows.
            var currRow = 3;

            foreach (var well in exper.Plate.Wells)
            {
                // Flattens the assay tasks of all of the well's tasks into one array. Wells with
                // none produce no row.
                var tasks = well.Tasks.SelectMany(x => x.AssayTasks).ToArray();

                if (tasks.Length == 0)
                    continue;
                
                // An empty sample id, or an id with no matching sample, gives null. The patient
                // cells are then empty, but the well name is still written.
                var sample = string.IsNullOrEmpty(well.SampleId) ? null : exper.Sample_Collection.FirstOrDefault(x => x.SampleId == well.SampleId);

                var icol = 0;
                rowData[icol++] = sample == null ? string.Empty : sample.SampleId;
                rowData[icol++] = exper.Plate.GetWellName(well.WellIndex);
                rowData[icol++] = sample == null ? string.Empty : sample.SampleName;
                // Leaves slot 3 for the task type set per assay task.
                icol++;
                rowData[icol++] = sample == null ? string.Empty : sample.Properties.Get(KnownColumns.Name);
                rowData[icol++] = sample == null ? string.Empty : sample.Properties.Get(KnownColumns.Sex);
                rowData[icol++] = sample == null ? string.Empty : sample.Properties.Get(KnownColumns.Age);
                rowData[icol++] = sample == null ? string.Empty : sample.Properties.Get(KnownColumns.Doctor);
                // Leaves slot 8 for the assay name.
                icol++;
                rowData[icol++] = sample == null ? string.Empty : sample.Properties.Get(KnownColumns.Department);

                foreach (var assayTask in tasks)
                {
                    rowData[ColAssay] = AssayHelper.GetTargetName(assayTask.Assay);
                    rowData[ColTaskType] = GetTaskTypeString(exper, assayTask, sample);

                    currentSheet.SetRowText(currRow, rowData);

                    ++currRow;

                    // Only the sample id is cleared after each row. The well name and the other
                    // sample fields repeat on every task row of the well.
                    rowData[0] = string.Empty;
                }
            }
        }

        private static string GetTaskTypeString(Experiment exper, AssayTask assayTask, Sample sample)
        {
            // The message key is the fixed prefix followed by the task type's text.
            return I18nHelper.GetMessage("InspectionSchedule.AssayTaskType." + assayTask.TaskType);
        }

        public static ReportPrintSetting GetReportPrintSetting(Experiment exper)
        {
            // The experiment's own report setting is used when it is set. Otherwise the absolute
            // report setting is loaded from configuration.
            return exper.Report.Setting ?? ReportConfigHelper.LoadSetting(ReportType.Absolute, true);
        }
    }
}
