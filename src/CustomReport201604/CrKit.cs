/*
 * Describes a kit as the detectors whose dyes it needs, plus the result rules that are chosen by a
 * condition string.
 */
using System.Collections.Generic;

namespace PellaRa.LineGene.Services.CustomReport201604
{
    public class CrKit
    {
        public string Name { get; set; }

        public List<CrDetector> Detectors { get; set; }

        public List<CrResult> Results { get; set; }
    }

    public class CrDetector
    {
        public string Name { get; set; }

        public CrDetectorType DetectorType { get; private set; }

        public List<string> Dyes { get; set; }

        /// <summary>
        /// DetectorType is fixed at construction. The reader passes SNP for two-dye detectors and
        /// IC for one-dye detectors.
        /// </summary>
        public CrDetector(CrDetectorType detectorType)
        {
            this.DetectorType = detectorType;
        }
    }

    public class CrResult
    {
        public string Cond { get; set; }

        public string GeneType { get; set; }

        public string Medication { get; set; }

        public string MetabolismVelocity { get; set; }
    }
}
