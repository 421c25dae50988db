/*
 * Builds the SetCurrent request from a CurrentCollection. ProtocolBase.Execute calls WriteRequest
 * before the exchange, so an unset collection throws before anything is sent.
 */
using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Writes the LED currents, laid out as ReadCurrentProtocol reads them.
    /// </summary>
    public class SetCurrentProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetCurrent; } }

        public CurrentCollection CurrentInfo { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (CurrentInfo == null)
            {
                throw new InvalidOperationException("CurrentInfo is not set.");
            }
            body.Byte(CurrentInfo.Count);
            // Entries go out in collection order, so position i lines up with the position read
            // back.
            foreach (var current in CurrentInfo)
            {
                body.UInt16(current);
            }
        }
    }
}
