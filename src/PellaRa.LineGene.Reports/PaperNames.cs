namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// The paper a report template is laid out for.
    /// </summary>
    public enum PaperNames
    {
        /// <summary>
        /// One sheet on an A4 page.
        /// </summary>
        A4,
        /// <summary>
        /// Two sheets, one above the other, on a portrait A4 page.
        /// </summary>
        A4_2,
        /// <summary>
        /// Three sheets, one above the other, on a portrait A4 page.
        /// </summary>
        A4_3,
        /// <summary>
        /// One sheet on an A5 page.
        /// </summary>
        A5,
    }
}
