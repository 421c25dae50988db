namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Reads the LED currents. Reply: channel count, then per channel mA (2 bytes).
    /// </summary>
    public class ReadCurrentProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.ReadCurrent; } }

        public CurrentCollection CurrentInfo { get; private set; }

        protected override void ReadReply(BodyReader reply)
        {
            var currents = new CurrentCollection();
            int count = reply.Byte();
            for (int i = 0; i < count; i++)
            {
                currents.Add(reply.UInt16());
            }
            CurrentInfo = currents;
        }
    }
}
