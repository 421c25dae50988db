// STAND-IN, NOT THE REPORT DESIGNER.
// The report designer is another program of the product (ReportDesigner.exe beside the entry
// program, started by InspectionSheetHelper.StartDesigner) and cannot be had here. This plain
// console stand-in takes its arguments (/Lang:, /ReportType:, "/TemplateDir:" and the template
// file to open), reads the known-controls file of the template folder, reports what it got on
// the console and in ReportDesigner.out.txt in that folder, and ends.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PellaRa.LineGene.Stubs
{
    internal static class ReportDesigner
    {
        private static void Main(string[] args)
        {
            var names = new[] { "Lang", "ReportType", "TemplateDir" };
            Func<string, string> option = name => args.Where(x => x.StartsWith("/" + name + ":"))
                .Select(x => x.Substring(name.Length + 2)).FirstOrDefault();
            string templateDir = option("TemplateDir");
            var report = new StringBuilder()
                .AppendLine("Lang=" + option("Lang"))
                .AppendLine("ReportType=" + option("ReportType"))
                .AppendLine("TemplateDir=" + templateDir)
                .AppendLine("File=" + args.FirstOrDefault(x => !names.Any(name => x.StartsWith("/" + name + ":"))));
            string known = templateDir == null ? null : Path.Combine(templateDir, "report_known_controls.txt");
            if (known != null && File.Exists(known))
            {
                foreach (string line in File.ReadAllLines(known, Encoding.UTF8))
                {
                    report.AppendLine("Known=" + line);
                }
            }
            Console.Write(report);
            if (templateDir != null && Directory.Exists(templateDir))
            {
                File.WriteAllText(Path.Combine(templateDir, "ReportDesigner.out.txt"), report.ToString(), Encoding.UTF8);
            }
        }
    }
}
