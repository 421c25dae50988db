/*
 * Fills the handshake results from the reply, reading fields in wire order. Each BodyReader call
 * consumes its bytes, so the order of the reads must match the reply layout.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Handshake. Reply: instrument version, plate code, channel count (0 = unknown), need-dry
    /// flag, firmware version.
    /// </summary>
    public class ConnectProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.Connect; } }

        public int InstrumentVersion { get; private set; }

        public PlateType PlateType { get; private set; }

        public int ChannelCount { get; private set; }

        public bool IsNeedDry { get; private set; }

        public string FirmwareVersion { get; private set; }

        protected override void ReadReply(BodyReader reply)
        {
            InstrumentVersion = reply.Byte();
            PlateType = PlateTypeCodes.FromCode(reply.Byte());
            // Stored as received; 0 means the instrument did not report its channel count.
            ChannelCount = reply.Byte();
            IsNeedDry = reply.Bool();
            FirmwareVersion = reply.String();
        }
    }
}
