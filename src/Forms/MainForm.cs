/*
 * Runs a report designer's main window around one current report: opening or creating a report
 * replaces `_report`, hands its page to the design surface, and rebuilds the tree through
 * `RefreshTree`, which also reloads the item and exporter libraries. Selection is kept in step
 * between the design surface, the tree and the property grid, with `_selectionSource` stopping
 * each side from echoing the other's changes. Edits, drags and property changes set `_saved` to
 * false and record undo steps, and `SetCaption` shows that state. `FileName` must be set before
 * the form loads to open a file at startup, and `MainForm_Load` must capture the stock tree image
 * count before any report is shown.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics;

using NeoDataType.MyNeoReport;
using NeoDataType.MyNeoReport.Forms;
using NeoDataType.MyNeoReport.UI;

using MyNRDesigner.UI;

namespace MyNRDesigner.Forms
{
	/// <summary>
	/// This is the main form of the MyNeoReport Designer.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		#region Private members
		private const string FILE_FILTER = "MyNeoReport Documents|*.mr6|Old MyNeoReport Documents|*.mr4;*.mr5|All files|*.*";
		private const string FILE_DEFAULT_EXT = "mr6";

		/// <summary>
		/// One entry of the item toolbox. `Type` is the item class to create, and `ImageIdx` is the
		/// position of `Image` in `treeImageList`. An entry with an empty `Name` and a null `Type`
		/// acts as a separator between groups.
		/// </summary>
		private struct ItemOption
		{
			public string Name;
			public int ImageIdx;
			public Image Image;
			public Type Type;
		}
		private const int UNDO_BUTTON = 5;
		private const int REDO_BUTTON = 6;

		PageControl _pageControl = new PageControl();
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel bottomPanel;
		private System.Windows.Forms.Splitter leftSplitter;
		private System.Windows.Forms.ImageList treeImageList;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Splitter rightSplitter;
		private System.Windows.Forms.Splitter bottomSplitter;
		private System.Windows.Forms.OpenFileDialog openFile;
		private System.Windows.Forms.SaveFileDialog saveFile;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ToolTip ttDiagnostic;
		private System.Windows.Forms.ToolStrip reportToolbar;
		private System.Windows.Forms.ToolStripButton tsbNewReport;
		private System.Windows.Forms.ToolStripButton tsbOpenReport;
		private System.Windows.Forms.ToolStripSplitButton tsbSaveReport;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton tsbUndo;
		private System.Windows.Forms.ToolStripButton tsbRedo;
		private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveReportAsMenuItem;
		private ToolStripSplitButton tsbPreview;
		private ToolStripMenuItem selectPrinterMenuItem;
		private ToolStripMenuItem exportToMenuItem;
		private ToolStripMenuItem showPreviewMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripButton tsbOptions;
        private ImageList actionImageList;
    	private MyTabbedPanel treeTabbedPanel;
		private MyTreePanel reportTreePanel;
		private Label lblSelectedObject;
		private PropertyGrid propertyGrid1;
		private MyTabbedPanel propertyTabbedPanel;
        private TabPage tabPageSource;
        private ScriptTextbox txtSource;
        private TabPage tabPageScript;
        private ScriptTextbox scriptTextbox;
        private TabPage tabPagePreview;
        private SplitContainer previewSplit;
        private ListView messageList;
        private ColumnHeader messageColumn;
        private TabPage tabPageDesign;
        private TabControl designerTabs;

        /// <summary>
        /// Index of the last stock image in `treeImageList`. It is set in `MainForm_Load` so that
        /// `LoadLibraries` can trim the list back to the stock images before adding library images.
        /// </summary>
        private int MIN_TREE_IMAGES_IDX = 0;
		private Page _page;
		private Report _report;
		private TabPage _scriptTabPage;
		private TabPage _sourceTabPage;
		private Preview _preview;
		private string _fileName = "";
		private ArrayList _itemOptions;
		/// <summary>
		/// `_saved` is the real save state. `_lastSaveState` is the state the caption last showed,
		/// and `SetCaption` only rewrites the title when the two differ.
		/// </summary>
		private bool _saved = true;
		private bool _lastSaveState;
		/// <summary>
		/// Records which control (the design surface or the tree) started the current selection
		/// change, so that the handler on the other side skips mirroring it back. It is null when
		/// no change is in progress, and `ShowItemsInPropertyGrid` resets it.
		/// </summary>
		private object _selectionSource;
		private UndoEngine _undo = new UndoEngine();
		/// <summary>
		/// Maps each exporter's display text to its full type name. It is rebuilt by
		/// `LoadLibraries`, and `ExportToSubMenuItem_Click` reads it by menu item text.
		/// </summary>
		private Hashtable _exporters;
        #endregion
        /// <summary>
        /// Initialize the MainForm.
        /// </summary>
        public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// The script tab gets C# highlighting and the read-only source tab gets the
			// report-format highlighter.
			scriptTextbox.Hilighter = new CSharpHilighter();
            txtSource.Hilighter = new MnrHilighter();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
        private void InitializeComponent()
        {
        	this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ImageList tabsImageList;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            ImageList errorImageList;
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.leftSplitter = new System.Windows.Forms.Splitter();
            this.topPanel = new System.Windows.Forms.Panel();
            this.reportToolbar = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.rightSplitter = new System.Windows.Forms.Splitter();
            this.bottomSplitter = new System.Windows.Forms.Splitter();
            this.openFile = new System.Windows.Forms.OpenFileDialog();
            this.saveFile = new System.Windows.Forms.SaveFileDialog();
            this.ttDiagnostic = new System.Windows.Forms.ToolTip(this.components);
            this.actionImageList = new System.Windows.Forms.ImageList(this.components);
            this.tabPageSource = new System.Windows.Forms.TabPage();
            this.txtSource = new NeoDataType.MyNeoReport.Forms.ScriptTextbox();
            this.tabPageScript = new System.Windows.Forms.TabPage();
            this.scriptTextbox = new NeoDataType.MyNeoReport.Forms.ScriptTextbox();
            this.tabPagePreview = new System.Windows.Forms.TabPage();
            this.previewSplit = new System.Windows.Forms.SplitContainer();
            this.messageList = new System.Windows.Forms.ListView();
            this.messageColumn = new System.Windows.Forms.ColumnHeader();
            this.tabPageDesign = new System.Windows.Forms.TabPage();
            this.designerTabs = new System.Windows.Forms.TabControl();
            this.propertyTabbedPanel = new MyNRDesigner.UI.MyTabbedPanel();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.lblSelectedObject = new System.Windows.Forms.Label();
            this.treeTabbedPanel = new MyNRDesigner.UI.MyTabbedPanel();
            this.reportTreePanel = new MyNRDesigner.UI.MyTreePanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tsbNewReport = new System.Windows.Forms.ToolStripButton();
            this.tsbOpenReport = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveReport = new System.Windows.Forms.ToolStripSplitButton();
            this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveReportAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbPreview = new System.Windows.Forms.ToolStripSplitButton();
            this.showPreviewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectPrinterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbUndo = new System.Windows.Forms.ToolStripButton();
            this.tsbRedo = new System.Windows.Forms.ToolStripButton();
            this.tsbOptions = new System.Windows.Forms.ToolStripButton();
            tabsImageList = new System.Windows.Forms.ImageList(this.components);
            errorImageList = new System.Windows.Forms.ImageList(this.components);
            this.topPanel.SuspendLayout();
            this.reportToolbar.SuspendLayout();
            this.tabPageSource.SuspendLayout();
            this.tabPageScript.SuspendLayout();
            this.tabPagePreview.SuspendLayout();
            this.previewSplit.Panel2.SuspendLayout();
            this.previewSplit.SuspendLayout();
            this.designerTabs.SuspendLayout();
            this.propertyTabbedPanel.SuspendLayout();
            this.treeTabbedPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabsImageList
            // 
            tabsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("tabsImageList.ImageStream")));
            tabsImageList.TransparentColor = System.Drawing.Color.Transparent;
            tabsImageList.Images.SetKeyName(0, "MyDesigner.ico");
            tabsImageList.Images.SetKeyName(1, "MyViewer.ico");
            tabsImageList.Images.SetKeyName(2, "i16.ico");
            tabsImageList.Images.SetKeyName(3, "Func_16.ico");
            tabsImageList.Images.SetKeyName(4, "source.ico");
            // 
            // errorImageList
            // 
            errorImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("errorImageList.ImageStream")));
            errorImageList.TransparentColor = System.Drawing.Color.Transparent;
            errorImageList.Images.SetKeyName(0, "");
            errorImageList.Images.SetKeyName(1, "");
            errorImageList.Images.SetKeyName(2, "");
            errorImageList.Images.SetKeyName(3, "");
            // 
            // treeImageList
            // 
            this.treeImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("treeImageList.ImageStream")));
            this.treeImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.treeImageList.Images.SetKeyName(0, "");
            this.treeImageList.Images.SetKeyName(1, "");
            this.treeImageList.Images.SetKeyName(2, "");
            this.treeImageList.Images.SetKeyName(3, "");
            this.treeImageList.Images.SetKeyName(4, "");
            this.treeImageList.Images.SetKeyName(5, "");
            this.treeImageList.Images.SetKeyName(6, "");
            // 
            // bottomPanel
            // 
            this.bottomPanel.BackColor = System.Drawing.Color.White;
            this.bottomPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 397);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(765, 52);
            this.bottomPanel.TabIndex = 2;
            this.bottomPanel.Visible = false;
            // 
            // leftSplitter
            // 
            this.leftSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.leftSplitter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.leftSplitter.Location = new System.Drawing.Point(180, 42);
            this.leftSplitter.Name = "leftSplitter";
            this.leftSplitter.Size = new System.Drawing.Size(4, 351);
            this.leftSplitter.TabIndex = 3;
            this.leftSplitter.TabStop = false;
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.pictureBox1);
            this.topPanel.Controls.Add(this.reportToolbar);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(765, 42);
            this.topPanel.TabIndex = 6;
            // 
            // reportToolbar
            // 
            this.reportToolbar.BackColor = System.Drawing.SystemColors.Control;
            this.reportToolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbNewReport,
            this.tsbOpenReport,
            this.tsbSaveReport,
            this.toolStripSeparator1,
            this.tsbPreview,
            this.toolStripSeparator2,
            this.tsbUndo,
            this.tsbRedo,
            this.toolStripSeparator4,
            this.tsbOptions});
            this.reportToolbar.Location = new System.Drawing.Point(0, 0);
            this.reportToolbar.Name = "reportToolbar";
            this.reportToolbar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.reportToolbar.Size = new System.Drawing.Size(765, 36);
            this.reportToolbar.TabIndex = 1;
            this.reportToolbar.Text = "toolStrip1";
            this.reportToolbar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.reportToolbar_ItemClicked);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 36);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 36);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 36);
            // 
            // rightSplitter
            // 
            this.rightSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.rightSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightSplitter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rightSplitter.Location = new System.Drawing.Point(580, 42);
            this.rightSplitter.Name = "rightSplitter";
            this.rightSplitter.Size = new System.Drawing.Size(4, 351);
            this.rightSplitter.TabIndex = 7;
            this.rightSplitter.TabStop = false;
            // 
            // bottomSplitter
            // 
            this.bottomSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.bottomSplitter.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.bottomSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomSplitter.Enabled = false;
            this.bottomSplitter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.bottomSplitter.Location = new System.Drawing.Point(0, 393);
            this.bottomSplitter.Name = "bottomSplitter";
            this.bottomSplitter.Size = new System.Drawing.Size(765, 4);
            this.bottomSplitter.TabIndex = 8;
            this.bottomSplitter.TabStop = false;
            // 
            // openFile
            // 
            this.openFile.DefaultExt = "mr3";
            this.openFile.Title = "Open MyNeoReport";
            // 
            // ttDiagnostic
            // 
            this.ttDiagnostic.AutoPopDelay = 10000;
            this.ttDiagnostic.InitialDelay = 500;
            this.ttDiagnostic.ReshowDelay = 100;
            // 
            // actionImageList
            // 
            this.actionImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("actionImageList.ImageStream")));
            this.actionImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.actionImageList.Images.SetKeyName(0, "");
            // 
            // tabPageSource
            // 
            this.tabPageSource.Controls.Add(this.txtSource);
            this.tabPageSource.ImageIndex = 4;
            this.tabPageSource.Location = new System.Drawing.Point(4, 22);
            this.tabPageSource.Name = "tabPageSource";
            this.tabPageSource.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSource.Size = new System.Drawing.Size(388, 325);
            this.tabPageSource.TabIndex = 4;
            this.tabPageSource.Text = "Source";
            this.tabPageSource.UseVisualStyleBackColor = true;
            // 
            // txtSource
            // 
            this.txtSource.BackColor = System.Drawing.SystemColors.Control;
            this.txtSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSource.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSource.Lines = new string[0];
            this.txtSource.Location = new System.Drawing.Point(3, 3);
            this.txtSource.Name = "txtSource";
            this.txtSource.ReadOnly = true;
            this.txtSource.Size = new System.Drawing.Size(382, 319);
            this.txtSource.TabIndex = 2;
            this.txtSource.TabSpaces = 4;
            // 
            // tabPageScript
            // 
            this.tabPageScript.Controls.Add(this.scriptTextbox);
            this.tabPageScript.ImageIndex = 3;
            this.tabPageScript.Location = new System.Drawing.Point(4, 22);
            this.tabPageScript.Name = "tabPageScript";
            this.tabPageScript.Size = new System.Drawing.Size(388, 325);
            this.tabPageScript.TabIndex = 2;
            this.tabPageScript.Text = "Script";
            this.tabPageScript.UseVisualStyleBackColor = true;
            // 
            // scriptTextbox
            // 
            this.scriptTextbox.BackColor = System.Drawing.SystemColors.Control;
            this.scriptTextbox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scriptTextbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scriptTextbox.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.scriptTextbox.Lines = new string[0];
            this.scriptTextbox.Location = new System.Drawing.Point(0, 0);
            this.scriptTextbox.Name = "scriptTextbox";
            this.scriptTextbox.ReadOnly = true;
            this.scriptTextbox.Size = new System.Drawing.Size(388, 325);
            this.scriptTextbox.TabIndex = 0;
            this.scriptTextbox.TabSpaces = 4;
            // 
            // tabPagePreview
            // 
            this.tabPagePreview.Controls.Add(this.previewSplit);
            this.tabPagePreview.ImageIndex = 1;
            this.tabPagePreview.Location = new System.Drawing.Point(4, 22);
            this.tabPagePreview.Name = "tabPagePreview";
            this.tabPagePreview.Size = new System.Drawing.Size(388, 325);
            this.tabPagePreview.TabIndex = 1;
            this.tabPagePreview.Text = "Preview";
            this.tabPagePreview.UseVisualStyleBackColor = true;
            // 
            // previewSplit
            // 
            this.previewSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.previewSplit.Location = new System.Drawing.Point(0, 0);
            this.previewSplit.Name = "previewSplit";
            this.previewSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // previewSplit.Panel2
            // 
            this.previewSplit.Panel2.Controls.Add(this.messageList);
            this.previewSplit.Size = new System.Drawing.Size(388, 325);
            this.previewSplit.SplitterDistance = 271;
            this.previewSplit.TabIndex = 0;
            // 
            // messageList
            // 
            this.messageList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.messageColumn});
            this.messageList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.messageList.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.messageList.LargeImageList = errorImageList;
            this.messageList.Location = new System.Drawing.Point(0, 0);
            this.messageList.Name = "messageList";
            this.messageList.Size = new System.Drawing.Size(388, 50);
            this.messageList.SmallImageList = errorImageList;
            this.messageList.TabIndex = 2;
            this.messageList.UseCompatibleStateImageBehavior = false;
            this.messageList.View = System.Windows.Forms.View.Details;
            // 
            // messageColumn
            // 
            this.messageColumn.Text = "Message";
            this.messageColumn.Width = 331;
            // 
            // tabPageDesign
            // 
            this.tabPageDesign.ImageIndex = 0;
            this.tabPageDesign.Location = new System.Drawing.Point(4, 22);
            this.tabPageDesign.Name = "tabPageDesign";
            this.tabPageDesign.Size = new System.Drawing.Size(388, 325);
            this.tabPageDesign.TabIndex = 0;
            this.tabPageDesign.Text = "Design";
            this.tabPageDesign.UseVisualStyleBackColor = true;
            // 
            // designerTabs
            // 
            this.designerTabs.Controls.Add(this.tabPageDesign);
            this.designerTabs.Controls.Add(this.tabPagePreview);
            this.designerTabs.Controls.Add(this.tabPageScript);
            this.designerTabs.Controls.Add(this.tabPageSource);
            this.designerTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.designerTabs.ImageList = tabsImageList;
            this.designerTabs.ItemSize = new System.Drawing.Size(45, 18);
            this.designerTabs.Location = new System.Drawing.Point(184, 42);
            this.designerTabs.Name = "designerTabs";
            this.designerTabs.Padding = new System.Drawing.Point(10, 4);
            this.designerTabs.SelectedIndex = 0;
            this.designerTabs.Size = new System.Drawing.Size(396, 351);
            this.designerTabs.TabIndex = 9;
            this.designerTabs.SelectedIndexChanged += new System.EventHandler(this.designerTabs_SelectedIndexChanged);
            // 
            // propertyTabbedPanel
            // 
            this.propertyTabbedPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.propertyTabbedPanel.Controls.Add(this.propertyGrid1);
            this.propertyTabbedPanel.Controls.Add(this.lblSelectedObject);
            this.propertyTabbedPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.propertyTabbedPanel.Location = new System.Drawing.Point(584, 42);
            this.propertyTabbedPanel.Name = "propertyTabbedPanel";
            this.propertyTabbedPanel.Size = new System.Drawing.Size(181, 351);
            this.propertyTabbedPanel.TabIndex = 0;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.BackColor = System.Drawing.SystemColors.Control;
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 44);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(181, 307);
            this.propertyGrid1.TabIndex = 3;
            this.propertyGrid1.ImeModeChanged += new System.EventHandler(this.propertyGrid1_ImeModeChanged);
            this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
            // 
            // lblSelectedObject
            // 
            this.lblSelectedObject.BackColor = System.Drawing.Color.White;
            this.lblSelectedObject.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblSelectedObject.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.lblSelectedObject.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblSelectedObject.Location = new System.Drawing.Point(0, 20);
            this.lblSelectedObject.Name = "lblSelectedObject";
            this.lblSelectedObject.Size = new System.Drawing.Size(181, 24);
            this.lblSelectedObject.TabIndex = 5;
            // 
            // treeTabbedPanel
            // 
            this.treeTabbedPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.treeTabbedPanel.Controls.Add(this.reportTreePanel);
            this.treeTabbedPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeTabbedPanel.Location = new System.Drawing.Point(0, 42);
            this.treeTabbedPanel.Name = "treeTabbedPanel";
            this.treeTabbedPanel.Size = new System.Drawing.Size(180, 351);
            this.treeTabbedPanel.TabIndex = 12;
            // 
            // reportTreePanel
            // 
            this.reportTreePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportTreePanel.ImageList = this.treeImageList;
            this.reportTreePanel.Location = new System.Drawing.Point(0, 20);
            this.reportTreePanel.Name = "reportTreePanel";
            this.reportTreePanel.Size = new System.Drawing.Size(180, 331);
            this.reportTreePanel.TabIndex = 2;
            this.reportTreePanel.OptionClick += new MyNRDesigner.UI.MyOptionPanel.OptionClickEventHandler(this.reportTreePanel_OptionClick);
            this.reportTreePanel.NodeAfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.reportTreePanel_NodeAfterSelect);
            this.reportTreePanel.NodeBeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.reportTreePanel_NodeBeforeSelect);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox1.Location = new System.Drawing.Point(574, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(190, 36);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // tsbNewReport
            // 
            this.tsbNewReport.Image = ((System.Drawing.Image)(resources.GetObject("tsbNewReport.Image")));
            this.tsbNewReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbNewReport.Name = "tsbNewReport";
            this.tsbNewReport.Size = new System.Drawing.Size(68, 33);
            this.tsbNewReport.Text = "New Report";
            this.tsbNewReport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // tsbOpenReport
            // 
            this.tsbOpenReport.Image = ((System.Drawing.Image)(resources.GetObject("tsbOpenReport.Image")));
            this.tsbOpenReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOpenReport.Name = "tsbOpenReport";
            this.tsbOpenReport.Size = new System.Drawing.Size(73, 33);
            this.tsbOpenReport.Text = "Open Report";
            this.tsbOpenReport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // tsbSaveReport
            // 
            this.tsbSaveReport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveMenuItem,
            this.saveReportAsMenuItem});
            this.tsbSaveReport.Image = ((System.Drawing.Image)(resources.GetObject("tsbSaveReport.Image")));
            this.tsbSaveReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSaveReport.Name = "tsbSaveReport";
            this.tsbSaveReport.Size = new System.Drawing.Size(83, 33);
            this.tsbSaveReport.Text = "Save Report";
            this.tsbSaveReport.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.saveMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveMenuItem.Image")));
            this.saveMenuItem.Name = "saveMenuItem";
            this.saveMenuItem.Size = new System.Drawing.Size(160, 22);
            this.saveMenuItem.Text = "Save Report";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // saveReportAsMenuItem
            // 
            this.saveReportAsMenuItem.Name = "saveReportAsMenuItem";
            this.saveReportAsMenuItem.Size = new System.Drawing.Size(160, 22);
            this.saveReportAsMenuItem.Text = "Save Report as...";
            this.saveReportAsMenuItem.Click += new System.EventHandler(this.saveReportAsMenuItem_Click);
            // 
            // tsbPreview
            // 
            this.tsbPreview.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showPreviewMenuItem,
            this.selectPrinterMenuItem,
            this.toolStripSeparator3,
            this.exportToMenuItem});
            this.tsbPreview.Image = ((System.Drawing.Image)(resources.GetObject("tsbPreview.Image")));
            this.tsbPreview.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPreview.Name = "tsbPreview";
            this.tsbPreview.Size = new System.Drawing.Size(90, 33);
            this.tsbPreview.Text = "Show Preview";
            this.tsbPreview.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // showPreviewMenuItem
            // 
            this.showPreviewMenuItem.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.showPreviewMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("showPreviewMenuItem.Image")));
            this.showPreviewMenuItem.Name = "showPreviewMenuItem";
            this.showPreviewMenuItem.Size = new System.Drawing.Size(152, 22);
            this.showPreviewMenuItem.Text = "Show Preview";
            this.showPreviewMenuItem.Click += new System.EventHandler(this.showPreviewMenuItem_Click);
            // 
            // selectPrinterMenuItem
            // 
            this.selectPrinterMenuItem.Name = "selectPrinterMenuItem";
            this.selectPrinterMenuItem.Size = new System.Drawing.Size(152, 22);
            this.selectPrinterMenuItem.Text = "Select printer...";
            this.selectPrinterMenuItem.Click += new System.EventHandler(this.selectPrinterMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(149, 6);
            // 
            // exportToMenuItem
            // 
            this.exportToMenuItem.Name = "exportToMenuItem";
            this.exportToMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exportToMenuItem.Text = "Export to";
            // 
            // tsbUndo
            // 
            this.tsbUndo.Image = ((System.Drawing.Image)(resources.GetObject("tsbUndo.Image")));
            this.tsbUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbUndo.Name = "tsbUndo";
            this.tsbUndo.Size = new System.Drawing.Size(36, 33);
            this.tsbUndo.Text = "Undo";
            this.tsbUndo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // tsbRedo
            // 
            this.tsbRedo.Image = ((System.Drawing.Image)(resources.GetObject("tsbRedo.Image")));
            this.tsbRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbRedo.Name = "tsbRedo";
            this.tsbRedo.Size = new System.Drawing.Size(36, 33);
            this.tsbRedo.Text = "Redo";
            this.tsbRedo.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // tsbOptions
            // 
            this.tsbOptions.Image = ((System.Drawing.Image)(resources.GetObject("tsbOptions.Image")));
            this.tsbOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbOptions.Name = "tsbOptions";
            this.tsbOptions.Size = new System.Drawing.Size(48, 33);
            this.tsbOptions.Text = "Options";
            this.tsbOptions.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(765, 449);
            this.Controls.Add(this.designerTabs);
            this.Controls.Add(this.rightSplitter);
            this.Controls.Add(this.propertyTabbedPanel);
            this.Controls.Add(this.leftSplitter);
            this.Controls.Add(this.treeTabbedPanel);
            this.Controls.Add(this.bottomSplitter);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.topPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "MyNeoReport Designer";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.reportToolbar.ResumeLayout(false);
            this.reportToolbar.PerformLayout();
            this.tabPageSource.ResumeLayout(false);
            this.tabPageScript.ResumeLayout(false);
            this.tabPagePreview.ResumeLayout(false);
            this.previewSplit.Panel2.ResumeLayout(false);
            this.previewSplit.ResumeLayout(false);
            this.designerTabs.ResumeLayout(false);
            this.propertyTabbedPanel.ResumeLayout(false);
            this.treeTabbedPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// Nothing happens unless `_saved` differs from `_lastSaveState`. Code that must force a
		/// redraw, such as after a load, sets `_lastSaveState` to `!_saved` first.
		/// </summary>
		private void SetCaption()
		{
			// Show the caption every time the state of save changes
			if (_lastSaveState != _saved)
			{
				AssemblyName designerAssemblyName = typeof(MainForm).Assembly.GetName();
				AssemblyName libraryAssemblyName = typeof(Page).Assembly.GetName();

				// The title joins major.minor.build of the designer assembly and of the engine
				// assembly holding `Page`, then the report's own `FileName`, which can differ from
				// `_fileName` until a save or load.
				Text = "MyNeoReport Designer v " + 
					designerAssemblyName.Version.Major + "." +
					designerAssemblyName.Version.Minor + "." + 
					designerAssemblyName.Version.Build + " " +
					"(Engine v " +
					libraryAssemblyName.Version.Major + "." +
					libraryAssemblyName.Version.Minor + "." +
					libraryAssemblyName.Version.Build + ") - " + 
					this._report.FileName;
				// A trailing asterisk marks unsaved changes.
				if (!_saved)
					Text = Text +"*";

				_lastSaveState = _saved;
			}
		}
		private void ShowSelectedPrinterMenuText()
		{
			// The printer name comes from the report engine's settings, so it changes whenever a
			// different report is loaded.
			if (_report != null)
				selectPrinterMenuItem.Text = "Set printer... [" + _report.Engine.PrinterSettings.PrinterName + "]";
			else
				selectPrinterMenuItem.Text = "Set printer... [no report loaded]";
		}


		private void SetUndoButtons()
		{
			// The buttons are looked up by their item `Name`, which must stay equal to the strings
			// used in `reportToolbar_ItemClicked`.
			reportToolbar.Items["tsbUndo"].Enabled = _undo.CanUndo();
			reportToolbar.Items["tsbRedo"].Enabled = _undo.CanRedo();
		}

		/// <summary>
		/// Write-only. Setting it before the form loads makes `MainForm_Load` open that file
		/// instead of a blank report.
		/// </summary>
		public string FileName
		{
			set
			{
				_fileName = value;
			}
		}

		#region PageControl events delegates
		/// <summary>
		/// Mirrors a selection change made on the design surface into the tree. The guard skips it
		/// while the tree itself is driving the selection.
		/// </summary>
		private void page_ItemSelected(object sender, ItemSelectedEventArgs e)
		{
			if (_selectionSource == null)
			{
				_selectionSource = _pageControl;
				ItemBase item = e.Item;
				MyTreeNode searchNode = null;
				if (item != null)
				{
					searchNode = reportTreePanel.GetNode(item);
				}

				// The tree keeps a multi-selection of one kind only. If the new node sits at a
				// different tree level, or is not the same kind as the first selected node, the
				// old selection is dropped first.
				if (e.Selected)
				{
					if (reportTreePanel.SelectedNodes.Length > 0)
					{
						MyTreeNode node = (MyTreeNode)reportTreePanel.SelectedNodes[0];
						if (node.Level != searchNode.Level || (!ItemsAreCompatible(node.Item, searchNode.Item)))
						{
							reportTreePanel.DeselectAll();
						}
					}
					reportTreePanel.Select(searchNode);
				}
				else
				{
					reportTreePanel.DeSelect(searchNode);
				}
				// Both calls read the tree selection, so they must run after the tree is updated.
				// `ShowItemsInPropertyGrid` also clears `_selectionSource`.
				SetItemsOptions();
				ShowItemsInPropertyGrid();
				_selectionSource = null;
			}
		}
		/// <summary>
		/// Two objects count as compatible when both are items, both are data sources, or both are
		/// sections. The property grid and the option actions rely on this to handle a
		/// multi-selection as one type.
		/// </summary>
		private bool ItemsAreCompatible(object item1, object item2)
		{
			if (item1 is ItemBase && item2 is ItemBase)
				return true;
			if (item1 is DataSourceBase && item2 is DataSourceBase)
				return true;
			if (item1 is Section && item2 is Section)
				return true;
			return false;
		}

		/// <summary>
		/// The design surface raises this event at several stages of a drag. Any stage that has
		/// items marks the report unsaved.
		/// </summary>
		private void Section_Drag(object sender, NeoDataType.MyNeoReport.UI.ItemDragEventArgs e)
		{
			ItemBaseCollection items = e.Items;
			if (items.Count > 0)
			{
				this._saved = false;
				for (int i=0; i<items.Count; i++)
				{
					// Only the start of a drag records undo data, so undoing restores the X, Y,
					// Width and Height each item had before it was moved or resized.
					if (e.Status == DragItemStatus.DragStarting)
					{
						UndoAction ua = _undo.CreateAction(e.Items[i]);
						ua.Add("X", e.InitialBounds[i].X);
						ua.Add("Y", e.InitialBounds[i].Y);
						ua.Add("Width", e.InitialBounds[i].Width);
						ua.Add("Height", e.InitialBounds[i].Height);
						_undo.Add(ua);
						this.SetUndoButtons();
					}
				}
				// When the drop ends, the tree is rebuilt with the section under the mouse
				// selected, because items may have changed section.
				if (e.Status == DragItemStatus.DragEnding)
				{
					RefreshTree(_page, new object[] { e.SectionUnderMouse });
				}

				ShowItemsInPropertyGrid();
				SetCaption();

			}
		}
		/// <summary>
		/// A mouse-down on an empty area of a section, with no item under it, selects that
		/// section's tree node.
		/// </summary>
		private void Section_Mouse(object sender, NeoDataType.MyNeoReport.UI.MouseEventArgs e)
		{
			if (e.Item == null && _selectionSource == null)
			{
				_selectionSource = _pageControl;
				MyTreeNode sectionNode = reportTreePanel.GetNode(e.Section);
				if (sectionNode != null)
				{
					// Without Ctrl the click replaces the tree selection. With Ctrl the section is
					// added to it.
					if ((Control.ModifierKeys & Keys.Control) == 0)
					{
						reportTreePanel.DeselectAll();
					}
					reportTreePanel.Select(sectionNode);
					SetItemsOptions();
					ShowItemsInPropertyGrid();
				}
				_selectionSource = null;
			}
		}
		#endregion

		/// <summary>
		/// Used after undo and redo to select the object that the undo step changed.
		/// </summary>
		private void SelectTreeItem(ObjectBase item)
		{
			MyTreeNode n = this.reportTreePanel.GetNode(item);
			this.reportTreePanel.Select(n);
		}

		#region Page & TreeView manage
		/// <summary>
		/// Rebuilds the whole tree from page `p`, then reselects `selectedObjects` in both the tree
		/// and the design surface. It also reloads all item libraries on every call, so newly
		/// referenced files show up after any refresh.
		/// </summary>
		private void RefreshTree(Page p, object[] selectedObjects)
		{
			SetCaption();
			LoadLibraries();
			// Display settings are applied only when the page changes. Options changed later are
			// applied in the Options button handler.
			if (_page != p)
			{
				_page = p;
				_pageControl.DrawDesignBounds = (bool)Settings.GetSetting("DrawItemBounds");
				_pageControl.DrawDesignNames = (bool)Settings.GetSetting("DrawItemNames");
				_pageControl.DrawDesignGuideLines = (bool)Settings.GetSetting("DrawGuideLines");

				_pageControl.AllowDrop = true;
				// The design surface is added to the Design tab only once, so its event handlers
				// are also attached once even though this branch runs for every new page.
				if (!this.tabPageDesign.Contains(_pageControl))
				{
					// Add the event handler to control drag and selection
					_pageControl.ItemSelected += new NeoDataType.MyNeoReport.ItemSelectedEventHandler(this.page_ItemSelected);
					_pageControl.ItemMouseDown += new NeoDataType.MyNeoReport.UI.MouseEventHandler(this.Section_Mouse);
					_pageControl.ItemDragging += new NeoDataType.MyNeoReport.UI.ItemDragEventHandler(this.Section_Drag);
					this.tabPageDesign.Controls.Add(_pageControl);
					_pageControl.Dock = DockStyle.Fill;
					_pageControl.BringToFront();
				}
			}
			reportTreePanel.ClearNodes();
			MyReportTreeNode node = new MyReportTreeNode(_page);
			reportTreePanel.AddRootNode(node);
			foreach (Section s in _page.Sections)
			{
				AddSectionToTree(s);
			}
			reportTreePanel.ExpandAll();

			// A null or empty array leaves both selections cleared by the rebuild, with nothing
			// reselected.
			if (selectedObjects != null && selectedObjects.Length > 0)
			{
				reportTreePanel.DeselectAll();
				_pageControl.DeselectAllItems();
				foreach (object selectedObject in selectedObjects)
				{
					reportTreePanel.Select(reportTreePanel.GetNode(selectedObject));
					if (selectedObject is ItemBase)
					{
						_pageControl.SelectItem((ItemBase)selectedObject);
					}
				}
				if (reportTreePanel.SelectedNodes.Length > 0)
				{
					reportTreePanel.SelectedNodes[0].EnsureVisible();
				}
			}
		}

		private void _pageControl_DragDrop(object sender, DragEventArgs e)
		{
		}

		/// <summary>
		/// Assumes the root page node is already at `Nodes[0]`. Sections become its children with
		/// image index 1.
		/// </summary>
		private void AddSectionToTree(Section s)
		{
			MyReportTreeNode pageRootNode = (MyReportTreeNode)reportTreePanel.Nodes[0];
			MyReportTreeNode sectionNode = new MyReportTreeNode(s);
			sectionNode.ImageIndex = 1;
			sectionNode.SelectedImageIndex = 1;
			pageRootNode.Nodes.Add(sectionNode);
			// Group sections get image index 4 and no data source node. Other sections list their
			// data source before their items.
			if (s is GroupSection)
			{
				sectionNode.ImageIndex = 4;
				sectionNode.SelectedImageIndex = 4;
			}
			else
			{
				AddDataSourceToTree(s, s.DataSource);
			}
			foreach(ItemBase item in s.Items)
			{
				AddItemToTree(s, item);
			}
		}
		/// <summary>
		/// The item node's image comes from the toolbox entry for the item's type. A type that no
		/// loaded library offers gets index -1.
		/// </summary>
		private void AddItemToTree(Section s, ItemBase i)
		{
			MyReportTreeNode sectionNode = (MyReportTreeNode) reportTreePanel.GetNode(s);
			MyReportTreeNode itemNode = new MyReportTreeNode(i);
			int imgIdx = this.FindItemOption(i.GetType().FullName).ImageIdx;
			itemNode.ImageIndex = imgIdx;
			itemNode.SelectedImageIndex = imgIdx;
			sectionNode.Nodes.Add(itemNode);
		}
		/// <summary>
		/// Table data sources use image index 3. Every other data source uses index 2.
		/// </summary>
		private void AddDataSourceToTree(Section s, DataSourceBase dataSource)
		{
			MyReportTreeNode sectionNode = (MyReportTreeNode) reportTreePanel.GetNode(s);
			MyDataTreeNode dataNode = new MyDataTreeNode(dataSource);
			if (dataSource is TableDataSource)
			{
				dataNode.ImageIndex = 3;
				dataNode.SelectedImageIndex = 3;
			}
			else
			{
				dataNode.ImageIndex = 2;
				dataNode.SelectedImageIndex = 2;
			}
			sectionNode.Nodes.Add(dataNode);
		}
		/// <summary>
		/// Linear search by full type name. An empty name, or no match, returns a blank entry whose
		/// `ImageIdx` is -1, which callers use directly as a tree image index.
		/// </summary>
		private ItemOption FindItemOption(string typeName)
		{
			ItemOption i = new ItemOption();
			i.ImageIdx = -1;
			foreach (ItemOption k in _itemOptions)
			{
				if (typeName.Length > 0 && k.Type != null && k.Type.FullName.Equals(typeName))
				{
					return k;
				}
			}	
			return i;
		}
		#endregion

		#region Item management
		/// <summary>
		/// Applies a section option to every selected object, which are cast to `Section`. This
		/// relies on the tree keeping a multi-selection to one kind.
		/// </summary>
		private void ManageItemContainer(MyPanelOption option)
		{
			try
			{
				foreach (object selected in SelectedItems)
				{
					Section section = (Section)selected;
					// A `Type` key comes from the toolbox list and creates a new item through its
					// parameterless constructor. The item's name comes from
					// `CollectionManager.GetFreeName`, based on the type name. Any other key is
					// passed as an action string to the section.
					if (option.Key is Type)
					{
						ItemBase item = (ItemBase)Activator.CreateInstance((Type)option.Key);
						item.Name = CollectionManager.GetFreeName(section.Items, item.GetType().Name);
						section.AddItem(item);
						this.AddItemToTree(section, item);
					}
					else
					{
						section.ActionManager.ManageAction(option.Key.ToString());
					}
				}

				_saved = false;
				SetCaption();
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.Message, "Unattended Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Applies an item option to every selected item. The generic action runs first, and then
		/// two keys get extra handling by the designer.
		/// </summary>
		private void ManageItem(MyPanelOption option)
		{
			foreach (object selected in SelectedItems)
			{
				ItemBase currentItem = (ItemBase)selected;
				// selectedOption is the ObjectAction.Key string
				string selectedOption = option.Key.ToString();
				currentItem.ActionManager.ManageAction(selectedOption);
				if (option.Key.Equals("MoveToSection") && currentItem.Section != null && currentItem.Section.Page != null)
				{
					// "MoveToSection" needs a dialog to choose the target section. It is skipped
					// for an item that has no section or page.
					BrowseSectionForm f = new BrowseSectionForm(currentItem.Section.Page);
					if (f.ShowDialog() == DialogResult.OK)
					{
						currentItem.MoveToSection(f.SelectedSection);
					}
					f.Dispose();
				}
				if (option.Key.Equals("BrowseForImage"))
				{
					// Assigning the object again makes the grid reread it after the image action
					// has changed it.
					propertyGrid1.SelectedObject = currentItem;
				}
			}

			_saved = false;
			SetCaption();
		}
		/// <summary>
		/// Records an undo step for each real property edit and refreshes the tree node, since a
		/// name change alters the node text.
		/// </summary>
		private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			object item = propertyGrid1.SelectedObject;
			// When the value did not change, nothing is recorded and the save state is left alone.
			if (object.Equals(e.OldValue, e.ChangedItem.Value))
			{
				// Ignore this operation
				return;
			}
			if (item != null)
			{
				UndoAction a = _undo.CreateAction((ObjectBase)item);
				// The undo entry is keyed by the grid's display label, with the value from before
				// the edit.
				a.Add(e.ChangedItem.Label, e.OldValue);
				_undo.Add(a);
				this.SetUndoButtons();
			}

			if (item is ObjectBase)
			{
				reportTreePanel.GetNode(item).Refresh();
			}
			if (item is DataSourceBase)
			{
				reportTreePanel.GetNode(item).Refresh();
			}

			_saved = false;
			SetCaption();
		}

		private void propertyGrid1_ImeModeChanged(object sender, EventArgs e)
		{
		}
		#endregion

		#region Report management
		/// <summary>
		/// An empty `fileName` means "save as": the save dialog is shown. A non-empty name saves
		/// straight to it. Callers check `_saved` afterwards to learn whether the save happened.
		/// </summary>
		private void SaveReport(string fileName)
		{
			try
			{
				bool save = true;
				// Files with older extensions are written in the current format under a new name,
				// for example "a.mr5" becomes "a.mr5.mr6". Answering No cancels the save and
				// leaves `_saved` false.
				if (!_fileName.Equals(String.Empty) && !_fileName.ToLower().EndsWith(".mr6") && !_fileName.ToLower().EndsWith(".sr5"))
				{
					DialogResult result = MessageBox.Show("The report will be saved into " + FILE_DEFAULT_EXT.ToUpper() + " version!\n\nSave?", "Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
					if (result == DialogResult.No)
					{
						save = false;
					}
					else
					{
						_fileName = _fileName + ".mr6";
						// A caller that passed a name gets the renamed one. An empty name stays
						// empty, so the dialog still opens, prefilled with the new name.
						if (!string.IsNullOrEmpty(fileName))
						{
							fileName = _fileName;
						}
					}
				}
				if (save)
				{
					// Cancelling the dialog leaves `fileName` empty, so nothing is written and
					// `_saved` stays false.
					if (string.IsNullOrEmpty(fileName))
					{
						saveFile.FileName = _fileName;
						if (saveFile.ShowDialog() == DialogResult.OK)
						{
							fileName = saveFile.FileName;
						}
					}
					if (!string.IsNullOrEmpty(fileName))
					{
						_report.SaveTo(fileName);
						_fileName = fileName;
						_saved = true;
						SetCaption();
						ShowDiagnostic();

					}
				}
			}
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show("Error saving the report to '" + _fileName + "'\n" + e.Message, "Save report", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Opens `_fileName`, or a file chosen in the dialog when `showDialog` is true. Unsaved
		/// changes are offered for saving first. The outer `finally` refreshes the diagnostics list
		/// on every path, including the early returns.
		/// </summary>
		private void OpenReport(bool showDialog)
		{
			try
			{
				try
				{
					if (!_saved)
					{
						DialogResult result = MessageBox.Show("Report was modified and not saved\n\nSave the report before opening another one?", "Warning!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
						if (result == DialogResult.Yes)
						{
							SaveReport(_fileName);
						}
						// The open stops if the user cancels, or if they chose to save but the
						// save did not complete.
						if (result == DialogResult.Cancel || (result == DialogResult.Yes && !_saved))
						{
							return;
						}
					}
					if (showDialog)
					{
						openFile.FileName = String.Empty;
						if (openFile.ShowDialog() == DialogResult.OK)
						{
							_fileName = openFile.FileName;
						}
						else
							return;
					}
					if (this._fileName != String.Empty && File.Exists(_fileName))
					{
						bool load = true;
						Cursor.Current = Cursors.WaitCursor;
						// Update the report if needed...
						ReportUpdater r = new ReportUpdater(this._fileName);
						if (r.NeedUpdate)
						{
							string old = Path.GetExtension(this._fileName);
							DialogResult dr = MessageBox.Show("The report is in " + old + " format.\nIt will be saved as " + r.UpdatedFileName + "\n\nOpen the new format?\n\n- Ok: open the new mr6 format report.\n- Cancel: don't save the new format report and don't open it.", "Open report", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
							if (dr == DialogResult.Cancel)
							{
								load = false;
							}
							else
							{
								r.Update();
								this._fileName = r.UpdatedFileName;
							}
						}
						else
							r.Update();

						if (load)
						{
							Report report = new Report();
							report.LoadFrom(this._fileName, false);
							_report = report;
							// The new report goes to the design surface first, because
							// `RefreshTree` and the selection calls below read from it.
							_pageControl.SetPage(_report.Page);
							_undo.Clear();
							this.SetUndoButtons();
							_saved = true;
							// Forces `SetCaption` to redraw the title for the newly loaded file.
							this._lastSaveState = !this._saved;
							
							RefreshTree(_report.Page, new object[] { _report.Page });

							this.SetItemsOptions();
							this.ShowItemsInPropertyGrid();

						}

						Cursor.Current = Cursors.Default;
					}
					else
					{
						// A missing file, or an empty name, falls back to a blank report. `_saved`
						// is set to true first so that `OpenNewReport` does not ask to save again.
						this._fileName = String.Empty;
						_saved = true;
						OpenNewReport();
					}
				}
				catch (Exception e)
				{
					// When loading fails, the report already shown stays and `_fileName` goes back
					// to its name. At startup there is no report yet, so a blank one is created.
					System.Windows.Forms.MessageBox.Show("Error loading the report from '" + _fileName + "'\n\n" + e.Message, "Load report", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// the current report stays, under its own file name; at start there is none yet
					if (_report == null)
					{
						OpenNewReport();
					}
					else
					{
						this._fileName = _report.FileName;
					}
				}
			}
			finally
			{
				ShowDiagnostic();
			}
		}
		/// <summary>
		/// Replaces the current report with a new empty one. This happens after saving when the
		/// user answers Yes, and only if that save succeeded.
		/// </summary>
		private void OpenNewReport()
		{
			bool continueLoading = true;
			if (!_saved)
			{
				DialogResult result = MessageBox.Show("Report was modified and not saved\n\nSave the report before creating a new one?", "Warning!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
				switch(result)
				{
					case DialogResult.Cancel:
						continueLoading = false;
						break;
					case DialogResult.No:
						break;
					case DialogResult.Yes:
						SaveReport(_fileName);
						continueLoading = _saved;
						break;
				}
			}
			if (continueLoading)
			{
				_undo.Clear();
				this.SetUndoButtons();
				this._fileName = String.Empty;
				this._saved = true;
				// Forces `SetCaption` to redraw the title for the new report.
				this._lastSaveState = !this._saved;
				_report = new Report();
				_pageControl.SetPage(_report.Page);
				RefreshTree(_report.Page, new object[] { _report.Page });
				
				this.SetItemsOptions();
				this.ShowItemsInPropertyGrid();

			}
		}
		/// <summary>
		/// Adds one list row per line of the message. The level icon goes only on the first row,
		/// because `imageIdx` is set to -1 after it.
		/// </summary>
		private void AddMessages(ReportMessage rm)
		{
			// Splitting on the characters '\r' and '\n' separately turns "a\r\nb" into "a", "" and
			// "b".
			string[] messages = rm.Message.Split("\r\n".ToCharArray());
			int imageIdx;
			if (rm.Level == ReportMessageLevel.Error)
				imageIdx = 2;
			else if (rm.Level == ReportMessageLevel.Warning)
				imageIdx = 1;
			else
				imageIdx = 0;
			foreach (string str in messages)
			{
				ListViewItem lvi = new ListViewItem(str);
				lvi.ImageIndex = imageIdx;
				lvi.StateImageIndex = imageIdx;
				messageList.Items.Add(lvi);
				imageIdx = -1;
			}
			// The column is sized to its widest text and then widened by 32 pixels.
			messageList.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			messageList.Columns[0].Width += 32;
		}
		/// <summary>
		/// Clears and refills the message list from the current report's diagnostics. The header
		/// shows the count, for example "1 Message" or "3 Messages". With no messages, a single
		/// "All ok!" hint row is shown.
		/// </summary>
		private void ShowDiagnostic()
		{
			messageList.Items.Clear();
			ReportMessage[] messages = _report.DiagnosticMessages;
			if (messages.Length > 0)
			{
				foreach (ReportMessage msg in messages)
				{
					AddMessages(msg);
				}
				messageList.Columns[0].Text = messages.Length.ToString() + " Message" + (messages.Length > 1?"s":"");
			}
			else
			{
				messageList.Columns[0].Text = "Messages";
				AddMessages(new ReportMessage(ReportMessageLevel.Hint, "All ok!"));
			}
		}
		/// <summary>
		/// Compiles the script if needed, then previews a copy of the report, so that print-time
		/// changes such as SQL parameters never reach the report being edited. A null `p` opens a
		/// separate maximized preview window. Otherwise the copy is shown in the embedded preview
		/// control at 100% zoom.
		/// </summary>
		private void ShowPreview(Preview p)
		{
			try
			{
				this._report.ClearDiagnostics();

				// Compile the script code if needed
				bool showPreview = (!_report.NeedCompile) || (_report.NeedCompile && _report.CompileScript());
				if (!showPreview)
				{
					DialogResult dr = MessageBox.Show("There was errors compiling the script\nContinue with previewing the report?", "Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
					if (dr == DialogResult.Yes)
						showPreview = true;
				}
				else
				{
					// Copy the script Diagnostic messages to the Designer Diagnostic
					foreach (ReportMessage rm in _report.DiagnosticMessages)
					{
						this._report.AddDiagnostic(rm);
					}
				}
				if (showPreview)
				{
					// Copy the report to preview the clean one
					Report copy = new Report();
					_report.CopyTo(copy);
					copy.BeginPrint += new ReportBeginPrint(copy_BeginPrint);
					copy.EndPrint += new ReportEndPrint(copy_EndPrint);

					if (p == null)
					{
						copy.ShowPreview(PreviewWindowState.Maximized);
					}
					else
					{
						p.Report = copy;
						p.Zoom = 100;
						p.ShowPreview();
					}
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Error while previewing the report \n" + e.Message + "\n" + e.StackTrace, "Preview", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Before a previewing copy prints, each section whose data source has SQL parameters gets
		/// a dialog to fill them in. Cancelling the dialog leaves those parameters unchanged.
		/// </summary>
		private void copy_BeginPrint(object sender, ReportBeginPrintEventArgs e)
		{
			Report copy = (Report)sender;
			if (copy.IsPrewiewing)
			{
				foreach (Section s in copy.Page.Sections)
				{
					if (s.DataSource is ISqlParametersSupplied)
					{
						ISqlParametersSupplied p = s.DataSource as ISqlParametersSupplied;
						string[] pNames = p.GetParametersName();
						if (pNames.Length > 0)
						{
							ParameterForm frm = new ParameterForm();
							frm.SectionName = "Section " + s.Name;
							foreach (string pn in pNames)
							{
								frm.AddParameter(pn);
							}
							if (frm.ShowDialog() == DialogResult.OK)
							{
								for (int i=0; i<frm.ParametersCount; i++)
								{
									p.SetParameter(frm.ParameterName(i), frm.ParameterValue(i));
								}
							}
							frm.Dispose();
						}
					}
				}
			}
		}
		/// <summary>
		/// Messages raised while the copy printed are added to the edited report's diagnostics, so
		/// they appear in the designer's list.
		/// </summary>
		private void copy_EndPrint(object sender, ReportEndPrintEventArgs e)
		{
			Report copy = (Report)sender;
			foreach(ReportMessage rm in copy.DiagnosticMessages)
			{
				this._report.AddDiagnostic(rm);
			}
			this.ShowDiagnostic();
		}
		#endregion

		#region Show upper panel items and options
		/// <summary>
		/// Rebuilds the option buttons from the first selected node only. It adds that object's own
		/// actions, then extras by kind: the toolbox for sections, "Move to section" for items, and
		/// switches to the other data source kinds for data sources.
		/// </summary>
		private void SetItemsOptions()
		{
			this.reportTreePanel.ClearOptions();
			TreeNode[] selectedItems = this.reportTreePanel.SelectedNodes;
			if (selectedItems.Length > 0)
			{
				MyTreeNode n = (MyTreeNode)selectedItems[0];
				foreach (ObjectAction a in n.Item.ActionManager.ActionList)
				{
					this.reportTreePanel.AddOptionButton(a.Text, a.Image, a.Key);
				}
				if (n.Item is Section)
				{
					this.reportTreePanel.AddOptionSpace();
					this.ShowItemList();
				}
				else if (n.Item is ItemBase)
				{
					this.reportTreePanel.AddOptionSpace();
					ObjectAction a = new ObjectAction("Move to section...", "MoveToSection", this.actionImageList.Images[0]);
					this.reportTreePanel.AddOptionButton(a.Text, a.Image, a.Key);
				}
				else if (n.Item is DataSourceBase)
				{
					// The current data source kind is left out, so a table source offers only the
					// database and native provider choices.
					bool isDatabase = n.Item is OleDbDataSource;
					bool isTable = n.Item is TableDataSource;
					bool isNative = n.Item is NativeDataSource;
					if (!isDatabase)
						this.reportTreePanel.AddOptionButton("Use Database", this.treeImageList.Images[2], "UseDatabase");
					if (!isTable)
						this.reportTreePanel.AddOptionButton("Use Table", this.treeImageList.Images[3], "UseTable");
					if (!isNative)
						this.reportTreePanel.AddOptionButton("Use Native Provider", this.treeImageList.Images[6], "UseNativeProvider");
				}
			}
		}
		/// <summary>
		/// Mirrors a tree selection onto the design surface. Only item nodes can be selected there;
		/// sections and data sources only appear in the tree and the grid.
		/// </summary>
		private void reportTreePanel_NodeAfterSelect(object sender, TreeViewEventArgs e)
		{
			if (_selectionSource == null)
			{
				_selectionSource = reportTreePanel;
				this._pageControl.DeselectAllItems();
				foreach (MyTreeNode n in this.reportTreePanel.SelectedNodes)
				{
					if (n.Item is ItemBase)
					{
						this._pageControl.SelectItem((ItemBase)n.Item);
					}
				}
				this.SetItemsOptions();
				this.ShowItemsInPropertyGrid();
			}
		}
		/// <summary>
		/// Runs before the tree selects a node, and clears the selection when the new node's level
		/// or kind differs from the current one. This keeps `SelectedItems` all of one type for the
		/// casts in `ManageItemContainer` and `ManageItem`.
		/// </summary>
		private void reportTreePanel_NodeBeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			if (this.reportTreePanel.SelectedNodes.Length > 0)
			{
				MyTreeNode selectedNode = (MyTreeNode)this.reportTreePanel.SelectedNodes[0];
				MyTreeNode newNode = (MyTreeNode)e.Node;
				if (selectedNode.Level != newNode.Level || !ItemsAreCompatible(selectedNode.Item, newNode.Item))
				{
					this.reportTreePanel.DeselectAll();
				}
			}
		}
		/// <summary>
		/// Gives the grid every selected object at once, so that for several objects it shows only
		/// their shared properties. It also clears `_selectionSource`, which ends any selection
		/// sync in progress.
		/// </summary>
		private void ShowItemsInPropertyGrid()
		{
			TreeNode[] selectedItems = this.reportTreePanel.SelectedNodes;
			object[] objects = new object[selectedItems.Length];
			for (int i=0; i<selectedItems.Length; i++)
			{
				MyTreeNode n = (MyTreeNode)selectedItems[i];
				objects[i] = n.Item;
			}
			this.propertyGrid1.SelectedObjects = objects;

			switch (objects.Length)
			{
				case 0:
					this.lblSelectedObject.Text = "No items selected";
					break;
				case 1:
					this.lblSelectedObject.Text = objects[0].ToString();
					break;
				default:
					this.lblSelectedObject.Text = objects.Length.ToString() + " items selected";
					break;
			}
			_selectionSource = null;
		}

		/// <summary>
		/// Page options are handled once and the loop then exits. Data source type switches are
		/// asked about and applied for each selected node. Section and item options are handled on
		/// the first node, because their handlers walk the whole selection themselves.
		/// </summary>
		private void reportTreePanel_OptionClick(object sender, MyOptionPanel.OptionEventArgs e)
		{
			if (this.reportTreePanel.SelectedNodes.Length > 0)
			{
				foreach (MyTreeNode n in this.reportTreePanel.SelectedNodes)
				{
					object o = n.Item;
					if (o is Page)
					{
						switch (e.Option.Key.ToString())
						{
							case "AddCustomItems":
								LibrariesForm f = new LibrariesForm(_report);
								f.ShowDialog();
								LoadLibraries();
								break;
							case "AddGroup":
								((Page)o).ActionManager.ManageAction(e.Option.Key.ToString());
								_saved = false;
								RefreshTree(_page, new object[] { _page });
								break;
						}
						break;
					}
					// The key is matched as a substring of this semicolon list, so only these
					// three switch keys start a data source change.
					if (o is DataSourceBase && "UseTable;UseDatabase;UseNativeProvider".IndexOf(e.Option.Key.ToString()) != -1)
					{
						DialogResult dr = MessageBox.Show("Changing the DataSource type you will loose the current \nDataSource settings and you will not able to undo.\n\nChange DataSource type?", "Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
						if (dr == DialogResult.Yes)
						{
							Section section = ((DataSourceBase)o).Section;
							_saved = false;
							switch (e.Option.Key.ToString())
							{
								case "UseTable":
									section.DataSource = new TableDataSource();
									break;
								case "UseDatabase":
									section.DataSource = new OleDbDataSource();
									break;
								case "UseNativeProvider":
									section.DataSource = new NativeDataSource();
									break;
							}
						}
					}
					SetItemsOptions();
					this.ShowItemsInPropertyGrid();
					
					if (o is Section)
					{
						ManageItemContainer(e.Option);
					}
					if (o is ItemBase)
					{
						this.ManageItem(e.Option);
					}
					// The tree is rebuilt after each option, keeping the current selection, so new
					// items and renamed nodes show up.
					this.RefreshTree(_page, this.reportTreePanel.SelectedItems);
					if (o is Section || o is ItemBase)
					{
						// ManageItemContainer and ManageItem act on every selected node at once
						break;
					}
				}
			}
		}
		#endregion

		#region ItemList management
		/// <summary>
		/// Scans an assembly for item types when `dataItem` is true (data items only) or false
		/// (other items and exporters). Matching item types are added to the toolbox, and exporters
		/// are added to the Export submenu. Any failure becomes an error row in the message list
		/// instead of an exception.
		/// </summary>
		private void LoadLibrary(string assemblyName, bool dataItem)
		{
			try
			{
				// Framework assemblies are skipped, because they hold no report items.
				if (assemblyName.StartsWith("System.") || assemblyName.Equals("System") || assemblyName.Equals("mscorlib"))
					return;
				Assembly library = null;
				// A name that matches an assembly referenced by the designer is loaded by
				// identity. Other names are treated as file paths, and a bare ".dll" name is
				// resolved against the report's folder.
				foreach (AssemblyName item in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
				{
					if (item.Name == assemblyName)
					{
						library = Assembly.Load(item);
						break;
					}
				}
				if (library == null)
				{
					if (assemblyName.EndsWith(".dll"))
					{
						if (_report.FileName.Length > 0)
						{
							assemblyName = Path.GetDirectoryName(_report.FileName) + Path.DirectorySeparatorChar + assemblyName;
						}
					}
					library = Assembly.LoadFrom(assemblyName);
				}
				if (library != null)
				{
					foreach (Type type in library.GetTypes())
					{
						if (type.IsClass)
						{
							if ((type.IsSubclassOf(typeof(DataItemBase)) && dataItem==true) ||
								(type.IsSubclassOf(typeof(ItemBase)) && dataItem==false && type.IsSubclassOf(typeof(DataItemBase)) == false))
							{
								// Only types with a parameterless constructor are listed. One
								// instance is created to read its toolbox image, and a missing
								// image is replaced by stock image 3.
								if (type.GetConstructor(Type.EmptyTypes) != null)
								{
									ItemBase item = (ItemBase)library.CreateInstance(type.FullName);
									Image img;
									if (item.ToolBoxImage == null)
									{
										img = treeImageList.Images[3];
									}
									else
									{
										img = item.ToolBoxImage;
									}
									ItemOption itm = new ItemOption();
									itm.Type = type;
									itm.Name = type.Name;
									itm.Image = img;
									// The index is read before the image is appended, so it
									// matches the position `Images.Add` gives the image.
									itm.ImageIdx = treeImageList.Images.Count;
									_itemOptions.Add(itm);
									treeImageList.Images.Add(img);
								}
							}
							if (type.IsSubclassOf(typeof(ExportManagerBase)) && dataItem==false)
							{
								// It is a valid exporter
								ExportManagerBase tmpExp = (ExportManagerBase)library.CreateInstance(type.FullName, false, BindingFlags.Default | BindingFlags.CreateInstance, null, new string[]{"@tmp"}, null, null);
								_exporters.Add(tmpExp.Text, type.FullName);
								ToolStripMenuItem tsi = new ToolStripMenuItem(tmpExp.Text, null, new EventHandler(ExportToSubMenuItem_Click));

								this.exportToMenuItem.DropDownItems.Add(tsi);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				this.AddMessages(new ReportMessage(ReportMessageLevel.Error, "Assembly '" + assemblyName + "'\n" + e.Message));
			}
		}
		/// <summary>
		/// Rebuilds the toolbox list and the Export submenu from scratch: first the engine's own
		/// items, then its data items, then every file referenced by the report's configuration.
		/// </summary>
		private void LoadLibraries()
		{
			// Removes images added by earlier loads. For example, with 7 stock images
			// `MIN_TREE_IMAGES_IDX` is 6, so images are removed while the count is above 7.
			while (this.treeImageList.Images.Count > MIN_TREE_IMAGES_IDX + 1)
			{
				this.treeImageList.Images.RemoveAt(this.treeImageList.Images.Count-1);
			}
			this.exportToMenuItem.DropDownItems.Clear();
			_itemOptions = new ArrayList();
			_exporters = new Hashtable();
			string assemblyOfPage = this._report.GetType().Assembly.GetName().Name;
			LoadLibrary(assemblyOfPage, false);
			// The separator entry goes after the engine's plain items and again after its data
			// items. `ShowItemList` turns it into a gap between groups.
			ItemOption separator = new ItemOption();
			separator.Name = "";
			this._itemOptions.Add(separator);
			LoadLibrary(assemblyOfPage, true);
			this._itemOptions.Add(separator);

			foreach(string il in _report.Configuration.ReferencedFiles)
			{
				LoadLibrary(il, false);
				LoadLibrary(il, true);
			}


			// When a section is selected, its option panel is rebuilt so that it lists the freshly
			// loaded toolbox.
			if (this.reportTreePanel.SelectedNodes.Length > 0)
			{
				MyTreeNode n = (MyTreeNode)this.reportTreePanel.SelectedNodes[0];
				if (n.Item is Section)
				{
					this.reportTreePanel.ClearOptions();
					ShowItemList();
				}
			}
			// An empty submenu gets one disabled placeholder entry.
			if (this.exportToMenuItem.DropDownItems.Count == 0)
			{
				this.exportToMenuItem.DropDownItems.Add("No export manager loaded.");
				this.exportToMenuItem.DropDownItems[0].Enabled = false;
			}
		}
		/// <summary>
		/// Lists a "Drag" button for each toolbox entry, and a gap for each separator. Entries of
		/// the same type as the first selected object are left out.
		/// </summary>
		private void ShowItemList()
		{
			if (this.SelectedItems.Length > 0)
			{
				object sel = this.SelectedItems[0];
				foreach (ItemOption i in _itemOptions)
				{
					if (i.Name.Length > 0)
					{
						if (sel != null && i.Type != null && i.Type.Equals(sel.GetType()) == false)
						{
							this.reportTreePanel.AddOptionButton("Drag " + i.Name, i.Image, i.Type);
						}
					}
					else
					{
						this.reportTreePanel.AddOptionSpace();
					}
				}
			}
		}
		/// <summary>
		/// Resolves an exporter type name by trying, in order: the default lookup, the designer
		/// assembly, its referenced assemblies, and then the report's referenced files. The files
		/// use the same ".dll" path rule as `LoadLibrary`. Returns null when every lookup fails.
		/// </summary>
		private Type MyGetType(string typeName)
		{
			Type toRet = Type.GetType(typeName);
			if (toRet != null)
				return toRet;
			toRet = Assembly.GetExecutingAssembly().GetType(typeName);
			if (toRet != null)
				return toRet;
			foreach (AssemblyName item in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
			{
				toRet =	Assembly.Load(item).GetType(typeName);
				if (toRet != null)
					return toRet;

			}
			foreach(string asm in _report.Configuration.ReferencedFiles)
			{
				// the file that LoadLibrary loaded the type from
				string file = asm.EndsWith(".dll") && _report.FileName.Length > 0 ? Path.GetDirectoryName(_report.FileName) + Path.DirectorySeparatorChar + asm : asm;
				toRet =	Assembly.LoadFrom(file).GetType(typeName);
				if (toRet != null)
					return toRet;
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Dispatches by item `Name`. For the split buttons only a click on the main part acts; a
		/// click on the arrow only opens the drop-down, whose menu items have their own handlers.
		/// </summary>
		private void reportToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{

			switch(e.ClickedItem.Name)
			{
				case "tsbNewReport":
					this.OpenNewReport();
					break;
				case "tsbOpenReport":
					this.OpenReport(true);
					break;
				case "tsbSaveReport":
					if (!((ToolStripSplitButton)e.ClickedItem).DropDownButtonPressed)				
						this.SaveReport(this._fileName);
					break;
				case "tsbPreview":
					if (!((ToolStripSplitButton)e.ClickedItem).DropDownButtonPressed)
					{
						this.ShowPreview(null);
					}
					break;
				case "tsbUndo":
					// After undo or redo, the object the step touched is selected in the tree and
					// the button states are refreshed.
					_undo.Undo();
					this.SelectTreeItem(_undo.GetCurrentItem());
					this.SetUndoButtons();
					break;
				case "tsbRedo":
					_undo.Redo();
					this.SelectTreeItem(_undo.GetCurrentItem());
					this.SetUndoButtons();
					break;
				case "tsbOptions":
					OptionForm f = new OptionForm();
					f.ShowDialog();
					// The Options dialog can change the drawing flags and the advanced-tabs
					// setting, so both are applied again once it closes.
					this._pageControl.DrawDesignBounds = (bool)Settings.GetSetting("DrawItemBounds");
					this._pageControl.DrawDesignNames = (bool)Settings.GetSetting("DrawItemNames");
					this._pageControl.DrawDesignGuideLines = (bool)Settings.GetSetting("DrawGuideLines");
					this._pageControl.Refresh();
					this.SetDesignerSettings();
					f.Dispose();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Adds or removes the Script and Source tabs. It uses the tab pages cached in
		/// `MainForm_Load`, because a removed page can no longer be found by name in `TabPages`.
		/// </summary>
		private void SetDesignerSettings()
		{
			if ((bool)Settings.GetSetting("ShowAdvancedTabs"))
			{
				if (!this.designerTabs.TabPages.Contains(this._scriptTabPage))
				{
					this.designerTabs.TabPages.Add(this._scriptTabPage);
				}
				if (!this.designerTabs.TabPages.Contains(this._sourceTabPage))
				{
					this.designerTabs.TabPages.Add(this._sourceTabPage);
				}
			}
			else
			{
				if (this.designerTabs.TabPages.Contains(this._scriptTabPage))
				{
					this.designerTabs.TabPages.Remove(this._scriptTabPage);
				}
				if (this.designerTabs.TabPages.Contains(this._sourceTabPage))
				{
					this.designerTabs.TabPages.Remove(this._sourceTabPage);
				}
			}
		}

		private void saveMenuItem_Click(object sender, EventArgs e)
		{
			this.SaveReport(this._fileName);
		}

		/// <summary>
		/// An empty name makes `SaveReport` show the save dialog.
		/// </summary>
		private void saveReportAsMenuItem_Click(object sender, EventArgs e)
		{
			this.SaveReport(String.Empty);
		}

		private void showPreviewMenuItem_Click(object sender, EventArgs e)
		{
			this.ShowPreview(null);
		}

		private void selectPrinterMenuItem_Click(object sender, EventArgs e)
		{
			if (this._report.ShowPrinterDialog() == DialogResult.OK)
			{
				this.ShowSelectedPrinterMenuText();
				this._pageControl.Refresh();
			}
		}


		/// <summary>
		/// Looks up the exporter type behind the clicked menu text and builds one with the report's
		/// file name, which gives it a default output name for the save dialog. The export runs
		/// only if a file is chosen, and the diagnostics list is refreshed afterwards.
		/// </summary>
		private void ExportToSubMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				string fileName = this._fileName;
				string exporterName = this._exporters[((ToolStripDropDownItem)sender).Text].ToString();
				Type t = this.MyGetType(exporterName);
				ExportManagerBase em = (ExportManagerBase)t.Assembly.CreateInstance(exporterName, false, BindingFlags.Default | BindingFlags.CreateInstance, null, new string[] {fileName}, null, null);
				saveFile.FileName = em.FileName;
				fileName = this.saveFile.ShowDialog() == DialogResult.OK ? saveFile.FileName : "";
				// Puts the report's own name back into the shared save dialog, so the next report
				// save is not prefilled with the export name.
				saveFile.FileName = _fileName;
				if (fileName != "")
				{
					em.FileName = fileName;
					this._report.Export(em);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error exporting the report\n" + ex.Message, "Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				this.ShowDiagnostic();
			}
		}

		private void MainForm_Closing(object sender, CancelEventArgs e)
		{
			if (!this._saved)
			{
				DialogResult dr = MessageBox.Show("The report is not saved.\nSave it?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				switch(dr)
				{
					case System.Windows.Forms.DialogResult.Yes:
						this.SaveReport(this._fileName);
						// Closing is cancelled if the user chose to save but the save did not
						// complete.
						e.Cancel = !this._saved;
						break;
					case System.Windows.Forms.DialogResult.No:
						break;
					case System.Windows.Forms.DialogResult.Cancel:
						e.Cancel = true;
						break;
				}
			}
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			this.openFile.Filter = FILE_FILTER;
			this.openFile.DefaultExt = FILE_DEFAULT_EXT;
			this.openFile.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			this.saveFile.Filter = FILE_FILTER;
			this.saveFile.DefaultExt = FILE_DEFAULT_EXT;
			this.saveFile.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			
			// Must run before any report is opened, because `LoadLibraries` trims `treeImageList`
			// back to this count.
			this.MIN_TREE_IMAGES_IDX = this.treeImageList.Images.Count-1;
			this._preview = new Preview();
			this._preview.Dock = DockStyle.Fill;
			this._preview.ButtonOpenReportVisible = false;
			this.previewSplit.Panel1.Controls.Add(_preview);
			// Leaves the lower 64 pixels of the preview tab for the message list.
			this.previewSplit.SplitterDistance = this.previewSplit.Height-64;

			// The pages are cached before `SetDesignerSettings` may remove them from the tab
			// control.
			this._scriptTabPage = this.designerTabs.TabPages["tabPageScript"];
			this._sourceTabPage = this.designerTabs.TabPages["tabPageSource"];
			this.SetDesignerSettings();

			if (this._fileName != "")
				this.OpenReport(false);
			else
				this.OpenNewReport();

			this.ShowSelectedPrinterMenuText();
			this.CreateReleaseFile();
		}

		/// <summary>
		/// Writes a text file of "~key:value" records in the startup folder, one block for the
		/// designer and one for the engine. Each block gives the version and a year/month/day
		/// release date. Lack of write access is ignored, but other I/O errors are not caught here.
		/// </summary>
		private void CreateReleaseFile()
		{
			StreamWriter writer = null;
			try
			{
				string releaseFile = Application.StartupPath + "\\myneoreport.txt";
				File.Delete(releaseFile);
				BuildInfo info = new BuildInfo(Assembly.GetExecutingAssembly());
				writer = new StreamWriter(releaseFile);
				writer.WriteLine("~product:MyNeoReport Designer");
				writer.WriteLine("~assembly:MyNRDesigner.exe");
				writer.WriteLine("~date:" + info.ReleaseDate.ToString("yyyy/MM/dd"));
				writer.WriteLine("~release:" + info.FullVersion);
				writer.WriteLine("~description:MyNeoReport Designer update");
				writer.WriteLine("~n:");
				writer.WriteLine("~end:");
				writer.WriteLine();
				info = new BuildInfo(Assembly.GetAssembly(typeof(Report)));
				writer.WriteLine("~product:MyNeoReport Engine");
				writer.WriteLine("~assembly:NeoDataType.MyNeoReport.dll");
				writer.WriteLine("~date:" + info.ReleaseDate.ToString("yyyy/MM/dd"));
				writer.WriteLine("~release:" + info.FullVersion);
				writer.WriteLine("~description:MyNeoReport Engine update");
				writer.WriteLine("~n:");
				writer.WriteLine("~end:");
			}
			catch (UnauthorizedAccessException)
			{
				// a read-only install folder keeps no release file
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
				}
			}
		}

		#region Selected items Management
		/// <summary>
		/// Returns the objects behind the selected tree nodes, in the tree's selection order, or an
		/// empty array when nothing is selected.
		/// </summary>
		object[] SelectedItems
		{
			get
			{
				if (this.reportTreePanel.SelectedNodes.Length > 0)
				{
					ArrayList toRet = new ArrayList();
					foreach (MyTreeNode n in this.reportTreePanel.SelectedNodes)
					{
						toRet.Add(n.Item);
					}
					return toRet.ToArray();
				}
				return new object[0];
			}
		}
		#endregion

		private void pictureBox1_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.report-designer.example");
		}

		/// <summary>
		/// Works by tab position: 1 is Preview, 2 is Script and 3 is Source. The preview is rebuilt
		/// every time its tab is selected, and the script and source text are fetched fresh from
		/// the report each time.
		/// </summary>
		private void designerTabs_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (this.designerTabs.SelectedIndex)
			{
				case 1:
					this.ShowPreview(this._preview);
					break;
				case 2:
					this.scriptTextbox.Text = this._report.GetScriptCode();
					break;
				case 3:
					this.txtSource.Text = this._report.GetSource();
					break;
			}
		}

	}	
	
}
