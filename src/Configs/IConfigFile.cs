/*
 * Hands out typed model-file accessors for detector sets, dyes, column, QC and negative-judgement
 * settings, and instrument calibration data. Baseline, crosstalk, reference-gain and
 * fluorescence-proportion files are picked by instrument serial number.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Configs
{
    public interface IConfigFile
    {
        IModelFile2<DetectorCollection> GetAbsoluteDetectorFile();
        IModelFile2<DetectorCollection> GetRelativeDetectorFile();
        IModelFile2<DetectorCollection> GetSnpDetectorFile();
        IModelFile2<DetectorCollection> GetHRMDetectorFile();
        /// <summary>
        /// The system setting file is the only accessor typed as IModelFile; all the others return
        /// IModelFile2.
        /// </summary>
        IModelFile<SystemSetting> GetSystemSettingFile();
        IModelFile2<ColumnSetting> GetColumnSettingFile();
        IModelFile2<DyeCollection> GetDyeFile();

        IModelFile2<CaliBackground> GetBaselineFile(string serialNo);
        IModelFile2<CaliCrosstalk> GetCrosstalkFile(string serialNo);
        IModelFile2<MeasuredReferenceGain> GetReferenceGainFile(string serialNo);
        /// <summary>
        /// Unlike the other calibration accessors, this one takes no serial number.
        /// </summary>
        IModelFile2<WellDiffAdjustCollection> GetWellDiffAdjustFile();
        IModelFile2<CaliFlrProportion> GetFlrProportionFile(string serialNo);

        IModelFile2<QcSetting> GetQcSettingFile();
        IModelFile2<NegativeJudgementSetting> GetDefaultNegativeJudgementSettingFile();
    }
}
