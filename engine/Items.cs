using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// Base of the items that a section prints.
	/// </summary>
	public abstract class ItemBase : ObjectBase
	{
		/// <summary>Font of the items' text.</summary>
		protected static readonly Font TextFont = new Font(FontFamily.GenericSansSerif, 10f);

		/// <summary>Lays a text out without its own clip: DrawText clips to the bounds itself.</summary>
		private static readonly StringFormat TextFormat = new StringFormat(StringFormatFlags.NoClip);

		private string _name = "";
		private int _x;
		private int _y;
		private int _width = 100;
		private int _height = 20;
		private Section _section;

		/// <summary>Creates an item with the Remove and Duplicate actions.</summary>
		protected ItemBase()
		{
			this.ActionManager.AddAction("Remove", "Remove");
			this.ActionManager.AddAction("Duplicate", "Duplicate");
		}

		/// <summary>Name of the item.</summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnChanged();
			}
		}

		/// <summary>Left of the item in its section.</summary>
		public int X
		{
			get { return _x; }
			set
			{
				_x = value;
				OnChanged();
			}
		}

		/// <summary>Top of the item in its section.</summary>
		public int Y
		{
			get { return _y; }
			set
			{
				_y = value;
				OnChanged();
			}
		}

		/// <summary>Width of the item.</summary>
		public int Width
		{
			get { return _width; }
			set
			{
				_width = value;
				OnChanged();
			}
		}

		/// <summary>Height of the item.</summary>
		public int Height
		{
			get { return _height; }
			set
			{
				_height = value;
				OnChanged();
			}
		}

		/// <summary>Gets the section of the item.</summary>
		[Browsable(false)]
		public Section Section
		{
			get { return _section; }
			internal set { _section = value; }
		}

		/// <summary>Gets the image shown in the designer's tool box; null for the default one.</summary>
		[Browsable(false)]
		public virtual Image ToolBoxImage
		{
			get { return null; }
		}

		/// <summary>Moves the item into another section.</summary>
		public void MoveToSection(Section section)
		{
			if (section == null || section == _section)
			{
				return;
			}
			if (_section != null)
			{
				_section.RemoveItem(this);
			}
			section.AddItem(this);
		}

		/// <summary>Draws the item in the given bounds; design draws it as the designer shows it.</summary>
		protected internal abstract void Draw(Graphics g, Rectangle bounds, bool design);

		/// <summary>
		/// Draws a text in the bounds, clipped to them. The text is laid out from the bounds' corner
		/// moved to the origin: on Mono's printer graphics a layout rectangle's place and clip land elsewhere.
		/// </summary>
		protected void DrawText(Graphics g, string text, Rectangle bounds)
		{
			GraphicsState state = g.Save();
			g.SetClip(bounds, CombineMode.Intersect);
			g.TranslateTransform(bounds.X, bounds.Y);
			g.DrawString(text, TextFont, Brushes.Black, new RectangleF(0, 0, bounds.Width, bounds.Height), TextFormat);
			g.Restore(state);
		}

		/// <summary>Raises Changed on the item, then on its section.</summary>
		protected internal override void OnChanged()
		{
			base.OnChanged();
			if (_section != null)
			{
				_section.OnChanged();
			}
		}

		/// <summary>Runs an action of the item.</summary>
		protected internal override void DoAction(string key)
		{
			if (_section == null)
			{
				return;
			}
			if (key == "Remove")
			{
				_section.RemoveItem(this);
			}
			else if (key == "Duplicate")
			{
				ItemBase copy = (ItemBase)Activator.CreateInstance(this.GetType());
				foreach (PropertyInfo p in this.GetType().GetProperties())
				{
					if (p.CanRead && p.CanWrite && p.GetSetMethod() != null)
					{
						p.SetValue(copy, p.GetValue(this, null), null);
					}
				}
				copy.Name = CollectionManager.GetFreeName(_section.Items, this.GetType().Name);
				copy.X += 10;
				copy.Y += 10;
				_section.AddItem(copy);
			}
		}

		/// <summary>Text shown in the designer.</summary>
		public override string ToString()
		{
			return _name;
		}
	}

	/// <summary>
	/// An item that prints a field of its section's current data row.
	/// </summary>
	public abstract class DataItemBase : ItemBase
	{
		private string _field = "";

		/// <summary>Creates a data item.</summary>
		protected DataItemBase()
		{
		}

		/// <summary>Name of the field printed.</summary>
		public string Field
		{
			get { return _field; }
			set
			{
				_field = value == null ? "" : value;
				OnChanged();
			}
		}

		/// <summary>Gets the field's value in the current row, as text.</summary>
		protected string GetValue()
		{
			DataRow row = this.Section == null ? null : this.Section.CurrentRow;
			if (row == null || !row.Table.Columns.Contains(_field))
			{
				return "";
			}
			return Convert.ToString(row[_field]);
		}

		/// <summary>Draws the field's name in design, its value when printing.</summary>
		protected internal override void Draw(Graphics g, Rectangle bounds, bool design)
		{
			DrawText(g, design ? "[" + _field + "]" : GetValue(), bounds);
		}
	}

	/// <summary>
	/// An item that prints a fixed text.
	/// </summary>
	public class TextItem : ItemBase
	{
		private string _text = "Text";

		/// <summary>Creates a text item.</summary>
		public TextItem()
		{
		}

		/// <summary>Text printed.</summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				OnChanged();
			}
		}

		/// <summary>Draws the text.</summary>
		protected internal override void Draw(Graphics g, Rectangle bounds, bool design)
		{
			DrawText(g, _text, bounds);
		}
	}

	/// <summary>
	/// An item that prints a field of the current data row.
	/// </summary>
	public class FieldItem : DataItemBase
	{
		/// <summary>Creates a field item.</summary>
		public FieldItem()
		{
		}
	}

	/// <summary>
	/// An item that prints a picture.
	/// </summary>
	public class PictureItem : ItemBase
	{
		private Image _image;

		/// <summary>Creates a picture item.</summary>
		public PictureItem()
		{
			this.ActionManager.AddAction("Browse for image...", "BrowseForImage");
		}

		/// <summary>Picture printed.</summary>
		public Image Image
		{
			get { return _image; }
			set
			{
				_image = value;
				OnChanged();
			}
		}

		/// <summary>Draws the picture stretched to the bounds.</summary>
		protected internal override void Draw(Graphics g, Rectangle bounds, bool design)
		{
			if (_image != null)
			{
				g.DrawImage(_image, bounds);
			}
		}

		/// <summary>Runs an action of the picture.</summary>
		protected internal override void DoAction(string key)
		{
			if (key == "BrowseForImage")
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Filter = "Images|*.png;*.bmp;*.jpg;*.jpeg;*.gif|All files|*.*";
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					this.Image = ReportFile.ImageFromBytes(File.ReadAllBytes(dialog.FileName));
				}
				dialog.Dispose();
			}
			else
			{
				base.DoAction(key);
			}
		}
	}

	/// <summary>
	/// The items of a section.
	/// </summary>
	public class ItemBaseCollection : CollectionBase
	{
		/// <summary>Gets the item at the index.</summary>
		public ItemBase this[int index]
		{
			get { return (ItemBase)this.List[index]; }
		}

		/// <summary>Adds an item.</summary>
		public void Add(ItemBase item)
		{
			this.List.Add(item);
		}

		/// <summary>Removes an item.</summary>
		public void Remove(ItemBase item)
		{
			this.List.Remove(item);
		}

		/// <summary>Tells whether the item is in the collection.</summary>
		public bool Contains(ItemBase item)
		{
			return this.List.Contains(item);
		}
	}

	/// <summary>
	/// Helpers on collections of named objects.
	/// </summary>
	public class CollectionManager
	{
		private CollectionManager()
		{
		}

		/// <summary>Gives baseName plus the first number from 1 that no object in items is named with.</summary>
		public static string GetFreeName(IEnumerable items, string baseName)
		{
			Hashtable names = new Hashtable();
			foreach (object item in items)
			{
				names[item.ToString()] = item;
			}
			int i = 1;
			while (names.ContainsKey(baseName + i))
			{
				i++;
			}
			return baseName + i;
		}
	}

	/// <summary>Handles the selection of an item.</summary>
	public delegate void ItemSelectedEventHandler(object sender, ItemSelectedEventArgs e);

	/// <summary>
	/// Data of the selection of an item.
	/// </summary>
	public class ItemSelectedEventArgs : EventArgs
	{
		private ItemBase _item;
		private bool _selected;

		/// <summary>Creates the event data.</summary>
		public ItemSelectedEventArgs(ItemBase item, bool selected)
		{
			_item = item;
			_selected = selected;
		}

		/// <summary>The item.</summary>
		public ItemBase Item
		{
			get { return _item; }
		}

		/// <summary>True when the item joined the selection, false when it left it.</summary>
		public bool Selected
		{
			get { return _selected; }
		}
	}
}
