using System.Collections.Generic;
using System.Drawing;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// A curve area bound by tag to its lines.
    /// </summary>
    public class ReportCurveElement : ReportElement, ICoordinateCurveElem
    {
        public ReportCurveElement()
        {
            XAxis = new ReportCurveAxis();
            YAxis = new ReportCurveAxis();
            LegendFont = Font;
        }

        /// <summary>
        /// Names the curves the area shows.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Lines to draw; set before drawing.
        /// </summary>
        public IEnumerable<LineCurveData> Lines { get; set; }

        public Font LegendFont { get; set; }

        public ReportCurveAxis XAxis { get; private set; }

        public ReportCurveAxis YAxis { get; private set; }
    }

    /// <summary>
    /// An axis: its title and scale.
    /// </summary>
    public class ReportCurveAxis
    {
        public ReportCurveAxis()
        {
            Scale = new ReportAxisScale();
        }

        public string Title { get; set; }

        public ReportAxisScale Scale { get; private set; }
    }

    /// <summary>
    /// The range of an axis and the distance between its ticks.
    /// </summary>
    public class ReportAxisScale
    {
        public int Min { get; set; }

        public int Max { get; set; }

        public int Step { get; set; }
    }
}
