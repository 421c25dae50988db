using System.Collections.Generic;

namespace PellaRa.LineGene.Models.Extensions
{
    /// <summary>
    /// Reading and replacing the ordered column names of a category.
    /// </summary>
    public static class ColumnSettingExtensions
    {
        public static IEnumerable<string> GetColumnNames(this ColumnSetting setting, string category)
        {
            return setting.GetNames(category);
        }

        public static void SetColumnNames(this ColumnSetting setting, string category, string[] names)
        {
            setting.SetNames(category, names);
        }
    }
}
