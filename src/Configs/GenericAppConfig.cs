/*
 * Resolves the application's working folders and data file paths beneath one root directory, and
 * exposes the loaded system settings. Directory getters go through GetFullPath and
 * EnsureDirExists, so asking for a path also creates that folder on disk. File getters create the
 * containing folder but not the file. The language-specific template folders choose their
 * subfolder from I18nHelper on every call. Setting is assigned from outside and must be set before
 * GetValidChannelCount or LisInterfaceEnabled is used.
 */
using System.IO;
using PellaRa.LineGene.Models;
using System;

namespace PellaRa.LineGene.Services.Configs
{
    public class GenericAppConfig : IAppConfig
    {
        public readonly string WorkRootDir;

        public SystemSetting Setting { get; set; }

        public GenericAppConfig(string workRootDir)
        {
            // An empty string is rejected as well as null, both with ArgumentNullException. The
            // root is created here, so the later getters can build on it existing.
            if (string.IsNullOrEmpty(workRootDir))
            {
                throw new ArgumentNullException("workRootDir");
            }
            this.WorkRootDir = workRootDir;
            if (!Directory.Exists(workRootDir))
            {
                Directory.CreateDirectory(workRootDir);
            }

        }

        public string GetTempDir()
        {
            return GetFullPath("temp");
        }

        /// <summary>
        /// Picks the English or Chinese subfolder. When neither language is active, lang stays
        /// empty and Path.Combine returns plain ProjectTemplate. GetReportConfigDir follows the
        /// same rule for ReportTemplate.
        /// </summary>
        public string GetTemplateDir()
        {
            var lang = "";
            if (I18nHelper.IsEnglish())
            {
                lang = I18nHelper.EN;
            }
            else if (I18nHelper.IsChinese())
            {
                lang = I18nHelper.ZH;
            }
            return GetFullPath(Path.Combine("ProjectTemplate", lang));
        }

        /// <summary>
        /// Unlike the other getters, this path comes from CommunicationPathHelper and is neither
        /// placed under WorkRootDir nor created here.
        /// </summary>
        public string GetRecentOpenExperDir()
        {
            return CommunicationPathHelper.GetTemplatePath();
        }

        public string GetConfigDir()
        {
            return GetFullPath("config");
        }

        public string GetExperimentDir()
        {
            return GetFullPath("experiment");
        }

        public string GetReportConfigDir()
        {
            var lang = "";
            if (I18nHelper.IsEnglish())
            {
                lang = I18nHelper.EN;
            }
            else if (I18nHelper.IsChinese())
            {
                lang = I18nHelper.ZH;
            }
            return GetFullPath(Path.Combine("ReportTemplate", lang));
        }

        public string GetAutoSaveDir()
        {
            return EnsureDirExists(Path.Combine(GetExperimentDir(), "autosave"));
        }

        public string GetDataQueryFilePath()
        {
            return Path.Combine(GetFullPath("data"), "default.rdb");
        }

        public string GetAppUserDbFilePath()
        {
            // The data/user folder is created if needed; the database file itself is not.
            // GetAppLogDbFilePath uses the same folder.
            return Path.Combine(EnsureDirExists(Path.Combine(GetFullPath("data"), "user")), "app_user.rdb");
        }

        public string GetAppLogDbFilePath()
        {
            return Path.Combine(EnsureDirExists(Path.Combine(GetFullPath("data"), "user")), "app_log.rdb");
        }

        public string GetDatabaseFilePath()
        {
            return Path.Combine(EnsureDirExists(Path.Combine(GetFullPath("data"), "service")), "ServiceManagement.db");
        }

        public string GetAutoLoginFilePath()
        {
            return Path.Combine(GetConfigDir(), "user.cfg");
        }

        public string GetExcelFilePath()
        {
            return GetFullPath("excel");
        }

        /// <summary>
        /// Only the config folder is created; the serialNo subfolder under it is not, so the
        /// returned file's folder may not exist yet. Example: serialNo "A01" gives
        /// root/config/A01/template_refergain.csv.
        /// </summary>
        public string GetTemplateReferenceGainFilePath(string serialNo)
        {
            return Path.Combine(Path.Combine(GetConfigDir(), serialNo), "template_refergain.csv");
        }

        public string GetWellDiffAdjustFilePath(string serialNo)
        {
            return Path.Combine(Path.Combine(GetConfigDir(), serialNo), "wellDiffAdjust.bfcp");
        }

        public byte GetValidChannelCount()
        {
            return Setting.Channel.ValidChannelCount;
        }

        /// <summary>
        /// True only when the stored text equals "True" exactly, the form bool.ToString produces;
        /// "true" or "1" read as false.
        /// </summary>
        public bool LisInterfaceEnabled
        {
            get
            {
                return this.Setting.Properties.Get("LisInterfaceEnabled") == true.ToString();
            }
        }

        private string GetFullPath(string relativePath)
        {
            return EnsureDirExists(Path.Combine(WorkRootDir, relativePath));
        }

        private string EnsureDirExists(string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }
}
