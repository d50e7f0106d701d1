/*
 * Drives whole printings of small reports and checks page counts, script effects, query
 * parameters, error messages and image export. Each test builds a report through NewReport, which
 * puts it on the fixed test page, then fills its sections, data sources and script before calling
 * PrintPages or Export. Page counts follow from band heights: the 900-unit printable height holds
 * nine 100-unit bands, and a 900-unit band fills a page alone.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using NeoDataType.MyNeoReport;
using Xunit;

namespace MyNRDesigner.Tests
{
	public class PrintingTests
	{
		/// <summary>A report on the test page, with the given section heights.</summary>
		internal static Report NewReport(int header, int detail, int footer)
		{
			Report report = new Report();
			SetTestPage(report);
			report.Page.Sections[0].Height = header;
			report.Page.Sections[1].Height = detail;
			report.Page.Sections[2].Height = footer;
			return report;
		}

		/// <summary>A page of 850 x 1100 with margins of 100: 650 x 900 for the bands.</summary>
		internal static void SetTestPage(Report report)
		{
			report.Engine.DefaultPageSettings.PaperSize = new PaperSize("Test", 850, 1100);
			report.Engine.DefaultPageSettings.Margins = new Margins(100, 100, 100, 100);
		}

		/// <summary>
		/// Each call prints the report again, so calling it twice shows whether state carries over
		/// between printings.
		/// </summary>
		internal static int PrintPages(Report report)
		{
			return report.PrintPages().Length;
		}

		[Fact]
		public void RowsGroupsAndPageBreaksGiveTheExpectedPages()
		{
			Report report = NewReport(100, 100, 100);
			TableDataSource table = (TableDataSource)report.Page.Sections[1].DataSource;
			table.Columns = "City;Name";
			table.Rows = "Rome;a\nRome;b\nRome;c\nRome;d\nRome;e\nRome;f\nOslo;g\nOslo;h\nOslo;i\nOslo;j\nOslo;k\nOslo;l";
			FieldItem field = new FieldItem();
			field.Field = "Name";
			report.Page.Sections[1].AddItem(field);
			// AddGroup inserts the group section at index 1, so the field and the table set on the
			// detail above are now at index 2.
			report.Page.ActionManager.ManageAction("AddGroup");
			GroupSection group = (GroupSection)report.Page.Sections[1];
			group.GroupField = "City";
			group.BeforePrint = "CountGroup";
			// The script's groups counter goes 1, 2 across the Rome and Oslo groups, and each call
			// renames the group section, so its final name records how many times BeforePrint ran.
			report.Page.Script = "int groups;\npublic void CountGroup(Section s) { groups++; s.Name = \"printed \" + groups; }";
			Assert.True(report.CompileScript());

			// header + 2 groups + 12 rows + footer = 16 bands of 100, 9 a page
			Assert.Equal(2, PrintPages(report));
			Assert.Equal("printed 2", group.Name);
		}

		[Fact]
		public void ParameterSetInBeginPrintReachesTheQuery()
		{
			string db = ReportModelTests.TempFile(".db");
			// A 900 detail fills the printable height, so each returned row takes a page of its
			// own.
			Report report = NewReport(0, 900, 0);
			NativeDataSource source = new NativeDataSource();
			source.Provider = "Mono.Data.Sqlite";
			source.ConnectionString = "Data Source=" + db;
			// The inner query yields ages 40, 40 and 30, so @age = 40 gives two rows and two
			// pages.
			source.Sql = "select 1 from (select 40 as age union all select 40 union all select 30) where age = @age";
			report.Page.Sections[1].DataSource = source;
			// No value: no rows, the detail prints once.
			Assert.Equal(1, PrintPages(report));

			// The handler sets the parameter at the start of each printing, before the detail
			// reads its query.
			report.BeginPrint += new ReportBeginPrint(SetAge);
			Assert.Equal(2, PrintPages(report));
			Assert.Empty(report.DiagnosticMessages);
		}

		private void SetAge(object sender, ReportBeginPrintEventArgs e)
		{
			// BeginPrint is raised while PrintPages runs, and that counts as previewing.
			Assert.True(((Report)sender).IsPrewiewing);
			((ISqlParametersSupplied)((Report)sender).Page.Sections[1].DataSource).SetParameter("@age", 40);
		}

		[Fact]
		public void DataSourceThatCannotConnectGivesAnErrorAndEndsThePrinting()
		{
			Report report = NewReport(100, 100, 100);
			OleDbDataSource source = new OleDbDataSource();
			source.ConnectionString = "Provider=Nothing;Data Source=nowhere";
			source.Sql = "select * from t";
			report.Page.Sections[1].DataSource = source;
			bool ended = false;
			// The handler records whether the failed connection had left exactly one message by
			// the time printing ended.
			report.EndPrint += delegate(object sender, ReportEndPrintEventArgs e) { ended = ((Report)sender).DiagnosticMessages.Length == 1; };

			Assert.Equal(1, PrintPages(report));
			Assert.True(ended);
			Assert.Equal(ReportMessageLevel.Error, report.DiagnosticMessages[0].Level);
			// The message names the section whose data source failed.
			Assert.StartsWith("Section Detail: ", report.DiagnosticMessages[0].Message);
		}

		[Fact]
		public void ScriptErrorIsReportedWithItsLine()
		{
			Report report = new Report();
			report.Page.Script = "public void F(Section s)\n{\n\tint x = ;\n}";
			// A report with script text needs compiling, and a failed compile leaves it in that
			// state.
			Assert.True(report.NeedCompile);
			Assert.False(report.CompileScript());
			Assert.True(report.NeedCompile);
			ReportMessage message = report.DiagnosticMessages[0];
			Assert.Equal(ReportMessageLevel.Error, message.Level);
			Assert.Equal("\tint x = ;", report.GetScriptCode().Split('\n')[9]);
			Assert.StartsWith("Script line 10: ", message.Message);
		}

		[Fact]
		public void BeforePrintScriptMethodChangesWhatPrints()
		{
			Report report = NewReport(0, 100, 0);
			report.Page.Script = "int rows;\npublic void Grow(Section s)\n{\n\trows++;\n\ts.Height = rows <= 3 ? 900 : 100;\n}";
			report.Page.Sections[1].BeforePrint = "Grow";
			TableDataSource table = (TableDataSource)report.Page.Sections[1].DataSource;
			table.Columns = "A";
			table.Rows = "1\n2\n3";
			string file = ReportModelTests.TempFile(".mr6");
			report.SaveTo(file);

			Report loaded = new Report();
			// Loading with true leaves a report that no longer needs compiling.
			loaded.LoadFrom(file, true);
			Assert.False(loaded.NeedCompile);
			Report copy = new Report();
			loaded.CopyTo(copy);
			SetTestPage(copy);
			// three rows of 100 fit one page; grown to 900 they take a page each, in every printing
			Assert.Equal(3, PrintPages(copy));
			// Rows 1 to 3 grow to 900 and take a page each; if the rows counter carried over, the
			// second printing would see 4 to 6, keep 100 and fit one page, so 3 again shows it
			// restarts at zero.
			Assert.Equal(3, PrintPages(copy));
		}

		[Fact]
		public void ExporterWritesTheFilesNamedByItsFileName()
		{
			Report report = NewReport(0, 100, 0);
			TableDataSource table = (TableDataSource)report.Page.Sections[1].DataSource;
			table.Columns = "A";
			table.Rows = "1\n2";
			// the export compiles the script that grows each row to a page
			report.Page.Script = "public void Grow(Section s)\n{\n\ts.Height = 900;\n}";
			report.Page.Sections[1].BeforePrint = "Grow";
			PngExportManager exporter = new PngExportManager("/some/report.mr6");
			// The default file name is the report's path with a .png extension.
			Assert.Equal("/some/report.png", exporter.FileName);
			string file = ReportModelTests.TempFile(".png");
			exporter.FileName = file;

			report.Export(exporter);
			Assert.True(File.Exists(file));
			// Two rows grown to 900 make two pages, and the second page goes to a file with a _2
			// suffix before the extension.
			Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_2.png")));
			// The first four bytes must match the start of the PNG file signature.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new byte[] { File.ReadAllBytes(file)[0], File.ReadAllBytes(file)[1], File.ReadAllBytes(file)[2], File.ReadAllBytes(file)[3] });
		}
	}
}
