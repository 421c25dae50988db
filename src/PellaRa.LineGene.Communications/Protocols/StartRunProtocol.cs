namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Starts the run of the stage commands sent; refused when none were sent. Request: tube mode
    /// (1 byte). No reply data.
    /// </summary>
    public class StartRunProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.StartRun; } }

        public bool IsTubeMode { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.Bool(IsTubeMode);
        }
    }
}
