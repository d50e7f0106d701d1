/*
 * Checks the report design surface and the script text box by feeding them synthetic input and
 * recording what they raise. SetControlKey writes Mono's X11 key state table by reflection, so
 * that Ctrl counts as held during a click. Surface logs each selection, mouse-down and drag event
 * as a string in the order raised. Its Click and Drag call the protected mouse handlers directly.
 * ShowSurface must run first: it adds items A and B to the first section, shows the surface
 * filling an 800x600 form and pumps messages, so the band layout the click coordinates rely on
 * exists.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using NeoDataType.MyNeoReport;
using NeoDataType.MyNeoReport.Forms;
using NeoDataType.MyNeoReport.UI;
using Xunit;

namespace MyNRDesigner.Tests
{
	public class DesignSurfaceTests
	{
		/// <summary>Presses or releases Ctrl in Mono's X11 keyboard state, which Control.ModifierKeys reads.</summary>
		internal static void SetControlKey(bool down)
		{
			Assembly forms = typeof(Form).Assembly;
			// GetType returns null when Mono's X11 driver type is absent, and the chained GetField
			// then throws, so these helpers run only under that driver.
			FieldInfo keyboardField = forms.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static);
			object keyboard = keyboardField.GetValue(null);
			byte[] table = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
			// The high bit marks a key as down, as in Win32 key state tables, and 0 releases it;
			// ControlKey's enum value doubles as the table index.
			table[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
		}

		private class Surface : PageControl
		{
			/// <summary>
			/// Tests compare the whole list with an expected array, so both the order of events and
			/// the exact string formats matter.
			/// </summary>
			public ArrayList Events = new ArrayList();

			public Surface()
			{
				this.ItemSelected += delegate(object s, ItemSelectedEventArgs e) { Events.Add("selected " + e.Item.Name + " " + e.Selected); };
				// An empty area gives no item, logged as "-", but still names the section under
				// the pointer, e.g. "down - Detail".
				this.ItemMouseDown += delegate(object s, NeoDataType.MyNeoReport.UI.MouseEventArgs e) { Events.Add("down " + (e.Item == null ? "-" : e.Item.Name) + " " + e.Section.Name); };
				this.ItemDragging += delegate(object s, NeoDataType.MyNeoReport.UI.ItemDragEventArgs e)
				{
					// Logs the status, the first dragged item, its bounds before the drag, and the
					// section under the pointer or "-". In the tests that section is empty at
					// DragStarting and set at DragEnding.
					Events.Add(e.Status + " " + e.Items[0].Name + " " + e.InitialBounds[0] + " " + (e.SectionUnderMouse == null ? "-" : e.SectionUnderMouse.Name));
				};
			}

			public void Click(int x, int y, bool control)
			{
				SetControlKey(control);
				try
				{
					OnMouseDown(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
					OnMouseUp(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				}
				finally
				{
					// The key table is static process state, so it is released even when a handler
					// throws; otherwise Ctrl would stay held for later tests.
					SetControlKey(false);
				}
			}

			public void Drag(int x, int y, int toX, int toY)
			{
				// Down, one move, then up at the target is enough for the surface to treat the
				// gesture as a drag rather than a click.
				OnMouseDown(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
				OnMouseMove(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 0, toX, toY, 0));
				OnMouseUp(new System.Windows.Forms.MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0));
			}
		}

		/// <summary>Bands, as wide as the printable width: Header area from (10,28) to y 128, Detail area from (10,156) to y 256; A at (30,38), B at (210,38).</summary>
		private static Surface ShowSurface(Form form, Page page)
		{
			foreach (string name in new string[] { "A", "B" })
			{
				TextItem item = new TextItem();
				item.Name = name;
				// Inside the Header band, which starts at (10,28), the item offset (20,10) puts A
				// on screen at (30,38) and B at (210,38).
				item.X = name == "A" ? 20 : 200;
				item.Y = 10;
				page.Sections[0].AddItem(item);
			}
			Surface surface = new Surface();
			surface.Dock = DockStyle.Fill;
			form.Size = new Size(800, 600);
			form.Controls.Add(surface);
			surface.SetPage(page);
			form.Show();
			// Pumps the messages from Show, so the control is laid out before any synthetic mouse
			// event arrives.
			Application.DoEvents();
			return surface;
		}

		[Fact]
		public void ClicksSelectToggleAndGiveTheSectionOfEmptyArea()
		{
			using (Form form = new Form())
			{
				Page page = new Report().Page;
				Surface surface = ShowSurface(form, page);
				// A covers screen x 30..130 and y 38..58 (size 100x20), so (40,45) hits A.
				// (220,45) hits B, and Ctrl adds B without clearing A. A Ctrl-click on A toggles
				// it off. Clicks at y 100 and y 200 fall in empty Header and Detail areas.
				surface.Click(40, 45, false);
				surface.Click(220, 45, true);
				surface.Click(40, 45, true);
				surface.Click(400, 100, false);
				surface.Click(400, 200, false);
				Assert.Equal(new string[] {
					"selected A True", "down A Header",
					"selected B True", "down B Header",
					"selected A False", "down A Header",
					"down - Header",
					"down - Detail" }, surface.Events.ToArray());
			}
		}

		[Fact]
		public void DraggingMovesResizesAndChangesSection()
		{
			using (Form form = new Form())
			{
				Page page = new Report().Page;
				Surface surface = ShowSurface(form, page);
				ItemBase a = page.Sections[0].Items[0];
				ItemBase b = page.Sections[0].Items[1];
				// A moves by the pointer delta (10,15), from (20,10) to (30,25), within the same
				// section.
				surface.Drag(40, 45, 50, 60);
				Assert.Equal(new Point(30, 25), new Point(a.X, a.Y));
				Assert.Same(page.Sections[0], a.Section);

				// dropped on the Detail band: its top stays where it was dropped (28 + 25 + 140 = 156 + 37)
				surface.Drag(50, 60, 50, 200);
				Assert.Same(page.Sections[1], a.Section);
				Assert.Equal(new Point(30, 37), new Point(a.X, a.Y));
				// The second drag starts on an already selected A, so it logs a mouse-down but no
				// new selection, and its initial bounds are the position after the first drag.
				Assert.Equal(new string[] {
					"selected A True", "down A Header",
					"DragStarting A {X=20,Y=10,Width=100,Height=20} -", "DragEnding A {X=20,Y=10,Width=100,Height=20} Header",
					"down A Header",
					"DragStarting A {X=30,Y=25,Width=100,Height=20} -", "DragEnding A {X=30,Y=25,Width=100,Height=20} Detail" }, surface.Events.ToArray());

				// from the lower-right corner the item resizes
				surface.Drag(308, 56, 318, 66);
				// B's lower-right corner is on screen at (310,58), and (308,56) lies just inside
				// it. A drag of (10,10) there grows B from 100x20 to 110x30 and leaves its
				// position unchanged.
				Assert.Equal(new Rectangle(200, 10, 110, 30), new Rectangle(b.X, b.Y, b.Width, b.Height));
			}
		}

		[Fact]
		public void HilighterColoursKeywordsAndLeavesOtherText()
		{
			using (Form form = new Form())
			{
				ScriptTextbox box = new ScriptTextbox();
				box.Hilighter = new CSharpHilighter();
				box.TabSpaces = 2;
				form.Controls.Add(box);
				form.Show();
				// With TabSpaces 2 the tab becomes two spaces, so "public" spans indexes 2 to 7
				// and "x" sits at index 9.
				box.Text = "\tpublic x";
				Assert.Equal("  public x", box.Text);
				box.Select(2, 6);
				Assert.Equal(Color.Blue.ToArgb(), box.SelectionColor.ToArgb());
				box.Select(9, 1);
				Assert.Equal(box.ForeColor.ToArgb(), box.SelectionColor.ToArgb());
			}
		}
	}
}
