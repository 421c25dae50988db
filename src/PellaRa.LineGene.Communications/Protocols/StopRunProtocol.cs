namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Stops a run and drops the stage commands sent. No data either way.
    /// </summary>
    public class StopRunProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.StopRun; } }
    }
}
