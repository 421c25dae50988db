using System.Drawing;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// A positioned element of a report template. Lengths are in hundredths of an inch.
    /// </summary>
    public abstract class ReportElement
    {
        protected ReportElement()
        {
            Font = new Font("Arial", 9f);
            ForeColor = Color.Black;
        }

        /// <summary>
        /// Place and size on the sheet.
        /// </summary>
        public Rectangle Bounds { get; set; }

        public Font Font { get; set; }

        public Color ForeColor { get; set; }
    }
}
