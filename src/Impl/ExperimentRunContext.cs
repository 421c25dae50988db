/*
 * Keeps the state of one run of an experiment on one instrument and turns the instrument's
 * per-second reports into progress, remaining-time estimates and a temperature log on the shared
 * Experiment object. The constructor resets the experiment's run data, copies the run program into
 * RunInfo.Program and expands it into run units and stage commands. SetRunState(Running) then
 * resets the second counters. After that, each report goes through SynchronizeRuntimeInfo, which
 * waits out cover heating, then calls UpdateRuntime to locate the current unit and estimate time
 * left, and always ends with UpdateTemp to log or merge a sample. SynchronizeUpperExper instead
 * copies another Experiment's state into this one, and CaliIntensities calibrates raw intensities
 * on demand.
 */
namespace PellaRa.LineGene.Services.Impl
{
    using PellaRa.LineGene.Algorithms;
    using PellaRa.LineGene.Algorithms.Commons;
    using PellaRa.LineGene.Commons;
    using PellaRa.LineGene.Commons.Log;
    using PellaRa.LineGene.Models;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// a context used to contain all data used when running an instance of experiment.
    /// </summary>
    /// <remarks>
    /// since there are more than one running instances of the experiment simultaneously, this object should NOT be singleton.
    /// </remarks>
    internal class ExperimentRunContext : IExperimentRunContext
    {
        /// <summary>
        /// Static, so one logger is shared by every run context.
        /// </summary>
        protected static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Expanded from RunInfo.Program; UpdateRuntime rebuilds it when a report carries a
        /// different cycle count, and all unit lookups and remaining-time sums read it.
        /// </summary>
        private IList<RunUnitInfo> _runUnits;     // the run units list
        private IList<RunStageCommand> _runStageCommands;

        /// <summary>
        /// Starts at 40, so the first report whose CycleCount differs from 40 rewrites that stage's
        /// CycleCount and re-expands _runUnits; a report of 45 gives the stage 45 cycles.
        /// </summary>
        private int _cycleCount = 40;

        private int _runSeconds;        // seconds runned excluding the cover temp control time.
        /// <summary>
        /// Also used as the Seconds key of each temperature sample, so samples logged during cover
        /// heating still get distinct times.
        /// </summary>
        private int _totalRunSeconds;  // seconds runned including the cover temp control time.

        /// <summary>
        /// The smallest remaining-run estimate reported so far, used to stop the countdown from
        /// rising; 0 means none yet, and it is reset on start and on re-expansion.
        /// </summary>
        private int _lastLeaveRunSeconds;
        /// <summary>
        /// Pending-unit count at the last full remaining-time sum; 0 means no sum is cached, which
        /// also happens when no units are pending.
        /// </summary>
        private int _lastLeaveUnits;
        /// <summary>
        /// Cached seconds of the pending units, not counting the current step's own leave seconds.
        /// </summary>
        private int _lastLeaveUnitSeconds;

        public ExperimentRunContext(Experiment exper, IInstrument instrument)
        {
            this.Experiment = exper;
            // The passed Experiment is changed in place, so its previous run data and results are
            // cleared before the new run begins.
            this.Experiment.ClearRunAndResult();
            this.Experiment.RunInfo.Program = exper.Run_Program.DeepClone();
            this.Instrument = instrument;
            this.Falt = InstrumentFaltType.None;

            // Units come from RunInfo.Program, the same program UpdateRuntime indexes and
            // rewrites, leaving Run_Program untouched.
            this._runUnits = RunUnitExtender.Extend(this.Experiment.RunInfo.Program);
            this._runStageCommands = RunStageCommand.GetRunStageCommands(Experiment);
        }

        public IEnumerable<RunStageCommand> RunStageCommands
        {
            get { return _runStageCommands; }
        }

        public Experiment Experiment { get; private set; }

        /// <summary>
        /// the runner inflecting on the experiment
        /// </summary>
        public IInstrument Instrument { get; private set; }

        public IExperimentRunController Controller { get; internal set; }

        /// <summary>
        /// the stop reason if it's stopped.
        /// </summary>
        public ExperimentStopReason StopReason { get; internal set; }

        /// <summary>
        /// the error information if it's faulty.
        /// </summary>
        public InstrumentFaltType Falt { get; internal set; }

