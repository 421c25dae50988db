namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Sets the buzzer of the run end. Request: enabled flag, seconds.
    /// </summary>
    public class SetAlarmModeProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetAlarmMode; } }

        public bool IsAlarmEnabled { get; set; }

        public byte AlarmSeconds { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.Bool(IsAlarmEnabled).Byte(AlarmSeconds);
        }
    }
}
