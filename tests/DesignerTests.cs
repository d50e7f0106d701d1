/*
 * Drives the whole designer window through DesignerDriver: startup, open, save, new, close, tree
 * and grid selection, option buttons, undo, preview, printing, export and settings. Report files
 * are written under unique names in the folder the file dialogs open in, so a Press answer can
 * type just that path. Each step that opens a modal dialog runs inside DesignerDriver.Run, with
 * one Reply or Press answer per dialog in the order they appear; any other dialog fails the test.
 * Custom items and exporters come from small libraries compiled at run time with
 * CSharpCodeProvider. Tests that change persisted settings restore them in finally blocks.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp;
using NeoDataType.MyNeoReport;
using NeoDataType.MyNeoReport.UI;
using Xunit;

namespace MyNRDesigner.Tests
{
	public class DesignerTests
	{
		/// <summary>A report file with a text item "Title" in the header, a picture "Pic" in the detail and a group.</summary>
		private static string SampleReport()
		{
			// Group insertion shifts the sections, so the saved report reads Header, Group1,
			// Detail, Footer. Pic is then in section 2 and Footer is section 3, as later tests
			// index them.
			Report report = new Report();
			TextItem title = new TextItem();
			title.Name = "Title";
			title.X = 20;
			title.Y = 10;
			report.Page.Sections[0].AddItem(title);
			PictureItem picture = new PictureItem();
			picture.Name = "Pic";
			report.Page.Sections[1].AddItem(picture);
			report.Page.ActionManager.ManageAction("AddGroup");
			// The file goes in the dialog folder, so the designer's open and save dialogs can
			// reach it by the name typed into them.
			string file = DesignerDriver.NewFile(".mr6");
			report.SaveTo(file);
			return file;
		}

		private static ArrayList Texts(TreeNodeCollection nodes)
		{
			ArrayList texts = new ArrayList();
			foreach (TreeNode node in nodes)
			{
				texts.Add(node.Text);
			}
			return texts;
		}

		/// <summary>
		/// The designer's own PageControl is no test subclass, so its protected mouse handlers are
		/// reached through reflection on Control.
		/// </summary>
		private static void Mouse(PageControl page, string method, int x, int y)
		{
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(page, new object[] { new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		[Fact]
		public void StartsWithANewReport()
		{
			// A new report has Header, Detail and Footer, with the Detail data source as Detail's
			// first child. The title ends in " - " because no file name is set yet.
			using (DesignerDriver d = new DesignerDriver(null))
			{
				TreeNode page = d.Tree.Nodes[0];
				Assert.Equal("Page", page.Text);
				Assert.Equal(new object[] { "Header", "Detail", "Footer" }, Texts(page.Nodes).ToArray());
				Assert.Equal("TableDataSource", page.Nodes[1].Nodes[0].Text);
				Assert.Equal("MyNeoReport Designer v 6.0.0 (Engine v 6.0.0) - ", d.Form.Text);
				Assert.Same(d.Report.Page, d.Grid.SelectedObject);
				Assert.Contains("~assembly:NeoDataType.MyNeoReport.dll", File.ReadAllText(Application.StartupPath + "\\myneoreport.txt"));
			}
			// a release file that cannot be written, as in a read-only folder, does not stop the start
			string release = Application.StartupPath + "\\myneoreport.txt";
			// Replacing the release file with a directory of the same name makes writing it fail.
			File.Delete(release);
			Directory.CreateDirectory(release);
			try
			{
				using (DesignerDriver d = new DesignerDriver(null))
				{
					Assert.Equal("Page", d.Tree.Nodes[0].Text);
				}
			}
			finally
			{
				// Removes the directory, so later starts can write the release file again.
				Directory.Delete(release);
			}
		}

		[Fact]
		public void ErrorOnTheWindowThreadIsShown()
		{
			// Calls Program's private exception handler directly. Run passes only if exactly one
			// dialog titled "Unattended Error!" appears and is answered.
			MethodInfo handler = typeof(Program).GetMethod("ThreadException", BindingFlags.NonPublic | BindingFlags.Static);
			DesignerDriver.Run(delegate { handler.Invoke(null, new object[] { null, new System.Threading.ThreadExceptionEventArgs(new IOException("disk full")) }); },
				DesignerDriver.Reply("Unattended Error!", DialogResult.OK));
		}

		[Fact]
		public void StartsWithTheReportGivenAsArgument()
		{
			string file = SampleReport();
			using (DesignerDriver d = new DesignerDriver(file))
			{
				TreeNode page = d.Tree.Nodes[0];
				// The group appears between Header and Detail; Header lists its data source before
				// Title, and the new group has no children.
				Assert.Equal(new object[] { "Header", "Group1", "Detail", "Footer" }, Texts(page.Nodes).ToArray());
				Assert.Equal(new object[] { "TableDataSource", "Title" }, Texts(page.Nodes[0].Nodes).ToArray());
				Assert.Empty(page.Nodes[1].Nodes);
				Assert.EndsWith(") - " + file, d.Form.Text);
			}

			// a file that fails to load leaves a new report, which is not saved over it
			File.WriteAllText(file, "<MyNeoReport");
			DesignerDriver broken = null;
			// The load error dialog opens while the driver constructs and shows the form, so
			// construction itself runs inside Run. The driver is captured for use after it.
			DesignerDriver.Run(delegate { broken = new DesignerDriver(file); }, DesignerDriver.Reply("Load report", DialogResult.OK));
			using (broken)
			{
				Assert.Equal("Page", broken.Tree.Nodes[0].Text);
				// Save on the fallback new report asks for a file name through a dialog of any
				// title. Cancelling it must leave the broken file untouched.
				DesignerDriver.Run(delegate { broken.Toolbar("tsbSaveReport"); }, DesignerDriver.Reply(null, DialogResult.Cancel));
				Assert.Equal("<MyNeoReport", File.ReadAllText(file));
			}
		}

		[Fact]
		public void NewAsksToSaveAChangedReport()
		{
			using (DesignerDriver d = new DesignerDriver(null))
			{
				// The option adds an item to Detail and marks the report changed, shown by "*" at
				// the end of the title.
				d.ClickNode(d.Report.Page.Sections[1], false);
				d.ClickOption("Drag TextItem");
				Assert.EndsWith("*", d.Form.Text);
				// Yes to the warning opens a save dialog; cancelling it aborts the New, so the
				// added item stays.
				DesignerDriver.Run(delegate { d.Toolbar("tsbNewReport"); }, DesignerDriver.Reply("Warning!", DialogResult.Yes), DesignerDriver.Reply(null, DialogResult.Cancel));
				Assert.Equal(1, d.Report.Page.Sections[1].Items.Count);
				// No discards the changes, so the report is replaced by a new one with no file
				// name and no star.
				DesignerDriver.Run(delegate { d.Toolbar("tsbNewReport"); }, DesignerDriver.Reply("Warning!", DialogResult.No));
				Assert.Equal(0, d.Report.Page.Sections[1].Items.Count);
				Assert.EndsWith(" - ", d.Form.Text);
			}
		}

		[Fact]
		public void OpenReadsAReportAndConvertsAnOldOne()
		{
			string file = SampleReport();
			string old = DesignerDriver.NewFile(".mr5");
			// A minimal old-format file with a single section named Body.
			File.WriteAllText(old, "<MyNeoReport><Object Type=\"NeoDataType.MyNeoReport.Page\"><Object Type=\"NeoDataType.MyNeoReport.Section\" Name=\"Body\" /></Object></MyNeoReport>");
			using (DesignerDriver d = new DesignerDriver(null))
			{
				DesignerDriver.Run(delegate { d.Toolbar("tsbOpenReport"); }, DesignerDriver.Press("Open MyNeoReport", file, "Open"));
				Assert.Equal(file, d.Report.FileName);
				// Nodes[0] is Page and its first child Header, whose second child after the data
				// source is Title.
				Assert.Equal("Title", d.Tree.Nodes[0].Nodes[0].Nodes[1].Text);

				// Opening the .mr5 also shows an "Open report" notice. The report then takes the
				// same base name with .mr6, and that file exists on disk afterward.
				DesignerDriver.Run(delegate { d.Toolbar("tsbOpenReport"); },
					DesignerDriver.Press("Open MyNeoReport", old, "Open"),
					DesignerDriver.Reply("Open report", DialogResult.OK));
				Assert.Equal(Path.ChangeExtension(old, ".mr6"), d.Report.FileName);
				Assert.True(File.Exists(d.Report.FileName));
				Assert.Equal("Body", d.Tree.Nodes[0].Nodes[0].Text);

				// a changed report is kept when the user cancels the question to save it
				d.ClickNode(d.Report.Page.Sections[0], false);
				d.ClickOption("Drag TextItem");
				// Cancel on the save warning aborts the open and keeps the changed report in
				// place.
				DesignerDriver.Run(delegate { d.Toolbar("tsbOpenReport"); }, DesignerDriver.Reply("Warning!", DialogResult.Cancel));
				Assert.Equal(1, d.Report.Page.Sections[0].Items.Count);

				// a file that fails to load leaves the current report, saved under its own name
				string broken = DesignerDriver.NewFile(".mr6");
				File.WriteAllText(broken, "<MyNeoReport");
				// The answers run in order: decline to save, pick the broken file, then
				// acknowledge the load error.
				DesignerDriver.Run(delegate { d.Toolbar("tsbOpenReport"); },
					DesignerDriver.Reply("Warning!", DialogResult.No),
					DesignerDriver.Press("Open MyNeoReport", broken, "Open"),
					DesignerDriver.Reply("Load report", DialogResult.OK));
				// Runs outside Run because the report already has its converted .mr6 name, so it
				// saves there without a dialog. TextItem1 in that file shows the kept report was
				// written, not the broken one.
				d.Toolbar("tsbSaveReport");
				Assert.Equal("<MyNeoReport", File.ReadAllText(broken));
				Assert.Contains("TextItem1", File.ReadAllText(Path.ChangeExtension(old, ".mr6")));
			}
		}

		[Fact]
		public void SaveAndSaveAsWriteTheReport()
		{
			string file = SampleReport();
			string other = DesignerDriver.NewFile(".mr6");
			using (DesignerDriver d = new DesignerDriver(file))
			{
				// Section 2 of the sample is Detail, because the group sits before it.
				d.ClickNode(d.Report.Page.Sections[2], false);
				d.ClickOption("Drag FieldItem");
				d.Toolbar("tsbSaveReport");
				// A successful save clears the changed marker from the title.
				Assert.False(d.Form.Text.EndsWith("*"));
				Assert.Contains("NeoDataType.MyNeoReport.FieldItem", File.ReadAllText(file));

				// Save As is reached through its menu item. The typed path makes the report write
				// there and take that file name.
				DesignerDriver.Run(delegate { ((ToolStripMenuItem)d.Get("saveReportAsMenuItem")).PerformClick(); },
					DesignerDriver.Press(null, other, "Save"));
				Assert.Equal(File.ReadAllText(file), File.ReadAllText(other));
				Assert.Equal(other, d.Report.FileName);
			}

			// a report from a file of another extension is saved, once confirmed, into an .mr6 beside it
			string rpt = Path.ChangeExtension(other, ".rpt");
			File.Copy(other, rpt);
			using (DesignerDriver d = new DesignerDriver(rpt))
			{
				d.ClickNode(d.Report.Page.Sections[2], false);
				d.ClickOption("Drag TextItem");
				// The .rpt keeps its old content, while the confirmed save writes to the full file
				// name with ".mr6" appended, as in "x.rpt.mr6".
				DesignerDriver.Run(delegate { d.Toolbar("tsbSaveReport"); }, DesignerDriver.Reply("Warning!", DialogResult.Yes));
				Assert.Equal(File.ReadAllText(other), File.ReadAllText(rpt));
				Assert.Contains("NeoDataType.MyNeoReport.TextItem", File.ReadAllText(rpt + ".mr6"));
			}
		}

		[Fact]
		public void SelectionInTreeAndPageIsEditedInTheGrid()
		{
			using (DesignerDriver d = new DesignerDriver(SampleReport()))
			{
				ItemBase title = d.Report.Page.Sections[0].Items[0];
				PageControl page = (PageControl)d.Get("_pageControl");
				// With the band offsets of the design surface, Title at (20,10) covers screen
				// (30,38) to (130,58), so (35,40) hits it.
				Mouse(page, "OnMouseDown", 35, 40);
				Mouse(page, "OnMouseUp", 35, 40);
				Assert.Equal(new object[] { title }, d.Tree.SelectedItems);
				Assert.Same(title, d.Grid.SelectedObject);

				// Selecting Page first means the grid's change to Title comes from the tree click,
				// not from the earlier surface click.
				d.ClickNode(d.Report.Page, false);
				d.ClickNode(title, false);
				Assert.Same(title, d.Grid.SelectedObject);
				Assert.Equal("Title", ((Label)d.Get("lblSelectedObject")).Text);
				// A rename made through the grid reaches the item, its tree node text and the
				// changed marker.
				d.EditProperty("Name", "Heading");
				Assert.Equal("Heading", title.Name);
				Assert.Equal("Heading", d.Tree.GetNode(title).Text);
				Assert.EndsWith("*", d.Form.Text);
			}
		}

		[Fact]
		public void GridEditRepaintsTheDesignSurface()
		{
			using (DesignerDriver d = new DesignerDriver(SampleReport()))
			{
				PageControl page = (PageControl)d.Get("_pageControl");
				d.ClickNode(d.Report.Page.Sections[0].Items[0], false);
				Application.DoEvents();
				// The handler is attached after the earlier pumping, so only repaints caused by
				// the edit are counted.
				int paints = 0;
				page.Paint += delegate { paints++; };
				d.EditProperty("X", 40);
				// Pumps messages for up to about one second (50 x 20 ms), stopping at the first
				// paint.
				for (int i = 0; i < 50 && paints == 0; i++)
				{
					Application.DoEvents();
					System.Threading.Thread.Sleep(20);
				}
				Assert.True(paints > 0);
			}
		}

		[Fact]
		public void SectionOptionsAddItems()
		{
			using (DesignerDriver d = new DesignerDriver(null))
			{
				Section detail = d.Report.Page.Sections[1];
				d.ClickNode(detail, false);
				Assert.Equal(new object[] { "Drag TextItem", "Drag PictureItem", "Drag FieldItem" }, d.Options().ToArray());
				// Two clicks add FieldItem1 and FieldItem2; the new report's Detail starts with no
				// items.
				d.ClickOption("Drag FieldItem");
				d.ClickOption("Drag FieldItem");
				Assert.Equal("FieldItem2", detail.Items[1].Name);
				Assert.IsType<FieldItem>(detail.Items[1]);
				Assert.NotNull(d.Tree.GetNode(detail.Items[1]));

				// with two sections selected, each gets one item
				Section footer = d.Report.Page.Sections[2];
				d.ClickNode(footer, false);
				// A plain click on Footer, then Ctrl on Detail, selects both, so one option click
				// adds one TextItem to each.
				d.ClickNode(detail, true);
				d.ClickOption("Drag TextItem");
				Assert.Equal(3, detail.Items.Count);
				Assert.Equal(1, footer.Items.Count);
			}
		}

		[Fact]
		public void ItemOptionsRemoveDuplicateMoveAndBrowseForImage()
		{
			string png = DesignerDriver.NewFile(".png");
			new Bitmap(5, 4).Save(png, System.Drawing.Imaging.ImageFormat.Png);
			using (DesignerDriver d = new DesignerDriver(SampleReport()))
			{
				Section header = d.Report.Page.Sections[0];
				ItemBase title = header.Items[0];
				d.ClickNode(title, false);
				Assert.Equal(new object[] { "Remove", "Duplicate", "Move to section..." }, d.Options().ToArray());
				// The copy is appended after Title under the next free default name.
				d.ClickOption("Duplicate");
				Assert.Equal("TextItem1", header.Items[1].Name);
				Assert.NotNull(d.Tree.GetNode(header.Items[1]));

				d.ClickNode(title, false);
				// Press selects "Footer" in the dialog's list before OK. Footer is section 3
				// because of the sample's group.
				DesignerDriver.Run(delegate { d.ClickOption("Move to section..."); }, DesignerDriver.Press("Move to section", "Footer", "OK"));
				Assert.Same(d.Report.Page.Sections[3], title.Section);

				d.ClickNode(title, false);
				// Removal detaches the item from its section and drops its tree node.
				d.ClickOption("Remove");
				Assert.Null(title.Section);
				Assert.Null(d.Tree.GetNode(title));

				PictureItem picture = (PictureItem)d.Report.Page.Sections[2].Items[0];
				d.ClickNode(picture, false);
				// The picture's options include an image browser; the chosen 5x4 file becomes its
				// image, and the grid keeps showing the picture.
				DesignerDriver.Run(delegate { d.ClickOption("Browse for image..."); }, DesignerDriver.Press("Open", png, "Open"));
				Assert.Equal(new Size(5, 4), picture.Image.Size);
				Assert.Same(picture, d.Grid.SelectedObject);
			}
		}

		[Fact]
		public void PageOptionsAddAGroupAndCustomItems()
		{
			string library = DesignerDriver.NewFile(".dll");
			// Builds a library with a TextItem subclass into the dialog folder, so the add-library
			// dialog can open it by path.
			CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", typeof(Report).Assembly.Location }, library);
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "namespace Custom { public class StampItem : NeoDataType.MyNeoReport.TextItem { } }");
			Assert.False(results.Errors.HasErrors);
			using (DesignerDriver d = new DesignerDriver(null))
			{
				d.ClickNode(d.Report.Page, false);
				Assert.Equal(new object[] { "Add group", "Add custom items..." }, d.Options().ToArray());
				d.ClickOption("Add group");
				Assert.EndsWith("*", d.Form.Text);
				Assert.IsType<GroupSection>(d.Report.Page.Sections[1]);
				Assert.Equal("Group1", d.Tree.Nodes[0].Nodes[1].Text);

				d.ClickNode(d.Report.Page, false);
				// Three dialogs are answered in order: the library list's Add..., the file
				// chooser, then Close on the list again.
				DesignerDriver.Run(delegate { d.ClickOption("Add custom items..."); },
					DesignerDriver.Press("Custom items libraries", null, "Add..."),
					DesignerDriver.Press("Add a library", library, "Open"),
					DesignerDriver.Press("Custom items libraries", null, "Close"));
				Assert.Equal(new object[] { library }, d.Report.Configuration.ReferencedFiles.ToArray());
				d.ClickNode(d.Report.Page.Sections[2], false);
				// After the group insertion, section 2 is Detail, whose options now offer the
				// custom item type.
				Assert.Contains("Drag StampItem", d.Options().ToArray());
			}
		}

		[Fact]
		public void DataSourceOptionsChangeItsType()
		{
			using (DesignerDriver d = new DesignerDriver(null))
			{
				Section detail = d.Report.Page.Sections[1];
				d.ClickNode(detail.DataSource, false);
				Assert.Equal(new object[] { "Use Database", "Use Native Provider" }, d.Options().ToArray());
				// Yes to the warning replaces Detail's data source, and the tree node under Detail
				// is renamed to match.
				DesignerDriver.Run(delegate { d.ClickOption("Use Database"); }, DesignerDriver.Reply("Warning!", DialogResult.Yes));
				Assert.IsType<OleDbDataSource>(detail.DataSource);
				Assert.EndsWith("*", d.Form.Text);
				Assert.Equal("OleDbDataSource", d.Tree.GetNode(detail).Nodes[0].Text);

				d.ClickNode(detail.DataSource, false);
				DesignerDriver.Run(delegate { d.ClickOption("Use Native Provider"); }, DesignerDriver.Reply("Warning!", DialogResult.Yes));
				Assert.IsType<NativeDataSource>(detail.DataSource);
				d.ClickNode(detail.DataSource, false);
				// Declining the warning keeps the current data source type.
				DesignerDriver.Run(delegate { d.ClickOption("Use Table"); }, DesignerDriver.Reply("Warning!", DialogResult.No));
				Assert.IsType<NativeDataSource>(detail.DataSource);
			}
		}

		[Fact]
		public void UndoAndRedoAPropertyEditAndADrag()
		{
			using (DesignerDriver d = new DesignerDriver(SampleReport()))
			{
				ItemBase title = d.Report.Page.Sections[0].Items[0];
				d.ClickNode(title, false);
				// A grid edit goes onto the undo stack, and undo restores the value while the grid
				// keeps the item.
				d.EditProperty("X", 40);
				d.Toolbar("tsbUndo");
				Assert.Equal(20, title.X);
				Assert.Same(title, d.Grid.SelectedObject);
				d.Toolbar("tsbRedo");
				Assert.Equal(40, title.X);

				PageControl page = (PageControl)d.Get("_pageControl");
				// Title now starts at X 40, so on screen it spans x 50..150 and (55,40) hits it. A
				// move of (10,5) drags it from (40,10) to (50,15).
				Mouse(page, "OnMouseDown", 55, 40);
				Mouse(page, "OnMouseMove", 65, 45);
				Mouse(page, "OnMouseUp", 65, 45);
				Assert.Equal(new Point(50, 15), new Point(title.X, title.Y));
				d.Toolbar("tsbUndo");
				Assert.Equal(new Point(40, 10), new Point(title.X, title.Y));
				d.Toolbar("tsbRedo");
				Assert.Equal(new Point(50, 15), new Point(title.X, title.Y));
				// After redoing the last undone step nothing is left to redo, so the button turns
				// off.
				Assert.False(((ToolStrip)d.Get("reportToolbar")).Items["tsbRedo"].Enabled);
			}
		}

		[Fact]
		public void PreviewAsksParametersAndListsDiagnostics()
		{
			Report report = new Report();
			// Header gets a database source with only a query. Detail gets an SQLite source whose
			// query takes an @age parameter, so previewing asks for parameters.
			OleDbDataSource broken = new OleDbDataSource();
			broken.Sql = "select 1";
			report.Page.Sections[0].DataSource = broken;
			NativeDataSource native = new NativeDataSource();
			native.Provider = "Mono.Data.Sqlite";
			native.ConnectionString = "Data Source=" + DesignerDriver.NewFile(".db");
			native.Sql = "select @age";
			report.Page.Sections[1].DataSource = native;
			string file = DesignerDriver.NewFile(".mr6");
			report.SaveTo(file);
			using (DesignerDriver d = new DesignerDriver(file))
			{
				ListView messages = (ListView)d.Get("messageList");
				// The preview asks for the parameter and then lists a message for the Header
				// source. The column header "1 Message" shows the count.
				DesignerDriver.Run(delegate { d.Toolbar("tsbPreview"); }, DesignerDriver.Press("Parameters", null, "OK"));
				Assert.StartsWith("Section Header: ", messages.Items[0].Text);
				Assert.Equal("1 Message", messages.Columns[0].Text);
				// Copies the open forms first, because closing a form changes
				// Application.OpenForms during the loop.
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					if (f.Text.StartsWith("Preview - "))
					{
						f.Close();
					}
				}

				// Switching to the preview tab runs the preview again, with the same parameter
				// question and message.
				DesignerDriver.Run(delegate { ((TabControl)d.Get("designerTabs")).SelectedIndex = 1; }, DesignerDriver.Press("Parameters", null, "OK"));
				Assert.StartsWith("Section Header: ", messages.Items[0].Text);
			}
		}

		[Fact]
		public void SelectPrinterShowsTheChosenPrinter()
		{
			using (DesignerDriver d = new DesignerDriver(null))
			{
				ToolStripMenuItem item = (ToolStripMenuItem)d.Get("selectPrinterMenuItem");
				DesignerDriver.Run(delegate { item.PerformClick(); }, DesignerDriver.Reply("Print", DialogResult.OK));
				// After the print dialog the menu item names the report's printer.
				Assert.Equal("Set printer... [" + d.Report.Engine.PrinterSettings.PrinterName + "]", item.Text);

				// the preview's copy prints on the printer chosen for the report (stubs/printer's second queue)
				d.Report.Engine.PrinterSettings.PrinterName = "PDF2";
				((TabControl)d.Get("designerTabs")).SelectedIndex = 1;
				Assert.Equal("PDF2", ((Preview)d.Get("_preview")).Report.Engine.PrinterSettings.PrinterName);
			}
		}

		[Fact]
		public void ExportWritesTheChosenFile()
		{
			string target = DesignerDriver.NewFile(".png");
			using (DesignerDriver d = new DesignerDriver(null))
			{
				ToolStripItem exporter = ((ToolStripMenuItem)d.Get("exportToMenuItem")).DropDownItems[0];
				Assert.Equal("PNG images", exporter.Text);
				DesignerDriver.Run(delegate { exporter.PerformClick(); },
					DesignerDriver.Press(null, target, "Save"));
				// PNG files start with the byte 0x89, so the first byte shows a PNG was written.
				Assert.Equal(0x89, File.ReadAllBytes(target)[0]);
			}

			// an exporter of a library the report names by file name, beside the report
			string library = DesignerDriver.NewFile(".dll");
			CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", "System.Drawing.dll", typeof(Report).Assembly.Location }, library);
			// The compiled exporter writes the number of previewed pages as text into the chosen
			// file.
			Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "namespace Custom { public class CountExportManager : NeoDataType.MyNeoReport.ExportManagerBase {"
				+ " public CountExportManager(string fileName) : base(fileName) { } public override string Text { get { return \"Page count\"; } }"
				+ " protected override void Export(System.Drawing.Printing.PreviewPageInfo[] pages) { System.IO.File.WriteAllText(FileName, pages.Length.ToString()); } } }").Errors.HasErrors);
			Report report = new Report();
			// Only the file name is stored; the library sits in the same folder as the report.
			report.Configuration.ReferencedFiles.Add(Path.GetFileName(library));
			string file = DesignerDriver.NewFile(".mr6");
			report.SaveTo(file);
			target = DesignerDriver.NewFile(".txt");
			using (DesignerDriver d = new DesignerDriver(file))
			{
				ToolStripItem exporter = ((ToolStripMenuItem)d.Get("exportToMenuItem")).DropDownItems[1];
				Assert.Equal("Page count", exporter.Text);
				DesignerDriver.Run(delegate { exporter.PerformClick(); }, DesignerDriver.Press(null, target, "Save"));
				// An empty report previews as one page, so the exporter writes "1".
				Assert.Equal("1", File.ReadAllText(target));

				// a cancelled dialog exports nothing
				File.Delete(target);
				DesignerDriver.Run(delegate { exporter.PerformClick(); }, DesignerDriver.Reply(null, DialogResult.Cancel));
				Assert.False(File.Exists(target));
				// The report file still begins with its report markup.
				Assert.StartsWith("<MyNeoReport", File.ReadAllText(file));

				// a failure is shown
				DesignerDriver.Run(delegate { exporter.PerformClick(); },
					DesignerDriver.Press(null, Path.Combine(target, "page.txt"), "Save"),
					DesignerDriver.Reply("Export", DialogResult.OK));
			}
		}

		[Fact]
		public void OptionsChangeThePageDrawingAndTheTabs()
		{
			// Settings persist in a file, so the current values are kept and restored in finally
			// for later tests and runs.
			bool tabs = (bool)Settings.GetSetting("ShowAdvancedTabs");
			bool lines = (bool)Settings.GetSetting("DrawGuideLines");
			try
			{
				Settings.SetSetting("ShowAdvancedTabs", false);
				using (DesignerDriver d = new DesignerDriver(null))
				{
					TabControl tabControl = (TabControl)d.Get("designerTabs");
					Assert.Equal(2, tabControl.TabPages.Count);
					// The answer flips both check boxes on the Options dialog and presses OK.
					DesignerDriver.Run(delegate { d.Toolbar("tsbOptions"); }, delegate(Form dialog)
					{
						if (dialog.Text != "Options")
						{
							return false;
						}
						dialog.BeginInvoke(new MethodInvoker(delegate
						{
							foreach (Control c in dialog.Controls)
							{
								if (c is CheckBox && (c.Name == "chkShowAdvancedTabs" || c.Name == "chkDrawGuideLines"))
								{
									((CheckBox)c).Checked = !((CheckBox)c).Checked;
								}
							}
							((Button)dialog.Controls["btnOk"]).PerformClick();
						}));
						return true;
					});
					// Turning on advanced tabs adds two tabs (script and source), and guide line
					// drawing follows the flipped setting.
					Assert.Equal(4, tabControl.TabPages.Count);
					Assert.Equal(!lines, ((PageControl)d.Get("_pageControl")).DrawDesignGuideLines);
					Assert.Contains("ShowAdvancedTabs=True", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MyNRDesigner.settings")));
				}
			}
			finally
			{
				Settings.SetSetting("ShowAdvancedTabs", tabs);
				Settings.SetSetting("DrawGuideLines", lines);
			}
		}

		[Fact]
		public void ScriptAndSourceTabsShowTheReport()
		{
			bool tabs = (bool)Settings.GetSetting("ShowAdvancedTabs");
			Settings.SetSetting("ShowAdvancedTabs", true);
			try
			{
				using (DesignerDriver d = new DesignerDriver(null))
				{
					// At startup the grid shows the page, so this edits the page's script.
					d.EditProperty("Script", "int n;");
					TabControl tabControl = (TabControl)d.Get("designerTabs");
					tabControl.SelectedIndex = 2;
					string script = ((RichTextBox)d.Get("scriptTextbox")).Text;
					Assert.Contains("public class ReportScript", script);
					Assert.Contains("int n;", script);
					tabControl.SelectedIndex = 3;
					// Line endings are normalised before comparing, because the text box and
					// GetSource may differ in them.
					Assert.Equal(d.Report.GetSource().Replace("\r\n", "\n"), ((RichTextBox)d.Get("txtSource")).Text.Replace("\r\n", "\n"));
				}
			}
			finally
			{
				Settings.SetSetting("ShowAdvancedTabs", tabs);
			}
		}

		[Fact]
		public void ClosingWithUnsavedChangesAsksToSave()
		{
			using (DesignerDriver d = new DesignerDriver(null))
			{
				d.ClickNode(d.Report.Page.Sections[0], false);
				d.ClickOption("Drag TextItem");
				// Cancel on the close warning keeps the window open.
				DesignerDriver.Run(delegate { d.Form.Close(); }, DesignerDriver.Reply("Warning", DialogResult.Cancel));
				Assert.True(d.Form.Visible);
				// Yes opens a save dialog; cancelling it also cancels the close.
				DesignerDriver.Run(delegate { d.Form.Close(); }, DesignerDriver.Reply("Warning", DialogResult.Yes), DesignerDriver.Reply(null, DialogResult.Cancel));
				Assert.True(d.Form.Visible);
				// No discards the changes and lets the window close.
				DesignerDriver.Run(delegate { d.Form.Close(); }, DesignerDriver.Reply("Warning", DialogResult.No));
				Assert.False(d.Form.Visible);
			}
		}
	}
}
