using System;
using System.IO;
using System.Linq;
using PellaRa.LineGene.Services;

namespace PellaRa.LineGene.Example
{
    /// <summary>
    /// The caller's part: points the library at a work folder, hands in a message box that
    /// answers on the console, then runs the library's jobs and prints what came back.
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
                return MsgBoxResult.Yes;
            }
        }

        private static void Main(string[] args)
        {
            var workRoot = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "linegene-" + Guid.NewGuid().ToString("N"));
            AppHelper.Initialize(workRoot);
            MsgBoxHelper.MsgBox = new ConsoleMsgBox();
            Console.WriteLine("Work folder: " + workRoot);

            // Users and the audit log
            var users = UserManager.Instance;
            users.DefaultAdmin();
            Console.WriteLine("Login admin: " + users.Login("admin", "123456"));
            Console.WriteLine("May export data: " + users.HasPermission(PermissionItems.DataExport));
            OperatorLogManager.Instance.AddSystemLog("Example started");
            foreach (var log in OperatorLogManager.Instance.QueryLog().Take(3))
            {
                Console.WriteLine("Log: {0} {1} {2}", log.StartTime, log.UserName, log.OperatorItem);
            }

            // Small helpers
            var ta = TaCalculator.Calculate("AGCGGATAACAATTTCACACAGGA", "GTTTTCCCAGTCACGACGTTGTA");
            Console.WriteLine("Primer Tm {0:F1} / {1:F1}, annealing {2:F1}", ta.Forward, ta.Reverse, ta.Anneling);
            Console.WriteLine("Gradient 55-65: " + string.Join(" ", GradTempHelper.Calculate(55, 65).Select(t => t.ToString("F1"))));
            Console.WriteLine("Scan method: " + ScanMethodHelper.AsString(ScanMethodHelper.Parse("ScanRow,1,0,1")));
            var alarm = BuzzerAlarmSettingHelper.ReadAlarmSetting();
            Console.WriteLine("Buzzer alarm: {0}, {1} s", alarm.IsAlarmEnabled, alarm.AlarmSeconds);
            CommunicateWithMetroUIHelper.InstatanceRunningExperStart("Example");
            Console.WriteLine("Running experiment marker: " + string.Join(",", CommunicateWithMetroUIHelper.GetRunningExperInfo()));
            CommunicateWithMetroUIHelper.InstatanceRunningExperStop();

            users.Logout();
            Console.WriteLine("Logged out: " + users.LastUser.UserName);
        }
    }
}
