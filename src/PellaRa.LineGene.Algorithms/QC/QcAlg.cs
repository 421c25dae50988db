/*
 * Checks enabled quality control rules against an experiment's stored analysis results and returns
 * one pass/fail record per checked well, replicate group or standard curve. Execute runs each
 * enabled rule in turn through ExecuteRule, which dispatches on the rule id and builds each record
 * with Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.QC
{
    /// <summary>
    /// Checks the quality control rules on the results of an analysed experiment.
    /// </summary>
    public class QcAlg
    {
        /// <summary>
        /// The results of every enabled rule of the setting.
        /// </summary>
        public List<QcRuleResult> Execute(Experiment exper, QcSetting setting)
        {
            // Results keep the order of the setting's rules; disabled rules add none.
            return setting.Rules.Where(x => x.IsEnabled).SelectMany(x => ExecuteRule(exper, setting, x)).ToList();
        }

        /// <summary>
        /// The results of one rule; none without analysis results.
        /// </summary>
        public List<QcRuleResult> ExecuteRule(Experiment exper, QcSetting setting, QcRule rule)
        {
            var results = new List<QcRuleResult>();
            var result = exper.Analysis.Result;
            if (result == null)
            {
                return results;
            }
            // An id not handled below yields no results.
            switch (rule.Id)
            {
                case KnownQcRules.NegativeControl:
                case KnownQcRules.PositiveControl:
                    bool isNegative = rule.Id == KnownQcRules.NegativeControl;
                    var taskType = isNegative ? AssayTaskType.Negative : AssayTaskType.Positive;
                    foreach (var well in exper.Plate.Wells.Where(x => !x.Omit))
                    {
                        foreach (var task in well.FindAssayTasks(x => x.TaskType == taskType))
                        {
                            var wcResult = result.WcResults.FirstOrDefault(x => x.WellIndex == well.WellIndex && x.ChannelIndex == task.ChannelIndex);
                            // A well without a result for the task's channel counts as having no
                            // Ct (0).
                            double ct = wcResult == null ? 0 : wcResult.Ct;
                            // With limits of 35, a negative passes at Ct 0 or 36 and fails at 30;
                            // a positive passes at 30 and fails at 0 or 36.
                            bool passed = isNegative ? ct <= 0 || ct >= rule.MinValue : ct > 0 && ct <= rule.MaxValue;
                            results.Add(Create(rule, well.Name + " " + AnalysisData.GetDetectorName(task.Assay), ct, passed));
                        }
                    }
                    break;
                case KnownQcRules.ReplicateCtSD:
                    // Groups without a mean Ct are skipped.
                    foreach (var scResult in result.ScResults.Where(x => x.CtMean > 0))
                    {
                        results.Add(Create(rule, scResult.SampleId + "/" + scResult.DetectorName, scResult.CtSD, scResult.CtSD <= rule.MaxValue));
                    }
                    break;
                case KnownQcRules.StdCurveEfficiency:
                    // Slope 0 is skipped, as -1 / Slope would be infinite.
                    foreach (var curve in result.StandardResults.Where(x => x.Slope != 0))
                    {
                        // A slope of -3.32 gives about 100%; -3.6 gives about 89.6%, outside the
                        // default 90 to 110.
                        double efficiency = 100 * (Math.Pow(10, -1 / curve.Slope) - 1);
                        results.Add(Create(rule, curve.DetectorName, efficiency, efficiency >= rule.MinValue && efficiency <= rule.MaxValue));
                    }
                    break;
            }
            return results;
        }

        private static QcRuleResult Create(QcRule rule, string target, double value, bool isPassed)
        {
            return new QcRuleResult() { Rule = rule, Target = target, Value = value, IsPassed = isPassed };
        }
    }
}
