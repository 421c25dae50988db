namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Asks to start the upload of a file. Request: file length (4 bytes, big-endian). Reply: 1 ready,
    /// 0 not ready.
    /// </summary>
    public abstract class TransferRequestProtocol : ProtocolBase
    {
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

    /// <summary>
    /// Ends the upload of a file. Request: XOR of all its bytes. Reply: the XOR of the bytes the
    /// instrument received.
    /// </summary>
    public abstract class TransferVerifyProtocol : ProtocolBase
    {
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
