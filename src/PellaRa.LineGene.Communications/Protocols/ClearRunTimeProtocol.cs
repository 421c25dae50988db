namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Clears the total run time of the instrument. No data either way.
    /// </summary>
    public class ClearRunTimeProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.ClearRunTime; } }
    }
}
