using System.Collections.Generic;
using System.Drawing;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// A plot of lines over an X and a Y axis.
    /// </summary>
    public interface ICoordinateCurveElem
    {
        IEnumerable<LineCurveData> Lines { get; }

        /// <summary>
        /// Font of the tick labels and axis titles.
        /// </summary>
        Font Font { get; }

        Font LegendFont { get; }

        Color ForeColor { get; }

        ReportCurveAxis XAxis { get; }

        ReportCurveAxis YAxis { get; }
    }
}
