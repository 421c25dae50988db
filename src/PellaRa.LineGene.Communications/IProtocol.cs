namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// One instrument command: set its inputs, call Execute, read its outputs.
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// Sends the request and reads the reply. Throws TimeoutException when no reply comes in
        /// time and CommunicationException when the reply is a refusal or cannot be read.
        /// </summary>
        void Execute();
    }
}
