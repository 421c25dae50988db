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

        public static IUserConfig UserConfig { get; private set; }

        public static ILogger Logger { get; private set; }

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
            var settingFile = ModelFileHelper.CreateModelFile<SystemSetting>(
                Path.Combine(Path.GetDirectoryName(typeof(AppHelper).Assembly.Location), "default.conf"));
            if (!settingFile.Exists())
            {
                settingFile.Save(new SystemSetting());
            }
            config.Setting = settingFile.Load();
            Config = config;
            UserConfig = new GenericUserConfig(config.GetAutoLoginFilePath());
            Logger = LogManager.Default.GetLogger(typeof(AppHelper));
        }
    }
}
