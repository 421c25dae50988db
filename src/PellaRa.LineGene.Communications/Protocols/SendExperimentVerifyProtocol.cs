namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Ends the upload of a experiment file. Request: XOR of all its bytes. Reply: the XOR of the bytes
    /// the instrument received.
    /// </summary>
    public class SendExperimentVerifyProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SendExperimentVerify; } }

        public byte sum { get; set; }

        public byte sumCallback { get; private set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.Byte(sum);
        }

        protected override void ReadReply(BodyReader reply)
        {
            sumCallback = reply.Byte();
        }
    }
}
