/*
 * Reads and writes the default negative judgement setting in the application's config file. When
 * that file is absent, GetDefaultSetting returns a setting built from fixed values, and this
 * setting is not saved.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public class NegativeJudgementHelper
    {
        public static NegativeJudgementSetting GetDefaultSetting()
        {
            var modelFile = AppHelper.ConfigFile.GetDefaultNegativeJudgementSettingFile();

            if (modelFile.Exists())
            {
                return modelFile.Load().Model;
            }

            return new NegativeJudgementSetting(1000, 30, NegativeJudgementTargets.All);
        }

        public static void SaveDefaultSetting(NegativeJudgementSetting setting)
        {
            var modelFile = AppHelper.ConfigFile.GetDefaultNegativeJudgementSettingFile();

            modelFile.Save(setting);
        }
    }
}
