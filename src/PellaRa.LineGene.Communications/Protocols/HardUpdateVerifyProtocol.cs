namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Ends the upload of a firmware image.
    /// </summary>
    public class HardUpdateVerifyProtocol : TransferVerifyProtocol
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.HardUpdateVerify; } }
    }
}
