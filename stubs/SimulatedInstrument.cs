// STAND-IN, NOT THE INSTRUMENT.
// SimulatedInstrument is a plain stand-in for the real-time PCR instrument, which is a device and
// cannot be had here (and Mono's SerialPort cannot open a pseudo-terminal, so no serial device can
// be faked either). It is an IConnection that shares the program's real framing and packet buffer
// (PacketConnection), and in the same process it plays the instrument: it decodes every request
// the protocols send, answers it from its own state, and plays a started run from the stage
// commands it was sent, faster than real time: runtime packets, one fluorescence packet per
// scanned channel and scan computed from a per-well model (template copies per well; empty wells
// stay at background; a melt step gives a melting curve falling at MeltTemperature), fault packets
// when RaiseFault is called, and the run-end packet; asked to, it falls silent (IsSilent) or
// garbles the packet numbers it echoes (GarblesPacketNumbers).
// A reading scales with the gain and the channel's PMT sensitivity. Baseline and crosstalk gain
// runs step the gain themselves, three cycles at each gain 1, 2, ...; a proportion run reads each
// quarter of its cycles at gear 1 to 4, a reading divided by the gear's factor (GearFactors); in
// other runs a reading too bright for gear 1 (FullScale) is read at the next gear that holds it.
// A well's dye shows in its channel (DyeChannels, when set), a share of it (CrosstalkShare) in the
// others.
//
// Use it through the program's own seams:
//     var standIn = new SimulatedInstrument();
//     PcrInstrument.Current = new GenericInstrument(standIn);
//     PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress("SIM"));
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Stubs
{
    /// <summary>
    /// A simulated instrument behind an IConnection (stand-in; see the top of this file).
    /// Refusal codes: 1 bad request, 2 busy running, 3 wrong plate, 4 no transfer started,
    /// 0xFF unknown command.
    /// </summary>
    public class SimulatedInstrument : PacketConnection
    {
        const byte Refused = 1, Busy = 2, WrongPlate = 3, NoTransfer = 4, UnknownCommand = 0xFF;
        const int FilePacketSize = 512;
        /// <summary>
        /// The highest reading of a gear; a brighter one saturates.
        /// </summary>
        const double FullScale = 65535;

        readonly object _lock = new object();
        readonly PacketDecoder _requests = new PacketDecoder();
        readonly List<StageCommand> _commands = new List<StageCommand>();
        bool _isOpen;
        int _generation;
        bool _skipStage;
        StageCommand _current;
        byte[] _transfer;
        double _blockTemp = AppConsts.RoomTemp;

        public SimulatedInstrument()
        {
            SerialNo = "LGQ960400001";
            FirmwareVersion = "1.0.0";
            InstrumentVersion = AppConsts.InstrumentVersion;
            PlateType = PlateType.Pt96;
            ChannelCount = 4;
            PMT = new PMTInfoCollection();
            Currents = new CurrentCollection();
            Proportions = new ProportionCollection();
            ChannelGains = new byte[AppConsts.ChannelCount];
            XOrigins = new int[AppConsts.ChannelCount];
            for (int i = 0; i < AppConsts.ChannelCount; i++)
            {
                PMT.Add(new PMTInfo { Sensitivity = 100 });
                Currents.Add(30);
                Proportions.Add(1.0);
                ChannelGains[i] = AppConsts.DefaultGain;
            }
            Users = new List<AppUser>();
            ExperimentFiles = new List<byte[]>();
            FirmwareImages = new List<byte[]>();
            Requests = new List<Packet>();
            TemplateAmounts = new double[PlateType.WellCount];
            BackgroundIntensity = 1000;
            SignalIntensity = 20000;
            PlateauCopies = 1e11;
            MeltTemperature = 85;
            GearFactors = new[] { 1.0, 2, 4, 8 };
            CrosstalkShare = 0.05;
            TickMilliseconds = 2;
        }

        #region Instrument state
        public string SerialNo { get; set; }

        public string FirmwareVersion { get; set; }

        public int InstrumentVersion { get; set; }

        public PlateType PlateType { get; set; }

        public int ChannelCount { get; set; }

        /// <summary>
        /// Reported by the handshake; EndDrying clears it.
        /// </summary>
        public bool NeedDry { get; set; }

        public PMTInfoCollection PMT { get; private set; }

        public CurrentCollection Currents { get; private set; }

        public ProportionCollection Proportions { get; private set; }

        /// <summary>
        /// Gain per channel; a reading scales with gain / AppConsts.DefaultGain.
        /// </summary>
        public byte[] ChannelGains { get; private set; }

        /// <summary>
        /// Optical origin per channel, set by an X-axis adjustment.
        /// </summary>
        public int[] XOrigins { get; private set; }

        public int RunMinutes { get; set; }

        public List<AppUser> Users { get; private set; }

        /// <summary>
        /// Experiment files received with a matching checksum.
        /// </summary>
        public List<byte[]> ExperimentFiles { get; private set; }

        /// <summary>
        /// Firmware images received with a matching checksum.
        /// </summary>
        public List<byte[]> FirmwareImages { get; private set; }

        /// <summary>
        /// Every request received, in order.
        /// </summary>
        public List<Packet> Requests { get; private set; }

        public bool IsCoverOpen { get; private set; }

        public bool IsRunning { get; private set; }

        public GainType GainMode { get; private set; }

        /// <summary>
        /// Channels to scan, bit i = channel i.
        /// </summary>
        public int ScanMask { get; private set; }

        public bool IsCoverEnabled { get; private set; }

        public double CoverTemp { get; private set; }

        public double TubeVolume { get; private set; }

        public bool IsAlarmEnabled { get; private set; }

        public int AlarmSeconds { get; private set; }

        public int RemainingSeconds { get; private set; }

        public bool IsTubeMode { get; private set; }
        #endregion

        #region Faults
        /// <summary>
        /// A silent instrument still takes requests but sends nothing, not even run packets.
        /// </summary>
        public bool IsSilent { get; set; }

        /// <summary>
        /// Echoes every file packet number off by one, as a garbled transfer would.
        /// </summary>
        public bool GarblesPacketNumbers { get; set; }
        #endregion

        #region Run model
        /// <summary>
        /// Template copies per well (index = well); 0 is an empty well.
        /// </summary>
        public double[] TemplateAmounts { get; set; }

        public double BackgroundIntensity { get; set; }

        /// <summary>
        /// Signal above background of a fully amplified well at the default gain.
        /// </summary>
        public double SignalIntensity { get; set; }

        /// <summary>
        /// Copies at which a well is half way to its plateau.
        /// </summary>
        public double PlateauCopies { get; set; }

        /// <summary>
        /// Channel (0-based) in which each well's dye shows (index = well); null: in every channel.
        /// </summary>
        public int[] DyeChannels { get; set; }

        /// <summary>
        /// Share of a well's signal that shows in the channels other than its dye's.
        /// </summary>
        public double CrosstalkShare { get; set; }

        /// <summary>
        /// Factor per gear 1 to 4: a reading at a gear is the gear-1 reading divided by it.
        /// </summary>
        public double[] GearFactors { get; set; }

        /// <summary>
        /// Melting temperature of the product: the peak of -dF/dT.
        /// </summary>
        public double MeltTemperature { get; set; }

        /// <summary>
        /// Pause after each packet of a run; a step held until stopped reports once a second.
        /// </summary>
        public int TickMilliseconds { get; set; }
        #endregion

        #region Connection
        public override bool IsOpen
        {
            get { return _isOpen; }
        }

        public override void Open(InstrumentAddress address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }
            Reset();
            _isOpen = true;
        }

        /// <summary>
        /// Closing the link also ends a simulated run.
        /// </summary>
        public override void Close()
        {
            lock (_lock)
            {
                _isOpen = false;
                EndRun();
            }
        }

        public override void Reset()
        {
            lock (_lock)
            {
                _requests.Clear();
            }
            base.Reset();
        }

        protected override void Write(byte[] data)
        {
            lock (_lock)
            {
                if (!_isOpen)
                {
                    throw new CommunicationException("The simulated instrument is not connected.");
                }
                foreach (var request in _requests.Decode(data, 0, data.Length))
                {
                    Requests.Add(request);
                    byte[] reply;
                    try
                    {
                        reply = new BodyWriter().Byte(0).Bytes(Answer((ProtocolTypes)request.Command, new BodyReader(request.Body))).ToArray();
                    }
                    catch (RefusedException ex)
                    {
                        reply = new[] { ex.Code };
                    }
                    catch (CommunicationException)
                    {
                        reply = new[] { Refused };
                    }
                    catch (ArgumentException)
                    {
                        reply = new[] { Refused };
                    }
                    Send(request.Command, reply);
                }
            }
        }
        #endregion

        #region Calls of the caller
        /// <summary>
        /// Sends a fault packet now.
        /// </summary>
        public void RaiseFault(InstrumentFaltType fault)
        {
            lock (_lock)
            {
                Send((char)ProtocolTypes.AdjustXRethodOrigin, new[] { (byte)fault });
            }
        }

        /// <summary>
        /// Ends a drying: clears NeedDry and sends the drying-end packet.
        /// </summary>
        public void EndDrying()
        {
            lock (_lock)
            {
                NeedDry = false;
                Send((char)ProtocolTypes.Controll, new[] { (byte)'1', (byte)ProtocolTypes.Drying });
            }
        }
        #endregion

        #region Requests
        byte[] Answer(ProtocolTypes command, BodyReader request)
        {
            var reply = new BodyWriter();
            switch (command)
            {
                case ProtocolTypes.Connect:
                    reply.Byte(InstrumentVersion).Byte(PlateTypeCodes.ToCode(PlateType)).Byte(ChannelCount)
                        .Bool(NeedDry).String(FirmwareVersion);
                    break;
                case ProtocolTypes.ReadSerialNo:
                    reply.String(SerialNo);
                    break;
                case ProtocolTypes.SetSerialNo:
                    string serialNo = request.String();
                    Check(serialNo.Length > 0, Refused);
                    SerialNo = serialNo;
                    break;
                case ProtocolTypes.ReadRunTime:
                    reply.Int32(RunMinutes);
                    break;
                case ProtocolTypes.ClearRunTime:
                    RunMinutes = 0;
                    break;
                case ProtocolTypes.AdjustYAxis:
                    Check(!IsRunning, Busy);
                    break;
                case ProtocolTypes.AdjustXAxis:
                    Check(!IsRunning, Busy);
                    AdjustXAxis(request.Byte());
                    break;
                case ProtocolTypes.ReadPMTInfo:
                    reply.Byte(PMT.Count);
                    PMT.ForEach(x => reply.UInt16((int)Math.Round(x.Sensitivity * 10)));
                    break;
                case ProtocolTypes.SetPMTInfo:
                    var pmt = ReadList(request, () => new PMTInfo { Sensitivity = request.UInt16() / 10.0 });
                    PMT.Clear();
                    PMT.AddRange(pmt);
                    break;
                case ProtocolTypes.ReadCurrent:
                    reply.Byte(Currents.Count);
                    Currents.ForEach(x => reply.UInt16(x));
                    break;
                case ProtocolTypes.SetCurrent:
                    var currents = ReadList(request, () => request.UInt16());
                    Currents.Clear();
                    Currents.AddRange(currents);
                    break;
                case ProtocolTypes.ReadPRTInfo:
                    reply.Byte(Proportions.Count);
                    Proportions.ForEach(x => reply.Int32((int)Math.Round(x * 1000)));
                    break;
                case ProtocolTypes.SetProportionInfo:
                    var proportions = ReadList(request, () => request.Int32() / 1000.0);
                    Proportions.Clear();
                    Proportions.AddRange(proportions);
                    break;
                case ProtocolTypes.SetChannelGain:
                    var gains = ReadList(request, () => request.Byte());
                    gains.CopyTo(ChannelGains, 0);
                    break;
                case ProtocolTypes.OpenCover:
                    Check(!IsRunning, Busy);
                    IsCoverOpen = true;
                    break;
                case ProtocolTypes.SendLight:
                    Check(!IsRunning, Busy);
                    GainMode = (GainType)request.Byte();
                    Check(request.Byte() == PlateTypeCodes.ToCode(PlateType), WrongPlate);
                    ScanMask = request.Byte();
                    ReadList(request, () => request.Byte()).CopyTo(ChannelGains, 0);
                    request.Byte();
                    break;
                case ProtocolTypes.SetAlarmMode:
                    IsAlarmEnabled = request.Bool();
                    AlarmSeconds = request.Byte();
                    break;
                case ProtocolTypes.SetCoverTempOrTubeVolume:
                    Check(!IsRunning, Busy);
                    IsCoverEnabled = request.Bool();
                    CoverTemp = request.Temp();
                    TubeVolume = request.UInt16() / 10.0;
                    request.Byte();
                    break;
                case ProtocolTypes.SendRunStage:
                    Check(!IsRunning, Busy);
                    var stage = StageCommand.Read(request);
                    _commands.RemoveAll(x => x.StageIndex == stage.StageIndex);
                    _commands.Add(stage);
                    break;
                case ProtocolTypes.StartRun:
                    Check(!IsRunning, Busy);
                    Check(_commands.Count > 0, Refused);
                    IsTubeMode = request.Bool();
                    StartRun();
                    break;
                case ProtocolTypes.StopRun:
                    EndRun();
                    _commands.Clear();
                    break;
                case ProtocolTypes.PlusAndMinusCycle:
                    Check(IsRunning && _current != null, Refused);
                    bool plus = request.Bool();
                    _current.CycleCount = plus ? _current.CycleCount + 1 : Math.Max(_current.RunningCycle + 1, _current.CycleCount - 1);
                    break;
                case ProtocolTypes.SkipCurrentRunStage:
                    Check(IsRunning, Refused);
                    _skipStage = true;
                    break;
                case ProtocolTypes.SetRemainingTime:
                    RemainingSeconds = request.Int32();
                    break;
                case ProtocolTypes.Login:
                    reply.Bytes(Login(request));
                    break;
                case ProtocolTypes.SendExperimentRequest:
                case ProtocolTypes.HardUpdate:
                    int length = request.Int32();
                    bool ready = length > 0 && !IsRunning;
                    _transfer = ready ? new byte[length] : null;
                    reply.Byte(ready ? 1 : 0);
                    break;
                case ProtocolTypes.SendExperiment:
                case ProtocolTypes.SendUpdateData:
                    Check(_transfer != null, NoTransfer);
                    byte[] packetNo = request.Bytes(4);
                    int number = new BodyReader(packetNo).Int32();
                    int valid = command == ProtocolTypes.SendExperiment ? request.Int32() : request.Remaining;
                    byte[] content = request.Bytes(request.Remaining);
                    int offset = (number - 1) * FilePacketSize;
                    Check(number >= 1 && valid >= 0 && valid <= content.Length, Refused);
                    Array.Copy(content, 0, _transfer, Math.Min(offset, _transfer.Length), Math.Max(0, Math.Min(valid, _transfer.Length - offset)));
                    reply.Int32(number + (GarblesPacketNumbers ? 1 : 0));
                    break;
                case ProtocolTypes.SendExperimentVerify:
                case ProtocolTypes.HardUpdateVerify:
                    Check(_transfer != null, NoTransfer);
                    byte received = Packet.Checksum(_transfer, 0, _transfer.Length);
                    if (received == request.Byte())
                    {
                        (command == ProtocolTypes.SendExperimentVerify ? ExperimentFiles : FirmwareImages).Add(_transfer);
                    }
                    _transfer = null;
                    reply.Byte(received);
                    break;
                default:
                    throw new RefusedException(UnknownCommand);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// Merges the program's users into the instrument's and answers with the result (0 logged
        /// in, 1 no user name, 3 wrong plate) and the instrument's users.
        /// </summary>
        byte[] Login(BodyReader request)
        {
            request.Byte();
            int plateCode = request.Byte();
            string loginUserName = request.String();
            foreach (var user in LoginProtocol.ReadUsers(request))
            {
                var known = Users.FirstOrDefault(x => x.UserName == user.UserName);
                if (known == null)
                {
                    Users.Add(user);
                }
                else
                {
                    known.PassWord = user.PassWord;
                    known.Permission = user.Permission;
                }
            }
            int result = string.IsNullOrEmpty(loginUserName) ? 1 : plateCode != PlateTypeCodes.ToCode(PlateType) ? WrongPlate : 0;
            var reply = new BodyWriter().Byte(result).Byte(Users.Count);
            Users.ForEach(x => LoginProtocol.WriteUser(reply, x));
            return reply.ToArray();
        }

        void AdjustXAxis(int mask)
        {
            for (int i = 0; i < AppConsts.ChannelCount; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    // The "measured" origin of a channel: a fixed spacing along the axis.
                    XOrigins[i] = 1000 + 150 * i;
                }
            }
            var result = new BodyWriter().Byte(ChannelCount);
            for (int i = 0; i < ChannelCount; i++)
            {
                result.Int16(XOrigins[i]).Int16(150);
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(TickMilliseconds * 10);
                lock (_lock)
                {
                    if (_isOpen)
                    {
                        Send((char)ProtocolTypes.AdjustXMoveStep, result.ToArray());
                    }
                }
            });
        }

        static List<T> ReadList<T>(BodyReader request, Func<T> readItem)
        {
            int count = request.Byte();
            Check(count <= AppConsts.ChannelCount, Refused);
            var items = new List<T>();
            for (int i = 0; i < count; i++)
            {
                items.Add(readItem());
            }
            return items;
        }

        static void Check(bool condition, byte code)
        {
            if (!condition)
            {
                throw new RefusedException(code);
            }
        }

        void Send(char command, byte[] body)
        {
            if (IsSilent)
            {
                return;
            }
            byte[] frame = new Packet(command, body).ToBytes();
            OnReceived(frame, 0, frame.Length);
        }

        class RefusedException : Exception
        {
            public RefusedException(byte code)
            {
                Code = code;
            }

            public byte Code { get; private set; }
        }
        #endregion

        #region Run
        void StartRun()
        {
            var commands = _commands.OrderBy(x => x.StageIndex).ToList();
            commands.ForEach(x => x.RunningCycle = 0);
            IsCoverOpen = false;
            IsRunning = true;
            _skipStage = false;
            int generation = ++_generation;
            new Thread(() => Play(commands, generation)) { IsBackground = true, Name = "SimulatedInstrument run" }.Start();
        }

        /// <summary>
        /// Ends a run; the playing thread stops at its next packet. Called under the lock.
        /// </summary>
        void EndRun()
        {
            _generation++;
            IsRunning = false;
            _current = null;
        }

        void Play(List<StageCommand> commands, int generation)
        {
            var run = new RunPlayer(this, generation);
            try
            {
                run.Play(commands);
                lock (_lock)
                {
                    run.Check();
                    Send((char)ProtocolTypes.Controll, new[] { (byte)'0', (byte)ProtocolTypes.StartRun });
                    EndRun();
                }
            }
            catch (OperationCanceledException)
            {
                // Stopped or closed.
            }
            catch (Exception)
            {
                lock (_lock)
                {
                    if (_generation == generation)
                    {
                        EndRun();
                    }
                }
            }
            lock (_lock)
            {
                RunMinutes += (int)(run.Seconds / 60);
            }
        }

        /// <summary>
        /// Plays the commands of one run.
        /// </summary>
        class RunPlayer
        {
            readonly SimulatedInstrument _owner;
            readonly int _generation;
            int _cyclesDone;

            public RunPlayer(SimulatedInstrument owner, int generation)
            {
                _owner = owner;
                _generation = generation;
            }

            /// <summary>
            /// Simulated seconds of the run.
            /// </summary>
            public double Seconds { get; private set; }

            public void Play(List<StageCommand> commands)
            {
                HeatCover(commands[0]);
                for (int index = 0; index < commands.Count; index++)
                {
                    var command = commands[index];
                    lock (_owner._lock)
                    {
                        Check();
                        _owner._current = command;
                    }
                    for (int cycle = 0; cycle < CycleCount(command); cycle++)
                    {
                        command.RunningCycle = cycle;
                        for (int step = 0; step < command.Steps.Count; step++)
                        {
                            if (TakeSkip())
                            {
                                while (index + 1 < commands.Count && commands[index + 1].RunStageIndex == command.RunStageIndex)
                                {
                                    index++;
                                }
                                goto NextCommand;
                            }
                            var s = command.Steps[step];
                            if (command.Mode == RunMode.Dissociation && s.IsDissociation)
                            {
                                PlayMelt(command, step, s);
                            }
                            else
                            {
                                PlayStep(command, cycle, step, s);
                            }
                        }
                        _cyclesDone++;
                    }
                NextCommand:;
                }
            }

            void HeatCover(StageCommand first)
            {
                if (!_owner.IsCoverEnabled)
                {
                    return;
                }
                // The lid heats before the block gets a target (target 0).
                for (int i = 1; i <= 3; i++)
                {
                    double cover = AppConsts.RoomTemp + (_owner.CoverTemp - AppConsts.RoomTemp) * i / 3;
                    Runtime(first, 0, 0, 0, _owner._blockTemp, cover, 0);
                }
            }

            void PlayStep(StageCommand command, int cycle, int step, StepCommand s)
            {
                double start = _owner._blockTemp;
                Runtime(command, step, cycle, s.TargetTemp, start, _owner.CoverTemp, s.HoldForever ? 0 : s.HoldingSeconds);
                _owner._blockTemp = s.TargetTemp;
                Seconds += Math.Abs(s.TargetTemp - start) / Math.Max(0.1, s.RampRate);
                if (s.HoldForever)
                {
                    // Held until the run is stopped or the stage skipped, reporting once a second.
                    while (!TakeSkip(false))
                    {
                        Runtime(command, step, cycle, s.TargetTemp, s.TargetTemp, _owner.CoverTemp, 0, 1000);
                        Seconds += 1;
                    }
                    return;
                }
                Runtime(command, step, cycle, s.TargetTemp, s.TargetTemp, _owner.CoverTemp, 0);
                Seconds += s.HoldingSeconds;
                if (s.IsScan && command.Mode != RunMode.None)
                {
                    // Consecutive cycles read slightly different temperatures, as a real block does.
                    double temp = s.TargetTemp + (cycle % 2 == 0 ? 0.02 : -0.02);
                    Scan(command, cycle, temp, well => Amplified(well, _cyclesDone + 1));
                }
            }

            void PlayMelt(StageCommand command, int step, StepCommand s)
            {
                double start = s.StartTemp != 0 ? s.StartTemp : command.PreTemp != 0 ? command.PreTemp / 10.0 : _owner._blockTemp;
                double size = s.StepTemp > 0 ? s.StepTemp : 0.5;
                int count = (int)Math.Floor((s.TargetTemp - start) / size + 1e-6) + 1;
                for (int i = 0; i < count; i++)
                {
                    if (i > 0 && TakeSkip(false))
                    {
                        return;
                    }
                    double temp = Math.Round(start + i * size, 2);
                    Runtime(command, step, i, temp, temp, _owner.CoverTemp, s.HoldingSeconds);
                    _owner._blockTemp = temp;
                    Seconds += s.HoldingSeconds;
                    if (s.IsScan)
                    {
                        double melted = 1 / (1 + Math.Exp((temp - _owner.MeltTemperature) / 0.8));
                        Scan(command, i, temp, well => Amplified(well, _cyclesDone) * melted);
                    }
                }
            }

            /// <summary>
            /// Share of the plateau a well has reached after the cycles (0 for an empty well).
            /// </summary>
            double Amplified(int well, int cycles)
            {
                double[] amounts = _owner.TemplateAmounts;
                double copies = amounts != null && well < amounts.Length ? amounts[well] : 0;
                if (copies <= 0)
                {
                    return 0;
                }
                double product = copies * Math.Pow(2, cycles);
                return product / (product + _owner.PlateauCopies);
            }

            /// <summary>
            /// Share of a well's signal that shows in a channel.
            /// </summary>
            double DyeShare(int well, int channel)
            {
                int[] dyes = _owner.DyeChannels;
                return dyes == null || well >= dyes.Length || dyes[well] == channel ? 1 : _owner.CrosstalkShare;
            }

            void Scan(StageCommand command, int cycle, double temp, Func<int, double> signal)
            {
                int wells = _owner.PlateType.WellCount;
                for (int channel = 0; channel < _owner.ChannelCount; channel++)
                {
                    if ((_owner.ScanMask & (1 << channel)) == 0)
                    {
                        continue;
                    }
                    // Baseline and crosstalk gain runs step the gain: three cycles at each gain 1, 2, ...
                    bool stepsGain = command.Mode == RunMode.Measure || command.Mode == RunMode.ScanCrosstalkGain;
                    byte gain = stepsGain ? (byte)(cycle / 3 + 1) : _owner.ChannelGains[channel];
                    double pmt = channel < _owner.PMT.Count ? _owner.PMT[channel].Sensitivity / 100 : 1;
                    var values = Enumerable.Range(0, wells).Select(well => (_owner.BackgroundIntensity
                        + _owner.SignalIntensity * signal(well) * DyeShare(well, channel)) * gain / AppConsts.DefaultGain * pmt).ToArray();
                    // A proportion run reads each quarter of its cycles at its gear; other runs read
                    // at the first gear that holds the brightest well.
                    bool byQuarter = command.Mode == RunMode.ScanFlrProportion;
                    int gear = byQuarter ? cycle * 4 / CycleCount(command) + 1 : 1;
                    while (!byQuarter && gear < 4 && values.Max() / _owner.GearFactors[gear - 1] > FullScale)
                    {
                        gear++;
                    }
                    double k = channel < _owner.Proportions.Count ? _owner.Proportions[channel] : 1;
                    var body = new BodyWriter().Byte(command.StageIndex).UInt16(cycle).Byte(channel).Byte(gain)
                        .Byte(gear).Int32((int)Math.Round(k * 1000)).Temp(temp).Temp(temp).Byte(AppConsts.RawFlrCount);
                    foreach (double value in values)
                    {
                        for (int read = 0; read < AppConsts.RawFlrCount; read++)
                        {
                            body.Int32((int)Math.Round(Math.Min(FullScale, value / _owner.GearFactors[gear - 1])));
                        }
                    }
                    Emit(ProtocolTypes.Detection, body.ToArray(), _owner.TickMilliseconds);
                }
            }

            void Runtime(StageCommand command, int step, int cycle, double target, double real, double cover, int secondsLeft, int pause = -1)
            {
                var body = new BodyWriter().Byte(command.StageIndex).Byte(step).UInt16(cycle).UInt16(CycleCount(command))
                    .Temp(target).Temp(real).Temp(_owner.IsCoverEnabled ? cover : AppConsts.RoomTemp).Byte(0).Int32(secondsLeft);
                Emit(ProtocolTypes.ParamsSetting, body.ToArray(), pause < 0 ? _owner.TickMilliseconds : pause);
            }

            void Emit(ProtocolTypes command, byte[] body, int pause)
            {
                lock (_owner._lock)
                {
                    Check();
                    _owner.Send((char)command, body);
                }
                // Waits in short slices so a stop is seen at once.
                int deadline = Environment.TickCount + pause;
                do
                {
                    Thread.Sleep(Math.Max(0, Math.Min(50, unchecked(deadline - Environment.TickCount))));
                    lock (_owner._lock)
                    {
                        Check();
                    }
                }
                while (unchecked(deadline - Environment.TickCount) > 0);
            }

            int CycleCount(StageCommand command)
            {
                lock (_owner._lock)
                {
                    return command.CycleCount;
                }
            }

            /// <summary>
            /// Whether a skip of the stage was asked; with take, the request is consumed.
            /// </summary>
            bool TakeSkip(bool take = true)
            {
                lock (_owner._lock)
                {
                    Check();
                    bool skip = _owner._skipStage;
                    if (take)
                    {
                        _owner._skipStage = false;
                    }
                    return skip;
                }
            }

            /// <summary>
            /// Throws OperationCanceledException when the run was stopped. Called under the lock.
            /// </summary>
            public void Check()
            {
                if (_owner._generation != _generation)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        /// <summary>
        /// A stage command as SendRunStageProtocol sends it.
        /// </summary>
        class StageCommand
        {
            public int StageIndex, RunStageIndex, BeginStepIndex, CycleCount, RunningCycle, PreTemp;
            public RunMode Mode;
            public List<StepCommand> Steps = new List<StepCommand>();

            public static StageCommand Read(BodyReader body)
            {
                var command = new StageCommand
                {
                    StageIndex = body.Byte(),
                    RunStageIndex = body.Byte(),
                    BeginStepIndex = body.Byte(),
                    Mode = (RunMode)body.Byte(),
                    CycleCount = body.UInt16(),
                };
                body.Byte();
                command.PreTemp = body.Int16();
                int steps = body.Byte();
                for (int i = 0; i < steps; i++)
                {
                    var step = new StepCommand { TargetTemp = body.Temp(), RampRate = body.UInt16() / 100.0, HoldingSeconds = body.UInt16() };
                    int flags = body.Byte();
                    step.IsScan = (flags & 1) != 0;
                    step.IsDissociation = (flags & 2) != 0;
                    step.StepTemp = body.UInt16() / 100.0;
                    step.StartTemp = body.Temp();
                    command.Steps.Add(step);
                }
                Check(command.Steps.Count > 0 && command.CycleCount > 0, Refused);
                return command;
            }
        }

        class StepCommand
        {
            public double TargetTemp, RampRate, StepTemp, StartTemp;
            public int HoldingSeconds;
            public bool IsScan, IsDissociation;

            public bool HoldForever
            {
                get { return HoldingSeconds == SendRunStageProtocol.HoldForever; }
            }
        }
        #endregion
    }
}
