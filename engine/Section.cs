using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// A band of the page, printed once per row of its data source.
	/// </summary>
	public class Section : ObjectBase
	{
		private string _name = "";
		private int _height = 100;
		private string _beforePrint = "";
		private DataSourceBase _dataSource;
		private ItemBaseCollection _items = new ItemBaseCollection();
		private Page _page;
		internal DataRow CurrentRow;

		/// <summary>Creates a section with an empty table as data source.</summary>
		public Section()
		{
			if (!(this is GroupSection))
			{
				this.DataSource = new TableDataSource();
			}
		}

		/// <summary>Name of the section.</summary>
		public string Name
		{
			get { return _name; }
			set
			{
				_name = value;
				OnChanged();
			}
		}

		/// <summary>Height of the section (hundredths of an inch).</summary>
		public int Height
		{
			get { return _height; }
			set
			{
				_height = value;
				OnChanged();
			}
		}

		/// <summary>Name of a script method taking the Section, called each time the section prints.</summary>
		public string BeforePrint
		{
			get { return _beforePrint; }
			set { _beforePrint = value == null ? "" : value; }
		}

		/// <summary>Gets the page of the section.</summary>
		[Browsable(false)]
		public Page Page
		{
			get { return _page; }
			internal set { _page = value; }
		}

		/// <summary>Gets the items of the section.</summary>
		[Browsable(false)]
		public ItemBaseCollection Items
		{
			get { return _items; }
		}

		/// <summary>Gets or sets the data source whose rows the section prints.</summary>
		[Browsable(false)]
		public DataSourceBase DataSource
		{
			get { return _dataSource; }
			set
			{
				_dataSource = value;
				if (value != null)
				{
					value.Section = this;
				}
			}
		}

		/// <summary>Raises Changed on the section, then on its page.</summary>
		protected internal override void OnChanged()
		{
			base.OnChanged();
			if (_page != null)
			{
				_page.OnChanged();
			}
		}

		/// <summary>Adds an item to the section.</summary>
		public void AddItem(ItemBase item)
		{
			item.Section = this;
			_items.Add(item);
		}

		/// <summary>Removes an item from the section.</summary>
		internal void RemoveItem(ItemBase item)
		{
			_items.Remove(item);
			item.Section = null;
		}

		/// <summary>Reads the rows that the section prints through its data source.</summary>
		internal DataTable ReadRows()
		{
			return _dataSource == null ? new DataTable() : _dataSource.ReadData();
		}

		/// <summary>Gets the data source and the items.</summary>
		protected internal override ObjectBase[] GetChildren()
		{
			ArrayList children = new ArrayList();
			if (_dataSource != null)
			{
				children.Add(_dataSource);
			}
			foreach (ItemBase item in _items)
			{
				children.Add(item);
			}
			return (ObjectBase[])children.ToArray(typeof(ObjectBase));
		}

		/// <summary>Adds a data source or an item read from a file.</summary>
		protected internal override void AddChild(ObjectBase child)
		{
			if (child is DataSourceBase)
			{
				this.DataSource = (DataSourceBase)child;
			}
			else
			{
				AddItem((ItemBase)child);
			}
		}

		/// <summary>Text shown in the designer.</summary>
		public override string ToString()
		{
			return _name;
		}
	}

	/// <summary>
	/// A section printed when the value of its group field changes in the rows of the section after it.
	/// </summary>
	public class GroupSection : Section
	{
		private string _groupField = "";

		/// <summary>Creates a group section.</summary>
		public GroupSection()
		{
			this.ActionManager.AddAction("Remove", "Remove");
		}

		/// <summary>Field of the next section's rows whose change prints the group.</summary>
		public string GroupField
		{
			get { return _groupField; }
			set { _groupField = value == null ? "" : value; }
		}

		/// <summary>Runs an action of the group.</summary>
		protected internal override void DoAction(string key)
		{
			if (key == "Remove" && this.Page != null)
			{
				this.Page.RemoveSection(this);
			}
		}
	}
}
