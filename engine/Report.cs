using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;

using NeoDataType.MyNeoReport.UI;

namespace NeoDataType.MyNeoReport
{
	/// <summary>Handles the start of the printing of a report.</summary>
	public delegate void ReportBeginPrint(object sender, ReportBeginPrintEventArgs e);

	/// <summary>Handles the end of the printing of a report.</summary>
	public delegate void ReportEndPrint(object sender, ReportEndPrintEventArgs e);

	/// <summary>Data of the start of a printing.</summary>
	public class ReportBeginPrintEventArgs : EventArgs
	{
	}

	/// <summary>Data of the end of a printing.</summary>
	public class ReportEndPrintEventArgs : EventArgs
	{
	}

	/// <summary>State of the preview window.</summary>
	public enum PreviewWindowState
	{
		/// <summary>A normal window.</summary>
		Normal = 0,
		/// <summary>A minimized window.</summary>
		Minimized = 1,
		/// <summary>A maximized window.</summary>
		Maximized = 2
	}

	/// <summary>
	/// Settings of a report that are not printed.
	/// </summary>
	public class ReportConfiguration
	{
		private ArrayList _referencedFiles = new ArrayList();

		/// <summary>Assembly files whose items, exporters and types the report uses.</summary>
		public ArrayList ReferencedFiles
		{
			get { return _referencedFiles; }
		}
	}

	/// <summary>
	/// A report: its page, its script, its file and its printing engine.
	/// </summary>
	public class Report
	{
		private const string SCRIPT_CLASS = "ReportScript";

		private string _fileName = "";
		private Page _page;
		private ReportConfiguration _configuration = new ReportConfiguration();
		private ArrayList _diagnostics = new ArrayList();
		private ReportDocument _engine;
		private bool _isPreviewing;
		private string _compiledScript;
		private Type _scriptType;
		private object _scriptObject;

		/// <summary>Raised before the rows are read and the first page printed.</summary>
		public event ReportBeginPrint BeginPrint;

		/// <summary>Raised after the last page is printed.</summary>
		public event ReportEndPrint EndPrint;

		/// <summary>Creates a new report with a header, a detail and a footer section.</summary>
		public Report()
		{
			Page page = new Page();
			foreach (string name in new string[] { "Header", "Detail", "Footer" })
			{
				Section section = new Section();
				section.Name = name;
				page.AddChild(section);
			}
			this.Page = page;
			_engine = new ReportDocument(this);
		}

		/// <summary>File of the report; "" until it is loaded or saved.</summary>
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		/// <summary>The page of the report.</summary>
		public Page Page
		{
			get { return _page; }
			internal set
			{
				_page = value;
				_page.Report = this;
			}
		}

		/// <summary>Settings of the report.</summary>
		public ReportConfiguration Configuration
		{
			get { return _configuration; }
		}

		/// <summary>The document that prints the report.</summary>
		public PrintDocument Engine
		{
			get { return _engine; }
		}

		/// <summary>True while the report prints to a preview.</summary>
		public bool IsPrewiewing
		{
			get { return _isPreviewing; }
		}

		/// <summary>Messages of the last compiling and printing.</summary>
		public ReportMessage[] DiagnosticMessages
		{
			get { return (ReportMessage[])_diagnostics.ToArray(typeof(ReportMessage)); }
		}

		/// <summary>Adds a message.</summary>
		public void AddDiagnostic(ReportMessage message)
		{
			_diagnostics.Add(message);
		}

		/// <summary>Removes every message.</summary>
		public void ClearDiagnostics()
		{
			_diagnostics.Clear();
		}

		/// <summary>Loads the report from a file, compiling its script at once when compile is true.</summary>
		public void LoadFrom(string fileName, bool compile)
		{
			_fileName = fileName;
			ReportFile.Read(this, File.ReadAllText(fileName));
			if (compile && this.NeedCompile)
			{
				CompileScript();
			}
		}

		/// <summary>Saves the report to a file.</summary>
		public void SaveTo(string fileName)
		{
			File.WriteAllText(fileName, GetSource());
			_fileName = fileName;
		}

		/// <summary>Gets the text that SaveTo writes.</summary>
		public string GetSource()
		{
			return ReportFile.Write(this);
		}

		/// <summary>Copies the report, its file name, its compiled script and its page settings into another one, which prints on the same printer settings.</summary>
		public void CopyTo(Report report)
		{
			report._fileName = _fileName;
			ReportFile.Read(report, GetSource());
			report._engine.PrinterSettings = _engine.PrinterSettings;
			report._engine.DefaultPageSettings = (PageSettings)_engine.DefaultPageSettings.Clone();
			report._compiledScript = _compiledScript;
			report._scriptType = _scriptType;
		}

