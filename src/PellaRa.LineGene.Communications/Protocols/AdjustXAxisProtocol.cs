using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Starts the X-axis (optical origin) adjustment of the selected channels. Request: a channel
    /// bit mask (bit i = channel i). The result comes later as an AdjustXMoveStep packet.
    /// </summary>
    public class AdjustXAxisProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.AdjustXAxis; } }

        /// <summary>
        /// One flag per channel, at most 8.
        /// </summary>
        public bool[] ChannelSelected { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (ChannelSelected == null || ChannelSelected.Length > 8)
            {
                throw new InvalidOperationException("ChannelSelected must hold up to 8 flags.");
            }
            int mask = 0;
            for (int i = 0; i < ChannelSelected.Length; i++)
            {
                if (ChannelSelected[i])
                {
                    mask |= 1 << i;
                }
            }
            body.Byte(mask);
        }
    }
}
