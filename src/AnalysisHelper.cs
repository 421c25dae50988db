/*
 * Builds, refreshes and re-syncs the analysis settings of an experiment.
 * CreateDefaultAnalysisSetting starts from a new AnalysisSetting, and UpdateDefaultAnalysisSetting
 * refreshes an existing one; both hand each part to a per-kind initializer (Ct, SNP, relative,
 * melt, HRM), chosen by experiment type and by whether melt data or melt stages exist. Ct stage
 * choice comes from GetCtAnalyzableStages, which groups consecutive non-melt stages that have
 * enough sampling points and sorts the groups. Both entry points also change the Experiment
 * itself: ClearTemplateSetting nulls its TemplateSetting. The SNP initializer must run before that
 * clear so it can still read the template thresholds.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Xml.Serialization;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
  public static class AnalysisHelper
  {

    public static readonly double MaxThresholdWhenNoIntensity = 200;

    /// <summary>
    /// The SNP step comes first because it copies X/Y Ct thresholds from exper.TemplateSetting,
    /// which ClearTemplateSetting nulls a few lines later. The melt and HRM branches exclude each
    /// other: HRM experiments get only the HRM setting.
    /// </summary>
    public static AnalysisSetting CreateDefaultAnalysisSetting(Experiment exper)
    {
      var setting = new AnalysisSetting();
      if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
      {
        InitializeDefaultSnpAnalysisSetting(setting.SnpSetting, exper);
      }
      InitializeDefaultCtAnalysisSetting(setting.CtSetting, exper);
      //应用模板主其
      if (exper.TemplateSetting != null && exper.TemplateSetting.AssaySettings != null)
      {
        ClearTemplateSetting(exper, setting);
      }
      //没有使用模板的时候，要使用默认阈值里面的阈值
      if (exper.AnalysisSetting2 != null && exper.AnalysisSetting2.AssaySettings != null)
      {
        // Overrides the thresholds that PrepareCtAssaySettings produced, but only for assays that
        // match an AnalysisSetting2 entry by detector name and channel.
        ApplyDefaultThresholds(exper, setting);
      }

      if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
      {
        InitializeDefaultRelativeAnalysisSetting(setting.RqSetting, exper);
      }

      if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
      {
        InitializeDefaultMeltAnalysisSetting(setting.MeltSetting, exper);
      }
      if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
      {
        InitializeDefaultHRMAnalysisSetting(setting.HRMSetting, exper);
      }

      return setting;
    }

    /// <summary>
    /// Differs from CreateDefaultAnalysisSetting in three ways. It keeps the Ct algorithm name. It
    /// fills endogenous controls only when none are set. It detects melt from the run program's
    /// stages rather than from melt results, so melt settings are built even before any data
    /// exists.
    /// </summary>
    public static AnalysisSetting UpdateDefaultAnalysisSetting(AnalysisSetting setting, Experiment exper)
    {
      if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
      {
        InitializeDefaultSnpAnalysisSetting(setting.SnpSetting, exper);
      }
      UpdateDefaultCtAnalysisSetting(setting.CtSetting, exper);
      //应用模板主其
      if (exper.TemplateSetting != null && exper.TemplateSetting.AssaySettings != null)
      {
        ClearTemplateSetting(exper, setting);
      }
      //没有使用模板的时候，要使用默认阈值里面的阈值
      if (exper.AnalysisSetting2 != null && exper.AnalysisSetting2.AssaySettings != null)
      {
        ApplyDefaultThresholds(exper, setting);
      }

      if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
      {
        UpdateDefaultRelativeAnalysisSetting(setting.RqSetting, exper);
      }
      bool hasMelt = false;
      // The loop keeps scanning after a match; hasMelt only records whether any stage is a Melt
      // stage.
      foreach (RunStage stage in exper.Run_Program.Stages)
      {
        if (stage.StageType == RunStageType.Melt)
        {
          hasMelt = true;
        }
      }
      if (hasMelt)
      {
        // Unlike in the create path, this also runs for HRM experiments, so they get both a melt
        // and an HRM setting.
        InitializeDefaultMeltAnalysisSetting(setting.MeltSetting, exper);
      }
      if (hasMelt && exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
      {
        InitializeDefaultHRMAnalysisSetting(setting.HRMSetting, exper);
      }

      return setting;
    }

    /// <summary>
    /// Same as InitializeDefaultCtAnalysisSetting except that AlgorithmName is left as the caller
    /// had it.
    /// </summary>
    private static void UpdateDefaultCtAnalysisSetting(CtAnalysisSetting setting, Experiment exper)
    {
      //算法
      setting.IsSCurveFittingEnabled = false;

      int suggestGroupIndex;
      IList<int[]> stageGroups = GetCtAnalyzableStages(exper, out suggestGroupIndex);
      //分析阶段
      if (stageGroups.Count == 0)
      {
        // An empty array, never null, when no stage qualifies, so consumers can iterate UsedStages
        // directly.
        setting.UsedStages = new int[0];
      }
      else
      {
        // GetCtAnalyzableStages sets suggestGroupIndex only to 0, so this takes the first group
        // after sorting: the lowest starting stage and, among ties, the fewest stages.
        setting.UsedStages = stageGroups[suggestGroupIndex];
      }
      //基线步骤信息
      setting.UsedStep = -1;

      //处理CtAssays
      AnalysisSettingHelper.PrepareCtAssaySettings(setting.AssaySettings, exper);

    }

    private static void UpdateDefaultRelativeAnalysisSetting(RqAnalysisSetting setting, Experiment exper)
    {
      //内参列表（默认都是）
      if ((setting.EndogenousControlDetectors == null || setting.EndogenousControlDetectors.Count() == 0))
      {
        // Runs only when the list is null or empty, so a user's existing choice of controls
        // survives a refresh.
        setting.EndogenousControlDetectors = exper.Detector_Collection.Where(x => x.IsEndogenousControl).Select(x => x.Name).ToArray();
      }
    }

    /// <summary>
    /// 应用阈值
    /// </summary>
    private static void ApplyDefaultThresholds(Experiment exper, AnalysisSetting setting)
    {
      if (exper.AnalysisSetting2 != null && exper.AnalysisSetting2.AssaySettings != null)
      {
        // Every Ct assay is compared with every stored entry. If several entries match the same
        // detector and channel, the last one wins.
        for (int i = 0; i < setting.CtSetting.AssaySettings.Count; i++)
        {
          for (int j = 0; j < exper.AnalysisSetting2.AssaySettings.Count; j++)
          {
            if (setting.CtSetting.AssaySettings[i].DetectorName == exper.AnalysisSetting2.AssaySettings[j].DetectorName && setting.CtSetting.AssaySettings[i].ChannelIndex == exper.AnalysisSetting2.AssaySettings[j].ChannelIndex)
            {
              setting.CtSetting.AssaySettings[i].Threshold = exper.AnalysisSetting2.AssaySettings[j].Threshold;
              setting.CtSetting.AssaySettings[i].AutomaticThreshold = exper.AnalysisSetting2.AssaySettings[j].AutomaticThreshold;
              setting.CtSetting.AssaySettings[i].ChannelIndex = exper.AnalysisSetting2.AssaySettings[j].ChannelIndex;
            }
          }
        }
      }
    }

    /// <summary>
    /// 清除实验的模板设定
    /// </summary>
    private static void ClearTemplateSetting(Experiment exper, AnalysisSetting setting)
    {
      // Only the experiment's template reference is dropped; the analysis setting passed in is
      // left unchanged.
      if (exper.TemplateSetting != null && exper.TemplateSetting.AssaySettings != null)
      {
        exper.TemplateSetting = null;
      }

    }


    /// <summary>
    /// Sets the algorithm to the manager's default, then fills stages and assay settings the same
    /// way the update path does.
    /// </summary>
    private static void InitializeDefaultCtAnalysisSetting(CtAnalysisSetting setting, Experiment exper)
    {
      //算法
      setting.AlgorithmName = AlgorithmManager.DefaultCtAlgorithmName;
      setting.IsSCurveFittingEnabled = false;

      //分析阶段
      int suggestGroupIndex;
      IList<int[]> stageGroups = GetCtAnalyzableStages(exper, out suggestGroupIndex);
      if (stageGroups.Count == 0)
      {
        setting.UsedStages = new int[0];
      }
      else
      {
        setting.UsedStages = stageGroups[suggestGroupIndex];
      }
      //基线步骤信息
      setting.UsedStep = -1;

      //处理CtAssays
      AnalysisSettingHelper.PrepareCtAssaySettings(setting.AssaySettings, exper);

    }

    /// <summary>
    /// Rebuilds SNP detector settings with one entry per detector and tube name. Pairs that already
    /// had a setting keep a deep clone of it, so user edits survive; new pairs get defaults.
    /// </summary>
    private static void InitializeDefaultSnpAnalysisSetting(SnpAnalysisSetting setting, Experiment exper)
    {
      IEnumerable<Detector> detectors = exper.Plate.GetUsedDetectors();
      //没有结果的时候，通道要显示全部
      if (!exper.HasResult())
      {
        // Without results the plate may not reflect what will be read, so every detector of the
        // experiment is listed instead of only the plate's used ones.
        detectors = exper.Detector_Collection;
      }

      // The snapshot is taken before Clear so that earlier settings can still be looked up by
      // detector and tube.
      var oldSettings = setting.DetectorSettings.DeepClone();
      setting.DetectorSettings.Clear();
      foreach (var detector in detectors)
      {
        // Distinct gives one setting per tube even when several assays of a detector share it.
        List<string> tubeNames = detector.Assays.Select(x => x.TubeName).Distinct().ToList();
        foreach (string tubeName in tubeNames)
        {
          var oldSetting = oldSettings.Where(x => x.DetectorName.Equals(detector.Name) && tubeName.Equals(x.tubeName)).FirstOrDefault();
          if (oldSetting == null)
          {
            setting.DetectorSettings.Add(AnalysisSettingHelper.CreateDefaultSnpDetectorAnalysisSettingByTubeName(detector.Name, tubeName));
          }
          else
          {
            setting.DetectorSettings.Add(oldSetting.DeepClone());
          }
        }

      }
      if (exper.TemplateSetting != null)
      {
        // Template thresholds go only to the first detector setting, and indexing requires at
        // least one entry to exist.
        setting.DetectorSettings[0].XCtThreshold = exper.TemplateSetting.XCtThreshold;
        setting.DetectorSettings[0].YCtThreshold = exper.TemplateSetting.YCtThreshold;
      }
    }

    private static void InitializeDefaultRelativeAnalysisSetting(RqAnalysisSetting setting, Experiment exper)
    {
      setting.Algorithm = RqAnalysisAlgorithm.DDCT;
      // The reference sample is read from the experiment's property bag under the
      // "ReferenceSampleId" key. Unlike the update path, endogenous controls below are always
      // overwritten.
      setting.ReferenceSampleId = exper.Experiment_Property.Properties.Get("ReferenceSampleId");

      setting.EndogenousControlDetectors = exper.Detector_Collection.Where(x => x.IsEndogenousControl).Select(x => x.Name).ToArray();
    }

    public static void InitializeDefaultMeltAnalysisSetting(MeltAnalysisSetting setting, Experiment exper)
    {
      if (setting.AssaySettings == null)
      {
        setting.AssaySettings = new MeltAssayAnalysisSettingCollection();
      }
      setting.AssaySettings.Clear();

      Assay[] assays = exper.Plate.GetUsedAssays();
      double minTem = 0.0;
      double maxTem = 0.0;
      bool scanFound = false;
      // Walks steps in program order, stopping at the first scan step. maxTem becomes that step's
      // target, and minTem becomes the target of the step just before it, even if that step is in
      // an earlier stage. With no scan step, maxTem stays 0.0.
      foreach (RunStage stage in exper.Run_Program.Stages)
      {
        foreach (RunStep step in stage.Steps)
        {
          if (step.IsScan)
          {
            maxTem = step.TargetTemp;
            scanFound = true;
            break;
          }
          minTem = step.TargetTemp;
        }
        if (scanFound)
        {
          break;
        }
      }
      double gap = 0.5;
      // The window is narrowed by 0.5 on each side only when it is wider than 1.0. For example, a
      // step at 60 followed by a scan at 95 gives 60.5 to 94.5, while 60 to 60.8 stays unchanged.
      if ((maxTem - minTem) > (gap * 2.0))
      {
        minTem += gap;
        maxTem -= gap;
      }
      foreach (Assay assay in assays)
      {
        setting.AssaySettings.Add(AnalysisSettingHelper.CreateDefaultMeltAssayAnalysisSetting(assay));
      }
      foreach (MeltAssayAnalysisSetting assaySetting in setting.AssaySettings)
      {
        assaySetting.MinTem = minTem;
        assaySetting.MaxTem = maxTem;
        assaySetting.MinTm = 50.0;
      }
      // First throws if the experiment reports no analyzable melt stage.
      setting.UsedStageIndex = exper.GetCanAnalyzedMeltStageIndexesBefore().First<short>();
    }

    /// <summary>
    /// With results, existing HRM settings are kept and only used assays without one get a default,
    /// matched by Assay reference. Without results, the list is rebuilt from every detector's
    /// assays, reusing previous settings where Find locates one.
    /// </summary>
    public static void InitializeDefaultHRMAnalysisSetting(HRMAnalysisSetting setting, Experiment exper)
    {
      if (exper.HasResult())
      {
        if (setting.HRMAssaySettings == null)
        {
          setting.HRMAssaySettings = new HRMAssayAnalysisSettingCollection();
        }

        Assay[] usedAssays = exper.Plate.GetUsedAssays();
        for (int i = 0; i < usedAssays.Length; i++)
        {
          Assay currentAssay = usedAssays[i];
          if (!setting.HRMAssaySettings.Any<HRMAssayAnalysisSetting>(set => set.Assay == currentAssay))
          {
            setting.HRMAssaySettings.Add(AnalysisSettingHelper.CreateDefaultHRMAssayAnalysisSetting(currentAssay));
          }
        }

        setting.HRMUsedStageIndex = exper.GetCanAnalyzedMeltStageIndexesBefore().First<short>();
        return;
      }

      if (setting.HRMAssaySettings == null)
      {
        setting.HRMAssaySettings = new HRMAssayAnalysisSettingCollection();
      }
      var oldSettings = setting.HRMAssaySettings.DeepClone();
      setting.HRMAssaySettings.Clear();
      foreach (Detector item in exper.Detector_Collection)
      {
        foreach (Assay assay in item.Assays)
        {
          var oldHRMSetting = oldSettings.Find(assay);
          // Looking in the collection being rebuilt stops an assay listed twice from getting two
          // settings.
          var hrmSetting = setting.HRMAssaySettings.Find(assay);
          if (hrmSetting == null)
          {
            if (oldHRMSetting == null)
            {
              setting.HRMAssaySettings.Add(AnalysisSettingHelper.CreateDefaultHRMAssayAnalysisSetting(assay));
            }
            else
            {
              hrmSetting = oldHRMSetting.DeepClone();
              if (hrmSetting.AssayName == null)
              {
                // The reused setting is rebound to an assay object of the current detector: by
                // channel alone, or by channel and name when a name is stored. First throws if
                // nothing matches.
                hrmSetting.Assay = item.Assays.First(x => x.ChannelIndex == hrmSetting.ChannelIndex);
              }
              else
              {
                hrmSetting.Assay = item.Assays.First(x => x.ChannelIndex == hrmSetting.ChannelIndex && x.Name == hrmSetting.AssayName);
              }
              setting.HRMAssaySettings.Add(hrmSetting);
            }
          }
        }
      }
      setting.HRMUsedStageIndex = exper.GetCanAnalyzedMeltStageIndexesBefore().First<short>();
    }

    /// <summary>
    /// Re-syncs the stored settings with the current plate. Each block runs only when the matching
    /// kind of result exists and the experiment type fits.
    /// </summary>
    public static void PrepareAnalysisSetting(Experiment exper)
    {
      if (exper.HasQuanResult())
      {
        //处理CT值通道设定
        AnalysisSettingHelper.PrepareCtAssaySettings(exper.Analysis.Setting.CtSetting.AssaySettings, exper);
      }

      if (exper.HasQuanResult() && exper.Experiment_Property.ExperimentType != ExperimentType.SNP)
      {
        //处理导入的标准曲线设定
        if (exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
        {
          AnalysisSettingHelper.PrepeareUsedImportedStdCurves(exper);
        }
      }

      if (exper.HasQuanResult() && exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
      {
        AnalysisSettingHelper.PrepareSnpDetectorSettings(exper.Analysis.Setting.SnpSetting.DetectorSettings, exper);
      }

      if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
      {
        //处理溶解曲线设定
        AnalysisSettingHelper.PrepareMeltDetectorSettings(exper.Analysis.Setting.MeltSetting.AssaySettings, exper);
      }
      if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
      {
        AnalysisSettingHelper.PrepareHrmDetectorSettings(exper.Analysis.Setting.HRMSetting.HRMAssaySettings, exper);
      }
    }

    /// <summary>
    /// Mirrors PrepareAnalysisSetting without any result checks, and creates the setting object if
    /// it is missing, so every applicable block runs.
    /// </summary>
    public static void PrepareAnalysisSettingForNoResult(Experiment exper)
    {
      if (exper.Analysis.Setting == null)
      {
        exper.Analysis.Setting = new AnalysisSetting();
      }
      AnalysisSettingHelper.PrepareCtAssaySettingsForNoResult(exper.Analysis.Setting.CtSetting.AssaySettings, exper);


      if (exper.Experiment_Property.ExperimentType != ExperimentType.SNP)
      {
        //处理导入的标准曲线设定
        if (exper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting)
        {
          AnalysisSettingHelper.PrepeareUsedImportedStdCurves(exper);
        }
      }

      if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
      {
        AnalysisSettingHelper.PrepareSnpDetectorSettings(exper.Analysis.Setting.SnpSetting.DetectorSettings, exper);
      }

      if (exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
      {
        //处理溶解曲线设定
        AnalysisSettingHelper.PrepareMeltDetectorSettings(exper.Analysis.Setting.MeltSetting.AssaySettings, exper);
      }
      if (exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
      {
        AnalysisSettingHelper.PrepareHrmDetectorSettings(exper.Analysis.Setting.HRMSetting.HRMAssaySettings, exper);
      }
    }

    /// <summary>
    /// 获取可以分析的CT的阶段对象
    /// </summary>
    public static IList<int[]> GetCtAnalyzableStages(Experiment exper, out int suggestGroupIndex)
    {
      // With results, each raw-data record counts as one cycle of its stage. A melt stage ends the
      // current run of stages, so groups never span one.
      suggestGroupIndex = 0;
      List<int[]> stageGroups = new List<int[]>();
      List<int[]> indexAndCycleNumbers;

      if (exper.HasResult())
      {
        indexAndCycleNumbers = new List<int[]>();
        Action createGroup = () =>
        {
          while (indexAndCycleNumbers.Count > 0)
          {
            int count = indexAndCycleNumbers.Count;
            // For the oldest remaining stage, this adds prefixes from longest to shortest while
            // the summed cycles reach AppConsts.MinSamplingPointCount; the first prefix below it
            // stops the loop. The first stage is then dropped and the search repeats. With a
            // minimum of 10 and counts {0:20, 1:20}, it yields {0,1}, {0} and {1}.
            while (count > 0 && indexAndCycleNumbers.Take(count).Sum(x => x[1]) >= AppConsts.MinSamplingPointCount)
            {
              stageGroups.Add(indexAndCycleNumbers.Take(count).Select(x => x[0]).ToArray());
              count--;
            }
            indexAndCycleNumbers.RemoveAt(0);
          }
        };

        var stages = exper.Run_Program.Stages;
        if (exper.HasResult())
        {
          // Stage types are taken from the program recorded in RunInfo, which rawData.StageIndex
          // indexes.
          stages = exper.RunInfo.Program.Stages;
        }
        foreach (var rawData in exper.RawData)
        {
          if (stages[rawData.StageIndex].StageType != RunStageType.Melt)
          {
            var indexAndCycleNumber = indexAndCycleNumbers.Where(x => x[0] == rawData.StageIndex).FirstOrDefault();
            if (indexAndCycleNumber == null)
            {
              // New stages are appended in first-seen order, which decides the order of the
              // prefixes.
              indexAndCycleNumbers.Add(new[] { (int)rawData.StageIndex, 1 });
            }
            else
            {
              indexAndCycleNumber[1]++;
            }
          }
          else
          {
            //溶解曲线阶段处理
            if (indexAndCycleNumbers.Count > 0)
            {
              createGroup();
            }
          }
        }
        // Flushes the stages that follow the last melt stage, or all of them if there is no melt
        // stage.
        createGroup();
        // In the example above, sorting gives {0}, {0,1}, {1}, so the suggested group is {0}.
        stageGroups.Sort(CompareIntAaary);
      }
      else
      {
        // Without results, each non-melt stage contributes a single-stage group for every scan
        // step it has.
        for (int i = 0; i < exper.Run_Program.Stages.Count; i++)
        {
          if (exper.Run_Program.Stages[i].StageType != RunStageType.Melt)
          {
            foreach (var step in exper.Run_Program.Stages[i].Steps)
            {
              if (step.IsScan)
              {
                stageGroups.Add(new[] { i });
              }
            }
          }
        }
      }
      return stageGroups;
    }

    /// <summary>
    /// Orders groups by first stage index, then by length, shorter first. For example, {0} sorts
    /// before {0,1}, which sorts before {1}.
    /// </summary>
    public static int CompareIntAaary(int[] i1, int[] i2)
    {
      if (i1[0] != i2[0])
      {
        return i1[0] - i2[0];
      }
      else
      {
        return i1.Length - i2.Length;
      }
    }

    public static bool IsAnalysisParamChanged(Plate plate1, Plate plate2)
    {
      // The comparer is a shared static. It is set to always-true so that render settings are
      // ignored during the plate comparison, then reset to null.
      RenderSetting.EqualsComparer = (x, y) => true;
      bool changed = !plate1.AreEqual(plate2);
      RenderSetting.EqualsComparer = null;
      return changed;
    }

    public static void ImportStdCurve(Experiment currentExper, Experiment importedExper, string importedExperFileName)
    {
      // The import needs at least one well task that is a Standard with a positive known
      // concentration, plus quantification results; otherwise it throws a localized message.
      if (importedExper.Plate.Wells.Where(x => x.Tasks.Any(task => task.AssayTasks.Any(aTask => aTask.TaskType == AssayTaskType.Standard && aTask.KnownConcentration > 0))).Count() == 0 || !importedExper.HasQuanResult())
      {
        throw new ApplicationException(I18nHelper.GetMessage("ImportStandardCurve.CannotNotFundStandardCurves"));
      }
      var assays = new StandardCurveExtractor().Extract(importedExper);
      if (assays == null || assays.Count() == 0)
      {
        throw new ApplicationException(I18nHelper.GetMessage("ImportStandardCurve.CannotNotFundStandardCurves"));
      }
      var settings = currentExper.Analysis.Setting.StdCurveSetting.ImportedSetting;
      // Curves from any earlier import are discarded before the new ones are stored.
      settings.UsedAssays.Clear();
      settings.ImportedAssays.Clear();
      foreach (var assay in assays)
      {
        settings.ImportedAssays.Add(assay);
      }

      currentExper.Analysis.Setting.StdCurveSetting.IsUsedImportedSetting = true;
      // Prepare runs before Suggest, which works on the prepared imported curves. Only the file
      // name, without its directory, is stored.
      AnalysisSettingHelper.PrepeareUsedImportedStdCurves(currentExper);
      AnalysisSettingHelper.SuggestUsedImportedStdCurves(currentExper);
      settings.ExperimentName = importedExper.Experiment_Property.Name;
      settings.FileName = Path.GetFileName(importedExperFileName);
    }



  }
}
