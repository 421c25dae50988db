using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.Services.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// The gear ratios of an instrument's detector, measured by a proportion measurement run and
    /// kept in config/&lt;serial&gt;/gear_proportion.cfg as "channel=P1,P2,P3,P4" lines. In that run
    /// one well holds each channel's dye and the instrument reads a quarter of the cycles at each of
    /// its four gears; Pn brings a gear-n reading to the scale of gear 1.
    /// </summary>
    public static class ProportionMeasureHelper
    {
        private const int GearCount = 4;

        public static string GetProportionPath(string serialNo)
        {
            return Path.Combine(Path.Combine(AppHelper.Config.GetConfigDir(), serialNo ?? ""), "gear_proportion.cfg");
        }

        /// <summary>
        /// The ratios of a channel (0-based), all 0 when none are stored.
        /// </summary>
        public static FluorescentMultiple GetProportionConfig(string path, int channel)
        {
            var ratios = Read(path);
            double[] values;
            if (!ratios.TryGetValue(channel, out values))
            {
                values = new double[GearCount];
            }
            return new FluorescentMultiple() { P1 = values[0], P2 = values[1], P3 = values[2], P4 = values[3] };
        }

        public static void Save(Experiment exper)
        {
            var path = GetProportionPath(exper.RunInfo.SerialNo);
            var ratios = Read(path);
            int cyclesPerGear = exper.RawData.Count / GearCount;
            if (cyclesPerGear == 0)
            {
                throw new ApplicationException(I18nHelper.GetMessage("ProportionMeasure.InvalidExperiment"));
            }
            for (int channel = 0; channel < exper.GetValidChannelCount(); channel++)
            {
                var well = exper.Plate.Wells.FirstOrDefault(w => w.FindAssayTasks(t => t.Assay.ChannelIndex == channel).Any());
                if (well == null)
                {
                    continue;
                }
                var means = Enumerable.Range(0, GearCount)
                    .Select(gear => exper.RawData.Skip(gear * cyclesPerGear).Take(cyclesPerGear).Average(data => data.Intensities[channel][well.WellIndex]))
                    .ToArray();
                ratios[channel] = means.Select(mean => mean > 0 ? means[0] / mean : 0).ToArray();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, ratios.OrderBy(x => x.Key).Select(x => x.Key + "=" + string.Join(",", x.Value.Select(v => v.ToString("R", CultureInfo.InvariantCulture)))), Encoding.UTF8);
        }

        private static Dictionary<int, double[]> Read(string path)
        {
            var ratios = new Dictionary<int, double[]>();
            if (File.Exists(path))
            {
                foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    var parts = line.Split('=');
                    int channel;
                    if (parts.Length == 2 && int.TryParse(parts[0], out channel))
                    {
                        var values = parts[1].Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                        if (values.Length == GearCount)
                        {
                            ratios[channel] = values;
                        }
                    }
                }
            }
            return ratios;
        }
    }
}
