/*
 * Works out, for each sample in an experiment's custom report, the result of every kit that the
 * sample's assays satisfy, and caches the outcome in the experiment's TempCaches.
 * CalculateSampleKitResults must run first. GetCachedSampleKitResults then looks the sample up by
 * id and throws KeyNotFoundException when nothing was stored for it. Each calculation replaces a
 * sample's earlier list.
 */
using PellaRa.LineGene.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Services.CustomReport201604
{
    public static class Custom1ReportKitResultHelper
    {
        private static readonly string CK_Custom1ReportCrResult = "Custom1ReportCrResult";

        public static void CalculateSampleKitResults(Experiment exper)
        {
            var reportConfig = Custom1ReportHelper.GetCustom1ReportConfig(exper);

            foreach (var sample in exper.Report.Custom1Items)
            {
                var kitResults = new List<CrSampleKitResult>();
                var matchKits = reportConfig.FindKitsByAqAssays(sample.AqAssays);

                foreach (var kit in matchKits)
                {
                    // The condition has one character per detector dye, in detector order and then
                    // dye order: '1' for positive, '0' for negative, 'x' for any other conclusion,
                    // and '?' when no assay has that title. Example: an SNP detector with FAM
                    // positive and VIC negative gives "10".
                    var cond = new List<char>();
                    var aqAssayTitles = kit.Detectors.SelectMany(x => x.Dyes.Select(dye => Custom1ReportHelper.EncodeAqAssayTitle(x.Name, dye))).ToArray();

                    for (int i = 0; i < aqAssayTitles.Length; i++)
                    {
                        var aqAssayTitle = aqAssayTitles[i];
                        var aqAssay = sample.AqAssays.FirstOrDefault(y => y.Title == aqAssayTitle);

                        if (aqAssay != null)
                        {
                            if (aqAssay.Conclusion == AqResultConclusion.Positive)
                            {
                                cond.Add('1');
                            }
                            else if (aqAssay.Conclusion == AqResultConclusion.Negative)
                            {
                                cond.Add('0');
                            }
                            else
                            {
                                cond.Add('x');
                            }
                        }
                        else
                        {
                            cond.Add('?');
                        }
                    }

                    // The first rule in list order whose Cond has the same length and agrees at
                    // every position wins. A '?' in the rule matches any character, so rule "1?"
                    // accepts "10" and "11" but not "1" or "01".
                    var result = kit.Results.FirstOrDefault(x =>
                    {
                        var ruleChars = x.Cond.ToArray();
                        if (ruleChars.Length != cond.Count)
                        {
                            return false;
                        }

                        for (int i = 0; i < ruleChars.Length; i++)
                        {
                            if (ruleChars[i] != '?' && ruleChars[i] != cond[i])
                            {
                                return false;
                            }
                        }
                        return true;
                    });
                    if (result != null)
                    {
                        kitResults.Add(new CrSampleKitResult
                        {
                            SampleId = sample.SampleId,
                            KitName = kit.Name,
                            Result = result,
                        });
                    }
                    else
                    {
                        // When no rule fits, the kit still gets an entry whose result holds only
                        // the computed condition. Its gene type, medication and metabolism
                        // velocity are left null.
                        kitResults.Add(new CrSampleKitResult
                        {
                            SampleId = sample.SampleId,
                            KitName = kit.Name,
                            Result = new CrResult
                            {
                                Cond = new string(cond.ToArray()),
                            },
                        });
                    }
                    
                }

                SaveSampleKitResults(exper, sample, kitResults);
            }
        }

        private static void SaveSampleKitResults(Experiment exper, ExperReportItem sample, IEnumerable<CrSampleKitResult> kitResults)
        {
            var cache = GetOrCreatedKitResultCache(exper);
            cache[sample.SampleId] = kitResults;
        }

        public static IEnumerable<CrSampleKitResult> GetCachedSampleKitResults(Experiment exper, string sampleId)
        {
            var cache = GetOrCreatedKitResultCache(exper);
            return cache[sampleId];
        }

        /// <summary>
        /// The dictionary is created on first use and kept under CK_Custom1ReportCrResult, so every
        /// call on the same experiment shares it.
        /// </summary>
        private static Dictionary<string, IEnumerable<CrSampleKitResult>> GetOrCreatedKitResultCache(Experiment exper)
        {
            if (!exper.TempCaches.ContainsKey(CK_Custom1ReportCrResult))
            {
                exper.TempCaches[CK_Custom1ReportCrResult] = new Dictionary<string, IEnumerable<CrSampleKitResult>>();
            }
            return (Dictionary<string, IEnumerable<CrSampleKitResult>>)exper.TempCaches[CK_Custom1ReportCrResult];
        }
    }
}
