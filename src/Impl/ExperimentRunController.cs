/*
 * Runs one experiment on the instrument and watches it until it ends. Run resets the per-run
 * fields, puts OnPacketReceived at the front of the instrument's packet handler list, and sends
 * the setup protocols through StartRun. It then polls in WaitRunEnd until a handler sets
 * _runCompleted or some code sets a stop reason. The packet handlers and the polling loop share
 * only these fields (_runCompleted, _receivedRuntimeCount, _unknownErrorCount,
 * _ingorReceivedFlrIntensity) and the context's StopReason. Stop never talks to the instrument
 * itself; it only raises a flag that the loop checks. The same class also sends a file to the
 * instrument in numbered 512-byte packets and syncs user lists through a login protocol.
 */
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Commons.IO;
using PellaRa.LineGene.Commons.Log;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace PellaRa.LineGene.Services.Impl
{
    /// <summary>
    /// Each call to Run resets the per-run fields at its start, so state from an earlier run on the
    /// same instance is not carried into the next one.
    /// </summary>
    class ExperimentRunController : IExperimentRunController
    {
        /// <summary>
        /// The constructor passes the same context to _flrProcessor, so fluorescence processing and
        /// run control read and write one shared experiment.
        /// </summary>
        private readonly ExperimentRunContext _context;

        /// <summary>
        /// Set by Stop and read by WaitRunEnd. The request takes effect only once the current
        /// cycle's last channel intensity has arrived.
        /// </summary>
        private bool _userRequestStop;
        /// <summary>
        /// Copied into the context's StopReason only at the moment WaitRunEnd accepts the user's
        /// stop request.
        /// </summary>
        private ExperimentStopReason _userStopReason;

        /// <summary>
        /// Set to true by HandleDryOrRunEnd on end state '0', or by HandleRuntimeInfo when an
        /// infinite unit already has results. WaitRunEnd turns it into
        /// ExperimentStopReason.Completed.
        /// </summary>
        private bool _runCompleted;
        /// <summary>
        /// Raised once for each runtime info packet. WaitRunEnd treats 30 seconds without a change
        /// as a lost connection.
        /// </summary>
        private int _receivedRuntimeCount;
        /// <summary>
        /// Counts exceptions that OnPacketReceived catches. A value above 10 ends the wait loop.
        /// </summary>
        private int _unknownErrorCount;
        /// <summary>
        /// Once a user stop is accepted, HandleFluorescence is skipped, so later detection packets
        /// no longer change the experiment data.
        /// </summary>
        private bool _ingorReceivedFlrIntensity;
        private ReceivedFluorescenceSerive _flrProcessor;

        /// <summary>
        /// Created on the first autosave of a run and then reused. Run clears it, so each run picks
        /// a fresh file named after its own start time.
        /// </summary>
        private IModelFile<Experiment> _autoSaveExperFile;

        public IExperimentRunContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// The cast fails with InvalidCastException if the context's instrument does not implement
        /// IInstrumentEx.
        /// </summary>
        IInstrumentEx InstEx
        {
            get { return (IInstrumentEx)Context.Instrument; }
        }

        protected ILogger logger = LogManager.GetCurrentClassLogger();

        public ExperimentRunController( ExperimentRunContext context )
        {
            _context = context;

            _flrProcessor = new ReceivedFluorescenceSerive(context);

        }

        /// <summary>
        /// Sends the start sequence, then blocks in WaitRunEnd, then post-processes. The stop
        /// reason decides both the message written into RunInfo and what ProcessAfterRunEnd saves.
        /// </summary>
        public void Run()
        {
            _autoSaveExperFile = null;

            _userRequestStop = false;

            _runCompleted = false;

            _receivedRuntimeCount = 0;

            _ingorReceivedFlrIntensity = false;

            _unknownErrorCount = 0;

            // WaitRunEnd loops only while the reason is Unknown. Any other value set by the catch
            // blocks below makes the loop end without waiting.
            _context.StopReason = ExperimentStopReason.Unknown;

            _context.SetRunState(RunStatus.Running);

            try
            {
                // The handler is attached before StartRun sends anything, so packets that arrive
                // during setup are already counted and processed.
                AddReceivedPacketHandler();

                WinSysHelper.DisableSystemSleep();

                Context.Experiment.RunFlrIntensityVersion = 0;

                try
                {
                    // If StartRun throws, only the stop reason records it. Execution still goes on
                    // to WaitRunEnd, which then sends a stop to the instrument and returns at
                    // once.
                    StartRun();
                }
                catch (CommunicationException ex)
                {
                    logger.Error(ex);

                    _context.StopReason = ExperimentStopReason.Communication;
                }
                catch (TimeoutException ex )
                {
                    logger.Error(ex);

                    _context.StopReason = ExperimentStopReason.Communication;
                }
                catch ( Exception ex )
                {
                    logger.Error(ex);

                    _context.StopReason = ExperimentStopReason.StartRunException;
                }

                logger.Info("Experiment start.");

                try
                {
                    WaitRunEnd();
                }
                catch (Exception ex)
                {
                    // The exception is logged and a stop is sent as a best effort. Errors from
                    // that stop are swallowed, so the method still reaches the message and
                    // post-processing steps.
                    logger.Error("Stop run because of exception:" + ex.ToString());
                    try
                    {
                        InstEx.CreateProtocol<StopRunProtocol>().Execute();
                    }
                    catch (Exception) { }
                }

                if (_context.StopReason != ExperimentStopReason.Completed)
                {
                    // The resource key is built from the enum name, for example
                    // "ExperimentStopReason.Communication".
                    _context.Experiment.RunInfo.Message = I18nHelper.GetMessage(
                        string.Format("ExperimentStopReason.{0}", _context.StopReason.ToString()));
                }


                // Detaching here keeps late packets from changing the experiment while
                // ProcessAfterRunEnd saves it.
                RemoveReceivedPacketHandler();

                ProcessAfterRunEnd();
            }
            finally
            {
                // Removal is repeated here so the handler is also detached when an earlier step
                // threw before reaching the first removal.
                RemoveReceivedPacketHandler();

                _context.SetRunState(RunStatus.Stopped);

                logger.Info("Experiment stop.(StopReason={0})", Context.StopReason);
            }
        }

        /// <summary>
        /// Order of steps: stop any run in progress, read PMT info, send light and gain settings,
        /// alarm, cover temperature, every stage command, then start the run. Any exception goes up
        /// to Run, which maps it to a stop reason.
        /// </summary>
        private void StartRun()
        {
            BuzzerAlarmSetting alarmSetting = BuzzerAlarmSettingHelper.ReadAlarmSetting();

            RunProgram program = Context.Experiment.RunInfo.Program;

            InstEx.CreateProtocol<StopRunProtocol>().Execute();

            Context.Instrument.ReadPMTInfo();

            SendLightProtocol protLight = InstEx.CreateProtocol<SendLightProtocol>();
            protLight.PlateType = InstEx.PlateType;
            protLight.GainSetting = Context.Experiment.GainSetting;
            protLight.Experiment = Context.Experiment;

            // Reference gain measurements run with fixed gain. All other runs ask for automatic
            // gain.
            if ( ExperimentPurpose.IsReferenceGainMeasurement(Context.Experiment) )
            {
                protLight.RealGainType = GainType.FIX;
            }
            else
            {
                protLight.RealGainType = GainType.AUTO;

                // When auto gain is allowed but the calibration holds fixed gains, every
                // calibration gain value is overwritten with AppConsts.DefaultGain before the
                // light protocol is sent.
                if (ExperimentEditHelpers.ExperimentEditor.CanUseAutoGain(Context.Experiment)
                    && Context.Experiment.Calibration.Gain.GainType == GainType.FIX )
                {
                    for ( int i = 0; i < Context.Experiment.Calibration.Gain.Gains.Length; i++ )
                    {
                        Context.Experiment.Calibration.Gain.Gains[i] = AppConsts.DefaultGain;
                    }

                   
                }
            }

            protLight.Execute();

            SetAlarmModeProtocol protAlarm = InstEx.CreateProtocol<SetAlarmModeProtocol>();
            protAlarm.IsAlarmEnabled = alarmSetting.IsAlarmEnabled;
            protAlarm.AlarmSeconds = (byte)alarmSetting.AlarmSeconds;
            protAlarm.Execute();

            SetCoverTempOrTubeVolumeProtocol protCoverTemp = InstEx.CreateProtocol<SetCoverTempOrTubeVolumeProtocol>();
            protCoverTemp.IsCoverEnabled = program.IsCoverEnabled;
            protCoverTemp.CoverTemp = program.CoverTemp;
            protCoverTemp.TubeVolume = program.TubeVolume;
            protCoverTemp.RunMode = program.RunMode;
            protCoverTemp.Execute();

            SendRunStageProtocol protStage = InstEx.CreateProtocol<SendRunStageProtocol>();
            RunStageCommand preStage = null;
            // Stage commands are sent one by one, in the context's order, through the same
            // protocol object.
            foreach (RunStageCommand command in _context.RunStageCommands)
            {
                if (command.RunMode == RunMode.Dissociation)
                {
                    // A dissociation stage gets the previous stage's last target temperature in
                    // tenths of a degree, so 95.0 becomes 950. This requires that some stage
                    // command comes before it.
                    protStage.preTemp = (short)(preStage.Steps.Last().TargetTemp * 10);
                }

                protStage.RunStage = command;
                protStage.IsFastMode = program.IsFastControl;
                protStage.Execute();

                preStage = command;
            }

            StartRunProtocol protStart = InstEx.CreateProtocol<StartRunProtocol>();
            protStart.IsTubeMode = program.IsTubeMode;
            protStart.Execute();

            // Run minutes are read only after the start protocol has succeeded.
            Context.Instrument.ReadRunMinutes();
        }

        /// <summary>
        /// Polls every 100 ms. The loop ends when the run completes, when a packet handler sets a
        /// stop reason, when an accepted user stop arrives, or on one of the three checks below:
        /// disconnection, 30 seconds without runtime packets, or more than 10 handler errors.
        /// </summary>
        private void WaitRunEnd()
        {
            int pingTickCount = Environment.TickCount;

            long preReceivedRntimeCount = _receivedRuntimeCount;
            int receivedRuntimeCountUnchangedMillisecond = 0;

            while (!_runCompleted && Context.StopReason == ExperimentStopReason.Unknown)
            {
                // The user stop waits for the last channel of the current cycle, so the stored
                // data ends on a complete cycle.
                if (_userRequestStop && _flrProcessor.IsReceivedCurrentCycleLastChannelIntensity )
                {
                    logger.Debug("User stop experiment.last channel intensity is received.");

                    _ingorReceivedFlrIntensity = true;
                    _context.StopReason = _userStopReason;
                    break;
                }
                 
                // Returning here skips both the stop protocol and the completion check, since
                // nothing can be sent to a disconnected instrument.
                if (!Context.Instrument.IsConnected)
                {
                    _context.StopReason = ExperimentStopReason.Communication;
                    return;
                }

                Thread.Sleep(100);

                //检查是否接收到正常的信息.
                if (preReceivedRntimeCount != _receivedRuntimeCount)
                {
                    preReceivedRntimeCount = _receivedRuntimeCount;
                    receivedRuntimeCountUnchangedMillisecond = 0;
                }
                else
                {
                    // Each poll without a new runtime packet adds 100 ms. After 301 such polls the
                    // total passes 30000 and the run is stopped.
                    receivedRuntimeCountUnchangedMillisecond += 100;
                }

                if (receivedRuntimeCountUnchangedMillisecond > 30000)
                {
                    logger.Error("Stop run because of disconnect from instrument.");
                    _context.StopReason = ExperimentStopReason.Communication;
                    break;
                }

                if (_unknownErrorCount > 10)
                {
                    logger.Error("Stop run because of too many unhandled exception.");

                    // Unknown is the very value the loop condition requires, so only the break
                    // ends the loop here.
                    _context.StopReason = ExperimentStopReason.Unknown;
                    break;
                }

                // About every 30 seconds the experiment is written to the autosave file. A failed
                // save is only logged, and the timer still restarts.
                if (pingTickCount + 30000 < Environment.TickCount) //非正常退出时自动保存实验到临时文件.
                {
                    try
                    {
                        AutoSaveExperiment(Context.Experiment);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("AutoSaveExperiment Error:" + ex.ToString());
                    }
                    pingTickCount = Environment.TickCount;
                }
            }

            // For any ending other than completion, while still connected, the instrument is told
            // to stop its run.
            if (!_runCompleted && Context.Instrument.IsConnected)
            {
                try
                {
                    InstEx.CreateProtocol<StopRunProtocol>().Execute();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }

            // Completion wins over any reason set earlier, because a handler may set _runCompleted
            // in the same poll that another reason was set.
            if (_runCompleted)
            {
                _context.StopReason = ExperimentStopReason.Completed;
            }
        }

        private void AddReceivedPacketHandler()
        {
            // Inserting at index 0 puts this controller ahead of every handler already in the
            // list.
            InstEx.PacketHandlers.Insert(0,
                new Action<HandlePacketContext>(OnPacketReceived));
        }

        private void RemoveReceivedPacketHandler()
        {
            // Delegates compare equal by target and method, so this new delegate matches and
            // removes the one added in AddReceivedPacketHandler.
            InstEx.PacketHandlers.Remove(
                new Action<HandlePacketContext>(OnPacketReceived));
        }

        /// <summary>
        /// Only records the request; WaitRunEnd decides when to act on it. With isWaitUntilStop it
        /// blocks, checking every 10 ms, until Context.IsRunning turns false.
        /// </summary>
        public void Stop( ExperimentStopReason reason , bool isWaitUntilStop = true )
        {
            logger.Debug("User request stop experiment.");

            _userStopReason = reason;
            _userRequestStop = true;

            if (isWaitUntilStop)
            {
                while (Context.IsRunning)
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Ignored when no run is in progress. MinusCycle uses the same protocol with IsPlusCycle
        /// false.
        /// </summary>
        public void PlusCycle()
        {
            if (!Context.IsRunning)
            {
                return;
            }

            PlusAndMinusCycleProtocol protocol = InstEx.CreateProtocol<PlusAndMinusCycleProtocol>();
            protocol.IsPlusCycle = true;
            protocol.Execute();
        }

        public void MinusCycle()
        {
            if (!Context.IsRunning)
            {
                return;
            }

            PlusAndMinusCycleProtocol protocol = InstEx.CreateProtocol<PlusAndMinusCycleProtocol>();
            protocol.IsPlusCycle = false;
            protocol.Execute();
        }

        /// <summary>
        /// Ignored when no run is in progress.
        /// </summary>
        public void SkipCurrentRunStage()
        {
            if (!Context.IsRunning)
            {
                return;
            }

            // RunStage has already been mapped to program stage indexes by HandleRuntimeInfo. With
            // 3 stages, index 2 is the last one, and skipping it ends the run as a user stop that
            // waits until stopped.
            if (Context.Experiment.RuntimeInfo.RunStage == Context.Experiment.RunInfo.Program.Stages.Count - 1)
            {
                Stop(ExperimentStopReason.UserStop, true);

                return;
            }

            InstEx.CreateProtocol<SkipCurrentRunStageProtocol>().Execute();
        }

        public void SendRemTime()
        {
            if (!Context.IsRunning)
            {
                return;
            }

            SetRemainingTimeProtocol prot = InstEx.CreateProtocol<SetRemainingTimeProtocol>();

            // Sends the remaining seconds held in the experiment's runtime info.
            prot.remainingTime = Context.Experiment.RuntimeInfo.LeaveRunSeconds;

            prot.Execute();
        }

        #region Receivd packet procedure.

        /// <summary>
        /// Tries the handlers in a fixed order and stops at the first one that marks the packet
        /// handled. Exceptions are counted rather than rethrown, so one bad packet does not stop
        /// later packets from being processed.
        /// </summary>
        void OnPacketReceived(HandlePacketContext pc)
        {
            try
            {
                if (HandleRuntimeInfo(pc))
                {
                    return;
                }

                // While a user stop is in effect, detection packets skip this step and fall
                // through to the remaining handlers, which check other command codes.
                if (!_ingorReceivedFlrIntensity && HandleFluorescence(pc))
                {
                    return;
                }

                if (HandleDryOrRunEnd(pc))
                {
                    return;
                }

                // Tried last. Its return value is not needed because nothing follows it.
                HandleInstrumentFalt(pc);
            }
            catch (Exception e)
            {
                _unknownErrorCount++;

                logger.Error(e);
            }
        }

        /// <summary>
        /// Packets with this command code carry an instrument fault. Every fault is stored on the
        /// context, but only fatal ones set a stop reason, which WaitRunEnd sees on its next check.
        /// </summary>
        private bool HandleInstrumentFalt(HandlePacketContext pc)
        {
            if (pc.Packet.Command == (char)ProtocolTypes.AdjustXRethodOrigin)
            {
                InstrumentFaltType falt = PacketParser.ParseInstrumentFalt( pc.Packet);

                pc.Handled = true;

                _context.Falt = falt;

                if ( InstrumentFaltHelper.IsFatal( falt ) )
                {
                    _context.StopReason = ExperimentStopReason.InstrumentFalt;

                    logger.Error( I18nHelper.GetMessage("ConfirmAbortToRunA", I18nHelper.GetEnumText( falt ) ));
                }
            }

            return pc.Handled;
        }

        /// <summary>
        /// A control packet whose end state is '0' marks the run complete. Other end states are
        /// left unhandled.
        /// </summary>
        private bool HandleDryOrRunEnd(HandlePacketContext pc)
        {
            if (pc.Packet.Command == (char)ProtocolTypes.Controll)
            {
                char endState = PacketParser.ParseDryOrRunEnd(pc.Packet);
                if (endState == '0')
                {
                    pc.Handled = true;
                    _runCompleted = true;
                }
            }

            return pc.Handled;
        }

        /// <summary>
        /// Runtime packets use the instrument's stage and step numbering. These are mapped to
        /// program indexes before the context is updated, and every handled packet feeds the
        /// heartbeat count.
        /// </summary>
        private bool HandleRuntimeInfo(HandlePacketContext pc)
        {
            if (pc.Packet.Command == (char)ProtocolTypes.ParamsSetting)
            {
                RuntimeInfo runtimeInfo = PacketParser.ParseRuntimeInfo(pc.Packet, InstEx.InstFeature);
                // The sensor is always set to Sample, whatever the packet held.
                runtimeInfo.RealTempSensor = TempSensor.Sample;

                if (logger.IsDebugEnabled)
                {
                    logger.Debug("HandleRuntimeInfo runtime=" + runtimeInfo.ToString());
                }

                byte stepIndex = (byte)runtimeInfo.RunStep;
                byte stageIndex = (byte)runtimeInfo.RunStage;

                RunStageCommand.ConvertStageAndStepIndex(_context.RunStageCommands, ref stageIndex, ref stepIndex);

                

                runtimeInfo.RunStage = stageIndex;
                runtimeInfo.RunStep = stepIndex;

                RunUnitInfo currentUnit = _context.SynchronizeRuntimeInfo(runtimeInfo);

                pc.Handled = true;

                _receivedRuntimeCount++;

                // An infinite unit never ends by itself. Once the experiment has results there,
                // the run is treated as complete.
                if (currentUnit != null && currentUnit.IsInfinite && _context.Experiment.HasResult())
                {
                    _runCompleted = true;
                }
            }

            return pc.Handled;
        }

        /// <summary>
        /// Maps the instrument's stage index to the program's stage index. For quantification
        /// stages the cycle number is worked out from the raw data already stored, not taken from
        /// the packet.
        /// </summary>
        private bool HandleFluorescence(HandlePacketContext pc)
        {
            if (pc.Packet.Command == (char)ProtocolTypes.Detection)
            {
                FluorescenceInfo info = PacketParser.ParseFluorescence(pc.Packet, InstEx.InstFeature);
                byte beginStepIndex = 0;

                byte stageIndex = info.Stage;

                RunStageCommand.ConvertStageAndStepIndex(_context.RunStageCommands, ref stageIndex, ref beginStepIndex);

                info.Stage = stageIndex;
                info.Step = beginStepIndex;

                //扩增阶段可能存在两个相同温度的循环跨时段的情况。
                RunStage stage = Context.Experiment.RunInfo.Program.Stages[stageIndex];

                if (stage.StageType == RunStageType.Quantification)
                {
                    // Scans all raw data for the last entry of this stage. Later packets of the
                    // same cycle, such as other channels, find that entry.
                    RawFlrData lastData = Context.Experiment.RawData.Where(x => x.StageIndex == stageIndex).LastOrDefault();

                    if (lastData != null)
                    {
                        logger.Debug("lastData.CycleIndex="+ lastData.CycleIndex  + "lastData.Temp=="+ lastData.Temp + "info.Temp"+ info.Temp);
                    }

                    if (lastData != null)
                    {

                        // Example: if the last stored point is cycle 4 at 60 degrees, a packet at
                        // 60 keeps cycle 4, while a packet at 72 becomes cycle 5.
                        info.Cycle = lastData.CycleIndex ;

                        if (lastData.Temp != info.Temp)
                        {
                            info.Cycle++;
                        }
                    }
                }

                // Indexes are logged 1-based.
                logger.Debug("received fluorescence.stage={0},cycle={1},channel={2}",
                    info.Stage + 1, info.Cycle + 1, info.Channel + 1);

                // Channels at or above the valid channel count are dropped, but the packet is
                // still marked handled.
                if (info.Channel < Context.Experiment.GetValidChannelCount() )
                {
                    _flrProcessor.Process(info);
                }

                pc.Handled = true;
            }

            return pc.Handled;
        }

        /// <summary>
        /// Restores the sleep state first. On completion, the experiment's purpose decides what is
        /// saved, and only the first matching purpose is used.
        /// </summary>
        private void ProcessAfterRunEnd()
        {
            WinSysHelper.RestoreSystemSleepState();

            if (_context.StopReason == ExperimentStopReason.Completed)
            {
                if (ExperimentPurpose.IsBaselineMeasurement(_context.Experiment))
                {
                    CaliBackgroundHelper.Save(_context.Experiment, _context.Experiment.GainSetting);
                }
                else if (ExperimentPurpose.IsCrosstalkCorrectionParameterMeasurement(_context.Experiment))
                {
                    CaliCrosstalkHelper.Save(_context.Experiment, _context.Experiment.GainSetting);
                }
                else if (ExperimentPurpose.IsCrosstalkGainParameterMeasurement(_context.Experiment))
                {
                    CaliCrosstalkHelper.Save(_context.Experiment, _context.Experiment.GainSetting);
                }
                else if (ExperimentPurpose.IsReferenceGainMeasurement(_context.Experiment))
                {
                    ReferenceGainHelper.Save(_context.Experiment);
                }
                else if (ExperimentPurpose.IsProportionMeasurement(_context.Experiment))
                {
                    ProportionMeasureHelper.Save(_context.Experiment);
                }
                else if (!ExperimentPurpose.IsWellCalMeasurement(_context.Experiment))
                {
                    // Ordinary experiments (not well calibration) get the current report and melt
                    // settings copied in. A failure there is only logged as a warning.
                    Experiment exp = _context.Experiment;

                    //虽然实验下机后会保存新设置,因为设置在实验中会发生变化。
                    //但是这个并不是实验创建时设置，需要保存。在实验重做时，使用实验数据中的数据进行显示
                    //    而实验中的不是用户的原始配置。
                    //但设置变化有如下体现：
                    //    设置文件没有变化，但读取可能不完全一直。例如模板支持新的字段，实验时没有设置，而实时是默认值。
                    try
                    {
                        exp.Report.Setting = ReportConfigHelper.LoadSetting(ReportType.Absolute, true);
                        exp.Report.MeltSetting = ReportConfigHelper.LoadSetting(ReportType.Melt, true);
                    }
                    catch (Exception ex)
                    {
                        logger.Warn("Failed to set setting of report, error:" + ex.Message);
                    }
                }
            }
            else if (!_flrProcessor.IsReceivedCurrentCycleLastChannelIntensity)
            {
                // A run that did not complete and missed the last channel of its final cycle has
                // that cycle's intensities patched. A user stop accepted by WaitRunEnd already had
                // that channel, so it is not patched.
                _flrProcessor.PatchLastCycleIntensities();
            }
        }
        #endregion

        #region UpdateFirmware
        /// <summary>
        /// The file object is created once per run and reused by later calls. Its path is the
        /// autosave directory plus the start time in yyyyMMddHHmmss form plus the localized
        /// experiment file extension.
        /// </summary>
        private void AutoSaveExperiment( Experiment exper )
        {
            logger.Debug("AutoSaveExperiment");

            if (_autoSaveExperFile == null)
            {
                string dir = AppHelper.Config.GetAutoSaveDir();

                dir = Path.Combine(dir, exper.RunInfo.StartTime.ToString("yyyyMMddHHmmss") + I18nHelper.GetMessage("PcrFileExt.Experiment"));

                _autoSaveExperFile = ExperimentFileHelper.GetFile(dir);
            }

            _autoSaveExperFile.Save(exper);
        }

        /// <summary>
        /// 发送固件数据
        /// </summary>
        /// <param name="path">本地文件路径</param>
        public void SendExperiment(string path)
        {
            // Asks the instrument to accept the file, then sends it in numbered packets, then
            // verifies an XOR checksum. Every failure surfaces as an ApplicationException with the
            // same localized message.
            int fileLength = 0;
            int count = 0;
            int totalLength = 0;

            SendExperimentProtocol prot = InstEx.CreateProtocol<SendExperimentProtocol>();
            SendExperimentVerifyProtocol protVerify = InstEx.CreateProtocol<SendExperimentVerifyProtocol>();

            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    try
                    {
                        fileLength = (int)fs.Length;
                        bool isContinue = false;

                        // Sends the request with the big-endian file length up to 5 times, waiting
                        // 1 second between tries, until the callback result is 1.
                        while (count < 5)
                        {
                            SendExperimentRequestProtocol protRequest = InstEx.CreateProtocol<SendExperimentRequestProtocol>();

                            protRequest.fileLenth = intToBytes(fileLength);

                            protRequest.Execute();

                            if (protRequest.callbackResult == 1)
                            {
                                isContinue = true;
                                break;
                            }
                            count++;
                            Thread.Sleep(1000);
                        }
                        if(isContinue)
                        {
                            byte lrcSum = 0;

                            int current = 0;
                            int packNo = 1;

                            byte[] packBuffer = new byte[512];

                            // Example: a 1300-byte file gives 2 full packets of 512 and a last
                            // packet of 276. When the length is a multiple of 512, the loop ends
                            // at fileLength and no empty last packet is sent.
                            int fullPackCount = fileLength / 512;
                            int lastPackBufferLen = fileLength % 512;
                            byte[] tempLastPackBuffer = new byte[lastPackBufferLen];

                            try
                            {
                                while (totalLength < fileLength)
                                {
                                    if (fullPackCount >= packNo)
                                    {
                                        //数据缓冲区循环发送512个数据
                                        byte currentData = br.ReadByte();

                                        packBuffer[current] = currentData;

                                        current++;
                                        // The checksum XORs every byte of the file. An empty file
                                        // sends no packets and verifies a sum of 0.
                                        lrcSum ^= currentData;

                                        if (current == 512)
                                        {
                                            prot.packetNo = intToBytes(packNo);

                                            prot.fileContent = packBuffer;

                                            prot.fileLenth = intToBytes(512);

                                            prot.Execute();

                                            Console.WriteLine("包序号:" + packNo.ToString() + "内容：" + string.Join(",", packBuffer));

                                            // The instrument echoes the packet number. SwapInt32
                                            // reverses the byte order that BitConverter gives, so
                                            // the echo can be compared with packNo.
                                            if (SwapInt32(BitConverter.ToInt32(prot.packetNoCallBack, 0)) != packNo)
                                            {
                                                //数据帧错误
                                                throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                                            }
                                            else
                                            {
                                                //数据帧完成
                                                packNo++;
                                                //数据缓存区完成清零,重新开始一个数据帧发送
                                                current = 0;
                                                packBuffer = new byte[512];
                                            }


                                        }

                                        totalLength++;


                                    }
                                    else if (fullPackCount + 1 == packNo)
                                    {
                                        byte currentData = br.ReadByte();

                                        tempLastPackBuffer[current] = currentData;

                                        current++;
                                        lrcSum ^= currentData;

                                        if (current == lastPackBufferLen)
                                        {
                                            prot.packetNo = intToBytes(packNo);

                                            prot.fileContent = tempLastPackBuffer;

                                            prot.fileLenth = intToBytes(lastPackBufferLen);

                                            prot.Execute();

                                            Console.WriteLine("最后一次包序号:" + packNo.ToString() + "内容：" + string.Join(",", tempLastPackBuffer));

                                            if (SwapInt32(BitConverter.ToInt32(prot.packetNoCallBack, 0)) != packNo)
                                            {
                                                //数据帧错误
                                                throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                                            }
                                            else
                                            {
                                                //数据帧完成
                                                packNo++;
                                                //数据缓存区完成清零,重新开始一个数据帧发送
                                                current = 0;
                                                tempLastPackBuffer = new byte[lastPackBufferLen];
                                            }


                                        }

                                        totalLength++;
                                    }

                                }
                            }
                            catch(EndOfStreamException)
                            {
                                if (current != 1)
                                {
                                    prot.packetNo = intToBytes(packNo);

                                    prot.fileContent = packBuffer;

                                    prot.Execute();

                                    if (SwapInt32(BitConverter.ToInt32(prot.packetNoCallBack, 0)) != packNo)
                                    {
                                        //数据帧错误
                                        throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                                    }
                                }
                            }
                            catch(Exception)
                            {
                                throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                            }
                            

                            //计算校验和
                            protVerify.sum = lrcSum;
                            // The instrument's returned sum must equal the locally computed XOR.
                            protVerify.Execute();

                            if (protVerify.sumCallback != protVerify.sum)
                            {
                                //数据帧错误
                                throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                            }


                        }
                        else
                        {
                            throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));
                        }


                    }
                    catch(Exception)
                    {

                        // Also rewraps the ApplicationExceptions thrown above, so callers see only
                        // this one message.
                        throw new ApplicationException(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"));

                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 登录用户
        /// </summary>
        public UpperLoginResult LoginUser()
        {
            // Sends the logged-in user, a version flag, a plate type code and the non-root users.
            // It then adds any users returned by the instrument that are not known locally, and
            // returns the instrument's login result.
            LoginProtocol prot = InstEx.CreateProtocol<LoginProtocol>();

            //获取权限列表用户
            List<AppUser> allusers = UserManager.Instance.QueryUser(null).Where(x => x.UserType != (int)UserType.RootUser).ToList();
            AppUser loginUser = UserManager.Instance.LoginUser;

            //发送当前登录用户名称和权限列表数量
            prot.LoginUserName = loginUser.UserName;
            prot.allUsers = allusers;

            // Any non-empty value of the isProfessionalVersion property counts as professional.
            if(!string.IsNullOrEmpty(Context.Experiment.Experiment_Property.Properties.Get("isProfessionalVersion")))
            {
                prot.IsProfessionalVersion = 0x01;
            }
            else
            {
                prot.IsProfessionalVersion = 0x00;
            }


            // Plate codes are 96 to 1, 48 to 2, 16 to 3 and 01 to 4. Other plate types leave
            // PlateType unassigned.
            if (Context.Experiment.Plate.PlateType.AreEqual(PlateType.Pt96))
            {
                prot.PlateType = 0x01;
            }
            else if (Context.Experiment.Plate.PlateType.AreEqual(PlateType.Pt48))
            {
                prot.PlateType = 0x02;
            }
            else if (Context.Experiment.Plate.PlateType.AreEqual(PlateType.Pt16))
            {
                prot.PlateType = 0x03;
            }
            else if(Context.Experiment.Plate.PlateType.AreEqual(PlateType.Pt01))
            {
                prot.PlateType = 0x04;
            }

            logger.Info(string.Format("请求仪器登录: User = {0} IsProfessionalVersion = {1} PlateType = {2}", loginUser.UserName, prot.IsProfessionalVersion, prot.PlateType));

            //上层记录中，用户权限是字符串，下层兼容，所以做这样的转换
            foreach (var item in allusers)
            {
                // Parses the stored permission name into the enum and keeps it as a number string.
                // A parse failure here is outside the try and goes to the caller.
                var permissionNumber = (int)(long)(PermissionItems)Enum.Parse(typeof(PermissionItems), item.Permission);
                item.Permission = permissionNumber.ToString();
            }

            // Only the exchange and the user sync are covered: any exception in them is logged and
            // turned into ComFail.
            try
            {
                prot.Execute();

                List<AppUser> syncedUsers = prot.syncUserList;

                Console.WriteLine("--" + syncedUsers.Count.ToString());

                foreach (AppUser item in syncedUsers)
                {
                    //下位机用户权限未全选时会附带-2147483648的值，也需要抹去，否则取消-1时会报异常
                    var permission = PermissionItems.None;
                    // Rebuilds the permission from only the bits that match defined enum values.
                    foreach (PermissionItems permissionitem in Enum.GetValues(typeof(PermissionItems)))
                    {
                        if ((Convert.ToInt32(item.Permission) &((int)permissionitem)) == ((int)permissionitem))
                        {
                            permission |= permissionitem;
                        }
                    }
                    permission -= 1;

                    // Converted back into the enum's string form, mirroring the parse done before
                    // sending.
                    item.Permission = permission.ToString();

                    // Users already present by name are left unchanged.
                    if (!UserManager.Instance.IsExistUserName(item.UserName))
                        UserManager.Instance.AddUserR(item);

                }

                return (UpperLoginResult)prot.LoginResult;

            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return UpperLoginResult.ComFail;

            }

        }

        /// <summary>
        /// Big-endian encoding, for example 1300 becomes 00 00 05 14.
        /// </summary>
        public byte[] intToBytes(int value)
        {
            byte[] src = new byte[4];
            src[0] = (byte)((value >> 24) & 0xFF);
            src[1] = (byte)((value >> 16) & 0xFF);
            src[2] = (byte)((value >> 8) & 0xFF);
            src[3] = (byte)(value & 0xFF);
            return src;
        }

        /// <summary>
        /// Reverses all four bytes, for example 0x14050000 becomes 0x00000514, which is 1300.
        /// </summary>
        public static Int32 SwapInt32(Int32 v)
        {
            return ((SwapInt16((Int16)v) & 0xffff) << 0x10) |
                   (SwapInt16((Int16)(v >> 0x10)) & 0xffff);
        }

        /// <summary>
        /// Swaps the two bytes, for example 0x1405 becomes 0x0514. The masks keep sign extension
        /// from leaking into the result.
        /// </summary>
        public static Int16 SwapInt16(Int16 v)
        {
            return (Int16)(((v & 0xff) << 8) | ((v >> 8) & 0xff));
        }
    }




}
