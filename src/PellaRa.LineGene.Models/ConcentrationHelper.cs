using System;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Text of a concentration: plain with up to three decimals between 0.01 and 100000,
    /// scientific (1.23E+06) outside that range.
    /// </summary>
    public static class ConcentrationHelper
    {
        public static string Format(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return string.Empty;
            }
            double abs = Math.Abs(value);
            if (abs != 0 && (abs < 0.01 || abs >= 100000))
            {
                return value.ToString("0.00E+00");
            }
            return value.ToString("0.###");
        }
    }
}
