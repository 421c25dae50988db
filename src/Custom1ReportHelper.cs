/*
 * Supports an optional custom report, available only when a report.xml exists in the report config
 * directory. The file is parsed once per experiment and cached in the experiment's TempCaches.
 * Template names are filtered to those whose configured kits include SNP detectors present in the
 * experiment. Printing loads the chosen template, gives that template's kit names to the value
 * provider and shows a preview dialog. Helpers also map field names into report names, encode and
 * decode assay titles, and collect cached kit results per sample.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Reports;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PellaRa.LineGene.Services.CustomReport201604;
using PellaRa.LineGene.Services.Reports;

namespace PellaRa.LineGene.Services
{
    public static class Custom1ReportHelper
    {
        public static bool IsUsed
        {// 是否可用自定义报告
            get
            {
                // Availability only checks that the config file exists; the file is not parsed
                // here.
                return File.Exists(GetCustom1ReportConfigPath());
            }
        }
        
        public static string[] GetTemplateNames(Experiment exper, ref string defaultTemplateName)
        {
            // The caller's default name is read and may be replaced below, since it is passed by
            // ref.
            string[] templateNames = ReportConfigHelper.GetTemplateNames(ReportType.Custom1, ref defaultTemplateName);
            Custom1ReportConfig config = GetCustom1ReportConfig(exper);
            templateNames = templateNames.Where(templateName =>
            {
                CrTemplate template = config.FindTemplateByFileName(templateName);
                // Templates that the config does not list are dropped.
                if (template == null)
                {
                    return false;
                }
                // 获得这一套报告的所有试剂盒，如果报告中的试剂盒不在实验中则表示不可用
                CrKit[] kits = template.KitNames
                    .Select(kitName => config.Kits.FirstOrDefault(kit => kit.Name == kitName))
                    .Where(kit => kit != null).ToArray();
                // Kit names with no matching configured kit are skipped; a template survives only
                // if at least one kit matches.
                if (kits.Length == 0)
                {
                    return false;
                }

                // 获得报告中的检测孔名称
                string[] detectorNames = kits.SelectMany(x => x.Detectors.Where(d =>
                {
                    return d.DetectorType == CrDetectorType.SNP;
                }).Select(d => d.Name)).Distinct().ToArray();
                // Only SNP detectors count, and one experiment detector with a matching name is
                // enough to keep the template.
                if (!exper.Detector_Collection.Any(x => detectorNames.Contains(x.Name)))
                {
                    return false;
                }

                return true;
            }).ToArray();
            if (!templateNames.Contains(defaultTemplateName))
            {
                // If the default was filtered out, the first remaining template becomes the
                // default, or null when none remain.
                defaultTemplateName = templateNames.FirstOrDefault();
            }
            return templateNames;
        }

        /// <summary>
        /// 实验结束后打印
        /// </summary>
        public static void Print(Experiment exper, string templateName, bool isPreview)
        {
            ReportDocument doc = ReportDocument.Load(ReportConfigHelper.GetTemplatePath(ReportType.Custom1, templateName));

            // The template's kit names are passed to the value provider before the print document
            // is requested, so the printed values can use them.
            InspectionSheetPrinter printer = new InspectionSheetPrinter(exper, ReportType.Custom1, doc);
            ((Custom1InspectionSheetValueProvider)printer.GetValueProvider()).SetKitNames(
                GetCustom1ReportConfig(exper).FindTemplateByFileName(templateName).KitNames);

            CoolPrintPreviewDialog printPreviewDialog = new CoolPrintPreviewDialog();
            printPreviewDialog.Document = printer.GetPrintDocument();
            printPreviewDialog.Size = new System.Drawing.Size(860, 640);
            printPreviewDialog.StartPosition = FormStartPosition.CenterParent;
            printPreviewDialog.PageSetupVisible = false;
            printPreviewDialog.ShowDialog();
            // The document and dialog are disposed first. Any exception the dialog caught while
            // printing is then rethrown, so the caller still sees it.
            printPreviewDialog.Document.Dispose();
            printPreviewDialog.Dispose();
            if (printPreviewDialog.PrintingException != null)
            {
                throw printPreviewDialog.PrintingException;
            }
        }

        public static Custom1ReportConfig GetCustom1ReportConfig(Experiment exper)
        {
            object cachedConfig;
            // The cache lives on the experiment, so later edits to report.xml are not seen by an
            // experiment that has already loaded it.
            if (exper.TempCaches.TryGetValue(CK_Custom1ReportConfig, out cachedConfig))
            {
                return (Custom1ReportConfig)cachedConfig;
            }

            string configPath = GetCustom1ReportConfigPath();
            if (!File.Exists(configPath))
            {
                // A missing file throws instead of returning null, unlike IsUsed, which just
                // reports false.
                throw new ApplicationException("Cannot found config file [" + configPath + "]");

            }
            Custom1ReportConfig config = new Custom1ReportConfigReader().Read(configPath);
            exper.TempCaches[CK_Custom1ReportConfig] = config;
            return config;
        }

        private const string CK_Custom1ReportConfig = "Custom1ReportConfig";

        private static string GetCustom1ReportConfigPath()
        {
            return Path.Combine(ReportConfigHelper.GetConfigDir(ReportType.Custom1), "report.xml");
        }

        /// <summary>
        /// 试剂盒写入实验后保存的报告
        /// </summary>
        public static string ConvertToNameInReport(Custom1ReportConfig config, string kitName, string fieldName)
        {
            // Field names match case-insensitively; an unknown field name is returned unchanged.
            CrField field = config.Fields.FirstOrDefault(x => x.Name.ToLower() == fieldName.ToLower());
            if (field == null)
            {
                return fieldName;
            }

            // For example, a NameInReport of "${kitName} result" with kit "HPV" gives "HPV
            // result".
            return field.NameInReport.Replace("${kitName}", kitName);
        }

        public static string EncodeAqAssayTitle(string detectorName, string dyeName)
        {
            // The title is the detector and dye names joined by a colon, for example "Det1:FAM".
            return detectorName + ":" + dyeName;
        }

        public static void DecodeAqAssayTitle(string title, out string detectorName, out string dyeName)
        {
            // The title is split at the last colon, so "A:B:FAM" yields detector "A:B" and dye
            // "FAM". A title without a colon gives -1 here, and Substring then throws
            // ArgumentOutOfRangeException.
            int pos = title.LastIndexOf(':');
            detectorName = title.Substring(0, pos);
            dyeName = title.Substring(pos + 1);
        }

        /// <summary>
        /// 获得所有检测人检测完后写入实验的结果
        /// </summary>
        public static List<CrSampleKitResult> GetCachedSampleKitResults(Experiment exper)
        {
            // Results are flattened in Custom1Items order, one group per sample id.
            return exper.Report.Custom1Items
                .SelectMany(x => Custom1ReportKitResultHelper.GetCachedSampleKitResults(exper, x.SampleId))
                .ToList();
        }
    }
}
