using System.IO;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.Configs;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// The context of the running program: its configuration under the work root that the caller
    /// chooses with Initialize, the user configuration and the logger.
    /// </summary>
    public static class AppHelper
    {
        public static IAppConfig Config { get; private set; }

        public static IConfigFile ConfigFile { get; private set; }

        public static IUserConfig UserConfig { get; private set; }

        public static ILogger Logger { get; private set; }

        /// <summary>
        /// The theme of the caller's user interface, handed in by the caller.
        /// </summary>
        public static IThemeNamable CurrentTheme { get; set; }

        /// <summary>
        /// Whether this is the medical edition of the program.
        /// </summary>
        public static bool IsMedical { get; set; }

        /// <summary>
        /// Whether inspection sheets report melt results instead of quantification results.
        /// </summary>
        public static bool IsMeltReport { get; set; }

        /// <summary>
        /// The version of the calling program, stamped into new experiments.
        /// </summary>
        public static string SoftVersion { get; set; } = typeof(AppHelper).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Points the program at a work root: the configuration, data and log files live under it.
        /// The system setting is read from default.conf beside the program, which is written with
        /// its defaults when it is missing.
        /// </summary>
        public static void Initialize(string workRootDir)
        {
            var config = new GenericAppConfig(workRootDir);
            CommunicationPathHelper.RootDir = config.WorkRootDir;
            LogManager.LogFilePath = Path.Combine(Path.Combine(config.WorkRootDir, "log"), "app.log");
            ConfigFile = new GenericConfigFile(config.GetConfigDir());
            var settingFile = ConfigFile.GetSystemSettingFile();
            if (!settingFile.Exists())
            {
                settingFile.Save(new SystemSetting());
            }
            config.Setting = settingFile.Load();
            Config = config;
            UserConfig = new GenericUserConfig(config.GetAutoLoginFilePath());
            Logger = LogManager.Default.GetLogger(typeof(AppHelper));
            CopyMissingFiles(Path.Combine(Path.GetDirectoryName(typeof(AppHelper).Assembly.Location), "ReportTemplate"), Path.Combine(config.WorkRootDir, "ReportTemplate"));
        }

        /// <summary>
        /// Copies the default files shipped beside the program into the work root, keeping the
        /// files already there.
        /// </summary>
        private static void CopyMissingFiles(string sourceDir, string targetDir)
        {
            if (!Directory.Exists(sourceDir))
            {
                return;
            }
            foreach (var source in Directory.GetFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(targetDir, source.Substring(sourceDir.Length + 1));
                if (!File.Exists(target))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(source, target);
                }
            }
        }
    }
}
