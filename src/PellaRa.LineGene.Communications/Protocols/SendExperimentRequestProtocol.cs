namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Asks to start an experiment file upload.
    /// </summary>
    public class SendExperimentRequestProtocol : TransferRequestProtocol
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SendExperimentRequest; } }
    }
}
