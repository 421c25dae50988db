/*
 * Creates new gene studies and decides whether an experiment may join a study.
 * CheckMergeExperiment runs its checks in a fixed order and returns the first failing ES_ code, or
 * null when the experiment can be merged.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 基因研究助手
    /// </summary>
    public static class GeneStudyHelper
    {
        #region 检查实验是否能合并到GeneStudy时产生的返回结果
        public const string ES_AlreadyPresent = "AlreadyPresent";
        public const string ES_NotRelativeExperiment = "NotRelativeExperiment";
        public const string ES_NoGeneExpressionData = "NoGeneExpressionData";
        public const string ES_ProgramNotSame = "ProgramNotSame";
        public const string ES_CtAlgorithmNotSame = "CtAlgorithmNotSame";
        public const string ES_NeedAnalyzeAgain = "NeedAnalyzeAgain";
        public const string ES_DetectorWithDiffDye = "DetectorWithDiffDye";
        #endregion
        /// <summary>
        /// 新建一个空白的研究对象
        /// </summary>
        /// <returns></returns>
        public static GeneStudyInfo CreateStudy()
        {
            // The default name includes seconds, so studies created in different seconds get
            // different names.
            return new GeneStudyInfo { StudyName = "Study_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") };
        }
        /// <summary>
        /// 检查实验是否能合并到基因研究对象中去
        /// </summary>
        /// <param name="studyInfo">基因研究对象</param>
        /// <param name="exper">要检查的实验</param>
        /// <param name="filePath">实验文件路径</param>
        /// <returns>若该实验能并入返回null,若出现错误，返回该错误的字符串</returns>
        public static string CheckMergeExperiment(GeneStudyInfo studyInfo, Experiment exper, string filePath)
        {
            //检查是否已合并过
            if (studyInfo.Experiments.Any(x => x.FilePath == filePath))
            {
                // Duplicates are detected by file path only.
                return ES_AlreadyPresent;
            }
            //检查类型是否为相对定量       
            if (exper.Experiment_Property.ExperimentType != ExperimentType.Relative)
            {
                return ES_NotRelativeExperiment;
            }
            //实验是否完整:运行结束，分析过了
            if (!exper.HasQuanResult())
            {
                return ES_NoGeneExpressionData;
            }
            //是否要求重新分析
            if (exper.Analysis.IsNeedAnalyzeAgain)
            {
                return ES_NeedAnalyzeAgain;
            }

            //检查会出现Detector与dye不一致?
            foreach (var studyExper in studyInfo.Experiments)
            {

                foreach (var studyDetector in studyExper.Detectors)
                {
                    var experDetector = exper.Detector_Collection.FirstOrDefault(x => x.Name == studyDetector.Name);
                    // Same-named detectors must use the same dye on their first assay; every
                    // experiment already in the study is checked.
                    if (experDetector != null && !studyDetector.Assays[0].Dye.AreEqual(experDetector.Assays[0].Dye))
                    {
                        return ES_DetectorWithDiffDye;
                    }
                }
            }
            // Program and Ct algorithm are compared only with the first experiment in the study,
            // so an empty study accepts any program.
            if (studyInfo.Experiments.Count > 0)
            {

                //第一个实验，作为对比的实验
                var firstExper = studyInfo.Experiments.First();
                //检查与已有实验的反应程序是否相同
                var firstExperStages = firstExper.Program.Stages
                   .Where((x) =>
                   {
                       var index = firstExper.Program.Stages.IndexOf(x);
                       return firstExper.CtSetting.UsedStages.Contains(index);
                   })
                    .ToArray();
                // The candidate experiment's used stages come from its run program and analysis Ct
                // setting, not from a study experiment's own settings.
                var experStages = exper.RunInfo.Program.Stages
                    .Where((x) =>
                    {
                        var index = exper.RunInfo.Program.Stages.IndexOf(x);
                        return exper.Analysis.Setting.CtSetting.UsedStages.Contains(index);
                    }
                    ).ToArray();
                if (firstExperStages.Length != experStages.Length)
                {
                    return ES_ProgramNotSame;
                }
                for (int i = 0; i < firstExperStages.Length; i++)
                {
                    if (!firstExperStages[i].AreEqual(experStages[i]))
                    {
                        return ES_ProgramNotSame;
                    }
                }
                //检查与已有实验的Ct算法是否相同
                if (firstExper.CtSetting.AlgorithmName != exper.Analysis.Setting.CtSetting.AlgorithmName)
                {
                    return ES_CtAlgorithmNotSame;
                }
            }
            return null;
        }

    }
}
