using System.Collections.Generic;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The experiments of a gene study merged into one for the relative analysis: their dyes,
    /// detectors and samples (first of each name), their sample wells renumbered in a row, and
    /// the wells' Ct results and per-sample results.
    /// </summary>
    public class MergedStudyExperiment
    {
        public MergedStudyExperiment()
        {
            Dyes = new List<Dye>();
            Detectors = new List<Detector>();
            Samples = new List<Sample>();
            Wells = new List<Well>();
            WcResults = new CtWcResultCollection();
            ScResults = new CtScResultCollection();
        }

        public List<Dye> Dyes { get; private set; }

        public List<Detector> Detectors { get; private set; }

        public List<Sample> Samples { get; private set; }

        public List<Well> Wells { get; private set; }

        public CtWcResultCollection WcResults { get; private set; }

        public CtScResultCollection ScResults { get; private set; }

        /// <summary>
        /// Points the tasks of the merged wells at the merged detectors of the same name, and the
        /// assays at the merged dyes of the same name.
        /// </summary>
        public static void AssociateRelatedObjects(MergedStudyExperiment exper)
        {
            RelatedObjectsLinker.Link(exper.Wells, exper.Detectors, exper.Dyes);
        }
    }
}
