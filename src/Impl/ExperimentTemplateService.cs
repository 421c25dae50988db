/*
 * Reads, opens and saves experiment templates kept as files under the configured template
 * directory. Each direct subfolder is a category and each file in it with the template extension
 * is a template. Open loads a template into an Experiment, renames it and restores the parts named
 * by the "TemplateContents" property. It then clears run data and results. Save strips a deep copy
 * of the parts that were not selected, records the selection in that same property and hands the
 * copy to the file helper. GetAllTemplates(int) reads a separate list file instead of scanning
 * folders.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ExperimentEditor = PellaRa.LineGene.Services.ExperimentEditHelpers.ExperimentEditor;

namespace PellaRa.LineGene.Services.Impl
{
    public class ExperimentTemplateService : IExperimentTemplateService
    {
        /// <summary>
        /// 获取文件夹分类名称列表
        /// </summary>
        public string[] GetTemplateCategries()
        {
            string templateDir = AppHelper.Config.GetTemplateDir();
            // Only direct subfolders count. Sorting by full path orders them by folder name, since
            // they all share one parent, and only the folder name is returned.
            var dirPaths = Directory.GetDirectories(templateDir).OrderBy(x => x);
            return dirPaths.Select(x => Path.GetFileName(x)).ToArray();
        }

        /// <summary>
        /// 获取所有模板
        /// </summary>
        public IList<KeyValuePair<string, string>> GetAllTemplates()
        {
            List<KeyValuePair<string, string>> ret = new List<KeyValuePair<string, string>>();
            string templateDir = AppHelper.Config.GetTemplateDir();
            string[] dirs = GetTemplateCategries();
            foreach (string dir in dirs)
            {
                // The search pattern is "*" plus the template extension taken from the message
                // table. Files are sorted by path, so templates come in name order within each
                // category. Each pair is (category, file name without extension).
                var filePaths = Directory.GetFiles(Path.Combine(templateDir, dir), "*" + I18nHelper.GetMessage("PcrFileExt.Template")).OrderBy(x => x);
                foreach (var path in filePaths)
                {
                    ret.Add(new KeyValuePair<string, string>(dir, Path.GetFileNameWithoutExtension(path)));
                }
            }
            return ret;
        }

        /// <summary>
        /// 获取所有模板
        /// </summary>
        public IEnumerable<RecentOpenExperItem> GetAllTemplates(int wellCount)
        {
            IList<RecentOpenExperItem> ret = new List<RecentOpenExperItem>();
            // Each line of the list file is split on commas. Three fields give an item whatever
            // the well count. Four fields give one only when the fourth field's text equals
            // wellCount exactly, so "96" matches 96 but " 96" does not. Lines with any other field
            // count are skipped.
            var lines = TemplateListFileHelper.GetFileContent(AppHelper.Config.GetTemplateDir());
            if (lines != null && lines.Count > 0)
            {
                foreach (var line in lines)
                {
                    var fields = line.Split(',');
                    if (fields.Count() == 3)
                    {
                        // The item constructor takes the fields in reverse order: the third field
                        // first, the first field last.
                        RecentOpenExperItem item = new RecentOpenExperItem(fields[2], fields[1], fields[0]);
                        ret.Add(item);
                    }
                    else if (fields.Count() == 4)
                    {
                        if (fields[3].Equals(wellCount.ToString()))
                        {
                            RecentOpenExperItem item = new RecentOpenExperItem(fields[2], fields[1], fields[0], wellCount);
                            ret.Add(item);
                        }
                    }
                }
            }
            return ret;
        }

        public Experiment Open(string category, string name)
        {
            Experiment ret = ExperimentFileHelper.Load(GetTemplateFullPath(category, name));
            // The new experiment gets a fresh name derived from the template name, so opening a
            // template never reuses the saved experiment's name.
            ret.Experiment_Property.Name = ExperimentEditor.CreateExperimentName(name);
            ret.TemplateSetting = new ExperTemplateSettingContent();
            ret.TemplateSetting.TemplateCategory = category;
            ret.TemplateSetting.TemplateName = name;
            // This default applies when the template carries no stored flags, so such templates
            // restore neither thresholds, gain nor the yin/yang parameters. A stored value that is
            // not an integer makes int.Parse throw.
            ExperTemplateContents templateContents = ExperTemplateContents.Target | ExperTemplateContents.Sample | ExperTemplateContents.Plate | ExperTemplateContents.Program;
            string tplContentsStr = ret.Experiment_Property.Properties.Get("TemplateContents");
            if (!string.IsNullOrEmpty(tplContentsStr))
            {
                templateContents = (ExperTemplateContents)int.Parse(tplContentsStr);
            }
            // Thresholds are copied only when their flag is set and analysis settings exist. The
            // Ct assay settings are assigned by reference, not copied.
            if (templateContents.HasFlag(ExperTemplateContents.ThresholdAndBaseline)
                && ret.Analysis.Setting != null)
            {
                if (ret.Analysis.Setting.CtSetting != null)
                {
                    ret.TemplateSetting.AssaySettings = ret.Analysis.Setting.CtSetting.AssaySettings;
                }
                if (ret.Analysis.Setting.SnpSetting != null && ret.Analysis.Setting.SnpSetting.DetectorSettings.Count > 0)
                {
                    // Only the first detector's X and Y thresholds are carried over.
                    ret.TemplateSetting.XCtThreshold = ret.Analysis.Setting.SnpSetting.DetectorSettings[0].XCtThreshold;
                    ret.TemplateSetting.YCtThreshold = ret.Analysis.Setting.SnpSetting.DetectorSettings[0].YCtThreshold;
                }
            }
            if (templateContents.HasFlag(ExperTemplateContents.Gain))
            {
                ret.TemplateSetting.IsUseTemplateGain = true;
            }
            if (templateContents.HasFlag(ExperTemplateContents.YinAndYangParam))
            {
                ret.TemplateSetting.IsUseYinAndYangParam = true;
            }
            // Run data and results are cleared only after the analysis settings above have been
            // read.
            ret.ClearRunAndResult();
            return ret;
        }
        #region 保存模板


        public void Save(string category, string name, Experiment exper, 
            ExperTemplateContents templateContents, 
            bool forAndroid)
        {
            // Works on a deep clone, so the caller's experiment keeps everything this method
            // strips out.
            exper = exper.DeepClone();
            exper.Analysis.CtData = null;
            //选择版块保存板孔数据 只有阈值和基线时
            if (!templateContents.HasFlag(ExperTemplateContents.ThresholdAndBaseline))
            {
                // Without thresholds selected, an SNP experiment whose first detector uses Base
                // data keeps its run data and loses only results and temperatures. Every other
                // experiment loses its run and results entirely. With thresholds selected, only
                // results and temperatures go, so the analysis settings survive.
                if (exper.Analysis.Setting != null
                    && exper.Experiment_Property.ExperimentType == ExperimentType.SNP
                    && exper.Analysis.Setting.SnpSetting.DetectorSettings[0].DataKind == SnpAnalysisDataKind.Base)
                {
                    exper.Analysis.Result = null;
                    exper.RunInfo.Temps.Clear();
                }
                else
                {
                    exper.ClearRunAndResult();
                }
            }
            else
            {
                exper.Analysis.Result = null;
                exper.RunInfo.Temps.Clear();
            }
            // 不选增益值时则代表恢复到默认增益
            if (!templateContents.HasFlag(ExperTemplateContents.Gain))
            {
                // A fresh CaliGain stands for the default gain.
                exper.Calibration.Gain = new CaliGain();
            }
            //清除阴性对照数据
            if (!templateContents.HasFlag(ExperTemplateContents.YinAndYangParam))
            {
                // Removes the default negative-judgement setting and every assay's reference
                // values, judgement and temperatures.
                exper.AnalysisSetting2.DefaultNegativeJudgementSetting = null;
                foreach (var detector in exper.Detector_Collection)
                {
                    foreach (var assay in detector.Assays)
                    {
                        assay.ReferenceConcentration = null;
                        assay.ReferenceCt = null;
                        assay.Judgement = NegativeJudgementTargets.None;
                        assay.QualityTemp = string.Empty;
                        assay.PositiveTemp = string.Empty;
                        assay.PrintReferenceValue = null;
                    }
                }
            }
            if (!templateContents.HasFlag(ExperTemplateContents.Sample))
            {
                exper.Sample_Collection.Clear();
            }
            // With Plate unselected, wells lose both tasks and sample links. With Plate selected
            // but Sample not, wells keep their tasks but drop sample ids, so no well points at a
            // sample that was cleared above.
            if (!templateContents.HasFlag(ExperTemplateContents.Plate))
            {
                foreach (var well in exper.Plate.Wells)
                {
                    well.Tasks.Clear();
                    well.SampleId = null;
                }
            }
            else
            {
                if (!templateContents.HasFlag(ExperTemplateContents.Sample))
                    foreach (var well in exper.Plate.Wells)
                    {
                        well.SampleId = null;
                    }
            }
            exper.RunState = RunStatus.Unknown;
            exper.RawData.Clear();
            exper.Report.Items?.Clear();
            exper.Report.MeltItems?.Clear();
            // The flags are stored as integer text; Open parses this same property back.
            exper.Experiment_Property.Properties.Set("TemplateContents", ((int)templateContents).ToString());
            if (forAndroid)
            {
                ExperimentFileHelper.SaveAndroidExperiment(name, exper);
            }
            else ExperimentFileHelper.Save(name, exper);
        }
        #endregion

        public static string GetTemplateFullPath(string category, string name)
        {
            string templateDir = AppHelper.Config.GetTemplateDir();
            string ext = I18nHelper.GetMessage("PcrFileExt.Template");
            string filePath = Path.Combine(Path.Combine(templateDir, category), name);
            // The extension is appended only when the lowercased path does not already end with
            // it, e.g. name "A" becomes "A" plus the extension. The extension itself is not
            // lowercased for the comparison.
            if (!filePath.ToLower().EndsWith(ext))
            {
                filePath += ext;
            }
            return filePath;
        }

        public static string GetTemplateCategoryPath(string category)
        {
            return Path.Combine(AppHelper.Config.GetTemplateDir(), category);
        }
    }
}
