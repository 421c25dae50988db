/*
 * Wraps one sample's custom report entry. It resolves each assay title into the experiment's
 * detector and dye objects, so report code can read the assays and the sample's column values
 * together.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Services.CustomReport201604
{
    public class Custom1SampleReportItem : ISampleReportItem
    {
        public readonly Experiment Exper;
        public ExperReportItem Report { get; private set; }
        private readonly Sample Sample;

        public Custom1SampleReportItem(Experiment exper, ExperReportItem report)
        {
            this.Exper = exper;
            this.Report = report;
            // First throws InvalidOperationException if no sample with this id exists; the
            // detector and dye lookups below fail the same way for unknown names.
            this.Sample = exper.Sample_Collection.First(x => x.SampleId == report.SampleId);

            var aqTestItems = new List<AqReportAssayModel>();
            foreach (var detectAssay in report.AqAssays)
            {
                // Splits at the last ':', so "Target:A:FAM" gives detector "Target:A" and dye
                // "FAM". A title without ':' makes Substring throw.
                var delimiterIndex = detectAssay.Title.LastIndexOf(':');
                var detectorName = detectAssay.Title.Substring(0, delimiterIndex);
                var dyeName = detectAssay.Title.Substring(delimiterIndex + 1);

                var aqTestItem = new AqReportAssayModel(
                    new Assay
                    {
                        Detector = exper.Detector_Collection.First(x => x.Name == detectorName),
                        Dye = exper.Dye_Collection.First(x => x.Name == dyeName)
                    },
                    detectAssay, 
                    this);
                aqTestItem.TestItem = detectAssay.Title;
                aqTestItems.Add(aqTestItem);
            }
            this.AqTestItems = aqTestItems.ToArray();
        }

        public AqReportAssayModel[] AqTestItems { get; private set; }

        public string GetValue(string columnName)
        {
            // Names listed as sample columns are read from the Sample, and all others from the
            // report's properties. SetValue writes only to the properties, so it does not change
            // what a sample column returns.
            return Exper.ColumnSetting.SampleColumnNames().Contains(columnName) ? Sample.Get(columnName) : Report.Properties.Get(columnName);
        }

        public void SetValue(string columnName, string value)
        {
            this.Report.Properties.Set(columnName, value);
        }
    }
}
