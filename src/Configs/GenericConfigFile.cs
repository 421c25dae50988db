/*
 * Maps each configuration model to a fixed file name inside the configuration directory and hands
 * that path to ModelFileHelper, which returns the object used to load and store the model.
 * Calibration files take an instrument serial number and sit in a subfolder named after it, while
 * the rest lie directly in the directory. System settings are the exception: they come from
 * default.conf beside the running assembly, through the IModelFile variant rather than
 * IModelFile2. No directories are created here.
 */
using PellaRa.LineGene.Models;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace PellaRa.LineGene.Services.Configs
{
    public class GenericConfigFile : IConfigFile
    {
        private readonly string ConfigDir;
        
        public GenericConfigFile(string configDir)
        {
            ConfigDir = configDir;
        }

        public IModelFile2<DetectorCollection> GetAbsoluteDetectorFile()
        {
            return this.CreateModelFile<DetectorCollection>("detector_library_absolute.cfg");
        }

        public IModelFile2<DetectorCollection> GetRelativeDetectorFile()
        {
            return this.CreateModelFile<DetectorCollection>("detector_library_relative.cfg");
        }

        public IModelFile2<DetectorCollection> GetSnpDetectorFile()
        {
            return this.CreateModelFile<DetectorCollection>("detector_library_SNP.cfg");
        }

        public IModelFile2<DetectorCollection> GetHRMDetectorFile()
        {
            return this.CreateModelFile<DetectorCollection>("detector_library_HRM.cfg");
        }

        /// <summary>
        /// The path is built from the executing assembly's folder, so it does not depend on
        /// ConfigDir.
        /// </summary>
        public IModelFile<SystemSetting> GetSystemSettingFile()
        {
            var runningDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return ModelFileHelper.CreateModelFile<SystemSetting>(Path.Combine(runningDirectory, "default.conf"));
        }

        public IModelFile2<ColumnSetting> GetColumnSettingFile()
        {
            return this.CreateModelFile<ColumnSetting>("sample_column_setting.cfg");
        }

        public IModelFile2<DyeCollection> GetDyeFile()
        {
            return this.CreateModelFile<DyeCollection>("dye_Setting.cfg");
        }

        /// <summary>
        /// A null or empty subfolder puts the file straight into ConfigDir. Example:
        /// GetBaselineFile("A01") yields ConfigDir/A01/baseline.bfcp.
        /// </summary>
        private string GetFullPath(string fileName, string subFolderName = null)
        {
            string path = ConfigDir;
            if (!string.IsNullOrEmpty(subFolderName))
            {
                path = Path.Combine(path, subFolderName);
            }
            return Path.Combine(path, fileName);
        }

        private IModelFile2<T> CreateModelFile<T>(string fileName, string subFolderName = null) where T : class, System.Runtime.Serialization.ISerializable
        {
            return ModelFileHelper.CreateModelFile2<T>(GetFullPath(fileName, subFolderName));
        }

        public IModelFile2<CaliBackground> GetBaselineFile(string serialNo)
        {
            return this.CreateModelFile<CaliBackground>("baseline.bfcp", serialNo);
        }

        public IModelFile2<CaliCrosstalk> GetCrosstalkFile(string serialNo)
        {
            return this.CreateModelFile<CaliCrosstalk>("intercross.bfcp", serialNo);
        }

        public IModelFile2<MeasuredReferenceGain> GetReferenceGainFile(string serialNo)
        {
            return this.CreateModelFile<MeasuredReferenceGain>("refergain.bfcp", serialNo);
        }

        /// <summary>
        /// Takes no serial number, so this file is read from ConfigDir itself rather than from a
        /// per-instrument subfolder.
        /// </summary>
        public IModelFile2<WellDiffAdjustCollection> GetWellDiffAdjustFile()
        {
            return this.CreateModelFile<WellDiffAdjustCollection>("wellDiffAdjust.bfcp");
        }

        public IModelFile2<CaliFlrProportion> GetFlrProportionFile(string serialNo)
        {
            return this.CreateModelFile<CaliFlrProportion>("proportion.bfcp", serialNo);
        }

        public IModelFile2<QcSetting> GetQcSettingFile()
        {
            return this.CreateModelFile<QcSetting>("qc.cfg");
        }

        public IModelFile2<NegativeJudgementSetting> GetDefaultNegativeJudgementSettingFile()
        {
            return this.CreateModelFile<NegativeJudgementSetting>("default_negative_judgement.cfg");
        }
    }
}
