using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Writes the LED gains. Request: channel count, then one gain byte per channel.
    /// </summary>
    public class SetChannelGainProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetChannelGain; } }

        /// <summary>
        /// The gain of each channel, by channel index.
        /// </summary>
        public byte[] Gains { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (Gains == null)
            {
                throw new InvalidOperationException("Gains is not set.");
            }
            body.Byte(Gains.Length).Bytes(Gains);
        }
    }
}
