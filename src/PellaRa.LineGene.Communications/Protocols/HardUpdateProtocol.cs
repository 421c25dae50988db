namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Asks to start a firmware upgrade. Request: file length (4 bytes, big-endian). Reply: 1 ready, 0 not
    /// ready.
    /// </summary>
    public class HardUpdateProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.HardUpdate; } }

        public byte[] fileLenth { get; set; }

        public int callbackResult { get; private set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.Bytes(Number4(fileLenth, "fileLenth"));
        }

        protected override void ReadReply(BodyReader reply)
        {
            callbackResult = reply.Byte();
        }
    }
}