        /// <summary>
        /// Derived from the experiment's state, so it follows SetRunState and any other writer of
        /// RunState.
        /// </summary>
        public bool IsRunning { get { return this.Experiment.RunState == RunStatus.Running; } }

        /// <summary>
        /// True while waiting for the heated cover; during that time reports do not advance
        /// _runSeconds or move program progress.
        /// </summary>
        public bool IsCoverTempControling { get; private set; }

        /// <summary>
        /// _runUnits is not rebuilt here and stays the expansion made from the constructor's copy
        /// of the program.
        /// </summary>
        internal void SetRunState(RunStatus runState)
        {
            this.Experiment.RunState = runState;
            if (runState == RunStatus.Running)
            {
                this.Experiment.RunInfo.SerialNo = this.Instrument.SerialNo;
                this.Experiment.RunInfo.StartTime = DateTime.Now;
                // RunInfo.Program is copied again from Run_Program, which discards any cycle-count
                // rewrite made before the start.
                this.Experiment.RunInfo.Program = this.Experiment.Run_Program.DeepClone();
                this.Experiment.Calibration.PassiveReferenceDyeName = this.Experiment.Experiment_Property.PassiveReferenceDyeName;

                this.IsCoverTempControling = this.Experiment.RunInfo.Program.IsCoverEnabled;
                // The cover wait is skipped when a target is already set and the cover is within 5
                // degrees; a cover at 102 for a program cover of 105 gives |102-105| = 3, so there
                // is no wait. A TargetTemp of 0 always keeps the wait.
                if (this.Experiment.RuntimeInfo.TargetTemp != 0 && Math.Abs(this.Experiment.RuntimeInfo.CoverTemp - this.Experiment.RunInfo.Program.CoverTemp) <= 5)
                {
                    this.IsCoverTempControling = false;
                }
                this._runSeconds = 0;
                this._totalRunSeconds = 0;
                this._lastLeaveRunSeconds = 0;
            }
            else
            {
                // Any state other than Running stamps the end time and ends a pending cover wait.
                this.Experiment.RunInfo.EndTime = DateTime.Now;
                this.IsCoverTempControling = false;
            }
        }

        /// <summary>
        /// Each call counts as one second. Thirty cover-wait reports followed by ten normal ones
        /// leave _totalRunSeconds at 40 and _runSeconds at 10. It returns null during the cover
        /// wait, otherwise the unit found by UpdateRuntime, which may also be null.
        /// </summary>
        public RunUnitInfo SynchronizeRuntimeInfo(RuntimeInfo runtimeInfo)
        {
            RunUnitInfo currentUnit = null;
            this._totalRunSeconds += 1;
            if (this.IsCoverTempControling)
            {
                // The report that ends the wait still counts as cover time: _runSeconds is not
                // advanced and null is returned.
                if (runtimeInfo.TargetTemp != 0 && Math.Abs(runtimeInfo.CoverTemp - this.Experiment.RunInfo.Program.CoverTemp) <= 5)
                {
                    this.IsCoverTempControling = false;
                }
                else
                {
                    // During the wait, only the cover and target fields reach the experiment;
                    // progress fields are left as they were.
                    this.Experiment.RuntimeInfo.CoverTemp = runtimeInfo.CoverTemp;
                    this.Experiment.RuntimeInfo.CoverState = runtimeInfo.CoverState;
                    this.Experiment.RuntimeInfo.TargetTemp = runtimeInfo.TargetTemp;
                }
            }
            else
            {
                this._runSeconds += 1;
                // overwrite the RunSeconds since we need care of cover temp control time.
                runtimeInfo.RunSeconds = this._runSeconds;
                currentUnit = this.UpdateRuntime(runtimeInfo);
            }
            // 更新当前运行温度
            this.UpdateTemp(runtimeInfo);
            return currentUnit;
        }

        private void SynchronizeUpperExperProperties(ExperimentProperty experimentProperty)
        {
            // The local experiment ID wins; the upper one is copied only when the local ID is
            // empty.
            if (string.IsNullOrEmpty(this.Experiment.Experiment_Property.ExperID))
            {
                this.Experiment.Experiment_Property.ExperID = experimentProperty.ExperID;
            }
        }

