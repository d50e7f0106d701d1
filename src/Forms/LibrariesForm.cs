/*
 * Dialog that edits the report's referenced-file list in place. Add and Remove change
 * report.Configuration.ReferencedFiles and the list box together, so closing has nothing to commit
 * or roll back.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NeoDataType.MyNeoReport;

namespace MyNRDesigner.Forms
{
	/// <summary>
	/// Edits the assembly files that a report references for its items and exporters.
	/// </summary>
	public class LibrariesForm : Form
	{
		private ListBox lstLibraries;
		private Button btnAdd;
		private Button btnRemove;
		private Button btnClose;
		private OpenFileDialog openLibrary;
		private Report _report;

		/// <summary>Creates the form on a report's referenced files.</summary>
		public LibrariesForm(Report report)
		{
			_report = report;
			InitializeComponent();
			foreach (string file in report.Configuration.ReferencedFiles)
			{
				this.lstLibraries.Items.Add(file);
			}
		}

		private void InitializeComponent()
		{
			this.lstLibraries = new System.Windows.Forms.ListBox();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnRemove = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.openLibrary = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// lstLibraries
			// 
			this.lstLibraries.Location = new System.Drawing.Point(12, 12);
			this.lstLibraries.Name = "lstLibraries";
			this.lstLibraries.Size = new System.Drawing.Size(280, 160);
			// 
			// btnAdd
			// 
			this.btnAdd.Location = new System.Drawing.Point(300, 12);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.Text = "Add...";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Location = new System.Drawing.Point(300, 41);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.Size = new System.Drawing.Size(75, 23);
			this.btnRemove.Text = "Remove";
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnClose.Location = new System.Drawing.Point(300, 149);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.Text = "Close";
			// 
			// openLibrary
			// 
			this.openLibrary.Filter = "Assemblies|*.dll|All files|*.*";
			this.openLibrary.Title = "Add a library";
			// 
			// LibrariesForm
			// 
			this.AcceptButton = this.btnClose;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(387, 184);
			this.Controls.Add(this.lstLibraries);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LibrariesForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Custom items libraries";
			this.ResumeLayout(false);
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			if (this.openLibrary.ShowDialog() == DialogResult.OK)
			{
				string file = this.openLibrary.FileName;
				// A report with no file name yet keeps the absolute path. The trailing separator
				// makes the folder URI a directory, so for a report in C:\r and a library
				// C:\r\lib\x.dll the stored text is lib/x.dll, with escapes such as %20 turned
				// back into characters.
				if (_report.FileName.Length > 0)
				{
					// The designer reads a .dll relative to the report's folder.
					Uri folder = new Uri(Path.GetDirectoryName(Path.GetFullPath(_report.FileName)) + Path.DirectorySeparatorChar);
					file = Uri.UnescapeDataString(folder.MakeRelativeUri(new Uri(file)).ToString());
				}
				if (!_report.Configuration.ReferencedFiles.Contains(file))
				{
					_report.Configuration.ReferencedFiles.Add(file);
					this.lstLibraries.Items.Add(file);
				}
			}
		}

		private void btnRemove_Click(object sender, EventArgs e)
		{
			string file = (string)this.lstLibraries.SelectedItem;
			if (file != null)
			{
				_report.Configuration.ReferencedFiles.Remove(file);
				this.lstLibraries.Items.Remove(file);
			}
		}
	}
}
