/*
 * Runs analysis on an experiment. Each public entry point either fills in default settings or sets
 * every SNP detector's cycle index, then calls a private Analyze that picks an algorithm by
 * reason. That Analyze switches the process working directory to the executing assembly's folder
 * and restores it afterward. The inner step checks imported standard-curve sample counts,
 * deep-clones the raw data and overwrites omitted wells with 1.0 before running the algorithm. It
 * then puts the clone back and clears imported curve settings that are not in use.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Algorithms.Cq;
using PellaRa.LineGene.Algorithms.Melt;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons.Log;

namespace PellaRa.LineGene.Services.Impl
{
	internal class DefaultAnalysisService : IAnalysisService
	{
		/// <summary>
		/// Always replaces the current setting with defaults, whereas Analyze only fills in a
		/// missing one.
		/// </summary>
		public void AutoAnalyze(Experiment exper)
		{
			exper.Analysis.Setting = AnalysisHelper.CreateDefaultAnalysisSetting(exper);
			Analyze(exper);
		}		

		/// <summary>
		/// The experiment argument is not read; the list comes from the algorithm manager alone.
		/// </summary>
		public CtAnalysisAlgInfo[] GetCtAlgorithmInfos(Experiment exper)
		{
			return AlgorithmManager.Analysis.GetCtAlgorithmInfos();
		}

		public void Analyze(Experiment exper)
		{
			if (exper.Analysis.Setting == null)
			{
				exper.Analysis.Setting = AnalysisHelper.CreateDefaultAnalysisSetting(exper);
			}
			// Melt assay settings are initialised only when melt results exist and none have been
			// set yet.
			if (exper.HasMeltResult() && exper.Analysis.Setting.MeltSetting.AssaySettings == null)
			{
				AnalysisHelper.InitializeDefaultMeltAnalysisSetting(exper.Analysis.Setting.MeltSetting, exper);
			}
			Analyze(exper, AnalysisReason.Common);
		}

		/// <summary>
		/// All detectors get the same cycle index before re-analysis with the SnpCycleChanged
		/// reason.
		/// </summary>
		public void ExcuteForSnpCycleChanged(Experiment exper, int cycleIndex)
		{
			foreach (SnpDetectorAnalysisSetting setting in exper.Analysis.Setting.SnpSetting.DetectorSettings)
			{
				setting.CycleIndex = cycleIndex;
			}
			Analyze(exper, AnalysisReason.SnpCycleChanged);
		}

		public void ExcuteForSnpSettingChanged(Experiment exper)
		{
			Analyze(exper, AnalysisReason.SnpSettingChanged);
		}

		public void ExcuteForMeltThresholdChanged(Experiment exper)
		{
			Analyze(exper, AnalysisReason.MeltThresholdChanged);
		}

		public void ExcuteForPrePostMeltRegionChanged(Experiment exper)
		{
			Analyze(exper, AnalysisReason.PrePostMeltRegionChanged);
		}

		private static void Analyze(Experiment exper, AnalysisReason reason)
		{
			// The working directory is process-wide. The finally block puts the caller's directory
			// back even when _Analyze throws.
			var currentDirectory = System.IO.Directory.GetCurrentDirectory();
			var assemblyDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			try
			{
				System.IO.Directory.SetCurrentDirectory(assemblyDirectory);
				_Analyze(exper, reason);
			}
			finally
			{
				System.IO.Directory.SetCurrentDirectory(currentDirectory);
			}
		}

		private static void _Analyze(Experiment exper, AnalysisReason reason)
		{
			// Non-melt runs with quantification results that use an imported curve with assays
			// must have as many raw data entries in the Ct setting's used stages as the imported
			// setting's sampling cycle count. Otherwise the method throws before any data is
			// changed.
			if (exper.Experiment_Property.ExperimentType != ExperimentType.Melt
				&& exper.HasQuanResult()
                && exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting 
                && exper.Analysis.Setting.StdCurveSetting.ImportedSetting.ImportedAssays.Count > 0
                )
			{
				var stages = exper.Analysis.Setting.CtSetting.UsedStages;
				var selectData = exper.RawData.Where(x => stages.Contains(x.StageIndex));
				
				int count = selectData.Count();							

				if (count != exper.Analysis.Setting.StdCurveSetting.ImportedSetting.GetSamplingCycleCount())
				{					
					throw new ApplicationException(I18nHelper.GetMessage("CannotAnalyzeBecauseOfImportedStdCurveNotSameSampleCount"));
				}

				
			}

			// Omitted wells are overwritten below only for the algorithm run, because this
			// untouched copy replaces the live data afterward.
			RawFlrDataCollection backupRawData = exper.RawData.DeepClone();
			try
			{
				foreach (var rawData in exper.RawData)
				{
					foreach (var intensities in rawData.Intensities)
					{
						// Matched by well index: an omitted well at plate position i gets 1.0 at
						// index i of every intensity array.
						for (int i = 0; i < exper.Plate.Wells.Count; i++)
						{
							if (exper.Plate.Wells[i].Omit)
							{
								intensities[i] = 1.0;
							}
						}
					}

					foreach (var intensities in rawData.RawIntensities)
					{
						for (int i = 0; i < exper.Plate.Wells.Count; i++)
						{
							if (exper.Plate.Wells[i].Omit)
							{
								intensities[i] = 1.0;
							}
						}
					}
				}
				AlgorithmManager.Analysis.GetAlgorithm(reason).Execute(exper);
				// Reached only when Execute returns without throwing.
				exper.Analysis.IsNeedAnalyzeAgain = false;
			}
			catch (Exception error)
			{
				// The error is logged and the re-analysis flag stays set.
				LogManager.GetCurrentClassLogger().Error(error);
			}
			finally
			{
				// The copy is restored whether or not the algorithm succeeds.
				exper.RawData = backupRawData;
			}

			// Runs after the restore, and also after a failed run, because errors are caught
			// above.
			bool isClearSetting = exper.Experiment_Property.ExperimentType != ExperimentType.Melt
				&& exper.HasQuanResult()
				&& !exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting;

			if (isClearSetting)
			{
				exper.Analysis.Setting.StdCurveSetting.ClearImportedSetting();
			}
		}
	}
}
