namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Opens the lid. No data either way.
    /// </summary>
    public class OpenCoverProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.OpenCover; } }
    }
}
