using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;

namespace PellaRa.LineGene.Services.Reports
{
    /// <summary>
    /// SNP检测曲线渲染
    /// </summary>
    internal class SnpCoordinateCurveRender : DefaultCoordinateCurveRender
    {
        public SnpCoordinateCurveRender(RenderContext renderContext) : base(renderContext, false)
        {
        }

        /// <summary>
        /// Each point is drawn as an 8x8 ring centred on the transformed first point, coloured by
        /// genotype. Only the current sample's point carries an SnpWdResult tag; reference points
        /// carry a bare SnpGenotype.
        /// </summary>
        protected override void RenderMarker(LineCurveData line)
        {
            Graphics g = RenderContext.Graphics;
            Point point = new Point(TransformX(line.Points.First().X), TransformY(line.Points.First().Y));
            var snpWdResult = line.Tag as SnpWdResult;
            SnpGenotype genotype = SnpGenotype.ND;
            if (snpWdResult != null)
            {
                genotype = snpWdResult.Genotype;
            }
            else
            {
                // A tag that is neither SnpWdResult nor SnpGenotype makes this cast throw, so
                // every line handed to this renderer must be tagged with one or the other.
                genotype = (SnpGenotype)line.Tag;
            }

            using (Pen p = new Pen(ColorTables.Genotype.GetColor(genotype), 1))
            {
                g.DrawEllipse(p, new Rectangle(point.X - 4, point.Y - 4, 8, 8));
            }
            // A filled 4x4 square inside the ring marks the current sample, matching the black
            // square shown in the legend.
            if (snpWdResult != null)
            {
                g.FillRectangle(Brushes.Black, new Rectangle(point.X - 2, point.Y - 2, 4, 4));
            }
        }

        public override void Render(ICoordinateCurveElem elem, Rectangle bounds)
        {
            // The legend is drawn after the base render so that it sits on top of the axes and
            // curves.
            base.Render(elem, bounds);
            this.RenderSnpLegend();
        }

        /// <summary>
        /// Draws one legend row, left to right, starting 10 px inside the axis area: three genotype
        /// rings, then the current-sample square. Each entry advances dx by its marker width, its
        /// text width and a 10 px gap.
        /// </summary>
        protected void RenderSnpLegend()
        {
            if (elem.Lines == null)
            {
                return;
            }

            Graphics g = RenderContext.Graphics;
            // "gf" has both an ascender and a descender, so its measured height gives a full line
            // height for centring the markers vertically.
            int lineHeight = g.MeasureString("gf", elem.LegendFont).ToSize().Height;

            int dx = axisBounds.Left + 10;
            int dy = axisBounds.Top + 10;

            string[] legendKeys = new string[] { "Homozygote1", "Homozygote2", "Heterozygote", "CurrentSample" };
            foreach (string legendKey in legendKeys)
            {
                Color color = Color.Transparent;
                string text = I18nHelper.GetMessage("Report.Snp." + legendKey);
                switch (legendKey)
                {
                    case "Homozygote1":
                        color = ColorTables.Genotype.GetColor(SnpGenotype.First);
                        break;
                    case "Homozygote2":
                        color = ColorTables.Genotype.GetColor(SnpGenotype.Second);
                        break;
                    case "Heterozygote":
                        color = ColorTables.Genotype.GetColor(SnpGenotype.Both);
                        break;
                    case "CurrentSample":
                        color = Color.Black;
                        // The 6 px square is centred on the text line; (lineHeight - 6) / 2 is the
                        // top offset.
                        g.FillRectangle(Brushes.Black, new Rectangle(dx, dy + (lineHeight - 6) / 2, 6, 6));
                        dx += 6;
                        break;
                }

                // Every entry except the current sample gets a ring, so each entry draws exactly
                // one marker.
                if (legendKey.Equals("CurrentSample") == false)
                {
                    using (Pen p = new Pen(color, 1))
                    {
                        g.DrawEllipse(p, new Rectangle(dx, dy + (lineHeight - 8) / 2, 8, 8));
                    }
                    dx += 8;
                }
                using (Brush b = new SolidBrush(color))
                {
                    g.DrawString(text, elem.LegendFont, b, dx, dy);
                }
                dx += g.MeasureString(text, elem.LegendFont).ToSize().Width + 10;
            }
        }
    }

