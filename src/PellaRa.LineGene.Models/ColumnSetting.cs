/*
 * Keeps a list of column definitions and, for each category key, an ordered array of column names.
 * GetColumns matches each name of a category to the first definition with that name and drops
 * names that have none, so the result follows the category's order. Names are copied both when
 * they are stored and when they are read, so callers can never change the stored arrays.
 * Serialization writes the definitions, the category keys, and one "Names" + i entry per key in
 * the same order. Reading keeps the arrays in non-serialized fields until OnDeserialization moves
 * them into the list and dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PellaRa.LineGene.Models
{
    /// <summary>
    /// The column definitions and, per category, the ordered names of the columns in it: the
    /// sample table (ColumnHelper.Categoies.Sample), the query export (Categoies.Query) and the
    /// report tables and report settings of absolute, SNP and HRM reports. A name without a
    /// definition is skipped.
    /// </summary>
    [Serializable]
    public class ColumnSetting : ISerializable, IDeserializationCallback
    {
        private const int schema = 1;

        /// <summary>
        /// Category keys of the report tables and report settings; ColumnHelper sets them through
        /// SetNames.
        /// </summary>
        internal const string AbsoluteReport = "AbsoluteReport";
        internal const string AbsoluteReportSetting = "AbsoluteReportSetting";
        internal const string SnpReport = "SnpReport";
        internal const string SnpReportSetting = "SnpReportSetting";
        internal const string HRMReport = "HRMReport";

        /// <summary>
        /// Field initializers also run in the deserialization constructor, so both collections
        /// exist before OnDeserialization fills them.
        /// </summary>
        private List<ColumnDef> _columns = new List<ColumnDef>();

        private Dictionary<string, string[]> _columnNames = new Dictionary<string, string[]>();

        public ColumnSetting()
        {
        }

        public IList<ColumnDef> Columns
        {
            get { return _columns; }
        }

        public IEnumerable<ColumnDef> GetColumns(string category)
        {
            // Example: names [SampleId, Unknown, Color] with only SampleId and Color defined give
            // [SampleId, Color]. A missing category gives an empty array.
            return GetNames(category)
                .Select(name => _columns.FirstOrDefault(x => x.Name == name))
                .Where(x => x != null)
                .ToArray();
        }

        public IEnumerable<ColumnDef> GetSampleColumns()
        {
            return GetColumns(ColumnHelper.Categoies.Sample);
        }

        public IEnumerable<ColumnDef> GetQueryColumns()
        {
            return GetColumns(ColumnHelper.Categoies.Query);
        }

        public IEnumerable<ColumnDef> GetAbsoluteReportColumns()
        {
            return GetColumns(AbsoluteReport);
        }

        public IEnumerable<ColumnDef> GetAbsoluteReportSettingColumns()
        {
            return GetColumns(AbsoluteReportSetting);
        }

        public IEnumerable<ColumnDef> GetSnpReportColumns()
        {
            return GetColumns(SnpReport);
        }

        public IEnumerable<ColumnDef> GetSnpReportSettingColumns()
        {
            return GetColumns(SnpReportSetting);
        }

        public IEnumerable<ColumnDef> GetHRMReportColumns()
        {
            return GetColumns(HRMReport);
        }

        public IList<string> SampleColumnNames()
        {
            return GetNames(ColumnHelper.Categoies.Sample).ToList();
        }

        /// <summary>
        /// The columns of any report table.
        /// </summary>
        public IList<string> ReportColumnNames()
        {
            // With the default setting, the absolute list's 11 names come first and the SNP list
            // adds only Genotype, giving 12. Distinct keeps the first position of each name.
            return GetNames(AbsoluteReport).Concat(GetNames(SnpReport)).Concat(GetNames(HRMReport)).Distinct().ToList();
        }

        /// <summary>
        /// The columns of any report setting.
        /// </summary>
        public IList<string> ReportSettingColumnNames()
        {
            return GetNames(AbsoluteReportSetting).Concat(GetNames(SnpReportSetting)).Distinct().ToList();
        }

        internal string[] GetNames(string category)
        {
            string[] names;
            // The stored array is cloned, so a caller that edits the result leaves the setting
            // unchanged.
            return _columnNames.TryGetValue(category, out names) ? (string[])names.Clone() : new string[0];
        }

        internal void SetNames(string category, IEnumerable<string> names)
        {
            // ToArray copies the names, so later changes to the source sequence do not reach the
            // setting. Setting a category again replaces its list.
            _columnNames[category] = names.ToArray();
        }

        #region Serialize
        [NonSerialized]
        private ColumnDef[] _loadedColumns;

        [NonSerialized]
        private string[] _loadedCategories;

        [NonSerialized]
        private string[][] _loadedNames;

        /// <summary>
        /// The arrays are put in place once the whole graph is read.
        /// </summary>
        protected ColumnSetting(SerializationInfo info, StreamingContext context)
        {
            // The ColumnDef objects in this array may not yet be complete while this constructor
            // runs, so copying them in waits for the callback.
            _loadedColumns = (ColumnDef[])info.GetValue("Columns", typeof(ColumnDef[]));
            _loadedCategories = (string[])info.GetValue("Categories", typeof(string[]));
            _loadedNames = new string[_loadedCategories.Length][];
            for (int i = 0; i < _loadedNames.Length; i++)
            {
                // The Names entries are read by the same index as the category they belong to in
                // Categories.
                _loadedNames[i] = (string[])info.GetValue("Names" + i, typeof(string[]));
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("schema", schema);
            info.AddValue("Columns", _columns.ToArray());
            // The keys are taken once, so each "Names" + i entry matches the category at index i.
            var categories = _columnNames.Keys.ToArray();
            info.AddValue("Categories", categories);
            for (int i = 0; i < categories.Length; i++)
            {
                info.AddValue("Names" + i, _columnNames[categories[i]]);
            }
        }

        void IDeserializationCallback.OnDeserialization(object sender)
        {
            // After the first call the loaded fields are null, so any later call changes nothing.
            if (_loadedColumns != null)
            {
                _columns.AddRange(_loadedColumns);
                for (int i = 0; i < _loadedCategories.Length; i++)
                {
                    _columnNames[_loadedCategories[i]] = _loadedNames[i];
                }
                _loadedColumns = null;
                _loadedCategories = null;
                _loadedNames = null;
            }
        }
        #endregion
    }
}
