namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Reads the PMT parameters. Reply: channel count, then per channel the sensitivity in tenths
    /// of a percent (2 bytes).
    /// </summary>
    public class ReadPMTInfoProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.ReadPMTInfo; } }

        public PMTInfoCollection PMTInfo { get; private set; }

        protected override void ReadReply(BodyReader reply)
        {
            var pmt = new PMTInfoCollection();
            int count = reply.Byte();
            for (int i = 0; i < count; i++)
            {
                pmt.Add(new PMTInfo { Sensitivity = reply.UInt16() / 10.0 });
            }
            PMTInfo = pmt;
        }
    }
}
