namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Reads the proportion coefficients. Reply: channel count, then per channel the coefficient
    /// in thousandths (4 bytes).
    /// </summary>
    public class ReadPRTInfoProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.ReadPRTInfo; } }

        public ProportionCollection PRTInfo { get; private set; }

        protected override void ReadReply(BodyReader reply)
        {
            var proportions = new ProportionCollection();
            int count = reply.Byte();
            for (int i = 0; i < count; i++)
            {
                proportions.Add(reply.Int32() / 1000.0);
            }
            PRTInfo = proportions;
        }
    }
}
