using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// The document that prints a report: its sections in order, once per data row, a band a time.
	/// </summary>
	internal class ReportDocument : PrintDocument
	{
		private struct Band
		{
			public Section Section;
			public DataRow Row;

			public Band(Section section, DataRow row)
			{
				Section = section;
				Row = row;
			}
		}

		private Report _report;
		private ArrayList _bands;
		private int _next;
		private int _prepared;

		/// <summary>Creates the document of a report.</summary>
		public ReportDocument(Report report)
		{
			_report = report;
		}

		/// <summary>Raises the report's BeginPrint, then reads the rows.</summary>
		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);
			_report.OnBeginPrint(this.PrintController != null && this.PrintController.IsPreview);
			_bands = BuildBands();
			_next = 0;
			_prepared = -1;
		}

		/// <summary>Lists the bands to print: each section once per row, groups before the rows whose group values change.</summary>
		private ArrayList BuildBands()
		{
			ArrayList bands = new ArrayList();
			ArrayList groups = new ArrayList();
			foreach (Section section in _report.Page.Sections)
			{
				if (section is GroupSection)
				{
					groups.Add(section);
					continue;
				}
				DataTable rows = ReadRows(section);
				if (rows.Rows.Count == 0)
				{
					foreach (GroupSection group in groups)
					{
						bands.Add(new Band(group, null));
					}
					bands.Add(new Band(section, null));
				}
				object[] last = new object[groups.Count];
				for (int r = 0; r < rows.Rows.Count; r++)
				{
					DataRow row = rows.Rows[r];
					bool changed = r == 0;
					for (int i = 0; i < groups.Count; i++)
					{
						GroupSection group = (GroupSection)groups[i];
						object value = rows.Columns.Contains(group.GroupField) ? row[group.GroupField] : null;
						changed = changed || !object.Equals(value, last[i]);
						last[i] = value;
						if (changed)
						{
							bands.Add(new Band(group, row));
						}
					}
					bands.Add(new Band(section, row));
				}
				groups.Clear();
			}
			return bands;
		}

		private DataTable ReadRows(Section section)
		{
			try
			{
				return section.ReadRows();
			}
			catch (Exception e)
			{
				_report.AddDiagnostic(new ReportMessage(ReportMessageLevel.Error, "Section " + section.Name + ": " + e.Message));
				return new DataTable();
			}
		}

		/// <summary>Prints the bands that fit in the page; a band that does not fit starts the next page.</summary>
		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			Rectangle area = e.MarginBounds;
			int y = area.Top;
			while (_next < _bands.Count)
			{
				Band band = (Band)_bands[_next];
				if (_prepared != _next)
				{
					band.Section.CurrentRow = band.Row;
					_report.RunBeforePrint(band.Section);
					_prepared = _next;
				}
				if (y + band.Section.Height > area.Bottom && y > area.Top)
				{
					break;
				}
				foreach (ItemBase item in band.Section.Items)
				{
					item.Draw(e.Graphics, new Rectangle(area.Left + item.X, y + item.Y, item.Width, item.Height), false);
				}
				y += band.Section.Height;
				_next++;
			}
			e.HasMorePages = _next < _bands.Count;
		}

		/// <summary>Raises the report's EndPrint.</summary>
		protected override void OnEndPrint(PrintEventArgs e)
		{
			base.OnEndPrint(e);
			_report.OnEndPrint();
		}
	}
}
