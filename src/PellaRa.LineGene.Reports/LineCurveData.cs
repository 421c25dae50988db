using System.Drawing;
using System.Drawing.Drawing2D;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// One line of a curve area: its points and how it is drawn. A line of one point is drawn as a
    /// marker.
    /// </summary>
    public class LineCurveData
    {
        public LineCurveData()
        {
            Points = new PointF[0];
            LineColor = Color.Black;
            LineStyle = DashStyle.Solid;
            LineWidth = 1;
        }

        public LineCurveData(PointF point) : this()
        {
            Points = new PointF[] { point };
        }

        public PointF[] Points { get; set; }

        public Color LineColor { get; set; }

        public DashStyle LineStyle { get; set; }

        public int LineWidth { get; set; }

        /// <summary>
        /// Text of the line in the legend; lines without one are left out of it.
        /// </summary>
        public string Legend { get; set; }

        /// <summary>
        /// Caller's data about the line.
        /// </summary>
        public object Tag { get; set; }
    }
}
