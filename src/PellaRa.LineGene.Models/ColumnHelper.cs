/*
 * Builds the program's default column setting. CreateDefault defines 27 columns and adds them to a
 * new ColumnSetting in a fixed order. It then gives each of seven categories an ordered list of
 * column names with SetNames. The categories are sample, query, absolute report, absolute report
 * setting, SNP report, SNP report setting and HRM report. ColumnSetting.GetColumns later turns
 * those names back into definitions. The public property builds everything anew on each read.
 */
using System.Collections.Generic;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The program's column setting: every known column and the default content of each
    /// category.
    /// </summary>
    public static class ColumnHelper
    {
        /// <summary>
        /// The column categories that callers name.
        /// </summary>
        public static class Categoies
        {
            /// <summary>
            /// The keys ColumnSetting uses for its name lists; a lookup must match this text
            /// exactly.
            /// </summary>
            public const string Sample = "Sample";

            public const string Query = "Query";
        }

        /// <summary>
        /// A new copy on every read, so an experiment may change its own setting.
        /// </summary>
        public static ColumnSetting ColumnSetting
        {
            // Each read builds a new ColumnSetting with new ColumnDef objects, so changes made to
            // one copy never reach another copy or later reads.
            get { return CreateDefault(); }
        }

        private static ColumnSetting CreateDefault()
        {
            var setting = new ColumnSetting();
            // The data type decides how ColumnDef parses and shows values. ReportDate and
            // SamplingTime are date columns, shown as "yyyy-MM-dd" and "yyyy-MM-dd HH:mm". Color
            // is plain text here, but ColumnDef.Parse recognises it by name and turns it into a
            // Color.
            var columns = new List<ColumnDef>
            {
                new ColumnDef(KnownColumns.SampleId, ColumnDataType.Text),
                new ColumnDef(KnownColumns.SampleName, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Color, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Name, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Sex, ColumnDataType.Enum),
                new ColumnDef(KnownColumns.Age, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Department, ColumnDataType.Enum),
                new ColumnDef(KnownColumns.BedNo, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Doctor, ColumnDataType.Enum),
                new ColumnDef(KnownColumns.HospitalName, ColumnDataType.Enum),
                new ColumnDef(KnownColumns.ReportName, ColumnDataType.Enum),
                new ColumnDef(KnownColumns.ReportDate, ColumnDataType.DateTime, "yyyy-MM-dd"),
                new ColumnDef(KnownColumns.Well, ColumnDataType.Text),
                new ColumnDef(KnownColumns.TestItem, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Assay, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Dye, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Ct, ColumnDataType.Text),
                new ColumnDef(KnownColumns.CalculatedConcentration, ColumnDataType.Text),
                new ColumnDef(KnownColumns.StandardConcentration, ColumnDataType.Text),
                new ColumnDef(KnownColumns.ReferenceConcentration, ColumnDataType.Text),
                new ColumnDef(KnownColumns.ConcentrationUnit, ColumnDataType.Enum),
                new ColumnDef(KnownColumns.ConcentrationConclusion, ColumnDataType.Enum),
                new ColumnDef(KnownColumns.AqConclusion, ColumnDataType.Text),
                new ColumnDef(KnownColumns.Fluorescence, ColumnDataType.Text),
                new ColumnDef(KnownColumns.FileName, ColumnDataType.Text),
                new ColumnDef(KnownColumns.SamplingTime, ColumnDataType.DateTime, "yyyy-MM-dd HH:mm"),
                new ColumnDef(KnownColumns.Genotype, ColumnDataType.Text),
            };
            // The order of Columns is only the definition order; each category gets its own order
            // from its name list.
            foreach (var column in columns)
            {
                setting.Columns.Add(column);
            }

            // The sample table lists columns in this order, with Color last.
            setting.SetNames(Categoies.Sample, new[]
            {
                KnownColumns.SampleId, KnownColumns.SampleName, KnownColumns.Name, KnownColumns.Sex, KnownColumns.Age,
                KnownColumns.Department, KnownColumns.BedNo, KnownColumns.Doctor, KnownColumns.Color,
            });
            setting.SetNames(Categoies.Query, new[]
            {
                KnownColumns.SampleId, KnownColumns.SampleName, KnownColumns.Name, KnownColumns.Sex, KnownColumns.Age,
                KnownColumns.Department, KnownColumns.BedNo, KnownColumns.Doctor, KnownColumns.TestItem, KnownColumns.Assay,
                KnownColumns.Dye, KnownColumns.Ct, KnownColumns.CalculatedConcentration, KnownColumns.StandardConcentration,
                KnownColumns.ReferenceConcentration, KnownColumns.ConcentrationUnit, KnownColumns.ConcentrationConclusion,
                KnownColumns.FileName,
            });
            // The report categories use ColumnSetting's internal names, which only this assembly
            // can pass to SetNames.
            setting.SetNames(ColumnSetting.AbsoluteReport, new[]
            {
                KnownColumns.Well, KnownColumns.TestItem, KnownColumns.Assay, KnownColumns.Dye, KnownColumns.Ct,
                KnownColumns.CalculatedConcentration, KnownColumns.ReferenceConcentration, KnownColumns.ConcentrationUnit,
                KnownColumns.ConcentrationConclusion, KnownColumns.AqConclusion, KnownColumns.SamplingTime,
            });
            setting.SetNames(ColumnSetting.AbsoluteReportSetting, new[]
            {
                KnownColumns.HospitalName, KnownColumns.ReportName, KnownColumns.ReportDate, KnownColumns.ReferenceConcentration,
            });
            // The SNP and HRM report tables use the same four columns. ReportColumnNames merges
            // them with Distinct, so each column appears only once.
            setting.SetNames(ColumnSetting.SnpReport, new[]
            {
                KnownColumns.Well, KnownColumns.TestItem, KnownColumns.Genotype, KnownColumns.SamplingTime,
            });
            setting.SetNames(ColumnSetting.SnpReportSetting, new[]
            {
                KnownColumns.HospitalName, KnownColumns.ReportName, KnownColumns.ReportDate,
            });
            setting.SetNames(ColumnSetting.HRMReport, new[]
            {
                KnownColumns.Well, KnownColumns.TestItem, KnownColumns.Genotype, KnownColumns.SamplingTime,
            });
            // Categories not set here give an empty name list from GetNames.
            return setting;
        }
    }
}
