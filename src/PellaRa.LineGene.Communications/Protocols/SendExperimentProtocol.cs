using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Sends one packet of an experiment file. Request: packet number (4 bytes, big-endian, from
    /// 1), count of valid bytes (4 bytes, big-endian), the content. Reply: the packet number.
    /// </summary>
    public class SendExperimentProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SendExperiment; } }

        public byte[] packetNo { get; set; }

        /// <summary>
        /// Valid bytes of the content; the whole content when not set.
        /// </summary>
        public byte[] fileLenth { get; set; }

        public byte[] fileContent { get; set; }

        public byte[] packetNoCallBack { get; private set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (fileContent == null)
            {
                throw new InvalidOperationException("fileContent is not set.");
            }
            body.Bytes(Number4(packetNo, "packetNo"));
            if (fileLenth != null)
            {
                body.Bytes(Number4(fileLenth, "fileLenth"));
            }
            else
            {
                body.Int32(fileContent.Length);
            }
            body.Bytes(fileContent);
        }

        protected override void ReadReply(BodyReader reply)
        {
            packetNoCallBack = reply.Bytes(4);
        }
    }
}