        /// <summary>
        /// Same cover-wait logic as SynchronizeRuntimeInfo, but the report is copied straight
        /// through UpdateFrom, with no unit lookup, no remaining-time estimate and no temperature
        /// logging.
        /// </summary>
        private void SynchronizeUpperRuntimeInfo(RuntimeInfo runtimeInfo)
        {
            this._totalRunSeconds += 1;
            if (this.IsCoverTempControling)
            {
                if (runtimeInfo.TargetTemp != 0 && Math.Abs(runtimeInfo.CoverTemp - this.Experiment.RunInfo.Program.CoverTemp) <= 5)
                {
                    this.IsCoverTempControling = false;
                }
                else
                {
                    this.Experiment.RuntimeInfo.CoverTemp = runtimeInfo.CoverTemp;
                    this.Experiment.RuntimeInfo.CoverState = runtimeInfo.CoverState;
                    this.Experiment.RuntimeInfo.TargetTemp = runtimeInfo.TargetTemp;
                }
            }
            else
            {
                this._runSeconds += 1;
                // overwrite the RunSeconds since we need care of cover temp control time.
                runtimeInfo.RunSeconds = this._runSeconds;
                this.Experiment.RuntimeInfo.UpdateFrom(runtimeInfo);
            }
        }

        private void SynchronizeUpperRunInfo(RunInfo runInfo)
        {
            this.Experiment.RunInfo.SerialNo = runInfo.SerialNo;
            this.Experiment.RunInfo.StartTime = runInfo.StartTime;
            this.Experiment.RunInfo.EndTime = runInfo.EndTime;
            this.Experiment.RunInfo.Message = runInfo.Message;
            // The program is replaced only when the upper run info carries one.
            if (runInfo.Program != null) this.Experiment.RunInfo.Program = runInfo.Program.DeepClone();
            int local = this.Experiment.RunInfo.Temps.Count;
            int upper = runInfo.Temps.Count;
            // Temperatures are synced by count: with 10 local and 13 upper samples, indexes 10 to
            // 12 are appended.
            if (local < upper)
            {
                for (int j = local; j < upper; j++)
                {
                    this.Experiment.RunInfo.Temps.Add(runInfo.Temps[j]);
                }
            }
            else
            {
                // With equal counts, only the last sample is overwritten, because the last sample
                // can change in place, as UpdateTemp does when it merges; when local has more
                // samples, nothing is copied.
                if (local == upper && upper > 0)
                {
                    this.Experiment.RunInfo.Temps[local - 1] = runInfo.Temps[upper - 1];
                }
            }
        }

        private void SynchronizeUpperFlrInfo(RawFlrDataCollection rawFlrDataCollection, int upperFlrIntensityVersion)
        {
            // The lock on RawData.SyncObj keeps other users of RawData from seeing it while
            // entries are appended and replaced.
            lock (this.Experiment.RawData.SyncObj)
            {
                // Nothing is copied unless the upper version differs; the new version is recorded
                // before copying starts.
                if (this.Experiment.RunFlrIntensityVersion != upperFlrIntensityVersion)
                {
                    // 如果版本改变，则检测是否需要追加和同步；
                    this.Experiment.RunFlrIntensityVersion = upperFlrIntensityVersion;
                    var localRawData = this.Experiment.RawData;
                    if (localRawData.Count < rawFlrDataCollection.Count)
                    {
                        for (int j = localRawData.Count; j < rawFlrDataCollection.Count; j++)
                        {
                            localRawData.Add(rawFlrDataCollection[j]);
                        }
                    }
                    // Upper entries are read with local indexes, so the upper collection is
                    // expected to be at least as long as the local one after appending.
                    for (int j = 0; j < localRawData.Count; j++)
                    {
                        // Only the last four entries are refreshed: with 20 entries, j runs from
                        // 16 to 19. Earlier entries keep whatever they already hold.
                        if (j > localRawData.Count - 5)   // 只用更新图像数据
                        {
                            localRawData[j].CycleIndex = rawFlrDataCollection[j].CycleIndex;

                            //15/03/11 - AllStepIntensities反正是原始数据，所以不用做滤波和割除处理
                            if (rawFlrDataCollection[j].AllStepIntensities != null)
                            {
                                localRawData[j].AllStepIntensities = rawFlrDataCollection[j].AllStepIntensities.DeepClone();
                            }

                            // 15/03/14 - 兼容旧代码，反正旧代码中传递过来的数据没有经过滤波;
                            if (rawFlrDataCollection[j].Intensities != null)
                            {
                                localRawData[j].Intensities = ArrayHelper.DeepClone(rawFlrDataCollection[j].Intensities);
                            }
                            // 15/03/14 - 兼容旧代码，反正旧代码中传递过来的数据没有经过滤波;
                            if (rawFlrDataCollection[j].RawIntensities != null)
                            {
                                localRawData[j].RawIntensities = ArrayHelper.DeepClone(rawFlrDataCollection[j].RawIntensities);
                            }

                            localRawData[j].StageIndex = rawFlrDataCollection[j].StageIndex;
                            localRawData[j].Temp = rawFlrDataCollection[j].Temp;
                        }
                    }
                }
            }
        }

