namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Ends the upload of an experiment file.
    /// </summary>
    public class SendExperimentVerifyProtocol : TransferVerifyProtocol
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SendExperimentVerify; } }
    }
}
