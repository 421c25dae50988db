namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Starts the Y-axis (horizontal) adjustment. No data either way.
    /// </summary>
    public class AdjustYAxisProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.AdjustYAxis; } }
    }
}
