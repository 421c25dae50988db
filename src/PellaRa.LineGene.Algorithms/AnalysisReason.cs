namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// Why an analysis runs; a changed setting recomputes only the results it affects.
    /// </summary>
    public enum AnalysisReason
    {
        /// <summary>The whole analysis.</summary>
        Common = 0,

        /// <summary>The cycle read for SNP fluorescence changed.</summary>
        SnpCycleChanged = 1,

        /// <summary>An SNP setting (data kind, thresholds) changed.</summary>
        SnpSettingChanged = 2,

        /// <summary>The melt peak threshold changed.</summary>
        MeltThresholdChanged = 3,

        /// <summary>The pre/post melt regions of HRM changed.</summary>
        PrePostMeltRegionChanged = 4,
    }
}
