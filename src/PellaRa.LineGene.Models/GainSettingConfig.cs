/*
 * Keeps the instrument's gain parameters as process-wide static state, filled from a text file of
 * "Name=Value" lines. The static constructor sets the defaults, so the properties can be read
 * before any file is loaded. SetGainConfig resets to those defaults, then passes each usable line
 * to Set, which matches names without regard to case and parses numbers in the invariant culture.
 * Because every load starts from the defaults, no value from an earlier file survives into the
 * next one. Within one file, a later line with the same name overwrites an earlier one.
 */
using System;
using System.Globalization;
using System.IO;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The gain parameters of the instrument last loaded from its basegain.ini. The file holds
    /// "Name=Value" lines named like the properties here ([sections] and lines starting with ';'
    /// or '#' are skipped). A missing file or name keeps the default value.
    /// </summary>
    public static class GainSettingConfig
    {
        /// <summary>
        /// Runs once, before the first use of any member, so a caller that never loads a file still
        /// sees the defaults (MaxGainNum 8, GainZoom 1.0, and so on).
        /// </summary>
        static GainSettingConfig()
        {
            Reset();
        }

        #region Properties
        /// <summary>
        /// The serial number of the instrument the file belongs to, or null.
        /// </summary>
        public static string SerialNo { get; private set; }

        public static int MaxGainNum { get; private set; }

        public static double GainZoom { get; private set; }

        public static int CrosstalkFlag { get; private set; }

        public static int AddGainValuePer3Cycle { get; private set; }

        public static int CrosstalkStartCycleGain { get; private set; }

        public static int BaselineStartCycleGain { get; private set; }

        public static int PMTVoltageGain1 { get; private set; }

        public static int PMTVoltageGain2 { get; private set; }

        public static int PMTVoltageGain3 { get; private set; }

        public static int PMTVoltageGain4 { get; private set; }

        public static int PMTVoltageGain5 { get; private set; }

        public static int PMTVoltageGain6 { get; private set; }

        public static int PMTVoltageGain7 { get; private set; }

        public static int PMTVoltageGain8 { get; private set; }
        #endregion

        /// <summary>
        /// Loads the parameters of a basegain.ini; values the file does not give are the defaults.
        /// </summary>
        public static void SetGainConfig(string iniPath)
        {
            // Resetting first means a missing file, or a file that leaves out a name, gives the
            // default rather than the value of a previous load; SerialNo goes back to null.
            Reset();
            if (!File.Exists(iniPath))
            {
                return;
            }
            // If the file exists but cannot be read, the exception reaches the caller with every
            // property already reset to its default.
            foreach (var rawLine in File.ReadAllLines(iniPath))
            {
                var line = rawLine.Trim();
                int equal = line.IndexOf('=');
                // equal is -1 for a line with no '=' and 0 for a line that starts with '=', so
                // both are skipped because they have no name.
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#") || line.StartsWith("[") || equal <= 0)
                {
                    continue;
                }
                // Only the first '=' splits the line, so the value may contain more '='; for
                // "MaxGainNum = 10" the name is "MaxGainNum" and the value is "10".
                Set(line.Substring(0, equal).Trim(), line.Substring(equal + 1).Trim());
            }
        }

        private static void Reset()
        {
            SerialNo = null;
            MaxGainNum = 8;
            GainZoom = 1.0;
            CrosstalkFlag = 0;
            AddGainValuePer3Cycle = 1;
            CrosstalkStartCycleGain = 1;
            BaselineStartCycleGain = 1;
            PMTVoltageGain1 = PMTVoltageGain2 = PMTVoltageGain3 = PMTVoltageGain4 = 0;
            PMTVoltageGain5 = PMTVoltageGain6 = PMTVoltageGain7 = PMTVoltageGain8 = 0;
        }

        /// <summary>
        /// Parses the integer once for all the integer cases; a name that matches no case is
        /// ignored, and a value that fails to parse (such as "1.5" or "") leaves the property
        /// unchanged.
        /// </summary>
        private static void Set(string name, string value)
        {
            int number;
            bool isNumber = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
            // Lower-casing the name makes "MAXGAINNUM" and "maxGainNum" match the same case.
            switch (name.ToLowerInvariant())
            {
                // SerialNo takes the text as it is, without checks, including an empty value.
                case "serialno": SerialNo = value; break;
                case "gainzoom":
                    double zoom;
                    // NumberStyles.Float has no thousands separator, so "1.25" gives 1.25, while
                    // "1,25" fails and GainZoom keeps its current value.
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out zoom)) GainZoom = zoom;
                    break;
                // NumberStyles.Integer allows surrounding white space and a leading sign, so "-3"
                // is accepted.
                case "maxgainnum": if (isNumber) MaxGainNum = number; break;
                case "crosstalkflag": if (isNumber) CrosstalkFlag = number; break;
                case "addgainvalueper3cycle": if (isNumber) AddGainValuePer3Cycle = number; break;
                case "crosstalkstartcyclegain": if (isNumber) CrosstalkStartCycleGain = number; break;
                case "baselinestartcyclegain": if (isNumber) BaselineStartCycleGain = number; break;
                case "pmtvoltagegain1": if (isNumber) PMTVoltageGain1 = number; break;
                case "pmtvoltagegain2": if (isNumber) PMTVoltageGain2 = number; break;
                case "pmtvoltagegain3": if (isNumber) PMTVoltageGain3 = number; break;
                case "pmtvoltagegain4": if (isNumber) PMTVoltageGain4 = number; break;
                case "pmtvoltagegain5": if (isNumber) PMTVoltageGain5 = number; break;
                case "pmtvoltagegain6": if (isNumber) PMTVoltageGain6 = number; break;
                case "pmtvoltagegain7": if (isNumber) PMTVoltageGain7 = number; break;
                case "pmtvoltagegain8": if (isNumber) PMTVoltageGain8 = number; break;
            }
        }
    }
}
