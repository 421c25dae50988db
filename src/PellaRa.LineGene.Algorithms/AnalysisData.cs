using System.Linq;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// What the analysis parts share: the experiment, its intensities [read][channel][well]
    /// (calibrated unless the raw data are used as they are) and lookups on its setup.
    /// </summary>
    internal class AnalysisData
    {
        public AnalysisData(Experiment exper)
        {
            Experiment = exper;
            Intensities = exper.IsUseRawData
                ? exper.RawData.Select(x => x.Intensities).ToArray()
                : new CalibrationAlg().Calibrate(exper, CalibrationDataType.Intensities);
        }

        public Experiment Experiment { get; private set; }

        public double[][][] Intensities { get; private set; }

        public AnalysisSetting Setting
        {
            get { return Experiment.Analysis.Setting; }
        }

        public AnalysisResult Result
        {
            get { return Experiment.Analysis.Result; }
        }

        /// <summary>
        /// The intensity of a read, or 0 when the channel was not read.
        /// </summary>
        public double GetIntensity(int read, int channelIndex, int wellIndex)
        {
            var channel = Intensities[read] == null || channelIndex >= Intensities[read].Length ? null : Intensities[read][channelIndex];
            return channel == null || wellIndex >= channel.Length ? 0 : channel[wellIndex];
        }

        /// <summary>
        /// The wells that run the assay.
        /// </summary>
        public Well[] GetWells(Assay assay)
        {
            return Experiment.Plate.Wells.Where(well => well.FindAssayTasks(task => task.Assay == assay).Any()).ToArray();
        }

        public static string GetDetectorName(Assay assay)
        {
            return assay.Detector == null ? null : assay.Detector.Name;
        }
    }
}
