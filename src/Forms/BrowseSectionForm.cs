/*
 * Dialog that lists a page's sections. OK, Enter or a double-click on the list closes it with OK
 * only when a section is selected, and the caller then reads SelectedSection.
 */
using System;
using System.Windows.Forms;
using NeoDataType.MyNeoReport;

namespace MyNRDesigner.Forms
{
	/// <summary>
	/// Lets the user pick a section of a page.
	/// </summary>
	public class BrowseSectionForm : Form
	{
		private ListBox lstSections;
		private Button btnOk;
		private Button btnCancel;

		/// <summary>Creates the form listing the page's sections.</summary>
		public BrowseSectionForm(Page page)
		{
			InitializeComponent();
			this.lstSections.Items.AddRange(page.Sections);
		}

		private void InitializeComponent()
		{
			this.lstSections = new System.Windows.Forms.ListBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lstSections
			// 
			this.lstSections.Location = new System.Drawing.Point(12, 12);
			this.lstSections.Name = "lstSections";
			this.lstSections.Size = new System.Drawing.Size(260, 160);
			this.lstSections.DoubleClick += new System.EventHandler(this.btnOk_Click);
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(116, 180);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(197, 180);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.Text = "Cancel";
			// 
			// BrowseSectionForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(284, 215);
			this.Controls.Add(this.lstSections);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BrowseSectionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Move to section";
			this.ResumeLayout(false);
		}

		/// <summary>The section picked.</summary>
		public Section SelectedSection
		{
			get { return (Section)this.lstSections.SelectedItem; }
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// With nothing selected the click is ignored and the dialog stays open.
			if (this.SelectedSection != null)
			{
				this.DialogResult = DialogResult.OK;
			}
		}
	}
}
