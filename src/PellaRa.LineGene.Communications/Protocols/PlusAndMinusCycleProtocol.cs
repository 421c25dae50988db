namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Adds or removes one cycle of the running stage. Request: 1 add, 0 remove.
    /// </summary>
    public class PlusAndMinusCycleProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.PlusAndMinusCycle; } }

        public bool IsPlusCycle { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.Bool(IsPlusCycle);
        }
    }
}
