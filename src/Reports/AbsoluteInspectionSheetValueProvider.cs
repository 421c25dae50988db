/*
 * Builds the data behind absolute-quantification and melt inspection sheets. The constructor
 * splits an experiment's report items into sheets, and the override methods then supply table
 * rows, single field values and curves for whichever sheet is selected. Each sheet holds one
 * report item and the printed assays paired with their assay definitions: either one assay per
 * sheet, or all assays of one sample grouped up to a cap. SetCurrentInspectionSheet must run
 * before any value or curve method, because those read CurrentReport, CurrentSample,
 * CurrentAqAssays and _currentOneReport. AppHelper.IsMeltReport chooses melt or absolute logic,
 * both when sheets are built and when result tables are filled.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;

namespace PellaRa.LineGene.Services.Reports
{
    /// <summary>
    /// Turns report items into numbered inspection sheets and answers field, table and curve
    /// requests for the sheet that is currently selected.
    /// </summary>
    internal class AbsoluteInspectionSheetValueProvider : BaseInspectionSheetValueProvider
    {
        /// <summary>
        /// Pairs a per-report assay result with the assay definition that was found for it in the
        /// detector collection, so later code can read names, dyes, channels and temperature ranges
        /// without looking them up again.
        /// </summary>
        public class AqReportAssayItemEx
        {
            /// <summary>
            /// The printed assay result taken from the report item, carrying IsPrinted,
            /// DetectResult, ReferenceValue, Conclusion and the Ct flag.
            /// </summary>
            public AqReportAssayItem AqAssay { get; set; }
            /// <summary>
            /// Assay definition matched by detector name and channel index, and also by tube name
            /// where the constructor requires it; every constructor path resolves it with First, so
            /// it is never null once built.
            /// </summary>
            public Assay Assay { get; set; }
        }

        /// <summary>
        /// One inspection sheet: the report item that gives the sheet its sample and detector, plus
        /// the assays printed on it.
        /// </summary>
        public class OneReportData
        {
            /// <summary>
            /// Report item that opened this sheet; in grouped mode later items of the same sample
            /// add assays but do not replace it.
            /// </summary>
            public ExperReportItem Item { get; set; }
            public List<AqReportAssayItemEx> AqAssays { get; set; }
            /// <summary>
            /// Number of distinct detectors among this sheet's assays; when it is above one, assay
            /// labels and curve legends are prefixed with the detector name so same-named assays
            /// stay distinct.
            /// </summary>
            public int DetectorCount { get; set; }
        }

        /// <summary>
        /// Every sheet built by the constructor, in output order; an index passed to
        /// SetCurrentInspectionSheet selects from this list.
        /// </summary>
        private IList<OneReportData> _reports;
        /// <summary>
        /// Sheet selected by the last SetCurrentInspectionSheet call; its DetectorCount drives
        /// label prefixing.
        /// </summary>
        protected OneReportData _currentOneReport;

        /// <summary>
        /// Array copy of the selected sheet's assays, read by the table, field and curve methods.
        /// </summary>
        private  AqReportAssayItemEx[] CurrentAqAssays { get; set; }
        /// <summary>
        /// Chooses the melt or the regular print setting; it is set only by the public constructor,
        /// so a subclass built through the protected constructor keeps the enum's default value.
        /// </summary>
        private readonly ReportType reportType;
        /// <summary>
        /// Public entry point, which caps grouped sheets at 20 assays before recording which print
        /// setting the report uses.
        /// </summary>
        public AbsoluteInspectionSheetValueProvider(Experiment exper, ReportType reportType, bool isPrintOneAssayPerReport) : this(exper, 20, isPrintOneAssayPerReport)
        {
            this.reportType = reportType;
        }
        /// <summary>
        /// Cache of standard-sample amplification curves keyed by channel index; it is cleared on
        /// sheet change because the detector name used to build it comes from the current report
        /// item.
        /// </summary>
        private Dictionary<int, IList<LineCurveData>> _standardLines;

        /// <summary>
        /// Dash styles cycled through when curves are told apart by style; the nine entries repeat,
        /// so the tenth curve starts again at Solid.
        /// </summary>
        private System.Drawing.Drawing2D.DashStyle[] _availableLineStyles = new System.Drawing.Drawing2D.DashStyle[] {
            System.Drawing.Drawing2D.DashStyle.Solid, System.Drawing.Drawing2D.DashStyle.Dash, System.Drawing.Drawing2D.DashStyle.Dot,
            System.Drawing.Drawing2D.DashStyle.DashDot, System.Drawing.Drawing2D.DashStyle.DashDotDot, System.Drawing.Drawing2D.DashStyle.Solid,
            System.Drawing.Drawing2D.DashStyle.Dash, System.Drawing.Drawing2D.DashStyle.Dot, System.Drawing.Drawing2D.DashStyle.DashDot};

        /// <summary>
        /// Colours cycled through when curves are told apart by colour; with eight entries the
        /// ninth curve wraps back to Black.
        /// </summary>
        private Color[] _availableLineColors = new Color[] { Color.Black, Color.Red, Color.Blue, Color.Green, Color.LimeGreen, Color.Magenta, Color.Orange, Color.RoyalBlue };

        /// <summary>
        /// Builds all sheets up front so InspectionSheetCount is known before any sheet is
        /// selected; the cap only applies in grouped mode.
        /// </summary>
        protected AbsoluteInspectionSheetValueProvider(Experiment exper, int maxAssayCountPerReport, bool printOneAssayPerReport)
            : base(exper)
        {
            _reports = new List<OneReportData>();

            // Melt reports read MeltItems and other reports read Items; the two branches otherwise
            // build sheets the same way.
            if (AppHelper.IsMeltReport)
            {
                // One-per-assay mode: every printed assay of every item becomes its own sheet, in
                // the item order the report holds.
                if (printOneAssayPerReport)
                {
                    foreach (var item in Exper.Report.MeltItems)
                    {
                        foreach (var aqAssay in item.AqAssays)
                        {
                            if (IsPrinted(aqAssay))
                            {
                                // The assay definition is found with First, so a missing detector
                                // name or a missing channel (and tube, in medical mode) throws
                                // InvalidOperationException while the sheets are being built.
                                var assayItem = new AqReportAssayItemEx
                                {
                                    AqAssay = aqAssay,
                                    Assay = AppHelper.IsMedical ?
                                    Exper.Detector_Collection.First(x => x.Name == item.DetectorName).Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex && x.TubeName == aqAssay.TubeName)
                                    : Exper.Detector_Collection.First(x => x.Name == item.DetectorName).Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex)
                                };
                                _reports.Add(new OneReportData
                                {
                                    Item = item,
                                    AqAssays = new List<AqReportAssayItemEx> { assayItem }
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Grouped mode: the sheet being filled, or null when the next printed assay
                    // must open a new one.
                    OneReportData currentOneReport = null;
                    // Sorting by sample then well keeps all items of one sample adjacent, which
                    // the sample-change test below relies on to gather them onto one sheet.
                    var items = Exper.Report.MeltItems.OrderBy(x => x.SampleId).ThenBy(x => x.WellIndex).ToArray();
                    for (int i = 0; i < items.Length; i++)
                    {
                        var item = items[i];
                        foreach (var aqAssay in item.AqAssays)
                        {
                            if (IsPrinted(aqAssay))
                            {
                                // A null sample id is compared as an empty string, so items with
                                // null and empty ids land on the same sheet.
                                if (currentOneReport == null || (currentOneReport.Item.SampleId ?? "") != (item.SampleId ?? ""))
                                {
                                    currentOneReport = new OneReportData
                                    {
                                        Item = item,
                                        AqAssays = new List<AqReportAssayItemEx>()
                                    };
                                    _reports.Add(currentOneReport);
                                }
                                currentOneReport.AqAssays.Add(new AqReportAssayItemEx
                                {
                                    AqAssay = aqAssay,
                                    Assay = AppHelper.IsMedical ?
                                    Exper.Detector_Collection.First(x => x.Name == item.DetectorName).Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex && x.TubeName == aqAssay.TubeName)
                                    : Exper.Detector_Collection.First(x => x.Name == item.DetectorName).Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex)
                                });
                            }
                        }

                        // The cap is checked only after a whole item has been added, so a sheet
                        // can pass it: with a cap of 20 and 18 assays already held, an item with 3
                        // printed assays of the same sample makes 21 before the next item opens a
                        // new sheet.
                        if (currentOneReport != null && currentOneReport.AqAssays.Count >= maxAssayCountPerReport)
                            currentOneReport = null;
                    }
                }
            }
            else
            {
                // Non-melt one-per-assay mode, mirroring the melt branch above but reading Items.
                if (printOneAssayPerReport)
                {
                    foreach (var item in Exper.Report.Items)
                    {
                        foreach (var aqAssay in item.AqAssays)
                        {
                            if (IsPrinted(aqAssay))
                            {
                                var assayItem = new AqReportAssayItemEx
                                {
                                    AqAssay = aqAssay,
                                    Assay = AppHelper.IsMedical ?
                                      Exper.Detector_Collection.First(x => x.Name == item.DetectorName).Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex && x.TubeName == aqAssay.TubeName)
                                    : Exper.Detector_Collection.First(x => x.Name == item.DetectorName).Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex)
                                };
                                _reports.Add(new OneReportData
                                {
                                    Item = item,
                                    AqAssays = new List<AqReportAssayItemEx> { assayItem }
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Non-melt grouped mode, the same sample grouping and cap as the melt branch.
                    OneReportData currentOneReport = null;
                    // Same sample-then-well ordering, so consecutive items of one sample share a
                    // sheet.
                    var items = Exper.Report.Items.OrderBy(x => x.SampleId).ThenBy(x => x.WellIndex).ToArray();
                    for (int i = 0; i < items.Length; i++)
                    {
                        var item = items[i];
                        foreach (var aqAssay in item.AqAssays)
                        {
                            if (IsPrinted(aqAssay))
                            {
                                // Null and empty sample ids again count as equal when deciding
                                // whether to open a new sheet.
                                if (currentOneReport == null || (currentOneReport.Item.SampleId ?? "") != (item.SampleId ?? ""))
                                {
                                    currentOneReport = new OneReportData
                                    {
                                        Item = item,
                                        AqAssays = new List<AqReportAssayItemEx>()
                                    };
                                    _reports.Add(currentOneReport);
                                }

                                // In this branch the definition is matched on both channel index
                                // and tube name whatever IsMedical says.
                                currentOneReport.AqAssays.Add(new AqReportAssayItemEx
                                {
                                    AqAssay = aqAssay,
                                    Assay = Exper.Detector_Collection.First(x => x.Name == item.DetectorName).Assays.First(x => x.ChannelIndex == aqAssay.ChannelIndex && x.TubeName == aqAssay.TubeName)
                                });
                            }
                        }

                        // Same after-item cap check as in the melt branch, so an item's assays are
                        // never split across two sheets.
                        if (currentOneReport != null && currentOneReport.AqAssays.Count >= maxAssayCountPerReport)
                            currentOneReport = null;
                    }
                }
            }

            // DetectorCount can only be filled after grouping has finished, since later items may
            // still add assays from other detectors.
            foreach (var item in _reports)
            {
                item.DetectorCount = item.AqAssays.Select(x => x.Assay.Detector).Distinct().Count();
            }

            // Zero when no assay is printed, in which case no sheet can be selected.
            InspectionSheetCount = _reports.Count;
        }

        /// <summary>
        /// Selects the sheet whose values the other methods return; index must lie between 0 and
        /// InspectionSheetCount minus 1, or the list indexer throws.
        /// </summary>
        public override void SetCurrentInspectionSheet(int index)
        {
            // Dropping the standard-curve cache here forces GetStandardLines to rebuild for the
            // new sheet's detector.
            if (CurrentReport != null)
            {
                _standardLines = null;
            }
            _currentOneReport = _reports[index];
            CurrentReport = _reports[index].Item;
            CurrentAqAssays = _reports[index].AqAssays.ToArray();
            // First throws if no sample in the collection has the report item's sample id.
            CurrentSample = Exper.Sample_Collection.First(x => x.SampleId == CurrentReport.SampleId);
        }

        /// <summary>
        /// Filter used while sheets are built; subclasses can override it to choose which assays
        /// appear.
        /// </summary>
        protected virtual bool IsPrinted(AqReportAssayItem item)
        {
            return item.IsPrinted;
        }

        /// <summary>
        /// Produces a "detector - dye" label, only the dye when there is no detector, and an empty
        /// string when there is no assay definition.
        /// </summary>
        private string GetGVPAssayName(AqReportAssayItemEx item)
        {
            if (item.Assay != null)
            {
                if (item.Assay.Detector != null)
                {
                    return item.Assay.Detector.Name + " - " + item.Assay.DyeName;
                }
                return item.Assay.DyeName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives the text of one absolute-report column for one assay; columns it does not
        /// recognise give null.
        /// </summary>
        protected virtual string GetAbsoluteTestItemValue(AqReportAssayItemEx item, string columnName)
        {
            AqReportAssayItem aqAssay = item.AqAssay;
            // Label rule: the assay name if set, otherwise the detector name when that detector
            // has exactly one assay, otherwise the dye name, and a detector prefix when the sheet
            // spans several detectors. For example, an unnamed assay on a two-assay detector, on a
            // sheet with two detectors, gives detector name, space, dye name.
            if (columnName == KnownColumns.Assay)
            {
                if (!string.IsNullOrEmpty(item.Assay.Name))
                {
                    if (_currentOneReport.DetectorCount > 1)
                        return item.Assay.Detector.Name + " " + item.Assay.Name;
                    else
                        return item.Assay.Name;
                }
                else
                {
                    if (item.Assay.Detector.Assays.Count == 1)
                        return item.Assay.Detector.Name;
                    else
                    {
                        if (_currentOneReport.DetectorCount > 1)
                            return item.Assay.Detector.Name + " " + item.Assay.DyeName;
                        else
                            return item.Assay.DyeName;
                    }
                }
            }

            if (columnName == KnownColumns.AqTestResult || columnName == KnownColumns.CalculatedConcentration
                || columnName == KnownColumns.AqCtResult)
            {
                // Ct-judged assays show the raw Ct value with two decimals in the Ct column and a
                // localised conclusion in the other two columns.
                if (aqAssay.IsJudgeByCt)
                {
                    if (columnName == KnownColumns.AqCtResult)
                    {
                        return aqAssay.DetectResult.ToString("0.00");
                    }
                    // The message key is built from the conclusion value, so each conclusion needs
                    // its own "Report.Ct." entry in the localisation resources.
                    return I18nHelper.GetMessage("Report.Ct." + aqAssay.Conclusion);
                }

                // Results under a positive reference value are shown as below that reference:
                // DetectResult 3.2 with ReferenceValue 10 gives "<" followed by the formatted 10;
                // a zero reference turns this off and the raw result is shown.
                if (aqAssay.DetectResult < aqAssay.ReferenceValue && aqAssay.ReferenceValue > 0)
                    return "<" + ConcentrationHelper.Format(aqAssay.ReferenceValue);
                return ConcentrationHelper.Format(aqAssay.DetectResult);
            }

            if (columnName == KnownColumns.AqReferenceValue || columnName == KnownColumns.ReferenceConcentration
                || columnName == KnownColumns.AqReferenceCtValue)
            {
                // For Ct-judged assays only the Ct reference column shows the number; the other
                // reference columns show printable text.
                if (aqAssay.IsJudgeByCt)
                {
                    if (columnName == KnownColumns.AqReferenceCtValue)
                    {
                        return ConcentrationHelper.Format(aqAssay.ReferenceValue);
                    }

                    // The assay definition's print reference wins whenever it is set; the
                    // per-report value is used only when the definition has none, and a localised
                    // default fills in when both are empty.
                    if (!string.IsNullOrEmpty(aqAssay.PrintReferenceValue))
                    {
                        if (!string.IsNullOrEmpty(item.Assay.PrintReferenceValue))
                            return item.Assay.PrintReferenceValue;
                        else
                            return aqAssay.PrintReferenceValue;
                    }
                    if (!string.IsNullOrEmpty(item.Assay.PrintReferenceValue))
                        return item.Assay.PrintReferenceValue;
                    return I18nHelper.GetMessage("Report.Ct.Reference");
                }
                return ConcentrationHelper.Format(aqAssay.ReferenceValue);
            }

            // Both conclusion columns give the localised text of the same enum value.
            if (columnName == KnownColumns.AqConclusion || columnName == KnownColumns.ConcentrationConclusion)
            {
                return I18nHelper.GetEnumText(aqAssay.Conclusion);
            }

            // Ct-judged assays have no concentration, so their unit cell is null; otherwise the
            // lookup goes through GetDataFieldValue.
            if (columnName == KnownColumns.ConcentrationUnit)
            {
                if (aqAssay.IsJudgeByCt)
                {
                    return null;
                }
                return GetDataFieldValue(columnName);
            }
            return null;
        }

        protected virtual string GetMeltTestItemValue(AqReportAssayItemEx item, string columnName, string meltAlias, string positiveTemp)
        {
            AqReportAssayItem aqAssay = item.AqAssay;
            if (columnName == KnownColumns.Assay)
            {
                if (string.IsNullOrEmpty(meltAlias))
                    return item.Assay.Detector.Name + " - " + item.Assay.DyeName;
                return item.Assay.Detector.Name + " - " + meltAlias;
            }

            // Scans the current sample's wells that use this assay and reports the first valid
            // peak inside the positive range. With range "80,85" and valid peaks 78.2 and 83.46,
            // MeltResult gives "83.5" and MeltResultTxt gives the positive message.
            if (columnName == KnownColumns.MeltResult || columnName == KnownColumns.MeltResultTxt)
            {
                if (String.IsNullOrEmpty(positiveTemp))
                {
                    return I18nHelper.GetMessage("Report.Melt.Null");
                }
                var startTemp = Convert.ToDouble(positiveTemp.Split(',').First());
                var endTemp = Convert.ToDouble(positiveTemp.Split(',').Last());

                // Only the first well that has a melt result for this channel decides the answer,
                // because both the found and not-found cases return inside the loop.
                var wells = Exper.Plate.Wells.Where(x => x.SampleId == CurrentSample.SampleId && x.Tasks.Any(task => task.Assays.Contains(item.Assay))).ToArray();
                for (int i = 0; i < wells.Length; i++)
                {
                    var well = wells[i];
                    // The melt assay result is matched by detector name and channel index, not by
                    // well; the well is matched afterwards in WcResults.
                    var assayResult = GetMeltAssayResult(item.Assay.Detector.Name, item.Assay.ChannelIndex);
                    if (assayResult != null && well != null)
                    {
                        var wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == item.Assay.ChannelIndex && w.WellIndex == well.WellIndex);
                        if (wcResult != null)
                        {
                            var containPeak = false;
                            // Peaks past ValidPeakCount are ignored, and both ends of the range
                            // are inclusive.
                            foreach (var peak in wcResult.Peaks.Take(wcResult.ValidPeakCount))
                            {
                                if (peak.Temp <= endTemp && peak.Temp >= startTemp)
                                {
                                    containPeak = true;
                                    if (columnName == KnownColumns.MeltResult)
                                    {
                                        return peak.Temp.ToString("0.#");
                                    }
                                    else
                                    {
                                        return I18nHelper.GetMessage("Report.Melt.Positive");
                                    }

                                }
                            }
                            if (!containPeak)
                            {
                                if (columnName == KnownColumns.MeltResult)
                                {
                                    return I18nHelper.GetMessage("Report.Melt.Null");
                                }
                                else
                                {
                                    return I18nHelper.GetMessage("Report.Melt.Negative");
                                }
                            }
                        }
                    }
                }
            }
            else if (columnName == KnownColumns.QualityReference || columnName == KnownColumns.QualityReferenceTxt)
            {
                // Quality columns show "----" when the assay definition has no quality temperature
                // range.
                if (string.IsNullOrEmpty(item.Assay.QualityTemp))
                    return "----";
                if (columnName == KnownColumns.QualityReference)
                {
                    // Shows the range as "start-end" from the first and last comma-separated parts
                    // of QualityTemp.
                    return item.Assay.QualityTemp.Split(',').First() + "-" + item.Assay.QualityTemp.Split(',').Last();
                }
                else
                {
                    return I18nHelper.GetMessage("Report.Melt.Positive");
                }

            }
            else if (columnName == KnownColumns.QualityResult || columnName == KnownColumns.QualityResultTxt)
            {
                // Same scan as the melt result above, but against the assay's own quality
                // temperature range instead of the positive range passed in.
                if (string.IsNullOrEmpty(item.Assay.QualityTemp))
                    return "----";
                var startTemp = Convert.ToDouble(item.Assay.QualityTemp.Split(',').First());
                var endTemp = Convert.ToDouble(item.Assay.QualityTemp.Split(',').Last());
                var wells = Exper.Plate.Wells.Where(x => x.SampleId == CurrentSample.SampleId && x.Tasks.Any(task => task.Assays.Contains(item.Assay))).ToArray();
                for (int i = 0; i < wells.Length; i++)
                {
                    var well = wells[i];
                    var assayResult = GetMeltAssayResult(item.Assay.Detector.Name, item.Assay.ChannelIndex);
                    if (assayResult != null && well != null)
                    {
                        var wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == item.Assay.ChannelIndex && w.WellIndex == well.WellIndex);
                        if (wcResult != null)
                        {
                            var containPeak = false;
                            foreach (var peak in wcResult.Peaks.Take(wcResult.ValidPeakCount))
                            {
                                if (peak.Temp <= endTemp && peak.Temp >= startTemp)
                                {
                                    containPeak = true;
                                    if (columnName == KnownColumns.QualityResult)
                                    {
                                        return peak.Temp.ToString("0.#");
                                    }
                                    else
                                    {
                                        return I18nHelper.GetMessage("Report.Melt.Positive");
                                    }
                                }
                            }
                            if (!containPeak)
                            {
                                if (columnName == KnownColumns.QualityResult)
                                {
                                    return I18nHelper.GetMessage("Report.Melt.Null");
                                }
                                else
                                {
                                    return I18nHelper.GetMessage("Report.Melt.Negative");
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The reference is joined from the first and last comma parts; an empty
                // positiveTemp gives the bare "-" because splitting an empty string yields one
                // empty part.
                if (columnName == KnownColumns.MeltReference)
                {
                    return positiveTemp.Split(',').First() + "-" + positiveTemp.Split(',').Last();
                }
                else if (columnName == KnownColumns.MeltReferenceTxt)
                {
                    // The text variant reports negative instead of a range when no positive range
                    // exists.
                    if (!string.IsNullOrEmpty(positiveTemp))
                        return positiveTemp.Split(',').First() + "-" + positiveTemp.Split(',').Last();
                    else
                        return I18nHelper.GetMessage("Report.Melt.Negative");
                }
                else if (columnName == KnownColumns.MeltConclusion)
                {
                    // Without a quality range, the conclusion is positive only when a valid peak
                    // of the first well with a result falls in the positive range, and negative
                    // otherwise.
                    if (string.IsNullOrEmpty(item.Assay.QualityTemp))
                    {
                        if (string.IsNullOrEmpty(positiveTemp))
                        {
                            return I18nHelper.GetMessage("Report.Melt.Negative");
                        }

                        var startTemp = Convert.ToDouble(positiveTemp.Split(',').First());
                        var endTemp = Convert.ToDouble(positiveTemp.Split(',').Last());

                        var wells = Exper.Plate.Wells.Where(x => x.SampleId == CurrentSample.SampleId && x.Tasks.Any(task => task.Assays.Contains(item.Assay))).ToArray();
                        for (int i = 0; i < wells.Length; i++)
                        {
                            var well = wells[i];
                            var assayResult = GetMeltAssayResult(item.Assay.Detector.Name, item.Assay.ChannelIndex);
                            if (assayResult != null && well != null)
                            {
                                var wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == item.Assay.ChannelIndex && w.WellIndex == well.WellIndex);
                                if (wcResult != null)
                                {
                                    var containPeak = false;
                                    foreach (var peak in wcResult.Peaks.Take(wcResult.ValidPeakCount))
                                    {
                                        if (peak.Temp <= endTemp && peak.Temp >= startTemp)
                                        {
                                            containPeak = true;
                                            return I18nHelper.GetMessage("Report.Melt.Positive");
                                        }
                                    }
                                    if (!containPeak)
                                    {
                                        return I18nHelper.GetMessage("Report.Melt.Negative");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With a quality range, the quality peak must be found in some well before
                        // positive or negative can be judged; otherwise the result is "unable to
                        // judge".
                        if (!ExistRightQualityTemp(item))
                            return I18nHelper.GetMessage("Report.Melt.UnableJudge");

                        if (string.IsNullOrEmpty(positiveTemp))
                        {
                            return I18nHelper.GetMessage("Report.Melt.Negative");
                        }
                        else
                        {
                            var startTemp = Convert.ToDouble(positiveTemp.Split(',').First());
                            var endTemp = Convert.ToDouble(positiveTemp.Split(',').Last());
                            var wells = Exper.Plate.Wells.Where(x => x.SampleId == CurrentSample.SampleId && x.Tasks.Any(task => task.Assays.Contains(item.Assay))).ToArray();
                            for (int i = 0; i < wells.Length; i++)
                            {
                                var well = wells[i];
                                var assayResult = GetMeltAssayResult(item.Assay.Detector.Name, item.Assay.ChannelIndex);
                                if (assayResult != null && well != null)
                                {
                                    var wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == item.Assay.ChannelIndex && w.WellIndex == well.WellIndex);
                                    if (wcResult != null)
                                    {
                                        var containPeak = false;
                                        foreach (var peak in wcResult.Peaks.Take(wcResult.ValidPeakCount))
                                        {
                                            if (peak.Temp <= endTemp && peak.Temp >= startTemp)
                                            {
                                                containPeak = true;
                                                return I18nHelper.GetMessage("Report.Melt.Positive");
                                            }
                                        }
                                        if (!containPeak)
                                        {
                                            return I18nHelper.GetMessage("Report.Melt.Negative");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached for unknown columns, and when no well of the sample has a melt result for
            // this assay's channel.
            return null;
        }

        /// <summary>
        /// True when any well of the current sample that uses this assay has a valid peak inside
        /// the quality range. Unlike the value scans above, it goes on to later wells when one well
        /// has no matching peak.
        /// </summary>
        private bool ExistRightQualityTemp(AqReportAssayItemEx item)
        {
            var startTemp = Convert.ToDouble(item.Assay.QualityTemp.Split(',').First());
            var endTemp = Convert.ToDouble(item.Assay.QualityTemp.Split(',').Last());
            var wells = Exper.Plate.Wells.Where(x => x.SampleId == CurrentSample.SampleId && x.Tasks.Any(task => task.Assays.Contains(item.Assay))).ToArray();
            for (int i = 0; i < wells.Length; i++)
            {
                var well = wells[i];
                var assayResult = GetMeltAssayResult(item.Assay.Detector.Name, item.Assay.ChannelIndex);
                if (assayResult != null && well != null)
                {
                    var wcResult = assayResult.WcResults.FirstOrDefault(w => w.ChannelIndex == item.Assay.ChannelIndex && w.WellIndex == well.WellIndex);
                    if (wcResult != null)
                    {
                        foreach (var peak in wcResult.Peaks.Take(wcResult.ValidPeakCount))
                        {
                            if (peak.Temp <= endTemp && peak.Temp >= startTemp)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Null when the melt analysis has no result for this detector and channel; callers skip
        /// the well in that case.
        /// </summary>
        private MeltAssayResult GetMeltAssayResult(string targetName, int channelIdx)
        {
            return Exper.Analysis.Result.MeltResult.AssayResults.FirstOrDefault(r => r.ChannelIndex == channelIdx &&  r.DetectorName == targetName);
        }

        /// <summary>
        /// Field values for the page outside the result table always come from the sheet's first
        /// assay: the three concentration fields go through GetAbsoluteTestItemValue, assay name
        /// and dye are read directly, and anything else goes to the base provider.
        /// </summary>
        public override string GetDataFieldValue(string name)
        {
            string columnName = null;
            if (IsColumn(name, KnownColumns.CalculatedConcentration))
                columnName = KnownColumns.CalculatedConcentration;
            else if (IsColumn(name, KnownColumns.ReferenceConcentration))
                columnName = KnownColumns.ReferenceConcentration;
            else if (IsColumn(name, KnownColumns.ConcentrationConclusion))
                columnName = KnownColumns.ConcentrationConclusion;
            else
            {
                if (IsColumn(name, KnownColumns.Assay))
                {
                    // Returns the raw assay name without the detector prefix that the table column
                    // adds.
                    return CurrentAqAssays.First().Assay.Name;
                }
                else if (IsColumn(name, KnownColumns.Dye))
                {
                    return CurrentAqAssays.First().Assay.DyeName;
                }
                return base.GetDataFieldValue(name);
            }
            return GetAbsoluteTestItemValue(CurrentAqAssays.First(), columnName);
        }

        /// <summary>
        /// Finds a column by internal or localised name; null when none matches.
        /// </summary>
        public override ColumnDef GetReportColumns(string name)
        {
            return Exper.ColumnSetting.GetAbsoluteReportColumns().FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        public override ColumnDef GetReportSettingColumns(string name)
        {
            return Exper.ColumnSetting.GetAbsoluteReportSettingColumns().FirstOrDefault(x => x.Name == name || x.GetLocalizedName() == name);
        }

        /// <summary>
        /// Builds one table for the current sheet with one string column per requested name. A
        /// repeated column name throws, both in the DataTable and in the dictionary.
        /// </summary>
        public override DataTable GetAbsoluteTestResult(string tag, string[] columnNames)
        {
            var columns = new Dictionary<string, ColumnDef>();

            DataTable tbl = new DataTable();
            foreach (var columnName in columnNames)
            {
                tbl.Columns.Add(columnName);
                columns.Add(columnName, Exper.ColumnSetting.Columns.FirstOrDefault(x => x.Name == columnName || x.GetLocalizedName() == columnName));
            }

            Action<AqReportAssayItemEx> fillFunc;
            if (AppHelper.IsMeltReport)
            {
                // Melt mode adds one row per positive range. PositiveTemp is split on ';' into
                // ranges and each range on '-' into alias and "start,end" text, so
                // "A-80,85;B-88,90" gives two rows.
                fillFunc = item =>
                {
                    if (!string.IsNullOrEmpty(item.Assay.PositiveTemp))
                    {
                        foreach (var temp in item.Assay.PositiveTemp.Split(';').ToList())
                        {
                            DataRow tempRow = tbl.NewRow();
                            foreach (var columnName in columns.Keys)
                            {
                                tempRow[columnName] = GetMeltTestItemValue(item, columnName, temp.Split('-').First(), temp.Split('-').Last());
                            }

                            tbl.Rows.Add(tempRow);
                        }
                    }
                    else
                    {
                        {
                            // Assays without positive ranges still get one row, computed with
                            // empty alias and range.
                            DataRow tempRow = tbl.NewRow();
                            foreach (var columnName in columns.Keys)
                            {
                                tempRow[columnName] = GetMeltTestItemValue(item, columnName, string.Empty, string.Empty);
                            }

                            tbl.Rows.Add(tempRow);
                        }

                        return;
                    }
                };
            }
            else
            {
                // Absolute mode adds exactly one row per assay of the sheet.
                fillFunc = item =>
                {
                    DataRow tempRow = tbl.NewRow();
                    foreach (var columnName in columns.Keys)
                    {
                        tempRow[columnName] = GetAbsoluteTestItemValue(item, columnName);
                    }

                    tbl.Rows.Add(tempRow);
                };
            }
            foreach (var item in CurrentAqAssays)
            {
                fillFunc(item);
            }
            return tbl;
        }

        /// <summary>
        /// Builds, on first request for a channel, blue solid curves of every well that runs a
        /// Standard task on that channel for the current report's detector and has a non-zero
        /// concentration. The cycle counter starts at 0 and is pre-incremented, so points run (1,
        /// y0), (2, y1) and so on. If no well qualifies, no key is added, the method returns null,
        /// and the next call scans again.
        /// </summary>
        private IList<LineCurveData> GetStandardLines(int channelIndex)
        {
            if (_standardLines == null || !_standardLines.ContainsKey(channelIndex))
            {
                _standardLines = _standardLines ?? new Dictionary<int, IList<LineCurveData>>();
                string detectorName = CurrentReport.DetectorName;
                foreach (var well in Exper.Plate.Wells)
                {
                    var task = well.FindAssayTasks(x =>
                        x.TaskType == AssayTaskType.Standard
                        && x.Assay.ChannelIndex == channelIndex
                        && x.Assay.Detector.Name == detectorName
                        ).FirstOrDefault();
                    if (task != null)
                    {
                        var stdWcResults = Exper.Analysis.Result.WcResults.Where(x => x.WellIndex == well.WellIndex).ToArray();

                        var wcResult = stdWcResults.Where(x => x.ChannelIndex == channelIndex).FirstOrDefault();
                        if (wcResult != null && !(wcResult.Concentration < double.Epsilon))
                        {
                            LineCurveData curve = new LineCurveData();
                            curve.LineColor = Color.Blue;
                            curve.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                            curve.LineWidth = 1;
                            int cycle = 0;
                            curve.Points = Exper.Analysis.CtData.GetIntensities(channelIndex, well.WellIndex)
                                .Select(x => new PointF(++cycle, (float)x)).ToArray();

                            if (!_standardLines.ContainsKey(channelIndex))
                                _standardLines.Add(channelIndex, new List<LineCurveData>());
                            _standardLines[channelIndex].Add(curve);
                        }
                    }
                }

            }

            if (_standardLines.ContainsKey(channelIndex))
                return _standardLines[channelIndex];
            return null;
        }

        /// <summary>
        /// Draws one amplification curve per well of the current sample for each assay on the
        /// sheet, with cycle numbers from 1 as x values.
        /// </summary>
        public override IEnumerable<LineCurveData> GetAmplificationCurve(string tag)
        {
            List<LineCurveData> lines = new List<LineCurveData>();

            // The report setting chooses between telling curves apart by dash style or by colour;
            // the other property is left at the curve's default.
            bool uniqueLineStyle = Exper.Report.Setting.PcrCurveDiscrimination == "Style";
            // This counter runs over all curves of the sheet, not per assay, so styles and colours
            // keep cycling across assays.
            int i = 0;
            foreach (var item in CurrentAqAssays)
            {
                var wells = Exper.Plate.Wells.Where(x => x.SampleId == CurrentSample.SampleId && x.Tasks.Any(task => task.Assays.Contains(item.Assay))).ToArray();
                for (int k = 0; k < wells.Length; k++)
                {
                    var well = wells[k];
                    var result = Exper.Analysis.Result.ScResults.Find(CurrentSample.SampleId, item.Assay, AssayTaskType.Unknown);
                    if (result != null && result.CtMean > 1)
                    {
                        Exper.Analysis.Result.WcResults.First(x => well.WellIndex == x.WellIndex && x.ChannelIndex == item.Assay.ChannelIndex);
                    }
                    // Raw intensities for the assay's channel and the well make up the curve,
                    // whatever the Ct result above is.
                    var yValues = Exper.Analysis.CtData.GetIntensities(item.Assay.ChannelIndex, well.WellIndex);
                    int cycle = 0;
                    LineCurveData curve = new LineCurveData
                    {
                        Points = yValues.Select(x => new PointF(++cycle, (float)x)).ToArray()
                    };
                    if (CurrentAqAssays.Length > 0)
                    {
                        // Legends follow the table's label rule without the single-assay-detector
                        // case: assay name or dye name, prefixed by the detector when the sheet
                        // spans several detectors.
                        if (!string.IsNullOrEmpty(item.Assay.Name))
                        {
                            if (_currentOneReport.DetectorCount > 1)
                                curve.Legend = item.Assay.Detector.Name + " " + item.Assay.Name;
                            else
                                curve.Legend = item.Assay.Name;
                        }
                        else
                        {
                            if (_currentOneReport.DetectorCount > 1)
                                curve.Legend = item.Assay.Detector.Name + " " + item.Assay.DyeName;
                            else
                                curve.Legend = item.Assay.DyeName;
                        }
                    }

                    if (uniqueLineStyle)
                        curve.LineStyle = _availableLineStyles[i++ % _availableLineStyles.Length];
                    else
                        curve.LineColor = _availableLineColors[i++ % _availableLineColors.Length];
                    lines.Add(curve);
                }
            }
            return lines;
        }
        /// <summary>
        /// Draws melt curves for the current sheet, or returns null when the experiment has no melt
        /// result.
        /// </summary>
        public override IEnumerable<LineCurveData> GetMeltAmplificationCurve(string tag)
        {
            var melt = Exper.Analysis.Result.MeltResult;
            if (melt == null)
                return null;

            int lineIndex = 0;
            List<LineCurveData> lines = new List<LineCurveData>();
            // The lambda takes a selector for the y series, so the same well and legend logic can
            // plot any per-well melt array.
            Action<Func<MeltWcResult, double[]>> generateCurves = (yProvider) =>
            {
                foreach (var item in CurrentAqAssays)
                {
                    var wells = Exper.Plate.Wells.Where(x => x.SampleId == CurrentSample.SampleId && x.Tasks.Any(task => task.Assays.Contains(item.Assay))).ToArray();
                    for (int i = 0; i < wells.Length; i++)
                    {
                        var well = wells[i];
                        // The melt result for the well and channel is taken from the assay's own
                        // detector, because channel indexes repeat across detectors.
                        var wcResult = melt.AssayResults.Where(x => x.DetectorName == item.Assay.Detector.Name).SelectMany(x => x.WcResults).Where(x => x.WellIndex == well.WellIndex && x.ChannelIndex == item.Assay.ChannelIndex).FirstOrDefault();

                        if (wcResult != null)
                        {
                            var yValues = yProvider(wcResult);
                            int count = yValues.Length;
                            // X values spread evenly from StartTemp to EndTemp: with 60 to 95 and
                            // 36 points the step is 1.0. tempIndex starts at -1 and is
                            // pre-incremented, so the first point sits exactly at StartTemp.
                            double tempStep = (wcResult.EndTemp - wcResult.StartTemp) / (count - 1);
                            var tempIndex = -1d;
                            LineCurveData curve = new LineCurveData
                            {
                                Points = yValues.Select(x => new PointF((float)(wcResult.StartTemp + tempStep * ++tempIndex), (float)x)).ToArray()
                            };
                            if (CurrentAqAssays.Length > 0)
                            {
                                if (!string.IsNullOrEmpty(item.Assay.Name))
                                {
                                    if (_currentOneReport.DetectorCount > 1)
                                        curve.Legend = item.Assay.Detector.Name + " " + item.Assay.Name;
                                    else
                                        curve.Legend = item.Assay.Name;
                                }
                                else
                                {
                                    if (_currentOneReport.DetectorCount > 1)
                                        curve.Legend = item.Assay.Detector.Name + " " + item.Assay.DyeName;
                                    else
                                        curve.Legend = item.Assay.DyeName;
                                }
                            }

                            // Melt curves are told apart by colour only, cycling through the eight
                            // colours across the sheet.
                            curve.LineColor = _availableLineColors[lineIndex++ % _availableLineColors.Length];
                            lines.Add(curve);
                        }
                    }
                }
            };

            // Only the derivative series is plotted.
            generateCurves(x => x.Derivatives);
            return lines;
        }

        /// <summary>
        /// Melt reports use the melt print setting, and every other report type uses the general
        /// one.
        /// </summary>
        protected override ReportPrintSetting GetReportPrintSetting()
        {
            if (reportType == ReportType.Melt)
            {
                return Exper.Report.MeltSetting;
            }
            return Exper.Report.Setting;
        }
    }
}
