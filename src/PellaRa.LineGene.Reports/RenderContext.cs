using System;
using System.Drawing;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// What a report render draws on and the caller's hooks into the drawing.
    /// </summary>
    public class RenderContext
    {
        /// <summary>
        /// The surface being drawn on.
        /// </summary>
        public Graphics Graphics { get; internal set; }

        /// <summary>
        /// Called for each element before it is drawn, with its drawn size, to fill it with data.
        /// </summary>
        public Action<ReportElement, Size> PrepareRender { get; set; }

        /// <summary>
        /// Gives the offset added to an element's location, from its type and location.
        /// </summary>
        public Func<Type, Point, Point> OffsetProvider { get; set; }

        /// <summary>
        /// Draws a curve area in its bounds; when not set, a DefaultCoordinateCurveRender does.
        /// </summary>
        public Action<RenderContext, ICoordinateCurveElem, Rectangle> CoordinateCurveRender { get; set; }

        /// <summary>
        /// Scales a template length to a drawn length; when not set, lengths are kept.
        /// </summary>
        public Func<int, int> ZoomScale { get; set; }

        public int Zoom(int value)
        {
            return ZoomScale == null ? value : ZoomScale(value);
        }
    }
}
