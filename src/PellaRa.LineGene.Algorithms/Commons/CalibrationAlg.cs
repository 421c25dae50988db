using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Commons
{
    /// <summary>
    /// Applies the experiment's calibration to its intensities: crosstalk separation of the dyes
    /// and the per-well fluorescence proportion.
    /// </summary>
    public class CalibrationAlg
    {
        /// <summary>
        /// Calibrated copies of the chosen intensities of every read, [read][channel][well]; the
        /// raw data are left as they are.
        /// </summary>
        public double[][][] Calibrate(Experiment exper, CalibrationDataType dataType)
        {
            double[,] crosstalk;
            int[] channels = GetCrosstalk(exper, out crosstalk);
            double[] proportions = exper.Calibration.FlrProportionEnabled ? exper.Calibration.FlrProportion.Proportions : null;

            var result = new double[exper.RawData.Count][][];
            for (int r = 0; r < result.Length; r++)
            {
                var source = dataType == CalibrationDataType.RawIntensities ? exper.RawData[r].RawIntensities : exper.RawData[r].Intensities;
                var intensities = source.Select(x => x == null ? null : (double[])x.Clone()).ToArray();
                if (channels != null)
                {
                    Separate(intensities, channels, crosstalk);
                }
                if (proportions != null)
                {
                    ApplyProportions(intensities, proportions);
                }
                result[r] = intensities;
            }
            return result;
        }

        /// <summary>
        /// The crosstalk matrix over the sampled channels that have a dye coefficient:
        /// crosstalk[i, j] is the share of dye j's own-channel signal seen in channel i. The dye
        /// coefficients were measured at their own gains; channel gain curves, when measured,
        /// bring them to the experiment's gains. Null when there is nothing to separate.
        /// </summary>
        private static int[] GetCrosstalk(Experiment exper, out double[,] crosstalk)
        {
            crosstalk = null;
            if (!exper.Calibration.CrosstalkEnabled)
            {
                return null;
            }
            var sampled = exper.GetSamplingChannels().Select(x => x - 1).ToArray();
            var dyeCoes = new Dictionary<int, DyeCoe>();
            foreach (var dyeCoe in exper.Calibration.Crosstalk.DyeCoes)
            {
                int channel = exper.Dye_Collection.GetChannelByDye(dyeCoe.DyeName) - 1;
                if (channel < 0)
                {
                    channel = Array.IndexOf(dyeCoe.Intensities, dyeCoe.Intensities.Max());
                }
                if (sampled.Contains(channel) && !dyeCoes.ContainsKey(channel) && dyeCoe.Intensities[channel] > 0)
                {
                    dyeCoes.Add(channel, dyeCoe);
                }
            }
            if (dyeCoes.Count < 2)
            {
                return null;
            }
            var channels = dyeCoes.Keys.OrderBy(x => x).ToArray();
            crosstalk = new double[channels.Length, channels.Length];
            for (int j = 0; j < channels.Length; j++)
            {
                var dyeCoe = dyeCoes[channels[j]];
                double own = dyeCoe.Intensities[channels[j]] * GetGainFactor(exper, dyeCoe, channels[j]);
                for (int i = 0; i < channels.Length; i++)
                {
                    crosstalk[i, j] = dyeCoe.Intensities[channels[i]] * GetGainFactor(exper, dyeCoe, channels[i]) / own;
                }
            }
            return channels;
        }

        /// <summary>
        /// Signal at the experiment's gain of the channel over the signal at the gain the dye
        /// coefficient was measured at; 1 when either is unknown.
        /// </summary>
        private static double GetGainFactor(Experiment exper, DyeCoe dyeCoe, int channel)
        {
            var channelGain = exper.Calibration.Crosstalk.Gains.FirstOrDefault(x => x.Channel == channel);
            var gains = exper.Calibration.Gain.Gains;
            if (channelGain == null || dyeCoe.Gains == null || gains == null || channel >= gains.Length || channel >= dyeCoe.Gains.Length)
            {
                return 1;
            }
            int now = gains[channel] - 1;
            int then = dyeCoe.Gains[channel] - 1;
            if (now < 0 || then < 0 || now >= channelGain.Intensities.Length || then >= channelGain.Intensities.Length || channelGain.Intensities[then] <= 0)
            {
                return 1;
            }
            return channelGain.Intensities[now] / channelGain.Intensities[then];
        }

        /// <summary>
        /// Solves, well by well, the measured signals of the channels for the dyes' own signals.
        /// </summary>
        private static void Separate(double[][] intensities, int[] channels, double[,] crosstalk)
        {
            if (channels.Any(x => x >= intensities.Length || intensities[x] == null))
            {
                return;
            }
            int wellCount = intensities[channels[0]].Length;
            for (int well = 0; well < wellCount; well++)
            {
                var measured = channels.Select(x => intensities[x][well]).ToArray();
                var separated = Statistics.Solve(crosstalk, measured);
                if (separated == null)
                {
                    return;
                }
                for (int i = 0; i < channels.Length; i++)
                {
                    intensities[channels[i]][well] = separated[i];
                }
            }
        }

        /// <summary>
        /// Divides each well by its proportion (its signal relative to the strongest tube).
        /// </summary>
        private static void ApplyProportions(double[][] intensities, double[] proportions)
        {
            foreach (var channel in intensities.Where(x => x != null))
            {
                for (int well = 0; well < channel.Length && well < proportions.Length; well++)
                {
                    if (proportions[well] > 0)
                    {
                        channel[well] /= proportions[well];
                    }
                }
            }
        }
    }
}
