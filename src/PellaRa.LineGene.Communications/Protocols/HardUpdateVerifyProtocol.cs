namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Ends the upload of a firmware image. Request: XOR of all its bytes. Reply: the XOR of the bytes
    /// the instrument received.
    /// </summary>
    public class HardUpdateVerifyProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.HardUpdateVerify; } }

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
