/*
 * Builds the SetProportionInfo request. WriteRequest runs inside ProtocolBase.Execute before the
 * exchange, so a null PptInfoList throws before anything is sent.
 */
using System;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// Writes the proportion coefficients, laid out as ReadPRTInfoProtocol reads them.
    /// </summary>
    public class SetProportionInfoProtocol : ProtocolBase
    {
        protected override ProtocolTypes Command { get { return ProtocolTypes.SetProportionInfo; } }

        public ProportionCollection PptInfoList { get; set; }

        protected override void WriteRequest(BodyWriter body)
        {
            if (PptInfoList == null)
            {
                throw new InvalidOperationException("PptInfoList is not set.");
            }
            body.Byte(PptInfoList.Count);
            foreach (var proportion in PptInfoList)
            {
                // Coefficients go out as rounded thousandths in 4 bytes, so 1.2346 becomes 1235
                // and any precision beyond three decimals is lost.
                body.Int32((int)Math.Round(proportion * 1000));
            }
        }
    }
}
