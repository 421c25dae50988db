/*
 * Runs the library end to end from the console: it sets up a work folder, logs in, prints a few
 * helper results, then builds, saves, reopens, runs, analyses and prints one absolute experiment.
 * Order matters, because AppHelper.Initialize sets the configuration and log path that every later
 * call reads, and the message box and theme are handed in before any library job can ask for them.
 * One array of amounts feeds both the standard quantities of the wells and the simulator's
 * TemplateAmounts, so both read the same numbers by position.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using PellaRa.LineGene.Services.Impl;
using PellaRa.LineGene.Services.Reports;
using PellaRa.LineGene.Stubs;

namespace PellaRa.LineGene.Example
{
    /// <summary>
    /// The caller's part: points the library at a work folder, hands in a message box that
    /// answers on the console and the theme, then runs the library's jobs and prints what came
    /// back. The instrument is the stand-in of stubs/.
    /// </summary>
    internal class Program
    {
        private class ConsoleMsgBox : MsgBox
        {
            public override void ShowError(string message)
            {
                Console.WriteLine("[error] " + message);
            }

            public override MsgBoxResult ShowYesNo(string message)
            {
                Console.WriteLine("[question] " + message + " -> yes");
                // Every question is answered yes, so any confirmation the library asks for goes
                // ahead without input.
                return MsgBoxResult.Yes;
            }
        }

        private class Theme : IThemeNamable
        {
            public string GetThemeName()
            {
                return "default";
            }
        }

        private static void Main(string[] args)
        {
            // With no argument, a new folder under the temp path is used, named with the GUID in
            // "N" form (32 hex digits, no dashes), so each run starts empty.
            var workRoot = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "linegene-" + Guid.NewGuid().ToString("N"));
            // Must come first: it sets Config, ConfigFile, UserConfig, Logger and the
            // communication root that the later calls use.
            AppHelper.Initialize(workRoot);
            // The MsgBoxHelper setter turns null into the WinForms default, so this line is what
            // keeps dialogs off the screen.
            MsgBoxHelper.MsgBox = new ConsoleMsgBox();
            AppHelper.CurrentTheme = new Theme();
            Console.WriteLine("Work folder: " + workRoot);

            // Users and the audit log
            var users = UserManager.Instance;
            // Creates the default administrator that the next line logs in as.
            users.DefaultAdmin();
            Console.WriteLine("Login admin: " + users.Login("admin", "123456"));
            Console.WriteLine("May export data: " + users.HasPermission(PermissionItems.DataExport));
            OperatorLogManager.Instance.AddSystemLog("Example started");

            // Small helpers
            var ta = TaCalculator.Calculate("AGCGGATAACAATTTCACACAGGA", "GTTTTCCCAGTCACGACGTTGTA");
            Console.WriteLine("Primer Tm {0:F1} / {1:F1}, annealing {2:F1}", ta.Forward, ta.Reverse, ta.Anneling);
            Console.WriteLine("Gradient 55-65: " + string.Join(" ", GradTempHelper.Calculate(55, 65).Select(t => t.ToString("F1"))));
            Console.WriteLine("Scan method: " + ScanMethodHelper.AsString(ScanMethodHelper.Parse("ScanRow,1,0,1")));

            // Set up an absolute experiment: a dilution series of standards, unknowns and a
            // negative control; save it and open it again.
            var amounts = new[] { 1e6, 1e5, 1e4, 3e5, 3e3, 0 };
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt96);
            // Only the second stage of the run program is changed, to 30 cycles.
            exper.Run_Program.Stages[1].CycleCount = 30;
            var assay = exper.Detector_Collection[0].Assays[0];
            for (int i = 0; i < amounts.Length; i++)
            {
                // Traced: i = 0..2 are Standard (STD1..STD3), 3 and 4 are Unknown (U4, U5), 5 is
                // Negative (NC6).
                var type = i < 3 ? AssayTaskType.Standard : i < 5 ? AssayTaskType.Unknown : AssayTaskType.Negative;
                var sample = exper.CreateSample((i < 3 ? "STD" : i < 5 ? "U" : "NC") + (i + 1));
                exper.Sample_Collection.Add(sample);
                var task = new DetectorTask();
                // Only standards carry their amount; U4, U5 and NC6 get 0 here, so their 3e5, 3e3
                // and 0 reach only the simulator.
                task.AddAssayTask(assay, type, type == AssayTaskType.Standard ? amounts[i] : 0);
                // Well i gets sample i, so wells 0 to 5 are used and the rest of the plate stays
                // empty.
                exper.Plate.Wells[i].SampleId = sample.SampleId;
                exper.Plate.Wells[i].Tasks.Add(task);
            }
            var path = Path.Combine(AppHelper.Config.GetExperimentDir(), "example" + I18nHelper.GetMessage("PcrFileExt.Experiment"));
            ExperimentFileHelper.Save(path, exper);
            // The experiment is replaced by the copy read back from disk, so everything after this
            // works on what the file held.
            exper = RecentOpenExperHelper.Open(path);
            Console.WriteLine("Saved and opened {0}: {1} wells in use", Path.GetFileName(path), exper.Plate.Wells.Count(w => w.Tasks.Count > 0));

            // Run it on the instrument stand-in.
            PcrInstrument.Current = new GenericInstrument(new SimulatedInstrument() { TemplateAmounts = amounts, TickMilliseconds = 1 });
            PcrInstrument.Current.Connect(InstrumentAddress.CreateSerialAddress("SIM"));
            var prepared = exper.PrepareRunAndValidate(PcrInstrument.Current);
            Console.WriteLine("Instrument {0}, can run: {1}", PcrInstrument.Current.SerialNo, prepared.CanRun);
            // The controller runs between Connect and Close.
            PcrInstrument.Current.CreateController(exper).Run();
            PcrInstrument.Current.Close();
            Console.WriteLine("Run state: {0}, {1} readings", exper.RunState, exper.RawData.Count);

            // Analyse it.
            ServiceHelper.GetAnalysisService().AutoAnalyze(exper);
            // First() throws if the analysis made no standard curve.
            Console.WriteLine("Standard curve slope {0:F2}", exper.Analysis.Result.StandardResults.First().Slope);
            // Leaves out empty wells and standards, which keeps U4, U5 and NC6.
            foreach (var well in exper.Plate.Wells.Where(w => w.Tasks.Count > 0 && w.Tasks[0].AssayTasks[0].TaskType != AssayTaskType.Standard))
            {
                // First() throws if a listed well has no per-well result.
                var result = exper.Analysis.Result.WcResults.First(r => r.WellIndex == well.WellIndex);
                Console.WriteLine("{0} {1}: Ct {2:F2}, {3:G3} copies", exper.Plate.GetWellName(well.WellIndex), well.SampleId, result.Ct, result.Concentration);
            }

            // Render its inspection sheet to PNG files, judging the unknowns by concentration.
            exper.AnalysisSetting2.DefaultNegativeJudgementSetting = new NegativeJudgementSetting(1000, 35, NegativeJudgementTargets.Concentration);
            exper.PrepareSampleReports();
            foreach (var item in exper.Report.Items)
            {
                item.IsPrinted = true;
                item.AqAssays.ToList().ForEach(x => x.IsPrinted = true);
            }
            var printer = new InspectionSheetPrinter(exper, ReportType.Absolute, ReportDocument.Load(ReportConfigHelper.GetTemplatePath(ReportType.Absolute, "default")));
            var pages = PreviewPageRenderer.RenderPages(printer.GetPrintDocument());
            for (int i = 0; i < pages.Count; i++)
            {
                // Pages are numbered from 1, as inspection_sheet_1.png, inspection_sheet_2.png and
                // so on, in the work folder.
                var png = Path.Combine(workRoot, "inspection_sheet_" + (i + 1) + ".png");
                pages[i].Save(png, ImageFormat.Png);
                Console.WriteLine("Inspection sheet: " + png);
            }

            users.Logout();
            // Reads LastUser after Logout to print who was logged in.
            Console.WriteLine("Logged out: " + users.LastUser.UserName);
        }
    }
}
