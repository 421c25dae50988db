/*
 * Builds a display name for an assay from its own name, its detector's name and its dye name. The
 * choice depends on whether the assay has a name and on how many assays share its detector.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class AssayHelper
    {
        public static string GetTargetName(Assay assay)
        {
            // A named assay gets the detector name as a prefix only when the detector holds more
            // than one assay. An unnamed assay takes the detector name if it is alone, gets the
            // detector name plus the dye name if there are several (for example "D1 FAM"), and
            // falls back to the dye name when the detector lists no assays.
            if (!string.IsNullOrEmpty(assay.Name))
            {
                if (assay.Detector.Assays.Count > 1)
                {
                    return assay.Detector.Name + " " + assay.Name;
                }
                else
                {
                    return assay.Name;
                }
            }
            else
            {
                if (assay.Detector.Assays.Count == 1)
                {
                    return assay.Detector.Name;
                }
                else if (assay.Detector.Assays.Count > 1)
                {
                    return assay.Detector.Name + " " + assay.DyeName;
                }
                else
                {
                    return assay.DyeName;
                }
            }
        }
    }
}
