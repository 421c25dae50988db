/*
 * Draws the SNP typing plot. The base renderer draws the axes and points first. Each point then
 * gets a circle coloured by genotype, and the current sample's point also gets a black square. A
 * legend row is drawn last, over the plot area.
 */
using System.Drawing;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;

namespace PellaRa.LineGene.Services.Reports
{
    /// <summary>
    /// SNP检测曲线渲染
    /// </summary>
    internal class SnpCoordinateCurveRender : DefaultCoordinateCurveRender
    {
        public SnpCoordinateCurveRender(RenderContext renderContext) : base(renderContext, false)
        {
        }

        /// <summary>
        /// Only the first point of each line is marked, because each typing line carries a single
        /// point.
        /// </summary>
        protected override void RenderMarker(LineCurveData line)
        {
            Graphics g = RenderContext.Graphics;
            Point point = new Point(TransformX(line.Points.First().X), TransformY(line.Points.First().Y));
            // A SnpWdResult Tag marks the current sample's point; any other Tag is unboxed as a
            // bare SnpGenotype reference point.
            var snpWdResult = line.Tag as SnpWdResult;
            SnpGenotype genotype = SnpGenotype.ND;
            if (snpWdResult != null)
            {
                genotype = snpWdResult.Genotype;
            }
            else
            {
                genotype = (SnpGenotype)line.Tag;
            }

            using (Pen p = new Pen(ColorTables.Genotype.GetColor(genotype), 1))
            {
                // An 8-pixel circle centred on the point; the -4 offset is half its size.
                g.DrawEllipse(p, new Rectangle(point.X - 4, point.Y - 4, 8, 8));
            }
            if (snpWdResult != null)
            {
                // The current sample also gets a 4-pixel filled square centred inside its circle.
                g.FillRectangle(Brushes.Black, new Rectangle(point.X - 2, point.Y - 2, 4, 4));
            }
        }

        public override void Render(ICoordinateCurveElem elem, Rectangle bounds)
        {
            // The legend is drawn after the base render so it sits on top of the curves.
            base.Render(elem, bounds);
            this.RenderSnpLegend();
        }

        protected void RenderSnpLegend()
        {
            if (elem.Lines == null)
            {
                return;
            }

            Graphics g = RenderContext.Graphics;
            // Height of one text line, measured on a sample that has both an ascender and a
            // descender.
            int lineHeight = g.MeasureString("gf", elem.LegendFont).ToSize().Height;

            // The legend starts 10 pixels inside the top-left of the axis area and runs to the
            // right in one row.
            int dx = axisBounds.Left + 10;
            int dy = axisBounds.Top + 10;

            string[] legendKeys = new string[] { "Homozygote1", "Homozygote2", "Heterozygote", "CurrentSample" };
            foreach (string legendKey in legendKeys)
            {
                Color color = Color.Transparent;
                string text = I18nHelper.GetMessage("Report.Snp." + legendKey);
                switch (legendKey)
                {
                    case "Homozygote1":
                        color = ColorTables.Genotype.GetColor(SnpGenotype.First);
                        break;
                    case "Homozygote2":
                        color = ColorTables.Genotype.GetColor(SnpGenotype.Second);
                        break;
                    case "Heterozygote":
                        color = ColorTables.Genotype.GetColor(SnpGenotype.Both);
                        break;
                    case "CurrentSample":
                        color = Color.Black;
                        // A 6-pixel square, vertically centred on the text line; with lineHeight
                        // 16 its top sits 5 pixels below dy.
                        g.FillRectangle(Brushes.Black, new Rectangle(dx, dy + (lineHeight - 6) / 2, 6, 6));
                        dx += 6;
                        break;
                }

                // The other entries get an 8-pixel circle like the plot markers, and the text
                // starts right after it.
                if (legendKey.Equals("CurrentSample") == false)
                {
                    using (Pen p = new Pen(color, 1))
                    {
                        g.DrawEllipse(p, new Rectangle(dx, dy + (lineHeight - 8) / 2, 8, 8));
                    }
                    dx += 8;
                }
                using (Brush b = new SolidBrush(color))
                {
                    g.DrawString(text, elem.LegendFont, b, dx, dy);
                }
                // Each entry advances by its text width plus a 10-pixel gap.
                dx += g.MeasureString(text, elem.LegendFont).ToSize().Width + 10;
            }
        }
    }
}
