namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The conclusion of an assay result in a report.
    /// </summary>
    public enum AqResultConclusion
    {
        None = 0,
        Positive = 1,
        Negative = 2,
    }
}
