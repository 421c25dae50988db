using System.Drawing;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// A text box; a label shows its fixed text.
    /// </summary>
    public class ReportLabelElement : ReportElement
    {
        public string Text { get; set; }

        /// <summary>
        /// Horizontal alignment of the text in its box.
        /// </summary>
        public StringAlignment Alignment { get; set; }

        /// <summary>
        /// Whether a frame is drawn around the box.
        /// </summary>
        public bool Border { get; set; }
    }
}
