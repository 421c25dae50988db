/*
 * Builds the SetPMTInfo request. WriteRequest runs inside ProtocolBase.Execute before the
 * exchange, so a null PMTInfo throws before anything is sent.
 */
using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Writes the PMT parameters, laid out as ReadPMTInfoProtocol reads them.
    /// </summary>
    public class SetPMTInfoProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetPMTInfo; } }

        public PMTInfoCollection PMTInfo { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (PMTInfo == null)
            {
                throw new InvalidOperationException("PMTInfo is not set.");
            }
            body.Byte(PMTInfo.Count);
            foreach (var pmt in PMTInfo)
            {
                // Sensitivity is scaled to tenths and rounded, so 12.34 becomes 123, the inverse
                // of the division by 10 on read.
                body.UInt16((int)Math.Round(pmt.Sensitivity * 10));
            }
        }
    }
}
