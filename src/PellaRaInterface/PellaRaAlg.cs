namespace PellaRaInterface
{
    /// <summary>
    /// Numeric helpers of the run-time data path.
    /// </summary>
    public static class PellaRaAlg
    {
        /// <summary>
        /// Smooths a series with the 5-point quadratic Savitzky-Golay filter. The two points at
        /// each end have no full window and are kept, so the length does not change; a series
        /// of fewer than 5 points comes back as it is.
        /// </summary>
        public static double[] RunSmoothAlg(double[] values)
        {
            var result = (double[])values.Clone();
            for (int i = 2; i < values.Length - 2; i++)
            {
                result[i] = (-3 * values[i - 2] + 12 * values[i - 1] + 17 * values[i]
                    + 12 * values[i + 1] - 3 * values[i + 2]) / 35;
            }
            return result;
        }
    }
}
