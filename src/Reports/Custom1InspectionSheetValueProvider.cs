/*
 * Supplies the field values of one inspection sheet per printed Custom1 report item. The
 * constructor gathers the printed items, the cached kit results of the experiment and the Custom1
 * config. SetCurrentInspectionSheet selects an item and its sample, then rebuilds a table of
 * per-kit fields. GetDataFieldValue answers from that table first and falls back to the base
 * provider. SetKitNames has to be called before the first sheet is selected.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Reports
{
    internal class Custom1InspectionSheetValueProvider : BaseInspectionSheetValueProvider
    {
        private readonly CustomReport201604.Custom1ReportConfig _config;
        private readonly IList<ExperReportItem> _reports;
        private readonly List<CustomReport201604.CrSampleKitResult> _sampleKitResults;
        private List<CustomReport201604.CrSampleKitResult> _currentKitResults;
        /// <summary>
        /// Field values of the current sheet, keyed by the report name of kit and result part;
        /// cleared and refilled on each SetCurrentInspectionSheet.
        /// </summary>
        private readonly Dictionary<string, string> _custom1Fields;
        
        private List<string> _kitNames;
        
        /// <summary>
        /// Must come before the first SetCurrentInspectionSheet, which iterates these names for
        /// every sheet.
        /// </summary>
        public void SetKitNames(List<string> kitNames)
        {
            _kitNames = kitNames;
        }

        public Custom1InspectionSheetValueProvider(Experiment exper) : base(exper)
        {
            // Only items marked printed become sheets, so a sheet index counts among these items
            // alone.
            _reports = exper.Report.Custom1Items.Where(x => x.IsPrinted == true).ToList();
            InspectionSheetCount = _reports.Count;
           
            _sampleKitResults = Custom1ReportHelper.GetCachedSampleKitResults(exper);
            _config = Custom1ReportHelper.GetCustom1ReportConfig(exper);
            _custom1Fields = new Dictionary<string, string>();
        }

        public override void SetCurrentInspectionSheet(int index)
        {
            CurrentReport = _reports[index];
            // First throws when no sample carries the item's SampleId.
            CurrentSample = Exper.Sample_Collection.First(x => x.SampleId == CurrentReport.SampleId);

            _currentKitResults = _sampleKitResults.Where(x => x.SampleId == CurrentReport.SampleId).ToList();
            _custom1Fields.Clear();
            foreach (var kitName in _kitNames)
            {
                var result = _currentKitResults == null ? null : _currentKitResults.FirstOrDefault(x => x.KitName == kitName);

                // Each kit yields three fields: gene type, medication and metabolism velocity. A
                // missing kit result, a missing Result or a null part reads "FALSE"; a kit with no
                // result row for this sample gets "FALSE" in all three.
                _custom1Fields[Custom1ReportHelper.ConvertToNameInReport(_config, kitName, "GeneType")] = result == null || result.Result == null || result.Result.GeneType == null
                        ? "FALSE"
                        : result.Result.GeneType;
                _custom1Fields[Custom1ReportHelper.ConvertToNameInReport(_config, kitName, "Medication")] = result == null || result.Result == null || result.Result.Medication == null
                        ? "FALSE"
                        : result.Result.Medication;
                _custom1Fields[Custom1ReportHelper.ConvertToNameInReport(_config, kitName, "MetabolismVelocity")] = result == null || result.Result == null || result.Result.MetabolismVelocity == null
                        ? "FALSE"
                        : result.Result.MetabolismVelocity;
            }
        }

        public override string GetDataFieldValue(string name)
        {
            // A Custom1 field wins over a base field that has the same name.
            if (_custom1Fields.ContainsKey(name))
            {
                return _custom1Fields[name];
            }
            return base.GetDataFieldValue(name);
        }

        public override ColumnDef GetReportColumns(string name)
        {
            // Matches either the internal or the localized column name, and returns null when
            // neither matches.
            return Exper.ColumnSetting.GetAbsoluteReportColumns()
            .FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        public override ColumnDef GetReportSettingColumns(string name)
        {
            return Exper.ColumnSetting.GetAbsoluteReportSettingColumns()
                .FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        protected override ReportPrintSetting GetReportPrintSetting()
        {
            // Custom1 sheets print with their own setting, not the general report setting.
            return Exper.Report.Custom1Setting;
        }
    }
}
