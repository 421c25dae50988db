/*
 * Supplies the field values and the typing plot of SNP inspection sheets, one per printed report
 * item. SetCurrentInspectionSheet selects an item and its sample, then rebuilds one reference
 * point per called genotype as the mean of that genotype's well results. GetSnpTypingCurve returns
 * those reference points, leaving out the current sample's own genotype, and adds the current
 * well's point last. Tags distinguish the two kinds of point for SnpCoordinateCurveRender. Zero
 * coordinates of reference points are moved to the axis maxima from GetGenotypeMaxData unless the
 * data kind is WdCT.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;

namespace PellaRa.LineGene.Services.Reports
{
    internal class SnpInspectionSheetValueProvider : BaseInspectionSheetValueProvider
    {
        IList<ExperReportItem> _reports;
        /// <summary>
        /// One reference point per genotype, ND excluded; rebuilt on every sheet change.
        /// </summary>
        Dictionary<SnpGenotype, SnpWdResult> _snpRefResults;

        public SnpInspectionSheetValueProvider(Experiment exper) : base(exper)
        {
            _reports = exper.Report.Items.Where(x => x.IsPrinted == true).ToList();
            InspectionSheetCount = _reports.Count;
        }

        public override void SetCurrentInspectionSheet(int index)
        {
            CurrentReport = _reports[index];
            CurrentSample = Exper.Sample_Collection.First(x => x.SampleId == CurrentReport.SampleId);

            // The reference points depend only on the experiment's results, not on the selected
            // sample.
            CalculateSnpRefResults();
        }

        private void CalculateSnpRefResults()
        {
            _snpRefResults = new Dictionary<SnpGenotype, SnpWdResult>();

            // Undetermined (ND) results are left out, so ND never gets a reference point.
            var snpResults = from x in Exper.Analysis.Result.SnpResult.WdResults
                             where x.Genotype != SnpGenotype.ND
                             group x by x.Genotype;

            foreach (var results in snpResults)
            {
                // Data[0] and Data[1] are the plot x and y; results typed First at (10,20) and
                // (12,24) give a reference point at (11,22).
                var avgX = results.Average(x => x.Data[0]);
                var avgY = results.Average(x => x.Data[1]);

                // The other fields of the reference point come from the group's first result; only
                // its coordinates are replaced by the means.
                var snpWdResult = results.First().DeepClone();
                snpWdResult.Data[0] = avgX;
                snpWdResult.Data[1] = avgY;

                _snpRefResults[snpWdResult.Genotype] = snpWdResult;
            }
        }

        public override IEnumerable<LineCurveData> GetSnpTypingCurve(string tag)
        {
            List<LineCurveData> list = new List<LineCurveData>();

            var currentSnpResult = Exper.Analysis.Result.SnpResult.WdResults
                .FirstOrDefault(x => x.DetectorName == CurrentReport.DetectorName && x.WellIndex == CurrentReport.WellIndex);

            foreach (var pair in _snpRefResults)
            {
                // The reference point of the current sample's own genotype is skipped, so the
                // current point stands in for it; without a current result every reference point
                // is drawn.
                if (currentSnpResult == null || pair.Key != currentSnpResult.Genotype)
                {
                    // Only the first detector's data kind decides how zero coordinates are
                    // handled.
                    if (Exper.Analysis.Setting.SnpSetting.DetectorSettings[0].DataKind != SnpAnalysisDataKind.WdCT)
                    {
                        double xValue = pair.Value.Data[0];
                        double yValue = pair.Value.Data[1];
                        // A zero coordinate is moved to the axis maximum; with 40 quantification
                        // cycles and a highest y of 35, a point at (0,20) becomes (41,20).
                        if (xValue == 0 && yValue == 0)
                        {
                            xValue = GetGenotypeMaxData()[0];
                            yValue = GetGenotypeMaxData()[1];
                        }
                        else if (xValue == 0 && yValue != 0)
                        {
                            xValue = GetGenotypeMaxData()[0];
                        }
                        else if (xValue != 0 && yValue == 0)
                        {
                            yValue = GetGenotypeMaxData()[1];
                        }
                        list.Add(new LineCurveData(new PointF((float)xValue, (float)yValue))
                        {
                            // A genotype Tag makes the renderer draw only a coloured circle.
                            Tag = pair.Key
                        });
                    }
                    else
                    {
                        list.Add(new LineCurveData(new PointF((float)pair.Value.Data[0], (float)pair.Value.Data[1]))
                        {
                            Tag = pair.Key
                        });
                    }
                }
            }

            if (currentSnpResult != null)
            {
                list.Add(new LineCurveData(new PointF((float)currentSnpResult.Data[0], (float)currentSnpResult.Data[1]))
                {
                    // A result Tag makes the renderer add the black current-sample square.
                    Tag = currentSnpResult
                });
            }

            return list;
        }

        /// <summary>
        /// Returns the x and y axis maxima: one past the longest quantification stage, but at least
        /// 33. Y is raised to the highest result y plus one if that is larger; 30 cycles and a
        /// highest y of 36.5 give [33, 37.5].
        /// </summary>
        private List<double> GetGenotypeMaxData()
        {
            List<double> maxData = new List<double>();

            List<double> yValues = new List<double>();
            foreach (SnpWdResult wdResult in Exper.Analysis.Result.SnpResult.WdResults)
            {
                yValues.Add(wdResult.Data[1]);
            }
            double maxY = yValues.Max();

            int maxCycleCount = 0;
            foreach (RunStage runStage in Exper.RunInfo.Program.Stages)
            {
                // Only Quantification stages count, and the longest of them sets maxCycleCount.
                if (runStage.CycleCount > maxCycleCount && runStage.StageType == RunStageType.Quantification)
                {
                    maxCycleCount = runStage.CycleCount;
                }
            }

            if (maxCycleCount <= 32)
            {
                maxData.Add(33.0d);
                if (maxY <= 32.0d)
                {
                    maxData.Add(33.0d);
                }
                else
                {
                    maxData.Add(maxY + 1);
                }
            }
            else
            {
                maxData.Add(maxCycleCount + 1.0d);
                if (maxY <= maxCycleCount)
                {
                    maxData.Add(maxCycleCount + 1);
                }
                else
                {
                    maxData.Add(maxY + 1);
                }
            }

            return maxData;
        }

        public override string GetDataFieldValue(string name)
        {
            // The genotype of the current item's well and detector is shown as localized enum
            // text, or empty when that well has no result.
            if (IsColumn(name, KnownColumns.Genotype))
            {
                var snpResult = Exper.Analysis.Result.SnpResult.WdResults
                .FirstOrDefault(x => x.WellIndex == CurrentReport.WellIndex && x.DetectorName == CurrentReport.DetectorName);
                if (snpResult != null)
                {
                    return I18nHelper.GetEnumText(snpResult.Genotype);
                }
                else
                {
                    return String.Empty;
                }
            }

            return base.GetDataFieldValue(name);
        }

        public override ColumnDef GetReportColumns(string name)
        {
            // SNP sheets use the SNP report column set, matched by internal or localized name.
            return Exper.ColumnSetting.GetSnpReportColumns().FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        public override ColumnDef GetReportSettingColumns(string name)
        {
            return Exper.ColumnSetting.GetSnpReportSettingColumns().FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        public override double GetPlotYMin(string tag)
        {
            // The plot's lowest y is 2000 for WdCT data and 1 otherwise.
            if (Exper.Analysis.Setting.SnpSetting.DetectorSettings.First().DataKind == SnpAnalysisDataKind.WdCT)
            {
                return 2000;
            }
            return 1;
        }

        protected override ReportPrintSetting GetReportPrintSetting()
        {
            // SNP sheets print with the general report setting.
            return Exper.Report.Setting;
        }
    }
}
