using System;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Relative
{
    /// <summary>
    /// Relative quantification of the unknown samples' targets against the endogenous controls
    /// and the reference sample. ΔCt = Ct(target) - Ct(controls), ΔΔCt = ΔCt - ΔCt(reference),
    /// relative quantity 2^-ΔΔCt, its range 2^-(ΔΔCt ± SD(ΔCt)). With the standard curve method
    /// the quantity is the target's concentration over the controls', relative to the
    /// reference's, and its range that ± its SD.
    /// </summary>
    public class RelativeAnalysisAlgorithm
    {
        private class Normalized
        {
            public CtScResult Target;
            public double DeltaCt;
            public double DeltaCtSD;
            public double Quantity;
            public double QuantitySD;
        }

        public void Execute(RqAnalysisContext ctx)
        {
            ctx.Result.Clear();
            var controls = ctx.Setting.EndogenousControlDetectors ?? new string[0];
            // A detector's result is that of its first assay.
            var firstAssays = ctx.Detectors.Where(x => x.Name != null && x.Assays.Count > 0)
                .GroupBy(x => x.Name).ToDictionary(x => x.Key, x => x.First().Assays[0]);
            var unknowns = ctx.ScResults.Where(x => x.TaskType == AssayTaskType.Unknown && x.CtMean > 0
                && x.DetectorName != null && firstAssays.ContainsKey(x.DetectorName) && firstAssays[x.DetectorName].Name == x.AssayName
                && firstAssays[x.DetectorName].ChannelIndex == x.ChannelIndex).ToArray();
            foreach (var detector in ctx.Detectors.Where(x => !controls.Contains(x.Name)))
            {
                var normalized = unknowns.Where(x => x.DetectorName == detector.Name)
                    .Select(x => Normalize(x, unknowns.Where(c => c.SampleId == x.SampleId && controls.Contains(c.DetectorName)).ToArray()))
                    .Where(x => x != null)
                    .ToArray();
                var reference = normalized.FirstOrDefault(x => x.Target.SampleId == ctx.Setting.ReferenceSampleId);
                if (reference == null)
                {
                    continue;
                }
                foreach (var item in normalized)
                {
                    double ddct = item.DeltaCt - reference.DeltaCt;
                    var sdResult = new RqSdResult()
                    {
                        SampleId = item.Target.SampleId,
                        DetectorName = detector.Name,
                        DeltaCtMean = item.DeltaCt,
                        DeltaCtSD = item.DeltaCtSD,
                        DeltaDeltaCt = ddct,
                        NormalizedQuantityMean = item.Quantity,
                        NormalizedQuantityStdDev = item.QuantitySD,
                    };
                    if (ctx.Setting.Algorithm == RqAnalysisAlgorithm.DDCT)
                    {
                        sdResult.Avg = Math.Pow(2, -ddct);
                        sdResult.Max = Math.Pow(2, -(ddct - item.DeltaCtSD));
                        sdResult.Min = Math.Pow(2, -(ddct + item.DeltaCtSD));
                    }
                    else if (reference.Quantity > 0)
                    {
                        sdResult.Avg = item.Quantity / reference.Quantity;
                        sdResult.Max = (item.Quantity + item.QuantitySD) / reference.Quantity;
                        sdResult.Min = Math.Max(0, item.Quantity - item.QuantitySD) / reference.Quantity;
                    }
                    ctx.Result.SdResults.Add(sdResult);
                }
            }
        }

        /// <summary>
        /// The target of a sample normalised to the mean of its controls: ΔCt with the SDs
        /// combined, and (2^-ΔCt with ΔΔCt, concentration ratio with standard curves) the
        /// normalised quantity with its SD. Null when the sample has no control Ct.
        /// </summary>
        private static Normalized Normalize(CtScResult target, CtScResult[] controls)
        {
            if (controls.Length == 0)
            {
                return null;
            }
            double controlCt = controls.Average(x => x.CtMean);
            double controlSD = Math.Sqrt(controls.Sum(x => x.CtSD * x.CtSD)) / controls.Length;
            var result = new Normalized()
            {
                Target = target,
                DeltaCt = target.CtMean - controlCt,
                DeltaCtSD = Math.Sqrt(target.CtSD * target.CtSD + controlSD * controlSD),
            };
            double controlConcentration = controls.Average(x => x.ConcentrationMean);
            if (controlConcentration > 0 && target.ConcentrationMean > 0)
            {
                double controlCv = Math.Sqrt(controls.Sum(x => Square(x.ConcentrationSD / controlConcentration))) / controls.Length;
                result.Quantity = target.ConcentrationMean / controlConcentration;
                result.QuantitySD = result.Quantity * Math.Sqrt(Square(target.ConcentrationSD / target.ConcentrationMean) + Square(controlCv));
            }
            else
            {
                result.Quantity = Math.Pow(2, -result.DeltaCt);
                result.QuantitySD = result.Quantity * Math.Log(2) * result.DeltaCtSD;
            }
            return result;
        }

        private static double Square(double x)
        {
            return x * x;
        }
    }
}
