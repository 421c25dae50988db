/*
 * Draws a chart into a given rectangle in three stages. Render first fixes the data range and tick
 * steps, then measures the tick labels and titles to set axisBounds, the plot rectangle. The X and
 * Y ranges and axisBounds are kept in fields that TransformX and TransformY read, so the
 * transforms are only valid after Render has set them. Lines are clipped to the plot area, while
 * point markers are clipped to the whole bounds. The legend is drawn last, on top of the lines,
 * listing each distinct legend text once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// Draws a curve area: the axes with ticks, grid and titles from the scales, the lines, a marker
    /// for each one-point line and a legend of the lines that have one.
    /// </summary>
    public class DefaultCoordinateCurveRender
    {
        #region Members
        private const int TickLength = 5;

        private const int Gap = 4;

        /// <summary>
        /// Chooses the X origin: a melt plot starts at its scale minimum, and every other plot
        /// starts at zero.
        /// </summary>
        private readonly bool isMelt;

        /// <summary>
        /// The curve area being drawn.
        /// </summary>
        protected ICoordinateCurveElem elem;

        /// <summary>
        /// The plot area inside the axes.
        /// </summary>
        protected Rectangle axisBounds;

        /// <summary>
        /// The data range of the current Render call, which the transforms map onto axisBounds.
        /// </summary>
        private float xMin, xMax, yMin, yMax;
        #endregion

        /// <summary>
        /// isMelt: the X axis is a temperature axis and starts at its scale minimum; other plots
        /// (cycles, SNP signals) start at zero.
        /// </summary>
        public DefaultCoordinateCurveRender(RenderContext renderContext, bool isMelt)
        {
            RenderContext = renderContext;
            this.isMelt = isMelt;
        }

        public RenderContext RenderContext { get; private set; }

        /// <summary>
        /// Draws the area in the bounds.
        /// </summary>
        public virtual void Render(ICoordinateCurveElem elem, Rectangle bounds)
        {
            this.elem = elem;
            Graphics g = RenderContext.Graphics;

            xMin = isMelt ? elem.XAxis.Scale.Min : 0;
            // Forcing max to be at least min + 1 keeps the transforms from dividing by zero.
            // Example: a non-melt X scale with Max 0 gives the range 0..1.
            xMax = Math.Max(elem.XAxis.Scale.Max, xMin + 1);
            yMin = elem.YAxis.Scale.Min;
            yMax = Math.Max(elem.YAxis.Scale.Max, yMin + 1);
            float xStep = GetStep(elem.XAxis.Scale.Step, xMin, xMax);
            float yStep = GetStep(elem.YAxis.Scale.Step, yMin, yMax);

            // Room for the tick labels and titles: Y labels and title on the left, X below.
            int lineHeight = (int)Math.Ceiling(elem.Font.GetHeight(g));
            // Uses the widest of all Y tick labels, so no label spills past the left edge.
            int yLabelWidth = Ticks(yMin, yMax, yStep).Max(v => (int)Math.Ceiling(g.MeasureString(FormatTick(v), elem.Font).Width));
            // Only half of the last X label's width is reserved on the right, because labels are
            // centred on their ticks.
            int xLabelWidth = (int)Math.Ceiling(g.MeasureString(FormatTick(xMax), elem.Font).Width);
            int left = yLabelWidth + TickLength + Gap + (string.IsNullOrEmpty(elem.YAxis.Title) ? 0 : lineHeight + Gap);
            int bottom = lineHeight + TickLength + Gap + (string.IsNullOrEmpty(elem.XAxis.Title) ? 0 : lineHeight + Gap);
            // The half-line top inset keeps the topmost Y label, which is centred on its tick,
            // from being cut off.
            axisBounds = new Rectangle(bounds.Left + left, bounds.Top + lineHeight / 2,
                Math.Max(1, bounds.Width - left - xLabelWidth / 2), Math.Max(1, bounds.Height - bottom - lineHeight / 2));

            RenderAxes(xStep, yStep, lineHeight, bounds);

            GraphicsState state = g.Save();
            // Intersect keeps any clip that was already set while keeping lines inside the plot.
            g.SetClip(axisBounds, CombineMode.Intersect);
            // Null lines and lines without points are dropped here, so the drawing below does not
            // need to check for them.
            var lines = elem.Lines == null ? new LineCurveData[0] : elem.Lines.Where(x => x != null && x.Points != null).ToArray();
            // DrawLines needs at least two points; one-point lines get a marker instead.
            foreach (var line in lines.Where(x => x.Points.Length > 1))
            {
                using (var pen = new Pen(line.LineColor, line.LineWidth) { DashStyle = line.LineStyle })
                {
                    g.DrawLines(pen, line.Points.Select(p => new Point(TransformX(p.X), TransformY(p.Y))).ToArray());
                }
            }
            g.Restore(state);

            state = g.Save();
            g.SetClip(bounds, CombineMode.Intersect);
            // Clipping markers to the full bounds rather than the plot lets a dot that sits on an
            // axis edge show in full.
            foreach (var line in lines.Where(x => x.Points.Length > 0))
            {
                RenderMarker(line);
            }
            g.Restore(state);

            RenderLegend(lines);
        }

        /// <summary>
        /// Marks a one-point line with a dot in its colour.
        /// </summary>
        protected virtual void RenderMarker(LineCurveData line)
        {
            if (line.Points.Length != 1)
            {
                return;
            }
            int x = TransformX(line.Points[0].X);
            int y = TransformY(line.Points[0].Y);
            using (var brush = new SolidBrush(line.LineColor))
            {
                RenderContext.Graphics.FillEllipse(brush, x - 3, y - 3, 6, 6);
            }
        }

        #region Transform
        protected int TransformX(float x)
        {
            // Example: with axisBounds.Left 50, width 400 and X range 0..40, x = 10 maps to 50 +
            // 10 * 400 / 40 = 150.
            return axisBounds.Left + Clamp((x - xMin) * axisBounds.Width / (xMax - xMin));
        }

        protected int TransformY(float y)
        {
            // Measures from the bottom, because screen Y grows downward while data Y grows upward.
            return axisBounds.Bottom - Clamp((y - yMin) * axisBounds.Height / (yMax - yMin));
        }

        /// <summary>
        /// Keeps far-off values within what GDI+ can draw.
        /// </summary>
        private static int Clamp(float value)
        {
            if (float.IsNaN(value))
            {
                return 0;
            }
            // Example: a value of 3e9 becomes 100000, which keeps the cast to int and the GDI+
            // coordinates within range.
            return (int)Math.Round(Math.Max(-100000f, Math.Min(100000f, value)));
        }
        #endregion

        #region Axes and legend
        private void RenderAxes(float xStep, float yStep, int lineHeight, Rectangle bounds)
        {
            Graphics g = RenderContext.Graphics;
            using (var pen = new Pen(elem.ForeColor))
            using (var gridPen = new Pen(Color.LightGray) { DashStyle = DashStyle.Dot })
            using (var brush = new SolidBrush(elem.ForeColor))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near })
            using (var rightFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            {
                foreach (float v in Ticks(xMin, xMax, xStep))
                {
                    int x = TransformX(v);
                    g.DrawLine(gridPen, x, axisBounds.Top, x, axisBounds.Bottom);
                    g.DrawLine(pen, x, axisBounds.Bottom, x, axisBounds.Bottom + TickLength);
                    // Labels are centred horizontally on the tick and hang below it.
                    g.DrawString(FormatTick(v), elem.Font, brush, x, axisBounds.Bottom + TickLength + Gap / 2, format);
                }
                foreach (float v in Ticks(yMin, yMax, yStep))
                {
                    int y = TransformY(v);
                    g.DrawLine(gridPen, axisBounds.Left, y, axisBounds.Right, y);
                    g.DrawLine(pen, axisBounds.Left - TickLength, y, axisBounds.Left, y);
                    // Labels are right-aligned and vertically centred just left of their tick.
                    g.DrawString(FormatTick(v), elem.Font, brush, axisBounds.Left - TickLength - Gap / 2, y, rightFormat);
                }
                g.DrawRectangle(pen, axisBounds);

                if (!string.IsNullOrEmpty(elem.XAxis.Title))
                {
                    // The X title is centred under the plot, one text line above the bottom of the
                    // bounds.
                    g.DrawString(elem.XAxis.Title, elem.Font, brush, axisBounds.Left + axisBounds.Width / 2, bounds.Bottom - lineHeight, format);
                }
                if (!string.IsNullOrEmpty(elem.YAxis.Title))
                {
                    // The Y title reads bottom to top along the left edge.
                    GraphicsState state = g.Save();
                    // Moves the origin to the left edge at the plot's vertical middle and rotates
                    // -90°, so the centred text runs upward there.
                    g.TranslateTransform(bounds.Left, axisBounds.Top + axisBounds.Height / 2);
                    g.RotateTransform(-90);
                    g.DrawString(elem.YAxis.Title, elem.Font, brush, 0, 0, format);
                    g.Restore(state);
                }
            }
        }

        /// <summary>
        /// One row per distinct legend text, at the top right inside the plot.
        /// </summary>
        private void RenderLegend(IEnumerable<LineCurveData> lines)
        {
            // When several lines share a legend text, the first line's colour, width and dash
            // style represent all of them.
            var entries = lines.Where(x => !string.IsNullOrEmpty(x.Legend)).GroupBy(x => x.Legend).Select(x => x.First()).ToArray();
            if (entries.Length == 0)
            {
                return;
            }

            Graphics g = RenderContext.Graphics;
            Font font = elem.LegendFont ?? elem.Font;
            int lineHeight = (int)Math.Ceiling(font.GetHeight(g));
            const int sample = 24;
            int textWidth = entries.Max(x => (int)Math.Ceiling(g.MeasureString(x.Legend, font).Width));
            // Caps the rows at what fits in the plot. Example: plot height 100, Gap 4 and line
            // height 15 give (100 - 8) / 15 = 6 rows; entries beyond that are not drawn.
            int rows = Math.Min(entries.Length, Math.Max(1, (axisBounds.Height - 2 * Gap) / lineHeight));
            var box = new Rectangle(axisBounds.Right - Gap - (sample + 3 * Gap + textWidth), axisBounds.Top + Gap,
                sample + 3 * Gap + textWidth, rows * lineHeight + Gap);

            using (var pen = new Pen(elem.ForeColor))
            using (var brush = new SolidBrush(elem.ForeColor))
            {
                g.FillRectangle(Brushes.White, box);
                g.DrawRectangle(pen, box);
                for (int i = 0; i < rows; i++)
                {
                    // Row tops start half a gap below the box top; the sample line is drawn at
                    // each row's vertical middle.
                    int y = box.Top + Gap / 2 + i * lineHeight;
                    using (var linePen = new Pen(entries[i].LineColor, entries[i].LineWidth) { DashStyle = entries[i].LineStyle })
                    {
                        g.DrawLine(linePen, box.Left + Gap, y + lineHeight / 2, box.Left + Gap + sample, y + lineHeight / 2);
                    }
                    g.DrawString(entries[i].Legend, font, brush, box.Left + 2 * Gap + sample, y);
                }
            }
        }

        /// <summary>
        /// The scale's step, or about five ticks when it has none or more than fifty.
        /// </summary>
        private static float GetStep(int step, float min, float max)
        {
            // Example: range 0..45 with no step gives ceil(45 / 5) = 9; range 0..1000 with step 10
            // would need 100 ticks, so it becomes 200.
            if (step <= 0 || (max - min) / step > 50)
            {
                return Math.Max(1, (float)Math.Ceiling((max - min) / 5));
            }
            return step;
        }

        private static IEnumerable<float> Ticks(float min, float max, float step)
        {
            // The step/1000 tolerance keeps the last tick at max despite float rounding as the
            // steps add up; the caller's step is always at least 1.
            for (float v = min; v <= max + step / 1000; v += step)
            {
                yield return v;
            }
        }

        private static string FormatTick(float value)
        {
            // Uses at most two decimals and drops trailing zeros, so 2.50 prints as "2.5" with the
            // current culture's decimal separator.
            return value.ToString("0.##", CultureInfo.CurrentCulture);
        }
        #endregion
    }
}
