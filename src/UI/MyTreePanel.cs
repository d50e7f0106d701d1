using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace MyNRDesigner.UI
{
	/// <summary>
	/// A tree of report objects with several selected nodes, over a panel of options.
	/// A click selects one node, Ctrl+click adds it to the selection or takes it out.
	/// </summary>
	public class MyTreePanel : UserControl
	{
		private TreeView treeView;
		private Splitter optionSplitter;
		private MyOptionPanel optionPanel;
		private ArrayList _selected = new ArrayList();

		/// <summary>Raised when an option is clicked.</summary>
		public event MyOptionPanel.OptionClickEventHandler OptionClick;

		/// <summary>Raised before a node is selected.</summary>
		public event TreeViewCancelEventHandler NodeBeforeSelect;

		/// <summary>Raised after a node is selected or deselected.</summary>
		public event TreeViewEventHandler NodeAfterSelect;

		/// <summary>Creates the panel.</summary>
		public MyTreePanel()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.treeView = new System.Windows.Forms.TreeView();
			this.optionSplitter = new System.Windows.Forms.Splitter();
			this.optionPanel = new MyNRDesigner.UI.MyOptionPanel();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeView.HideSelection = true;
			this.treeView.Name = "treeView";
			this.treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeSelect);
			this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
			// 
			// optionSplitter
			// 
			this.optionSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.optionSplitter.Name = "optionSplitter";
			this.optionSplitter.Height = 4;
			// 
			// optionPanel
			// 
			this.optionPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.optionPanel.Name = "optionPanel";
			this.optionPanel.Height = 160;
			this.optionPanel.OptionClick += new MyNRDesigner.UI.MyOptionPanel.OptionClickEventHandler(this.optionPanel_OptionClick);
			// 
			// MyTreePanel
			// 
			this.Controls.Add(this.treeView);
			this.Controls.Add(this.optionSplitter);
			this.Controls.Add(this.optionPanel);
			this.Name = "MyTreePanel";
			this.ResumeLayout(false);
		}

		/// <summary>Images of the nodes.</summary>
		public ImageList ImageList
		{
			get { return this.treeView.ImageList; }
			set { this.treeView.ImageList = value; }
		}

		/// <summary>The root nodes.</summary>
		public TreeNodeCollection Nodes
		{
			get { return this.treeView.Nodes; }
		}

		/// <summary>The selected nodes, in the order they were selected.</summary>
		public TreeNode[] SelectedNodes
		{
			get { return (TreeNode[])_selected.ToArray(typeof(TreeNode)); }
		}

		/// <summary>The objects of the selected nodes.</summary>
		public object[] SelectedItems
		{
			get
			{
				object[] items = new object[_selected.Count];
				for (int i = 0; i < items.Length; i++)
				{
					items[i] = ((MyTreeNode)_selected[i]).Item;
				}
				return items;
			}
		}

		/// <summary>Gets the node of an object, or null when it is not in the tree.</summary>
		public MyTreeNode GetNode(object item)
		{
			return FindNode(this.treeView.Nodes, item);
		}

		private MyTreeNode FindNode(TreeNodeCollection nodes, object item)
		{
			foreach (TreeNode node in nodes)
			{
				if (node is MyTreeNode && ((MyTreeNode)node).Item == item)
				{
					return (MyTreeNode)node;
				}
				MyTreeNode found = FindNode(node.Nodes, item);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>Adds a node to the selection, raising NodeBeforeSelect, then NodeAfterSelect; null does nothing.</summary>
		public void Select(MyTreeNode node)
		{
			if (node == null)
			{
				return;
			}
			TreeViewCancelEventArgs before = new TreeViewCancelEventArgs(node, false, TreeViewAction.Unknown);
			if (NodeBeforeSelect != null)
			{
				NodeBeforeSelect(this, before);
			}
			if (before.Cancel)
			{
				return;
			}
			if (!_selected.Contains(node))
			{
				_selected.Add(node);
				ShowSelected(node, true);
			}
			if (NodeAfterSelect != null)
			{
				NodeAfterSelect(this, new TreeViewEventArgs(node, TreeViewAction.Unknown));
			}
		}

		/// <summary>Takes a node out of the selection, raising NodeAfterSelect; null does nothing.</summary>
		public void DeSelect(MyTreeNode node)
		{
			if (node == null)
			{
				return;
			}
			_selected.Remove(node);
			ShowSelected(node, false);
			if (NodeAfterSelect != null)
			{
				NodeAfterSelect(this, new TreeViewEventArgs(node, TreeViewAction.Unknown));
			}
		}

		/// <summary>Empties the selection.</summary>
		public void DeselectAll()
		{
			foreach (TreeNode node in _selected)
			{
				ShowSelected(node, false);
			}
			_selected.Clear();
		}

		private void ShowSelected(TreeNode node, bool selected)
		{
			node.BackColor = selected ? SystemColors.Highlight : Color.Empty;
			node.ForeColor = selected ? SystemColors.HighlightText : Color.Empty;
		}

		/// <summary>Removes every node.</summary>
		public void ClearNodes()
		{
			_selected.Clear();
			this.treeView.Nodes.Clear();
		}

		/// <summary>Adds a root node.</summary>
		public void AddRootNode(MyTreeNode node)
		{
			this.treeView.Nodes.Add(node);
		}

		/// <summary>Expands every node.</summary>
		public void ExpandAll()
		{
			this.treeView.ExpandAll();
		}

		/// <summary>Removes every option.</summary>
		public void ClearOptions()
		{
			this.optionPanel.ClearOptions();
		}

		/// <summary>Adds an option button.</summary>
		public void AddOptionButton(string text, Image image, object key)
		{
			this.optionPanel.AddOptionButton(text, image, key);
		}

		/// <summary>Adds a space between options.</summary>
		public void AddOptionSpace()
		{
			this.optionPanel.AddOptionSpace();
		}

		private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// The tree's own single selection is not used: the selected nodes are highlighted instead.
			e.Cancel = true;
		}

		private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			MyTreeNode node = e.Node as MyTreeNode;
			if (e.Button != MouseButtons.Left || node == null)
			{
				return;
			}
			if ((Control.ModifierKeys & Keys.Control) == 0)
			{
				DeselectAll();
				Select(node);
			}
			else if (_selected.Contains(node))
			{
				DeSelect(node);
			}
			else
			{
				Select(node);
			}
		}

		private void optionPanel_OptionClick(object sender, MyOptionPanel.OptionEventArgs e)
		{
			if (OptionClick != null)
			{
				OptionClick(this, e);
			}
		}
	}
}
