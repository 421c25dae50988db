namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// A text box filled with the value of a named field before it is drawn; until then it shows
    /// its design-time text.
    /// </summary>
    public class ReportDataFieldElement : ReportLabelElement
    {
        /// <summary>
        /// Name of the field (a column name or its localized name).
        /// </summary>
        public string DataField { get; set; }
    }
}
