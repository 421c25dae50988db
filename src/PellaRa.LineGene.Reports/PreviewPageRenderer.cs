using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// Prints a document into page images at 100 dpi (one pixel per hundredth of an inch), without
    /// a printer: it raises the document's BeginPrint, QueryPageSettings, PrintPage and EndPrint as
    /// PrintDocument.Print does. (Mono's own preview needs an installed printer.)
    /// </summary>
    internal static class PreviewPageRenderer
    {
        private const int MaxPageCount = 1000;

        public static IList<Bitmap> RenderPages(PrintDocument document)
        {
            var pages = new List<Bitmap>();
            var printArgs = new PrintEventArgs();
            Raise(document, "OnBeginPrint", printArgs);
            if (printArgs.Cancel)
            {
                return pages;
            }

            try
            {
                bool morePages = true;
                while (morePages && pages.Count < MaxPageCount)
                {
                    var settings = (PageSettings)document.DefaultPageSettings.Clone();
                    Raise(document, "OnQueryPageSettings", new QueryPageSettingsEventArgs(settings));

                    Size size;
                    Margins margins;
                    GetPageLayout(settings, out size, out margins);
                    SetPrintableArea(settings, size);
                    var page = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
                    page.SetResolution(100, 100);
                    pages.Add(page);
                    using (Graphics g = Graphics.FromImage(page))
                    {
                        g.Clear(Color.White);
                        g.PageUnit = GraphicsUnit.Pixel;
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.TextRenderingHint = TextRenderingHint.AntiAlias;

                        var marginBounds = new Rectangle(margins.Left, margins.Top,
                            size.Width - margins.Left - margins.Right, size.Height - margins.Top - margins.Bottom);
                        if (document.OriginAtMargins)
                        {
                            g.TranslateTransform(margins.Left, margins.Top);
                        }
                        var e = new PrintPageEventArgs(g, marginBounds, new Rectangle(Point.Empty, size), settings);
                        Raise(document, "OnPrintPage", e);
                        morePages = e.HasMorePages && !e.Cancel;
                    }
                }
            }
            catch
            {
                pages.ForEach(x => x.Dispose());
                throw;
            }
            finally
            {
                Raise(document, "OnEndPrint", printArgs);
            }
            return pages;
        }

        /// <summary>
        /// The page size, turned for landscape, and the margins.
        /// </summary>
        private static void GetPageLayout(PageSettings settings, out Size size, out Margins margins)
        {
            try
            {
                PaperSize paper = settings.PaperSize;
                size = settings.Landscape ? new Size(paper.Height, paper.Width) : new Size(paper.Width, paper.Height);
                margins = settings.Margins;
            }
            catch (InvalidPrinterException)
            {
                // Without a printer Mono gives neither the paper size nor the margins, only Bounds:
                // the turned page less the margins, placed at the left and top margin. The margins
                // are then the defaults, the same on opposite sides.
                Rectangle bounds = settings.Bounds;
                size = new Size(bounds.Width + 2 * bounds.X, bounds.Height + 2 * bounds.Y);
                margins = new Margins(bounds.X, bounds.X, bounds.Y, bounds.Y);
            }
        }

        /// <summary>
        /// Without a printer the printable area is empty (Mono keeps it in a private field); as on
        /// paper, the whole page is then printable.
        /// </summary>
        private static void SetPrintableArea(PageSettings settings, Size size)
        {
            FieldInfo field = typeof(PageSettings).GetField("printableArea", BindingFlags.Instance | BindingFlags.NonPublic);
            if (settings.PrintableArea.IsEmpty && field != null)
            {
                field.SetValue(settings, new RectangleF(0, 0, size.Width, size.Height));
            }
        }

        /// <summary>
        /// Calls the document's protected event method, so its handlers run as in printing.
        /// </summary>
        private static void Raise(PrintDocument document, string methodName, EventArgs e)
        {
            MethodInfo method = typeof(PrintDocument).GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                method.Invoke(document, new object[] { e });
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
