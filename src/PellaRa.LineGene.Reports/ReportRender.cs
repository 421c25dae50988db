/*
 * Draws the elements of a report template onto a Graphics, in list order. For each element the
 * bounds are first scaled by Context.Zoom, then the element is handed to PrepareRender with the
 * scaled size, then shifted by OffsetProvider, and finally drawn by type. Context is the shared
 * state of every draw step, and Render stores the Graphics in it before any of them reads it.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// Draws a report document: each element is filled through Context.PrepareRender, moved by
    /// Context.OffsetProvider and drawn; curve areas are drawn by Context.CoordinateCurveRender.
    /// </summary>
    public class ReportRender
    {
        public ReportRender()
        {
            Context = new RenderContext();
        }

        public RenderContext Context { get; private set; }

        /// <summary>
        /// Draws one sheet of the document.
        /// </summary>
        public void Render(Graphics g, ReportDocument document)
        {
            Context.Graphics = g;
            foreach (ReportElement elem in document.Elements)
            {
                // Scaling comes first so that PrepareRender sees the drawn size. OffsetProvider is
                // then given the scaled location, not the template one.
                var bounds = new Rectangle(Context.Zoom(elem.Bounds.X), Context.Zoom(elem.Bounds.Y),
                    Context.Zoom(elem.Bounds.Width), Context.Zoom(elem.Bounds.Height));
                if (Context.PrepareRender != null)
                {
                    Context.PrepareRender(elem, bounds.Size);
                }
                if (Context.OffsetProvider != null)
                {
                    Point offset = Context.OffsetProvider(elem.GetType(), bounds.Location);
                    bounds.Offset(offset);
                }

                // ReportDataFieldElement derives from ReportLabelElement, so data fields take this
                // branch too. Elements of any other type are not drawn.
                if (elem is ReportLabelElement)
                {
                    RenderText((ReportLabelElement)elem, bounds);
                }
                else if (elem is ReportTableElement)
                {
                    RenderTable((ReportTableElement)elem, bounds);
                }
                else if (elem is ReportCurveElement)
                {
                    RenderCurve((ReportCurveElement)elem, bounds);
                }
            }
        }

        #region Elements
        private void RenderText(ReportLabelElement elem, Rectangle bounds)
        {
            Graphics g = Context.Graphics;
            using (var brush = new SolidBrush(elem.ForeColor))
            using (var format = new StringFormat { Alignment = elem.Alignment, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
            {
                // Null text is drawn as empty text. The text is centred vertically in its box and
                // overflow is cut with an ellipsis.
                g.DrawString(elem.Text ?? string.Empty, elem.Font, brush, bounds, format);
            }
            if (elem.Border)
            {
                using (var pen = new Pen(elem.ForeColor))
                {
                    g.DrawRectangle(pen, bounds);
                }
            }
        }

        /// <summary>
        /// Header row, then data rows while they fit in the bounds.
        /// </summary>
        private void RenderTable(ReportTableElement elem, Rectangle bounds)
        {
            Graphics g = Context.Graphics;
            if (elem.Columns.Count == 0)
            {
                return;
            }

            // When no row height is set, it is 1.5 font heights rounded up; a 14.2-pixel font
            // height gives 21.3, so 22.
            int rowHeight = elem.RowHeight > 0 ? Context.Zoom(elem.RowHeight) : (int)Math.Ceiling(elem.Font.GetHeight(g) * 1.5);
            int[] widths = GetColumnWidths(elem, bounds.Width);
            // As many data rows as fit below the header, capped at the rows available. Bounds 200
            // high with rows 24 high give 200 / 24 - 1 = 7 rows.
            int rowCount = elem.Data == null ? 0 : Math.Min(elem.Data.Rows.Count, Math.Max(0, bounds.Height / rowHeight - 1));
            // The header row plus the data rows; the grid lines below reach down to this height,
            // not to the bottom of the bounds.
            int height = rowHeight * (rowCount + 1);

            using (var pen = new Pen(elem.ForeColor))
            using (var brush = new SolidBrush(elem.ForeColor))
            using (var headerBrush = new SolidBrush(Color.FromArgb(230, 230, 230)))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
            {
                // The header shading spans the summed column widths, which can be narrower or
                // wider than the bounds.
                g.FillRectangle(headerBrush, bounds.Left, bounds.Top, widths.Sum(), rowHeight);
                for (int row = 0; row <= rowCount; row++)
                {
                    int x = bounds.Left;
                    int y = bounds.Top + row * rowHeight;
                    for (int col = 0; col < widths.Length; col++)
                    {
                        // Row 0 is the header, so grid row r shows data row r - 1.
                        string text = row == 0 ? elem.Columns[col].Header : GetCellText(elem, elem.Data.Rows[row - 1], col);
                        var cell = new Rectangle(x, y, widths[col], rowHeight);
                        // libgdiplus does not clip unwrapped text to its box, so the cell clips it.
                        GraphicsState state = g.Save();
                        g.SetClip(cell, CombineMode.Intersect);
                        g.DrawString(text ?? string.Empty, elem.Font, brush, cell, format);
                        g.Restore(state);
                        x += widths[col];
                    }
                    // The top line of each row, running to the right end of the last column.
                    g.DrawLine(pen, bounds.Left, y, x, y);
                }

                int lineX = bounds.Left;
                // One vertical line at the left edge, then one after each column.
                g.DrawLine(pen, lineX, bounds.Top, lineX, bounds.Top + height);
                foreach (int width in widths)
                {
                    lineX += width;
                    g.DrawLine(pen, lineX, bounds.Top, lineX, bounds.Top + height);
                }
                // The bottom line closes the grid under the last drawn row.
                g.DrawLine(pen, bounds.Left, bounds.Top + height, lineX, bounds.Top + height);
            }
        }

        private int[] GetColumnWidths(ReportTableElement elem, int totalWidth)
        {
            int[] widths = elem.Columns.Select(x => Context.Zoom(x.Width)).ToArray();
            // Columns with a scaled width of zero or less share whatever width the sized columns
            // leave.
            int free = widths.Count(x => x <= 0);
            if (free > 0)
            {
                // With a total of 1049 and widths 300 and 0, the second column gets 749. The
                // integer division drops any remainder, and the free columns get 0 when the sized
                // ones already fill the total.
                int rest = Math.Max(0, totalWidth - widths.Where(x => x > 0).Sum()) / free;
                widths = widths.Select(x => x > 0 ? x : rest).ToArray();
            }
            return widths;
        }

        private static string GetCellText(ReportTableElement elem, DataRow row, int col)
        {
            string field = elem.Columns[col].DataField;
            // A column with no field name, or whose field is not in the row's table, shows an
            // empty cell.
            if (string.IsNullOrEmpty(field) || !row.Table.Columns.Contains(field))
            {
                return string.Empty;
            }
            return Convert.ToString(row[field]);
        }

        private void RenderCurve(ReportCurveElement elem, Rectangle bounds)
        {
            // A renderer set by the caller receives the whole context; otherwise the default
            // renderer draws the curve.
            if (Context.CoordinateCurveRender != null)
            {
                Context.CoordinateCurveRender(Context, elem, bounds);
            }
            else
            {
                new DefaultCoordinateCurveRender(Context, false).Render(elem, bounds);
            }
        }
        #endregion
    }
}
