/*
 * Shows a report's printed pages as pictures stacked top-down in a scrolling panel. ShowPreview
 * prints the report once and keeps the pages; ShowPages rebuilds one PictureBox per kept page, so
 * changing Zoom resizes without printing again. The toolbar either sends the report to the printer
 * through its engine or loads another file into a new Report and previews it.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace NeoDataType.MyNeoReport.UI
{
	/// <summary>
	/// Shows the printed pages of a report, one under the other, with a toolbar to print it and to open another report.
	/// </summary>
	public class Preview : UserControl
	{
		private ToolStrip previewToolbar;
		private ToolStripButton tsbOpenReport;
		private ToolStripButton tsbPrint;
		private FlowLayoutPanel pagesPanel;
		private Report _report;
		private int _zoom = 100;
		private PreviewPageInfo[] _pages = new PreviewPageInfo[0];

		/// <summary>Creates the preview.</summary>
		public Preview()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.previewToolbar = new System.Windows.Forms.ToolStrip();
			this.tsbOpenReport = new System.Windows.Forms.ToolStripButton();
			this.tsbPrint = new System.Windows.Forms.ToolStripButton();
			this.pagesPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.previewToolbar.SuspendLayout();
			this.SuspendLayout();
			// 
			// previewToolbar
			// 
			this.previewToolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.tsbOpenReport,
			this.tsbPrint});
			this.previewToolbar.Name = "previewToolbar";
			this.previewToolbar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.previewToolbar_ItemClicked);
			// 
			// tsbOpenReport
			// 
			this.tsbOpenReport.Name = "tsbOpenReport";
			this.tsbOpenReport.Text = "Open report...";
			// 
			// tsbPrint
			// 
			this.tsbPrint.Name = "tsbPrint";
			this.tsbPrint.Text = "Print";
			// 
			// pagesPanel
			// 
			this.pagesPanel.AutoScroll = true;
			this.pagesPanel.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.pagesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pagesPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.pagesPanel.Name = "pagesPanel";
			this.pagesPanel.WrapContents = false;
			// 
			// Preview
			// 
			this.Controls.Add(this.pagesPanel);
			this.Controls.Add(this.previewToolbar);
			this.Name = "Preview";
			this.Size = new System.Drawing.Size(400, 300);
			this.previewToolbar.ResumeLayout(false);
			this.previewToolbar.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>The report shown.</summary>
		public Report Report
		{
			get { return _report; }
			set { _report = value; }
		}

		/// <summary>Zoom of the pages, in percent.</summary>
		public int Zoom
		{
			get { return _zoom; }
			set
			{
				_zoom = value;
				ShowPages();
			}
		}

		/// <summary>Shows or hides the toolbar's open-report button.</summary>
		public bool ButtonOpenReportVisible
		{
			get { return this.tsbOpenReport.Available; }
			set { this.tsbOpenReport.Available = value; }
		}

		/// <summary>Prints the report into the preview.</summary>
		public void ShowPreview()
		{
			// Report must be set first; the pages are kept so Zoom can re-show them.
			_pages = _report.PrintPages();
			ShowPages();
		}

		/// <summary>Shows the printed pages at the zoom (a hundredth of an inch a pixel at 100%).</summary>
		private void ShowPages()
		{
			// Old pictures are removed so each call shows only the current pages.
			this.pagesPanel.Controls.Clear();
			foreach (PreviewPageInfo page in _pages)
			{
				PictureBox picture = new PictureBox();
				picture.BackColor = Color.White;
				picture.Image = page.Image;
				picture.SizeMode = PictureBoxSizeMode.StretchImage;
				// Integer scaling: a page 850 wide at zoom 150 gives 850 * 150 / 100 = 1275
				// pixels.
				picture.Size = new Size(page.PhysicalSize.Width * _zoom / 100, page.PhysicalSize.Height * _zoom / 100);
				this.pagesPanel.Controls.Add(picture);
			}
		}

		private void previewToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// Print does nothing without a report, while opening works either way.
			if (_report != null && e.ClickedItem == this.tsbPrint)
			{
				_report.Engine.Print();
			}
			else if (e.ClickedItem == this.tsbOpenReport)
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = "MyNeoReport Documents|*.mr6|All files|*.*";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					Report report = new Report();
					report.LoadFrom(dialog.FileName, true);
					this.Report = report;
					ShowPreview();
				}
				dialog.Dispose();
			}
		}
	}
}
