/*
 * Pairs one sample ID and kit name with that pairing's CrResult.
 */
namespace PellaRa.LineGene.Services.CustomReport201604
{
    public class CrSampleKitResult
    {
        public string SampleId { get; set; }
        public string KitName { get; set; }

        public CrResult Result { get; set; }
    }
}
