/*
 * Drives one instrument over an IConnection, combining synchronous request/response protocol calls
 * with a background guard loop. Connect resets cached values, opens the connection, runs the
 * handshake for firmware and channel data, reads the serial number, builds the instrument feature
 * and starts the guard task. Every 333 ms the guard loop runs queued guard actions (response
 * timeouts) and passes new unsolicited packets through the PacketHandlers chain. After about 8 s
 * of silence it re-sends the handshake, and it closes the connection if nothing arrives. Long
 * operations such as X-axis calibration and drying store a callback that a packet handler or a
 * timeout fires once. Close clears the connected flag and blocks until the guard task has ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Communications.Protocols;
using PellaRa.LineGene.Models;
using ConnectProtocol = PellaRa.LineGene.Communications.Protocols.ConnectProtocol;

namespace PellaRa.LineGene.Services.Impl
{
    public class GenericInstrument : IInstrumentEx, IInstrument
    {
        #region Properties

        /// <summary>
        /// 连接的仪器地址
        /// </summary>
        public InstrumentAddress ConnectedAddress { get; private set; }

        /// <summary>
        /// 当前连接状态
        /// </summary>
        bool _isConnected;

        /// <summary>
        /// The connection is shared by the synchronous protocol calls on the caller's thread and by
        /// the guard task.
        /// </summary>
        IConnection _conn;

        /// <summary>
        /// Non-null exactly while the guard loop is alive. The loop sets it to null on exit, Close
        /// waits for that, and StartGuardTask refuses to start a second loop while it is set.
        /// </summary>
        Task _guardTask;

        /// <summary>
        /// 是否后台任务已启动
        /// </summary>
        public bool IsGuardTaskStarted { get; set; } 

        public IConnection Conn { get { return _conn; } }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnected { get { return _isConnected && Conn.IsOpen; } }

        /// <summary>
        /// 是否保持连接
        /// </summary>
        public bool IsKeepAlive { get; set; } 

        /// <summary>
        /// 当前仪器已经运行的总时间（分钟）
        /// </summary>
        public int HasRunMinutes { get; private set; }

        /// <summary>
        /// 仪器的序列号
        /// </summary>
        public string SerialNo { get; private set; }

        /// <summary>
        /// 仪器固件版本
        /// </summary>
        public string FirmwareVersion { get; private set; }

        /// <summary>
        /// 支持的PCR板类型
        /// </summary>
        public PlateType PlateType { get { return InstFeature.PlateType; } }

        /// <summary>
        /// 仪器通道个数
        /// </summary>
        public int ChannelCount { get { return InstFeature.ChannelCount; } }

        /// <summary>
        /// Set only in Connect, after the handshake and the serial number read both succeed.
        /// PlateType and ChannelCount are read through it.
        /// </summary>
        public InstrumentFeature InstFeature { get; private set; }

        /// <summary>
        /// PMT 值
        /// </summary>
        public PMTInfoCollection PMT { get; private set; }

        /// <summary>
        /// Current值
        /// </summary>
        public CurrentCollection CurrentInfo { get; private set; }

        /// <summary>
        /// Proportion值
        /// </summary>
        public ProportionCollection PRT { get; private set; }
    
        /// <summary>
        /// 是否正在干燥
        /// </summary>
        public bool IsDrying { get; private set; }

        /// <summary>
        /// A disconnected instrument is never busy, even if IsDrying or the run context says
        /// otherwise. Once connected, drying or a running run context makes it busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (!IsConnected) return false;
                if (IsDrying) return true;
                if (RunContext != null && RunContext.IsRunning) return true;
                return false;
            }
        }

        /// <summary>
        /// 收到数据包后的处理器集
        /// </summary>
        public IList<Action<HandlePacketContext>> PacketHandlers { get; private set; }

        #endregion

        public GenericInstrument()
            : this(new SerialConnection())
        {
        }

        public GenericInstrument(IConnection conn)
        {
            // Handlers run in list order for each packet until one sets Handled, so X-axis replies
            // are checked before drying-end replies.
            PacketHandlers = new List<Action<HandlePacketContext>>();
            PacketHandlers.Add(AdjustXAxisRespone);
            PacketHandlers.Add(DryEndRespone);
            _conn = conn;
            IsKeepAlive = true;
            // An already open connection is treated as connected and the guard starts at once. No
            // handshake runs, so SerialNo, FirmwareVersion and InstFeature stay unset.
            if (conn.IsOpen)
            {
                _isConnected = true;
                StartGuardTask();
            }
        }

        public bool Connect(InstrumentAddress address)
        {
            // A live guard task means an earlier session. Close blocks until it ends, so
            // StartGuardTask below does not throw.
            if (_guardTask != null)
            {
                Close();
            }

            // Cached values from any earlier instrument are cleared before the new connection is
            // made.
            SerialNo = null;
            HasRunMinutes = 0;
            PMT = null;
            IsDrying = false;
            FirmwareVersion = null;

            ConnectionFactory.Connect(address, _conn);
            ConnectedAddress = address;
            // The flag is set before the protocol calls because ReadSerialNo goes through
            // CheckConnected, which needs it.
            _isConnected = true;
            var connProtocol = _conn.CreateProtocol<ConnectProtocol>();
            try
            {
                connProtocol.Execute();
                FirmwareVersion = connProtocol.FirmwareVersion;
            }
            catch (Exception)
            {
                // On failure the connection is closed and false is returned. No guard task exists
                // yet, so Close returns at once.
                Close();
                return false;
            }

            try
            {
                ReadSerialNo();
            }
            catch (Exception)
            {
                Close();
                return false;
            }
            // The channel count comes from the handshake when it is positive and otherwise from
            // the serial number. This is why the serial number is read before this point.
            byte channelCount = (byte)(connProtocol.ChannelCount > 0 ? connProtocol.ChannelCount : PcrInstrument.GetInstrumentChannelCount(SerialNo));
            _conn.InstFeature = new InstrumentFeature(connProtocol.InstrumentVersion, connProtocol.PlateType, channelCount);
            InstFeature = _conn.InstFeature;
            if (_isConnected)
            {
                StartGuardTask();
            }
            return true;
        }

        #region 后台任务

        /// <summary>
        /// 开始连接后台
        /// </summary>
        void StartGuardTask()
        {
            // Starting clears leftover guard actions, so timeouts pending from an earlier session
            // are dropped without firing.
            if (_guardTask != null)
            {
                throw new Exception("Guard task is running. Cannot start anthoer guard task.");
            }
            _guardActions.Clear();
            _guardTask = new Task(GuardTask);
            _guardTask.Start();
        }

        /// <summary>
        /// 接收指令集并提交给ReceivedPacket事件
        /// 每333毫秒接收一次包缓冲区的数据包
        /// </summary>
        void GuardTask()
        {
            // The guard loop notices activity by comparing this received-packet count, not by
            // reading packets directly.
            long tickPacketCount = _conn.ReceivedPacketCount;
            int timeoutCount = 0;

            try
            {
                while (IsConnected)
                {
                    ProcessGuardAction();
                    // Each pass takes 333 ms. The silence check needs timeoutCount > 24, i.e. 25
                    // silent passes ≈ 8.3 s.
                    Thread.Sleep(300 + 33);
                    // Checked again after sleeping, because Close may have run during the sleep.
                    if (_guardTask == null || !IsConnected)
                        break;

                    // Any change in the count resets the silence counter and dispatches the new
                    // packets.
                    if (tickPacketCount != _conn.ReceivedPacketCount)
                    {
                        timeoutCount = 0;
                        tickPacketCount = _conn.ReceivedPacketCount;
                        ProcessReceivedPackets();
                    }
                    else
                    {
                        timeoutCount++;
                    }
                    if (timeoutCount > 24 
                        && IsKeepAlive && IsConnected)
                    {
                        //如果8秒钟内没有收到任何数据
                        try
                        {
                            // The connection is reset and the handshake re-sent as a probe, with
                            // failures ignored. If still no packet has arrived since the last
                            // count, the connection is closed and the loop ends; otherwise silence
                            // counting starts over.
                            if (Conn.IsOpen)
                            {
                                _conn.Reset();
                                _conn.CreateProtocol<ConnectProtocol>().Execute();
                            }
                        }
                        catch (Exception)
                        {
                            //do nothing
                        }

                        if (tickPacketCount == _conn.ReceivedPacketCount)
                        {
                            Conn.Close();
                            break;
                        }
                        timeoutCount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception ends the loop: it is logged and the connection is
                // closed.
                logger.Error(ex);
                if (Conn.IsOpen)
                {
                    Conn.Close();
                }
            }
            // The field is cleared before one last pass over the guard actions. Timeout actions
            // see the null task and fire, so waiting callers get their timeout answer after
            // disconnection.
            _guardTask = null;
            ProcessGuardAction();
        }

        private void ProcessGuardAction()
        {
            if (_guardActions.Count > 0)
            {
                // The loop walks a snapshot so actions can be removed during it. An action that
                // returns true or throws is removed; one that returns false stays for the next
                // pass.
                foreach (var action in _guardActions.ToArray())
                {
                    try
                    {
                        if (action.Invoke())
                        {
                            _guardActions.Remove(action);
                        }
                    }
                    catch (Exception ex)
                    {
                        _guardActions.Remove(action);
                        logger.Error(ex);
                    }
                }
            }
        }

        private void ProcessReceivedPackets()
        {
            // Only packets of these five command types are taken from the connection here.
            IList<Packet> packets = _conn.ReadReceivedPackets(x => x.Command == (char)ProtocolTypes.ParamsSetting
                || x.Command == (char)ProtocolTypes.Controll
                || x.Command == (char)ProtocolTypes.Detection
                || x.Command == (char)ProtocolTypes.AdjustXRethodOrigin
                || x.Command == (char)ProtocolTypes.AdjustXMoveStep
                , false);
            // Handlers are snapshotted and each packet gets its own context. A throwing handler is
            // logged and the next one is tried. A packet no handler claims is logged as discarded.
            var handlers = PacketHandlers.ToArray();
            foreach (var packet in packets)
            {
            
                var ctx = new HandlePacketContext(packet);
                foreach (var handler in handlers)
                {
                    try
                    {
                        handler(ctx);
                        if (ctx.Handled) break;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
                if (!ctx.Handled)
                {
                    logger.Error("Packet(command={0}) is discard.", (ProtocolTypes)ctx.Packet.Command);
                }
            }
        }

        #endregion

        /// <summary>
        /// 检查仪器是否已连接。如果未连接则抛出异常
        /// </summary>
        void CheckConnected()
        {
            // Connected means both the local flag is set and the connection reports open.
            if (!IsConnected)
            {
                throw new Exception(I18nHelper.GetMessage("RunSettingControl.StartRunCheckResult.NotConnectInstrument"));
            }
        }

        public T CreateProtocol<T>() where T : IProtocol
        {
            return _conn.CreateProtocol<T>();
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void Close()
        {
            logger.Debug("close connection");
            // The flag is cleared first so the guard loop's IsConnected checks end it. The method
            // then polls every 10 ms until the loop has cleared _guardTask; with no guard task it
            // returns immediately.
            _isConnected = false;
            Conn.Close();
            while (_guardTask != null)
            {
                Thread.Sleep(10);
            }
        }

        public IExperimentRunController CreateController(Experiment exper)
        {
            // Each call replaces RunContext, which IsBusy reads. The context and controller hold
            // references to each other.
            var runContext = new ExperimentRunContext(exper, this);
            var controller = new ExperimentRunController(runContext);
            runContext.Controller = controller;
            RunContext = runContext;
            return controller;
        }



        #region IInstrumentEx Members

        /// <summary>
        /// 等到有返回值之后才返回。
        /// </summary>
        /// <exception cref="Exception">
        /// <para>未连接仪器引起的。</para>
        /// </exception>
        public bool IsNeedDry()
        {
            CheckConnected();
            // Runs a fresh handshake synchronously and reports its need-dry flag.
            var pro = _conn.CreateProtocol<ConnectProtocol>();
            pro.Execute();
            return pro.IsNeedDry;
        }

        public void SendDry(Action dryEndCallback)
        {
            CheckConnected();
            // Only stores the callback, replacing any earlier one. DryEndRespone calls it when the
            // drying-end packet arrives.
            _dryEndCallback = dryEndCallback;
        }

        Action _dryEndCallback;

        void DryEndRespone(HandlePacketContext context)
        {
            // A Controll packet whose second body byte equals the Drying code ends drying. It
            // clears IsDrying, claims the packet and calls the stored callback once.
            if (context.Packet.Command == (char)ProtocolTypes.Controll && context.Packet.Body[1] == (byte)ProtocolTypes.Drying)
            {
                IsDrying = false;
                context.Handled = true;
                if (_dryEndCallback != null)
                {
                    _dryEndCallback();
                    _dryEndCallback = null;
                }
            }
        }

        public string ReadSerialNo()
        {
            CheckConnected();
            var pro = _conn.CreateProtocol<ReadSerialNoProtocol>();
            pro.Execute();
            // The cached serial number is updated only after Execute returns without throwing.
            SerialNo = pro.SerialNo;
            return SerialNo;
        }

        public void SetSerialNo(string serialNo)
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<SetSerialNoProtocol>();
            pro.SerialNo = serialNo;
            pro.Execute();
            // The cache takes the requested value rather than re-reading it from the instrument.
            SerialNo = serialNo;
        }

        public int ReadRunMinutes()
        {
            CheckConnected();
            var pro = _conn.CreateProtocol<ReadRunTimeProtocol>();
            pro.Execute();
            HasRunMinutes = pro.RunMinutes;
            return HasRunMinutes;
        }

        /// <summary>
        /// 清空运行时间
        /// </summary>
        public void ClearRunTime()
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<ClearRunTimeProtocol>();
            pro.Execute();
            HasRunMinutes = 0;
        }
        /// <summary>
        /// 芯片定标
        /// </summary>
        public void AdjustYAxis()
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<AdjustYAxisProtocol>();
            pro.Execute();
        }

        /// <summary>
        /// 光学原点定标,定标需要2~3分钟的时间，耗时较长，仅定标选择的通道。
        /// （上位机显示的通道1~4，这里是0~3）
        /// </summary>
        public void AdjustXAxis(byte[] selectedChannels, Action<int[,]> resultCallback)
        {
            CheckConnected();
            _adjustXAxisResultCallback = resultCallback;
            var pro = Conn.CreateProtocol<AdjustXAxisProtocol>();
            // Indexed by channel number 0–7, e.g. selectedChannels {0, 2} sets entries 0 and 2. A
            // channel of 8 or more throws IndexOutOfRangeException.
            bool[] selected = new bool[8];
            foreach (var item in selectedChannels)
            {
                selected[item] = true;
            }
            pro.ChannelSelected = selected;
            pro.Execute();

            // If no AdjustXMoveStep reply clears the callback within 120 s, or the guard task ends
            // first, the callback is cleared and called with null. Once the reply handler has
            // cleared the field, the predicate cancels the timeout silently.
            AddResponeTimeout(120, () =>
            {
                _adjustXAxisResultCallback = null;
                resultCallback(null);
            },
            () => _adjustXAxisResultCallback == null
            );
        }

        Action<int[,]> _adjustXAxisResultCallback;

        void AdjustXAxisRespone(HandlePacketContext context)
        {
            if (context.Packet.Command == (char)ProtocolTypes.AdjustXMoveStep)
            {
                context.Handled = true;
                // The origin info is parsed even when no callback is waiting; a callback is called
                // at most once.
                int[,] originInfo = PacketParser.ParseOriginInfo(context.Packet);
                if (_adjustXAxisResultCallback != null)
                {
                    _adjustXAxisResultCallback(originInfo);
                    _adjustXAxisResultCallback = null;
                }
            }
        }

        /// <summary>
        /// 读取8个通道的PMT值
        /// </summary>
        public PMTInfoCollection ReadPMTInfo()
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<ReadPMTInfoProtocol>();
            pro.Execute();
            PMT = pro.PMTInfo;
            return pro.PMTInfo;
        }

        /// <summary>
        /// 设定8个通道的PMT值
        /// </summary>
        public void SetPMTInfo(PMTInfoCollection pmtInfo)
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<SetPMTInfoProtocol>();
            pro.PMTInfo = pmtInfo;
            pro.Execute();
            PMT = pmtInfo;
        }

        /// <summary>
        /// 读取电流值
        /// </summary>
        /// <returns></returns>
        public CurrentCollection ReadCurrentInfo()
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<ReadCurrentProtocol>();
            pro.Execute();
            // Both the cached property and the return value come from the same protocol result.
            CurrentInfo = pro.CurrentInfo;
            return pro.CurrentInfo;
        }

        /// <summary>
        /// 设定电流值
        /// </summary>
        /// <param name="currentInfo"></param>
        public void SetCurrentInfo(CurrentCollection currentInfo)
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<SetCurrentProtocol>();
            pro.CurrentInfo = currentInfo;
            pro.Execute();
            CurrentInfo = currentInfo;
        }

        /// <summary>
        /// 读取比例系数
        /// </summary>
        public ProportionCollection ReadPRTInfo()
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<ReadPRTInfoProtocol>();
            pro.Execute();
            PRT = pro.PRTInfo;
            return pro.PRTInfo;
        }

        /// <summary>
        /// 设定比例系数
        /// </summary>
        public void SetProportion(ProportionCollection pptInfo)
        {
            var pro = Conn.CreateProtocol<SetProportionInfoProtocol>();
            pro.PptInfoList = pptInfo;
            pro.Execute();
            // The cache takes the passed collection once Execute returns.
            PRT = pptInfo;
        }

        /// <summary>
        /// 设定上位机Gain
        /// </summary>
        /// <param name="gains">chain index和gain</param>
        public void SetChannelGain(byte[] gains)
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<SetChannelGainProtocol>();
            pro.Gains = gains;
            pro.Execute();
        }

        /// <summary>
        /// 重新整理运行时间
        /// </summary>
        public void ResetRunTime()
        {
            CheckConnected();
            // Clearing and then reading back makes HasRunMinutes the instrument's own value after
            // the clear, whereas ClearRunTime just assumes 0.
            var clearPro = _conn.CreateProtocol<ClearRunTimeProtocol>();
            clearPro.Execute();
            var readPro = _conn.CreateProtocol<ReadRunTimeProtocol>();
            readPro.Execute();
            HasRunMinutes = readPro.RunMinutes;
        }

        public bool IsInstrumentConnected()
        {
            return IsConnected;
        }

        /// <summary>
        /// 开盖
        /// </summary>
        public void OpenCover()
        {
            CheckConnected();
            var pro = Conn.CreateProtocol<OpenCoverProtocol>();
            pro.Execute();
        }

        private void AddResponeTimeout(int timeoutSeconds, Action timeoutCallback, Func<bool> cancelPredicate = null)
        {
            // The unchecked difference copes with TickCount wrapping. E.g. with deadline
            // 2,147,483,000 and TickCount wrapped to -2,147,483,000, the difference wraps to 1,296
            // > 0, so the timeout fires.
            int deadline = Environment.TickCount + timeoutSeconds * 1000;
            _guardActions.Add(() =>
                {
                    // When the guard task is gone, every pending timeout not yet cancelled fires at
                    // once, so callers always get an answer after disconnecting.
                    if ((_guardTask == null || unchecked(Environment.TickCount - deadline) > 0) && (cancelPredicate == null || !cancelPredicate()))
                    {
                        timeoutCallback();
                        return true;
                    }
                    else
                    {
                        // A true cancel predicate removes the action without calling back;
                        // otherwise the action stays queued.
                        if (cancelPredicate != null && cancelPredicate())
                        {
                            return true;
                        }
                    }
                    return false;
                });
        }
        #endregion

        protected static Commons.Log.ILogger logger = Commons.Log.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each guard action returns true when it is finished and can be dropped. Actions are added
        /// from caller threads and run by the guard loop.
        /// </summary>
        IList<Func<bool>> _guardActions = new List<Func<bool>>();

        /// <summary>
        /// Set by CreateController and read by IsBusy.
        /// </summary>
        public IExperimentRunContext RunContext { get; private set; }

        public void SetMustUpdateState()
        {
        }
    }
}
