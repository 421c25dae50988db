/*
 * Keeps per-instrument reference gains, one per dye, in a config file, and turns them into
 * per-channel gains for a new experiment. Save reads a verification experiment with one dye per
 * well and records each dye's channel and calibrated gain. It merges these into the existing file,
 * replacing entries for the same dye. GetReferenceGains reads the file back and, for each channel
 * carrying an experiment dye, picks the lowest stored gain. It also reports the dyes for which
 * nothing was found.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Commons;

namespace PellaRa.LineGene.Services
{
    public static class ReferenceGainHelper
    {
        /// <summary>
        /// 根据试验的荧光信息获得参考增益
        /// 如试管1-6号携带FAM和HEX荧光，则参考增益为两个荧光各自通道100增益点的荧光最小的那个增益
        /// 因此计算参考增益时不关心样品的数量或位置
        /// </summary>
        /// <param name="exper">试验，根据其试验染料计算参考增益</param>
        /// <param name="serialNo">仪器ID，获得参考增益文件</param>
        /// <param name="notMeasuredDyes">没有测量到</param>
        public static byte[] GetReferenceGains(Experiment exper, string serialNo, out IEnumerable<string> notMeasuredDyes)
        {
            // 获得试验染料
            IEnumerable<string> experDyeNames = exper.Detector_Collection.SelectMany(x => x.Assays.Select(y => y.DyeName)).Distinct();
            // This defaults to every experiment dye, so on each early null return the caller sees
            // all dyes as not measured.
            notMeasuredDyes = experDyeNames;

            // 获得参考增益
            IModelFile2<MeasuredReferenceGain> refGainFile = AppHelper.ConfigFile.GetReferenceGainFile(serialNo);
            if (!refGainFile.Exists())
            {
                return null;
            }
            MeasuredReferenceGain refGain = null;
            try
            {
                // Only the model stored for this serial number is used; a missing model or a
                // failed load returns null, and the failure is logged.
                refGain = refGainFile.Load().GetModel(serialNo);
                if (refGain == null)
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex);
                return null;
            }

            // 试验各个通道的增益，默认为2.5，全部通道的增益必须初始化，否则主机无法工作
            byte[] gains = new byte[exper.GetValidChannelCount()];
            for (int i = 0; i < gains.Length; i++)
            {
                // Channels that carry no experiment dye keep this default gain.
                gains[i] = AppConsts.DefaultGain;
            }

            List<string> notMeasuredDyeList = new List<string>();

            // 为每一个有染料的通道获得参考增益
            for (int iChannel = 0; iChannel < gains.Length; iChannel++)
            {
                // Dye channels are 1-based and the array is 0-based. First throws
                // InvalidOperationException if an assay dye is missing from Dye_Collection.
                string[] channelDyeNames = experDyeNames.Where(dyeName => exper.Dye_Collection.First(x => x.Name == dyeName).Channel == iChannel + 1).ToArray();
                if (channelDyeNames.Length > 0)
                {
                    // Stored entries for this channel's own dyes are preferred.
                    DyeReferenceGain[] channelRefGains = refGain.Where(x => channelDyeNames.Any(y => y == x.DyeName)).ToArray();
                    if (channelRefGains.Length == 0)
                    {
                        // If none of this channel's dyes were verified, any stored entry on the
                        // same channel is used, so one dye can borrow another dye's gain.
                        channelRefGains = refGain.Where(x => x.Channel == iChannel + 1).ToArray();
                    }

                    if (channelRefGains.Length > 0)
                    {
                        // For example, entries of 120 and 95 on channel 1 give channel 1 a gain of
                        // 95.
                        gains[iChannel] = channelRefGains.Min(x => x.Gain);
                    }
                    else
                    {// 没有找到参考增益
                        // Here channelRefGains is empty, so every dye on this channel is reported as not
                        // measured and the channel keeps the default gain.
                        notMeasuredDyeList.AddRange(channelDyeNames.Where(x => !channelRefGains.Any(y => y.DyeName == x)));
                    }
                }
            }

            // This replaces the all-dyes default with only the dyes that found no gain.
            notMeasuredDyes = notMeasuredDyeList;
            return gains;
        }

        /// <summary>
        /// 验证后点击保存按钮，保存试验染料的参考增益，相同染料将会被覆盖
        /// </summary>
        /// <param name="exper">验证试验</param>
        public static void Save(Experiment exper)
        {
            // Counting with an always-true predicate counts every assay task, so any well holding
            // more than one aborts the save.
            if (exper.Plate.Wells.Any(x => x.FindAssayTasks(y => true).Count() > 1))
            {
                throw new Exception("A well can only be placed a dye.");
            }

            // Only wells with exactly one Unknown task contribute. The dye comes from the well's
            // first task's first assay task, and Distinct keeps one entry per dye.
            string[] dyeNames = exper.Plate.Wells.Where(x => x.FindAssayTasks(y => y.TaskType == AssayTaskType.Unknown).Count() == 1)
                .Select(x => x.Tasks[0].AssayTasks[0].Assay.DyeName).Distinct().ToArray();
            
            MeasuredReferenceGain refGain = new MeasuredReferenceGain();
            foreach (string dyeName in dyeNames)
            {
                DyeReferenceGain gain = new DyeReferenceGain();
                gain.DyeName = dyeName;
                gain.Channel = exper.Dye_Collection.GetChannelByDye(gain.DyeName);
                // The calibrated gain is indexed by channel minus one, so dyes sharing a channel
                // are stored with the same gain.
                gain.Gain = exper.Calibration.Gain.Gains[gain.Channel - 1];
                refGain.Add(gain);
            }

            // 合并然后保存
            MergeThenSave(exper.RunInfo.SerialNo, refGain);
        }

        /// <summary>
        /// 将参考增益合并相应目录下已存在的增益
        /// </summary>
        /// <param name="serialNo">仪器ID</param>
        /// <param name="newRefGain">验证时的参考增益</param>
        private static void MergeThenSave(string serialNo, MeasuredReferenceGain newRefGain)
        {
            // 保存几个染料的参考增益到指定文件，如果文件中已经存在相应染料的参考增益则覆盖它
            ModelFile2Data<MeasuredReferenceGain> fileData = null;
            IModelFile2<MeasuredReferenceGain> refGainFile = AppHelper.ConfigFile.GetReferenceGainFile(serialNo);
            if (refGainFile.Exists())
            {
                try
                {
                    // A load failure is logged, and the new entries alone then overwrite the file.
                    fileData = refGainFile.Load();
                }
                catch (Exception ex)
                {// 如果文件中的信息为空或者错乱，则不合并，直接后面覆盖之前的
                    LogManager.GetCurrentClassLogger().Error(ex);
                }
            }

            StringProperties properties = null;
            MeasuredReferenceGain combinedRefGain = newRefGain;
            // Merging happens only when the stored SerialNo property equals this serial number;
            // otherwise the new entries replace the file contents.
            if (fileData != null && fileData.Properties.Get("SerialNo") == serialNo)
            {// 合并
                combinedRefGain = fileData.Model;
                foreach (DyeReferenceGain dyeGain in newRefGain)
                {
                    DyeReferenceGain existing = combinedRefGain.Where(x => x.DyeName == dyeGain.DyeName).FirstOrDefault();
                    if (existing != null)
                    {
                        // Removing before adding keeps one entry per dye, and the new entry goes
                        // to the end.
                        combinedRefGain.Remove(existing);
                    }
                    combinedRefGain.Add(dyeGain);
                }
                // The file's existing properties are kept when merging.
                properties = fileData.Properties;
            }
            else
            {// 如果属性未找到或者原有文件内容不对，则直接用最新的参考增益覆盖之前的参考增益
                properties = new StringProperties();
                properties["SerialNo"] = serialNo;
            }

            // The saved model holds the merged dyes, or only the new ones when no merge took
            // place.
            refGainFile.Save(combinedRefGain, properties);
        }
    }
}
