/*
 * Adapts one experiment report row for display. It finds the row's sample and, for
 * absolute-quantification experiments or melt reports, pairs each per-channel assay result with
 * the assay definition it belongs to. GetValue resolves a column name by checking sample columns
 * first, then the test item and well columns, then the report's own properties. AqReportAssayModel
 * wraps one assay result with display text and change notification for its printed flag.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    public class SampleReportItem : ISampleReportItem
    {
        /// <summary>
        /// Stays null unless the experiment is absolute quantification or a melt report is active,
        /// since the constructor builds it only then.
        /// </summary>
        public AqReportAssayModel[] AqTestItems { get; private set; }

        public readonly Experiment Exper;
        private readonly Sample Sample;

        public ExperReportItem Report { get; private set; }

        public SampleReportItem(Experiment exper, ExperReportItem report)
        {
            this.Exper = exper;
            this.Report = report;

            // First throws if no sample has the report's SampleId, so a report row must refer to
            // an existing sample; the detector and assay lookups below throw the same way when
            // nothing matches.
            this.Sample = exper.Sample_Collection.First(x => x.SampleId == report.SampleId);

            if (exper.Experiment_Property.ExperimentType == ExperimentType.Absolute || AppHelper.IsMeltReport)
            {
                List<AqReportAssayModel> aqTestItems = new List<AqReportAssayModel>();
                var detector = exper.Detector_Collection.First(x => x.Name == report.DetectorName);
                foreach (var aqAssay in report.AqAssays)
                {
                    // A result with no tube name is matched by channel alone. With a tube name,
                    // both channel and tube must match, so the same channel in different tubes
                    // maps to different assays.
                    if (aqAssay.TubeName == null)
                    {
                        aqTestItems.Add(new AqReportAssayModel(
                            detector.Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex), aqAssay, this));
                    }
                    else
                    {
                        aqTestItems.Add(new AqReportAssayModel(
                            detector.Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex && x.TubeName == aqAssay.TubeName), aqAssay, this));
                    }
                }
                this.AqTestItems = aqTestItems.ToArray();
            }
        }

        public string GetValue(string columnName)
        {
            // The order of checks matters: a name that is both a sample column and a known column
            // resolves to the sample value.
            if (Exper.ColumnSetting.SampleColumnNames().Contains(columnName))
            {
                return Sample.Get(columnName);
            }

            if (columnName == KnownColumns.TestItem)
            {
                return Report.DetectorName;
            }

            if (columnName == KnownColumns.Well)
            {
                // Turns the report's numeric well index into the plate's well name.
                return Exper.Plate.GetWellName(Report.WellIndex);
            }

            return Report.Properties.Get(columnName);
        }

        /// <summary>
        /// Unlike GetValue, this does not route any name to the sample or to the test item or well;
        /// every name is stored in the report properties.
        /// </summary>
        public void SetValue(string columnName, string value)
        {
            Report.Properties.Set(columnName, value);
        }
    }

    public class AqReportAssayModel : INotifyPropertyChanged
    {
        public Assay Assay { get; private set; }
        public AqReportAssayItem AssayReport { get; private set; }
        public ISampleReportItem SampleReport { get; private set; }

        public AqReportAssayModel(Assay assay, AqReportAssayItem assayReport, ISampleReportItem sampleReport)
        {
            this.Assay = assay;
            this.AssayReport = assayReport;
            this.SampleReport = sampleReport;

            // TestItem is the dye name, with the assay name in parentheses when one is present:
            // dye X with assay Y gives X(Y), and an empty assay name gives just X.
            this.TestItem = assay.Dye.Name;
            if (!string.IsNullOrEmpty(assay.Name))
            {
                this.TestItem = string.Format("{0}({1})", this.TestItem, assay.Name);
            }
        }

        public bool IsPrinted
        {
            get => this.AssayReport.IsPrinted;
            // Writes through to the underlying report item and raises PropertyChanged only when
            // the value actually changes.
            set
            {
                if (this.AssayReport.IsPrinted == value)
                {
                    return;
                }

                this.AssayReport.IsPrinted = value;
                this.OnPropertyChanged(nameof(this.IsPrinted));
            }
        }

        public string TestItem { get; set; }

        /// <summary>
        /// A result of 0 is shown as blank. Ct values use "#.##" under the "calvetix" theme and "#.#"
        /// otherwise, e.g. 23.456 gives "23.46" or "23.5". Other values go through the
        /// concentration formatter.
        /// </summary>
        public string DetectResult =>
            (this.AssayReport.DetectResult == 0)
            ? null
            : (this.AssayReport.IsJudgeByCt)
                ? (AppHelper.CurrentTheme.GetThemeName().Equals("calvetix") ? this.AssayReport.DetectResult.ToString("#.##") : this.AssayReport.DetectResult.ToString("#.#"))
                : ConcentrationHelper.Format(this.AssayReport.DetectResult);

        /// <summary>
        /// Localized text of the result's conclusion value.
        /// </summary>
        public string Conclusion => I18nHelper.GetEnumText(this.AssayReport.Conclusion);

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
