// The .rpt report template format: plain XML, every length in hundredths of an inch (the unit of
// printing). Example:
//
//   <report paper="A4" width="1169" height="827">
//     <label x="0" y="20" width="1169" height="40" fontSize="16" bold="true" align="Center">Report</label>
//     <label x="60" y="80" width="140" height="24">Sample ID:</label>
//     <dataField x="200" y="80" width="300" height="24" field="SampleId" />
//     <table x="60" y="120" width="1049" height="200" tag="Result" fontSize="9" rowHeight="24">
//       <column field="Assay" header="Target" width="300" />
//       <column field="AqTestResult" header="Result" />
//     </table>
//     <curve x="60" y="340" width="1049" height="420" tag="Curve" fontSize="8" legendFontSize="8">
//       <xAxis title="Cycle" min="0" max="40" step="5" />
//       <yAxis title="Fluorescence" min="0" max="10000" step="2000" />
//     </curve>
//   </report>
//
// report: paper (a PaperNames member, A4 when missing; A4_2 and A4_3 are sheets of which two or
// three fit on one A4 page), width and height of the sheet.
// Every element: x, y, width, height; font (family, Arial when missing), fontSize (points, 9 when
// missing), bold, color (a colour name or #RRGGBB, black when missing).
// label: the fixed text; align (Near, Center, Far) and border (true draws a frame).
// dataField: as label, plus field, the name of the value it shows; its text shows until filled.
// table: tag (names its data), rowHeight (from the font when missing) and its columns: field,
// header (the field when missing), width (missing widths share what is left).
// curve: tag (names its lines), legendFontSize, and the xAxis and yAxis with title and the scale
// min, max, step.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// A report template (.rpt): the sheet size, the paper it is laid out for and its elements.
    /// </summary>
    public class ReportDocument
    {
        #region Members
        public ReportDocument()
        {
            PaperName = PaperNames.A4;
            Elements = new List<ReportElement>();
        }

        public PaperNames PaperName { get; set; }

        /// <summary>
        /// Size of one sheet, in hundredths of an inch.
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// The elements, drawn in this order.
        /// </summary>
        public IList<ReportElement> Elements { get; private set; }
        #endregion

        #region Load
        /// <summary>
        /// Reads a template file.
        /// </summary>
        public static ReportDocument Load(string path)
        {
            var xml = new XmlDocument { XmlResolver = null };
            xml.Load(path);

            XmlElement root = xml.DocumentElement;
            if (root == null || root.Name != "report")
            {
                throw new FormatException("Not a report template: " + path);
            }

            var doc = new ReportDocument();
            string paper = root.GetAttribute("paper");
            if (paper.Length > 0)
            {
                doc.PaperName = (PaperNames)Enum.Parse(typeof(PaperNames), paper, true);
            }
            doc.Size = new Size(GetInt(root, "width", 0), GetInt(root, "height", 0));

            foreach (XmlNode node in root.ChildNodes)
            {
                var e = node as XmlElement;
                if (e != null)
                {
                    doc.Elements.Add(ReadElement(e));
                }
            }
            return doc;
        }

        private static ReportElement ReadElement(XmlElement e)
        {
            ReportElement elem;
            switch (e.Name)
            {
                case "label":
                    elem = ReadLabel(e, new ReportLabelElement());
                    break;
                case "dataField":
                    var field = (ReportDataFieldElement)ReadLabel(e, new ReportDataFieldElement());
                    field.DataField = e.GetAttribute("field");
                    elem = field;
                    break;
                case "table":
                    elem = ReadTable(e);
                    break;
                case "curve":
                    elem = ReadCurve(e);
                    break;
                default:
                    throw new FormatException("Unknown report element: " + e.Name);
            }

            elem.Bounds = new Rectangle(GetInt(e, "x", 0), GetInt(e, "y", 0), GetInt(e, "width", 0), GetInt(e, "height", 0));
            elem.Font = GetFont(e, "fontSize");
            string color = e.GetAttribute("color");
            elem.ForeColor = color.Length > 0 ? ColorTranslator.FromHtml(color) : Color.Black;
            return elem;
        }

        private static ReportLabelElement ReadLabel(XmlElement e, ReportLabelElement label)
        {
            label.Text = e.InnerText;
            string align = e.GetAttribute("align");
            label.Alignment = align.Length > 0 ? (StringAlignment)Enum.Parse(typeof(StringAlignment), align, true) : StringAlignment.Near;
            label.Border = e.GetAttribute("border") == "true";
            return label;
        }

        private static ReportTableElement ReadTable(XmlElement e)
        {
            var table = new ReportTableElement
            {
                Tag = e.GetAttribute("tag"),
                RowHeight = GetInt(e, "rowHeight", 0)
            };
            foreach (XmlElement c in e.GetElementsByTagName("column"))
            {
                string header = c.GetAttribute("header");
                table.Columns.Add(new ReportTableColumn
                {
                    DataField = c.GetAttribute("field"),
                    Header = header.Length > 0 ? header : c.GetAttribute("field"),
                    Width = GetInt(c, "width", 0)
                });
            }
            return table;
        }

        private static ReportCurveElement ReadCurve(XmlElement e)
        {
            var curve = new ReportCurveElement
            {
                Tag = e.GetAttribute("tag"),
                LegendFont = GetFont(e, e.HasAttribute("legendFontSize") ? "legendFontSize" : "fontSize")
            };
            ReadAxis(e["xAxis"], curve.XAxis);
            ReadAxis(e["yAxis"], curve.YAxis);
            return curve;
        }

        private static void ReadAxis(XmlElement e, ReportCurveAxis axis)
        {
            if (e == null)
            {
                return;
            }
            axis.Title = e.GetAttribute("title");
            axis.Scale.Min = GetInt(e, "min", 0);
            axis.Scale.Max = GetInt(e, "max", 0);
            axis.Scale.Step = GetInt(e, "step", 0);
        }

        private static Font GetFont(XmlElement e, string sizeAttribute)
        {
            string family = e.GetAttribute("font");
            string size = e.GetAttribute(sizeAttribute);
            return new Font(family.Length > 0 ? family : "Arial",
                size.Length > 0 ? float.Parse(size, CultureInfo.InvariantCulture) : 9f,
                e.GetAttribute("bold") == "true" ? FontStyle.Bold : FontStyle.Regular);
        }

        private static int GetInt(XmlElement e, string name, int defaultValue)
        {
            string value = e.GetAttribute(name);
            return value.Length > 0 ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        }
        #endregion
    }
}
