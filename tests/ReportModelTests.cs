/*
 * Checks the report model without printing: saving and loading every kind of object, updating the
 * older file format, free naming, designer actions, and reading rows from table and SQL data
 * sources. The helpers give each test a unique file in the temporary directory and the report's
 * second section. Saved files are compared with GetSource, so the file text and the in-memory
 * source must stay identical.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using NeoDataType.MyNeoReport;
using Xunit;

namespace MyNRDesigner.Tests
{
	public class ReportModelTests
	{
		/// <summary>
		/// The GUID in N format gives 32 hex digits with no hyphens, so tests do not share a file.
		/// </summary>
		internal static string TempFile(string extension)
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
		}

		/// <summary>
		/// Index 1 is the detail only while the report has no group section.
		/// </summary>
		internal static Section Detail(Report report)
		{
			return report.Page.Sections[1];
		}

		[Fact]
		public void EveryObjectKindRoundTripsThroughTheFile()
		{
			Report report = new Report();
			report.Page.Script = "public void Grow(Section s)\n{\n\ts.Height = 300;\n}";
			// The group goes in at index 1, which moves the detail to index 2 and the footer to
			// index 3.
			report.Page.ActionManager.ManageAction("AddGroup");
			((GroupSection)report.Page.Sections[1]).GroupField = "City";
			report.Configuration.ReferencedFiles.Add("System.Xml");
			Section detail = report.Page.Sections[2];
			detail.BeforePrint = "Grow";
			TableDataSource table = (TableDataSource)detail.DataSource;
			table.Columns = "City;Name";
			table.Rows = "Rome;Ann\nOslo;Bob";
			TextItem text = new TextItem();
			text.Name = "Title";
			text.X = 12;
			text.Text = "Hello <&>";
			detail.AddItem(text);
			FieldItem field = new FieldItem();
			field.Field = "Name";
			detail.AddItem(field);
			PictureItem picture = new PictureItem();
			picture.Image = new Bitmap(3, 2);
			report.Page.Sections[0].AddItem(picture);
			NativeDataSource native = new NativeDataSource();
			native.Provider = "Mono.Data.Sqlite";
			native.Sql = "select * from t where a = @a";
			report.Page.Sections[0].DataSource = native;
			// Header, detail and footer now each hold a different kind of source and the group
			// holds none, so loading must restore each one in its place.
			report.Page.Sections[3].DataSource = new OleDbDataSource();

			string file = TempFile(".mr6");
			report.SaveTo(file);
			// The file holds exactly the text that GetSource returns.
			Assert.Equal(report.GetSource(), File.ReadAllText(file));
			Report loaded = new Report();
			loaded.LoadFrom(file, false);

			Assert.Equal(report.GetSource(), loaded.GetSource());
			Assert.Equal(file, loaded.FileName);
			Section loadedDetail = loaded.Page.Sections[2];
			// The markup characters in the text come back unchanged.
			Assert.Equal("Hello <&>", ((TextItem)loadedDetail.Items[0]).Text);
			Assert.Equal(12, loadedDetail.Items[0].X);
			// Loading links each item back to its own section.
			Assert.Same(loadedDetail, loadedDetail.Items[1].Section);
			Assert.Equal("Oslo;Bob", ((TableDataSource)loadedDetail.DataSource).Rows.Split('\n')[1]);
			Assert.Equal(new Size(3, 2), ((PictureItem)loaded.Page.Sections[0].Items[0]).Image.Size);
			Assert.IsType<GroupSection>(loaded.Page.Sections[1]);
			// The added group has no data source of its own, and loading does not give it one.
			Assert.Null(loaded.Page.Sections[1].DataSource);
			Assert.IsType<OleDbDataSource>(loaded.Page.Sections[3].DataSource);
			Assert.Equal(report.Page.Script, loaded.Page.Script);
		}

		[Fact]
		public void OldFormatIsUpdatedIntoAnMr6FileBesideIt()
		{
			string old = TempFile(".mr5");
			// A version 5 file with one section holding one text item.
			File.WriteAllText(old, "<MyNeoReport Version=\"5\"><Object Type=\"NeoDataType.MyNeoReport.Page\">"
				+ "<Object Type=\"NeoDataType.MyNeoReport.Section\" Name=\"Body\" Height=\"40\">"
				+ "<Object Type=\"NeoDataType.MyNeoReport.TextItem\" Name=\"T1\" Text=\"old\" Y=\"7\" />"
				+ "</Object></Object></MyNeoReport>");
			ReportUpdater updater = new ReportUpdater(old);
			Assert.True(updater.NeedUpdate);
			// The updated file sits beside the old one, with the .mr6 extension.
			Assert.Equal(Path.ChangeExtension(old, ".mr6"), updater.UpdatedFileName);
			updater.Update();

			Report report = new Report();
			report.LoadFrom(updater.UpdatedFileName, false);
			Section body = report.Page.Sections[0];
			Assert.Equal("Body", body.Name);
			Assert.Equal(40, body.Height);
			Assert.Equal("old", ((TextItem)body.Items[0]).Text);
			Assert.Equal(7, body.Items[0].Y);
			// A file already in the new format needs no update.
			Assert.False(new ReportUpdater(updater.UpdatedFileName).NeedUpdate);
		}

		[Fact]
		public void GetFreeNameTakesTheFirstNumberNotTaken()
		{
			Section section = new Section();
			Assert.Equal("TextItem1", CollectionManager.GetFreeName(section.Items, "TextItem"));
			foreach (string name in new string[] { "TextItem1", "TextItem3" })
			{
				TextItem item = new TextItem();
				item.Name = name;
				section.AddItem(item);
			}
			// With 1 and 3 taken, the search from 1 stops at 2 rather than going past the highest
			// number to 4.
			Assert.Equal("TextItem2", CollectionManager.GetFreeName(section.Items, "TextItem"));
		}

		[Fact]
		public void ActionsChangeThePageAndItsItems()
		{
			Report report = new Report();
			report.Page.ActionManager.ManageAction("AddGroup");
			report.Page.ActionManager.ManageAction("AddGroup");
			Section[] sections = report.Page.Sections;
			// Each added group goes after the earlier ones and before the detail.
			Assert.Equal(new string[] { "Header", "Group1", "Group2", "Detail", "Footer" },
				Array.ConvertAll<Section, string>(sections, delegate(Section s) { return s.Name; }));
			// Removing Group1 takes it out of the page and clears its page link, leaving Header,
			// Group2, Detail and Footer.
			sections[1].ActionManager.ManageAction("Remove");
			Assert.Equal(4, report.Page.Sections.Length);
			Assert.Null(sections[1].Page);

			Section detail = report.Page.Sections[2];
			TextItem item = new TextItem();
			item.Name = "TextItem1";
			item.Text = "copy me";
			detail.AddItem(item);
			// Duplicate appends a copy that has the same text and the next free name.
			item.ActionManager.ManageAction("Duplicate");
			TextItem copy = (TextItem)detail.Items[1];
			Assert.Equal("TextItem2", copy.Name);
			Assert.Equal("copy me", copy.Text);

			Section footer = report.Page.Sections[3];
			// Moving the item takes it out of the detail's items and adds it to the footer's.
			copy.MoveToSection(footer);
			Assert.Same(footer, copy.Section);
			Assert.Equal(1, detail.Items.Count);
			Assert.Same(copy, footer.Items[0]);

			item.ActionManager.ManageAction("Remove");
			Assert.Equal(0, detail.Items.Count);
		}

		[Fact]
		public void TableDataSourceGivesItsRows()
		{
			TableDataSource table = new TableDataSource();
			table.Columns = "City; Name";
			// The space after the semicolon is dropped from the column name, blank and trailing
			// lines give no row, and the field beyond the two columns is ignored, which leaves 2
			// rows.
			table.Rows = "Rome;Ann\r\n\r\nOslo;Bob;extra\n";
			DataTable rows = table.ReadData();
			Assert.Equal(2, rows.Rows.Count);
			Assert.Equal("Name", rows.Columns[1].ColumnName);
			Assert.Equal("Bob", rows.Rows[1]["Name"]);
		}

		[Fact]
		public void NativeDataSourcePassesParametersToTheQuery()
		{
			string db = TempFile(".db");
			DbProviderFactory factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
			using (DbConnection connection = factory.CreateConnection())
			{
				connection.ConnectionString = "Data Source=" + db;
				connection.Open();
				DbCommand command = connection.CreateCommand();
				command.CommandText = "create table people (name text, age integer); insert into people values ('Ann', 30); insert into people values ('Bob', 40); insert into people values ('O''Hara', 40);";
				command.ExecuteNonQuery();
			}
			NativeDataSource source = new NativeDataSource();
			source.Provider = "Mono.Data.Sqlite";
			source.ConnectionString = "Data Source=" + db;
			// '@x' inside quotes is literal text, so only @age and @name count as parameters, in
			// the order they appear.
			source.Sql = "select name from people where age = @age and name <> '@x' and name <> @name order by name";
			Assert.Equal(new string[] { "@age", "@name" }, source.GetParametersName());
			source.SetParameter("@age", "40");
			// The name value is bound whole, quotes included, so it equals no stored name and
			// leaves the filter unchanged.
			source.SetParameter("@name", "Ann' or '1'='1");

			DataTable rows = source.ReadData();
			// Age 40 gives Bob and O'Hara in name order, so the string "40" still matches the
			// integer column.
			Assert.Equal(2, rows.Rows.Count);
			Assert.Equal("Bob", rows.Rows[0]["name"]);
			Assert.Equal("O'Hara", rows.Rows[1]["name"]);
		}
	}
}
