/*
 * Converts a ScanMethod to and from comma-separated text: either ScanAll, or ScanRow followed by
 * one 0 or 1 flag per line, with trailing 0 flags dropped on writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class ScanMethodHelper
    {
        public static ScanMethod Parse(string scanMethod)
        {
            var method = new ScanMethod();
            method.IsScanAll = true;
            // Null input gives a scan-all method, and so does any first token other than ScanRow
            // in any letter case.
            if (scanMethod == null)
            {
                return method;
            }
            var tokens = scanMethod.Split(',');
            if (tokens[0].ToLower() == "scanrow")
            {
                method.IsScanAll = false;
                // Flags past MaxLineCount are ignored, and only an exact 1 turns a line on; for
                // example ScanRow,0,1 enables just index 1.
                for (int i = 0; i < Math.Min(tokens.Length - 1, ScanMethod.MaxLineCount); i++)
                {
                    if (tokens[i + 1] == "1")
                    {
                        method.SetScanLine(i, true);
                    }
                }
            }
            return method;
        }

        public static string AsString(ScanMethod scanMethod)
        {
            var result = new StringBuilder();
            result.Append(scanMethod.IsScanAll ? "ScanAll" : "ScanRow");
            var lines = new List<string>();
            if (!scanMethod.IsScanAll)
            {
                for (int i = 0; i < ScanMethod.MaxLineCount; i++)
                {
                    if (scanMethod.IsScanLine(i))
                    {
                        lines.Add("1");
                    }
                    else
                    {
                        lines.Add("0");
                    }
                }
                // With only index 1 on, the output is ScanRow,0,1; with no lines on, it is plain
                // ScanRow.
                while (lines.Count > 0 && lines[lines.Count - 1] == "0")
                {
                    lines.RemoveAt(lines.Count - 1);
                }
            }
            foreach (var line in lines)
            {
                result.Append(",").Append(line);
            }
            return result.ToString();
        }
    }
}
