/*
 * Checks the analysis layer end to end on simulated qPCR runs. AnalysisRuns builds absolute, melt
 * and relative experiments by placing assay tasks in wells and running them on a Bench simulator
 * seeded with copies per well; other tests write reads straight into a fresh experiment from the
 * same amplification model. Most tests then call the analysis service, first AutoAnalyze and then
 * Analyze or one of the Excute... methods after a plate or setting change. They check Cts,
 * standard curves, ddCt, genotypes, Tm, HRM curves, QC, reports, calibrations and gene studies
 * against the copies that went in. Shared runs are cached and handed out as deep clones, so a test
 * may change its copy freely.
 */
using System;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Algorithms.QC;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using PellaRa.LineGene.Services.Impl;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    /// <summary>
    /// The experiments the analysis tests read: runs on the stand-in (its template copies per
    /// well and its melting temperature are the known answer) and runs filled in here from the
    /// stand-in's own curve model. Each run is made once; tests take copies.
    /// </summary>
    internal static class AnalysisRuns
    {
        // Absolute run: standards of 1e3..1e6 copies in wells 0-3, unknowns "U1" (3e5, wells 4
        // and 5) and "U2" (3e3, well 6), a negative control in well 7.
        public static readonly double[] StdCopies = { 1e3, 1e4, 1e5, 1e6 };
        /// <summary>
        /// Lazy defers the simulated run to the first test that asks for it. With the default
        /// thread-safe mode it is built at most once, even when tests run in parallel.
        /// </summary>
        private static readonly Lazy<Experiment> _absolute = new Lazy<Experiment>(() =>
        {
            var exper = New(ExperimentType.Absolute);
            var assay = exper.Detector_Collection[0].Assays[0];
            // Amounts are indexed by well. Wells never set stay at 0 copies, so the negative
            // control in well 7 and wells 8-95 get no template.
            var amounts = new double[96];
            for (int i = 0; i < 4; i++)
            {
                // Standards span four decades. At 100% efficiency each decade shifts Ct by
                // log2(10), about 3.32 cycles.
                Put(exper, i, assay, AssayTaskType.Standard, "Std" + i, StdCopies[i]);
                amounts[i] = StdCopies[i];
            }
            Put(exper, 4, assay, AssayTaskType.Unknown, "U1");
            Put(exper, 5, assay, AssayTaskType.Unknown, "U1");
            Put(exper, 6, assay, AssayTaskType.Unknown, "U2");
            Put(exper, 7, assay, AssayTaskType.Negative, "NTC");
            // The same copies in wells 4 and 5 give U1 two replicates. Its sample result averages
            // them, and the QC replicate-SD rule checks their spread.
            amounts[4] = amounts[5] = 3e5;
            amounts[6] = 3e3;
            return Run(exper, amounts);
        });

        // Melt run (quantification, then a melt from 70 to 90 degrees by 0.5): "S0".."S2" with
        // 1e4 copies, a negative control in well 3; the product melts at 82.3 degrees.
        public const double MeltTemperature = 82.3;
        private static readonly Lazy<Experiment> _melt = new Lazy<Experiment>(() =>
        {
            var exper = New(ExperimentType.Melt);
            // Stage index 2 is edited as the melt stage; index 1 is the cycling stage whose count
            // New sets. The ramp spans 20 degrees in 0.5 steps, 41 temperatures counting both
            // ends.
            var melt = exper.Run_Program.Stages[2];
            melt.Steps[1].TargetTemp = 70;
            melt.Steps[2].TargetTemp = 90;
            melt.Steps[2].StepTemp = 0.5;
            var assay = exper.Detector_Collection[0].Assays[0];
            var amounts = new double[96];
            for (int i = 0; i < 3; i++)
            {
                Put(exper, i, assay, AssayTaskType.Unknown, "S" + i);
                amounts[i] = 1e4;
            }
            Put(exper, 3, assay, AssayTaskType.Negative, "NTC");
            // Passes 82.3 so the simulated product melts there instead of at Run's default of 85.
            return Run(exper, amounts, MeltTemperature);
        });

        public static Experiment Absolute
        {
            // A clone is needed because tests omit wells, clear tasks and change settings. Handing
            // out the cached object would carry those changes into later tests.
            get { return _absolute.Value.DeepClone(); }
        }

        public static Experiment Melt
        {
            // Cloned for the same reason as Absolute; the melt tests change MinTm and rebuild
            // reports on their copy.
            get { return _melt.Value.DeepClone(); }
        }

        /// <summary>
        /// A relative run: target detector T (first dye) and endogenous control R (second dye),
        /// two wells of each per sample; copies of T per sample as given, 1e5 of R everywhere.
        /// The first sample is the reference sample.
        /// </summary>
        public static Experiment Relative(params Tuple<string, double>[] samples)
        {
            var exper = New(ExperimentType.Relative);
            var target = exper.Detector_Collection[0];
            // The new detector's assay is moved to the second dye, so target and control read on
            // channels 0 and 1. Multiplex relies on that split.
            var control = exper.CreateDetector();
            control.IsEndogenousControl = true;
            control.Assays[0].Dye = exper.Dye_Collection[1];
            exper.Detector_Collection.Add(control);
            // The reference sample is stored as an experiment property holding its sample id. The
            // relative analysis then gives that sample a ddCt of 0.
            exper.Experiment_Property.Properties.Set("ReferenceSampleId", samples[0].Item1);
            var amounts = new double[96];
            int well = 0;
            foreach (var sample in samples)
            {
                // Sample k takes wells 4k..4k+3: the first two for the target, the last two for
                // the control. With two samples, S2's target wells are 4 and 5.
                for (int i = 0; i < 4; i++, well++)
                {
                    Put(exper, well, (i < 2 ? target : control).Assays[0], AssayTaskType.Unknown, sample.Item1);
                    // Worked: S1 has 1e4 target against 1e5 control, so its target rises about
                    // log2(10) ≈ 3.32 cycles later. S2 has 4e4, which is 2 cycles earlier again,
                    // giving a ddCt near -2.
                    amounts[well] = i < 2 ? sample.Item2 : 1e5;
                }
            }
            return Run(exper, amounts);
        }

        /// <summary>
        /// The relative run made multiplex: each sample's control moves into the sample's two
        /// target wells, with the reads of its own wells on the second dye.
        /// </summary>
        public static Experiment Multiplex(Experiment exper)
        {
            // Takes the layout Relative makes, with the control as the second detector.
            var control = exper.Detector_Collection[1].Assays[0];
            // Walks four-well groups and stops at the first group whose first well has no sample
            // id. It relies on the wells after the last sample being empty.
            for (int well = 0; exper.Plate.Wells[well].SampleId != null; well += 4)
            {
                for (int i = 0; i < 2; i++)
                {
                    // For every read, both processed and raw channel-1 values of the control wells
                    // are copied into the target wells. A target well then carries the control
                    // curve on the second dye beside its own curve on the first.
                    foreach (var read in exper.RawData)
                    {
                        read.Intensities[1][well + i] = read.Intensities[1][well + 2 + i];
                        read.RawIntensities[1][well + i] = read.RawIntensities[1][well + 2 + i];
                    }
                    // Concentration 0, since unknowns carry none.
                    exper.Plate.Wells[well + i].Tasks.AddAssayTask(control, AssayTaskType.Unknown, 0);
                    // The control wells are cleared and lose their sample id, so they drop out. A
                    // two-sample run goes from 8 used wells to 4.
                    exper.Plate.Wells[well + 2 + i].Tasks.Clear();
                    exper.Plate.Wells[well + 2 + i].SampleId = null;
                }
            }
            return exper;
        }

        public static Experiment New(ExperimentType type)
        {
            // A 96-well plate of the requested type. Stage 1 gets 30 cycles, and the tests that
            // write their own reads add exactly cycles 0..29 to match.
            var exper = ExperimentEditor.CreateExperiment(type, PlateType.Pt96);
            exper.Run_Program.Stages[1].CycleCount = 30;
            return exper;
        }

        public static void Put(Experiment exper, int well, Assay assay, AssayTaskType type, string sampleId, double concentration = 0)
        {
            // AddAssayTask adds to the well rather than replacing. Calling Put twice on one well,
            // as the SNP test does per allele, gives it two tasks; the last sample id wins.
            exper.Plate.Wells[well].Tasks.AddAssayTask(assay, type, concentration);
            exper.Plate.Wells[well].SampleId = sampleId;
        }

        /// <summary>
        /// Runs the experiment on the stand-in as the program does: connect, prepare, run.
        /// </summary>
        public static Experiment Run(Experiment exper, double[] amounts, double meltTemperature = 85)
        {
            // The bench is disposed when the block ends, after the run has written its reads and
            // results into exper.
            using (var bench = new Bench())
            {
                bench.Sim.MeltTemperature = meltTemperature;
                // Copies go into the simulator's array from well 0. A 96-long array covers the
                // whole plate.
                amounts.CopyTo(bench.Sim.TemplateAmounts, 0);
                bench.Run(exper);
            }
            // Fails at setup if the run produced no result, rather than later in an unrelated
            // assertion.
            Assert.True(exper.HasResult());
            return exper;
        }

        /// <summary>
        /// The stand-in's reading: background 1000 plus 20000 times the share of the plateau.
        /// </summary>
        public static double Amplified(double copies, int cycles)
        {
            // Worked: a share of 0 gives the 1000 background, 0.5 gives 11000, and 1 gives 21000.
            return 1000 + 20000 * TestEnvironment.Share(copies, cycles);
        }

        public static CtWcResult Wc(Experiment exper, int well, int channel = 0)
        {
            // Results are found by well and channel, not by position. First throws when there is
            // no result for that pair.
            return exper.Analysis.Result.WcResults.First(x => x.WellIndex == well && x.ChannelIndex == channel);
        }
    }

    public class AnalysisTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// service and runs the constructor first.
        /// </summary>
        private readonly IAnalysisService _service = ServiceHelper.GetAnalysisService();

        public AnalysisTests()
        {
            TestEnvironment.Ensure();
        }

        // Tolerances: concentrations within 5% of the stand-in's copies, the slope within 0.1 of
        // -3.32 (100% efficiency), Ct differences within 0.1 cycle of log2 of the copy ratio.
        [Fact]
        public void An_absolute_run_gives_Cts_a_standard_curve_and_the_unknowns_copies()
        {
            var exper = AnalysisRuns.Absolute;
            _service.AutoAnalyze(exper);

            // Only one Ct algorithm is offered for this run, named Threshold.
            Assert.Equal("Threshold", _service.GetCtAlgorithmInfos(exper).Single().Name);
            var curve = exper.Analysis.Result.StandardResults.Single();
            // A slope of -3.32 means 100% efficiency, since 10^(1/3.32) - 1 ≈ 1.0.
            Assert.InRange(curve.Slope, -3.42, -3.22);
            // Wells 0 (1e3) and 3 (1e6) are three decades apart: 3 × 3.32 ≈ 9.97 cycles, and the
            // lower amount rises later.
            Assert.InRange(AnalysisRuns.Wc(exper, 0).Ct - AnalysisRuns.Wc(exper, 3).Ct, 3 * Math.Log(10, 2) - 0.1, 3 * Math.Log(10, 2) + 0.1);
            Assert.InRange(AnalysisRuns.Wc(exper, 4).Concentration, 3e5 * 0.95, 3e5 * 1.05);
            Assert.InRange(AnalysisRuns.Wc(exper, 6).Concentration, 3e3 * 0.95, 3e3 * 1.05);
            // The well without template gets a Ct of 0, the same value the omitted well gets
            // below.
            Assert.Equal(0, AnalysisRuns.Wc(exper, 7).Ct);
            // The U1 sample mean comes from wells 4 and 5.
            Assert.InRange(exper.Analysis.Result.ScResults.Single(x => x.SampleId == "U1").ConcentrationMean, 3e5 * 0.95, 3e5 * 1.05);

            // An omitted well is analysed as a flat line, left out of the curve, and its reads
            // come back unchanged.
            double read = exper.RawData[20].Intensities[0][3];
            // Well 3 is the 1e6 standard. The curve keeps wells 0-2, so U1 must still come out
            // within 5%.
            exper.Plate.Wells[3].Omit = true;
            _service.Analyze(exper);
            Assert.Equal(0, AnalysisRuns.Wc(exper, 3).Ct);
            Assert.Equal(read, exper.RawData[20].Intensities[0][3]);
            Assert.InRange(AnalysisRuns.Wc(exper, 4).Concentration, 3e5 * 0.95, 3e5 * 1.05);
            // A finished Analyze must leave no pending re-analysis flag behind.
            Assert.False(exper.Analysis.IsNeedAnalyzeAgain);
        }

        // Tolerance: ddCt within 0.1 cycle of log2 of the copy ratio against the reference.
        [Fact]
        public void A_relative_run_gives_ddCt_against_the_reference_sample_and_the_endogenous_control()
        {
            var exper = AnalysisRuns.Relative(Tuple.Create("S1", 1e4), Tuple.Create("S2", 4e4));
            _service.AutoAnalyze(exper);

            var target = exper.Detector_Collection[0].Name;
            // Every SdResult belongs to the target detector; the endogenous control only
            // normalises and gets no rows of its own.
            var results = exper.Analysis.Result.RqResult.SdResults;
            Assert.All(results, x => Assert.Equal(target, x.DetectorName));
            var s1 = results.Single(x => x.SampleId == "S1");
            var s2 = results.Single(x => x.SampleId == "S2");
            // S1 is the reference sample, so its ddCt is 0 to six decimal places.
            Assert.Equal(0, s1.DeltaDeltaCt, 6);
            // DeltaCtMean is target minus control: 1e4 against 1e5 copies puts the target log2(10)
            // cycles later.
            Assert.InRange(s1.DeltaCtMean, Math.Log(10, 2) - 0.1, Math.Log(10, 2) + 0.1);
            Assert.InRange(s2.DeltaDeltaCt, -2.1, -1.9);
            // Avg is checked as the fold change 2^-ddCt, about 4 for four times the copies.
            Assert.InRange(s2.Avg, Math.Pow(2, 1.9), Math.Pow(2, 2.1));
        }

        /// <summary>
        /// An SNP plate filled from the curve model: allele 1 (channel 1) only in well 0, allele
        /// 2 (channel 2) only in well 1, both in well 2, neither in well 3.
        /// </summary>
        [Fact]
        public void An_SNP_run_calls_each_wells_genotype_from_the_two_alleles_dyes()
        {
            var exper = AnalysisRuns.New(ExperimentType.SNP);
            var detector = exper.Detector_Collection[0];
            for (int well = 0; well < 4; well++)
            {
                foreach (var assay in detector.Assays)
                {
                    // Each well gets one task per allele assay of the SNP detector. Well 3 is
                    // marked as the negative control.
                    AnalysisRuns.Put(exper, well, assay, well == 3 ? AssayTaskType.Negative : AssayTaskType.Unknown, "W" + well);
                }
            }
            // Indexed as copies[channel][well]. The rows encode the plate described in the summary
            // above.
            double[][] copies = { new double[] { 1e4, 0, 1e4, 0 }, new double[] { 0, 1e4, 1e4, 0 } };
            for (int cycle = 0; cycle < 30; cycle++)
            {
                // Reads go to stage index 1 at 60 degrees. Cycle index k follows the model at
                // cycle k + 2. Channels above 1 and wells above 3 get 0 copies and stay flat at
                // 1000.
                TestEnvironment.AddRead(exper, 1, cycle, 60, (c, w) => AnalysisRuns.Amplified(c < 2 && w < 4 ? copies[c][w] : 0, cycle + 2));
            }
            var expected = new[] { SnpGenotype.First, SnpGenotype.Second, SnpGenotype.Both, SnpGenotype.ND };
            // A function rather than a value, so each call reads the results of the latest
            // analysis.
            Func<SnpGenotype[]> genotypes = () => exper.Analysis.Result.SnpResult.WdResults.OrderBy(x => x.WellIndex).Select(x => x.Genotype).ToArray();

            _service.AutoAnalyze(exper);
            Assert.Equal(expected, genotypes());

            // From the fluorescence at a cycle: none has risen at cycle 3, all have at cycle 30.
            exper.Analysis.Setting.SnpSetting.DetectorSettings.Single().DataKind = SnpAnalysisDataKind.WdCT;
            // Cycle index 2 is the third read, model cycle 4, where no curve has left the
            // background.
            _service.ExcuteForSnpCycleChanged(exper, 2);
            Assert.All(genotypes(), x => Assert.Equal(SnpGenotype.ND, x));
            // Index 29 is the last of the 30 reads. Changing it through the setting needs
            // ExcuteForSnpSettingChanged to take effect.
            exper.Analysis.Setting.SnpSetting.DetectorSettings.Single().CycleIndex = 29;
            _service.ExcuteForSnpSettingChanged(exper);
            Assert.Equal(expected, genotypes());
        }

        // Tolerance: Tm within 0.3 degree of the stand-in's melting temperature.
        [Fact]
        public void A_melt_run_finds_the_Tm_of_the_stand_ins_product_and_a_changed_minimum_Tm_is_applied()
        {
            var exper = AnalysisRuns.Melt;
            _service.AutoAnalyze(exper);

            var wcResults = exper.Analysis.Result.MeltResult.AssayResults.Single().WcResults;
            // Wells 0-2 carry template. Only the first peak of each is held to the 0.3-degree
            // tolerance.
            foreach (var wc in wcResults.Where(x => x.WellIndex < 3))
            {
                Assert.InRange(wc.Peaks.First().Temp, AnalysisRuns.MeltTemperature - 0.3, AnalysisRuns.MeltTemperature + 0.3);
            }
            Assert.Empty(wcResults.Single(x => x.WellIndex == 3).Peaks);
            // The melt experiment also yields Cts from its cycling stage, as the positive Ct of
            // well 0 shows.
            Assert.True(AnalysisRuns.Wc(exper, 0).Ct > 0);

            // Puts MinTm one degree above the product's Tm. After ExcuteForMeltThresholdChanged,
            // no well may report a peak.
            exper.Analysis.Setting.MeltSetting.AssaySettings.Single().MinTm = AnalysisRuns.MeltTemperature + 1;
            _service.ExcuteForMeltThresholdChanged(exper);
            Assert.All(exper.Analysis.Result.MeltResult.AssayResults.Single().WcResults, x => Assert.Empty(x.Peaks));
        }

        /// <summary>
        /// An HRM plate filled from a melting model: wells 0-2 melt at 80, well 3 (the variant) at
        /// 81 degrees. Tolerances: aligned curves start within 2 of 100 and end within 2 of 0.
        /// </summary>
        [Fact]
        public void An_HRM_run_gives_aligned_and_difference_curves_that_single_out_the_variant()
        {
            var exper = AnalysisRuns.New(ExperimentType.HRM);
            var detector = exper.Detector_Collection[0];
            // Reads below are written to stage index 2, and wells 0-3 use the detector's first
            // assay.
            detector.Assays.Add(exper.CreateAssayWithDye(exper.Dye_Collection[0]));
            exper.Run_Program.Stages.Add(exper.CreateRunStage(RunStageType.Melt));
            for (int well = 0; well < 4; well++)
            {
                AnalysisRuns.Put(exper, well, detector.Assays[0], AssayTaskType.Unknown, "W" + well);
            }
            for (int i = 0; i <= 60; i++)
            {
                // 61 temperatures from 70 to 88 in 0.3-degree steps.
                double temp = 70 + i * 0.3;
                // Worked: at 70, exp(-20) ≈ 0 gives about 21000; at the melting point the reading
                // is 11000; at 88, well 0 has exp(16), giving about 1000. Wells 4 and up stay flat
                // at 1000.
                TestEnvironment.AddRead(exper, 2, i, temp, (c, w) => w < 4 ? 1000 + 20000 / (1 + Math.Exp((temp - (w == 3 ? 81 : 80)) / 0.5)) : 1000);
            }

            _service.AutoAnalyze(exper);
            var results = exper.Analysis.Result.HRMResult.AssayResults.Single().HRMWcResults.OrderBy(x => x.WellIndex).ToArray();
            Assert.Equal(4, results.Length);
            // Aligned curves run from about 100 before the melt to about 0 after it, each within
            // 2.
            Assert.All(results, x => Assert.InRange(x.AlignedData.First(), 98, 102));
            Assert.All(results, x => Assert.InRange(x.AlignedData.Last(), -2, 2));
            Func<HRMWcResult, double> spread = x => x.DifferenceData.Max(Math.Abs);
            // The variant's largest absolute difference must be more than twice the largest of the
            // three others.
            Assert.True(spread(results[3]) > 2 * results.Take(3).Max(spread));

            // With the variant omitted the reference is the others' mean, which they all match.
            exper.Plate.Wells[3].Omit = true;
            // Re-analysis here goes through the pre/post-melt-region entry point.
            _service.ExcuteForPrePostMeltRegionChanged(exper);
            results = exper.Analysis.Result.HRMResult.AssayResults.Single().HRMWcResults.OrderBy(x => x.WellIndex).ToArray();
            // The three identical curves now sit on their own mean, so every difference stays
            // within 0.5.
            Assert.All(results.Take(3), x => Assert.InRange(spread(x), 0, 0.5));

            // The HRM settings follow the assays on the plate, from melt reads alone.
            detector.Assays.Add(exper.CreateAssayWithDye(exper.Dye_Collection[1]));
            AnalysisRuns.Put(exper, 4, detector.Assays[1], AssayTaskType.Unknown, "W4");
            // Only settings are prepared here, not an analysis. Wells 0-3 and well 4 use different
            // assays, hence two HRM assay settings.
            AnalysisHelper.PrepareAnalysisSetting(exper);
            Assert.Equal(2, exper.Analysis.Setting.HRMSetting.HRMAssaySettings.Count);
        }

        [Fact]
        public void Default_settings_are_made_from_the_run_and_kept_when_updated()
        {
            var exper = AnalysisRuns.Absolute;
            // A manual threshold of 700 on channel 0 for the only detector. The default analysis
            // setting must carry it over.
            exper.AnalysisSetting2.AssaySettings = new CtAssayAnalysisSettingCollection
            {
                new CtAssayAnalysisSetting() { DetectorName = exper.Detector_Collection[0].Name, ChannelIndex = 0, Threshold = 700, AutomaticThreshold = false },
            };
            var setting = AnalysisHelper.CreateDefaultAnalysisSetting(exper);
            Assert.Equal("Threshold", setting.CtSetting.AlgorithmName);
            // Stage index 1 is the cycling stage that the simulated run read.
            Assert.Equal(new[] { 1 }, setting.CtSetting.UsedStages);
            var assaySetting = setting.CtSetting.AssaySettings.Single();
            Assert.False(assaySetting.AutomaticThreshold);
            Assert.Equal(700, assaySetting.Threshold);

            setting.CtSetting.AlgorithmName = "Other";
            // UpdateDefaultAnalysisSetting keeps the chosen algorithm name but refills an empty
            // stage list from the run.
            setting.CtSetting.UsedStages = new int[0];
            AnalysisHelper.UpdateDefaultAnalysisSetting(setting, exper);
            Assert.Equal("Other", setting.CtSetting.AlgorithmName);
            Assert.Equal(new[] { 1 }, setting.CtSetting.UsedStages);

            int suggested;
            // One analyzable group holding stage 1. The fresh run with a second quantification
            // stage gets two separate groups, {1} and {2}.
            Assert.Equal(new[] { 1 }, AnalysisHelper.GetCtAnalyzableStages(exper, out suggested).Single());
            var fresh = AnalysisRuns.New(ExperimentType.Absolute);
            fresh.Run_Program.Stages.Add(fresh.CreateRunStage(RunStageType.Quantification));
            Assert.Equal(new[] { new[] { 1 }, new[] { 2 } }, AnalysisHelper.GetCtAnalyzableStages(fresh, out suggested));

            // Settings follow the assays: with a result those on the plate, without one all.
            exper.Analysis.Setting = setting;
            var other = exper.CreateDetector();
            exper.Detector_Collection.Add(other);
            AnalysisHelper.PrepareAnalysisSetting(exper);
            // The existing assay setting object is kept as is. The new detector has no wells, so
            // with a result it gets no setting.
            Assert.Same(assaySetting, setting.CtSetting.AssaySettings.Single());
            AnalysisHelper.PrepareAnalysisSettingForNoResult(exper);
            // Without a result every detector gets a setting, the new one included, which makes
            // two.
            Assert.Equal(2, setting.CtSetting.AssaySettings.Count);
            // A fresh experiment has no setting until PrepareAnalysisSettingForNoResult creates
            // one.
            Assert.Null(fresh.Analysis.Setting);
            AnalysisHelper.PrepareAnalysisSettingForNoResult(fresh);
            Assert.Single(fresh.Analysis.Setting.CtSetting.AssaySettings);

            // Only analysis parameters count as a change of the plate.
            var plate = exper.DeepClone().Plate;
            plate.Wells[0].Tasks[0].AssayTasks[0].Assay.RenderSetting.BackColor = System.Drawing.Color.Red;
            Assert.False(AnalysisHelper.IsAnalysisParamChanged(exper.Plate, plate));
            plate.Wells[0].Omit = true;
            Assert.True(AnalysisHelper.IsAnalysisParamChanged(exper.Plate, plate));
        }

        [Fact]
        public void Default_melt_and_HRM_settings_take_the_melt_stage_and_its_temperature_window()
        {
            var exper = AnalysisRuns.New(ExperimentType.Melt);
            // Removing the cycling stage moves the melt stage to index 1, the index both default
            // settings must pick.
            exper.Run_Program.Stages.RemoveAt(1);
            var assay = exper.Detector_Collection[0].Assays[0];
            AnalysisRuns.Put(exper, 0, assay, AssayTaskType.Unknown, "S");
            var melt = new MeltAnalysisSetting();
            AnalysisHelper.InitializeDefaultMeltAnalysisSetting(melt, exper);
            var assaySetting = melt.AssaySettings.Single();
            // These are the window and minimum Tm for the default melt program.
            // AnalysisRuns.Melt's 70-90 edits are not applied to this run.
            Assert.Equal(60.5, assaySetting.MinTem);
            Assert.Equal(94.5, assaySetting.MaxTem);
            Assert.Equal(50, assaySetting.MinTm);
            Assert.Equal(1, melt.UsedStageIndex);

            var hrm = new HRMAnalysisSetting();
            AnalysisHelper.InitializeDefaultHRMAnalysisSetting(hrm, exper);
            // The HRM assay setting refers to the very assay object placed in well 0.
            Assert.Same(assay, hrm.HRMAssaySettings.Single().Assay);
            Assert.Equal(1, hrm.HRMUsedStageIndex);
        }

        [Fact]
        public void An_imported_standard_curve_quantifies_a_run_without_standards_but_not_one_of_another_cycle_count()
        {
            // Two independent clones: one keeps its standards to export a curve, the other loses
            // them.
            var standards = AnalysisRuns.Absolute;
            _service.AutoAnalyze(standards);
            var exper = AnalysisRuns.Absolute;
            for (int i = 0; i < 4; i++)
            {
                // Clearing wells 0-3 removes every standard, so the run has no curve and U1 gets a
                // concentration of 0.
                exper.Plate.Wells[i].Tasks.Clear();
            }
            _service.AutoAnalyze(exper);
            Assert.Equal(0, AnalysisRuns.Wc(exper, 4).Concentration);

            // A run without standards cannot supply a curve, not even to itself. The message is
            // compared with the localised text.
            var ex = Assert.Throws<ApplicationException>(() => AnalysisHelper.ImportStdCurve(exper, exper, "self.lgq"));
            Assert.Equal(I18nHelper.GetMessage("ImportStandardCurve.CannotNotFundStandardCurves"), ex.Message);

            // Only the file name is kept from the given path.
            AnalysisHelper.ImportStdCurve(exper, standards, Path.Combine("dir", "std.lgq"));
            var imported = exper.Analysis.Setting.StdCurveSetting.ImportedSetting;
            Assert.Equal("std.lgq", imported.FileName);
            Assert.Single(imported.UsedAssays);
            _service.Analyze(exper);
            Assert.InRange(AnalysisRuns.Wc(exper, 4).Concentration, 3e5 * 0.95, 3e5 * 1.05);

            // Dropping the last read leaves 29 cycles against the imported curve's 30, which
            // Analyze refuses with the localised message.
            exper.RawData.RemoveAt(exper.RawData.Count - 1);
            ex = Assert.Throws<ApplicationException>(() => _service.Analyze(exper));
            Assert.Equal(I18nHelper.GetMessage("CannotAnalyzeBecauseOfImportedStdCurveNotSameSampleCount"), ex.Message);
        }

        [Fact]
        public void QC_takes_the_experiments_setting_then_the_saved_one_then_the_defaults_and_checks_the_results()
        {
            var exper = AnalysisRuns.Absolute;
            _service.AutoAnalyze(exper);
            var file = AppHelper.ConfigFile.GetQcSettingFile();
            // Removes any saved QC file, so the setting comes from the built-in defaults.
            FileHelper.Delete(file.FilePath);

            var setting = QcHelper.GetQcSetting(exper);
            Assert.Equal(KnownQcRules.AllRoleIds, setting.Rules.Select(x => x.Id));
            // GetQcSetting stores the setting it builds on the experiment itself.
            Assert.Same(setting, exper.Analysis.QcSetting);
            Assert.Equal(setting.Rules.Count, QcHelper.GetDefaultQcSetting().Rules.Count);

            var results = QcHelper.GetQcResults(exper);
            Assert.True(results.Single(x => x.Rule.Id == KnownQcRules.NegativeControl).IsPassed);
            var efficiency = results.Single(x => x.Rule.Id == KnownQcRules.StdCurveEfficiency);
            Assert.True(efficiency.IsPassed);
            // The efficiency value is a percentage, near 100 for a slope near -3.32.
            Assert.InRange(efficiency.Value, 97, 103);
            // Replicate results are named by a target that starts with the sample id and a slash.
            Assert.True(results.Single(x => x.Rule.Id == KnownQcRules.ReplicateCtSD && x.Target.StartsWith("U1/")).IsPassed);
            // A run without a positive control gets no result for that rule.
            Assert.DoesNotContain(results, x => x.Rule.Id == KnownQcRules.PositiveControl);

            var strict = new QcSetting();
            // A 90-95% band that this run's near-100% efficiency cannot meet.
            strict.Rules.Add(new QcRule(KnownQcRules.StdCurveEfficiency) { MinValue = 90, MaxValue = 95 });
            file.Save(strict);
            var other = AnalysisRuns.Absolute;
            _service.AutoAnalyze(other);
            // other has no QC setting of its own yet, so it takes the saved file with its single
            // rule.
            Assert.Equal(95, QcHelper.GetQcSetting(other).Rules.Single().MaxValue);
            Assert.False(QcHelper.GetQcResults(other).Single().IsPassed);
            // exper keeps the four rules stored on it earlier and ignores the file.
            Assert.Equal(4, QcHelper.GetQcSetting(exper).Rules.Count);
            // Judging exper by the strict rule fails every result it gives.
            Assert.True(QcHelper.GetQcRuleResults(exper, setting, strict.Rules[0]).All(x => !x.IsPassed));
            // Deleted again so later tests fall back to the defaults.
            FileHelper.Delete(file.FilePath);
        }

        [Fact]
        public void Report_items_carry_the_results_and_the_default_negative_judgement_decides_them()
        {
            var exper = AnalysisRuns.Absolute;
            // Well 0 (Std0) is omitted, so it ends up with no Ct.
            exper.Plate.Wells[0].Omit = true;
            _service.AutoAnalyze(exper);
            // Each sample has exactly one report item with one assay; Single throws otherwise.
            Func<string, AqReportAssayItem> item = id => exper.Report.Items.Single(x => x.SampleId == id).AqAssays.Single();

            exper.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting(1e4, 18, NegativeJudgementTargets.Ct);
            exper.PrepareSampleReports();
            // The standard report holds only the unknowns; standards and the negative control are
            // left out.
            Assert.Equal(new[] { "U1", "U2" }, exper.Report.Items.Select(x => x.SampleId).OrderBy(x => x));
            Assert.True(item("U1").IsJudgeByCt);
            // Judged by Ct, DetectResult is the sample's mean Ct.
            Assert.Equal(exper.Analysis.Result.ScResults.Single(x => x.SampleId == "U1").CtMean, item("U1").DetectResult);
            Assert.Equal(AqResultConclusion.Positive, item("U1").Conclusion);
            Assert.Equal(AqResultConclusion.Negative, item("U2").Conclusion);

            // The custom report also judges the standards; one without a Ct (omitted) has no value.
            var configPath = Path.Combine(ReportConfigHelper.GetConfigDir(ReportType.Custom1), "report.xml");
            // A minimal config file, so the custom report can be built. It is deleted in the
            // finally block even if the build throws.
            File.WriteAllText(configPath, "<report><kits /><templates /><fields /></report>");
            try
            {
                exper.PrepareSampleCustom1Reports();
            }
            finally
            {
                File.Delete(configPath);
            }
            var custom1 = exper.Report.Custom1Items.Where(x => x.SampleId != "NTC").OrderBy(x => x.SampleId).ToArray();
            // The negative control gets an item but no assays.
            Assert.Empty(exper.Report.Custom1Items.Single(x => x.SampleId == "NTC").AqAssays);
            Assert.Equal(new[] { "Std0", "Std1", "Std2", "Std3", "U1", "U2" }, custom1.Select(x => x.SampleId));
            Assert.All(custom1, x => Assert.Single(x.AqAssays));
            Assert.Equal(Custom1ReportHelper.EncodeAqAssayTitle(exper.Detector_Collection[0].Name, exper.Dye_Collection[0].Name), custom1[0].AqAssays.Single().Title);
            // Std0 has no Ct and gets None. Std1 (1e4 copies) is Negative, while Std2 and Std3 are
            // Positive.
            Assert.Equal(new[] { AqResultConclusion.None, AqResultConclusion.Negative, AqResultConclusion.Positive, AqResultConclusion.Positive },
                custom1.Take(4).Select(x => x.AqAssays.Single().Conclusion).ToArray());
            Assert.Equal(0, custom1[0].AqAssays.Single().DetectResult);

            // Judged by concentration against the 1e4 cutoff: U1 at 3e5 is Positive and U2 at 3e3
            // is Negative.
            exper.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting(1e4, 18, NegativeJudgementTargets.Concentration);
            exper.PrepareSampleReports();
            Assert.False(item("U1").IsJudgeByCt);
            Assert.InRange(item("U1").DetectResult, 3e5 * 0.95, 3e5 * 1.05);
            Assert.Equal(AqResultConclusion.Positive, item("U1").Conclusion);
            Assert.Equal(AqResultConclusion.Negative, item("U2").Conclusion);

            // Items are cleared so the next build starts from an empty list.
            exper.Report.Items.Clear();
            exper.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting(1e4, 18, NegativeJudgementTargets.None);
            exper.PrepareSampleReports();
            Assert.Equal(AqResultConclusion.None, item("U1").Conclusion);

            var melt = AnalysisRuns.Melt;
            _service.AutoAnalyze(melt);
            melt.PrepareSampleMeltReports();
            Assert.Equal(new[] { "S0", "S1", "S2" }, melt.Report.MeltItems.Select(x => x.SampleId));
            // Melt report items cover the three template samples, and each assay is read on
            // channel 0.
            Assert.Equal(0, melt.Report.MeltItems[0].AqAssays.Single().ChannelIndex);
        }

        /// <summary>
        /// A standard plate filled from the curve model, every well labelled 1e5 copies and read
        /// at 80% to 100% of the signal; well 95 holds 4096 times fewer copies and rises 12 cycles
        /// late. Tolerance: proportions within 0.01 of the wells' share.
        /// </summary>
        [Fact]
        public void A_standard_plate_becomes_the_proportion_calibration_and_other_runs_are_refused()
        {
            var exper = AnalysisRuns.New(ExperimentType.Absolute);
            var assay = exper.Detector_Collection[0].Assays[0];
            for (int well = 0; well < 96; well++)
            {
                // Every well is a standard labelled with the same 1e5 copies, whatever it actually
                // holds.
                AnalysisRuns.Put(exper, well, assay, AssayTaskType.Standard, "Std", 1e5);
            }
            // Worked: w % 5 of 0 gives 0.8, 2 gives 0.9 and 4 gives 1.0; well 7 reads at 0.9.
            Func<int, double> share = w => 0.8 + 0.2 * (w % 5) / 4;
            for (int cycle = 0; cycle < 30; cycle++)
            {
                // Only the rise above the 1000 background is scaled. Well 95 holds 2^12 fewer
                // copies, so it rises 12 cycles late.
                TestEnvironment.AddRead(exper, 1, cycle, 60, (c, w) => 1000 + (AnalysisRuns.Amplified(w == 95 ? 1e5 / 4096 : 1e5, cycle + 2) - 1000) * share(w));
            }
            // The serial number keys the saved calibration file.
            exper.RunInfo.SerialNo = "SN-EFF";

            // The rise is taken in the 3 cycles up to the lowest Ct, where the late well has not
            // risen yet (it gets 1, no correction).
            AmplificationEfficiencyHelper.Save(exper);
            var proportions = AppHelper.ConfigFile.GetFlrProportionFile("SN-EFF").Load().GetModel("SN-EFF").Proportions;
            Assert.Equal(96, proportions.Length);
            for (int well = 0; well < 95; well++)
            {
                Assert.InRange(proportions[well], share(well) - 0.01, share(well) + 0.01);
            }
            // Well 95 gets exactly 1, though its share would be 0.8.
            Assert.Equal(1, proportions[95]);

            // One well that is not a standard makes the whole plate unfit.
            exper.Plate.Wells[95].Tasks[0].AssayTasks[0].TaskType = AssayTaskType.Unknown;
            var ex = Assert.Throws<ApplicationException>(() => AmplificationEfficiencyHelper.Save(exper));
            Assert.Equal(I18nHelper.GetMessage("AmplificationEfficiency.InvalidExperiment"), ex.Message);
            // An empty new run without tasks or reads is refused with the same message.
            ex = Assert.Throws<ApplicationException>(() => AmplificationEfficiencyHelper.Save(AnalysisRuns.New(ExperimentType.Absolute)));
            Assert.Equal(I18nHelper.GetMessage("AmplificationEfficiency.InvalidExperiment"), ex.Message);
        }

        // Tolerance: ddCt within 0.1 cycle of log2 of the copy ratio against the reference.
        [Fact]
        public void A_gene_study_merges_relative_runs_refuses_unfit_ones_and_is_saved_and_opened()
        {
            // Multiplexed, each sample keeps two wells. Both runs share S1, the reference sample
            // in each.
            var first = AnalysisRuns.Multiplex(AnalysisRuns.Relative(Tuple.Create("S1", 1e4), Tuple.Create("S2", 4e4)));
            var second = AnalysisRuns.Multiplex(AnalysisRuns.Relative(Tuple.Create("S1", 1e4), Tuple.Create("S3", 2.5e3)));
            _service.AutoAnalyze(first);
            _service.AutoAnalyze(second);
            var study = GeneStudyHelper.CreateStudy();
            Assert.StartsWith("Study_", study.StudyName);
            // null means the run may be merged.
            Assert.Null(GeneStudyHelper.CheckMergeExperiment(study, first, "a.lgq"));
            study.Experiments.Add(new GeneStudyExperiment("a.lgq", first));
            Assert.Null(GeneStudyHelper.CheckMergeExperiment(study, second, "b.lgq"));

            // Works on a clone of second, so each change is judged alone. The new name c.lgq
            // avoids the already-present check.
            Func<Action<Experiment>, string> check = change =>
            {
                var copy = second.DeepClone();
                change(copy);
                return GeneStudyHelper.CheckMergeExperiment(study, copy, "c.lgq");
            };
            // A file name already in the study is refused, even for a different experiment.
            Assert.Equal(GeneStudyHelper.ES_AlreadyPresent, GeneStudyHelper.CheckMergeExperiment(study, second, "a.lgq"));
            Assert.Equal(GeneStudyHelper.ES_NotRelativeExperiment, GeneStudyHelper.CheckMergeExperiment(study, AnalysisRuns.New(ExperimentType.Absolute), "c.lgq"));
            Assert.Equal(GeneStudyHelper.ES_NoGeneExpressionData, check(x => x.RawData.Clear()));
            Assert.Equal(GeneStudyHelper.ES_NeedAnalyzeAgain, check(x => x.Analysis.IsNeedAnalyzeAgain = true));
            Assert.Equal(GeneStudyHelper.ES_DetectorWithDiffDye, check(x => x.Detector_Collection[0].Assays[0].Dye = x.Dye_Collection[1]));
            // A different target temperature in the run's recorded program counts as another
            // program.
            Assert.Equal(GeneStudyHelper.ES_ProgramNotSame, check(x => x.RunInfo.Program.Stages[1].Steps[1].TargetTemp = 58));
            Assert.Equal(GeneStudyHelper.ES_CtAlgorithmNotSame, check(x => x.Analysis.Setting.CtSetting.AlgorithmName = "Other"));

            study.Experiments.Add(new GeneStudyExperiment("b.lgq", second));
            GeneStudyAnalyzer.Analyze(study);
            // Four multiplexed wells from each of the two runs make 8.
            Assert.Equal(8, study.MergedExperiment.Wells.Count);
            var results = study.RqResult.SdResults;
            Assert.Equal(0, results.Single(x => x.SampleId == "S1").DeltaDeltaCt, 6);
            Assert.InRange(results.Single(x => x.SampleId == "S2").DeltaDeltaCt, -2.1, -1.9);
            // S3 has 2.5e3 copies, four times fewer than S1, so it rises 2 cycles later and its
            // ddCt is +2.
            Assert.InRange(results.Single(x => x.SampleId == "S3").DeltaDeltaCt, 1.9, 2.1);

            // The study is saved under the work root with the name the helper makes from it.
            var path = Path.Combine(TestEnvironment.WorkRoot, GeneStudyFileHelper.GetSaveFileName(study));
            Assert.Equal(study.StudyName + I18nHelper.GetMessage("StudyFileExt"), Path.GetFileName(path));
            GeneStudyFileHelper.Save(path, study);
            var opened = RecentOpenExperHelper.OpenStudy(path);
            Assert.Equal(study.StudyName, opened.StudyName);
            Assert.Equal(8, opened.MergedExperiment.Wells.Count);
            // The reopened study keeps one result for each of S1, S2 and S3.
            Assert.Equal(3, opened.RqResult.SdResults.Count);
            // Opening the study adds its path to the recent items.
            Assert.Contains(RecentOpenExperHelper.GetRecentOpenExperItems(0), x => x.FilePath == path);
            Assert.Throws<FileNotFoundException>(() => GeneStudyFileHelper.Load(path + ".missing"));
        }
    }
}
