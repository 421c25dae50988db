using PellaRa.LineGene.Communications;
using PellaRa.LineGene.Models;
using System;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// Instrument state such as PMT, CurrentInfo, PRT and HasRunMinutes is filled by the matching
    /// Read methods, so read before relying on the properties.
    /// </summary>
    public interface IInstrument
    {
        /// <summary>
        /// 仪器是否已连接
        /// </summary>
        Boolean IsConnected { get; }

        /// <summary>
        /// 仪器是否已保持活动(心跳)
        /// </summary>
        Boolean IsKeepAlive { get; set; }

        /// <summary>
        /// 连接的仪器相关信息，如果仪器还未连接，则当前属性为Null
        /// </summary>
        InstrumentAddress ConnectedAddress { get; }

        #region 仪器属性
        /// <summary>
        /// 仪器序列号
        /// </summary>
        String SerialNo { get; }

        /// <summary>
        /// 固件版本
        /// </summary>
        string FirmwareVersion { get; }

        /// <summary>
        /// 仪器对应的板子类型
        /// </summary>
        PlateType PlateType { get; }

        /// <summary>
        /// 可用的通道数
        /// </summary>
        int ChannelCount { get; }

        /// <summary>
        /// 仪器功能，不同机型的功能可能不一样
        /// </summary>
        InstrumentFeature InstFeature { get; }

        /// <summary>
        /// 标识需要更新一些参数
        /// </summary>
        void SetMustUpdateState();
        #endregion 仪器属性

        #region 仪器参数
        /// <summary>
        /// PMT参数
        /// </summary>
        PMTInfoCollection PMT { get; }

        /// <summary>
        /// 电流参数集合
        /// </summary>
        CurrentCollection CurrentInfo { get; }

        /// <summary>
        /// 荧光信号比例
        /// </summary>
        ProportionCollection PRT { get; }

        /// <summary>
        /// 累计运行时间，某些机型不支持该指令，则该值为无效值。
        /// 如果该指令读取报错,怎该值为-1
        /// </summary>
        int HasRunMinutes { get; }

        /// <summary>
        /// 仪器是否正在干燥中(暂时该方法不可用)
        /// </summary>
        Boolean IsDrying { get; }

        /// <summary>
        /// 仪器是否正在使用中
        /// </summary>
        Boolean IsBusy { get; }

        /// <summary>
        /// 是否已经开启守护进程
        /// </summary>
        Boolean IsGuardTaskStarted { get; }
        #endregion 仪器参数

        /// <summary>
        /// 运行上下文信息
        /// </summary>
        IExperimentRunContext RunContext { get; }

        /// <summary>
        /// 连接仪器
        /// </summary>
        /// <param name="address"></param>
        Boolean Connect(InstrumentAddress address);

        /// <summary>
        /// 关闭连接
        /// </summary>
        void Close();

        /// <summary>
        /// 创建实验运行控制器
        /// </summary>
        /// <returns></returns>
        IExperimentRunController CreateController(Experiment exper);

        /// <summary>
        /// 仪器是否已连接
        /// </summary>
        Boolean IsInstrumentConnected();

        /// <summary>
        /// 仪器是否需要干燥
        /// </summary>
        Boolean IsNeedDry();

        /// <summary>
        /// (暂时该方法不可用)
        /// 发送干燥命令
        /// </summary>
        void SendDry(Action dryEndCallback);

        /// <summary>
        /// 读取运行分钟
        /// 在测序仪上是工作秒数,老机型是工作分钟数
        /// 本方法会根据机型进行读取，最终的结果，将保存在属性HasRunMinutes中。(推荐使用HasRunMinutes属性)
        /// </summary>
        int ReadRunMinutes();

        /// <summary>
        /// 读取仪器序列号
        /// </summary>
        String ReadSerialNo();

        /// <summary>
        /// Y轴(水平方向自动校正-测序仪专用,该方法会禁用批处理管理器)
        /// </summary>
        void AdjustYAxis();

        /// <summary>
        /// X轴(垂直方向自动校正-测序仪专用,该方法会禁用批处理管理器)
        /// </summary>
        void AdjustXAxis(byte[] selectedChannels, Action<int[,]> resultCallback);

        /// <summary>
        /// 设置仪器序列号
        /// </summary>
        /// <param name="serialNo"></param>
        void SetSerialNo(string serialNo);

        /// <summary>
        /// 读取PMT参数
        /// 本方法会根据机型进行读取，最终的结果，将保存在属性PMT中。(推荐使用PMT属性)
        /// </summary>
        PMTInfoCollection ReadPMTInfo();

        /// <summary>
        /// 设置PMT参数
        /// </summary>
        void SetPMTInfo(PMTInfoCollection pmtInfo);

        /// <summary>
        /// 读取电流参数
        /// 本方法会根据机型进行读取，最终的结果，将保存在属性CurrentInfo中。(推荐使用CurrentInfo属性)
        /// </summary>
        CurrentCollection ReadCurrentInfo();

        /// <summary>
        /// 设置电流参数
        /// </summary>
        void SetCurrentInfo(CurrentCollection currentInfo);

        /// <summary>
        /// 设置通道增益值(LED)
        /// </summary>
        void SetChannelGain(byte[] gains);

        /// <summary>
        /// 重置运行时间
        /// </summary>
        void ResetRunTime();

        /// <summary>
        /// 开盖
        /// </summary>
        void OpenCover();

        /// <summary>
        /// 读取分光比例系数
        /// 本方法会根据机型进行读取，最终的结果，将保存在属性PRT中。(推荐使用PRT属性)
        /// </summary>
        /// <returns></returns>
        ProportionCollection ReadPRTInfo();

        /// <summary>
        /// 设置分光比例系数
        /// </summary>
        /// <param name="pptInfo"></param>
        void SetProportion(ProportionCollection pptInfo);
    }
}
