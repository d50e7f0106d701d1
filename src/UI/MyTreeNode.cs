using System;
using System.Windows.Forms;
using NeoDataType.MyNeoReport;

namespace MyNRDesigner.UI
{
	/// <summary>
	/// A tree node that shows a report object.
	/// </summary>
	public class MyTreeNode : TreeNode
	{
		private ObjectBase _item;

		/// <summary>Creates the node of an object.</summary>
		public MyTreeNode(ObjectBase item)
		{
			_item = item;
			Refresh();
		}

		/// <summary>The object shown.</summary>
		public ObjectBase Item
		{
			get { return _item; }
		}

		/// <summary>Shows the object's text again.</summary>
		public void Refresh()
		{
			this.Text = _item.ToString();
		}
	}

	/// <summary>
	/// The node of the page, a section or an item.
	/// </summary>
	public class MyReportTreeNode : MyTreeNode
	{
		/// <summary>Creates the node.</summary>
		public MyReportTreeNode(ObjectBase item)
			: base(item)
		{
		}
	}

	/// <summary>
	/// The node of a section's data source.
	/// </summary>
	public class MyDataTreeNode : MyTreeNode
	{
		/// <summary>Creates the node.</summary>
		public MyDataTreeNode(DataSourceBase dataSource)
			: base(dataSource)
		{
		}
	}
}
