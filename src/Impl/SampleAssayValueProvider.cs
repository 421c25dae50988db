/*
 * Turns one sample and assay at a time into report column text. SetSampleAssay must be called
 * first: it caches the matching report item, that item's absolute-quant entry for the assay's
 * channel and the curve result, all of which GetColumnValue reads. GetColumnValue tries sources in
 * order: reference concentration, editable report properties, sample properties, report-setting
 * properties, then values computed from results, wells and experiment properties. The subclass
 * returns null for columns hidden by experiment type and settings. It also hides Ct and calculated
 * concentration when the sample's Ct text is empty or "0".
 */
using System;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services.Impl
{
	/// <summary>
	/// Hides columns by returning null, using a fixed list built once in the constructor and a
	/// second list rebuilt on every SetSampleAssay.
	/// </summary>
	public class FilterSampleAssayValueProvider : SampleAssayValueProvider
	{
		private ColumnDef ctColumn;

		private System.Collections.Generic.List<string> cachedFilters = new System.Collections.Generic.List<string>();
		private System.Collections.Generic.List<string> byCtCachedFilters = new System.Collections.Generic.List<string>();

		public FilterSampleAssayValueProvider(Experiment exper)
			: base(exper)
		{
			InitilizeFilterColumns();
			// If the query columns have no Ct column, the per-sample Ct filtering in
			// SetSampleAssay is skipped.
			ctColumn = Exper.ColumnSetting.GetColumns(ColumnHelper.Categoies.Query).FirstOrDefault(x => x.Name == KnownColumns.Ct);
		}

		public override void SetSampleAssay(Sample sample, Assay assay)
		{
			base.SetSampleAssay(sample, assay);
			if (ctColumn != null)
			{
				// Cleared first so hidden columns from the previous sample do not carry over.
				byCtCachedFilters.Clear();
				// Calls the base method so this class's own filters do not affect the Ct check.
				var ctValue = base.GetColumnValue(ctColumn);
				if (string.IsNullOrEmpty(ctValue) || ctValue == "0")
				{
					byCtCachedFilters.Add(KnownColumns.Ct);
					byCtCachedFilters.Add(KnownColumns.CalculatedConcentration);
				}
				
			}
		}

		private void InitilizeFilterColumns()
		{
			// Reference concentration is hidden for melt and relative runs, and for absolute runs
			// whose default negative judgement target is concentration.
			if (Exper.Experiment_Property.ExperimentType == ExperimentType.Melt
				|| Exper.Experiment_Property.ExperimentType == ExperimentType.Relative
				|| (Exper.Experiment_Property.ExperimentType == ExperimentType.Absolute 
					&& Exper.AnalysisSetting2.DefaultNegativeJudgementSetting.Judgement == NegativeJudgementTargets.Concentration))
			{
				cachedFilters.Add(KnownColumns.ReferenceConcentration);
			}
			// Calculated concentration is hidden for melt runs, and for relative runs analysed by delta-delta Ct.
			if (Exper.Experiment_Property.ExperimentType == ExperimentType.Melt ||
				(Exper.Experiment_Property.ExperimentType == ExperimentType.Relative && Exper.Analysis.Setting.RqSetting.Algorithm == RqAnalysisAlgorithm.DDCT))
			{
				cachedFilters.Add(KnownColumns.CalculatedConcentration);
			}
		}

		public override string GetColumnValue(ColumnDef column)
		{
			if (cachedFilters.Contains(column.Name) || byCtCachedFilters.Contains(column.Name))
			{
				return null;
			}
			var value = base.GetColumnValue(column);
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			return value;
		}
	}

	public class SampleAssayValueProvider : ISampleAssayValueProvider
	{
		private readonly Experiment _exper;

		protected Assay CurrentAssay
		{
			get { return _assay; }
		}



		protected Experiment Exper
		{
			get { return _exper; }
		}

		private readonly ReportPrintSetting _reportSetting;
		private Sample _sample;
		private Assay _assay;
		private ExperReportItem _detectorReport;
		private CtScResult _quanResult;
		private AqReportAssayItem _aqAssay;
		private SampleReportEditor _sampleReportEditor;

		public SampleAssayValueProvider(Experiment exper)
		{
			_exper = exper;
			_reportSetting = exper.Report.Setting;
			// Only absolute and melt experiments get an editor, so editable report properties are
			// consulted only for those types.
			if (exper.Experiment_Property.ExperimentType == ExperimentType.Absolute || exper.Experiment_Property.ExperimentType == ExperimentType.Melt)
			{
				_sampleReportEditor = new SampleReportEditor(exper);
			}
		}

		public virtual void SetSampleAssay(Sample sample, Assay assay)
		{
			_sample = sample;
			_assay = assay;

			// Matched by sample id and detector name; when nothing matches, the assay entry is
			// also cleared so a previous sample's entry is not reused.
			_detectorReport = _exper.Report.Items.FirstOrDefault(x => x.SampleId == _sample.SampleId && x.DetectorName == _assay.Detector.Name);

			if (_detectorReport != null)
			{
				_aqAssay = _detectorReport.AqAssays.FirstOrDefault(x => x.ChannelIndex == assay.ChannelIndex);
			}
			else
			{
				_aqAssay = null;
			}

			// The curve result is matched by sample id and channel index, not by detector.
			_quanResult = _exper.Analysis.Result.ScResults
				.FirstOrDefault(x => x.SampleId == _sample.SampleId && x.ChannelIndex == _assay.ChannelIndex);
		}

		public virtual string GetColumnValue(ColumnDef column)
		{
			string value;
			// This column returns before any other source is checked, and it is null for assays
			// judged by Ct.
			if (_aqAssay != null && column.Name == KnownColumns.ReferenceConcentration)
			{
				if (_aqAssay.IsJudgeByCt)
				{
					return null;
				}
				return ConcentrationHelper.Format(_aqAssay.ReferenceValue);
			}

			// Values entered on the report override sample properties, but an empty entry falls
			// through to them.
			if (_detectorReport != null && _sampleReportEditor != null && _sampleReportEditor.CanInput(column.Name))
			{
				value = _detectorReport.Properties.Get(column.Name);
				if (!string.IsNullOrEmpty(value))
				{
					return value;
				}
			}

			// If both the sample and the report setting define a column, the sample's value wins.
			value = _sample.Get(column.Name);
			if (!string.IsNullOrEmpty(value))
			{
				return value;
			}

			if (_reportSetting != null)
			{
				value = _reportSetting.Properties.Get(column.Name);
				if (!string.IsNullOrEmpty(value))
				{
					return value;
				}
			}

			return GetComputedColumnValue(column);
		}

		private string GetComputedColumnValue(ColumnDef column)
		{
			if (column.Name == KnownColumns.Ct)
			{
				if (_quanResult != null)
				{
					// Up to two decimals, so 23.456 gives "23.46" and 24.0 gives "24".
					return _quanResult.CtMean.ToString("0.##");
				}
			}
			else if (column.Name == KnownColumns.CalculatedConcentration)
			{
				if (_quanResult != null)
				{
					return ConcentrationHelper.Format(_quanResult.ConcentrationMean);
				}
			}
			else if (column.Name == KnownColumns.TestItem)
			{
				return _assay.Detector.Name;
			}
			else if (column.Name == KnownColumns.Fluorescence)
			{
				// Non-omitted wells of this sample whose tasks include the current assay.
				Well[] wells = _exper.Plate.Wells.Where(
					x => !x.IsOmitted() && x.SampleId == _sample.SampleId &&
					x.Tasks.Any(task => task.Assays.Contains(_assay))
				).ToArray();
				var sb = new StringBuilder();
				foreach (var well in wells)
				{
					// Subtracting one turns the dye's channel number into the index passed to
					// CtData.
					var intensities = _exper.Analysis.CtData.GetIntensities(_assay.Dye.Channel - 1, well.WellIndex);
					if (sb.Length > 0)
					{
						sb.Append(";");
					}
					// Values use at most one decimal, are comma-joined per well, and wells are
					// separated by semicolons, e.g. "1.2,3.4;5,6.1".
					sb.Append(string.Join(",", intensities.Select(x => x.ToString("0.#"))));
				}
				return sb.ToString();
			}
			else if (column.Name == KnownColumns.Dye)
			{
				return _assay.DyeName;
			}
			else if (column.Name == KnownColumns.FileName)
			{
				if (!string.IsNullOrEmpty(_exper.FileName))
				{
					return System.IO.Path.GetFileName(_exper.FileName);
				}
				return null;
			}
			else if (column.Name == KnownColumns.StandardConcentration)
			{
				// Known concentration is shown only when no curve result exists for the sample. It
				// comes from the first of the sample's wells that runs the assay.
				if (_quanResult == null)
				{
					var assayTask = _exper.Plate.Wells.Where(x => x.SampleId == _sample.SampleId).Select(x => x.Tasks.FindAssayTask(_assay)).FirstOrDefault(x => x != null);
					if (assayTask != null && assayTask.TaskType == AssayTaskType.Standard && assayTask.KnownConcentration > 0)
					{
						return ConcentrationHelper.Format(assayTask.KnownConcentration);
					}
				}
				return null;
			}
			else if (column.Name == KnownColumns.ConcentrationUnit)
			{
				if (!string.IsNullOrEmpty(_exper.Experiment_Property.ConcentrationUnit))
				{
					return _exper.Experiment_Property.ConcentrationUnit;
				}
				// Without an experiment unit, the first entry of the comma-separated localized
				// unit list is used.
				return I18nHelper.GetMessage("ConcentrationUnits").Split(',').First();
			}
			else if (column.Name == KnownColumns.Assay)
			{
				if (_exper.Experiment_Property.ExperimentType == ExperimentType.Absolute)
				{
					return _assay.Name;
				}
				return null;
			}
			else if (column.Name == KnownColumns.AqConclusion || column.Name == KnownColumns.ConcentrationConclusion)
			{
				// Both conclusion columns show the same conclusion, and only for absolute runs
				// with a matched assay entry.
				if (_exper.Experiment_Property.ExperimentType == ExperimentType.Absolute)
				{
					if (_aqAssay != null)
					{
						return I18nHelper.GetEnumText(_aqAssay.Conclusion);
					}
				}
				return null;
			}
			// Columns not handled above yield null.
			return null;
		}
	}
}
