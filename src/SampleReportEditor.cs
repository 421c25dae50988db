/*
 * Decides, for one experiment, which report columns are shown, which of them a user may edit and
 * which belong to the assay. It also wraps the experiment's report items into ISampleReportItem
 * objects for the requested report type. The column set is fixed at construction from the
 * experiment type and the global melt report flag.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    public class SampleReportEditor
    {
        public readonly Experiment Exper;
        public readonly IEnumerable<ColumnDef> Columns;

        public SampleReportEditor(Experiment exper)
        {
            Exper = exper;

            // The melt report flag wins over the type, so with it set, SNP and HRM experiments
            // also get the absolute columns. Any other type, such as Relative with the flag off,
            // throws NotImplementedException carrying the type name.
            if(exper.Experiment_Property.ExperimentType == ExperimentType.Absolute || AppHelper.IsMeltReport)
            {
                Columns = exper.ColumnSetting.GetAbsoluteReportColumns();
            }
            else if(exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
            {
                Columns = exper.ColumnSetting.GetSnpReportColumns();
            }
            else if(exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
            {
                Columns = exper.ColumnSetting.GetHRMReportColumns();
            }
            else
            {
                throw new NotImplementedException(exper.Experiment_Property.ExperimentType.ToString());
            }
        }

        /// <summary>
        /// Sample columns from the column setting are read-only, as are Ct, calculated
        /// concentration, well, test item and genotype; every other name, including unknown ones,
        /// is editable.
        /// </summary>
        public bool CanInput(string columnName)
        {
            if (Exper.ColumnSetting.SampleColumnNames().Contains(columnName))
            {
                return false;
            }
            else
            {
                if (columnName == KnownColumns.Ct ||
                    columnName == KnownColumns.CalculatedConcentration ||
                    columnName == KnownColumns.Well ||
                    columnName == KnownColumns.TestItem)
                {
                    return false;
                }

                //熔解曲线的Genotype列不可编辑
                if (columnName == KnownColumns.Genotype)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsAassayColumn(string columnName)
        {
            return columnName == KnownColumns.Assay || 
                columnName == KnownColumns.CalculatedConcentration || 
                columnName == KnownColumns.ReferenceConcentration ||
                columnName == KnownColumns.ConcentrationConclusion;
        }

        public IEnumerable<ISampleReportItem> GetReportSamples(ReportType reportType)
        {
            if (reportType == ReportType.Melt)
            {
                // ToArray builds the wrappers at once, so each call returns new wrapper objects
                // over the same underlying items. Any report type other than Melt and Custom1 uses
                // Report.Items.
                return Exper.Report.MeltItems.Select(x => {
                    return new SampleReportItem(Exper, x);
                }).ToArray();
            }
            else if (reportType == ReportType.Custom1)
            {
                return Exper.Report.Custom1Items.Select(x => {
                    return new CustomReport201604.Custom1SampleReportItem(Exper, x);
                }).ToArray();
            }
            else
            {
                return Exper.Report.Items.Select(x => {
                    return new SampleReportItem(Exper, x);
                }).ToArray();
            }
        }
    }
}
