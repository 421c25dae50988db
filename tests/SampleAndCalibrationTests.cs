/*
 * Tests of sample ID generation, sample and query CSV export and import, the sample provider
 * switch, calibration parameter packages and single calibration files, and small helpers for
 * gains, target names, column headers and Excel errors. Files are written under the app temp
 * folder with names from TestEnvironment.NewName. The calibration tests use a random serial, so
 * each run gets its own per-instrument config folder. The provider test sets the static
 * SampleProvider.Provider and resets it to null in a finally block, so a failing assertion does
 * not leave the custom provider in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.ExperimentEditHelpers;
using Xunit;

namespace PellaRa.LineGene.Services.Tests
{
    public class SampleAndCalibrationTests
    {
        public SampleAndCalibrationTests()
        {
            TestEnvironment.Ensure();
        }

        /// <summary>
        /// Builds a path in the app temp folder from a name made by TestEnvironment.NewName.
        /// Callers add the extension.
        /// </summary>
        private static string NewPath(string prefix)
        {
            return Path.Combine(AppHelper.Config.GetTempDir(), TestEnvironment.NewName(prefix));
        }

        /// <summary>
        /// Gives the localized header text of a known column, which the tests use as CSV header
        /// text.
        /// </summary>
        private static string Header(string column)
        {
            return ColumnHelper.ColumnSetting.Columns.First(x => x.Name == column).GetLocalizedName();
        }

        [Fact]
        public void Sample_ids_are_generated_and_samples_go_to_csv_and_back_and_come_from_the_provider()
        {
            // A trailing number counts up and keeps its zero padding, so "S098" gives S098 to
            // S100. A prefix with no number starts at 1. A count of 1000 is accepted, while 1001
            // throws in the next test.
            Assert.Equal(new[] { "S098", "S099", "S100" }, SampleHelper.GenerateSampleId("S098", 3));
            Assert.Equal(new[] { "P1", "P2" }, SampleHelper.GenerateSampleId("P", 2));
            Assert.Equal(1000, SampleHelper.GenerateSampleId("X", 1000).Length);

            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt16);
            foreach (var id in SampleHelper.GenerateSampleId("S1", 2))
            {
                var sample = exper.CreateSample(id);
                // The name holds a comma and double quotes, so the round trip checks CSV quoting.
                sample.Set(KnownColumns.SampleName, "name, \"" + id + "\"");
                exper.Sample_Collection.Add(sample);
            }
            var csv = NewPath("samples") + ".csv";
            SampleHelper.ExportSampleToCsv(exper, csv);
            var target = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt16);
            // The target already holds S2, so the import has to merge with it rather than add a
            // second S2.
            target.Sample_Collection.Add(new Sample("S2"));
            SampleHelper.ImportSampleFromCsv(target, csv);
            // S2 keeps its place and only S1 is appended, giving two samples.
            Assert.Equal(new[] { "S2", "S1" }, target.Sample_Collection.Select(x => x.SampleId));
            Assert.Equal("name, \"S1\"", target.Sample_Collection[1].SampleName);
            // The existing S2 takes on the back color of the exported S2.
            Assert.Equal(exper.Sample_Collection[1].RenderSetting.BackColor.ToArgb(), target.Sample_Collection[0].RenderSetting.BackColor.ToArgb());

            // An unknown header keeps its place; a repeated id merges into one sample.
            File.WriteAllLines(csv, new[]
            {
                string.Join(",", Header(KnownColumns.Age), "Remark", Header(KnownColumns.SampleId), Header(KnownColumns.SampleName)),
                "30,x,A1,Anna",
                ",y,A1,",
                "41,z,B2,Bert",
            });
            // Remark is not a known column and is passed over. The second A1 row has an empty age
            // and name, and these blanks do not overwrite Anna and 30 from the first row.
            var samples = SampleHelper.GetSamplesFromCsv(exper.ColumnSetting.GetSampleColumns(), csv).ToList();
            Assert.Equal(new[] { "A1/Anna/30", "B2/Bert/41" }, samples.Select(x => x.SampleId + "/" + x.SampleName + "/" + x.Get(KnownColumns.Age)));

            var table = new DataTable();
            table.Columns.Add(KnownColumns.SampleId);
            table.Columns.Add(KnownColumns.Ct, typeof(double));
            table.Rows.Add("A1", 21.5);
            var queryCsv = NewPath("query") + ".csv";
            // The header list replaces the DataTable column names in the first line of the file.
            SampleHelper.ExportQueryToCsv(table.DefaultView, queryCsv, new List<string> { "Sample", "Ct" });
            // String concatenation formats 21.5 in the current culture, and the exported line must
            // have that same form.
            Assert.Equal(new[] { "Sample,Ct", "A1," + 21.5 }, File.ReadAllLines(queryCsv));
            // A null view writes no file at all.
            SampleHelper.ExportQueryToCsv(null, queryCsv + ".none", null);
            Assert.False(File.Exists(queryCsv + ".none"));

            // With no provider set, GetSample returns a generated sample whose name starts with
            // the localized SampleName header.
            var fromMock = SampleProvider.GetSample("M1");
            Assert.Equal("M1", fromMock[KnownColumns.SampleId]);
            Assert.StartsWith(Header(KnownColumns.SampleName), fromMock[KnownColumns.SampleName]);
            try
            {
                // Provider is static, so the custom provider serves every caller until it is
                // reset.
                SampleProvider.Provider = new LisSampleProvider();
                Assert.Equal("Lis M1", SampleProvider.GetSample("M1")[KnownColumns.SampleName]);
            }
            finally
            {
                // Resetting to null brings back the built-in samples for later tests.
                SampleProvider.Provider = null;
            }
        }

        private class LisSampleProvider : ISampleProviderService
        {
            public Dictionary<string, string> GetSample(string sampleId)
            {
                // Echoes the ID and prefixes "Lis " to form the name, so the test can tell which
                // provider answered.
                return new Dictionary<string, string> { { KnownColumns.SampleId, sampleId }, { KnownColumns.SampleName, "Lis " + sampleId } };
            }
        }

        [Fact]
        public void Bad_sample_counts_and_csv_files_without_sample_id_or_with_an_empty_header_are_refused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => SampleHelper.GenerateSampleId("S1", 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => SampleHelper.GenerateSampleId("S1", 1001));
            // An empty prefix is refused with ArgumentNullException, not the range error used for
            // counts.
            Assert.Throws<ArgumentNullException>(() => SampleHelper.GenerateSampleId("", 1));

            var columns = ColumnHelper.ColumnSetting.GetSampleColumns();
            var csv = NewPath("bad") + ".csv";
            // Each key is a whole file's content and each value is the message key of the error it
            // must raise. The three cases are an empty file, a file with no SampleId column, and a
            // header with an empty cell between two names.
            var cases = new Dictionary<string, string>
            {
                { "", "Setup.ImportSampleFromCsv.InvalidFile" },
                { Header(KnownColumns.SampleName) + ",Remark\nAnna,x", "Setup.ImportSampleFromCsv.NoSampleId" },
                { Header(KnownColumns.SampleId) + ",," + Header(KnownColumns.SampleName) + "\nA1,,Anna", "Setup.ImportSampleFromCsv.TitleCannotBeEmpty" },
            };
            foreach (var pair in cases)
            {
                File.WriteAllText(csv, pair.Key);
                var error = Assert.Throws<ApplicationException>(() => SampleHelper.GetSamplesFromCsv(columns, csv));
                // The exception carries the localized message text, so the expected value also
                // goes through I18nHelper.
                Assert.Equal(I18nHelper.GetMessage(pair.Value), error.Message);
            }
        }

        [Fact]
        public void Calibration_parameters_go_to_a_package_and_from_it_and_from_single_files_into_the_config_folders()
        {
            // A random 12-character uppercase serial starting with PK gives this test its own
            // config folder.
            var serial = ("PK" + Guid.NewGuid().ToString("N")).Substring(0, 12).ToUpperInvariant();
            var ext = I18nHelper.GetMessage("CalibrationFileExt");
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt16);
            exper.RunInfo.SerialNo = serial;
            exper.Calibration.Crosstalk = new CaliCrosstalk();
            // HEX is added before FAM, and the gain built with 2 comes before the one built with
            // 0. The "FAM,HEX" and "F1,F3" checks below therefore show that the config info sorts
            // them.
            foreach (var dye in new[] { "HEX", "FAM" })
            {
                var coe = new DyeCoe(60, 2) { DyeName = dye };
                // Each dye gets 1000 in its own intensity slot: FAM at 0 and HEX at 1.
                coe.Intensities[dye == "FAM" ? 0 : 1] = 1000;
                exper.Calibration.Crosstalk.DyeCoes.Add(coe);
            }
            exper.Calibration.Crosstalk.Gains.Add(new ChannelGain(2, 8));
            exper.Calibration.Crosstalk.Gains.Add(new ChannelGain(0, 8));
            // Sixteen proportions from 1.00 to 1.15, compared after import with the file written
            // for the serial.
            exper.Calibration.FlrProportion = new CaliFlrProportion { Proportions = Enumerable.Range(0, 16).Select(x => 1 + x / 100.0).ToArray() };
            var zip = NewPath("cali") + I18nHelper.GetMessage("CalibrationZipFileExt");
            var gainFile = Path.Combine(AppHelper.Config.GetConfigDir(), serial, "basegain.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(gainFile));
            // The base gain file is placed before export so the package carries it. It is then
            // deleted, so the later check sees it restored by the import.
            File.WriteAllText(gainFile, "MaxGainNum=8");
            CalibrationParameterHelper.ExportCalibrationParameters(zip, exper);
            File.Delete(gainFile);

            // Files measured on the instrument: a baseline and a reference gain.
            var properties = new StringProperties();
            properties.Add("SerialNo", serial);
            var baseline = NewPath("baseline") + ext;
            // The SerialNo property is what ties a single calibration file to its instrument.
            ModelFileHelper.CreateModelFile2<CaliBackground>(baseline).Save(new CaliBackground(16, 4, 1), properties);
            var refGain = NewPath("refergain") + ext;
            ModelFileHelper.CreateModelFile2<MeasuredReferenceGain>(refGain).Save(new MeasuredReferenceGain { new DyeReferenceGain { DyeName = "FAM", Channel = 1, Gain = 3 } }, properties);

            var infos = CalibrationParameterHelper.ExtractInstrumentCalibrationParameters(new[] { zip, baseline, refGain }).ToList();
            // The package yields its two kinds in order, followed by the single files in the order
            // they were passed.
            Assert.Equal("Crosstalk,FlrProportion,Baseline,ReferenceGain", string.Join(",", infos.Select(x => x.Kind)));
            Assert.All(infos, x => Assert.Equal(serial, x.SerialNo));

            var service = ServiceHelper.GetInstrumentCalibrationConfigService();
            var notMeasured = I18nHelper.GetMessage("Calibration.NotMeasured");
            // Before import, every config entry for the new serial reads as not measured.
            Assert.All(service.GetConfigInfos(serial), x => Assert.Equal(notMeasured, x.Value));
            CalibrationParameterHelper.ImportInstrumentCalibrationParameters(infos);
            Assert.Contains(serial, service.GetSerialNos());
            // The reference gain belongs to its own instrument and is not imported.
            Assert.Equal(new[] { I18nHelper.GetMessage("Calibration.Measured"), notMeasured, "FAM,HEX", "F1,F3" },
                service.GetConfigInfos(serial).Select(x => x.Value));
            // The FlrProportion values land unchanged in the serial's proportion file.
            Assert.Equal(exper.Calibration.FlrProportion.Proportions, AppHelper.ConfigFile.GetFlrProportionFile(serial).Load().Model.Proportions);
            Assert.Equal("MaxGainNum=8", File.ReadAllText(gainFile));

            // Each instrument of a package gets its own gain file; a Gain folder in the temp
            // folder is left alone.
            var keep = Path.Combine(Path.GetTempPath(), "Gain", "keep.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(keep));
            File.WriteAllText(keep, "");
            var gains = NewPath("gains") + I18nHelper.GetMessage("CalibrationZipFileExt");
            using (var stream = new ZipOutputStream(File.Create(gains)))
            {
                // Entries named serial6/basegain.ini and serial7/basegain.ini put one folder per
                // instrument in the package.
                foreach (var number in new[] { "6", "7" })
                {
                    var data = System.Text.Encoding.ASCII.GetBytes("MaxGainNum=" + number);
                    stream.PutNextEntry(new ZipEntry(serial + number + "/basegain.ini") { Size = data.Length });
                    stream.Write(data, 0, data.Length);
                }
            }
            // A package holding only gain files yields no parameter infos, but extraction has
            // already copied its gain files into the config folder.
            Assert.Empty(CalibrationParameterHelper.ExtractInstrumentCalibrationParameters(new[] { gains }));
            Assert.Equal("MaxGainNum=6", File.ReadAllText(Path.Combine(AppHelper.Config.GetConfigDir(), serial + "6", "basegain.ini")));
            Assert.True(File.Exists(keep));
            File.Delete(keep);

            var folder = Directory.CreateDirectory(NewPath("unzip")).FullName;
            // UnZip drops the serial folder and leaves the three entries flat in the target
            // folder. OrderBy makes the check independent of the directory listing order.
            CalibrationParameterHelper.UnZip(zip, folder);
            Assert.Equal(new[] { "basegain.ini", "intercross" + ext, "proportion" + ext }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public void A_package_with_an_unknown_entry_and_a_file_of_another_kind_are_refused()
        {
            // Builds a one-entry package under folder PK0000000001 from the given entry name and
            // bytes. It returns the package as the single-item path array the extractor takes.
            Func<string, byte[], string[]> package = (entry, data) =>
            {
                var zip = NewPath("unknown") + I18nHelper.GetMessage("CalibrationZipFileExt");
                using (var stream = new ZipOutputStream(File.Create(zip)))
                {
                    stream.PutNextEntry(new ZipEntry("PK0000000001/" + entry) { Size = data.Length });
                    stream.Write(data, 0, data.Length);
                }
                return new[] { zip };
            };
            var qcFile = AppHelper.ConfigFile.GetQcSettingFile();
            qcFile.Save(new QcSetting());
            // An entry that is a model file of an unsupported type is refused with
            // NotImplementedException carrying that type's full name.
            var model = Assert.Throws<NotImplementedException>(() => CalibrationParameterHelper.ExtractInstrumentCalibrationParameters(
                package("qc" + I18nHelper.GetMessage("CalibrationFileExt"), File.ReadAllBytes(qcFile.FilePath))));
            Assert.Equal(typeof(QcSetting).FullName, model.Message);
            // An entry that is not a model file fails with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => CalibrationParameterHelper.ExtractInstrumentCalibrationParameters(package("readme.txt", new byte[] { 65, 66 })));
            var other = NewPath("other") + ".txt";
            // The .txt path is never created. A single file of an unknown kind is refused with its
            // path as the message.
            var error = Assert.Throws<NotImplementedException>(() => CalibrationParameterHelper.ExtractInstrumentCalibrationParameters(new[] { other }));
            Assert.Equal(other, error.Message);
        }

        [Fact]
        public void Gains_target_names_headers_and_the_excel_error_of_the_remaining_helpers()
        {
            var exper = ExperimentEditor.CreateExperiment(ExperimentType.Absolute, PlateType.Pt16);
            var serial = ("RG" + Guid.NewGuid().ToString("N")).Substring(0, 12);
            var properties = new StringProperties();
            properties.Add("SerialNo", serial);
            AppHelper.ConfigFile.GetReferenceGainFile(serial).Save(new MeasuredReferenceGain { new DyeReferenceGain { DyeName = "FAM", Channel = 1, Gain = 3 } }, properties);
            // The measured gain for channel 1 fills the first slot, and the other three slots of
            // this experiment get AppConsts.DefaultGain.
            Assert.Equal(new byte[] { 3, AppConsts.DefaultGain, AppConsts.DefaultGain, AppConsts.DefaultGain }, GainHelper.GetReferenceGains(exper, serial));

            var single = exper.Detector_Collection[0];
            Assert.Equal(single.Assays[0].Name, AssayHelper.GetTargetName(single.Assays[0]));
            single.Assays[0].Name = "";
            // With the assay name empty, the detector name is used.
            Assert.Equal(single.Name, AssayHelper.GetTargetName(single.Assays[0]));
            var snp = ExperimentEditor.CreateExperiment(ExperimentType.SNP, PlateType.Pt16).Detector_Collection[0];
            // For SNP, the name joins the detector name and the assay name with a space.
            Assert.Equal(snp.Name + " " + snp.Assays[1].Name, AssayHelper.GetTargetName(snp.Assays[1]));
            snp.Assays[1].Name = null;
            // With no assay name, the dye name HEX follows the detector name instead.
            Assert.Equal(snp.Name + " HEX", AssayHelper.GetTargetName(snp.Assays[1]));
            var removed = snp.Assays[1];
            snp.Assays.Clear();
            // Once the assay is no longer in a detector's list, only the dye name is left.
            Assert.Equal("HEX", AssayHelper.GetTargetName(removed));

            Assert.Equal(I18nHelper.GetMessage("Assay.Ct"), AssayColumnHelper.GetHeader("Ct"));

            // This class-not-registered COM error is turned into an ApplicationException with the
            // localized Excel-not-installed message.
            var notInstalled = ExcelExceptionHelper.Wrap(new COMException("Retrieving the COM class factory failed: 80040154 Class not registered"));
            Assert.IsType<ApplicationException>(notInstalled);
            Assert.Equal(I18nHelper.GetMessage("ExcelNotInstalled"), notInstalled.Message);
            var other = new COMException("RPC server unavailable");
            // Any other COM error is returned as the same instance, unwrapped.
            Assert.Same(other, ExcelExceptionHelper.Wrap(other));
        }
    }
}
