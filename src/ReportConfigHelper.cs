/*
 * Finds and maintains report configuration files in one folder per report type inside the
 * application's report config directory. Each folder holds .rpt templates, a report.def file
 * naming the default template, design files and report_print.cfg print settings. The folder
 * getters create the folder when it is missing. The default template is the stored name if that
 * template exists; otherwise the first name starting with "default" in any case, then the first
 * name in sorted order, and null if there are no templates. LoadSetting reads saved print settings
 * or, on request, builds defaults in memory.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// ReportConfigHelper, 报告配置帮助类
    /// </summary>
    public static class ReportConfigHelper
    {
        /// <summary>
        /// ReportFileExt
        /// </summary>
        public static readonly string ReportFileExt = ".rpt";

        /// <summary>
        /// SnpOrAbsoluteReportType
        /// </summary>
        /// <param name="experType">实验类型</param>
        /// <returns>ReportType</returns>
        public static ReportType SnpOrAbsoluteReportType(this ExperimentType experType)
        {
            // Only SNP and Absolute map; every other type throws NotSupportedException carrying
            // the type's name.
            if (experType == ExperimentType.SNP)
            {
                return ReportType.Snp;
            }
            else if (experType == ExperimentType.Absolute)
            {
                return ReportType.Absolute;
            }
            throw new NotSupportedException(experType.ToString());
        }

        /// <summary>
        /// GetConfigDir
        /// </summary>
        /// <param name="reportType">tpe</param>
        /// <returns>string</returns>
        public static string GetConfigDir(ReportType reportType)
        {
            string dir = AppHelper.Config.GetReportConfigDir();
            // The subfolder is named by the enum's ToString, so renaming an enum member moves its
            // files.
            dir = Path.Combine(dir, reportType.ToString());
            if (!Directory.Exists(dir))
            {
                // Directory.CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// GetTemplateDir
        /// </summary>
        /// <param name="reportType">类型</param>
        /// <returns>string</returns>
        public static string GetTemplateDir(ReportType reportType)
        {
            // Same path as GetConfigDir, also created on demand.
            string dir = AppHelper.Config.GetReportConfigDir();
            dir = Path.Combine(dir, reportType.ToString());

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }

        /// <summary>
        /// GetTemplatePath
        /// </summary>
        /// <param name="reportType">reporttype</param>
        /// <param name="templateName">模板名称</param>
        /// <returns>string</returns>
        public static string GetTemplatePath(ReportType reportType, string templateName)
        {
            if (string.IsNullOrEmpty(templateName))
            {
                // A null or empty name gives null rather than a path ending in ".rpt".
                return null;
            }
            return Path.Combine(GetTemplateDir(reportType), templateName + ReportFileExt);
        }

        /// <summary>
        /// GetDefaultTemplatePath
        /// </summary>
        /// <param name="reportType">reportType</param>
        /// <returns>string</returns>
        public static string GetDefaultTemplatePath(ReportType reportType)
        {
            string defaultTemplateName = null;
            string defFilePath = Path.Combine(GetTemplateDir(reportType), "report.def");
            if (File.Exists(defFilePath))
            {
                // The whole file text is taken as the name, so any extra whitespace keeps it from
                // matching a template.
                defaultTemplateName = File.ReadAllText(defFilePath);
            }
            // The return value is ignored; only the ref update is used, replacing a missing or
            // unknown name.
            GetTemplateNames(reportType, ref defaultTemplateName);
            // Null when the folder has no templates.
            return GetTemplatePath(reportType, defaultTemplateName);
        }

        /// <summary>
        /// SetDefaultTemplateName
        /// </summary>
        /// <param name="reportType">reporType</param>
        /// <param name="defaultTemplateName">模板名称</param>
        public static void SetDefaultTemplateName(ReportType reportType, string defaultTemplateName)
        {
            // Overwrites report.def without checking the name; GetDefaultTemplatePath validates it
            // when reading.
            File.WriteAllText(Path.Combine(GetTemplateDir(reportType), "report.def"), defaultTemplateName);
        }

        /// <summary>
        /// GetTemplateNames
        /// </summary>
        /// <param name="reportType">类型</param>
        /// <param name="defaultTemplateName">defaultTemplateName</param>
        /// <returns>string[]</returns>
        public static string[] GetTemplateNames(ReportType reportType, ref string defaultTemplateName)
        {
            // Template names without extension, sorted.
            var templateNames = Directory.GetFiles(GetTemplateDir(reportType), "*" + ReportFileExt).Select(x => Path.GetFileNameWithoutExtension(x))
                .OrderBy(x => x).ToArray();
            if (!string.IsNullOrEmpty(defaultTemplateName))
            {
                // Exact, case-sensitive match; on a match the ref value is left unchanged.
                if (templateNames.Contains(defaultTemplateName))
                {
                    return templateNames;
                }
            }

            // Example: templates "Basic" and "default_en" give "default_en". With neither, the
            // first sorted name is used, and an empty folder gives null.
            defaultTemplateName = templateNames.Where(x => x.ToLower().StartsWith("default")).FirstOrDefault();
            if (string.IsNullOrEmpty(defaultTemplateName) && templateNames.Length > 0)
            {
                defaultTemplateName = templateNames[0];
            }

            return templateNames;
        }

        /// <summary>
        /// GetDesignKnownControlFilePath
        /// </summary>
        /// <param name="reportType">reportType</param>
        /// <returns>string</returns>
        public static string GetDesignKnownControlFilePath(ReportType reportType)
        {
            // Only builds the path; it does not check that the file exists.
            return Path.Combine(GetTemplateDir(reportType),
                "report_known_controls.txt");
        }

        /// <summary>
        /// GetDesignSettingsFilePath
        /// </summary>
        /// <param name="reportType">reportType</param>
        /// <returns>string</returns>
        public static string GetDesignSettingsFilePath(ReportType reportType)
        {
            // Only builds the path; it does not check that the file exists.
            return Path.Combine(GetTemplateDir(reportType),
                           "design_setting.cfg");
        }

        /// <summary>
        /// LoadSetting
        /// </summary>
        /// <param name="reportType">reportType</param>
        /// <param name="createIfNotExist">是否创建</param>
        /// <returns>ReportPrintSetting</returns>
        public static ReportPrintSetting LoadSetting(ReportType reportType, bool createIfNotExist = false)
        {

            // Built without GetTemplateDir, so loading never creates the folder.
            var file = GetSettingFile(reportType);

            if (file.Exists())
            {
                return file.Load().Model;
            }
            else if (createIfNotExist)
            {
                string templateName = null;
                // New settings use the same default-template rule as GetDefaultTemplatePath,
                // without report.def.
                GetTemplateNames(reportType, ref templateName);
                var setting = new ReportPrintSetting();
                setting.PaperName = "Template";
                setting.IsDefaultPrinterUsed = true;
                setting.DefaultTemplateName = templateName;
                // Absolute reports default to color curve discrimination and Custom1 to A4 paper;
                // other types keep "Template".
                if (reportType == ReportType.Absolute)
                {
                    setting.PcrCurveDiscrimination = "color";
                }
                else if (reportType == ReportType.Custom1)
                {
                    setting.PaperName = "A4";
                }
                // Returned without being saved; it is written only when SaveSettting is called.
                return setting;
            }
            // Null when no settings file exists and creation was not requested.
            return null;
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="reportType">reportType</param>
        /// <param name="setting">设置文件</param>
        public static void SaveSettting(ReportType reportType, ReportPrintSetting setting)
        {
            // Writes to report_print.cfg in the type's folder.
            GetSettingFile(reportType).Save(setting);
        }

        /// <summary>
        /// 获取设置文件
        /// </summary>
        /// <param name="reportType">报告类型</param>
        /// <returns>ReportPrintSetting</returns>
        private static IModelFile2<ReportPrintSetting> GetSettingFile(ReportType reportType)
        {
            // Same folder path as GetTemplateDir, but this does not create it.
            return ModelFileHelper.CreateModelFile2<ReportPrintSetting>(
                  Path.Combine(Path.Combine(AppHelper.Config.GetReportConfigDir(), reportType.ToString()),
               "report_print.cfg"));
        }
    }
}
