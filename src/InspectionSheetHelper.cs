/*
 * Connects the application to an external report designer and prints inspection sheets.
 * StartDesigner first writes a known-controls file listing the column names a template can bind.
 * It then launches ReportDesigner.exe from the entry assembly's folder with language, report type
 * and template directory arguments. Print loads a template, renders it through
 * InspectionSheetPrinter in a modal preview, and rethrows any printing error afterwards.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using PellaRa.LineGene.Services.Reports;

namespace PellaRa.LineGene.Services
{
	public static class InspectionSheetHelper
	{
        /// <summary>
        /// 启动打印报告设计器
        /// </summary>
        /// <param name="reportType">报告类型</param>
        public static void StartDesigner(ReportType reportType)
        {
            var knownPath = ReportConfigHelper.GetDesignKnownControlFilePath(reportType);
            // Written before the designer starts, so the file is already in place when the
            // designer launches.
            WriteDesignKnownControls(reportType, knownPath);

            var args = new StringBuilder();
            args.AppendFormat("/Lang:{0}", I18nHelper.GetCurrentLangName()).Append(" ");
            // ReportType is passed as its integer value, and the directory argument is quoted so a
            // path containing spaces stays one argument.
            args.AppendFormat("/ReportType:{0}", (int)reportType).Append(" ");
            args.AppendFormat("\"/TemplateDir:{0}\"", ReportConfigHelper.GetTemplateDir(reportType)).Append(" ");

            //打开指定的文件
            string designFile = ReportConfigHelper.GetDefaultTemplatePath(reportType);
            if (!string.IsNullOrEmpty(designFile))
            {
                args.AppendFormat(" \"{0}\"", designFile);
            }

            // Process.Start does not wait; the designer runs independently of this application.
            var startInfo = new ProcessStartInfo(
                Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                "ReportDesigner.exe"));
            startInfo.Arguments = args.ToString();
            Process.Start(startInfo);
        }

        private static string WriteDesignKnownControls(ReportType reportType, string knownCtrlPath)
        {
            List<ColumnDef> cols = new List<ColumnDef>();
            cols.AddRange(ColumnHelper.ColumnSetting.GetSampleColumns());
            // Only ReportType.Snp gets the SNP column sets; every other report type gets the
            // Absolute column sets.
            if (reportType == ReportType.Snp)
            {
                cols.AddRange(ColumnHelper.ColumnSetting.GetSnpReportSettingColumns());
                cols.AddRange(ColumnHelper.ColumnSetting.GetSnpReportColumns());
            }
            else
            {
                cols.AddRange(ColumnHelper.ColumnSetting.GetAbsoluteReportSettingColumns());
                cols.AddRange(ColumnHelper.ColumnSetting.GetAbsoluteReportColumns());
            }
            // Distinct drops repeated entries across the combined sets, and sorting by localized
            // name gives a stable list.
            cols = cols.Distinct().OrderBy(x => x.GetLocalizedName()).ToList();
            var sb = new StringBuilder();
            foreach (var item in cols)
            {
                // The Color column is left out; every other column produces a Label line and a
                // DataField line, both carrying its localized name.
                if (item.Name == KnownColumns.Color)
                {
                    continue;
                }
                sb.AppendLine(string.Format("Label,{0}", item.GetLocalizedName()));
                sb.AppendLine(string.Format("DataField,{0}", item.GetLocalizedName()));
            }

            string knownCtrlDir = Path.GetDirectoryName(knownCtrlPath);
            if (!Directory.Exists(knownCtrlDir))
            {
                Directory.CreateDirectory(knownCtrlDir);
            }
            // Any existing file is deleted and replaced, so the list always reflects the current
            // column settings.
            if (File.Exists(knownCtrlPath))
            {
                FileHelper.Delete(knownCtrlPath);
            }

            File.WriteAllText(knownCtrlPath, sb.ToString(), Encoding.UTF8);

            return knownCtrlPath;
        }

        public static void Print(Experiment exper, string templateName, bool isPreview, ReportType reportType)
        {
            if (exper.Report.Setting == null)
            {
                // A missing report setting is loaded and stored on the experiment, so later prints
                // reuse it.
                exper.Report.Setting = ReportConfigHelper.LoadSetting(reportType, true);
            }
            var reportDoc = ReportDocument.Load(
                ReportConfigHelper.GetTemplatePath(reportType, templateName));
            var printer = new InspectionSheetPrinter(exper, reportType, reportDoc);            
            var dialog = new CoolPrintPreviewDialog
                {
                    Document = printer.GetPrintDocument(),
                    Size = new System.Drawing.Size(860, 640),
                    StartPosition = FormStartPosition.CenterParent,
                    PageSetupVisible = false,
                };
            dialog.SetDialogSize();
            dialog.ShowDialog();
            // PrintingException is checked only after the dialog closes and both objects are
            // disposed, so a printing failure reaches the caller after cleanup.
            dialog.Document.Dispose();
            dialog.Dispose();
            if (dialog.PrintingException != null)
            {
                throw dialog.PrintingException;
            }
        }
    }
}
