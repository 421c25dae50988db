using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using PellaRa.LineGene.Services.Impl;
using PellaRa.LineGene.Stubs;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    /// <summary>
    /// Points the library at one temporary work root for the whole test run and hands in what a
    /// caller hands in: a message box that records what it is asked, and the theme.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly RecordingMsgBox MsgBox = new RecordingMsgBox();

        public static readonly string WorkRoot = Init();

        private static string Init()
        {
            var root = Path.Combine(Path.GetTempPath(), "linegene-tests-" + Guid.NewGuid().ToString("N"));
            AppHelper.Initialize(root);
            MsgBoxHelper.MsgBox = MsgBox;
            AppHelper.CurrentTheme = new PlainTheme();
            return root;
        }

        public static void Ensure()
        {
            if (WorkRoot == null) throw new InvalidOperationException();
        }

        public static string NewName(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Absolute, 96 wells: standards 1e6..1e4 in A1-A3, an unknown in A4, a negative control
        /// in A5, samples S1-S5.
        /// </summary>
        public static Experiment CreateAbsolute()
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
            var assay = exper.Detector_Collection[0].Assays[0];
            var tasks = new[] { AssayTaskType.Standard, AssayTaskType.Standard, AssayTaskType.Standard, AssayTaskType.Unknown, AssayTaskType.Negative };
            for (int i = 0; i < tasks.Length; i++)
            {
                var sample = exper.CreateSample("S" + (i + 1));
                exper.Sample_Collection.Add(sample);
                exper.Plate.Wells[i].SampleId = sample.SampleId;
                exper.Plate.Wells[i].Tasks.AddAssayTask(assay, tasks[i], i < 3 ? Math.Pow(10, 6 - i) : 0);
            }
            return exper;
        }

        /// <summary>
        /// The stand-in's curve model: the share of the plateau (1e11 copies) that the copies
        /// reach after the cycles.
        /// </summary>
        public static double Share(double copies, int cycles)
        {
            double product = copies * Math.Pow(2, cycles);
            return product / (product + 1e11);
        }

        /// <summary>
        /// Appends a read of the stage: value(channel, well) for every channel and well.
        /// </summary>
        public static void AddRead(Experiment exper, int stage, int cycle, double temp, Func<int, int, double> value)
        {
            var intensities = Enumerable.Range(0, exper.GetValidChannelCount())
                .Select(c => Enumerable.Range(0, exper.GetWellCount()).Select(w => value(c, w)).ToArray()).ToArray();
            exper.RawData.Add(new RawFlrData
            {
                StageIndex = (byte)stage,
                CycleIndex = cycle,
                Temp = temp,
                Intensities = intensities,
                RawIntensities = intensities.Select(x => (double[])x.Clone()).ToArray(),
            });
        }
    }

    internal class PlainTheme : IThemeNamable
    {
        public string GetThemeName()
        {
            return "default";
        }
    }

    internal class RecordingMsgBox : MsgBox
    {
        public readonly List<string> Errors = new List<string>();

        public MsgBoxResult Answer = MsgBoxResult.Yes;

        public override void ShowError(string message)
        {
            Errors.Add(message);
        }

        public override MsgBoxResult ShowYesNo(string message)
        {
            return Answer;
        }
    }

    /// <summary>
    /// The stand-in handed in as a caller does, connected; Dispose closes it and waits for the runs
    /// started through Start.
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        public readonly SimulatedInstrument Sim;
        public readonly GenericInstrument Inst;
        private readonly List<Task> _runs = new List<Task>();

        public Bench(string serialNo = "LGQ960400001", int tick = 1)
        {
            TestEnvironment.Ensure();
            Sim = new SimulatedInstrument { SerialNo = serialNo, TickMilliseconds = tick };
            Inst = new GenericInstrument(Sim);
            PcrInstrument.Current = Inst;
            Assert.True(Inst.Connect(InstrumentAddress.CreateSerialAddress("SIM")));
        }

        public IExperimentRunController Prepare(Experiment exper)
        {
            var result = exper.PrepareRunAndValidate(Inst);
            Assert.True(result.CanRun, string.Join(";", result.Messages ?? new string[0]));
            return Inst.CreateController(exper);
        }

        public Task Start(IExperimentRunController controller)
        {
            var run = Task.Run(() => controller.Run());
            _runs.Add(run);
            return run;
        }

        /// <summary>
        /// Runs the experiment to its end and returns its controller.
        /// </summary>
        public IExperimentRunController Run(Experiment exper)
        {
            var controller = Prepare(exper);
            Finish(Start(controller));
            return controller;
        }

        public static void Finish(Task run)
        {
            Assert.True(run.Wait(20000), "the run did not end");
        }

        public void Dispose()
        {
            Inst.Close();
            Task.WaitAll(_runs.ToArray(), 20000);
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < milliseconds, "timed out");
                Thread.Sleep(5);
            }
        }

        public static int Count(Experiment exper, Func<RawFlrData, bool> filter = null)
        {
            lock (exper.RawData.SyncObj)
            {
                return exper.RawData.Count(filter ?? (x => true));
            }
        }

        /// <summary>
        /// An absolute experiment with a short program and one Unknown in well A1.
        /// </summary>
        public static Experiment Absolute(int cycles, bool withMelt = false)
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
            exper.Run_Program.Stages.First(x => x.StageType == RunStageType.Quantification).CycleCount = cycles;
            if (withMelt)
            {
                var melt = exper.CreateRunStage(RunStageType.Melt);
                melt.Steps[1].TargetTemp = 80;
                melt.Steps[2].TargetTemp = 90;
                melt.Steps[2].StepTemp = 1;
                exper.Run_Program.Stages.Add(melt);
            }
            AddTask(exper, 0, exper.Detector_Collection[0], AssayTaskType.Unknown);
            return exper;
        }

        public static void AddTask(Experiment exper, int well, Detector detector, AssayTaskType taskType)
        {
            var task = new DetectorTask();
            task.AddAssayTask(detector.Assays[0], taskType);
            exper.Plate.Wells[well].Tasks.Add(task);
        }
    }

    /// <summary>
    /// Analysed experiments for the report tests: the reads come from the stand-in's curve model
    /// (background + signal * share of the plateau reached), then the analysis service runs.
    /// </summary>
    internal static class AnalysedExperiments
    {
        private const int Cycles = 30;

        /// <summary>
        /// Absolute (detector HBV, assay HBV DNA on FAM): standards 1e7, 1e5, 1e3 copies in A1-A3,
        /// sample S1 (none) in A4, S2 (1e6) in A5. SNP (detector CYP2C19, FAM and HEX): S1 allele 1
        /// in A1, S2 both in A2, S3 allele 2 in A3. Melt: S1 (none) in A1, S2 (1e6, melting at
        /// 85 °C) in A2.
        /// </summary>
        public static Experiment Create(ExperimentType type)
        {
            var exper = ExperimentEditor.CreateExperiment(type, PlateType.Pt96);
            exper.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting(1000, 35, NegativeJudgementTargets.Concentration);
            var detector = exper.Detector_Collection[0];
            detector.Name = type == ExperimentType.SNP ? "CYP2C19" : "HBV";
            var assays = detector.Assays.ToArray();
            var copies = new Dictionary<int, double[]>();
            Action<int, string, AssayTaskType, double, double[]> well = (index, sampleId, taskType, known, amounts) =>
            {
                if (sampleId != null && !exper.Sample_Collection.Any(x => x.SampleId == sampleId))
                {
                    var sample = exper.CreateSample(sampleId);
                    sample.Set(KnownColumns.Name, "Patient " + sampleId);
                    exper.Sample_Collection.Add(sample);
                }
                exper.Plate.Wells[index].SampleId = sampleId;
                for (int i = 0; i < assays.Length; i++)
                {
                    exper.Plate.Wells[index].Tasks.AddAssayTask(assays[i], taskType, known);
                }
                copies[index] = amounts;
            };
            if (type == ExperimentType.SNP)
            {
                well(0, "S1", AssayTaskType.Unknown, 0, new[] { 1e6, 0 });
                well(1, "S2", AssayTaskType.Unknown, 0, new[] { 1e6, 1e6 });
                well(2, "S3", AssayTaskType.Unknown, 0, new[] { 0, 1e6 });
            }
            else if (type == ExperimentType.Melt)
            {
                assays[0].PositiveTemp = "HPV-83,87";
                well(0, "S1", AssayTaskType.Unknown, 0, new[] { 0.0 });
                well(1, "S2", AssayTaskType.Unknown, 0, new[] { 1e6 });
            }
            else
            {
                assays[0].Name = "HBV DNA";
                well(0, null, AssayTaskType.Standard, 1e7, new[] { 1e7 });
                well(1, null, AssayTaskType.Standard, 1e5, new[] { 1e5 });
                well(2, null, AssayTaskType.Standard, 1e3, new[] { 1e3 });
                well(3, "S1", AssayTaskType.Unknown, 0, new[] { 0.0 });
                well(4, "S2", AssayTaskType.Unknown, 0, new[] { 1e6 });
            }

            // The signal of each assay shows on its channel, over the background and a little noise.
            Func<int, int, int, double> signal = (c, w, cycles) =>
            {
                double[] amounts;
                int a = Array.FindIndex(assays, x => x.ChannelIndex == c);
                return a >= 0 && copies.TryGetValue(w, out amounts) ? 20000 * TestEnvironment.Share(amounts[a], cycles) : 0;
            };
            var stages = exper.Run_Program.Stages;
            int quan = stages.IndexOf(stages.First(x => x.StageType == RunStageType.Quantification));
            for (int cycle = 0; cycle < Cycles; cycle++)
            {
                TestEnvironment.AddRead(exper, quan, cycle, 60, (c, w) => 1000 + signal(c, w, cycle + 1) + (w + cycle) % 3);
            }
            if (type == ExperimentType.Melt)
            {
                int melt = stages.IndexOf(stages.First(x => x.StageType == RunStageType.Melt));
                for (int i = 0; i <= 70; i++)
                {
                    double temp = 65 + i * 0.4;
                    TestEnvironment.AddRead(exper, melt, i, temp, (c, w) => 1000 + signal(c, w, Cycles) / (1 + Math.Exp((temp - 85) / 0.8)) + (w + i) % 3);
                }
            }
            exper.RunState = RunStatus.Stopped;
            exper.RunInfo.StartTime = new DateTime(2024, 3, 1, 9, 30, 0);
            ServiceHelper.GetAnalysisService().Analyze(exper);
            if (type == ExperimentType.Melt)
            {
                exper.PrepareSampleMeltReports();
            }
            else
            {
                exper.PrepareSampleReports();
            }
            return exper;
        }
    }

    /// <summary>
    /// Builds an analysed experiment as a finished run leaves it: the setup made through
    /// ExperimentEditor, RawData filled from a known curve model, then the analysis service.
    /// Wells A1-A6 hold samples S1-S6 with 1e6, 1e5, 1e4, 1e5, 1e3 and 0 copies (FAM; A1-A3 are
    /// the standards of an absolute run); SNP and relative runs add a HEX assay with its own
    /// copies; a melt stage melts at 82 degrees (82.6 in every second well).
    /// </summary>
    internal static class AnalysedExperiment
    {
        public const string SerialNo = "PR0123456789";

        private static readonly double[] Copies = { 1e6, 1e5, 1e4, 1e5, 1e3, 0 };

        private static readonly double[] Copies2 = { 0, 1e5, 1e5, 1e5, 1e4, 0 };

        public static Experiment Create(ExperimentType type)
        {
            var exper = ExperimentEditor.CreateExperiment(type, PlateType.Pt16);
            if (type == ExperimentType.HRM)
            {
                exper.Run_Program.Stages.Add(exper.CreateRunStage(RunStageType.Melt));
            }
            exper.RunInfo.SerialNo = SerialNo;
            exper.RunInfo.StartTime = DateTime.Now.AddHours(-1);
            exper.RunInfo.EndTime = DateTime.Now;
            var target = exper.Detector_Collection[0];
            if (target.Assays.Count == 0)
            {
                target.Assays.Add(exper.CreateAssayWithDye(exper.Dye_Collection[0]));
            }
            var second = target.Assays.Skip(1).FirstOrDefault();
            if (type == ExperimentType.Relative)
            {
                var reference = exper.CreateDetector();
                reference.IsEndogenousControl = true;
                reference.Assays[0].Dye = exper.Dye_Collection[1];
                exper.Detector_Collection.Add(reference);
                second = reference.Assays[0];
                exper.SetReferenceSampleId("S2");
            }
            for (int w = 0; w < Copies.Length; w++)
            {
                var well = exper.Plate.Wells[w];
                well.SampleId = "S" + (w + 1);
                exper.Sample_Collection.Add(exper.CreateSample(well.SampleId));
                var taskType = w == 5 ? AssayTaskType.Negative
                    : type == ExperimentType.Absolute && w < 3 ? AssayTaskType.Standard : AssayTaskType.Unknown;
                well.Tasks.AddAssayTask(target.Assays[0], taskType, taskType == AssayTaskType.Standard ? Copies[w] : 0);
                if (second != null)
                {
                    well.Tasks.AddAssayTask(second, AssayTaskType.Unknown, 0);
                }
            }
            Func<int, int, int, double> signal = (ch, w, cycles) =>
                100 + 5000 * (w < Copies.Length ? TestEnvironment.Share((ch == 0 ? Copies : Copies2)[w], cycles) : 0);
            var stages = exper.Run_Program.Stages;
            for (int s = 0; s < stages.Count; s++)
            {
                if (stages[s].StageType == RunStageType.Quantification)
                {
                    for (int c = 0; c < stages[s].CycleCount; c++)
                    {
                        TestEnvironment.AddRead(exper, s, c, 60, (ch, w) => signal(ch, w, c));
                    }
                }
                else if (stages[s].StageType == RunStageType.Melt)
                {
                    for (int i = 0; i <= 70; i++)
                    {
                        double temp = 60 + i * 0.5;
                        TestEnvironment.AddRead(exper, s, i, temp, (ch, w) => 100 + (signal(ch, w, 40) - 100)
                            / (1 + Math.Exp((temp - 82 - w % 2 * 0.6) / 0.8)));
                    }
                }
            }
            exper.RunState = RunStatus.Stopped;
            ServiceHelper.GetAnalysisService().AutoAnalyze(exper);
            return exper;
        }
    }
}
