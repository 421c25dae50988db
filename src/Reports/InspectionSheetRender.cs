/*
 * Builds an inspection sheet report by wiring callbacks into the inherited render context: just
 * before each element is drawn, data fields, tables and curves are filled from the injected value
 * provider. The curve axes are then sized to fit their data and the graph area. The melt report
 * flag and the provider's experiment type together pick both how curve data is fetched and which
 * coordinate renderer draws it. Every element is placed at the provider's single fixed offset, and
 * zoom leaves values unchanged.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace PellaRa.LineGene.Services.Reports
{
    internal class InspectionSheetRender : ReportRender
    {
        /// <summary>
        /// The only data source; each callback set in the constructor reads from it at render time.
        /// </summary>
        private readonly IInspectionSheetValueProvider valueProvider;

        public InspectionSheetRender(IInspectionSheetValueProvider valueProvider)
        {
            this.valueProvider = valueProvider;
            Context.PrepareRender = (elem, graphSize) =>
            {
                if (elem is ReportDataFieldElement)
                {
                    ReportDataFieldElement df = elem as ReportDataFieldElement;
                    // Fields without a data field name keep whatever text they already have.
                    if (String.IsNullOrEmpty(df.DataField) == false)
                    {
                        df.Text = valueProvider.GetDataFieldValue(df.DataField);

                        // An empty or null value becomes a single space, so a bound field never
                        // ends up with empty text.
                        if (String.IsNullOrEmpty(df.Text))
                        {
                            df.Text = " ";
                        }
                    }
                    return;
                }

                if (elem is ReportTableElement)
                {
                    var table = elem as ReportTableElement;
                    // Only the distinct, non-empty column data fields are requested, and the
                    // table's Tag selects which result set is returned.
                    var cols = table.Columns.Where(x => String.IsNullOrEmpty(x.DataField) == false).Select(x => x.DataField).Distinct().ToArray();
                    table.Data = valueProvider.GetAbsoluteTestResult(table.Tag, cols);

                    return;
                }

                if (elem is ReportCurveElement)
                {
                    var curveElem = elem as ReportCurveElement;

                    // The melt check comes first, so a melt report takes this branch whatever the
                    // experiment type is.
                    if (AppHelper.IsMeltReport)
                    {
                        curveElem.Lines = valueProvider.GetMeltAmplificationCurve(curveElem.Tag);
                        AutoAdaptMeltCurve(curveElem, graphSize, valueProvider.GetPlotYMin(curveElem.Tag));
                    }
                    else
                    {
                        // For an experiment type other than Absolute or SNP, Lines is left as it
                        // was, but the axes below are still fitted to it.
                        if (valueProvider.ExperType == ExperimentType.Absolute)
                        {
                            curveElem.Lines = valueProvider.GetAmplificationCurve(curveElem.Tag);
                        }
                        else if (valueProvider.ExperType == ExperimentType.SNP)
                        {
                            curveElem.Lines = valueProvider.GetSnpTypingCurve(curveElem.Tag);
                        }

                        AutoAdaptCurve(curveElem, graphSize, valueProvider.GetPlotYMin(curveElem.Tag));
                    }

                    return;
                }
            };

            // Both arguments are ignored, so every element type and location gets the same offset.
            Context.OffsetProvider = (elemType, location) =>
            {
                return new Point(valueProvider.OffsetWidth, valueProvider.OffsetHeight);
            };
            Context.CoordinateCurveRender = (renderContext, curveElem, bounds) =>
            {
                // Renderer choice mirrors the data choice in PrepareRender: melt uses the default
                // renderer with true, SNP uses its own renderer, and anything else uses the
                // default with false.
                if (AppHelper.IsMeltReport)
                {
                    DefaultCoordinateCurveRender render = new DefaultCoordinateCurveRender(renderContext, true);
                    render.Render(curveElem, bounds);
                } 
                else if (valueProvider.ExperType == ExperimentType.SNP)
                {
                    SnpCoordinateCurveRender render = new SnpCoordinateCurveRender(renderContext);
                    render.Render(curveElem, bounds);
                }
                else
                {
                    DefaultCoordinateCurveRender render = new DefaultCoordinateCurveRender(renderContext, false);
                    render.Render(curveElem, bounds);
                }
            };

            Context.ZoomScale = (x) => x;
        }

        /// <summary>
        /// Fits both axes from zero up to the data maximum; a null or empty line set leaves the
        /// axis scales untouched.
        /// </summary>
        private void AutoAdaptCurve(ReportCurveElement elem, Size graphSize, double minPlotY)
        {
            if (elem.Lines == null || elem.Lines.Count() == 0)
            {
                return;
            }

            // Adding 0.99 before truncating rounds up any fraction above 0.01, so 39.2 gives 40
            // while 39.005 gives 39.
            int maxX = (int)(0.99 + elem.Lines.Max(x => x.Points.Max(y => y.X)));
            int maxY = (int)(0.99 + elem.Lines.Max(x => x.Points.Max(y => y.Y)));

            // 如果最大值高度小于下限，使用下限作为Y值
            if (maxY < minPlotY)
            {
                maxY = (int)Math.Round(minPlotY);
            }

            // These are the most ticks the area allows, one per 30 px across and one per 20 px
            // down, after margins; a 700x400 graph allows 20 and 17.
            int maxStepX = (graphSize.Width - 100) / 30;
            int maxStepY = (graphSize.Height - 50) / 20;

            int stepX = GetStep(maxX, maxStepX);
            int stepY = GetStep(maxY, maxStepY);

            // Rounds the maximum up to a whole step: maxX 40 with step 5 stays 40, and maxY 3001
            // with step 200 becomes 3200.
            elem.XAxis.Scale.Max = ((maxX + stepX - 1) / stepX) * stepX;
            elem.XAxis.Scale.Step = stepX;

            elem.YAxis.Scale.Max = ((maxY + stepY - 1) / stepY) * stepY;
            elem.YAxis.Scale.Step = stepY;
        }

        private void AutoAdaptMeltCurve(ReportCurveElement elem, Size graphSize, double minPlotY)
        {
            if (elem.Lines == null || elem.Lines.Count() == 0)
            {
                return;
            }

            // The X axis starts 5 units below the lowest temperature, and its maximum below adds 5 above,
            // padding both ends.
            int minX = (int)elem.Lines.Min(x => x.Points.Min(y => y.X)) - 5;
            // The cast on minX truncates toward zero, so a lowest temperature of 60.4 gives minX
            // 55.
            int maxX = (int)(0.99 + elem.Lines.Max(x => x.Points.Max(y => y.X)));
            int maxY = (int)(0.99 + elem.Lines.Max(x => x.Points.Max(y => y.Y)));

            // 如果最大值高度小于下限，使用下限作为Y值
            if (maxY < minPlotY)
            {
                maxY = (int)Math.Round(minPlotY);
            }

            int maxStepX = (graphSize.Width - 100) / 30;
            int maxStepY = (graphSize.Height - 50) / 20;

            int stepX = GetStep(maxX, maxStepX, minX);
            int stepY = GetStep(maxY, maxStepY);

            // The step comes from the span maxX minus minX, but Max is rounded to a multiple of
            // the step counted from zero, and then 5 is added.
            elem.XAxis.Scale.Max = ((maxX + stepX - 1) / stepX) * stepX + 5;
            elem.XAxis.Scale.Min = minX;
            elem.XAxis.Scale.Step = stepX;

            elem.YAxis.Scale.Max = ((maxY + stepY - 1) / stepY) * stepY;
            elem.YAxis.Scale.Step = stepY;
        }

        /// <summary>
        /// Turns a range and a tick limit into a rounded step from a fixed ladder of values.
        /// </summary>
        private int GetStep(int max, int maxStep, int min = 0)
        {
            // This is the ceiling of (max - min) / maxStep; for example, 3000 over 17 ticks gives
            // 177.
            int step = (max - min + maxStep - 1) / maxStep;
            // Each branch moves to the next ladder value that is strictly larger: 3 gives 5,
            // exactly 5 gives 10, and 177 gives 200.
            if (step < 5)
            {
                step = 5;
            }
            else if (step < 10)
            {
                step = 10;
            }
            else if (step < 15)
            {
                step = 15;
            }
            else if (step < 20)
            {
                step = 20;
            }
            else if (step < 50)
            {
                step = 50;
            }
            else if (step < 100)
            {
                step = 100;
            }
            else if (step < 200)
            {
                step = 200;
            }
            else if (step < 500)
            {
                step = 500;
            }
            else if (step < 1000)
            {
                step = 1000;
            }
            else if (step < 2000)
            {
                step = 2000;
            }
            else if (step < 5000)
            {
                step = 5000;
            }
            else if (step < 10000)
            {
                step = 10000;
            }
            else if (step < 20000)
            {
                step = 20000;
            }
            else if (step < 50000)
            {
                step = 50000;
            }
            // A raw step of 50000 or more is returned unchanged.
            return step;
        }
    }
}
