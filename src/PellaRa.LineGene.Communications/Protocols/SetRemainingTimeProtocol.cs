namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Tells the instrument the remaining run time it shows. Request: seconds (4 bytes).
    /// </summary>
    public class SetRemainingTimeProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetRemainingTime; } }

        public int remainingTime { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.Int32(remainingTime);
        }
    }
}
