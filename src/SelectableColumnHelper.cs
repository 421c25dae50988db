/*
 * Stores the user's selectable enum columns and their pick lists in a text file under the config
 * directory. Each line is "column name", tab, "localized name", comma, then the items separated by
 * tabs. Load parses the file and refreshes localized names from the global column definitions.
 * Save writes the same format back. GetAddableColumns offers enum columns that are not yet chosen.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Models.Extensions;

namespace PellaRa.LineGene.Services
{
    /// <summary>
    /// 可选列管理
    /// </summary>
    public static class SelectableColumnHelper
    {
        /// <summary>
        /// 获取保存文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetSaveFilePath()
        {
            return Path.Combine(AppHelper.Config.GetConfigDir(), "selectable_columns.txt");
        }

        // 方便单元测试
        private static IList<SelectableColumn> _Load()
        {
            var result = new List<SelectableColumn>();

            var filePath = GetSaveFilePath();

            if (!File.Exists(filePath))
                return result;

            foreach (var row in File.ReadAllLines(filePath))
            {
                // Empty lines give no parts and are skipped. Only the first two comma-separated
                // parts are read, so any later part is ignored.
                var items = row.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                if (items.Length >= 1)
                {
                    // The header must split into exactly two non-empty parts, a name and a
                    // localized name. Otherwise the whole line is dropped.
                    var column = items[0].Split(new[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

                    if (column.Length == 2)
                    {
                        var selectableColumn = new SelectableColumn(column[0], column[1]);

                        if (items.Length > 1)
                        {
                            // StringSplitOptions.None keeps empty items, so "a\t\tb" yields "a",
                            // "" and "b".
                            var selectItems = items[1].Split(new[] { '\t' }, System.StringSplitOptions.None);

                            foreach (var selectItem in selectItems)
                            {
                                selectableColumn.AddSelectItem(selectItem);
                            }
                        }

                        result.Add(selectableColumn);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 加载
        /// </summary>
        /// <returns></returns>
        public static IList<SelectableColumn> Load()
        {
            var columns = ColumnHelper.ColumnSetting.Columns;
			var result = _Load();
	        var error = new List<SelectableColumn>();

			foreach (var column in result)
			{
				// When the column is still defined globally, its current localized name replaces
				// the one read from the file. Otherwise the file's text is kept.
				var col = columns.FirstOrDefault(x => x.Name == column.ColumnName);
				if (col != null)
				{
					column.LocalizedName = col.GetLocalizedName();
				}
			}
	        foreach (var errorColumn in error)
	        {
				result.Remove(errorColumn);
	        }
	        return result;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="columns"></param>
        public static void Save(IEnumerable<SelectableColumn> columns)
        {
            var filePath = GetSaveFilePath();

            var sb = new StringBuilder();
            foreach (var column in columns)
            {
				// Follows the layout that _Load parses, so names and items containing a tab or
				// comma would read back split differently.
				sb.AppendFormat("{0}\t{1},{2}", column.ColumnName, column.LocalizedName.Trim(), string.Join("\t", column.SelectItems)).AppendLine();
            }

            // The whole file is rewritten with only the given columns.
            File.WriteAllText(filePath, sb.ToString());
        }

        /// <summary>
        /// 获取可添加的列
        /// </summary>
        /// <param name="selectedColumns"></param>
        /// <returns></returns>
        public static IEnumerable<ColumnDef> GetAddableColumns(IEnumerable<SelectableColumn> selectedColumns)
        {
            var columnSetting = ColumnHelper.ColumnSetting;
            var sampleColumns = columnSetting.SampleColumnNames();
            var reportColumns = columnSetting.ReportColumnNames();
			var reportSettingColumns = columnSetting.ReportSettingColumnNames();
            // Keeps enum columns that belong to the sample, report or report-setting lists and are
            // not already selected. A fixed set of known columns is then excluded.
            return (from ColumnDef x in columnSetting.Columns
                    where x.DataType == ColumnDataType.Enum &&
                    (sampleColumns.Contains(x.Name) || reportColumns.Contains(x.Name) || reportSettingColumns.Contains(x.Name)) &&
                          !selectedColumns.Any(y => y.ColumnName == x.Name)
                    where x.Name != KnownColumns.SampleId && x.Name != KnownColumns.Sex && x.Name != KnownColumns.HospitalName &&
                          x.Name != KnownColumns.ReportName && x.Name != KnownColumns.SampleName && x.Name != KnownColumns.TestItem && x.Name != KnownColumns.Assay && x.Name != KnownColumns.ConcentrationUnit && x.Name != KnownColumns.ConcentrationConclusion
                    select x).ToArray();
        }
    }
}
