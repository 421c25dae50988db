/*
 * Builds a background baseline for each well, channel and gain from an experiment's raw reads, and
 * saves it to the instrument's baseline file. It later subtracts a stored baseline from one
 * channel's intensities. Save expects exactly three raw reads per gain and averages them.
 * CalibrateBaseline reads the values back by well, channel and 1-based gain.
 */
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class CaliBackgroundHelper
    {
        public static void Save(Experiment exper, GainSetting gainSetting)
        {
            CaliBackground baseline = new CaliBackground(exper.Plate.PlateType.WellCount, exper.Experiment_Property.ValidChannelCount, (byte)gainSetting.MaxGainNum);

            // Raw reads must come in groups of three per gain, in gain order; any other count
            // returns before any file is written.
            if (exper.RawData.Count != GainSettingConfig.MaxGainNum * 3)
            {
                return;
            }

            for (ushort i = 0; i < exper.GetWellCount(); i++)
            {
                for (byte j = 0; j < exper.GetValidChannelCount(); j++)
                {
                    for (byte k = 0; k < baseline.GainCount; k++)
                    {
                        // The reads for gain k sit at positions 3k, 3k+1 and 3k+2; for k = 2 that
                        // is reads 6, 7 and 8, averaged for this channel and well.
                        int index = k * 3;
                        double intensity = exper.RawData[index].Intensities[j][i] + exper.RawData[index + 1].Intensities[j][i] + exper.RawData[index + 2].Intensities[j][i];
                        intensity /= 3;

                        baseline.SetIntensity(i, j, k, intensity);
                    }
                }
            }

            StringProperties properties = new StringProperties();
            // The file is tagged with the instrument serial number, which also selects the file.
            properties.Add("SerialNo", exper.RunInfo.SerialNo);

            AppHelper.ConfigFile.GetBaselineFile(exper.RunInfo.SerialNo).Save(baseline, properties);
        }

        public static void CalibrateBaseline(double[] intensities, CaliBackground baseline, int channelIndex, int gain)
        {
            // 校正背景图，背景曲线的XY插值已经提前实现，不需要在下面根据孔位进行XY插值
            if (baseline == null)
            {
                // With no baseline, the intensities are left unchanged.
                return;
            }

            for (int i = 0; i < intensities.Length; i++)
            {
                // Gain is 1-based and the baseline is 0-based, so gain 1 reads slot 0. Array index
                // i is used directly as the well index, and the array is changed in place.
                double backgroundIntensity = baseline.GetIntensity(i, channelIndex, gain - 1);
                intensities[i] = IntensityHelper.Round(intensities[i] - backgroundIntensity);
            }
        }
    }
}
