/*
 * Dialog over the four boolean designer settings: the constructor copies them into the check boxes
 * and OK writes them back, while Cancel closes without touching the stored values.
 */
using System;
using System.Windows.Forms;

namespace MyNRDesigner.Forms
{
	/// <summary>
	/// Edits the designer's settings.
	/// </summary>
	public class OptionForm : Form
	{
		private CheckBox chkDrawItemBounds;
		private CheckBox chkDrawItemNames;
		private CheckBox chkDrawGuideLines;
		private CheckBox chkShowAdvancedTabs;
		private Button btnOk;
		private Button btnCancel;

		/// <summary>Creates the form, showing the current settings.</summary>
		public OptionForm()
		{
			InitializeComponent();
			// Settings.Load seeds each of these keys with a default, so the casts never meet a
			// null.
			this.chkDrawItemBounds.Checked = (bool)Settings.GetSetting("DrawItemBounds");
			this.chkDrawItemNames.Checked = (bool)Settings.GetSetting("DrawItemNames");
			this.chkDrawGuideLines.Checked = (bool)Settings.GetSetting("DrawGuideLines");
			this.chkShowAdvancedTabs.Checked = (bool)Settings.GetSetting("ShowAdvancedTabs");
		}

		private void InitializeComponent()
		{
			this.chkDrawItemBounds = new System.Windows.Forms.CheckBox();
			this.chkDrawItemNames = new System.Windows.Forms.CheckBox();
			this.chkDrawGuideLines = new System.Windows.Forms.CheckBox();
			this.chkShowAdvancedTabs = new System.Windows.Forms.CheckBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// chkDrawItemBounds
			// 
			this.chkDrawItemBounds.Location = new System.Drawing.Point(12, 12);
			this.chkDrawItemBounds.Name = "chkDrawItemBounds";
			this.chkDrawItemBounds.Size = new System.Drawing.Size(260, 20);
			this.chkDrawItemBounds.Text = "Draw the items' bounds";
			// 
			// chkDrawItemNames
			// 
			this.chkDrawItemNames.Location = new System.Drawing.Point(12, 38);
			this.chkDrawItemNames.Name = "chkDrawItemNames";
			this.chkDrawItemNames.Size = new System.Drawing.Size(260, 20);
			this.chkDrawItemNames.Text = "Draw the items' names";
			// 
			// chkDrawGuideLines
			// 
			this.chkDrawGuideLines.Location = new System.Drawing.Point(12, 64);
			this.chkDrawGuideLines.Name = "chkDrawGuideLines";
			this.chkDrawGuideLines.Size = new System.Drawing.Size(260, 20);
			this.chkDrawGuideLines.Text = "Draw guide lines";
			// 
			// chkShowAdvancedTabs
			// 
			this.chkShowAdvancedTabs.Location = new System.Drawing.Point(12, 90);
			this.chkShowAdvancedTabs.Name = "chkShowAdvancedTabs";
			this.chkShowAdvancedTabs.Size = new System.Drawing.Size(260, 20);
			this.chkShowAdvancedTabs.Text = "Show the Script and Source tabs";
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(116, 124);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.Text = "OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(197, 124);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.Text = "Cancel";
			// 
			// OptionForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(284, 159);
			this.Controls.Add(this.chkDrawItemBounds);
			this.Controls.Add(this.chkDrawItemNames);
			this.Controls.Add(this.chkDrawGuideLines);
			this.Controls.Add(this.chkShowAdvancedTabs);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Options";
			this.ResumeLayout(false);
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			// Each SetSetting call rewrites the whole settings file, so OK saves it four times.
			Settings.SetSetting("DrawItemBounds", this.chkDrawItemBounds.Checked);
			Settings.SetSetting("DrawItemNames", this.chkDrawItemNames.Checked);
			Settings.SetSetting("DrawGuideLines", this.chkDrawGuideLines.Checked);
			Settings.SetSetting("ShowAdvancedTabs", this.chkShowAdvancedTabs.Checked);
			this.DialogResult = DialogResult.OK;
		}
	}
}
