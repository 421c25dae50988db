using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Sends one packet of a firmware image. Request: packet number (4 bytes, big-endian, from
    /// 1), the content (the last packet is padded with zeros). Reply: the packet number.
    /// </summary>
    public class SendUpdateDataProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SendUpdateData; } }

        public byte[] packetNo { get; set; }

        public byte[] fileContent { get; set; }

        public byte[] packetNoCallBack { get; private set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (fileContent == null)
            {
                throw new InvalidOperationException("fileContent is not set.");
            }
            body.Bytes(Number4(packetNo, "packetNo")).Bytes(fileContent);
        }

        protected override void ReadReply(BodyReader reply)
        {
            packetNoCallBack = reply.Bytes(4);
        }
    }
}