        public void SynchronizeUpperExper(Experiment upperExper)
        {
            // Properties, runtime, run info and fluorescence are synced in that order, then gains.
            this.SynchronizeUpperExperProperties(upperExper.Experiment_Property);
            this.SynchronizeUpperRuntimeInfo(upperExper.RuntimeInfo);
            this.SynchronizeUpperRunInfo(upperExper.RunInfo);
            this.SynchronizeUpperFlrInfo(upperExper.RawData, upperExper.RunFlrIntensityVersion);

            // Gains are replaced only when ArrayHelper.AreEqual reports a difference.
            if (!ArrayHelper.AreEqual<byte>(this.Experiment.Calibration.Gain.Gains, upperExper.Calibration.Gain.Gains))
            {
                this.Experiment.Calibration.Gain.Gains = upperExper.Calibration.Gain.Gains;
            }
        }

        /// <summary>
        /// 对实验信息中的Intensities数据进行校准。
        /// 先检测最后一个通道是否为采样通道且有数，如果是则需要做分离矩阵的分离和增益因子的校准。
        /// </summary>
        public void CaliIntensities()
        {
            if (!this.Experiment.IsUseRawData)//如果原始数据有变动
            {
                //如果采样通道的数据不为0
                int lastSamplingChannelIndex = GetLastSamplingChannelIndex();

                // Calibration runs only when every value of the last sampling channel in the
                // newest raw record is above zero; otherwise CaliIntensities keeps its earlier
                // value.
                if (this.Experiment.RawData.Last().Intensities[lastSamplingChannelIndex].Min() > 0)
                {
                    var calibration = new CalibrationAlg();
                    this.Experiment.CaliIntensities = calibration.Calibrate(this.Experiment,
                        CalibrationDataType.RawIntensities);   // calibration and separation
                }
            }
        }

        /// <summary>
        /// Sampling channels are numbered from 1, so the last one minus 1 is its array index, and
        /// -1 means there are no sampling channels. For channels {1, 3} the index is 2, and on a
        /// two-channel instrument it is clamped to 1.
        /// </summary>
        private int GetLastSamplingChannelIndex()
        {
            int channelIndex = -1;
            byte[] samplingChannels = this.Experiment.GetSamplingChannels();
            if (samplingChannels.Length > 0)                       //如果有采样通道
                channelIndex = samplingChannels.Last() - 1;    //将采样通道数变为真实拿数据的数据
            // A channel count of 0 from the serial number falls back to the instrument's own
            // ChannelCount.
            byte channelCount = PcrInstrument.GetInstrumentChannelCount(Experiment.RunInfo.SerialNo);
            if (channelCount == 0)
            {
                channelCount = Convert.ToByte(this.Instrument.ChannelCount);
            }
            if (channelIndex >= channelCount)
            {
                channelIndex = channelCount - 1;
            }
            return channelIndex;
        }

