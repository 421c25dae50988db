/*
 * Turns experiments into rows of column name/value strings, one per sample and assay pairing, and
 * stores them through a DataAccessor as SampleDataColumn records. Execute works on the experiment
 * given to the first constructor: it asks OverwriteConfirm before replacing rows that share its
 * sample IDs, and inserts the new rows before deleting the old ones. BatchExecute works on the
 * list given to the second constructor and calls DeleteByAll before inserting. In both, each row
 * takes the next ID above GetMaxID, and all of that row's columns share it.
 */
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Services.Impl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Services.DataQuery
{
    public class ExperToDbExporter
    {
        private readonly Experiment exper;
        private readonly List<Experiment> expers;
        private readonly DataAccessor accessor;

        /// <summary>
        /// Called with a localized message; any answer but Yes stops Execute. Being a public field,
        /// it can be reassigned, for example to a delegate that answers without a dialog box.
        /// </summary>
        public Predicate<string> OverwriteConfirm = (msg) => MsgBoxHelper.MsgBox.ShowYesNo(msg) == MsgBoxResult.Yes;

        public ExperToDbExporter(Experiment exper, DataAccessor accessor)
        {
            this.exper = exper;
            this.accessor = accessor;
        }

        public ExperToDbExporter(List<Experiment> expers, DataAccessor accessor)
        {
            this.expers = expers;
            this.accessor = accessor;
        }

        public void BatchExecute()
        {
            var experDataDictionaryBatch = BatchPrepareExportData();
            var sampleIDs = experDataDictionaryBatch.Select(x => x[KnownColumns.SampleId]).Distinct().ToArray();

            // DeleteByAll runs before GetMaxID is read, so the new IDs start above whatever
            // maximum GetMaxID reports after that call.
            accessor.DeleteByAll();
            var maxId = accessor.GetMaxID();

            // Each dictionary becomes one row: maxId goes up once per row and is stamped on all of
            // that row's columns, so with a maximum of 7 and three rows the IDs are 8, 9 and 10.
            // The inner ToArray builds the columns while maxId still holds this row's ID; left
            // lazy, every column would read the last ID.
            var exportData = experDataDictionaryBatch.Select(x =>
            {
                maxId++;
                return x.Select(y =>
                {
                    var sdc = new SampleDataColumn { ID = maxId, ColumnName = y.Key };
                    // A 150-character value goes to ColumnValue2 and leaves ColumnValue null; a
                    // value of 100 characters or fewer stays in ColumnValue.
                    if ((y.Value != null) && (y.Value.Length > 100))
                        sdc.ColumnValue2 = y.Value;
                    else
                        sdc.ColumnValue = y.Value;
                    return sdc;
                }).ToArray();
            }).ToArray();

            accessor.Insert(exportData);
        }

        public void Execute()
        {
            var experDataDictionary = PrepareExportData();
            // Each row must hold a non-empty SampleId: empty values are never added to the
            // dictionaries, and the indexer throws KeyNotFoundException for a missing key.
            var sampleIDs = experDataDictionary.Select(x => x[KnownColumns.SampleId]).Distinct().ToArray();
            var existingIDs = accessor.GetIDsBySampleIds(sampleIDs);
            // If any stored row already has one of these sample IDs and the user declines, nothing
            // is written.
            if (existingIDs.Length != 0 && !ConfirmOverwriteSameSampleId())
                return;
            var maxId = accessor.GetMaxID();

            var exportData = experDataDictionary.Select(x =>
            {
                maxId++;
                return x.Select(y =>
                {
                    var sdc = new SampleDataColumn { ID = maxId, ColumnName = y.Key };
                    if ((y.Value != null) && (y.Value.Length > 100))
                        sdc.ColumnValue2 = y.Value;
                    else
                        sdc.ColumnValue = y.Value;
                    return sdc;
                }).ToArray();
            }).ToArray();

            // The new rows go in first, with IDs above the current maximum so they cannot collide
            // with existingIDs; if Insert throws, the old rows are still in place.
            accessor.Insert(exportData);

            if (existingIDs.Length != 0)
                accessor.DeleteByIDs(existingIDs);
        }

        private bool ConfirmOverwriteSameSampleId()
        {
            return OverwriteConfirm(I18nHelper.GetMessage("ConfirmOverwriteQueryDataWithSameSampleId"));
        }

        /// <summary>
        /// Builds one dictionary per experiment, sample and assay, keyed by query column name; the
        /// assays come from every well carrying the sample's ID, with duplicates removed. Empty
        /// values are left out, and date or time values are parsed with the current culture and
        /// rewritten as yyyy-MM-dd HH:mm:ss, throwing FormatException when parsing fails.
        /// </summary>
        private IEnumerable<Dictionary<String, String>> BatchPrepareExportData()
        {
            var result = new List<Dictionary<String, String>>();

            foreach (var individualExper in expers)
            {
                var queryColumns = individualExper.ColumnSetting.GetQueryColumns();
                EnsureIncludeFluorescenceColumn(ref queryColumns, individualExper);

                ISampleAssayValueProvider sav = new FilterSampleAssayValueProvider(individualExper);
                foreach (var sample in individualExper.Sample_Collection)
                {
                    var relatedWells = individualExper.Plate.Wells.Where(x => x.SampleId == sample.SampleId);
                    var relatedAssays = relatedWells.SelectMany(x => x.Tasks.SelectMany(y => y.Assays)).Distinct().ToArray();
                    foreach (var assay in relatedAssays)
                    {
                        // The same provider serves every pairing, so SetSampleAssay has to run
                        // before GetColumnValue each time.
                        sav.SetSampleAssay(sample, assay);
                        var data = new Dictionary<String, String>();
                        foreach (var qc in queryColumns)
                        {
                            var value = sav.GetColumnValue(qc);
                            if (!String.IsNullOrEmpty(value))
                            {
                                if (qc.IsDateOrTime())
                                {
                                    value = DateTime.Parse(value).ToString("yyyy-MM-dd HH:mm:ss");
                                }
                                // Two query columns with the same Name make Add throw
                                // ArgumentException.
                                data.Add(qc.Name, value);
                            }
                        }
                        result.Add(data);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same row shaping as BatchPrepareExportData, for the single experiment from the first
        /// constructor.
        /// </summary>
        private IEnumerable<Dictionary<String, String>> PrepareExportData()
        {
            var queryColumns = exper.ColumnSetting.GetQueryColumns();

            EnsureIncludeFluorescenceColumn(ref queryColumns, exper);

            var result = new List<Dictionary<String, String>>();

            ISampleAssayValueProvider sav = new FilterSampleAssayValueProvider(exper);
            foreach (var sample in exper.Sample_Collection)
            {
                var relatedAssays = exper.Plate.Wells.Where(x => x.SampleId == sample.SampleId).SelectMany(x => x.Tasks.SelectMany(y => y.Assays)).Distinct().ToArray();
                foreach (var assay in relatedAssays)
                {
                    sav.SetSampleAssay(sample, assay);
                    var data = new Dictionary<String, String>();
                    foreach (var qc in queryColumns)
                    {
                        var value = sav.GetColumnValue(qc);
                        if (!String.IsNullOrEmpty(value))
                        {
                            if (qc.IsDateOrTime())
                            {
                                value = DateTime.Parse(value).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            data.Add(qc.Name, value);
                        }
                    }
                    result.Add(data);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends the Fluorescence column definition when the settings define it but the query
        /// list lacks it. A new list replaces the reference, so the sequence from GetQueryColumns
        /// is not changed; when the settings have no such column, queryColumns stays as it was.
        /// </summary>
        private void EnsureIncludeFluorescenceColumn(ref IEnumerable<ColumnDef> queryColumns, Experiment exper)
        {
            if (!queryColumns.Any(x => x.Name == KnownColumns.Fluorescence))
            {
                var fsColDef = exper.ColumnSetting.Columns.FirstOrDefault(x => x.Name == KnownColumns.Fluorescence);
                if (fsColDef != null)
                {
                    var newQueryColumns = new List<ColumnDef>(queryColumns);
                    newQueryColumns.Add(fsColDef);
                    queryColumns = newQueryColumns;
                }
            }
        }
    }
}
