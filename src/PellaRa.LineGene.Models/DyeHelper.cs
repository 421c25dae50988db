using System.Collections.Generic;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The dyes the program offers: one per optical channel, in channel order. ROX, the usual
    /// passive reference, sits on channel 3.
    /// </summary>
    public static class DyeHelper
    {
        private static readonly string[] DyeNames = { "FAM", "HEX", "ROX", "CY5", "CY5.5", "Quasar705", "ATTO425", "Alexa405" };

        /// <summary>
        /// New dye objects on every read, so each experiment owns its dyes.
        /// </summary>
        public static IEnumerable<Dye> UsedDyes
        {
            get
            {
                var dyes = new List<Dye>();
                for (int i = 0; i < AppConsts.ChannelCount; i++)
                {
                    dyes.Add(new Dye() { Name = DyeNames[i], Channel = (byte)(i + 1) });
                }
                return dyes;
            }
        }
    }
}
