/*
 * Decides which export items to offer for an experiment, with one method for each export: Excel, a
 * separate Excel set for NPOI, an older Excel export and text. Each method starts from None and
 * ORs in flags based on whether the experiment has quantitative results or melt results and on its
 * experiment type. Nothing is read from files and the experiment is not changed. GetAllExportItems
 * lists every flag those methods can set.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Commons.Log;
using System.Windows.Forms;
using PellaRa.LineGene.Reports;

namespace PellaRa.LineGene.Services
{
    public static class ExperExportHelper
    {
        #region Export Excel
        /// <summary>
        /// The four descriptive items (detector, sample, plate and run program) are always
        /// included, so this result is never None.
        /// </summary>
        public static ExperExportItems GetAvailableExportExcelItems(Experiment exper)
        {
            ExperExportItems exportItems = ExperExportItems.None;

            //Both for quant and melt
            exportItems |= ExperExportItems.Detector;
            exportItems |= ExperExportItems.Sample;
            exportItems |= ExperExportItems.Plate;
            exportItems |= ExperExportItems.RunProgram;

            //Raw data
            if (exper.HasQuanResult())
            {
                // The raw and amplification data flags are added only when quantitative results
                // exist.
                exportItems |= ExperExportItems.QuanRawData;
                exportItems |= ExperExportItems.QuanAmpData;
            }

            if (exper.HasMeltResult())
            {
                exportItems |= ExperExportItems.MeltRawData;
            }

            //Results
            if (exper.HasQuanResult())
            {
                exportItems |= ExperExportItems.QuanResult;
                // The SNP and Relative extras are checked only inside the quantitative-result
                // branch, so a Relative experiment without quantitative results gets no
                // RelativeResult.
                if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
                {
                    exportItems |= ExperExportItems.SnpResult;
                }
                if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
                {
                    exportItems |= ExperExportItems.RelativeResult;
                }
            }
            // Melt results are split by type. A non-HRM experiment gets the melt result and melt
            // detail tables, and an HRM experiment gets the raw, aligned and difference items
            // instead. MeltRawData is added in both cases.
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.MeltResult;
            }
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.MeltDetailResult;
            }
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.HRMRaw;
                exportItems |= ExperExportItems.HRMAligned;
                exportItems |= ExperExportItems.HRMDifference;
            }
            // An SNP experiment with quantitative results and no melt results returns Detector,
            // Sample, Plate, RunProgram, QuanRawData, QuanAmpData, QuanResult and SnpResult.
            return exportItems;
        }

        /// <summary>
        /// The NPOI set uses its own group of result items and none of the descriptive or raw-data
        /// items.
        /// </summary>
        public static ExperExportItems GetNPOIAvailableExportExcelItems(Experiment exper)
        {
            ExperExportItems exportItems = ExperExportItems.None;

            // EndPointResults is offered even when the experiment has neither kind of result.
            exportItems |= ExperExportItems.EndPointResults;
            if (exper.HasQuanResult())
            {
                exportItems |= ExperExportItems.QuanAmpResults;
                exportItems |= ExperExportItems.QuanCtResults;
                exportItems |= ExperExportItems.QuantPlateResults;
                exportItems |= ExperExportItems.QuanSummary;

                // SNP adds the allelic discrimination item and Relative adds the gene expression
                // item, again only when quantitative results exist.
                if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
                {
                    exportItems |= ExperExportItems.AllelicDisResults;
                }
                if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
                {
                    exportItems |= ExperExportItems.GeneExpressionResults;
                }
            }
            // Unlike the other Excel sets, the five melt items here are added whether or not the
            // experiment is HRM.
            if (exper.HasMeltResult())
            {
                exportItems |= ExperExportItems.MeltAmpResults;
                exportItems |= ExperExportItems.MeltDerResults;
                exportItems |= ExperExportItems.MeltPeakResults;
                exportItems |= ExperExportItems.MeltPlateResults;
                exportItems |= ExperExportItems.MeltSummary;
            }
            return exportItems;
        }

        /// <summary>
        /// Follows the same rules as GetAvailableExportExcelItems, except that QuanAmpData is never
        /// added.
        /// </summary>
        public static ExperExportItems GetAvailableExportOldExcelItems(Experiment exper)
        {
            ExperExportItems exportItems = ExperExportItems.None;

            //Both for quant and melt
            exportItems |= ExperExportItems.Detector;
            exportItems |= ExperExportItems.Sample;
            exportItems |= ExperExportItems.Plate;
            exportItems |= ExperExportItems.RunProgram;

            //Raw data
            if (exper.HasQuanResult())
            {
                // Only the raw quantitative data is added here, with no amplification data.
                exportItems |= ExperExportItems.QuanRawData;
            }

            if (exper.HasMeltResult())
            {
                exportItems |= ExperExportItems.MeltRawData;
            }

            //Results
            if (exper.HasQuanResult())
            {
                exportItems |= ExperExportItems.QuanResult;
                if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
                {
                    exportItems |= ExperExportItems.SnpResult;
                }
                if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
                {
                    exportItems |= ExperExportItems.RelativeResult;
                }
            }
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.MeltResult;
            }
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.MeltDetailResult;
            }
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.HRMRaw;
                exportItems |= ExperExportItems.HRMAligned;
                exportItems |= ExperExportItems.HRMDifference;
            }
            return exportItems;
        }
        #endregion

        #region Export Text
        /// <summary>
        /// Text export leaves out the four descriptive items and MeltDetailResult but keeps
        /// QuanAmpData. With neither kind of result it returns None.
        /// </summary>
        public static ExperExportItems GetAvailableExportTextItems(Experiment exper)
        {
            ExperExportItems exportItems = ExperExportItems.None;

            //Raw data
            if (exper.HasQuanResult())
            {
                exportItems |= ExperExportItems.QuanRawData;
                exportItems |= ExperExportItems.QuanAmpData;
            }

            if (exper.HasMeltResult())
            {
                exportItems |= ExperExportItems.MeltRawData;
            }

            //Results
            if (exper.HasQuanResult())
            {
                exportItems |= ExperExportItems.QuanResult;

                if (exper.Experiment_Property.ExperimentType == ExperimentType.SNP)
                {
                    exportItems |= ExperExportItems.SnpResult;
                }
                if (exper.Experiment_Property.ExperimentType == ExperimentType.Relative)
                {
                    exportItems |= ExperExportItems.RelativeResult;
                }
            }
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType != ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.MeltResult;
            }
            // For HRM experiments the three HRM items take the place of MeltResult, as in the
            // Excel sets.
            if (exper.HasMeltResult() && exper.Experiment_Property.ExperimentType == ExperimentType.HRM)
            {
                exportItems |= ExperExportItems.HRMRaw;
                exportItems |= ExperExportItems.HRMAligned;
                exportItems |= ExperExportItems.HRMDifference;
            }
            return exportItems;
        }
        #endregion

        /// <summary>
        /// Holds every flag the four methods above can set, 27 in all, and not None; a new array is
        /// built on each call.
        /// </summary>
        public static ExperExportItems[] GetAllExportItems()
        {
            return new ExperExportItems[] {
                    ExperExportItems.Detector,
                    ExperExportItems.Sample,
                    ExperExportItems.Plate,
                    ExperExportItems.RunProgram,
                    ExperExportItems.QuanRawData,
                    ExperExportItems.MeltRawData,
                    ExperExportItems.QuanResult,
                    ExperExportItems.SnpResult,
                    ExperExportItems.RelativeResult,
                    ExperExportItems.MeltResult,
                    ExperExportItems.MeltDetailResult,
                    ExperExportItems.HRMRaw,
                    ExperExportItems.HRMAligned,
                    ExperExportItems.HRMDifference,
                    ExperExportItems.AllelicDisResults,
                    ExperExportItems.EndPointResults,
                    ExperExportItems.GeneExpressionResults,
                    ExperExportItems.MeltAmpResults,
                    ExperExportItems.MeltDerResults,
                    ExperExportItems.MeltPeakResults,
                    ExperExportItems.MeltPlateResults,
                    ExperExportItems.MeltSummary,
                    ExperExportItems.QuanAmpResults,
                    ExperExportItems.QuanCtResults,
                    ExperExportItems.QuantPlateResults,
                    ExperExportItems.QuanSummary,
                    ExperExportItems.QuanAmpData,
                 };
        
        }
    }
}
