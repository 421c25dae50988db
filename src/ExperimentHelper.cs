/*
 * Extension helpers for analysis settings and experiments. The two Can-edit checks look up the
 * setting's algorithm by name among the registered Ct algorithms and return false when none has
 * that name. GetReferenceDyeDetector keeps the experiment's cached reference-dye detector in step
 * with the passive reference dye name, creating, replacing or clearing it as needed. It therefore
 * changes the experiment it is called on.
 */
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Algorithms;
using System.Drawing;

namespace PellaRa.LineGene.Services
{
    public static class ExperimentHelper
    {
        public static bool CanEditBaseline(this CtAnalysisSetting analysisSetting)
        {
            // Names must match exactly, and the first algorithm info with that name is used.
            var algInfo = AlgorithmManager.Analysis.GetCtAlgorithmInfos().FirstOrDefault(x => x.Name == analysisSetting.AlgorithmName);
            return algInfo != null && algInfo.CanEditBaseline;
        }
        
        public static bool CanEditThreshold(this CtAnalysisSetting analysisSetting)
        {
            var algInfo = AlgorithmManager.Analysis.GetCtAlgorithmInfos().FirstOrDefault(x => x.Name == analysisSetting.AlgorithmName);
            return algInfo != null && algInfo.CanEditThreshold;
        }

        public static Detector GetReferenceDyeDetector(this Experiment exper)
        {
            // A cached detector whose first assay uses a different dye from the one now set is
            // discarded, so it can be rebuilt below.
            if (exper.ReferenceDyeDetector != null && exper.ReferenceDyeDetector.Assays[0].DyeName != exper.Experiment_Property.PassiveReferenceDyeName)
            {
                exper.ReferenceDyeDetector = null;
            }
            if (exper.ReferenceDyeDetector == null)
            {
                if (!string.IsNullOrEmpty(exper.Experiment_Property.PassiveReferenceDyeName))
                {
                    Assay assay = new Assay();
                    // First throws if the set dye name is not in the experiment's dye collection.
                    assay.Dye = exper.Dye_Collection.First(x => x.Name == exper.Experiment_Property.PassiveReferenceDyeName);
                    Detector detector = new Detector()
                    {
                        Name = I18nHelper.GetMessage("TargetName.ReferenceDye")
                    };
                    detector.Assays.Add(assay);
                    // The new single-assay detector is drawn with a red background and stored on
                    // the experiment. Later calls return the same object as long as the dye name
                    // stays the same.
                    detector.Assays[0].RenderSetting.BackColor = Color.Red;
                    exper.ReferenceDyeDetector = detector;
                }
            }
            else
            {
                // When no dye name is set, any remaining cached detector is cleared and null is
                // returned.
                if (string.IsNullOrEmpty(exper.Experiment_Property.PassiveReferenceDyeName))
                {
                    exper.ReferenceDyeDetector = null;
                }
            }
            return exper.ReferenceDyeDetector;
        }
    }
}
