namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Asks to start a firmware upgrade.
    /// </summary>
    public class HardUpdateProtocol : TransferRequestProtocol
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.HardUpdate; } }
    }
}
