namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// Which intensities of the raw data a calibration reads.
    /// </summary>
    public enum CalibrationDataType
    {
        /// <summary>The unsmoothed intensities (RawFlrData.RawIntensities).</summary>
        RawIntensities = 0,

        /// <summary>The smoothed intensities the analysis reads (RawFlrData.Intensities).</summary>
        Intensities = 1,
    }
}
