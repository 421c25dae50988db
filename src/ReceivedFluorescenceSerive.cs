/*
 * Turns each FluorescenceInfo, one channel's readings for one stage and cycle, into stored
 * intensities for the running experiment. Process scales the raw readings by PMT sensitivity on
 * older instruments and by a gear-dependent ratio. It runs the run algorithm, applies baseline and
 * well-difference calibration, and writes the result into RawData under that collection's lock.
 * For normal experiments it then fixes up the first entry and smooths recent cycles. The
 * IsReceivedCurrentCycleLastChannelIntensity flag goes false when a channel other than the last
 * sampled one arrives, and true again once that last channel is processed.
 * PatchLastCycleIntensities fills a missing last cycle by extrapolation.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Commons.Log;
using PellaRaInterface;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Services.Services.Models;


namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// ReceivedFluorescenceSerive, 荧光接收服务
    /// </summary>
    public class ReceivedFluorescenceSerive
    {
        private static ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared run context; Process changes its Experiment (gains, RawData, version counter) in
        /// place.
        /// </summary>
        private readonly IExperimentRunContext _context;
        /// <summary>
        /// Zero-based index of the last sampled channel; -1 means not yet computed, and it is
        /// computed on the next Process call.
        /// </summary>
        private int _lastSamplingChannelIndex;

        /// <summary>
        /// IsReceivedCurrentCycleLastChannelIntensity
        /// </summary>
        public bool IsReceivedCurrentCycleLastChannelIntensity { get; private set; }

        /// <summary>
        /// ReceivedFluorescenceSerive, 构造函数
        /// </summary>
        /// <param name="context">实验context</param>
        public ReceivedFluorescenceSerive(IExperimentRunContext context)
        {
            _context = context;
            // Starts true, so no cycle counts as incomplete before any data arrives.
            IsReceivedCurrentCycleLastChannelIntensity = true;
            _lastSamplingChannelIndex = -1;
        }

        /// <summary>
        /// InitializeLastSamplingChannelIndex
        /// </summary>
        private void InitializeLastSamplingChannelIndex()
        {
            _lastSamplingChannelIndex = -1;
            // Sampling channels are one-based and the last entry is used: channels {1, 2, 4} give
            // index 3. An empty list leaves -1.
            var channels = _context.Experiment.GetSamplingChannels();
            if (channels.Length > 0)
            {
                _lastSamplingChannelIndex = channels.Last() - 1;
            }

            byte channelCount = PcrInstrument.GetInstrumentChannelCount(_context.Experiment.RunInfo.SerialNo);

            // The index is clamped to the instrument's channel count: channel 6 on a 4-channel
            // serial gives 5, clamped to 3. An unknown digit gives count 0, which resets the index
            // to -1.
            if (_lastSamplingChannelIndex >= channelCount)
            {
                _lastSamplingChannelIndex = channelCount - 1;
            }
        }


        /// <summary>
        /// 处理
        /// </summary>
        /// <param name="info">info</param>
        public void Process(FluorescenceInfo info)
        {
            // While the index is -1 (no sampling channels, or count 0) it is recomputed on every
            // call.
            if (_lastSamplingChannelIndex < 0)
            {
                InitializeLastSamplingChannelIndex();
            }

            // Any channel other than the last sampled one marks the cycle incomplete until that
            // last channel is processed below.
            if (info.Channel != _lastSamplingChannelIndex)
            {
                IsReceivedCurrentCycleLastChannelIntensity = false;
            }

            // Receiving a reading ends auto-gain mode and stores the gain the instrument used for
            // this channel; CalibrateBaseline later reads that gain.
            _context.Experiment.RuntimeInfo.IsAutoGaining = false;
            _context.Experiment.Calibration.Gain.Gains[info.Channel] = info.Gain;

            double pmtRatio = 1.0;
            // Only instruments with a version below 4 divide by PMT sensitivity; newer ones use 1.
            if (AppConsts.InstrumentVersion < 4)
            {
                pmtRatio = GetPMTSensitivity(info.Channel);
            }

            RunChannelFlr flr = new RunChannelFlr()
            {
                Stage = info.Stage,
                Cycle = info.Cycle,
                Channel = info.Channel,
                Temp = info.Temp,
                ChannelTemp = info.ChannelTemp
            };
            // Flat array of RawFlrCount readings per well; well i's k-th reading is at
            // RawFlrCount*i + k.
            flr.Flrs = new double[AppConsts.RawFlrCount * _context.Experiment.GetWellCount()];

            for (int i = 0; i < _context.Experiment.GetWellCount(); i++)
            {
                for (int k = 0; k < AppConsts.RawFlrCount; k++)
                {
                    double ratio = 1;
                    // Proportion-measurement runs use ratio 1. Other runs load the per-channel
                    // multiples saved for this serial number.
                    if (ExperimentPurpose.IsProportionMeasurement(_context.Experiment))
                    {
                        ratio = 1;
                    }
                    else
                    {
                        FluorescentMultiple fluorescentMultiple = ProportionMeasureHelper.GetProportionConfig(ProportionMeasureHelper.GetProportionPath(_context.Experiment.RunInfo.SerialNo), info.Channel);
                        // Gears 4, 3 and 2 use their configured multiple when it is positive and
                        // otherwise fall back to info.k. Gear 1 falls back to 1, and any other
                        // gear value keeps ratio 1.
                        if (info.gears == 4)
                        {
                            if (fluorescentMultiple.P4 > 0)
                            {
                                ratio = fluorescentMultiple.P4;
                            }
                            else
                            {
                                ratio = info.k;
                            }
                        }
                        else if (info.gears == 3)
                        {
                            if (fluorescentMultiple.P3 > 0)
                            {
                                ratio = fluorescentMultiple.P3;
                            }
                            else
                            {
                                ratio = info.k;
                            }
                        }
                        else if (info.gears == 2)
                        {
                            if (fluorescentMultiple.P2 > 0)
                            {
                                ratio = fluorescentMultiple.P2;
                            }
                            else
                            {
                                ratio = info.k;
                            }
                        }
                        else if (info.gears == 1)
                        {
                            if (fluorescentMultiple.P1 > 0)
                            {
                                ratio = fluorescentMultiple.P1;
                            }
                            else
                            {
                                ratio = 1;
                            }
                        }

                    }
                    // Example: raw 2000, PMT ratio 0.8, gear ratio 1.5 gives 2000 / 0.8 * 1.5 =
                    // 3750.
                    flr.Flrs[AppConsts.RawFlrCount * i + k] = info.Flrs[i][k] / pmtRatio * ratio;
                }
            }

            //算法获得的是还未经过基值荧光校准的原始荧光值
            var intensities = AlgorithmManager.RunAlgorithm.Execute(flr);

            // Baseline calibration is skipped when the experiment is itself a baseline
            // measurement.
            if (!ExperimentPurpose.IsBaselineMeasurement(_context.Experiment))
            {
                CalibrateBaseline(intensities, info.Channel);
            }

            // Well-difference correction runs after the baseline step, on the same array, in
            // place.
            WellDiffAdjust(intensities, _context.Experiment.RunInfo.SerialNo);

            // Saved before the steps below, which read this cycle back from RawData.
            SaveIntensities(intensities, info);
            //NormalExperiment 都使用第一个平台数据
            if (ExperimentPurpose.IsNormalExperiment(_context.Experiment))
            {
                if (info.Cycle == 1)
                {
                    for (int wellIndex = 0; wellIndex < _context.Experiment.GetWellCount(); wellIndex++)
                    {
                        // Indexes 0 and 1 are list positions in RawData, so at least two entries
                        // must exist. Only this channel's Intensities are copied; RawIntensities
                        // is left as is.
                        _context.Experiment.RawData[0].Intensities[info.Channel][wellIndex] = _context.Experiment.RawData[1].Intensities[info.Channel][wellIndex];
                    }
                }
                // Smoothing starts at cycle 4; SmoothFitting also returns early while there are
                // fewer than five entries.
                if (info.Cycle >= 4)
                {
                    SmoothFitting(info.Channel);
                }
            }

            // Uses >=, so a channel above the clamped index also completes the cycle.
            if (info.Channel >= _lastSamplingChannelIndex)
            {
                IsReceivedCurrentCycleLastChannelIntensity = true;
            }
            // Incremented once for each reading fully processed.
            _context.Experiment.RunFlrIntensityVersion++;

        }

        /// <summary>
        /// SaveIntensities
        /// </summary>
        /// <param name="intensities">数据</param>
        /// <param name="info">info</param>
        private void SaveIntensities(double[] intensities, FluorescenceInfo info)
        {
            // The message, with the channel shown one-based, is built only when debug logging is
            // enabled.
            if (logger.IsDebugEnabled)
            {
                logger.Info("SaveIntensities channel={0},cycle={1},intensities={2},stage={3}",
                    info.Channel + 1, info.Cycle, string.Join(",", intensities.Select(x => IntensityHelper.Round(x).ToString())), info.Stage);
            }

            // The lookup, possible insert and writes happen while holding RawData.SyncObj, so
            // other code locking the same object sees each channel's row fully written.
            lock (_context.Experiment.RawData.SyncObj)
            {
                // One RawFlrData per stage and cycle pair; the first channel to arrive for a cycle
                // creates it.
                var flr = _context.Experiment.RawData.Where(x => x.StageIndex == info.Stage && x.CycleIndex == info.Cycle).FirstOrDefault();
                if (flr == null)
                {
                    flr = new RawFlrData()
                    {
                        StageIndex = info.Stage,
                        CycleIndex = info.Cycle,
                        Temp = info.Temp,
                    };
                    // All eight channel temperatures start at the entry's Temp; each channel
                    // overwrites its own slot below.
                    flr.ChannelTemp = new double[]{info.Temp, info.Temp, info.Temp, info.Temp,
                        info.Temp, info.Temp, info.Temp, info.Temp};
                    // Both matrices are indexed by channel, then by well.
                    flr.Intensities = ArrayHelper.Initalize<double>(AppConsts.ChannelCount, _context.Experiment.GetWellCount());
                    flr.RawIntensities = ArrayHelper.Initalize<double>(AppConsts.ChannelCount, _context.Experiment.GetWellCount());
                    _context.Experiment.RawData.Add(flr);
                }

                flr.ChannelTemp[info.Channel] = info.ChannelTemp;

                for (int i = 0; i < intensities.Length; i++)
                {
                    flr.Intensities[info.Channel][i] = IntensityHelper.Round(intensities[i]);
                    // RawIntensities gets the same rounded value. SmoothFitting later changes only
                    // Intensities, so RawIntensities keeps the unsmoothed value.
                    flr.RawIntensities[info.Channel][i] = flr.Intensities[info.Channel][i];
                }
            }
        }

        /// <summary>
        /// GetPMTSensitivity
        /// </summary>
        /// <param name="channelIndex">channelIndex</param>
        /// <returns>double</returns>
        private double GetPMTSensitivity(int channelIndex)
        {
            // Without PMT data the ratio is 1, as it is a divisor.
            double sens = 1;
            // Only the first PMT entry is read; the same value applies to every channel.
            if (_context.Instrument.PMT != null && _context.Instrument.PMT.Count > 0 && _context.Instrument.PMT[0] != null)
            {
                sens = _context.Instrument.PMT[0].Sensitivity;
                // Values outside 20 to 500 count as 100, so the ratio becomes 1. Example: 80 gives
                // 0.8, 600 gives 1.0.
                if (sens < 20 || sens > 500)
                {
                    sens = 100;
                }

                sens = sens / 100;
            }

            return sens;
        }

        /// <summary>
        /// CalibrateBaseline
        /// </summary>
        /// <param name="intensities">数据</param>
        /// <param name="channelIndex">通道号</param>
        private void CalibrateBaseline(double[] intensities, int channelIndex)
        {
            var caliBackground = _context.Experiment.Baseline;
            if (caliBackground == null)
            {
                // No baseline leaves the intensities unchanged.
                return;
            }

            // Uses the gain Process stored for this channel before calling here.
            CaliBackgroundHelper.CalibrateBaseline(intensities, caliBackground, channelIndex, _context.Experiment.Calibration.Gain.Gains[channelIndex]);
        }

        /// <summary>
        /// 进行Well孔间差校准
        /// </summary>
        /// <param name="intensities">数据</param>
        private void WellDiffAdjust(double[] intensities, string serialNo)
        {
            string filePath = AppHelper.Config.GetWellDiffAdjustFilePath(serialNo);
            // With no correction file for this serial number, the intensities are left unchanged.
            if (File.Exists(filePath))
            {
                var wellDiffCol = ModelFileHelper.CreateModelFile<WellDiffAdjustCollection>(filePath).Load();
                if (wellDiffCol != null)
                {

                    for (int i = 0; i < intensities.Length; i++)
                    {
                        // Per-well linear correction: 1000 * 1.02 + 5 = 1025. The collection is
                        // indexed by well, so it needs at least one entry per well.
                        intensities[i] = intensities[i] * wellDiffCol[i].Slop + wellDiffCol[i].Intercept;
                    }
                }
            }
        }

        /// <summary>
        /// 对平滑数据
        /// </summary>
        /// <param name="channelIndex">通道号</param>
        private void SmoothFitting(int channelIndex)
        {
            // Window size; windows of the last five and last six entries of a stage are smoothed.
            int SmoothAlgCount = 5;
            var rawFlrData = _context.Experiment.RawData;
            if (rawFlrData.Count < SmoothAlgCount)
            {
                return;
            }
            var lastRaw = rawFlrData.Last();
            // The stage of the newest RawData entry is used, which may differ from the stage of
            // the reading just saved.
            byte programStageIndex = lastRaw.StageIndex;
            var stageData = rawFlrData.Where(x => x.StageIndex == programStageIndex).ToArray();
            if (stageData.Length < SmoothAlgCount)
            {
                return;
            }

            // For each well, builds a series from the window, smooths it with PellaRaAlg and
            // writes it back rounded. When the window begins at the stage start (offset 1), slot 0
            // holds the mean of entries 1 onward and the real values shift by one: a 5-entry
            // window gives [mean(f1..f4), f0, f1, f2, f3, f4]. That slot is not written back. With
            // offset 0 the mean is overwritten by f0.
            Action<RawFlrData[], bool> actionSmoothFitting = (flrs, isStageStart) =>
            {
                int offset = isStageStart ? 1 : 0;
                for (int wellIndex = 0; wellIndex < _context.Experiment.GetWellCount(); wellIndex++)
                {
                    double[] intensities = new double[flrs.Length + offset];
                    for (int i = 1; i < flrs.Length; i++)
                    {
                        intensities[0] += flrs[i].Intensities[channelIndex][wellIndex];
                    }
                    // Windows have at least five entries here, so the divisor is at least 4.
                    intensities[0] = intensities[0] / (flrs.Length - 1);
                    for (int i = 0; i < flrs.Length; i++)
                    {
                        intensities[i + offset] = flrs[i].Intensities[channelIndex][wellIndex];
                    }
                    intensities = PellaRaAlg.RunSmoothAlg(intensities);
                    for (int i = 0; i < flrs.Length; i++)
                    {
                        flrs[i].Intensities[channelIndex][wellIndex] = IntensityHelper.Round(intensities[i + offset]);
                    }
                }
            };

            // Cool stages get one smoothing pass; other stages get two, the second re-smoothing
            // the first pass's output.
            bool isCoolData = _context.Experiment.RunInfo.Program.Stages[programStageIndex].StageType == RunStageType.Cool;
            for (int i = 0; i < (isCoolData ? 1 : 2); i++)
            {
                // Last five entries; flagged as the stage start only when the stage has exactly
                // five.
                if (stageData.Length == SmoothAlgCount)
                {
                    actionSmoothFitting(stageData.Skip(stageData.Length - SmoothAlgCount).ToArray(), true);
                }
                else
                {
                    actionSmoothFitting(stageData.Skip(stageData.Length - SmoothAlgCount).ToArray(), false);
                }

                // Last six entries; flagged as the stage start only when the stage has exactly
                // six. With exactly five, Skip gets -1, takes all five entries, and the start flag
                // is false.
                if (stageData.Length == SmoothAlgCount + 1)
                {
                    actionSmoothFitting(stageData.Skip(stageData.Length - SmoothAlgCount - 1).ToArray(), true);
                }
                else
                {
                    actionSmoothFitting(stageData.Skip(stageData.Length - SmoothAlgCount - 1).ToArray(), false);
                }
            }
        }

        /// <summary>
        /// 修补最后一个cycle的数据
        /// </summary>
        public void PatchLastCycleIntensities()
        {
            var rawFlrData = _context.Experiment.RawData;
            // At least five entries are required; only the last three are used.
            if (rawFlrData.Count < 5)
            {
                return;
            }
            // Plate channels are one-based and are turned into zero-based indexes.
            int[] channelIndexes = _context.Experiment.GetPlateUsedChannels().Select(x => x - 1).ToArray();
            int i = rawFlrData.Count - 1;
            foreach (var channelIndex in channelIndexes)
            {
                // A positive first well means this channel's last cycle arrived; it is skipped.
                if (rawFlrData[i].Intensities[channelIndex][0] > 0)
                {
                    continue;
                }
                for (int wellIndex = 0; wellIndex < _context.Experiment.GetWellCount(); wellIndex++)
                {
                    // The last step is extended by half: previous 100 and the one before 80 give
                    // 100 + (100 - 80) / 2 = 110. The same rule fills RawIntensities.
                    rawFlrData[i].Intensities[channelIndex][wellIndex] = rawFlrData[i - 1].Intensities[channelIndex][wellIndex] +
                        (rawFlrData[i - 1].Intensities[channelIndex][wellIndex] - rawFlrData[i - 2].Intensities[channelIndex][wellIndex]) / 2;
                    rawFlrData[i].RawIntensities[channelIndex][wellIndex] = rawFlrData[i - 1].RawIntensities[channelIndex][wellIndex] +
                        (rawFlrData[i - 1].RawIntensities[channelIndex][wellIndex] - rawFlrData[i - 2].RawIntensities[channelIndex][wellIndex]) / 2;
                }
            }
        }

    }
}
