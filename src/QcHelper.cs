/*
 * Resolves the QC setting for an experiment and runs QC rules with the QcAlg algorithm.
 * GetQcSetting checks three sources in order: the setting already stored on the experiment, the
 * saved setting file, and a default built from every known rule.
 */
using System.Collections.Generic;
using PellaRa.LineGene.Algorithms.QC;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public static class QcHelper
    {
        public static QcSetting GetQcSetting(Experiment exper)
        {
            var setting = exper.Analysis.QcSetting;
            if (setting != null)
                return setting;

            // Try load default file.
            var modelFile = AppHelper.ConfigFile.GetQcSettingFile();

            if (modelFile.Exists())
            {
                setting = modelFile.Load().Model;
            }

            if (setting == null)
                setting = GetDefaultQcSetting();

            // The resolved setting is stored on the experiment, so later calls return it without
            // reading the file again.
            exper.Analysis.QcSetting = setting;

            return setting;
        }

        public static QcSetting GetDefaultQcSetting()
        {
            var setting = new QcSetting();

            // Adds the default rule for each id in KnownQcRules.AllRoleIds.
            foreach (var roleId in KnownQcRules.AllRoleIds)
            {
                setting.Rules.Add(KnownQcRules.GetDefaultRule(roleId));
            }

            return setting;
        }

        public static List<QcRuleResult> GetQcResults(Experiment exper, QcSetting setting = null)
        {
            // When no setting is passed, the one resolved, and stored, by GetQcSetting is used.
            if (setting == null)
                setting = GetQcSetting(exper);

            return new QcAlg().Execute(exper, setting);
        }

        public static List<QcRuleResult> GetQcRuleResults(Experiment exper, QcSetting setting, QcRule rule)
        {
            return new QcAlg().ExecuteRule(exper, setting, rule);
        }
    }
}
