/*
 * Dialog that asks one text value per SQL parameter: the caller sets SectionName, calls
 * AddParameter for each name, shows the form, then reads ParameterName and ParameterValue for
 * indexes 0 to ParametersCount - 1.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace MyNRDesigner.Forms
{
	/// <summary>
	/// Asks the values of a section's SQL parameters.
	/// </summary>
	public class ParameterForm : Form
	{
		private Label lblSection;
		private TableLayoutPanel parameterTable;
		private Button btnOk;
		private Button btnCancel;
		/// <summary>
		/// Parallel lists: entry i of _names is the name shown in row i, and entry i of _values is
		/// that row's TextBox.
		/// </summary>
		private ArrayList _names = new ArrayList();
		private ArrayList _values = new ArrayList();

		/// <summary>Creates the form.</summary>
		public ParameterForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblSection = new System.Windows.Forms.Label();
			this.parameterTable = new System.Windows.Forms.TableLayoutPanel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblSection
			// 
			this.lblSection.Location = new System.Drawing.Point(12, 9);
			this.lblSection.Name = "lblSection";
			this.lblSection.Size = new System.Drawing.Size(260, 20);
			// 
			// parameterTable
			// 
			this.parameterTable.AutoScroll = true;
			this.parameterTable.ColumnCount = 2;
			this.parameterTable.Location = new System.Drawing.Point(12, 32);
			this.parameterTable.Name = "parameterTable";
			this.parameterTable.Size = new System.Drawing.Size(260, 140);
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(116, 180);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(197, 180);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.Text = "Cancel";
			// 
			// ParameterForm
			// 
			this.AcceptButton = this.btnOk;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(284, 215);
			this.Controls.Add(this.lblSection);
			this.Controls.Add(this.parameterTable);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ParameterForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Parameters";
			this.ResumeLayout(false);
		}

		/// <summary>Name of the section whose parameters are asked.</summary>
		public string SectionName
		{
			get { return this.lblSection.Text; }
			set { this.lblSection.Text = value; }
		}

		/// <summary>Adds a parameter to ask.</summary>
		public void AddParameter(string name)
		{
			Label label = new Label();
			label.Text = name;
			label.AutoSize = true;
			TextBox value = new TextBox();
			value.Width = 150;
			// The row is the count before appending, so the first parameter lands in row 0 and the
			// second in row 1.
			this.parameterTable.Controls.Add(label, 0, _names.Count);
			this.parameterTable.Controls.Add(value, 1, _names.Count);
			_names.Add(name);
			_values.Add(value);
		}

		/// <summary>Number of parameters.</summary>
		public int ParametersCount
		{
			get { return _names.Count; }
		}

		/// <summary>Name of a parameter.</summary>
		public string ParameterName(int index)
		{
			return (string)_names[index];
		}

		/// <summary>Value typed for a parameter.</summary>
		public string ParameterValue(int index)
		{
			return ((TextBox)_values[index]).Text;
		}
	}
}