        /// <summary>
        /// update the <see cref="RunInfo"/> based on <see cref="Experiment.RuntimeInfo"/>.
        /// </summary>
        private RunUnitInfo UpdateRuntime(RuntimeInfo runtimeInfo)
        {
            // 当前温度下的停靠时间
            var r = runtimeInfo;
            // RunStage and RunStep index the program directly, so they must be valid for
            // RunInfo.Program.
            var currentStage = this.Experiment.RunInfo.Program.Stages[r.RunStage];

            var currentStep = currentStage.Steps[r.RunStep];

            if (this._cycleCount != r.CycleCount)
            {
                this.Experiment.RunInfo.Program.Stages[r.RunStage].CycleCount = r.CycleCount;
                this._cycleCount = r.CycleCount;

                // Re-expanding invalidates the monotonic countdown, so _lastLeaveRunSeconds starts
                // over; _lastLeaveUnits is left as it is.
                this._runUnits = RunUnitExtender.Extend(this.Experiment.RunInfo.Program);
                this._lastLeaveRunSeconds = 0;
            }

            RunUnitInfo currentUnit = null;
            // update RunStepLeaveSeconds
            if (r.RunStage == 0 && r.RunStep == 0 && r.RunCycle == 0)    // always use first step.
            {
                currentUnit = this._runUnits.First();

                var deltaTmp = Math.Abs(r.RealTemp - currentUnit.TargetTemp);
                if (deltaTmp > 1)
                {
                    int userTimeOut = (int)Math.Round(currentUnit.HoldingSeconds + RunUnitExtender.Default.OverTempSeconds + deltaTmp / currentUnit.RampRate);
                    // 取最大（因为如果一开始就已达到目标温度，那么该计算到的结果必定偏小，导到出现下個阶段和温度的预计算时间倒数错误）
                    if (r.RunStepLeaveSeconds < userTimeOut)
                    {
                        r.RunStepLeaveSeconds = userTimeOut;
                    }
                }
            }

            int realRunCycle = r.RunCycle;
            // For dissociation steps, the reported cycle is not used. The unit is found by target
            // temperature (within 0.0001) among units from the previous step of this stage onward,
            // falling back to the first of them, and that unit supplies the cycle.
            if (currentStep.IsDissociation)
            {
                var fromUnits = this._runUnits.SkipWhile(x => (x.Stage < r.RunStage) || (x.Stage == r.RunStage && x.Step < r.RunStep - 1)).ToArray();
                currentUnit = fromUnits.FirstOrDefault(x => Math.Abs(x.TargetTemp - r.TargetTemp) < 0.0001);
                if (currentUnit == null)
                {
                    currentUnit = fromUnits.First();
                }
                realRunCycle = currentUnit.Cycle;
            }

            // The ramp correction skips the very first position, which is handled above, and
            // dissociation steps.
            if ((r.RunStage > 0 || r.RunStep > 0 || realRunCycle > 0))
            {
                #region 计算当前步骤剩余时间
                if (!currentStep.IsDissociation)
                {
                    currentUnit = this._runUnits.FirstOrDefault(x => x.Stage == r.RunStage && x.Step == r.RunStep && x.Cycle == realRunCycle);
                    if (currentUnit != null)
                    {
                        // 加上升温时间，只有升温时才会计算升温时间，降温的时间都是在3-5秒之间，不用理会。
                        if (currentUnit.StartTemp < currentUnit.TargetTemp && r.RealTemp < currentUnit.TargetTemp)
                        {
                            r.RunStepLeaveSeconds += (int)Math.Round(currentUnit.RampSeconds
                                - (r.RealTemp - currentUnit.StartTemp) / currentUnit.RampRate);
                        }
                        else if (currentUnit.StartTemp > currentUnit.TargetTemp && r.RealTemp > currentUnit.TargetTemp)
                        {
                            r.RunStepLeaveSeconds += (int)Math.Round(currentUnit.RampSeconds
                                - (currentUnit.StartTemp - r.RealTemp) / currentUnit.RampRate);
                        }
                    }
                    else
                    {
                        // currentUnit stays null here and is passed on as null to
                        // GetTotalRunSeconds and to the caller.
                        logger.Error("Cannot find current unit : runtime=" + r.ToString());
                    }
                }
                #endregion
            }

            if (currentStage.StageType == RunStageType.End)
            {
                // An End stage always reports zero seconds left.
                r.LeaveRunSeconds = 0;
            }
            else
            {
                #region 计算运行结束所需时间
                // 当前还未完成运行的阶段/步骤
                var leaveUnits = this._runUnits
                    .SkipWhile(x => (x.Stage < r.RunStage) || (x.Stage == r.RunStage && x.Cycle < realRunCycle) || (x.Stage == r.RunStage && x.Cycle == realRunCycle && x.Step <= r.RunStep))
                    .ToList();

                // no need to calculate total run seconds for each second.
                if (this._lastLeaveUnits == 0 || leaveUnits.Count != this._lastLeaveUnits)
                {
                    this._lastLeaveUnits = leaveUnits.Count;
                    // calculate exclude runstep leave seconds.
                    this._lastLeaveUnitSeconds = RunUnitExtender.GetTotalRunSeconds(leaveUnits,
                        this.Experiment.GetSamplingChannels().Length,
                        currentUnit,
                        this.Experiment.Run_Program.IsTubeMode);
                }
                // add run step leave seconds
                r.LeaveRunSeconds = this._lastLeaveUnitSeconds + r.RunStepLeaveSeconds;

                if (this._lastLeaveUnits != 0)
                {
                    // The countdown never rises. If the last reported value was 600 and the new
                    // estimate is 605, 600 is reported again; a lower estimate becomes the new
                    // reference.
                    if (this._lastLeaveRunSeconds > 0 && this._lastLeaveRunSeconds < r.LeaveRunSeconds)
                    {
                        logger.Debug("calculate leave run seconds({0}) < last leave run seconds({1}). ", r.LeaveRunSeconds, this._lastLeaveRunSeconds);
                        r.LeaveRunSeconds = this._lastLeaveRunSeconds;
                    }
                    else
                    {
                        this._lastLeaveRunSeconds = r.LeaveRunSeconds;
                    }
                }
                else
                {
                    // With no pending units, only the current step's leave seconds remain.
                    r.LeaveRunSeconds = r.RunStepLeaveSeconds;
                }
                #endregion
            }
            // A report target of 0 keeps the previous target temperature.
            if (r.TargetTemp == 0)
            {
                r.TargetTemp = this.Experiment.RuntimeInfo.TargetTemp;
            }
            // Only this call publishes the adjusted leave seconds and the target to
            // Experiment.RuntimeInfo.
            this.Experiment.RuntimeInfo.UpdateFrom(r);

            logger.Debug("Current:{0}/ RunTime:{1}/ LeaveRunSeconds:{2}/ LeaveRunStepSeconds:{3}/ RealRunCycle:{4}",
                (int)Math.Round(Environment.TickCount / 1000.0), this.Experiment.RuntimeInfo.RunSeconds, this.Experiment.RuntimeInfo.LeaveRunSeconds,
                this.Experiment.RuntimeInfo.RunStepLeaveSeconds, realRunCycle);

            return currentUnit;
        }

