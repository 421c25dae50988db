namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The kind of an experiment. The names are also the vocabulary of the XML import.
    /// </summary>
    public enum ExperimentType
    {
        /// <summary>
        /// Absolute quantification.
        /// </summary>
        Absolute = 0,

        /// <summary>
        /// Relative quantification.
        /// </summary>
        Relative = 1,

        /// <summary>
        /// SNP genotyping.
        /// </summary>
        SNP = 2,

        /// <summary>
        /// Melt curve.
        /// </summary>
        Melt = 3,

        /// <summary>
        /// High resolution melt.
        /// </summary>
        HRM = 4,
    }
}
