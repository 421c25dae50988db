namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Reads the total run time of the instrument. Reply: minutes (4 bytes).
    /// </summary>
    public class ReadRunTimeProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.ReadRunTime; } }

        public int RunMinutes { get; private set; }

        protected override void ReadReply(BodyReader reply)
        {
            RunMinutes = reply.Int32();
        }
    }
}
