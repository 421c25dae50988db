namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The kind of a stage of a run program. The names are also the vocabulary of the XML import.
    /// </summary>
    public enum RunStageType
    {
        /// <summary>
        /// The first single-temperature hold (pre-denaturation).
        /// </summary>
        Final = 0,

        /// <summary>
        /// The cycling (amplification) stage.
        /// </summary>
        Quantification = 1,

        /// <summary>
        /// The melt (dissociation) stage.
        /// </summary>
        Melt = 2,

        /// <summary>
        /// The last hold, kept until the run is stopped.
        /// </summary>
        End = 3,

        /// <summary>
        /// A cooling stage whose data are smoothed once only.
        /// </summary>
        Cool = 4,
    }
}
