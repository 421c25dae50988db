namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Reads the serial number. Reply: the serial number.
    /// </summary>
    public class ReadSerialNoProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.ReadSerialNo; } }

        public string SerialNo { get; private set; }

        protected override void ReadReply(BodyReader reply)
        {
            SerialNo = reply.String();
        }
    }
}
