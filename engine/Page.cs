using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;

namespace NeoDataType.MyNeoReport
{
	/// <summary>
	/// The page of a report: its sections, printed in order.
	/// </summary>
	public class Page : ObjectBase
	{
		private ArrayList _sections = new ArrayList();
		private string _script = "";
		internal Report Report;

		/// <summary>Creates an empty page.</summary>
		public Page()
		{
			this.ActionManager.AddAction("Add group", "AddGroup");
			this.ActionManager.AddAction("Add custom items...", "AddCustomItems");
		}

		/// <summary>Gets the sections of the page.</summary>
		[Browsable(false)]
		public Section[] Sections
		{
			get { return (Section[])_sections.ToArray(typeof(Section)); }
		}

		/// <summary>Members of the report's script class (C#).</summary>
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design", typeof(UITypeEditor))]
		public string Script
		{
			get { return _script; }
			set { _script = value == null ? "" : value; }
		}

		/// <summary>Adds a section at the given position.</summary>
		internal void InsertSection(int index, Section section)
		{
			section.Page = this;
			_sections.Insert(index, section);
		}

		/// <summary>Removes a section.</summary>
		internal void RemoveSection(Section section)
		{
			_sections.Remove(section);
			section.Page = null;
		}

		/// <summary>Runs an action of the page.</summary>
		protected internal override void DoAction(string key)
		{
			if (key == "AddGroup")
			{
				GroupSection group = new GroupSection();
				group.Name = CollectionManager.GetFreeName(_sections, "Group");
				// Groups go just before the section before the last one (the detail).
				InsertSection(Math.Max(0, _sections.Count - 2), group);
			}
		}

		/// <summary>Gets the sections.</summary>
		protected internal override ObjectBase[] GetChildren()
		{
			return this.Sections;
		}

		/// <summary>Adds a section read from a file.</summary>
		protected internal override void AddChild(ObjectBase child)
		{
			InsertSection(_sections.Count, (Section)child);
		}

		/// <summary>Text shown in the designer.</summary>
		public override string ToString()
		{
			return "Page";
		}
	}
}
