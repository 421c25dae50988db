/*
 * Resolves named report fields for an inspection sheet into display strings drawn from an
 * experiment. GetDataFieldValue checks a fixed set of known columns first. It then falls back to
 * sample, report and report-setting columns, whose lookups subclasses supply along with the
 * current sample and report. Column definitions for known names are looked up once and cached per
 * instance.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using PellaRa.LineGene.Services;

namespace PellaRa.LineGene.Services.Reports
{
    public abstract class BaseInspectionSheetValueProvider : IInspectionSheetValueProvider
    {
        #region properties
        protected readonly Experiment Exper;

        protected abstract ReportPrintSetting GetReportPrintSetting();

        // columnName传表格文本
        public abstract ColumnDef GetReportColumns(string name);
        // columnName传设置对应文本
        public abstract ColumnDef GetReportSettingColumns(string name);
        public abstract void SetCurrentInspectionSheet(int index);

        public ExperimentType ExperType { get { return Exper.Experiment_Property.ExperimentType; } }
        /// <summary>
        /// CurrentSample and CurrentReport are never assigned in this class; subclasses set them,
        /// and GetDataFieldValue reads whichever is current.
        /// </summary>
        protected Sample CurrentSample { get; set; }
        protected ExperReportItem CurrentReport { get; set; }
        public int OffsetHeight { get; set; }
        public int OffsetWidth { get; set; }
        public int InspectionSheetCount { get; set; }
        #endregion

        /// <summary>
        /// Cache for GetColumn, keyed by internal column name; entries live as long as the
        /// provider, so later changes to the experiment's column setting are not picked up.
        /// </summary>
        private Dictionary<string, ColumnDef> _cachedColumns = new Dictionary<string, ColumnDef>();

        public BaseInspectionSheetValueProvider(Experiment exper)
        {
            Exper = exper;
        }

        /// <summary>
        /// Candidates are checked in a fixed order and the first match wins, so a name matching a
        /// known column never reaches the sample or report lookups; a name matches by internal or
        /// localized name. Returns null when nothing matches, or when a sample or report column
        /// matches but its current object is null and no later lookup matches.
        /// </summary>
        public virtual string GetDataFieldValue(string name)
        {
            if (IsColumn(name, KnownColumns.Well)) return Exper.Plate.GetWellName(CurrentReport.WellIndex);
            if (IsColumn(name, KnownColumns.ConcentrationUnit))
            {
                if (!string.IsNullOrEmpty(Exper.Experiment_Property.ConcentrationUnit))
                {
                    return Exper.Experiment_Property.ConcentrationUnit;
                } else
                {
                    // Without an experiment unit, falls back to the first entry of the
                    // comma-separated localized unit list, so a message "a,b" yields "a".
                    return I18nHelper.GetMessage("ConcentrationUnits").Split(',').First();
                }
            }
            // The current time is first converted with the column's AsString and the result is
            // then passed through its Format.
            if (IsColumn(name, KnownColumns.ReportDate)) return GetColumn(KnownColumns.ReportDate).Format(GetColumn(KnownColumns.ReportDate).AsString(System.DateTime.Now));
            if (IsColumn(name, KnownColumns.TestItem)) return CurrentReport.DetectorName;

            ColumnDef col = Exper.ColumnSetting.GetSampleColumns().FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
            
            // 处理表格文本
            if (col != null && CurrentSample != null) return col.Format(CurrentSample.Get(col.Name));
            col = GetReportColumns(name);
            if (col != null && CurrentReport != null) return col.Format(CurrentReport.Properties.Get(col.Name));

            // 处理列文本
            col = GetReportSettingColumns(name);
            if (col != null) return col.Format(GetReportPrintSetting().Properties.Get(col.Name));
            return null;

        }

        /// <summary>
        /// The table and curve getters throw NotImplementedException here; a subclass overrides the
        /// ones its experiment type supports.
        /// </summary>
        public virtual DataTable GetAbsoluteTestResult(string tag, string[] columnNames)
        {
            throw new System.NotImplementedException();
        }

        public virtual DataTable GetMeltTestResult(string tag, string[] columnNames)
        {
            throw new System.NotImplementedException();
        }

        public virtual IEnumerable<LineCurveData> GetAmplificationCurve(string tag)
        {
            throw new System.NotImplementedException();

        }
        public virtual IEnumerable<LineCurveData> GetMeltAmplificationCurve(string tag)
        {
            throw new System.NotImplementedException();

        }

        public virtual IEnumerable<LineCurveData> GetSnpTypingCurve(string tag)
        {
            throw new System.NotImplementedException();

        }

        /// <summary>
        /// When the experiment defines no column with this name, a bare ColumnDef carrying only the
        /// name is cached instead. Callers therefore always get a non-null definition, and IsColumn
        /// can still match the raw name.
        /// </summary>
        protected ColumnDef GetColumn(string columnName)
        {
            if (!_cachedColumns.ContainsKey(columnName))
            {
                var column = Exper.ColumnSetting.Columns.FirstOrDefault(x => x.Name == columnName);
                if (column is null)
                {
                    column = new ColumnDef();
                    column.Name = columnName;
                }

                _cachedColumns[columnName] = column;
            }

            return _cachedColumns[columnName];
        }


        protected bool IsColumn(string reportFieldName, string columnName)
        {
            var column = GetColumn(columnName);

            return column.Name == reportFieldName || column.GetLocalizedName() == reportFieldName;
        }
        #region calculate Plot
        public virtual double GetPlotYMin(string tag)
        {
            return 2000;
        }
        #endregion

    }
}