    internal class Custom1InspectionSheetValueProvider : BaseInspectionSheetValueProvider
    {
        private readonly CustomReport201604.Custom1ReportConfig _config;
        private readonly IList<ExperReportItem> _reports;
        private readonly List<CustomReport201604.CrSampleKitResult> _sampleKitResults;
        private List<CustomReport201604.CrSampleKitResult> _currentKitResults;
        private readonly Dictionary<string, string> _custom1Fields;
        
        private List<string> _kitNames;
        
        public void SetKitNames(List<string> kitNames)
        {
            _kitNames = kitNames;
        }

        /// <summary>
        /// Only reports flagged as printed become sheets, so indexes passed to
        /// SetCurrentInspectionSheet are positions in this filtered list.
        /// </summary>
        public Custom1InspectionSheetValueProvider(Experiment exper) : base(exper)
        {
            _reports = exper.Report.Custom1Items.Where(x => x.IsPrinted == true).ToList();
            InspectionSheetCount = _reports.Count;
           
            _sampleKitResults = Custom1ReportHelper.GetCachedSampleKitResults(exper);
            _config = Custom1ReportHelper.GetCustom1ReportConfig(exper);
            _custom1Fields = new Dictionary<string, string>();
        }

        /// <summary>
        /// SetKitNames must be called before this method, because iterating a null _kitNames
        /// throws. First() throws if the report's sample id is missing from the sample collection.
        /// </summary>
        public override void SetCurrentInspectionSheet(int index)
        {
            CurrentReport = _reports[index];
            CurrentSample = Exper.Sample_Collection.First(x => x.SampleId == CurrentReport.SampleId);

            _currentKitResults = _sampleKitResults.Where(x => x.SampleId == CurrentReport.SampleId).ToList();
            // Fields are rebuilt for each sheet so that values from the previous sample never leak
            // into this one.
            _custom1Fields.Clear();
            foreach (var kitName in _kitNames)
            {
                var result = _currentKitResults == null ? null : _currentKitResults.FirstOrDefault(x => x.KitName == kitName);

                // A missing kit result, or a null value within it, is printed as the literal
                // "FALSE" for each of the three fields.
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
            // Kit fields take precedence over base fields that have the same report name.
            if (_custom1Fields.ContainsKey(name))
            {
                return _custom1Fields[name];
            }
            return base.GetDataFieldValue(name);
        }

        public override ColumnDef GetReportColumns(string name)
        {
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
            return Exper.Report.Custom1Setting;
        }
    }

    internal class SnpInspectionSheetValueProvider : BaseInspectionSheetValueProvider
    {
        IList<ExperReportItem> _reports;
        Dictionary<SnpGenotype, SnpWdResult> _snpRefResults;

        /// <summary>
        /// Only printed report items become sheets, and their count sets how many sheets are
        /// produced.
        /// </summary>
        public SnpInspectionSheetValueProvider(Experiment exper) : base(exper)
        {
            _reports = exper.Report.Items.Where(x => x.IsPrinted == true).ToList();
            InspectionSheetCount = _reports.Count;
        }

        public override void SetCurrentInspectionSheet(int index)
        {
            CurrentReport = _reports[index];
            CurrentSample = Exper.Sample_Collection.First(x => x.SampleId == CurrentReport.SampleId);

            CalculateSnpRefResults();
        }

