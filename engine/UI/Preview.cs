using System;
using System.Windows.Forms;

namespace NeoDataType.MyNeoReport.UI
{
	/// <summary>
	/// Shows the printed pages of a report, with a toolbar to print it and to open another report.
	/// </summary>
	public class Preview : UserControl
	{
		private ToolStrip previewToolbar;
		private ToolStripButton tsbOpenReport;
		private ToolStripButton tsbPrint;
		private PrintPreviewControl previewControl;
		private Report _report;
		private int _zoom = 100;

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
			this.previewControl = new System.Windows.Forms.PrintPreviewControl();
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
			// previewControl
			// 
			this.previewControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.previewControl.Name = "previewControl";
			// 
			// Preview
			// 
			this.Controls.Add(this.previewControl);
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
				this.previewControl.Zoom = value / 100.0;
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
			this.previewControl.Document = _report.Engine;
			this.previewControl.InvalidatePreview();
			this.previewControl.Refresh();
		}

		private void previewToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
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
