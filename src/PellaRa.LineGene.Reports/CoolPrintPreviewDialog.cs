/*
 * Renders every page of a PrintDocument to bitmaps when the form loads and shows one page at a
 * time. Toolbar buttons, PageUp and PageDown move between pages through ShowPage, which clamps the
 * index and updates the label and button states. Page setup renders the pages again, and the zoom
 * toggle switches PageView between fitting the page and showing it at actual size inside a
 * scrolling panel. The dialog owns the bitmaps and disposes them on re-render and on close. A
 * failure while rendering, printing or in page setup is stored in PrintingException and closes the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace PellaRa.LineGene.Reports
{
    /// <summary>
    /// Print preview: shows the document's pages one at a time, fitted to the window or at actual
    /// size, and prints them. A failure while previewing or printing closes the dialog and is kept
    /// in PrintingException for the caller.
    /// </summary>
    public class CoolPrintPreviewDialog : Form
    {
        #region Members
        private readonly ToolStripButton printButton;
        private readonly ToolStripButton pageSetupButton;
        private readonly ToolStripButton previousButton;
        private readonly ToolStripButton nextButton;
        private readonly ToolStripLabel pageLabel;
        private readonly ToolStripButton zoomButton;
        private readonly Panel pagePanel;
        private readonly PageView pageView;

        /// <summary>
        /// Starts as an empty list, so ShowPage works even when no pages were rendered.
        /// </summary>
        private IList<Bitmap> pages = new List<Bitmap>();
        /// <summary>
        /// ShowPage keeps this within 0..pages.Count-1, and at 0 when there are no pages.
        /// </summary>
        private int pageIndex;
        private bool pageSetupVisible = true;
        #endregion

        public CoolPrintPreviewDialog()
        {
            Text = I18nHelper.GetMessage("Report.Preview.Title");
            ShowInTaskbar = false;
            MinimizeBox = false;
            // KeyPreview lets OnKeyDown see Escape and the paging keys even when a child control
            // has focus.
            KeyPreview = true;
            Size = new Size(860, 640);

            printButton = new ToolStripButton(I18nHelper.GetMessage("Report.Preview.Print"), null, (s, e) => PrintPages());
            pageSetupButton = new ToolStripButton(I18nHelper.GetMessage("Report.Preview.PageSetup"), null, (s, e) => ShowPageSetup());
            // Stepping past either end is harmless, because ShowPage clamps the index.
            previousButton = new ToolStripButton(I18nHelper.GetMessage("Report.Preview.PreviousPage"), null, (s, e) => ShowPage(pageIndex - 1));
            pageLabel = new ToolStripLabel();
            nextButton = new ToolStripButton(I18nHelper.GetMessage("Report.Preview.NextPage"), null, (s, e) => ShowPage(pageIndex + 1));
            // With CheckOnClick, Checked flips before the click handler runs, so ToggleZoom reads
            // the new state.
            zoomButton = new ToolStripButton(I18nHelper.GetMessage("Report.Preview.ActualSize"), null, (s, e) => ToggleZoom()) { CheckOnClick = true };
            var closeButton = new ToolStripButton(I18nHelper.GetMessage("Report.Preview.Close"), null, (s, e) => Close());
            var toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { printButton, pageSetupButton, new ToolStripSeparator(), previousButton, pageLabel,
                nextButton, new ToolStripSeparator(), zoomButton, new ToolStripSeparator(), closeButton });

            pageView = new PageView { Dock = DockStyle.Fill };
            pagePanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
            pagePanel.Controls.Add(pageView);
            // The tool strip is added last, so it docks first and takes the top edge; the Fill
            // panel then gets only the space below it.
            Controls.Add(pagePanel);
            Controls.Add(toolStrip);
        }

        #region Properties
        /// <summary>
        /// The document to preview and print.
        /// </summary>
        public PrintDocument Document { get; set; }

        /// <summary>
        /// Whether the page setup button is shown.
        /// </summary>
        public bool PageSetupVisible
        {
            get { return pageSetupVisible; }
            set
            {
                pageSetupVisible = value;
                // Available, unlike Visible, also removes the item from the strip's layout.
                pageSetupButton.Available = value;
            }
        }

        /// <summary>
        /// The exception of a failed preview or print, or null.
        /// </summary>
        public Exception PrintingException { get; private set; }
        #endregion

        /// <summary>
        /// Fits the dialog to the screen: at least 80% of the working area's width and 90% of its
        /// height, at most all of it.
        /// </summary>
        public void SetDialogSize()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // Example: on a 1920x1040 working area with the default 860x640 size, the width is
            // min(1920, max(860, 1536)) = 1536 and the height is min(1040, max(640, 936)) = 936.
            Size = new Size(Math.Min(area.Width, Math.Max(Width, area.Width * 8 / 10)),
                Math.Min(area.Height, Math.Max(Height, area.Height * 9 / 10)));
        }

        #region Form
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Rendering happens before the form is shown, so Document must be set before
            // ShowDialog.
            RenderPages();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (PrintingException != null)
            {
                // A render failure recorded during load closes the dialog as soon as it appears,
                // and the exception stays available to the caller.
                Close();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            else if (e.KeyCode == Keys.PageDown)
            {
                ShowPage(pageIndex + 1);
            }
            else if (e.KeyCode == Keys.PageUp)
            {
                ShowPage(pageIndex - 1);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Frees the page bitmaps once the dialog is closed.
            DisposePages();
        }
        #endregion

        #region Pages
        private void RenderPages()
        {
            // Disposes the previous bitmaps first, so rendering again after page setup does not
            // leave them allocated; if rendering throws, pages stays an empty list.
            DisposePages();
            try
            {
                if (Document != null)
                {
                    // A null Document leaves no pages, which gives an empty preview with Print
                    // disabled.
                    pages = PreviewPageRenderer.RenderPages(Document);
                }
            }
            catch (Exception ex)
            {
                PrintingException = ex;
            }
            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            // Example: with 3 pages, index 5 becomes 2 and index -1 becomes 0; with no pages, Min
            // gives -1 and Max lifts it to 0.
            pageIndex = Math.Max(0, Math.Min(index, pages.Count - 1));
            pageView.Image = pages.Count > 0 ? pages[pageIndex] : null;
            // With no pages the label reads page 0 of 0 instead of 1 of 0.
            pageLabel.Text = I18nHelper.GetMessage("Report.Preview.Page", pages.Count > 0 ? pageIndex + 1 : 0, pages.Count);
            previousButton.Enabled = pageIndex > 0;
            nextButton.Enabled = pageIndex < pages.Count - 1;
            // Pages exist only after a successful render of a non-null Document, so Print can only
            // be clicked when Document is set.
            printButton.Enabled = pages.Count > 0;
            UpdatePageViewSize();
        }

        private void ToggleZoom()
        {
            pageView.ActualSize = zoomButton.Checked;
            UpdatePageViewSize();
        }

        /// <summary>
        /// At actual size the page view takes the page's size and the panel scrolls.
        /// </summary>
        private void UpdatePageViewSize()
        {
            if (pageView.ActualSize && pageView.Image != null)
            {
                pageView.Dock = DockStyle.None;
                // AutoScrollPosition is negative once the panel is scrolled, so placing the view
                // there keeps it aligned with the scrolled origin.
                pageView.Location = new Point(pagePanel.AutoScrollPosition.X, pagePanel.AutoScrollPosition.Y);
                // Adding the margin on each side makes the panel's scroll range cover the whole
                // page, including its border and shadow.
                pageView.Size = new Size(pageView.Image.Width + 2 * PageView.PageMargin, pageView.Image.Height + 2 * PageView.PageMargin);
            }
            else
            {
                pageView.Dock = DockStyle.Fill;
            }
            pageView.Invalidate();
        }

        private void DisposePages()
        {
            // Clearing the image before disposing the bitmaps means the view never paints a
            // disposed bitmap.
            pageView.Image = null;
            foreach (Bitmap page in pages)
            {
                page.Dispose();
            }
            pages = new List<Bitmap>();
        }
        #endregion

        #region Printing
        private void PrintPages()
        {
            try
            {
                // Print runs the document's own print pass again; the preview bitmaps are not used
                // for printing.
                Document.Print();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                PrintingException = ex;
                // Abort, together with PrintingException, lets the caller tell a failed print
                // apart from OK or a plain close.
                DialogResult = DialogResult.Abort;
            }
            Close();
        }

        private void ShowPageSetup()
        {
            try
            {
                using (var dialog = new PageSetupDialog { Document = Document })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // New paper or margins change the page layout, so the pages are rendered
                        // again, and ShowPage returns to the first one.
                        RenderPages();
                    }
                }
            }
            catch (Exception ex)
            {
                PrintingException = ex;
                // Page setup failures are handled the same way as print failures: the exception is
                // kept and the dialog closes.
                Close();
            }
        }
        #endregion

        /// <summary>
        /// Draws one page image on grey, fitted to the control or at actual size.
        /// </summary>
        private class PageView : Control
        {
            public const int PageMargin = 10;

            public PageView()
            {
                DoubleBuffered = true;
                ResizeRedraw = true;
                BackColor = Color.Gray;
            }

            public Image Image { get; set; }

            public bool ActualSize { get; set; }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (Image == null)
                {
                    return;
                }

                Size size = Image.Size;
                if (!ActualSize)
                {
                    // Fits the page into the control minus the margins. Example: a 620x800 control
                    // and an 850x1100 page give scales 600/850 ≈ 0.706 and 780/1100 ≈ 0.709, so
                    // the smaller 0.706 is used and the page is drawn at 600x776.
                    float scale = Math.Min((float)(Width - 2 * PageMargin) / size.Width, (float)(Height - 2 * PageMargin) / size.Height);
                    size = new Size(Math.Max(1, (int)(size.Width * scale)), Math.Max(1, (int)(size.Height * scale)));
                }
                // Centres the page, but never closer than PageMargin to the top-left; a page
                // larger than the control starts at the margin and runs past the other edges.
                var page = new Rectangle(Math.Max(PageMargin, (Width - size.Width) / 2), Math.Max(PageMargin, (Height - size.Height) / 2), size.Width, size.Height);
                // Draws a shadow offset 4 pixels down and right, before the page image covers most
                // of it.
                e.Graphics.FillRectangle(Brushes.DimGray, page.X + 4, page.Y + 4, page.Width, page.Height);
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                e.Graphics.DrawImage(Image, page);
                e.Graphics.DrawRectangle(Pens.Black, page);
            }
        }
    }
}
