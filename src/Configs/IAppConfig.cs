/*
 * Application configuration contract: getters for working directories, for fixed file paths, and
 * for per-instrument file paths keyed by serial number, plus a valid channel count, a
 * LIS-interface flag and the loaded SystemSetting.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Configs
{
    public interface IAppConfig
    {
        string GetTempDir();
        string GetTemplateDir();
        string GetRecentOpenExperDir();
        string GetConfigDir();
        string GetExperimentDir();
        string GetReportConfigDir();
        string GetAutoSaveDir();

        string GetDataQueryFilePath();
        string GetAppUserDbFilePath();
        string GetAppLogDbFilePath();
        string GetDatabaseFilePath();
        string GetAutoLoginFilePath();
        string GetExcelFilePath();

        string GetTemplateReferenceGainFilePath(string serialNo);

        string GetWellDiffAdjustFilePath(string serialNo);

        /// <summary>
        /// Returned as a byte, so the count is limited to 0–255.
        /// </summary>
        byte GetValidChannelCount();

        bool LisInterfaceEnabled { get; }
        SystemSetting Setting { get; }
    }
}
