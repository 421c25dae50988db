namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// What an assay does in a well. The names are read from XML files and used as message keys;
    /// the values are stored in experiment files.
    /// </summary>
    public enum AssayTaskType
    {
        Unknown = 0,
        Standard = 1,
        Negative = 2,
        Positive = 3,
        /// <summary>
        /// Legacy reference task of relative files before 2012-05; upgraded to Negative.
        /// </summary>
        ReferenceGene = 4,
        Skip = 5,
        SampleCopy = 6,
        NegativeProperty = 7,
        PositiveProperty = 8,
        SampleProperty = 9,
    }
}
