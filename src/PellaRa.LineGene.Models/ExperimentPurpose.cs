namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// What an experiment is for, as stored in ExperimentProperty.Purpose: a normal experiment or
    /// one of the instrument calibration measurements. An empty purpose means a normal experiment.
    /// </summary>
    public static class ExperimentPurpose
    {
        #region Purposes
        public const string Normal = "Normal";

        /// <summary>
        /// Measures the background of every well and channel at each gain.
        /// </summary>
        public const string BaselineMeasurement = "BaselineMeasurement";

        /// <summary>
        /// Measures the crosstalk coefficients between the dyes.
        /// </summary>
        public const string CrosstalkCorrectionParameterMeasurement = "CrosstalkCorrectionParameterMeasurement";

        /// <summary>
        /// Measures the intensity of each channel at each gain.
        /// </summary>
        public const string CrosstalkGainParameterMeasurement = "CrosstalkGainParameterMeasurement";

        /// <summary>
        /// Measures the reference gain of each dye.
        /// </summary>
        public const string ReferenceGainMeasurement = "ReferenceGainMeasurement";

        /// <summary>
        /// Measures the gear ratios of each channel.
        /// </summary>
        public const string ProportionMeasurement = "ProportionMeasurement";

        /// <summary>
        /// Measures the differences between the wells.
        /// </summary>
        public const string WellCalMeasurement = "WellCalMeasurement";
        #endregion

        #region Predicates
        public static bool IsNormalExperiment(Experiment exper)
        {
            var purpose = exper.Experiment_Property.Purpose;
            return string.IsNullOrEmpty(purpose) || purpose == Normal;
        }

        public static bool IsBaselineMeasurement(Experiment exper)
        {
            return Is(exper, BaselineMeasurement);
        }

        /// <summary>
        /// Either crosstalk measurement: correction parameters or gain parameters.
        /// </summary>
        public static bool IsCrosstalkMeasurement(Experiment exper)
        {
            return IsCrosstalkCorrectionParameterMeasurement(exper) || IsCrosstalkGainParameterMeasurement(exper);
        }

        public static bool IsCrosstalkCorrectionParameterMeasurement(Experiment exper)
        {
            return Is(exper, CrosstalkCorrectionParameterMeasurement);
        }

        public static bool IsCrosstalkGainParameterMeasurement(Experiment exper)
        {
            return Is(exper, CrosstalkGainParameterMeasurement);
        }

        public static bool IsReferenceGainMeasurement(Experiment exper)
        {
            return Is(exper, ReferenceGainMeasurement);
        }

        public static bool IsProportionMeasurement(Experiment exper)
        {
            return Is(exper, ProportionMeasurement);
        }

        public static bool IsWellCalMeasurement(Experiment exper)
        {
            return Is(exper, WellCalMeasurement);
        }

        private static bool Is(Experiment exper, string purpose)
        {
            return exper.Experiment_Property.Purpose == purpose;
        }
        #endregion
    }
}
