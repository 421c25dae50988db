using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Configs
{
    /// <summary>
    /// Model files for detectors, settings, dyes and calibration data.
    /// </summary>
    public interface IConfigFile
    {
        /// <summary>
        /// Detector file used for absolute quantification.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.DetectorCollection> GetAbsoluteDetectorFile();
        /// <summary>
        /// Detector file used for relative quantification.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.DetectorCollection> GetRelativeDetectorFile();
        /// <summary>
        /// Detector file used for SNP.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.DetectorCollection> GetSnpDetectorFile();
        /// <summary>
        /// Detector file used for HRM.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.DetectorCollection> GetHRMDetectorFile();
        /// <summary>
        /// The only file here returned as IModelFile rather than IModelFile2.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile<PellaRa.LineGene.Models.SystemSetting> GetSystemSettingFile();
        /// <summary>
        /// Column settings file.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.ColumnSetting> GetColumnSettingFile();
        /// <summary>
        /// Dye definitions file.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.DyeCollection> GetDyeFile();

        /// <summary>
        /// Calibration files are per instrument and take its serial number.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.CaliBackground> GetBaselineFile(string serialNo);
        /// <summary>
        /// Crosstalk calibration file for one instrument.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.CaliCrosstalk> GetCrosstalkFile(string serialNo);
        /// <summary>
        /// Measured reference gain file for one instrument.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.MeasuredReferenceGain> GetReferenceGainFile(string serialNo);
        /// <summary>
        /// Takes no serial number, unlike the other calibration files.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.WellDiffAdjustCollection> GetWellDiffAdjustFile();
        /// <summary>
        /// Fluorescence proportion calibration file for one instrument.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.CaliFlrProportion> GetFlrProportionFile(string serialNo);

        /// <summary>
        /// QC settings file.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.QcSetting> GetQcSettingFile();
        /// <summary>
        /// Default negative judgement settings file.
        /// </summary>
        PellaRa.LineGene.Models.IModelFile2<PellaRa.LineGene.Models.NegativeJudgementSetting> GetDefaultNegativeJudgementSettingFile();
    }
}
