using System;
using System.Drawing.Printing;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// Finds a paper size by name.
    /// </summary>
    public static class PaperSizeHelper
    {
        /// <summary>
        /// The printer's paper of that name (a template paper such as A4_2 means its A4); without a
        /// printer, or when the printer lacks it, the standard size of that name (A4 for an unknown name).
        /// </summary>
        public static PaperSize GetPaperSize(string paperName, PrintDocument document)
        {
            string name = string.IsNullOrEmpty(paperName) ? "A4" : paperName.Split('_')[0];
            if (document.PrinterSettings.IsValid)
            {
                foreach (PaperSize size in document.PrinterSettings.PaperSizes)
                {
                    if (string.Equals(size.PaperName, name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(size.Kind.ToString(), name, StringComparison.OrdinalIgnoreCase))
                    {
                        return size;
                    }
                }
            }
            return GetStandardPaperSize(name);
        }

        /// <summary>
        /// Standard sizes in hundredths of an inch.
        /// </summary>
        private static PaperSize GetStandardPaperSize(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "A3":
                    return CreatePaperSize("A3", PaperKind.A3, 1169, 1654);
                case "A5":
                    return CreatePaperSize("A5", PaperKind.A5, 583, 827);
                case "B5":
                    return CreatePaperSize("B5", PaperKind.B5, 717, 1012);
                case "LETTER":
                    return CreatePaperSize("Letter", PaperKind.Letter, 850, 1100);
                case "LEGAL":
                    return CreatePaperSize("Legal", PaperKind.Legal, 850, 1400);
                default:
                    return CreatePaperSize("A4", PaperKind.A4, 827, 1169);
            }
        }

        private static PaperSize CreatePaperSize(string name, PaperKind kind, int width, int height)
        {
            return new PaperSize(name, width, height) { RawKind = (int)kind };
        }
    }
}
