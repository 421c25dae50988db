/*
 * Pairs a field name with the label used for it in the custom report.
 */
namespace PellaRa.LineGene.Services.CustomReport201604
{
    public class CrField
    {
        public string Name { get; set; }

        public string NameInReport { get; set; }
    }
}
