/*
 * Holds the assay column names, an empty list as initialized, and builds each column's header from
 * the localized message keyed "Assay." plus the column name.
 */
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Services
{
    public class AssayColumnHelper
    {
        private static string[] _assayColumnNames = new string[] { };
        
        public static string[] ColumnNames
        {
            // Returns the stored array itself, so any change to its elements is seen by every
            // later caller.
            get { return _assayColumnNames; }
        }

        public static string GetHeader(string columnName)
        {
            return I18nHelper.GetMessage("Assay." + columnName);
        }
    }
}
