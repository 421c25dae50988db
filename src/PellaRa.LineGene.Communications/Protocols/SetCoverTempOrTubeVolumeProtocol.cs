using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Sets the heated lid and the reaction volume of a run. Request: lid enabled flag, lid
    /// temperature, volume in tenths of a µL (2 bytes), program run mode.
    /// </summary>
    public class SetCoverTempOrTubeVolumeProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetCoverTempOrTubeVolume; } }

        public bool IsCoverEnabled { get; set; }

        /// <summary>
        /// Lid temperature in degrees.
        /// </summary>
        public double CoverTemp { get; set; }

        /// <summary>
        /// Reaction volume in µL.
        /// </summary>
        public double TubeVolume { get; set; }

        /// <summary>
        /// The program's run mode number.
        /// </summary>
        public int RunMode { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            body.Bool(IsCoverEnabled)
                .Temp(CoverTemp)
                .UInt16((int)Math.Round(TubeVolume * 10))
                .Byte(RunMode);
        }
    }
}