        /// <summary>
        /// Builds one reference point per called genotype by averaging the Data[0]/Data[1] of all
        /// wells with that genotype; ND wells are excluded. For example, two First wells at (10,
        /// 20) and (14, 30) give a reference point at (12, 25).
        /// </summary>
        private void CalculateSnpRefResults()
        {
            _snpRefResults = new Dictionary<SnpGenotype, SnpWdResult>();

            var snpResults = from x in Exper.Analysis.Result.SnpResult.WdResults
                             where x.Genotype != SnpGenotype.ND
                             group x by x.Genotype;

            foreach (var results in snpResults)
            {
                var avgX = results.Average(x => x.Data[0]);
                var avgY = results.Average(x => x.Data[1]);

                // The clone keeps the averaging from overwriting the stored well results.
                var snpWdResult = results.First().DeepClone();
                snpWdResult.Data[0] = avgX;
                snpWdResult.Data[1] = avgY;

                _snpRefResults[snpWdResult.Genotype] = snpWdResult;
            }
        }

        /// <summary>
        /// Returns the reference points for every genotype except the current well's own, followed
        /// by the current well's point last. Dropping the reference point for the same genotype
        /// avoids drawing a second marker in that cluster.
        /// </summary>
        public override IEnumerable<LineCurveData> GetSnpTypingCurve(string tag)
        {
            List<LineCurveData> list = new List<LineCurveData>();

            var currentSnpResult = Exper.Analysis.Result.SnpResult.WdResults
                .FirstOrDefault(x => x.DetectorName == CurrentReport.DetectorName && x.WellIndex == CurrentReport.WellIndex);

            foreach (var pair in _snpRefResults)
            {
                if (currentSnpResult == null || pair.Key != currentSnpResult.Genotype)
                {
                    // Outside WdCT mode, a zero coordinate is moved to the plot maximum so the
                    // point lands on the far edge instead of at the origin. Only the first
                    // detector's data kind is checked.
                    if (Exper.Analysis.Setting.SnpSetting.DetectorSettings[0].DataKind != SnpAnalysisDataKind.WdCT)
                    {
                        double xValue = pair.Value.Data[0];
                        double yValue = pair.Value.Data[1];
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
                    Tag = currentSnpResult
                });
            }

            return list;
        }

        /// <summary>
        /// Returns [xMax, yMax] based on the longest amplify stage, with a floor of 32 cycles. For
        /// example, 40 cycles and a maximum Y of 38 give [41, 41]; 30 cycles and a maximum Y of 35
        /// give [33, 36].
        /// </summary>
        private List<double> GetGenotypeMaxData()
        {
            List<double> maxData = new List<double>();

            List<double> yValues = new List<double>();
            foreach (SnpWdResult wdResult in Exper.Analysis.Result.SnpResult.WdResults)
            {
                yValues.Add(wdResult.Data[1]);
            }
            // Max() throws on an empty sequence, so this needs at least one well result.
            double maxY = yValues.Max();

            int maxCycleCount = 0;
            foreach (RunStage runStage in Exper.RunInfo.Program.Stages)
            {
                if (runStage.CycleCount > maxCycleCount && runStage.StageType == RunStageType.Quantification)
                {
                    maxCycleCount = runStage.CycleCount;
                }
            }

            if (maxCycleCount <= 32)
            {
                double xmax = 33.0d;
                maxData.Add(xmax);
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
                double xmax = maxCycleCount + 1.0d;
                maxData.Add(xmax);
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
            // An empty string is returned when the current well has no SNP result; the renderer
            // then prints a single space.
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
            return Exper.ColumnSetting.GetSnpReportColumns().FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        public override ColumnDef GetReportSettingColumns(string name)
        {
            return Exper.ColumnSetting.GetSnpReportSettingColumns().FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        public override double GetPlotYMin(string tag)
        {
            // In WdCT mode the Y axis always reaches at least 2000; otherwise the floor is 1.
            if (Exper.Analysis.Setting.SnpSetting.DetectorSettings.First().DataKind == SnpAnalysisDataKind.WdCT)
            {
                return 2000;
            }
            return 1;
        }

        protected override ReportPrintSetting GetReportPrintSetting()
        {
            return Exper.Report.Setting;
        }
    }
}
