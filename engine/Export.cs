using System;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// Base of the exporters, which write the printed pages of a report to a file.
	/// </summary>
	public abstract class ExportManagerBase
	{
		private string _fileName;

		/// <summary>Creates an exporter writing to the given file.</summary>
		protected ExportManagerBase(string fileName)
		{
			_fileName = fileName;
		}

		/// <summary>Name of the export shown to the user.</summary>
		public abstract string Text
		{
			get;
		}

		/// <summary>File written.</summary>
		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}

		/// <summary>Writes the printed pages.</summary>
		protected internal abstract void Export(PreviewPageInfo[] pages);
	}

	/// <summary>
	/// Writes each printed page as a PNG image: the first into FileName, the next ones into FileName_2, _3, ...
	/// </summary>
	public class PngExportManager : ExportManagerBase
	{
		/// <summary>Creates the exporter; its file is the report's file name with the .png extension.</summary>
		public PngExportManager(string fileName)
			: base(Path.ChangeExtension(fileName.Length == 0 ? "report" : fileName, ".png"))
		{
		}

		/// <summary>Name of the export.</summary>
		public override string Text
		{
			get { return "PNG images"; }
		}

		/// <summary>Writes the pages.</summary>
		protected internal override void Export(PreviewPageInfo[] pages)
		{
			for (int i = 0; i < pages.Length; i++)
			{
				string name = this.FileName;
				if (i > 0)
				{
					name = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(name)), Path.GetFileNameWithoutExtension(name) + "_" + (i + 1) + Path.GetExtension(name));
				}
				pages[i].Image.Save(name, ImageFormat.Png);
			}
		}
	}
}
