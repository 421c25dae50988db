/*
 * Holds a column's name, its display name and a list of distinct choice values collected for it.
 */
using PellaRa.LineGene.Models;
using System.Collections.Generic;
using System.Linq;

namespace PellaRa.LineGene.Services
{
    public class SelectableColumn
    {
        public string ColumnName { get; private set; }

        public string LocalizedName { get; set; }

        public IList<string> SelectItems { get; set; }

        public void AddSelectItem(string selectItem)
        {
            // Skips values already present, using the list's default string comparison, so each
            // value appears only once.
            if (!this.SelectItems.Contains(selectItem))
            {
                this.SelectItems.Add(selectItem);
            }
        }

        public SelectableColumn(string columnName, string localizedName)
        {
            this.ColumnName = columnName;
            this.LocalizedName = localizedName;
            this.SelectItems = new List<string>();
        }

        /// <summary>
        /// Takes the name and the localized display name from the column definition and starts with
        /// an empty choice list.
        /// </summary>
        public SelectableColumn(ColumnDef column) : this(column.Name, column.GetLocalizedName())
        {
        }
    }
}
