/*
 * Turns a crosstalk calibration experiment into coefficients stored in the crosstalk file for the
 * instrument's serial number. Save checks that each well holds at most one dye. It takes the
 * unknown wells and the first negative well, which serves as water background. It then builds
 * either per-dye melt coefficients or per-channel gain intensities, depending on which measurement
 * the experiment is. MergeThenSave loads any existing file for the same serial number, replaces
 * entries by dye name or channel, and writes the result back. Both builders return null when the
 * raw data has the wrong cycle count.
 */
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    public static class CaliCrosstalkHelper
    {
        /// <summary>
        /// 如果实验是串扰实验，那么将对应的序列号的荧光强度保存为仪器校准参数集合下的校正项
        /// </summary>
        /// <param name="exper">当前实验对象</param>
        /// <exception cref="Exception">异常实体</exception>
        public static void Save(Experiment exper, GainSetting gainSetting)
        {
            // Counts every assay task in a well, so a well carrying two dyes rejects the whole
            // experiment before anything is computed.
            if (exper.Plate.Wells.Any(x => x.FindAssayTasks(y => true).Count() > 1))
            {
                throw new Exception("A well can only be placed a dye.");
            }

            // A well qualifies only with exactly one task whose first assay task is Unknown;
            // Tasks[0].AssayTasks[0] is read without a count check.
            var unknownWells = exper.Plate.Wells.Where(x => x.Tasks.Count == 1 && x.Tasks[0].AssayTasks[0].TaskType == AssayTaskType.Unknown).ToArray();
            // First throws InvalidOperationException when no negative well exists; the first match
            // is the background for every channel and dye.
            var waterWell = exper.Plate.Wells.First(x => x.Tasks.Count == 1 && x.Tasks[0].AssayTasks[0].TaskType == AssayTaskType.Negative);

            DyeCoeCollection dyeCoes = null;
            ChannelGainCollection channelGains = null;
            // When the experiment is neither kind of measurement, both collections stay null
            // before the merge.
            if (ExperimentPurpose.IsCrosstalkCorrectionParameterMeasurement(exper))
            {
                //剂量计算
                dyeCoes = GetDyeCoes(exper, unknownWells, waterWell.WellIndex);
            }
            else if (ExperimentPurpose.IsCrosstalkGainParameterMeasurement(exper))
            {
                //增益比例系数
                channelGains = GetChannelGains(exper, unknownWells, waterWell.WellIndex, gainSetting);
            }

            MergeThenSave(exper.RunInfo.SerialNo, dyeCoes, channelGains);
        }

        /// <summary>
        /// Layout expected: the first three cycles are averaged as the plateau intensity, and every
        /// later cycle is one melt point, one degree apart. For example, 43 cycles give 40 melt
        /// temperatures.
        /// </summary>
        private static DyeCoeCollection GetDyeCoes(Experiment exper, Well[] unknownWells, int waterWellIndex)
        {
            #region 校验数据是否合法

            //#2 Cycle数量检测
            if (exper.RawData == null || exper.RawData.Count < 3)
            {
                return null;
            }

            #endregion 校验数据是否合法

            // Both indexes are captured by the lambdas below, so they must be set before each call
            // to dyeIntensity.
            int channelIndex = 0;
            int wellIndex = 0;

            // Sample minus water for one cycle, floored at 0.01 to keep values positive, e.g. 120
            // - 125 gives 0.01.
            Func<int, double> dyeIntensity = cycleIndex =>
            {
                double result = exper.RawData[cycleIndex].Intensities[channelIndex][wellIndex]
                    - exper.RawData[cycleIndex].Intensities[channelIndex][waterWellIndex];
                if (result < 0.01)
                {
                    result = 0.01;
                }
                return result;
            };

            string[] dyeNames = unknownWells.Select(x => x.Tasks[0].Assays[0].DyeName).Distinct().ToArray();
            // The melt start is the target temperature of the first step of the second stage,
            // truncated to a byte.
            byte startTemp = (byte)exper.Run_Program.Stages[1].Steps[0].TargetTemp;
            // Three plateau cycles are excluded from the melt count, and the difference is cast to
            // byte.
            byte totalTemps = (byte)(exper.RawData.Count() - 3);

            DyeCoeCollection dyeCoes = new DyeCoeCollection();

            foreach (var dyeName in dyeNames)
            {
                channelIndex = exper.Dye_Collection.GetChannelByDye(dyeName) - 1;

                // Only the first well carrying this dye is measured; other wells with the same dye
                // are ignored.
                var unknown = unknownWells.First(x => x.Tasks[0].Assays[0].DyeName == dyeName);
                wellIndex = unknown.WellIndex;

                var dyeCoe = new DyeCoe(startTemp, totalTemps);
                dyeCoe.DyeName = dyeName;
                dyeCoes.Add(dyeCoe);
                dyeCoe.Gains = exper.Calibration.Gain.Gains;

                // Every valid channel is filled for this dye, not just its own channel, so the
                // coefficient also records the dye's signal seen in other channels.
                for (int cha = 0; cha < exper.GetValidChannelCount(); cha++)//暂时刷新所有通道的剂量
                {
                    channelIndex = cha;
                    // Plateau value is the mean of cycles 0 to 2, e.g. 100, 110 and 120 give 110.
                    dyeCoe.Intensities[cha] = (dyeIntensity(0) + dyeIntensity(1) + dyeIntensity(2)) / 3;
                    for (int temp = 0; temp < totalTemps; temp++)
                    {
                        // Cycle 3 + temp maps to StartTemp + temp; with a start of 40, cycle 3 is
                        // stored at 40 and cycle 4 at 41.
                        dyeCoe.SetMeltIntensity(cha, dyeCoe.StartTemp + temp, dyeIntensity(3 + temp));
                    }

                    // Clamps every stored melt entry to at least 0.01, including entries the loop
                    // above did not write.
                    for (int i = 0; i < dyeCoe.MeltIntensities[cha].Length; i++)
                    {
                        if (dyeCoe.MeltIntensities[cha][i] < 0.01)
                        {
                            dyeCoe.MeltIntensities[cha][i] = 0.01;
                        }
                    }
                }
            }

            return dyeCoes;
        }

        /// <summary>
        /// Raw data must hold exactly three cycles per gain level; gain index 2 uses cycles 6, 7
        /// and 8.
        /// </summary>
        private static ChannelGainCollection GetChannelGains(Experiment exper, Well[] unknownWells, int waterWellIndex, GainSetting gainSetting)
        {
            #region 校验数据是否合法

            int channelIndex = 0;
            int wellIndex = 0;

            if (exper.RawData == null || exper.RawData.Count != GainSettingConfig.MaxGainNum * 3)
            {
                return null;
            }

            #endregion 校验数据是否合法

            // Signal is the sample minus water. Background is the raw sample reading alone, used
            // only to detect saturation.
            Func<int, double> signalIntensity = cycleIndex =>
            {
                return exper.RawData[cycleIndex].Intensities[channelIndex][wellIndex]
                    - exper.RawData[cycleIndex].Intensities[channelIndex][waterWellIndex];
            };

            Func<int, double> backgroundIntensity = cycleIndex =>
               exper.RawData[cycleIndex].Intensities[channelIndex][wellIndex];

            #region 过滤不必要的样本点

            Dictionary<int, Well> filteredWells = new Dictionary<int, Well>();

            // Keeps only the first unknown well per channel, keyed by the assay's ChannelIndex, so
            // each channel is measured once.
            foreach (var well in unknownWells)
            {
                channelIndex = well.Tasks[0].Assays[0].ChannelIndex;

                if (!filteredWells.ContainsKey(channelIndex))
                {
                    filteredWells.Add(channelIndex, well);
                }
            }

            #endregion 过滤不必要的样本点

            ChannelGainCollection channelGains = new ChannelGainCollection();
            foreach (int channel in filteredWells.Keys)
            {
                channelIndex = channel;
                wellIndex = filteredWells[channel].WellIndex;

                // MaxGain starts at the full level count, meaning no saturated level has been
                // found yet.
                ChannelGain channelGain = new ChannelGain((byte)channelIndex, gainSetting.MaxGainNum);
                channelGain.MaxGain = (byte)gainSetting.MaxGainNum;
                for (int gainIndex = 0; gainIndex < gainSetting.MaxGainNum; gainIndex++)
                {
                    channelGain.Intensities[gainIndex] = (signalIntensity(gainIndex * 3) + signalIntensity(gainIndex * 3 + 1) + signalIntensity(gainIndex * 3 + 2)) / 3;
                    // Signal means below 1 are raised to 1.
                    if (channelGain.Intensities[gainIndex] < 1)
                    {
                        channelGain.Intensities[gainIndex] = 1;
                    }

                    var bgIntensity = (backgroundIntensity(gainIndex * 3) + backgroundIntensity(gainIndex * 3 + 1) + backgroundIntensity(gainIndex * 3 + 2)) / 3;
                    // The first level whose raw mean exceeds 3750 caps MaxGain at its 1-based
                    // number. For example, gainIndex 5 gives 6. The equality check keeps later
                    // levels from moving the cap.
                    if (bgIntensity > 3750 && channelGain.MaxGain == gainSetting.MaxGainNum)
                    {
                        channelGain.MaxGain = (byte)(gainIndex + 1);
                    }
                }
                channelGains.Add(channelGain);
            }

            return channelGains;
        }

        /// <summary>
        /// A load failure is logged and treated like a missing file, so a new file with fresh
        /// properties is written.
        /// </summary>
        private static void MergeThenSave(string serialNo, DyeCoeCollection dyeCoes, ChannelGainCollection channelGains)
        {

            ModelFile2Data<CaliCrosstalk> originalFile = null;
            var file = AppHelper.ConfigFile.GetCrosstalkFile(serialNo);

            if (file.Exists())
            {
                try
                {
                    originalFile = file.Load();
                }
                catch (Exception ex)
                {
                    Commons.Log.LogManager.GetCurrentClassLogger().Error(ex);
                }
            }

            //参数处理
            StringProperties properties = null;
            CaliCrosstalk newCrosstalk = null;
            // The existing model is reused only when its stored SerialNo property matches.
            if (originalFile != null && originalFile.Properties.Get("SerialNo") == serialNo)
            {
                //合并剂量系数
                if (dyeCoes != null)
                {
                    newCrosstalk = Merge(originalFile.Model, dyeCoes);
                }

                //合并增益比例系数
                if (channelGains != null)
                {
                    // Applies the gain merge on top of the dye merge when both collections exist.
                    newCrosstalk = Merge(newCrosstalk == null ? originalFile.Model : newCrosstalk, channelGains);
                }

                properties = originalFile.Properties;
            }
            else
            {
                properties = new StringProperties();
                properties.Add("SerialNo", serialNo);
            }

            // Still null when no matching file was loaded or both collections were null; a new
            // model then receives only the new data.
            if (newCrosstalk == null)
            {
                newCrosstalk = new CaliCrosstalk();

                //添加剂量系数
                if (dyeCoes != null)
                {
                    newCrosstalk.DyeCoes.Add(dyeCoes);
                }

                //添加增益比例系数
                if (channelGains != null)
                {
                    newCrosstalk.Gains.Add(channelGains);
                }
            }

            file.Save(newCrosstalk, properties);

        }

        #region 合并剂量系数

        /// <summary>
        /// Replaces any entry with the same dye name. The passed model is changed in place and
        /// returned, and replaced entries move to the end.
        /// </summary>
        private static CaliCrosstalk Merge(CaliCrosstalk crosstalk, DyeCoeCollection dyeCoes)
        {
            foreach (var dyeCoe in dyeCoes)
            {
                var original = crosstalk.DyeCoes.Where(x => x.DyeName == dyeCoe.DyeName).FirstOrDefault();
                if (original != null)
                {
                    crosstalk.DyeCoes.Remove(original);
                }
                crosstalk.DyeCoes.Add(dyeCoe);

            }

            return crosstalk;
        }

        #endregion 合并剂量系数

        #region 合并增益比例系数

        /// <summary>
        /// Replaces the entry for the same channel but keeps the lower MaxGain of old and new. For
        /// example, an old value of 5 and a new value of 7 store 5, written into the new object.
        /// </summary>
        private static CaliCrosstalk Merge(CaliCrosstalk crosstalk, ChannelGainCollection channelGains)
        {
            foreach (var gain in channelGains)
            {
                var original = crosstalk.Gains.Where(x => x.Channel == gain.Channel).FirstOrDefault();

                if (original != null)
                {
                    crosstalk.Gains.Remove(original);

                    if (original.MaxGain < gain.MaxGain)
                    {
                        gain.MaxGain = original.MaxGain;
                    }

                }
                crosstalk.Gains.Add(gain);
            }

            return crosstalk;
        }

        #endregion 合并增益比例系数
    }
}
