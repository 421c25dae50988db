/*
 * Maps plate types to the one-byte codes the instrument uses and back. ToCode rejects a null or
 * unmapped type with ArgumentException, while FromCode throws CommunicationException for a code it
 * does not know.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// The plate codes the instrument uses: 96 wells 1, 48 wells 2, 16 wells 3, one tube 4.
    /// </summary>
    public static class PlateTypeCodes
    {
        public static byte ToCode(PlateType plateType)
        {
            // A null plate type falls through to the same ArgumentException as an unmapped one.
            if (plateType != null)
            {
                if (plateType.AreEqual(PlateType.Pt96)) return 1;
                if (plateType.AreEqual(PlateType.Pt48)) return 2;
                if (plateType.AreEqual(PlateType.Pt16)) return 3;
                if (plateType.AreEqual(PlateType.Pt01)) return 4;
            }
            throw new System.ArgumentException("The instrument has no code for this plate type.", "plateType");
        }

        public static PlateType FromCode(int code)
        {
            switch (code)
            {
                case 1: return PlateType.Pt96;
                case 2: return PlateType.Pt48;
                case 3: return PlateType.Pt16;
                case 4: return PlateType.Pt01;
            }
            // Any code outside 1 to 4, such as 0 or 5, ends here with CommunicationException
            // rather than ArgumentException.
            throw new CommunicationException("Unknown plate code " + code + ".");
        }
    }
}
