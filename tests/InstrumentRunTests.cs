/*
 * Drives the instrument driver against a simulated device supplied by Bench, covering connection
 * and handshake, parameter round trips, complete runs, edits made during a run, faults, loss of
 * the link, calibration runs whose saved files feed a later run, file transfer with user
 * synchronisation, and a failed firmware upgrade. Each test creates its own Bench in a using
 * block, so the simulated link is disposed when the test ends. Runs go through Prepare and Start.
 * The test then polls with Bench.WaitFor and calls Bench.Finish on the returned run. The test
 * steers what the driver sees by changing state on Bench.Sim: silence, faults, template amounts,
 * signal intensity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using PellaRa.LineGene.Stubs;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    public class InstrumentRunTests
    {
        /// <summary>
        /// The expected exception message is fetched through I18nHelper rather than written out, so
        /// the comparison holds in whatever language the helper resolves.
        /// </summary>
        private static string NotConnected
        {
            get { return I18nHelper.GetMessage("RunSettingControl.StartRunCheckResult.NotConnectInstrument"); }
        }

        [Fact]
        public void Find_connect_with_the_handshake_and_close()
        {
            // No serial port answers here: the search tries what the system lists and finds
            // nothing; it is cancelled soon so that ports without a device do not hold it.
            var found = new List<string>();
            // The same CancelEventArgs is handed to EnumInstrument and set by the timer callback.
            // Setting Cancel to true is what ends the search.
            var cancel = new CancelEventArgs();
            // A due time of 300 ms with an infinite period fires once. Disposing the timer at the
            // end of the using block keeps it from firing after the search returns.
            using (new Timer(_ => cancel.Cancel = true, null, 300, Timeout.Infinite))
            {
                // The callback records each serial number that is found and ignores the port. No
                // device answers, so the list stays empty.
                PcrInstrument.EnumInstrument((serialNo, port) => found.Add(serialNo), cancel);
            }
            Assert.Empty(found);

            using (var bench = new Bench())
            {
                var inst = bench.Inst;
                Assert.True(inst.IsConnected);
                Assert.True(inst.IsInstrumentConnected());
                Assert.False(inst.IsBusy);
                // The serial number and firmware version are read during the handshake of the
                // connection that Bench opened against the simulator.
                Assert.Equal("LGQ960400001", inst.SerialNo);
                Assert.Equal(bench.Sim.FirmwareVersion, inst.FirmwareVersion);
                Assert.True(inst.PlateType.AreEqual(PlateType.Pt96));
                Assert.Equal(4, inst.ChannelCount);

                // Firmware that reports no channel count: the 7th character of the serial number.
                bench.Sim.ChannelCount = 0;
                bench.Sim.SerialNo = "LGQ960200001";
                // Connect is called again on an instance that is already connected. The channel
                // count that follows shows that the identity is read afresh from the simulator.
                Assert.True(inst.Connect(InstrumentAddress.CreateSerialAddress("SIM")));
                Assert.Equal(2, inst.ChannelCount);

                // An instrument that does not answer the handshake is not connected.
                bench.Sim.IsSilent = true;
                // A short read timeout keeps the unanswered handshake brief, so this failed
                // Connect returns quickly.
                bench.Sim.ReadTimeoutMillseconds = 200;
                Assert.False(inst.Connect(InstrumentAddress.CreateSerialAddress("SIM")));
                // The earlier successful connection does not survive a failed Connect, because
                // IsConnected reads false afterwards.
                Assert.False(inst.IsConnected);

                bench.Sim.IsSilent = false;
                Assert.True(inst.Connect(InstrumentAddress.CreateSerialAddress("SIM")));
                // Close also releases the simulator's side of the link, as Sim.IsOpen confirms.
                inst.Close();
                Assert.False(inst.IsConnected);
                Assert.False(bench.Sim.IsOpen);
            }
        }

        [Fact]
        public void Identity_and_parameters_are_set_and_read_back()
        {
            using (var bench = new Bench())
            {
                var inst = bench.Inst;
                var sim = bench.Sim;
                inst.SetSerialNo("LGQ960400077");
                // Each setter is paired with its reader, so the value makes a round trip through
                // the simulated device instead of being checked only on the instance.
                Assert.Equal("LGQ960400077", inst.ReadSerialNo());

                var pmt = new PMTInfoCollection { new PMTInfo { Sensitivity = 120.5 }, new PMTInfo { Sensitivity = 90 } };
                inst.SetPMTInfo(pmt);
                // Only Sensitivity is compared, and in order, so 120.5 must come back before 90.
                Assert.Equal(new[] { 120.5, 90 }, inst.ReadPMTInfo().Select(x => x.Sensitivity));

                var currents = new CurrentCollection { 31, 32, 33 };
                inst.SetCurrentInfo(currents);
                Assert.Equal(currents, inst.ReadCurrentInfo());

                var proportions = new ProportionCollection { 1.25, 0.8 };
                inst.SetProportion(proportions);
                Assert.Equal(proportions, inst.ReadPRTInfo());
                // SetProportion also updates the PRT property on the instance, which the second
                // assertion checks alongside the value read back from the device.
                Assert.Equal(proportions, inst.PRT);

                inst.SetChannelGain(new byte[] { 3, 4, 6, 7 });
                // Take(4) compares only the first four gain slots of the simulator, the number of
                // gains given to SetChannelGain.
                Assert.Equal(new byte[] { 3, 4, 6, 7 }, sim.ChannelGains.Take(4));

                sim.RunMinutes = 42;
                Assert.Equal(42, inst.ReadRunMinutes());
                inst.ResetRunTime();
                // ResetRunTime clears the counter on the device and the HasRunMinutes value held
                // by the instance.
                Assert.Equal(0, sim.RunMinutes);
                Assert.Equal(0, inst.HasRunMinutes);

                inst.OpenCover();
                Assert.True(sim.IsCoverOpen);

                int[,] origins = null;
                // AdjustXAxis reports through a callback, so the test waits until origins is
                // assigned instead of asserting straight after the call.
                inst.AdjustXAxis(new byte[] { 0, 2 }, result => origins = result);
                Bench.WaitFor(() => origins != null);

                sim.NeedDry = true;
                Assert.True(inst.IsNeedDry());
                bool dried = false;
                // Drying finishes only when the simulator's EndDrying is called. The callback then
                // sets dried, and IsNeedDry reads false afterwards.
                inst.SendDry(() => dried = true);
                sim.EndDrying();
                Bench.WaitFor(() => dried);
                Assert.False(inst.IsNeedDry());

                // Not connected: every call is refused with the message the caller shows.
                inst.Close();
                // ThrowsAny accepts any exception type, so only the message is compared with
                // NotConnected.
                Assert.Equal(NotConnected, Assert.ThrowsAny<Exception>(() => inst.ReadSerialNo()).Message);
                Assert.Equal(NotConnected, Assert.ThrowsAny<Exception>(() => inst.OpenCover()).Message);
            }
        }

        [Fact]
        public void An_experiment_runs_to_the_end_with_its_data_runtime_and_run_log()
        {
            using (var bench = new Bench(tick: 5))
            {
                // A user is logged in before the run, and AddPrcRunLog opens a log entry for the
                // experiment name. UpdatePrcRunLog closes that entry after the run, and the entry
                // is checked at the end of the test.
                UserManager.Instance.DefaultAdmin();
                UserManager.Instance.Login("admin", "123456");
                var sim = bench.Sim;
                // Only well 0 is given a template, which makes it the amplifying well. The other
                // wells read just the background.
                sim.TemplateAmounts[0] = 1e5;
                sim.PMT[0].Sensitivity = 200;
                // The cycle count of 8 matches the stage 1 readings counted below. The program
                // also has the melt stage whose readings are counted as stage 2.
                var exper = Bench.Absolute(8, true);
                exper.Run_Program.IsTubeMode = true;
                exper.Run_Program.TubeVolume = 25;
                var controller = bench.Prepare(exper);

                string name = exper.Experiment_Property.Name;
                OperatorLogManager.Instance.AddPrcRunLog(name);
                var run = bench.Start(controller);
                bool busy = false;
                int remaining = 0;
                // IsBusy and LeaveRunSeconds hold their values only while the run is in progress,
                // since IsBusy is false again afterwards. For that reason they are accumulated on
                // every poll rather than read once at the end.
                Bench.WaitFor(() =>
                {
                    busy |= bench.Inst.IsBusy;
                    remaining = Math.Max(remaining, exper.RuntimeInfo.LeaveRunSeconds);
                    return run.IsCompleted;
                });
                Bench.Finish(run);
                OperatorLogManager.Instance.UpdatePrcRunLog();
                Assert.True(busy);
                Assert.True(remaining > 0);
                Assert.True(exper.RuntimeInfo.RunSeconds > 0);
                Assert.NotEmpty(exper.RunInfo.Temps);

                Assert.Equal(ExperimentStopReason.Completed, controller.Context.StopReason);
                Assert.Equal(RunStatus.Stopped, exper.RunState);
                Assert.False(bench.Inst.IsBusy);

                var alarm = BuzzerAlarmSettingHelper.ReadAlarmSetting();
                Assert.Equal(alarm.IsAlarmEnabled, sim.IsAlarmEnabled);
                Assert.Equal(alarm.AlarmSeconds, sim.AlarmSeconds);
                Assert.Equal(exper.Run_Program.CoverTemp, sim.CoverTemp);
                Assert.Equal(25, sim.TubeVolume);
                Assert.True(sim.IsTubeMode);
                Assert.Equal(1, sim.ScanMask);

                // 8 PCR cycles and the melt from 80 to 90 in steps of 1.
                Assert.Equal(8, Bench.Count(exper, x => x.StageIndex == 1));
                // The melt from 80 to 90 in steps of 1 yields (90 − 80) / 1 + 1 = 11 readings.
                Assert.Equal(11, Bench.Count(exper, x => x.StageIndex == 2));
                // The program divides out the PMT sensitivity of 200 that doubles the readings.
                Assert.Equal(sim.BackgroundIntensity, exper.RawData[0].RawIntensities[0][1]);
                // The amplifying well is smoothed; the raw values are kept.
                Assert.Contains(exper.RawData.Take(8), x => x.Intensities[0][0] != x.RawIntensities[0][0]);
                // Amplification in well 0 raises its raw reading from the first PCR cycle to the
                // eighth.
                Assert.True(exper.RawData[7].RawIntensities[0][0] > exper.RawData[0].RawIntensities[0][0]);

                // Last picks the most recent ExperRun entry, so earlier entries in the log do not
                // affect the check.
                var log = OperatorLogManager.Instance.QueryLog().Last(x => x.OperatorType == (int)OperatorType.ExperRun);
                Assert.StartsWith(name, log.OperatorItem);
                Assert.False(string.IsNullOrEmpty(log.EndTime));

                // An instrument without PMT data: the readings are kept as read.
                sim.PMT.Clear();
                // Bench.Absolute(3) is called without the second argument, and bench.Run carries
                // the experiment through to the end before the reading is compared.
                var plain = Bench.Absolute(3);
                bench.Run(plain);
                Assert.Equal(sim.BackgroundIntensity, plain.RawData[0].RawIntensities[0][1]);
            }
        }

        [Fact]
        public void While_it_runs_cycles_are_added_and_removed_a_stage_skipped_and_the_run_stopped()
        {
            using (var bench = new Bench(tick: 15))
            {
                var exper = Bench.Absolute(20, true);
                // With the melt running from 80 to 90, a step of 0.2 gives (90 − 80) / 0.2 + 1 =
                // 51 readings. That is the bound asserted after the stop, which shows the stop
                // came before the melt finished.
                exper.Run_Program.Stages[2].Steps[2].StepTemp = 0.2;
                var controller = bench.Prepare(exper);
                var run = bench.Start(controller);
                Bench.WaitFor(() => Bench.Count(exper, x => x.StageIndex == 1) > 0);

                // Two additions and one removal turn the 20 cycles into 20 + 2 − 1 = 21, the count
                // the next wait looks for.
                controller.PlusCycle();
                controller.PlusCycle();
                controller.MinusCycle();
                Bench.WaitFor(() => exper.RunInfo.Program.Stages[1].CycleCount == 21);
                // SendRemTime pushes the remaining time to the device, so the simulator holds a
                // positive value while the run continues.
                controller.SendRemTime();
                Assert.True(bench.Sim.RemainingSeconds > 0);

                // Skipping the stage moves the run into stage 2 before all 21 cycles are read,
                // which is why fewer than 21 stage 1 readings are asserted.
                controller.SkipCurrentRunStage();
                Bench.WaitFor(() => Bench.Count(exper, x => x.StageIndex == 2) > 0);
                Assert.True(Bench.Count(exper, x => x.StageIndex == 1) < 21);

                // StopReason, RunState and the message are asserted straight after Stop returns,
                // before Finish is called on the run.
                controller.Stop(ExperimentStopReason.UserStop);
                Assert.Equal(ExperimentStopReason.UserStop, controller.Context.StopReason);
                Assert.Equal(RunStatus.Stopped, exper.RunState);
                Assert.Equal(I18nHelper.GetMessage("ExperimentStopReason.UserStop"), exper.RunInfo.Message);
                Assert.True(Bench.Count(exper, x => x.StageIndex == 2) < 51);
                Bench.Finish(run);
                Assert.False(bench.Sim.IsRunning);

                // The same controller runs again and keeps the readings of the new run.
                exper.RawData.Clear();
                run = bench.Start(controller);
                Bench.WaitFor(() => Bench.Count(exper) > 0);
                controller.Stop(ExperimentStopReason.UserStop);
                Bench.Finish(run);
            }
        }

        [Fact]
        public void A_fatal_fault_stops_the_run_and_a_warning_does_not()
        {
            using (var bench = new Bench(tick: 10))
            {
                var exper = Bench.Absolute(40);
                // A second detector using the channel 2 dye is assigned to well 1, so the readings
                // carry a second channel, which the patching check at the end uses.
                var second = exper.CreateDetectorNew();
                second.Assays.Add(exper.CreateAssayWithDye(exper.Dye_Collection.First(x => x.Channel == 2)));
                exper.Detector_Collection.Add(second);
                Bench.AddTask(exper, 1, second, AssayTaskType.Unknown);
                var controller = bench.Prepare(exper);
                var run = bench.Start(controller);
                Bench.WaitFor(() => Bench.Count(exper) >= 2);

                // LAST_SCAN_TIMEOUT is recorded in Context.Falt, but IsRunning stays true, so the
                // run continues.
                bench.Sim.RaiseFault(InstrumentFaltType.LAST_SCAN_TIMEOUT);
                Bench.WaitFor(() => controller.Context.Falt == InstrumentFaltType.LAST_SCAN_TIMEOUT);
                Assert.True(controller.Context.IsRunning);

                // EMERGENCY_STOP ends the run, so Finish returns with the InstrumentFalt reason
                // and this fault recorded.
                bench.Sim.RaiseFault(InstrumentFaltType.EMERGENCY_STOP);
                Bench.Finish(run);
                Assert.Equal(ExperimentStopReason.InstrumentFalt, controller.Context.StopReason);
                Assert.Equal(InstrumentFaltType.EMERGENCY_STOP, controller.Context.Falt);
                Assert.Equal(I18nHelper.GetMessage("ExperimentStopReason.InstrumentFalt"), exper.RunInfo.Message);
                Assert.True(Bench.Count(exper) < 40);
                Assert.False(bench.Sim.IsRunning);

                // A run cut inside a cycle: every channel that misses the last cycle is patched
                // from the two cycles before, not only those before the first one that came.
                var last = exper.RawData.Last();
                // Zeroing the value marks it as missing from the last cycle, which
                // PatchLastCycleIntensities then fills in.
                last.Intensities[1][0] = 0;
                new ReceivedFluorescenceSerive(controller.Context).PatchLastCycleIntensities();
                var before = exper.RawData[exper.RawData.Count - 2].Intensities[1][0];
                var beforeThat = exper.RawData[exper.RawData.Count - 3].Intensities[1][0];
                // The patched value extends the trend by half a step. For example, a value of 120
                // before and 100 before that gives 120 + (120 − 100) / 2 = 130.
                Assert.Equal(before + (before - beforeThat) / 2, last.Intensities[1][0]);
            }
        }

        [Fact]
        public void An_instrument_that_falls_silent_ends_the_run_as_a_communication_stop()
        {
            using (var bench = new Bench(tick: 10))
            {
                var exper = Bench.Absolute(40);
                var controller = bench.Prepare(exper);
                var run = bench.Start(controller);
                Bench.WaitFor(() => Bench.Count(exper) > 0);
                // The guard task resends the handshake after about 8 silent seconds; unanswered,
                // it closes the link.
                bench.Sim.ReadTimeoutMillseconds = 300;
                bench.Sim.IsSilent = true;
                Bench.Finish(run);

                Assert.Equal(ExperimentStopReason.Communication, controller.Context.StopReason);
                Assert.Equal(RunStatus.Stopped, exper.RunState);
                Assert.False(bench.Inst.IsConnected);

                // Not connected any more: a new run stops at once.
                controller = bench.Inst.CreateController(exper);
                controller.Run();
                Assert.Equal(ExperimentStopReason.Communication, controller.Context.StopReason);
                Assert.Equal(RunStatus.Stopped, exper.RunState);
            }
        }

        [Fact]
        public void Calibration_runs_save_their_files_and_a_later_run_applies_them()
        {
            // The calibration files and config infos below are looked up by this serial number.
            using (var bench = new Bench("LGQ960400004"))
            {
                var sim = bench.Sim;
                string serialNo = sim.SerialNo;
                var service = ServiceHelper.GetInstrumentCalibrationConfigService();
                string notMeasured = I18nHelper.GetMessage("Calibration.NotMeasured");
                // Before any calibration run, every entry reports the not-measured text.
                Assert.All(service.GetConfigInfos(serialNo), x => Assert.Equal(notMeasured, x.Value));

                // The dyes of the four channels sit in A1 to A4; before a baseline is measured, the
                // ratios are those of the readings.
                for (int well = 0; well < 4; well++)
                {
                    // These template amounts put the four wells at their plateau from the start,
                    // as the crosstalk comment below also says of A1.
                    sim.TemplateAmounts[well] = 1e20;
                }
                var proportion = ExperimentEditor.CreateProportionMeasurementExperiment(PlateType.Pt96);
                Assert.Equal(ExperimentStopReason.Completed, bench.Run(proportion).Context.StopReason);
                string path = ProportionMeasureHelper.GetProportionPath(serialNo);
                for (int channel = 0; channel < 4; channel++)
                {
                    var ratios = ProportionMeasureHelper.GetProportionConfig(path, channel);
                    // The ratios saved for every channel equal the simulator's gear factors,
                    // compared as P1 to P4 in order.
                    Assert.Equal(sim.GearFactors, new[] { ratios.P1, ratios.P2, ratios.P3, ratios.P4 });
                }

                // Every well empty: the background of the plate, rising with the gain.
                sim.TemplateAmounts = new double[96];
                var baseline = ExperimentEditor.CreateBaselineMeasurementExperiment(PlateType.Pt96);
                Assert.Equal(ExperimentStopReason.Completed, bench.Run(baseline).Context.StopReason);
                var background = AppHelper.ConfigFile.GetBaselineFile(serialNo).Load().GetModel(serialNo);
                // Well 10 of channel 0 is read at gains 0 to 7. The distinct values in ascending
                // order equal the list only if the levels rise strictly: levels of 1, 2, 2 would
                // become 1, 2 and fail.
                var levels = Enumerable.Range(0, 8).Select(gain => background.GetIntensity(10, 0, gain)).ToArray();
                Assert.Equal(levels.Distinct().OrderBy(x => x), levels);
                Assert.Contains(serialNo, service.GetSerialNos());

                // A dye in A1 (at its plateau from the start) that shows in channel 1, water in A2;
                // A1 reads 1000 per gain step, over the saturation limit of 3750 from gain 4 on.
                sim.TemplateAmounts[0] = 1e20;
                sim.SignalIntensity = 5000;
                sim.DyeChannels = new int[96];
                foreach (var crosstalk in new[] { ExperimentEditor.CreateCrosstalkCorrectionParameterMeasurementExperiment(PlateType.Pt96), ExperimentEditor.CreateCrosstalkGainParameterMeasurementExperiment(PlateType.Pt96) })
                {
                    // Both crosstalk experiments get the same tasks: well 0 as Unknown with the
                    // dye, and well 1 as Negative.
                    Bench.AddTask(crosstalk, 0, crosstalk.Detector_Collection[0], AssayTaskType.Unknown);
                    Bench.AddTask(crosstalk, 1, crosstalk.Detector_Collection[0], AssayTaskType.Negative);
                    Assert.Equal(ExperimentStopReason.Completed, bench.Run(crosstalk).Context.StopReason);
                }
                var dye = AppHelper.ConfigFile.GetCrosstalkFile(serialNo).Load().Model.DyeCoes.Single();
                // The crosstalk coefficient is the channel 2 intensity divided by the channel 1
                // intensity. It must match CrosstalkShare to three decimal places.
                Assert.Equal(sim.CrosstalkShare, dye.Intensities[1] / dye.Intensities[0], 3);
                Assert.Equal(4, AppHelper.ConfigFile.GetCrosstalkFile(serialNo).Load().Model.Gains.Single().MaxGain);

                var reference = ExperimentEditor.CreateReferenceGainMeasurementExperiment(PlateType.Pt96);
                // The reference gain experiment receives a detector before the Unknown task in
                // well 0 is added.
                reference.Detector_Collection.Add(reference.CreateDetector());
                Bench.AddTask(reference, 0, reference.Detector_Collection[0], AssayTaskType.Unknown);
                Assert.Equal(ExperimentStopReason.Completed, bench.Run(reference).Context.StopReason);
                // Once all four calibration kinds have run, no config entry reports not measured
                // any more.
                Assert.All(service.GetConfigInfos(serialNo), x => Assert.NotEqual(notMeasured, x.Value));

                // A later run at gain 3 subtracts the background measured at gain 3: an empty well
                // reads 0; A1, too bright for gear 1, comes back on the gear-1 scale.
                sim.SignalIntensity = 200000;
                var later = Bench.Absolute(5);
                later.Calibration.Gain.GainType = GainType.Custom;
                later.Calibration.Gain.Gains = Enumerable.Repeat((byte)3, 8).ToArray();
                bench.Run(later);
                Assert.NotNull(later.Baseline);
                Assert.Equal(0, later.RawData[0].RawIntensities[0][10]);
                // The expected reading is the signal scaled by the gain ratio: 200000 × 3 divided
                // by AppConsts.DefaultGain.
                Assert.Equal(sim.SignalIntensity * 3 / AppConsts.DefaultGain, later.RawData[0].RawIntensities[0][0]);

                // A baseline file that cannot be read counts as not measured.
                File.WriteAllText(Path.Combine(AppHelper.Config.GetConfigDir(), serialNo, "baseline.bfcp"), "not a baseline");
                Assert.Equal(notMeasured, service.GetConfigInfos(serialNo).First().Value);
            }
        }

        [Fact]
        public void An_experiment_file_is_sent_and_users_are_synchronised()
        {
            using (var bench = new Bench())
            {
                var sim = bench.Sim;
                var exper = Bench.Absolute(5);
                var controller = bench.Prepare(exper);
                string path = Path.Combine(AppHelper.Config.GetTempDir(), TestEnvironment.NewName("send") + I18nHelper.GetMessage("PcrFileExt.Experiment"));
                ExperimentFileHelper.GetFile(path).Save(exper);
                // The simulator receives the saved file byte for byte.
                controller.SendExperiment(path);
                Assert.Equal(File.ReadAllBytes(path), sim.ExperimentFiles.Single());

                // A garbled packet echo fails the transfer.
                sim.GarblesPacketNumbers = true;
                // With garbled packet echoes, SendExperiment throws an ApplicationException
                // carrying the invalid-instrument message. The simulator still holds only the file
                // from the first transfer.
                var ex = Assert.Throws<ApplicationException>(() => controller.SendExperiment(path));
                Assert.Equal(I18nHelper.GetMessage("FirmwareUpgrade.InvalidInstrument"), ex.Message);
                Assert.Single(sim.ExperimentFiles);

                // Local users go to the instrument with their permission numbers; the instrument's
                // users are added locally.
                var users = UserManager.Instance;
                users.DefaultAdmin();
                users.Login("admin", "123456");
                string instrumentUser = TestEnvironment.NewName("inst");
                // On the instrument, permissions are stored as the numeric value of the flags,
                // written as a string.
                sim.Users.Add(new AppUser { UserName = instrumentUser, PassWord = "pw", UserType = (int)UserType.NormUser, Permission = ((int)(PermissionItems.None | PermissionItems.Experiment)).ToString() });
                Assert.Equal(UpperLoginResult.Success, controller.LoginUser());
                // The local admin reaches the instrument with four permission flags combined into
                // one number.
                Assert.Equal(((int)(PermissionItems.Experiment | PermissionItems.DataExport | PermissionItems.Log | PermissionItems.System)).ToString(), sim.Users.Single(x => x.UserName == "admin").Permission);
                var added = users.QueryUser(new AppUserCondQuery { UserName = instrumentUser, HasCondition = true }).Single();
                // The user taken from the instrument is stored locally with the flag's name, since
                // PermissionItems.Experiment.ToString() gives the name and not the number.
                Assert.Equal(PermissionItems.Experiment.ToString(), added.Permission);

                // An experiment of another plate is refused; without the link the login fails.
                Assert.NotEqual(UpperLoginResult.Success, bench.Inst.CreateController(ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt48)).LoginUser());
                bench.Inst.Close();
                // After Close, LoginUser reports ComFail.
                Assert.Equal(UpperLoginResult.ComFail, controller.LoginUser());
            }
        }

        [Fact]
        public void A_firmware_upgrade_on_a_port_that_cannot_open_ends_with_an_error()
        {
            using (var bench = new Bench())
            {
                string image = Path.Combine(AppHelper.Config.GetTempDir(), TestEnvironment.NewName("fw") + ".bin");
                File.WriteAllBytes(image, new byte[1025]);
                // The port path does not exist, so opening it fails, while the image file does
                // exist.
                var upgrade = new FirmwareUpgradeService("/dev/linegene-no-such-port", image);
                // Upgrade has finished by the time it returns, because IsFinished and the error
                // are asserted right after the call.
                upgrade.Upgrade();

                // The instrument link is closed first, since the upgrade takes the port.
                Assert.False(bench.Inst.IsConnected);
                Assert.True(upgrade.IsFinished);
                Assert.False(upgrade.IsUpgradeSuccess);
                Assert.NotNull(upgrade.Error);
                // Progress reads 1 even though the upgrade failed.
                Assert.Equal(1, upgrade.Progress);
                upgrade.AbortUpgrade();
                // Before any upgrade an abort returns at once.
                Assert.True(System.Threading.Tasks.Task.Run(() => new FirmwareUpgradeService("/dev/linegene-no-such-port", image).AbortUpgrade()).Wait(5000));
            }
        }
    }
}
