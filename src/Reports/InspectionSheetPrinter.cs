/*
 * Prints inspection sheets for one experiment from a report template, choosing the print setting
 * and value provider by report type. GetPrintDocument builds a single PrintDocument on first call:
 * it picks the printer, the paper size and how many sheets fit on a page, and attaches the print
 * handlers. BeginPrint reads the sheet count and computes the page count. Each PrintPage sets the
 * provider's offsets, selects the next sheets and renders the template until all sheets are drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using PellaRa.LineGene.Models;
using PellaRa.LineGene.Reports;
using PellaRa.LineGene.Services.Impl;

namespace PellaRa.LineGene.Services.Reports
{
	internal class InspectionSheetPrinter
	{
		#region Members
		private readonly ReportDocument Template;

		private PrintDocument _printDocument;

		private InspectionSheetRender _render;
		public Experiment Exper { get; private set; }
		private IInspectionSheetValueProvider printValueProvider;
        public IInspectionSheetValueProvider GetValueProvider()
		{
			return printValueProvider;
		}

		private int _currentPage = 1;

		private int _pageCount = 2;

		private int _reportCountPerPage = 1;

		private int _reportCount;

		public readonly ReportType _reportType;
		#endregion

		/// <summary>
		/// Absolute and melt share a provider class but read different print settings; any type
		/// besides absolute, SNP, melt and Custom1 throws.
		/// </summary>
		public InspectionSheetPrinter(Experiment exper, ReportType reportType, ReportDocument template)
		{
			Exper = exper;
			Template = template;
			_reportType = reportType;

			if (reportType == ReportType.Absolute)
			{
				_printSetting = exper.Report.Setting;
				printValueProvider = new AbsoluteInspectionSheetValueProvider(exper, reportType, _printSetting.IsPrintOneAssayPerReport);
			}
			else if (reportType == ReportType.Snp)
			{
				_printSetting = exper.Report.Setting;
				printValueProvider = new SnpInspectionSheetValueProvider(exper);
			}
			else if (reportType == ReportType.Melt)
			{
				_printSetting = exper.Report.MeltSetting;
				printValueProvider = new AbsoluteInspectionSheetValueProvider(exper, reportType , _printSetting.IsPrintOneAssayPerReport);
			}
			else if (reportType == ReportType.Custom1)
			{
				_printSetting = exper.Report.Custom1Setting;
				printValueProvider = new Custom1InspectionSheetValueProvider(exper);
			}
			else
			{
				throw new NotImplementedException(reportType.ToString());
			}
		}

		private readonly ReportPrintSetting _printSetting;

		public PrintDocument GetPrintDocument()
		{
			if (_printDocument == null)
			{
				var printDocument = new PrintDocument();
				printDocument.DefaultPageSettings.Landscape = true;

				// A named printer is used only when the default printer is turned off and that
				// name is installed; otherwise the document keeps the system default.
				if (!_printSetting.IsDefaultPrinterUsed && PrinterSettings.InstalledPrinters.OfType<string>().Any(x => x == _printSetting.PrinterName))
				{
					printDocument.PrinterSettings.PrinterName = _printSetting.PrinterName;
				}

				PaperSize paperSize = null;
				// With A4 paper, the A4_2, A4_3 and A5 templates switch to portrait and set the
				// sheets per page. Other templates stay landscape with one sheet per page.
				if (_printSetting.PaperName == "A4")
				{
					if (Template.PaperName == PaperNames.A4_2)
					{
						_reportCountPerPage = 2;
						printDocument.DefaultPageSettings.Landscape = false;
					}
					else if (Template.PaperName == PaperNames.A4_3)
					{
						_reportCountPerPage = 3;
						printDocument.DefaultPageSettings.Landscape = false;
					}
					else if (Template.PaperName == PaperNames.A5)
					{
						_reportCountPerPage = 1;
						printDocument.DefaultPageSettings.Landscape = false;
					}
					paperSize = PaperSizeHelper.GetPaperSize("A4", printDocument);
				}
				else if (_printSetting.PaperName == "Template")
				{
					paperSize = PaperSizeHelper.GetPaperSize(Template.PaperName.ToString(), printDocument);
				}
				else
				{
					paperSize = PaperSizeHelper.GetPaperSize(_printSetting.PaperName, printDocument);
				}

				printDocument.OriginAtMargins = false;
				printDocument.DefaultPageSettings.PaperSize = paperSize;
				printDocument.PrintPage += OnPrintPage;
				printDocument.BeginPrint += OnBeginPrint;

				_printDocument = printDocument;
			}

			return _printDocument;
		}

		private void OnBeginPrint(object sender, PrintEventArgs e)
		{
			_reportCount = printValueProvider.InspectionSheetCount;
			// Ceiling division, so 5 sheets at 2 per page gives (5 + 1) / 2 = 3 pages.
			_pageCount = (_reportCount + _reportCountPerPage - 1) / _reportCountPerPage;
			_currentPage = 1;
			_render = new InspectionSheetRender(printValueProvider);
		}

		private void OnPrintPage(object sender, PrintPageEventArgs e)
		{
			// Index of the first sheet on this page, e.g. page 3 at 2 per page starts at sheet 4.
			int reportIndex = _reportCountPerPage * (_currentPage - 1);

			int height = _render.Context.Zoom(Template.Size.Height);

			// Reset on every page to the negated printable-area origin, because each later sheet
			// on a page adds to OffsetHeight.
			printValueProvider.OffsetWidth = (int)(0 - e.PageSettings.PrintableArea.Left);
			printValueProvider.OffsetHeight = (int)(0 - e.PageSettings.PrintableArea.Top);
			if (_reportCountPerPage > 1)
			{
				// Spare printable height is spread over the gaps between sheets. For example,
				// printable 1100, sheet 500 and 2 per page give 500 + (1100 - 1000) / 1 = 600.
				height += (int)(e.PageSettings.PrintableArea.Height - height * _reportCountPerPage) / (_reportCountPerPage - 1);
			}

			// On the last page the loop stops early when fewer sheets remain than fit on the page.
			for (int i = 0; i < _reportCountPerPage && (reportIndex + i) < _reportCount; i++)
			{
				if (i > 0)
				{
					printValueProvider.OffsetHeight += height;
				}
				printValueProvider.SetCurrentInspectionSheet(reportIndex + i);
				_render.Render(e.Graphics, Template);
			}

			// The increment happens before the comparison, so after page 3 of 3 the counter
			// becomes 4 and printing stops.
			e.HasMorePages = ++_currentPage <= _pageCount;
		}

	}
}
