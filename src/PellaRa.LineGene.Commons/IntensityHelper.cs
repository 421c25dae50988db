using System;

namespace PellaRa.LineGene.Commons
{
    public static class IntensityHelper
    {
        /// <summary>
        /// Fluorescence intensities are kept to two decimals.
        /// </summary>
        public static double Round(double intensity)
        {
            return Math.Round(intensity, 2, MidpointRounding.AwayFromZero);
        }
    }
}
