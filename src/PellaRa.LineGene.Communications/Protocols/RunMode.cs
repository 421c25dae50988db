namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// How the instrument runs one stage command; the values are the instrument's codes.
    /// </summary>
    public enum RunMode
    {
        /// <summary>
        /// Temperature control only, no scans.
        /// </summary>
        None = 0,

        /// <summary>
        /// Temperature control, scanning at the scan steps.
        /// </summary>
        Scan = 1,

        /// <summary>
        /// A melt ramp, scanning at every temperature step.
        /// </summary>
        Dissociation = 2,

        /// <summary>
        /// The last hold; the lid may be opened.
        /// </summary>
        OpenLid = 3,

        /// <summary>
        /// Baseline (background) measurement.
        /// </summary>
        Measure = 4,

        /// <summary>
        /// Well difference calibration measurement.
        /// </summary>
        MeasureWellCal = 5,

        /// <summary>
        /// Crosstalk gain parameter measurement.
        /// </summary>
        ScanCrosstalkGain = 6,

        /// <summary>
        /// Fluorescence proportion measurement.
        /// </summary>
        ScanFlrProportion = 7,
    }
}
