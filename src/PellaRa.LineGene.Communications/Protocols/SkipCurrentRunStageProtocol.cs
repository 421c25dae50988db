namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Ends the current program stage of the run and goes on with the next. No data either way.
    /// </summary>
    public class SkipCurrentRunStageProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SkipCurrentRunStage; } }
    }
}
