/*
 * Tests the static helpers of the service layer against a prepared work root. They cover the
 * configuration folders, the stored user settings, the buzzer alarm file, the command and marker
 * files exchanged with the launcher, the recent-address list and the pure calculators. The
 * configuration and launcher classes run TestEnvironment.Ensure before every test. Several tests
 * change process-wide or static state, such as the current directory, stored settings and the
 * address list, and put it back or reset it themselves, so those restore steps must stay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Services;
using PellaRa.LineGene.Services.Configs;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    public class ConfigurationTests
    {
        public ConfigurationTests()
        {
            // xUnit builds a new instance of the class for every test, so the environment is
            // ensured before each test, not once per class.
            TestEnvironment.Ensure();
        }

        [Fact]
        public void The_work_root_holds_the_folders_and_the_system_setting_has_its_defaults()
        {
            Assert.True(Directory.Exists(AppHelper.Config.GetConfigDir()));
            // The template folders are made under the work root alone, not in the current directory.
            var current = Directory.GetCurrentDirectory();
            // The probe folder sits under the work root, so anything created in it by the getters
            // stays inside the test area.
            var elsewhere = Directory.CreateDirectory(Path.Combine(TestEnvironment.WorkRoot, "elsewhere")).FullName;
            try
            {
                // The current directory is process-wide; pointing it at this folder makes any
                // folder created from a relative path appear there.
                Directory.SetCurrentDirectory(elsewhere);
                Assert.True(Directory.Exists(AppHelper.Config.GetTemplateDir()));
                Assert.True(Directory.Exists(AppHelper.Config.GetReportConfigDir()));
            }
            finally
            {
                // Restored in finally so that a failing assertion cannot leave later tests running
                // from the probe folder.
                Directory.SetCurrentDirectory(current);
            }
            // The probe folder still has no entries, so neither getter resolved its folder against
            // the current directory.
            Assert.Empty(Directory.GetFileSystemEntries(elsewhere));
        }

        [Fact]
        public void The_user_config_keeps_allowed_keys_on_disk_and_refuses_others()
        {
            var config = (GenericUserConfig)AppHelper.UserConfig;
            // Values holding ',' and '=' are stored and read back unchanged through the typed
            // properties.
            config.Set("scan_method", "ScanRow,1");
            config.Set("experiment_archived_directory", "archive=1");
            Assert.Equal("ScanRow,1", AppHelper.UserConfig.ScanMethod);
            Assert.Equal("archive=1", AppHelper.UserConfig.ExperimentArchivedDirectory);
            // Each setting is a key=value line of the auto-login file, and the value is written as
            // is, so its own '=' follows the first one.
            var lines = File.ReadAllLines(AppHelper.Config.GetAutoLoginFilePath());
            Assert.Contains("experiment_archived_directory=archive=1", lines);
            // A key outside the allowed set is rejected with a plain Exception rather than stored.
            var ex = Assert.Throws<Exception>(() => config.Set("use_lastest_column_settings", "true"));
            Assert.Contains("invalid key", ex.Message);
            // The stored value is seen by later tests, so the scan method is put back to ScanAll.
            config.Set("scan_method", "ScanAll");
        }

        [Fact]
        public void Buzzer_alarm_options_default_save_and_read_back()
        {
            // Removing the stored file first means the read below can only return what
            // SaveAlarmSetting wrote.
            File.Delete(Path.Combine(AppHelper.Config.GetConfigDir(), "buzzer_alarm_options.cfg"));
            BuzzerAlarmSettingHelper.SaveAlarmSetting(new BuzzerAlarmSetting { IsAlarmEnabled = false, AlarmSeconds = 30 });
            var setting = BuzzerAlarmSettingHelper.ReadAlarmSetting();
            Assert.False(setting.IsAlarmEnabled);
            Assert.Equal(30, setting.AlarmSeconds);
        }
    }

    public class LauncherTests
    {
        public LauncherTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void A_launcher_command_file_is_parsed_and_bad_ones_give_null()
        {
            // The command file takes the extension the launcher uses for messages sent to this
            // program.
            var file = Path.Combine(AppHelper.Config.GetTempDir(), "command." + CommunicateWithMetroUIHelper.FROM_METROUI_EXT);
            // Only the first line counts: the spaces around RELATIVE are trimmed and the OPEN line
            // after it does not change the result.
            File.WriteAllText(file, "NEW, RELATIVE ,9600\nOPEN,x", Encoding.UTF8);
            var cmd = MetroCommandHelper.ParseMetroCommand(file);
            Assert.Equal(MetroCommand.NEW_COMMAND, cmd.Command);
            Assert.Equal(MetroCommand.EXPERIMENT_RELATIVE, cmd.Parameter);
            Assert.Equal(MetroCommand.PLATE_TYPE_9600, cmd.PlateType);

            // A missing file, a blank first line even when a valid line follows, and a line with
            // only a command all give null instead of throwing.
            Assert.Null(MetroCommandHelper.ParseMetroCommand(file + ".missing"));
            File.WriteAllText(file, "\nNEW,SNP");
            Assert.Null(MetroCommandHelper.ParseMetroCommand(file));
            File.WriteAllText(file, "OPEN");
            Assert.Null(MetroCommandHelper.ParseMetroCommand(file));
        }

        [Fact]
        public void The_running_experiment_marker_is_written_read_and_removed()
        {
            // The marker pairs this process's id with the experiment name, in that order.
            CommunicateWithMetroUIHelper.InstatanceRunningExperStart("Exp1");
            var info = CommunicateWithMetroUIHelper.GetRunningExperInfo();
            Assert.Equal(new[] { Process.GetCurrentProcess().Id.ToString(), "Exp1" }, info);
            CommunicateWithMetroUIHelper.InstatanceRunningExperStop();
            // After stop the marker is gone and reading it yields null.
            Assert.Null(CommunicateWithMetroUIHelper.GetRunningExperInfo());
        }

        [Fact]
        public void Back_to_the_launcher_writes_the_page_file_before_asking_the_system_to_open_it()
        {
            var file = Path.Combine(CommunicationPathHelper.GetCommunicationPath(), "OpenMetroUI.fqy");
            try
            {
                CommunicateWithMetroUIHelper.BackToMetroUI(CommunicateWithMetroUIHelper.TARGET_PAGE_TEMPLATE);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // No program is associated with the launcher's file type on this machine.
            }
            // The file holds the page name as UTF-8 bytes with no BOM, and it exists even when the
            // open failed, which shows it is written before the open is tried.
            Assert.Equal(Encoding.UTF8.GetBytes("template"), File.ReadAllBytes(file));
        }

        [Fact]
        public void Connectable_uppers_keep_the_five_most_recent_first()
        {
            // Both the saved file and the in-memory list are cleared, since Load could otherwise
            // return addresses from earlier runs.
            File.Delete(ConnectableUpperHelper.GetSaveFilePath());
            ConnectableUpperHelper.ConnectableUpperIPs.Clear();
            foreach (var i in Enumerable.Range(1, 6))
            {
                // Addresses 1 to 6 are added; after the sixth the list holds 6,5,4,3,2 and address
                // 1 has been dropped.
                ConnectableUpperHelper.Update("10.0.0." + i);
            }
            // Updating an address that is already present moves it to the front instead of adding
            // a copy, giving 3,6,5,4,2.
            ConnectableUpperHelper.Update("10.0.0.3");
            Assert.Equal(new[] { "10.0.0.3", "10.0.0.6", "10.0.0.5", "10.0.0.4", "10.0.0.2" }, ConnectableUpperHelper.Load());
        }
    }

    public class CalculatorTests
    {
        [Fact]
        public void Annealing_temperature_from_two_primers_one_primer_and_invalid_ones()
        {
            // Wallace rule below 14 bases: 2 * (A + T) + 4 * (G + C).
            var one = TaCalculator.Calculate("ACGTACGTAC", null);
            // ACGTACGTAC has A+T = 5 and G+C = 5, so 2*5 + 4*5 = 30.
            Assert.Equal(30, one.Forward);
            // With no reverse primer the reverse value is NaN, and the annealing value comes from
            // the forward one alone, here 4 below it.
            Assert.True(double.IsNaN(one.Reverse));
            Assert.Equal(26, one.Anneling);

            var both = TaCalculator.Calculate("AGCGGATAACAATTTCACACAGGA", "GTTTTCCCAGTCACGACGTTGTA");
            // The 24- and 23-base primers are past the short-primer rule, so only a range is
            // checked.
            Assert.InRange(both.Forward, 50, 75);
            Assert.InRange(both.Reverse, 50, 75);
            // The annealing value lies below the higher of the two melting values.
            Assert.True(both.Anneling < Math.Max(both.Forward, both.Reverse));

            // Letters other than A, C, G and T are refused, as is a primer with no G or C; both
            // raise ApplicationException carrying the localized message for their key.
            var invalid = Assert.Throws<ApplicationException>(() => TaCalculator.Calculate("ACGTXZ", null));
            Assert.Equal(TaCalculator.GetErrorMessage("InvalidDNAString"), invalid.Message);
            var noGc = Assert.Throws<ApplicationException>(() => TaCalculator.Calculate("ATATATATATATATATAT", null));
            Assert.Equal(TaCalculator.GetErrorMessage("AtLeastOneGCMustBePresent"), noGc.Message);
        }

        [Fact]
        public void Gradient_temperatures_spread_over_the_block()
        {
            // Twelve columns run from the low to the high value with an uneven step: an even step
            // would make the second value 51.126 rather than 50.98.
            var temps = GradTempHelper.Calculate(50, 62.39);
            Assert.Equal(12, temps.Length);
            Assert.Equal(50, temps[0]);
            Assert.Equal(50.98, temps[1], 6);
            Assert.Equal(62.39, temps[11], 6);

            // The 48 variant yields 24 values that never decrease from the low end to the high
            // end.
            var temps48 = GradTempHelper.Calculate48(50, 74.2);
            Assert.Equal(24, temps48.Length);
            Assert.Equal(50, temps48[0]);
            Assert.Equal(74.2, temps48[23]);
            Assert.True(temps48.Zip(temps48.Skip(1), (a, b) => a <= b).All(x => x));
        }

        [Fact]
        public void Scan_method_text_round_trips()
        {
            Assert.True(ScanMethodHelper.Parse("ScanAll").IsScanAll);
            // Parsing ignores case and AsString writes the canonical spelling; each digit after
            // the name flags whether the line at that index is scanned.
            var method = ScanMethodHelper.Parse("scanrow,1,0,1");
            Assert.False(method.IsScanAll);
            Assert.True(method.IsScanLine(0));
            Assert.False(method.IsScanLine(1));
            Assert.True(method.IsScanLine(2));
            Assert.Equal("ScanRow,1,0,1", ScanMethodHelper.AsString(method));
        }

        [Fact]
        public void A_permission_item_that_cannot_be_selected_stays_unselected()
        {
            var changed = 0;
            var item = new PermissionSelectItem(PermissionItems.Log, "Log");
            item.PropertyChanged += (s, e) => changed++;
            // Setting the same value twice raises PropertyChanged only once.
            item.IsSelected = true;
            item.IsSelected = true;
            Assert.Equal(1, changed);
            // Passing false as the third argument makes the item unselectable, so setting
            // IsSelected has no effect.
            var fixedItem = new PermissionSelectItem(PermissionItems.System, "System", false);
            fixedItem.IsSelected = true;
            Assert.False(fixedItem.IsSelected);
        }
    }
}
