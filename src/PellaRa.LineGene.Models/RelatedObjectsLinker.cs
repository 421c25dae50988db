using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// Re-links copied wells and detectors to the objects of the experiment that holds them.
    /// </summary>
    internal static class RelatedObjectsLinker
    {
        /// <summary>
        /// Points each assay at its detector and at the dye of the same name; each detector task
        /// at the detector of its name; each assay task at the assay in the same position of
        /// that detector. Links with no match are left as they are.
        /// </summary>
        public static void Link(IEnumerable<Well> wells, IEnumerable<Detector> detectors, IEnumerable<Dye> dyes)
        {
            var detectorList = detectors.ToList();
            var dyeList = dyes.ToList();
            foreach (var detector in detectorList)
            {
                foreach (var assay in detector.Assays)
                {
                    assay.Detector = detector;
                    if (assay.Dye != null)
                    {
                        assay.Dye = dyeList.FirstOrDefault(x => x.Name == assay.Dye.Name) ?? assay.Dye;
                    }
                }
            }

            foreach (var well in wells)
            {
                foreach (var task in well.Tasks)
                {
                    foreach (var assayTask in task.AssayTasks)
                    {
                        var oldAssay = assayTask.Assay;
                        if (oldAssay == null)
                        {
                            continue;
                        }
                        var oldDetector = oldAssay.Detector ?? task.Detector;
                        var detector = oldDetector == null ? null : detectorList.FirstOrDefault(x => x.Name == oldDetector.Name);
                        if (detector == null || detector == oldDetector)
                        {
                            continue;
                        }
                        int index = oldDetector.Assays.IndexOf(oldAssay);
                        if (index >= 0 && index < detector.Assays.Count)
                        {
                            assayTask.Assay = detector.Assays[index];
                        }
                    }

                    var taskDetector = detectorList.FirstOrDefault(x => x.Name == task.DetectorName);
                    if (taskDetector != null)
                    {
                        task.Detector = taskDetector;
                    }
                }
            }
        }
    }
}