		/// <summary>Loads a referenced file: a .dll relative to the report's folder, else an assembly name.</summary>
		internal Assembly LoadReferencedFile(string name)
		{
			if (!name.EndsWith(".dll"))
			{
				return Assembly.Load(name);
			}
			if (_fileName.Length > 0)
			{
				name = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_fileName)), name);
			}
			return Assembly.LoadFrom(name);
		}

		#region Script
		/// <summary>Gets the whole class that is compiled from the page's script.</summary>
		public string GetScriptCode()
		{
			return "using System;\n"
				+ "using System.Data;\n"
				+ "using System.Drawing;\n"
				+ "using NeoDataType.MyNeoReport;\n"
				+ "\n"
				+ "public class " + SCRIPT_CLASS + "\n"
				+ "{\n"
				+ _page.Script + "\n"
				+ "}\n";
		}

		/// <summary>True when there is a script not compiled since it changed.</summary>
		public bool NeedCompile
		{
			get { return _page.Script.Trim().Length > 0 && _page.Script != _compiledScript; }
		}

		/// <summary>Compiles the script; each error becomes an Error message with its line.</summary>
		public bool CompileScript()
		{
			CompilerParameters parameters = new CompilerParameters();
			parameters.GenerateInMemory = true;
			parameters.ReferencedAssemblies.Add("System.dll");
			parameters.ReferencedAssemblies.Add("System.Data.dll");
			parameters.ReferencedAssemblies.Add("System.Drawing.dll");
			parameters.ReferencedAssemblies.Add(typeof(Report).Assembly.Location);
			foreach (string file in _configuration.ReferencedFiles)
			{
				parameters.ReferencedAssemblies.Add(LoadReferencedFile(file).Location);
			}
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, GetScriptCode());
			foreach (CompilerError error in results.Errors)
			{
				if (!error.IsWarning)
				{
					AddDiagnostic(new ReportMessage(ReportMessageLevel.Error, "Script line " + error.Line + ": " + error.ErrorText));
				}
			}
			if (results.Errors.HasErrors)
			{
				return false;
			}
			_scriptType = results.CompiledAssembly.GetType(SCRIPT_CLASS);
			_compiledScript = _page.Script;
			return true;
		}

		/// <summary>Calls the script method that the section's BeforePrint names.</summary>
		internal void RunBeforePrint(Section section)
		{
			if (_scriptObject == null || section.BeforePrint.Length == 0)
			{
				return;
			}
			MethodInfo method = _scriptObject.GetType().GetMethod(section.BeforePrint, new Type[] { typeof(Section) });
			if (method == null)
			{
				AddDiagnostic(new ReportMessage(ReportMessageLevel.Error, "Section " + section.Name + ": no script method " + section.BeforePrint + "(Section)"));
				return;
			}
			method.Invoke(_scriptObject, new object[] { section });
		}
		#endregion

		#region Printing
		/// <summary>Called by the engine when the printing starts: each printing runs a new instance of the compiled script.</summary>
		internal void OnBeginPrint(bool previewing)
		{
			_isPreviewing = previewing;
			_scriptObject = _scriptType == null ? null : Activator.CreateInstance(_scriptType);
			if (BeginPrint != null)
			{
				BeginPrint(this, new ReportBeginPrintEventArgs());
			}
		}

		/// <summary>Called by the engine after the last page.</summary>
		internal void OnEndPrint()
		{
			if (EndPrint != null)
			{
				EndPrint(this, new ReportEndPrintEventArgs());
			}
			_isPreviewing = false;
		}

		/// <summary>Shows the report in a preview window in the given state.</summary>
		public void ShowPreview(PreviewWindowState state)
		{
			Form form = new Form();
			Preview preview = new Preview();
			preview.Dock = DockStyle.Fill;
			preview.ButtonOpenReportVisible = false;
			preview.Report = this;
			form.Text = "Preview - " + _fileName;
			form.Size = new System.Drawing.Size(800, 600);
			form.WindowState = (FormWindowState)state;
			form.Controls.Add(preview);
			form.Show();
			preview.ShowPreview();
		}

		/// <summary>Shows the print dialog on the engine.</summary>
		public DialogResult ShowPrinterDialog()
		{
			PrintDialog dialog = new PrintDialog();
			dialog.Document = _engine;
			DialogResult result = dialog.ShowDialog();
			dialog.Dispose();
			return result;
		}

		/// <summary>Prints the report through an exporter, compiling first a script that needs it.</summary>
		public void Export(ExportManagerBase exporter)
		{
			if (this.NeedCompile)
			{
				CompileScript();
			}
			exporter.Export(PrintPages());
		}

		/// <summary>Prints the report into page images.</summary>
		internal PreviewPageInfo[] PrintPages()
		{
			PrintController old = _engine.PrintController;
			PreviewPrintController controller = new PreviewPrintController();
			_engine.PrintController = controller;
			try
			{
				_engine.Print();
			}
			finally
			{
				_engine.PrintController = old;
			}
			return controller.GetPreviewPageInfo();
		}
		#endregion
	}

	/// <summary>Level of a report message.</summary>
	public enum ReportMessageLevel
	{
		/// <summary>A hint.</summary>
		Hint,
		/// <summary>A warning.</summary>
		Warning,
		/// <summary>An error.</summary>
		Error
	}

	/// <summary>
	/// A message of the compiling or the printing of a report.
	/// </summary>
	public class ReportMessage
	{
		private ReportMessageLevel _level;
		private string _message;

		/// <summary>Creates a message.</summary>
		public ReportMessage(ReportMessageLevel level, string message)
		{
			_level = level;
			_message = message;
		}

		/// <summary>Level of the message.</summary>
		public ReportMessageLevel Level
		{
			get { return _level; }
		}

		/// <summary>Text of the message.</summary>
		public string Message
		{
			get { return _message; }
		}
	}
}