        /// <summary>
        /// 更新运行过程中的各温度
        /// </summary>
        /// <param name="runtimeInfo"></param>
        private void UpdateTemp(RuntimeInfo runtimeInfo)
        {
            // Temperatures are stored as shorts in tenths of a degree; the cast truncates, so
            // 95.34 becomes 953.
            var temp = new RunTemp()
            {
                Seconds = this._totalRunSeconds,
                CoverTemp = (short)(runtimeInfo.CoverTemp * 10),
                TargetTemp = (short)(runtimeInfo.TargetTemp * 10),
                RealTemp = (short)(runtimeInfo.RealTemp * 10)
            };
            // 合并温度
            var last = this.Experiment.RunInfo.Temps.LastOrDefault();
            if (last != null)
            {
                // A second sample for the same second overwrites the last one instead of adding an
                // entry.
                if (temp.Seconds == last.Seconds)
                {
                    last.CoverTemp = temp.CoverTemp;
                    last.RealTemp = temp.RealTemp;
                    last.TargetTemp = temp.TargetTemp;
                    temp = null;
                }
                else
                {
                    if (this.Experiment.RunInfo.Temps.Count > 1)
                    {
                        // A run of identical samples is kept as its first and last points: with
                        // equal samples at 10 and 11, a third equal one at 12 just moves the last
                        // Seconds to 12.
                        if (last.CoverTemp == temp.CoverTemp && last.TargetTemp == temp.TargetTemp && last.RealTemp == temp.RealTemp)
                        {
                            var prevTemp = this.Experiment.RunInfo.Temps[this.Experiment.RunInfo.Temps.Count - 2];
                            if (prevTemp.CoverTemp == temp.CoverTemp && prevTemp.TargetTemp == temp.TargetTemp && prevTemp.RealTemp == temp.RealTemp)
                            {
                                last.Seconds = temp.Seconds;
                                temp = null;
                            }
                        }
                    }
                }
            }
            if (temp != null)    // add the temp blend.
            {
                this.Experiment.RunInfo.Temps.Add(temp);
            }
        }
    }
}
