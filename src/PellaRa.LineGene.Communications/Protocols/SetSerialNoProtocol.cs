namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Writes the serial number. Request: the serial number.
    /// </summary>
    public class SetSerialNoProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetSerialNo; } }

        public string SerialNo { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.String(SerialNo);
        }
    }
}
