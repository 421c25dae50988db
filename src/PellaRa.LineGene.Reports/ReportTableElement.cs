using System.Collections.Generic;
using System.Data;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// A result table: a header row and one row per data row, bound by tag to its data.
    /// </summary>
    public class ReportTableElement : ReportElement
    {
        public ReportTableElement()
        {
            Columns = new List<ReportTableColumn>();
        }

        /// <summary>
        /// Names the data the table shows.
        /// </summary>
        public string Tag { get; set; }

        public IList<ReportTableColumn> Columns { get; private set; }

        /// <summary>
        /// Row height; 0 takes it from the font.
        /// </summary>
        public int RowHeight { get; set; }

        /// <summary>
        /// Rows to show, with a column per data field; set before drawing.
        /// </summary>
        public DataTable Data { get; set; }
    }

    /// <summary>
    /// A table column: the data field it shows, its header and width (0 shares the rest).
    /// </summary>
    public class ReportTableColumn
    {
        public string DataField { get; set; }

        public string Header { get; set; }

        public int Width { get; set; }
    }
}
