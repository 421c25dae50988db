/*
 * Reads and writes the buzzer alarm options as key=value lines in a UTF-8 file in the
 * configuration directory. ReadAlarmSetting starts from defaults of enabled and 10 seconds, then
 * overrides them with any recognized lines. SaveAlarmSetting rewrites the whole file with both
 * keys.
 */
using System;
using System.Text;
using System.IO;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class BuzzerAlarmSettingHelper
    {        
        #region BuzzerAlarm Setting
        public static BuzzerAlarmSetting ReadAlarmSetting()
        {
            BuzzerAlarmSetting alarmSetting = new BuzzerAlarmSetting()
            {
                IsAlarmEnabled = true,
                AlarmSeconds = 10
            };

            string filepath = GetAlarmSettingPath();
            // A missing file leaves the defaults in place.
            if (File.Exists(filepath))
            {
                string[] lines = File.ReadAllLines(filepath, Encoding.UTF8);
                foreach (string line in lines)
                {
                    string[] items = line.Split('=');
                    // Lines with no '=' or with more than one are skipped, and so are unknown
                    // keys. Keys match regardless of case.
                    if (items.Length == 2)
                    {
                        items[0] = items[0].Trim().ToLower();
                        items[1] = items[1].Trim();
                        if (items[0] == "isalarmenabled")
                        {
                            // Any value other than "true", in any case, disables the alarm, so a
                            // misspelled value turns the alarm off.
                            if (items[1].ToLower() == "true")
                            {
                                alarmSetting.IsAlarmEnabled = true;
                            }
                            else
                            {
                                alarmSetting.IsAlarmEnabled = false;
                            }
                        }
                        else if (items[0] == "alarmseconds")
                        {
                            int seconds = 0;
                            Int32.TryParse(items[1], out seconds);
                            // A value that fails to parse leaves seconds at 0, which is outside 1
                            // to 99, so the default or the value from an earlier line stays.
                            if (seconds >= 1 && seconds <= 99)
                            {
                                alarmSetting.AlarmSeconds = seconds;
                            }
                        }
                    }
                }
            }
            return alarmSetting;
        }

        private static string GetAlarmSettingPath()
        {
            return Path.Combine(AppHelper.Config.GetConfigDir(), "buzzer_alarm_options.cfg");
        }

        public static void SaveAlarmSetting(BuzzerAlarmSetting alarmSetting)
        {
            string[] lines = new string[2];
            // A bool formats as "True" or "False", which the reader accepts because it lowercases
            // the value. AlarmSeconds is written without a range check, and a value outside 1 to
            // 99 is ignored on the next read.
            lines[0] = string.Format("IsAlarmEnabled={0}", alarmSetting.IsAlarmEnabled);
            lines[1] = string.Format("AlarmSeconds={0}", alarmSetting.AlarmSeconds);
            File.WriteAllLines(GetAlarmSettingPath(), lines, Encoding.UTF8);
        }
        #endregion
    }
}
