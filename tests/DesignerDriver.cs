using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MyNRDesigner.Forms;
using MyNRDesigner.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyNRDesigner.Tests
{
	/// <summary>Answers a modal dialog; true when this dialog was the one it answers.</summary>
	internal delegate bool Answer(Form dialog);

	/// <summary>
	/// Drives the designer's main form as Program.cs builds it, through its controls and handlers.
	/// </summary>
	internal class DesignerDriver : IDisposable
	{
		public MainForm Form;

		public DesignerDriver(string fileName)
		{
			Form = new MainForm();
			if (fileName != null)
			{
				Form.FileName = fileName;
			}
			Environment.CurrentDirectory = DialogFolder;
			Form.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			Get("_saved", true);
			Form.Dispose();
		}

		/// <summary>A folder the form's file dialogs open in.</summary>
		public static string DialogFolder
		{
			get { return Path.GetDirectoryName(typeof(MainForm).Assembly.Location); }
		}

		public static string NewFile(string extension)
		{
			return Path.Combine(DialogFolder, "t" + Guid.NewGuid().ToString("N").Substring(0, 8) + extension);
		}

		/// <summary>Reads a private field of the form, or sets it when a value is given.</summary>
		public object Get(string field, params object[] value)
		{
			FieldInfo info = typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
			if (value.Length > 0)
			{
				info.SetValue(Form, value[0]);
			}
			return info.GetValue(Form);
		}

		public MyTreePanel Tree
		{
			get { return (MyTreePanel)Get("reportTreePanel"); }
		}

		public NeoDataType.MyNeoReport.Report Report
		{
			get { return (NeoDataType.MyNeoReport.Report)Get("_report"); }
		}

		public PropertyGrid Grid
		{
			get { return (PropertyGrid)Get("propertyGrid1"); }
		}

		public void Toolbar(string name)
		{
			// Mono's PerformClick does not reach the tool strip's ItemClicked: raise it as a click does.
			ToolStrip toolbar = (ToolStrip)Get("reportToolbar");
			typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(toolbar, new object[] { new ToolStripItemClickedEventArgs(toolbar.Items[name]) });
			Application.DoEvents();
		}

		/// <summary>Clicks the tree node of an object, with Ctrl or without.</summary>
		public void ClickNode(object item, bool control)
		{
			MyTreeNode node = Tree.GetNode(item);
			DesignSurfaceTests.SetControlKey(control);
			try
			{
				typeof(MyTreePanel).GetMethod("treeView_NodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(Tree, new object[] { null, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0) });
			}
			finally
			{
				DesignSurfaceTests.SetControlKey(false);
			}
		}

		/// <summary>Texts of the option buttons shown under the tree.</summary>
		public ArrayList Options()
		{
			ArrayList texts = new ArrayList();
			foreach (Control c in OptionPanel.Controls)
			{
				if (c is Button)
				{
					texts.Add(c.Text);
				}
			}
			return texts;
		}

		private Control OptionPanel
		{
			get { return (Control)typeof(MyTreePanel).GetField("optionPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Tree); }
		}

		public void ClickOption(string text)
		{
			foreach (Control c in OptionPanel.Controls)
			{
				if (c.Text == text)
				{
					((Button)c).PerformClick();
					Application.DoEvents();
					return;
				}
			}
			throw new ArgumentException("no option " + text);
		}

		/// <summary>Edits a property of the object shown in the grid, as a user does in it.</summary>
		public void EditProperty(string label, object value)
		{
			GridItem root = Grid.SelectedGridItem;
			while (root.Parent != null)
			{
				root = root.Parent;
			}
			GridItem item = Find(root, label);
			object old = item.Value;
			item.PropertyDescriptor.SetValue(Grid.SelectedObject, value);
			typeof(PropertyGrid).GetMethod("OnPropertyValueChanged", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(Grid, new object[] { new PropertyValueChangedEventArgs(item, old) });
		}

		private static GridItem Find(GridItem parent, string label)
		{
			foreach (GridItem child in parent.GridItems)
			{
				GridItem found = child.Label == label ? child : Find(child, label);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>Runs a job, answering the modal dialogs it opens in order.</summary>
		public static void Run(ThreadStart job, params Answer[] answers)
		{
			int next = 0;
			ArrayList unexpected = new ArrayList();
			DateTime timeout = DateTime.Now.AddSeconds(15);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				Form top = null;
				for (int i = 0; i < Application.OpenForms.Count; i++)
				{
					if (Application.OpenForms[i].Modal && Application.OpenForms[i].Visible)
					{
						top = Application.OpenForms[i];
					}
				}
				if (top != null && next < answers.Length && answers[next](top))
				{
					next++;
				}
				else if (top != null && (next == answers.Length || DateTime.Now > timeout))
				{
					// a dialog that no answer expects: note it and close it, so that the test fails instead of hanging
					FieldInfo text = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					unexpected.Add(top.Text + (text == null ? "" : ": " + text.GetValue(top)));
					Form dialog = top;
					dialog.BeginInvoke(new MethodInvoker(delegate { dialog.DialogResult = DialogResult.Cancel; }));
				}
			};
			timer.Start();
			try
			{
				job();
				while (next < answers.Length && DateTime.Now < timeout)
				{
					Application.DoEvents();
					Thread.Sleep(20);
				}
			}
			finally
			{
				timer.Dispose();
			}
			Assert.True(unexpected.Count == 0, "unexpected dialogs: " + string.Join(" | ", (string[])unexpected.ToArray(typeof(string))));
			Assert.Equal(answers.Length, next);
		}

		/// <summary>Closes the dialog of that title with a result.</summary>
		public static Answer Reply(string title, DialogResult result)
		{
			return delegate(Form dialog)
			{
				if (title != null && dialog.Text != title)
				{
					return false;
				}
				dialog.BeginInvoke(new MethodInvoker(delegate { dialog.DialogResult = result; }));
				return true;
			};
		}

		/// <summary>Clicks a button of the dialog of that title (any when null), after typing the file name or selecting the list item when one is given.</summary>
		public static Answer Press(string title, string item, string button)
		{
			return delegate(Form dialog)
			{
				if (title != null && dialog.Text != title)
				{
					return false;
				}
				dialog.BeginInvoke(new MethodInvoker(delegate
				{
					Press(dialog, item, button);
				}));
				return true;
			};
		}

		private static void Press(Control parent, string item, string button)
		{
			foreach (Control c in parent.Controls)
			{
				if (item != null && c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
				{
					c.Text = item;
				}
				if (item != null && c is ListBox)
				{
					((ListBox)c).SelectedIndex = ((ListBox)c).FindStringExact(item);
				}
				Press(c, item, null);
			}
			Button found = FindButton(parent, button);
			if (found != null)
			{
				found.PerformClick();
			}
		}

		private static Button FindButton(Control parent, string text)
		{
			foreach (Control c in parent.Controls)
			{
				Button found = c is Button && c.Text == text ? (Button)c : FindButton(c, text);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}
