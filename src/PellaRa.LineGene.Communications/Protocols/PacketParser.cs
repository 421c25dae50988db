using System;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Reads the packets the instrument sends on its own. Layouts (big-endian, temperatures in
    /// signed hundredths of a degree):
    /// <code>
    /// 't' runtime:      stage, step, cycle (2), cycle count (2), target temp, sample temp,
    ///                   lid temp, lid state (0 closed, 1 open), step seconds left (4)
    /// 'l' fluorescence: stage, cycle (2), channel, gain, gear, k in thousandths (4), block temp,
    ///                   channel temp, reads per well, then per well of the plate the reads (4 each)
    /// 'd' run or dry end: state ('0' run end, '1' drying end), code of what ended
    /// 'o' fault:        InstrumentFaltType code
    /// 'x' origin:       channel count, then per channel origin (2, signed) and move step (2, signed)
    /// </code>
    /// Stage, step, cycle and channel are 0-based; the stage is the position of the stage command.
    /// </summary>
    public static class PacketParser
    {
        public static RuntimeInfo ParseRuntimeInfo(Packet packet, InstrumentFeature feature)
        {
            var body = Open(packet, ProtocolTypes.ParamsSetting);
            return new RuntimeInfo
            {
                RunStage = body.Byte(),
                RunStep = body.Byte(),
                RunCycle = body.UInt16(),
                CycleCount = body.UInt16(),
                TargetTemp = body.Temp(),
                RealTemp = body.Temp(),
                CoverTemp = body.Temp(),
                CoverState = body.Byte(),
                RunStepLeaveSeconds = body.Int32(),
            };
        }

        /// <summary>
        /// The well count comes from the plate type of the instrument.
        /// </summary>
        public static FluorescenceInfo ParseFluorescence(Packet packet, InstrumentFeature feature)
        {
            if (feature == null || feature.PlateType == null)
            {
                throw new ArgumentNullException("feature", "The instrument's plate type is needed to read fluorescence.");
            }
            var body = Open(packet, ProtocolTypes.Detection);
            var info = new FluorescenceInfo
            {
                Stage = body.Byte(),
                Cycle = body.UInt16(),
                Channel = body.Byte(),
                Gain = body.Byte(),
                gears = body.Byte(),
                k = body.Int32() / 1000.0,
                Temp = body.Temp(),
                ChannelTemp = body.Temp(),
            };
            int reads = body.Byte();
            int wells = feature.PlateType.WellCount;
            if (body.Remaining != wells * reads * 4)
            {
                throw new CommunicationException(string.Format("Malformed fluorescence packet: {0} bytes of reads for {1} wells x {2} reads.", body.Remaining, wells, reads));
            }
            info.Flrs = new double[wells][];
            for (int well = 0; well < wells; well++)
            {
                info.Flrs[well] = new double[reads];
                for (int read = 0; read < reads; read++)
                {
                    info.Flrs[well][read] = body.Int32();
                }
            }
            return info;
        }

        /// <summary>
        /// '0' when a run ended, '1' when a drying ended.
        /// </summary>
        public static char ParseDryOrRunEnd(Packet packet)
        {
            return (char)Open(packet, ProtocolTypes.Controll).Byte();
        }

        public static InstrumentFaltType ParseInstrumentFalt(Packet packet)
        {
            return (InstrumentFaltType)Open(packet, ProtocolTypes.AdjustXRethodOrigin).Byte();
        }

        /// <summary>
        /// [channel, 0] the origin position, [channel, 1] the move step.
        /// </summary>
        public static int[,] ParseOriginInfo(Packet packet)
        {
            var body = Open(packet, ProtocolTypes.AdjustXMoveStep);
            int channels = body.Byte();
            var origin = new int[channels, 2];
            for (int i = 0; i < channels; i++)
            {
                origin[i, 0] = body.Int16();
                origin[i, 1] = body.Int16();
            }
            return origin;
        }

        static BodyReader Open(Packet packet, ProtocolTypes command)
        {
            if (packet == null)
            {
                throw new ArgumentNullException("packet");
            }
            if (packet.Command != (char)command)
            {
                throw new ArgumentException(string.Format("Packet '{0}' is not a {1} packet.", packet.Command, command), "packet");
            }
            return new BodyReader(packet.Body);
        }
    }
}
