namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Packet command codes (ASCII letters, see <see cref="Packet"/>). Upper-case letters read
    /// something or act; the lower-case partner sets or sends it.
    /// </summary>
    public enum ProtocolTypes
    {
        #region Packets the instrument sends on its own
        /// <summary>
        /// Runtime report, once per instrument second of a run (PacketParser.ParseRuntimeInfo).
        /// </summary>
        ParamsSetting = 't',

        /// <summary>
        /// Fluorescence of one channel at one scan (PacketParser.ParseFluorescence).
        /// </summary>
        Detection = 'l',

        /// <summary>
        /// Run end or drying end: body[0] '0' run end, '1' drying end; body[1] the code of what
        /// ended (StartRun or Drying).
        /// </summary>
        Controll = 'd',

        /// <summary>
        /// Instrument state report: body[0] is an InstrumentFaltType code.
        /// </summary>
        AdjustXRethodOrigin = 'o',

        /// <summary>
        /// Result of an X-axis (optical origin) adjustment (PacketParser.ParseOriginInfo).
        /// </summary>
        AdjustXMoveStep = 'x',

        /// <summary>
        /// Code of a drying, carried in the body of a Controll packet.
        /// </summary>
        Drying = 'y',
        #endregion

        #region Requests (the reply has the same code)
        Connect = 'C',
        ReadSerialNo = 'N',
        SetSerialNo = 'n',
        ReadRunTime = 'R',
        ClearRunTime = 'r',
        AdjustYAxis = 'Y',
        AdjustXAxis = 'X',
        ReadPMTInfo = 'P',
        SetPMTInfo = 'p',
        ReadCurrent = 'I',
        SetCurrent = 'i',
        ReadPRTInfo = 'K',
        SetProportionInfo = 'k',
        SetChannelGain = 'G',
        OpenCover = 'O',
        SendLight = 'L',
        SetAlarmMode = 'A',
        SetCoverTempOrTubeVolume = 'H',
        SendRunStage = 'S',
        StartRun = 'B',
        StopRun = 'E',
        PlusAndMinusCycle = 'c',
        SkipCurrentRunStage = 'J',
        SetRemainingTime = 'T',
        Login = 'U',
        SendExperimentRequest = 'F',
        SendExperiment = 'f',
        SendExperimentVerify = 'V',
        HardUpdate = 'W',
        SendUpdateData = 'w',
        HardUpdateVerify = 'v',
        #endregion
    }
}
