namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Starts the run of the stage commands sent; refused when none were sent. No data either way.
    /// </summary>
    public class StartRunProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.StartRun; } }
    }
}
