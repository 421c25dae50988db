using System;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRaInterface;

namespace PellaRa.LineGene.Algorithms.Melt
{
    /// <summary>
    /// The melt reads of one channel in a temperature range, put on an even temperature grid
    /// with as many points as there are reads.
    /// </summary>
    internal class MeltCurve
    {
        private readonly AnalysisData _data;
        private readonly int[] _reads;
        private readonly double[] _readTemps;
        private readonly int _channel;

        public MeltCurve(AnalysisData data, int stageIndex, int channel, double minTemp, double maxTemp)
        {
            _data = data;
            _channel = channel;
            var raw = data.Experiment.RawData;
            var reads = Enumerable.Range(0, raw.Count)
                .Where(i => raw[i].StageIndex == stageIndex)
                .Select(i => new { Read = i, Temp = GetTemp(raw[i], channel) })
                .Where(x => maxTemp <= minTemp || (x.Temp >= minTemp && x.Temp <= maxTemp))
                .OrderBy(x => x.Temp)
                .ToArray();
            _reads = reads.Select(x => x.Read).ToArray();
            _readTemps = reads.Select(x => x.Temp).ToArray();
            Temps = new double[_reads.Length];
            for (int i = 0; i < Temps.Length; i++)
            {
                Temps[i] = Temps.Length == 1 ? _readTemps[0] : _readTemps[0] + i * (_readTemps[_readTemps.Length - 1] - _readTemps[0]) / (Temps.Length - 1);
            }
        }

        /// <summary>
        /// The evenly spaced temperatures.
        /// </summary>
        public double[] Temps { get; private set; }

        /// <summary>
        /// The smoothed intensities of a well on the grid, linearly interpolated between reads.
        /// </summary>
        public double[] GetIntensities(int wellIndex)
        {
            var values = _reads.Select(r => _data.GetIntensity(r, _channel, wellIndex)).ToArray();
            var result = new double[Temps.Length];
            int j = 0;
            for (int i = 0; i < Temps.Length; i++)
            {
                while (j < _readTemps.Length - 2 && _readTemps[j + 1] < Temps[i])
                {
                    j++;
                }
                if (_readTemps.Length < 2 || _readTemps[j + 1] == _readTemps[j])
                {
                    result[i] = values[j];
                }
                else
                {
                    double t = (Temps[i] - _readTemps[j]) / (_readTemps[j + 1] - _readTemps[j]);
                    result[i] = values[j] + t * (values[j + 1] - values[j]);
                }
            }
            return PellaRaAlg.RunSmoothAlg(result);
        }

        /// <summary>
        /// -dF/dT by the 5-point Savitzky-Golay derivative (plain differences at the ends),
        /// smoothed once more.
        /// </summary>
        public double[] GetNegativeDerivatives(double[] intensities)
        {
            int n = intensities.Length;
            var d = new double[n];
            if (n < 2)
            {
                return d;
            }
            double h = (Temps[n - 1] - Temps[0]) / (n - 1);
            if (h <= 0)
            {
                return d;
            }
            for (int i = 0; i < n; i++)
            {
                if (i >= 2 && i < n - 2)
                {
                    d[i] = -(-2 * intensities[i - 2] - intensities[i - 1] + intensities[i + 1] + 2 * intensities[i + 2]) / (10 * h);
                }
                else
                {
                    int a = Math.Max(0, i - 1);
                    int b = Math.Min(n - 1, i + 1);
                    d[i] = -(intensities[b] - intensities[a]) / ((b - a) * h);
                }
            }
            return PellaRaAlg.RunSmoothAlg(d);
        }

        /// <summary>
        /// The temperature a channel was read at: its own when the instrument reported one.
        /// </summary>
        private static double GetTemp(RawFlrData read, int channel)
        {
            if (read.ChannelTemp != null && channel < read.ChannelTemp.Length && read.ChannelTemp[channel] > 0)
            {
                return read.ChannelTemp[channel];
            }
            return read.Temp;
        }

        /// <summary>
        /// The analysed melt stage: the chosen one, else the first melt stage with reads.
        /// </summary>
        public static int GetStageIndex(Experiment exper, short usedStageIndex)
        {
            return usedStageIndex >= 0 ? usedStageIndex : exper.GetCanAnalyzedMeltStageIndexes().Select(x => (int)x).DefaultIfEmpty(-1).First();
        }

        /// <summary>
        /// The wells that run an assay of the detector on the channel (and of the name, when
        /// one is given).
        /// </summary>
        public static Well[] GetWells(Experiment exper, string detectorName, int channel, string assayName)
        {
            return exper.Plate.Wells.Where(well => well.FindAssayTasks(task => task.Assay != null
                && AnalysisData.GetDetectorName(task.Assay) == detectorName
                && task.Assay.ChannelIndex == channel
                && (assayName == null || task.Assay.Name == assayName)).Any()).ToArray();
        }
    }
}
