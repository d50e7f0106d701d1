/*
 * Runs the report designer window. It keeps one Report in _report and shows its page on the Design
 * tab through a PageControl. A tree mirrors the page's sections, data sources and items, and a
 * property grid edits whatever is selected. Selection moves both ways between the tree and the
 * page control, and _selectionSource stops each side's handler from echoing the other's change
 * back. Edits clear _saved and may record undo actions, and opening, creating or closing asks
 * first when the report is unsaved. Each tree rebuild reloads item types and export managers by
 * reflection from the report library and the report's referenced files.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using NeoDataType.MyNeoReport;
using NeoDataType.MyNeoReport.UI;
using NeoDataType.Windows.Forms;
using MyNRDesigner.UI;
using MyNRDesigner.Forms;
using System.IO;
using System.Data.OleDb;
using System.Data;

namespace MyNRDesigner
{
	public class MainForm : System.Windows.Forms.Form
	{ 
		/// <summary>
		/// Filter pairs for the open and save dialogs. The current format comes first; older
		/// formats are converted by ReportUpdater when OpenReport loads them.
		/// </summary>
		const string FILE_FILTER = "MyNeoReport Documents|*.mr5|Old MyNeoReport Documents|*.mr2;*.mr3;*.mr4|All files|*.*";
		const string FILE_DEFAULT_EXT = "mr5";
		const int UNDO_BUTTON = 5;
		const int REDO_BUTTON = 6;
		private System.Windows.Forms.Panel bottomPanel;
		private System.Windows.Forms.Splitter leftSplitter;
		private System.Windows.Forms.ImageList treeImageList;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Splitter rightSplitter;
		private System.Windows.Forms.Splitter bottomSplitter;


		private OpenFileDialog openFile;
		private SaveFileDialog saveFile;
		private PictureBox pictureBox1;
		private ToolTip ttDiagnostic;
		private TabControl designerTabs;
		private TabPage tabPageDesign;
		private TabPage tabPagePreview;
		private TabPage tabPageScript;
		private TabPage tabPageMessages;
		private TabPage tabPageSource;
		private ScriptTextbox txtSource;
		private ScriptTextbox scriptTextbox;
		private ToolStrip reportToolbar;
		private ToolStripButton tsbNewReport;
		private ToolStripButton tsbOpenReport;
		private ToolStripSplitButton tsbSaveReport;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton tsbUndo;
		private ToolStripButton tsbRedo;
		private ToolStripMenuItem saveMenuItem;
		private ToolStripMenuItem saveReportAsMenuItem;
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
		private ListView messageList;
		private ColumnHeader messageColumn;
		private Label lblSelectedObject;
		private PropertyGrid propertyGrid1;
		private MyTabbedPanel propertyTabbedPanel;
		private Button button1;
  
		/// <summary>
		/// Index of the last image built into treeImageList, set once in MainForm_Load.
		/// LoadLibraries removes every image above it before it adds the library item images again.
		/// </summary>
		private int MIN_TREE_IMAGES_IDX;
		/// <summary>
		/// Created once and added to the Design tab by the first RefreshTree; later reports only
		/// swap its page through SetPage.
		/// </summary>
		private NeoDataType.MyNeoReport.UI.PageControl _pageControl = new PageControl();
		private Page _page;
		private Report _report;
		private string _fileName = "";
        /// <summary>
        /// Cleared by every edit and set again only by a completed save or a fresh load.
        /// OpenReport, OpenNewReport and MainForm_Closing check it before discarding work.
        /// </summary>
        private bool _saved = true;
        private NeoDataType.MyNeoReport.UI.Preview _preview;

		private UndoEngine _undo = new UndoEngine();

		/// <summary>
		/// Rebuilt by LoadLibraries. Entries with an empty Name act as separators between groups of
		/// item types.
		/// </summary>
		private ArrayList _itemOptions = null;
		/// <summary>
		/// Maps the text of each export menu entry to the full type name of its export manager.
		/// </summary>
		private Hashtable _exporters = null;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// SetCaption rewrites the title only when _saved differs from this value. Open and new set
        /// it to the opposite of _saved so the next call always rewrites the title.
        /// </summary>
        private bool _lastSaveState;
        /// <summary>
        /// Set to the control that started a selection change and cleared when that change is done.
        /// While it is set, selection handlers coming from the other control do nothing, which
        /// stops selection from bouncing between tree and page.
        /// </summary>
        private object _selectionSource;
		
		public MainForm()
		{
			InitializeComponent();

			// The script view gets C# highlighting and the source view gets highlighting for the
			// report's XML form, which has no comment category.
			scriptTextbox.Hilighter.Keywords = new CSharpHilighterKeywords();
			scriptTextbox.Hilighter.DataTypes = new CSharpHilighterDataTypes();
			scriptTextbox.Hilighter.Comments = new CSharpHilighterComments();
			scriptTextbox.Hilighter.Strings = new CSharpHilighterStrings();


			txtSource.Hilighter.Keywords = new MrXmlHilighterKeywords();
			txtSource.Hilighter.DataTypes = new MrXmlHilighterDataTypes();
			txtSource.Hilighter.Strings = new MrXmlHilighterStrings();

            button1.Visible = false;
		}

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.treeImageList = new System.Windows.Forms.ImageList(this.components);
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.leftSplitter = new System.Windows.Forms.Splitter();
            this.topPanel = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.reportToolbar = new System.Windows.Forms.ToolStrip();
            this.tsbNewReport = new System.Windows.Forms.ToolStripButton();
            this.tsbOpenReport = new System.Windows.Forms.ToolStripButton();
            this.tsbSaveReport = new System.Windows.Forms.ToolStripSplitButton();
            this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveReportAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbPreview = new System.Windows.Forms.ToolStripSplitButton();
            this.showPreviewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectPrinterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbUndo = new System.Windows.Forms.ToolStripButton();
            this.tsbRedo = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbOptions = new System.Windows.Forms.ToolStripButton();
            this.rightSplitter = new System.Windows.Forms.Splitter();
            this.bottomSplitter = new System.Windows.Forms.Splitter();
            this.openFile = new System.Windows.Forms.OpenFileDialog();
            this.saveFile = new System.Windows.Forms.SaveFileDialog();
            this.ttDiagnostic = new System.Windows.Forms.ToolTip(this.components);
            this.designerTabs = new System.Windows.Forms.TabControl();
            this.tabPageDesign = new System.Windows.Forms.TabPage();
            this.tabPageMessages = new System.Windows.Forms.TabPage();
            this.messageList = new System.Windows.Forms.ListView();
            this.messageColumn = new System.Windows.Forms.ColumnHeader();
            this.tabPageScript = new System.Windows.Forms.TabPage();
            this.tabPageSource = new System.Windows.Forms.TabPage();
            this.tabPagePreview = new System.Windows.Forms.TabPage();
            this.actionImageList = new System.Windows.Forms.ImageList(this.components);
            this.scriptTextbox = new NeoDataType.Windows.Forms.ScriptTextbox();
            this.txtSource = new NeoDataType.Windows.Forms.ScriptTextbox();
            this.propertyTabbedPanel = new MyNRDesigner.Forms.MyTabbedPanel();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.lblSelectedObject = new System.Windows.Forms.Label();
            this.treeTabbedPanel = new MyNRDesigner.Forms.MyTabbedPanel();
            this.reportTreePanel = new MyNRDesigner.UI.MyTreePanel();
            System.Windows.Forms.ImageList tabsImageList;
            System.Windows.Forms.ImageList errorImageList;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.topPanel.SuspendLayout();
            this.reportToolbar.SuspendLayout();
            this.designerTabs.SuspendLayout();
            this.tabPageMessages.SuspendLayout();
            this.tabPageScript.SuspendLayout();
            this.tabPageSource.SuspendLayout();
            this.propertyTabbedPanel.SuspendLayout();
            this.treeTabbedPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabsImageList
            // 
            tabsImageList = new System.Windows.Forms.ImageList(this.components);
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
            errorImageList = new System.Windows.Forms.ImageList(this.components);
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
            // 
            // bottomPanel
            // 
            this.bottomPanel.BackColor = System.Drawing.Color.White;
            this.bottomPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 399);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(767, 52);
            this.bottomPanel.TabIndex = 2;
            this.bottomPanel.Visible = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox1.Location = new System.Drawing.Point(590, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(177, 34);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            // 
            // leftSplitter
            // 
            this.leftSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.leftSplitter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.leftSplitter.Location = new System.Drawing.Point(180, 42);
            this.leftSplitter.Name = "leftSplitter";
            this.leftSplitter.Size = new System.Drawing.Size(4, 353);
            this.leftSplitter.TabIndex = 3;
            this.leftSplitter.TabStop = false;
            // 
            // topPanel
            // 
            this.topPanel.Controls.Add(this.button1);
            this.topPanel.Controls.Add(this.pictureBox1);
            this.topPanel.Controls.Add(this.reportToolbar);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(767, 42);
            this.topPanel.TabIndex = 6;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(484, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(95, 32);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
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
            this.reportToolbar.Size = new System.Drawing.Size(767, 36);
            this.reportToolbar.TabIndex = 1;
            this.reportToolbar.Text = "toolStrip1";
            this.reportToolbar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.reportToolbar_ItemClicked);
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
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 36);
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
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 36);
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
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 36);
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
            // rightSplitter
            // 
            this.rightSplitter.BackColor = System.Drawing.SystemColors.Control;
            this.rightSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this.rightSplitter.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rightSplitter.Location = new System.Drawing.Point(582, 42);
            this.rightSplitter.Name = "rightSplitter";
            this.rightSplitter.Size = new System.Drawing.Size(4, 353);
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
            this.bottomSplitter.Location = new System.Drawing.Point(0, 395);
            this.bottomSplitter.Name = "bottomSplitter";
            this.bottomSplitter.Size = new System.Drawing.Size(767, 4);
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
            // designerTabs
            // 
            this.designerTabs.Controls.Add(this.tabPageDesign);
            this.designerTabs.Controls.Add(this.tabPagePreview);
            this.designerTabs.Controls.Add(this.tabPageMessages);
            this.designerTabs.Controls.Add(this.tabPageScript);
            this.designerTabs.Controls.Add(this.tabPageSource);
            this.designerTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.designerTabs.ImageList = tabsImageList;
            this.designerTabs.ItemSize = new System.Drawing.Size(45, 18);
            this.designerTabs.Location = new System.Drawing.Point(184, 42);
            this.designerTabs.Name = "designerTabs";
            this.designerTabs.Padding = new System.Drawing.Point(10, 4);
            this.designerTabs.SelectedIndex = 0;
            this.designerTabs.Size = new System.Drawing.Size(398, 353);
            this.designerTabs.TabIndex = 9;
            this.designerTabs.SelectedIndexChanged += new System.EventHandler(this.designerTabs_SelectedIndexChanged);
            // 
            // tabPageDesign
            // 
            this.tabPageDesign.ImageIndex = 0;
            this.tabPageDesign.Location = new System.Drawing.Point(4, 22);
            this.tabPageDesign.Name = "tabPageDesign";
            this.tabPageDesign.Size = new System.Drawing.Size(390, 327);
            this.tabPageDesign.TabIndex = 0;
            this.tabPageDesign.Text = "Design";
            this.tabPageDesign.UseVisualStyleBackColor = true;
            // 
            // tabPageMessages
            // 
            this.tabPageMessages.Controls.Add(this.messageList);
            this.tabPageMessages.ImageIndex = 2;
            this.tabPageMessages.Location = new System.Drawing.Point(4, 22);
            this.tabPageMessages.Name = "tabPageMessages";
            this.tabPageMessages.Size = new System.Drawing.Size(390, 327);
            this.tabPageMessages.TabIndex = 3;
            this.tabPageMessages.Text = "Messages";
            this.tabPageMessages.UseVisualStyleBackColor = true;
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
            this.messageList.Size = new System.Drawing.Size(390, 327);
            this.messageList.SmallImageList = errorImageList;
            this.messageList.TabIndex = 1;
            this.messageList.UseCompatibleStateImageBehavior = false;
            this.messageList.View = System.Windows.Forms.View.Details;
            // 
            // messageColumn
            // 
            this.messageColumn.Text = "Message";
            this.messageColumn.Width = 331;
            // 
            // tabPageScript
            // 
            this.tabPageScript.Controls.Add(this.scriptTextbox);
            this.tabPageScript.ImageIndex = 3;
            this.tabPageScript.Location = new System.Drawing.Point(4, 22);
            this.tabPageScript.Name = "tabPageScript";
            this.tabPageScript.Size = new System.Drawing.Size(390, 327);
            this.tabPageScript.TabIndex = 2;
            this.tabPageScript.Text = "Script";
            this.tabPageScript.UseVisualStyleBackColor = true;
            // 
            // tabPageSource
            // 
            this.tabPageSource.Controls.Add(this.txtSource);
            this.tabPageSource.ImageIndex = 4;
            this.tabPageSource.Location = new System.Drawing.Point(4, 22);
            this.tabPageSource.Name = "tabPageSource";
            this.tabPageSource.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSource.Size = new System.Drawing.Size(390, 327);
            this.tabPageSource.TabIndex = 4;
            this.tabPageSource.Text = "Source";
            this.tabPageSource.UseVisualStyleBackColor = true;
            // 
            // tabPagePreview
            // 
            this.tabPagePreview.ImageIndex = 1;
            this.tabPagePreview.Location = new System.Drawing.Point(4, 22);
            this.tabPagePreview.Name = "tabPagePreview";
            this.tabPagePreview.Size = new System.Drawing.Size(390, 327);
            this.tabPagePreview.TabIndex = 1;
            this.tabPagePreview.Text = "Preview";
            this.tabPagePreview.UseVisualStyleBackColor = true;
            // 
            // actionImageList
            // 
            this.actionImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("actionImageList.ImageStream")));
            this.actionImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.actionImageList.Images.SetKeyName(0, "");
            // 
            // scriptTextbox
            // 
            this.scriptTextbox.BackColor = System.Drawing.SystemColors.Control;
            this.scriptTextbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scriptTextbox.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.scriptTextbox.Lines = new string[0];
            this.scriptTextbox.Location = new System.Drawing.Point(0, 0);
            this.scriptTextbox.Name = "scriptTextbox";
            this.scriptTextbox.ReadOnly = true;
            this.scriptTextbox.Size = new System.Drawing.Size(390, 327);
            this.scriptTextbox.TabIndex = 0;
            // 
            // txtSource
            // 
            this.txtSource.BackColor = System.Drawing.SystemColors.Info;
            this.txtSource.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSource.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSource.Lines = new string[0];
            this.txtSource.Location = new System.Drawing.Point(3, 3);
            this.txtSource.Name = "txtSource";
            this.txtSource.ReadOnly = true;
            this.txtSource.Size = new System.Drawing.Size(384, 321);
            this.txtSource.TabIndex = 2;
            // 
            // propertyTabbedPanel
            // 
            this.propertyTabbedPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.propertyTabbedPanel.Controls.Add(this.propertyGrid1);
            this.propertyTabbedPanel.Controls.Add(this.lblSelectedObject);
            this.propertyTabbedPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.propertyTabbedPanel.Location = new System.Drawing.Point(586, 42);
            this.propertyTabbedPanel.Name = "propertyTabbedPanel";
            this.propertyTabbedPanel.Size = new System.Drawing.Size(181, 353);
            this.propertyTabbedPanel.TabIndex = 0;
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.BackColor = System.Drawing.SystemColors.Control;
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.LineColor = System.Drawing.SystemColors.ScrollBar;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 44);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(181, 309);
            this.propertyGrid1.TabIndex = 3;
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
            this.treeTabbedPanel.Size = new System.Drawing.Size(180, 353);
            this.treeTabbedPanel.TabIndex = 12;
            // 
            // reportTreePanel
            // 
            this.reportTreePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportTreePanel.ImageList = this.treeImageList;
            this.reportTreePanel.Location = new System.Drawing.Point(0, 20);
            this.reportTreePanel.Name = "reportTreePanel";
            this.reportTreePanel.Size = new System.Drawing.Size(180, 333);
            this.reportTreePanel.TabIndex = 2;
            this.reportTreePanel.OptionClick += new MyNRDesigner.UI.MyOptionPanel.OptionClickEventHandler(this.reportTreePanel_OptionClick);
            this.reportTreePanel.NodeAfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.reportTreePanel_NodeAfterSelect);
            this.reportTreePanel.NodeBeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.reportTreePanel_NodeBeforeSelect);
            // 
            // MainForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(767, 451);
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
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.reportToolbar.ResumeLayout(false);
            this.reportToolbar.PerformLayout();
            this.designerTabs.ResumeLayout(false);
            this.tabPageMessages.ResumeLayout(false);
            this.tabPageScript.ResumeLayout(false);
            this.tabPageSource.ResumeLayout(false);
            this.propertyTabbedPanel.ResumeLayout(false);
            this.treeTabbedPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
        #endregion

		/// <summary>
		/// The title reads "... v 2.1.0 (Engine v 5.0.3) - name" for a designer version 2.1.0 and
		/// an engine version 5.0.3, with a trailing star while the report is unsaved.
		/// </summary>
		private void SetCaption()
		{
                if (_lastSaveState != _saved)
                {
                    AssemblyName designerAssemblyName = Assembly.GetExecutingAssembly().GetName();
                    AssemblyName libraryAssemblyName = Assembly.GetAssembly(typeof(Page)).GetName();

                    Text = "MyNeoReport Designer v " + designerAssemblyName.Version.Major + "." + designerAssemblyName.Version.Minor + "." + designerAssemblyName.Version.Build
                        + " (Engine v " + libraryAssemblyName.Version.Major + "." + libraryAssemblyName.Version.Minor + "." + libraryAssemblyName.Version.Build + ") - " + _report.FileName;
                    if (!_saved)
                        Text += "*";
                    _lastSaveState = _saved;
                }
		}

		/// <summary>
		/// Shows the printer of the loaded report in the menu text, or a fallback text when no
		/// report is loaded.
		/// </summary>
		private void ShowSelectedPrinterMenuText()
		{
			if (_report != null)
				selectPrinterMenuItem.Text = "Set printer... [" + _report.Engine.PrinterSettings.PrinterName + "]";
			else
				selectPrinterMenuItem.Text = "Set printer... [no report loaded]";
		}

		/// <summary>
		/// Looks the buttons up by their item names and enables each one only while the undo engine
		/// has a step in that direction.
		/// </summary>
		private void SetUndoButtons()
		{
			reportToolbar.Items["tsbUndo"].Enabled = _undo.CanUndo();
			reportToolbar.Items["tsbRedo"].Enabled = _undo.CanRedo();
		}

		/// <summary>
		/// Write-only. When it is set before the form loads, MainForm_Load opens that file instead
		/// of a blank report.
		/// </summary>
		public string FileName
		{
			set
			{
				_fileName = value;
			}
		}

		/// <summary>
		/// Two objects may share a selection only when both are items, both are data sources or
		/// both are sections.
		/// </summary>
		private bool ItemsAreCompatible(object item1, object item2)
		{
			if (item1 is ItemBase && item2 is ItemBase) return true;
			if (item1 is DataSourceBase && item2 is DataSourceBase) return true;
			if (item1 is Section && item2 is Section) return true;


			return false;
		}

		/// <summary>
		/// Handles a selection change made on the page control. It sets the guard first, so the
		/// tree's NodeAfterSelect, raised by Select below, leaves the page alone.
		/// </summary>
		private void page_ItemSelected(object sender, ItemSelectedEventArgs e)
		{
			if (_selectionSource == null)
			{
				_selectionSource = _pageControl;

				MyTreeNode node = null;
				if (e.Item != null)
				{
                    node = reportTreePanel.GetNode(e.Item);
				}
				
				if (e.Selected)
				{
					if (reportTreePanel.SelectedNodes.Length > 0)
					{
                		MyTreeNode selectedNode = (MyTreeNode)reportTreePanel.SelectedNodes[0];
						// A newly selected object at another tree depth, or of another kind,
						// replaces the old selection, so a multiple selection always holds one
						// kind at one level.
						if (selectedNode.Level != node.Level || !ItemsAreCompatible(selectedNode.Item, node.Item))
						{
							reportTreePanel.DeselectAll();
						}
					}
					reportTreePanel.Select(node);
				}
				else
					reportTreePanel.DeSelect(node);
				
				// ShowItemsInPropertyGrid also clears the guard; clearing it again below covers
				// the path in which the grid call throws nothing.
				SetItemsOptions();
				ShowItemsInPropertyGrid();
		
				_selectionSource = null;
			}
		}

		/// <summary>
		/// Raised while items are being dragged. Undo steps are recorded only when the drag
		/// finishes, one per item, holding that item's bounds from before the drag.
		/// </summary>
		private void Section_Drag(object sender, ItemDragEventArgs e)
		{
			ItemBaseCollection items = e.Items;
			if (items.Count > 0)
			{
				_saved = false;
				for (int i=0;i<items.Count;i++)
				{
					if (e.Status == DragItemStatus.Finish)
					{
                        UndoAction action = _undo.CreateAction(e.Items[i]);
						action.Add("X", e.InitialBounds[i].X);
						action.Add("Y", e.InitialBounds[i].Y);
						action.Add("Width", e.InitialBounds[i].Width);
						action.Add("Height", e.InitialBounds[i].Height);
						_undo.Add(action);
						SetUndoButtons();
					}
				}

				ShowItemsInPropertyGrid();

				SetCaption();
			}
		}

        /// <summary>
        /// A mouse press on an empty part of a section (no item hit) selects that section's node.
        /// Holding Ctrl adds it to the current selection instead of replacing it.
        /// </summary>
        private void Section_Mouse(object sender, ItemMouseEventArgs e)
		{
			if (e.Item == null && _selectionSource == null)
			{
				_selectionSource = _pageControl;

				MyTreeNode node = reportTreePanel.GetNode(e.Section);
                
				if (node != null)
				{
					if ((ModifierKeys & Keys.Control) == 0)
						reportTreePanel.DeselectAll();

					reportTreePanel.Select(node);
					ShowItemsInPropertyGrid();
				}
				
				_selectionSource = null;
			}
		}

		/// <summary>
		/// Used after undo and redo to select the tree node of the object that was changed.
		/// </summary>
		private void SelectTreeItem(ObjectBase item)
		{
            MyTreeNode node = reportTreePanel.GetNode(item);
			reportTreePanel.Select(node);
		}
        
        /// <summary>
        /// Rebuilds the whole tree from the page. It keeps the old selection and restores it
        /// afterwards, and it reloads libraries so item images and add buttons match the report's
        /// references.
        /// </summary>
        private void RefreshTree(Page p)
		{
			SetCaption();
			LoadLibraries();

            // Read before ClearNodes, which would otherwise drop the selection.
            object[] selectedItems = SelectedItems;

            bool samePage = _page == p;
            if (!samePage)
            {
                _page = p;

                _pageControl.DrawDesignBounds = (bool)Settings.GetSetting("DrawItemBounds");
                _pageControl.DrawDesignNames = (bool)Settings.GetSetting("DrawItemNames");
                _pageControl.DrawDesignGuideLines = (bool)Settings.GetSetting("DrawGuideLines");
                // The handlers are attached only when the control is first placed on the tab, so
                // later pages do not add duplicate handlers.
                if (!tabPageDesign.Contains(_pageControl))
                {
                    _pageControl.ItemSelected += new ItemSelectedEventHandler(page_ItemSelected);

                    _pageControl.ItemMouseDown += new ItemMouseEventHandler(Section_Mouse);
                    _pageControl.ItemDragging += new ItemDragEventHandler(Section_Drag);

                    tabPageDesign.Controls.Add(_pageControl);
                    _pageControl.Dock = DockStyle.Fill;
                    _pageControl.BringToFront();
                }
            }


            reportTreePanel.ClearNodes();
            MyReportTreeNode root = new MyReportTreeNode(_page);
            reportTreePanel.AddRootNode(root);

            foreach (Section section in _page.Sections)
            {
                AddSectionToTree(section);
            }

            reportTreePanel.ExpandAll();

            // The selection is restored by looking up nodes of the same report objects in the
            // rebuilt tree.
            reportTreePanel.Select(reportTreePanel.GetNode(selectedItems));
            propertyGrid1.SelectedObjects = selectedItems;
		}

		/// <summary>
		/// Returns the report objects behind the selected tree nodes, or an empty array when
		/// nothing is selected.
		/// </summary>
		private object[] SelectedItems
		{
			get
			{
				if (reportTreePanel.SelectedNodes.Length > 0)
				{
					ArrayList selection = new ArrayList();
					foreach (TreeNode node in reportTreePanel.SelectedNodes)
					{
						MyTreeNode rNode = (MyTreeNode)node;
						selection.Add(rNode.Item);
					}
					return selection.ToArray();
				}
				
				return new object [0];
			}
		}

		/// <summary>
		/// The page node is always Nodes[0]. Plain sections use image 1 and get a data source node;
		/// group sections use image 4 and get no data source node.
		/// </summary>
		private void AddSectionToTree(Section s)
		{
            MyReportTreeNode nPage = (MyReportTreeNode)reportTreePanel.Nodes[0];
            MyReportTreeNode nSection = new MyReportTreeNode(s);
			nSection.ImageIndex = 1;
			nSection.SelectedImageIndex = 1;
			nPage.Nodes.Add(nSection);
			
			if (s is GroupSection)
			{
				nSection.ImageIndex = 4;
				nSection.SelectedImageIndex = 4;
			}
			else
			{
				AddDataSourceToTree(s, s.DataSource);
			}

			foreach (ItemBase i in s.Items)
			{
				AddItemToTree(s, i);
			}
		}

		private void AddItemToTree(Section s, ItemBase i)
		{
            MyReportTreeNode nSection = (MyReportTreeNode)reportTreePanel.GetNode(s);
            MyReportTreeNode nItem = new MyReportTreeNode(i);
			// The image comes from the type's loaded item option, or is -1 when the type was not
			// loaded by LoadLibraries.
			int idx = FindItemOption(i.GetType().FullName).ImageIdx;
			nItem.ImageIndex = idx;
			nItem.SelectedImageIndex = idx;
			nSection.Nodes.Add(nItem);
		}

		/// <summary>
		/// Table data sources use image 3 and every other data source uses image 2.
		/// </summary>
		private void AddDataSourceToTree(Section s, DataSourceBase d)
		{
            MyReportTreeNode nSection = (MyReportTreeNode)reportTreePanel.GetNode(s);
            MyDataTreeNode nData = new MyDataTreeNode(d);
			if (d is TableDataSource)
			{
				nData.ImageIndex = 3;
				nData.SelectedImageIndex = 3;
			}
			else
			{
				nData.ImageIndex = 2;
				nData.SelectedImageIndex = 2;
			}
			nSection.Nodes.Add(nData);
		}

		/// <summary>
		/// Scans the options in order and skips separators, whose Type is null. When nothing
		/// matches it returns a fresh option whose ImageIdx is -1.
		/// </summary>
		private ItemOption FindItemOption(string typeName)
		{
			ItemOption ret;
			foreach (ItemOption io in _itemOptions)
			{
				if (typeName.Length > 0 && io.Type != null && io.Type.FullName.Equals(typeName))
					return io;
			}
			ret = new ItemOption();
			ret.ImageIdx = -1;
			return ret;
		}

		/// <summary>
		/// One addable item type found by LoadLibrary. ImageIdx is the index of Image in
		/// treeImageList.
		/// </summary>
		private struct ItemOption
		{ 
			public string Name;
			public int ImageIdx;
            public Image Image;
			public System.Type Type;
		}

		/// <summary>
		/// Runs an option chosen while sections are selected. A Type key creates an item of that
		/// type in each selected section, named by CollectionManager from the type name. Any other
		/// key is passed to each section's ActionManager, after which the tree is rebuilt.
		/// Failures, including a selection that holds non-sections, end in a message box.
		/// </summary>
		private void ManageItemContainer(MyPanelOption option)
		{
			try
			{
				foreach (object o in SelectedItems)
				{
					Section s = (Section)o;

					if (option.Key is System.Type)
					{
						int idx = FindItemOption(((System.Type)option.Key).FullName).ImageIdx;

						ItemBase i = (ItemBase)System.Activator.CreateInstance((System.Type)option.Key);
						((PrintableObject)i).Name = CollectionManager.GetFreeName(s.Items, i.GetType().Name);
						s.AddItem(i);

						AddItemToTree(s, i);
					}
					else
					{
						s.ActionManager.ManageAction(option.Key.ToString());
						RefreshTree(_page);
					}
				}
				
				_saved = false;
				SetCaption();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Unattended Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Runs an item option on each selected item, then marks the report unsaved.
		/// </summary>
		private void ManageItem(MyPanelOption option)
		{
			foreach (object o in SelectedItems)
			{
                ItemBase i = (ItemBase)o;

                string selectedOption = option.Key.ToString();
                i.ActionManager.ManageAction(selectedOption);

				// These actions change which items exist, so the tree is rebuilt.
				if (option.Key.Equals("Remove") || option.Key.Equals("Duplicate"))
				{
                    RefreshTree(_page);
				}

				// This option is added by SetItemsOptions and not by the item. A dialog lets the
				// user pick the target section among those of the item's page.
				if (option.Key.Equals("MoveToSection"))
				{
                    if (i.Section != null && i.Section.Page != null)
					{
						BrowseSectionForm frmBrowse = new BrowseSectionForm(i.Section.Page);
						if (frmBrowse.ShowDialog() == DialogResult.OK)
						{
							i.MoveToSection(frmBrowse.SelectedSection);
						}
						frmBrowse.Dispose();
					}
					
                    RefreshTree(_page);
				}

				// Assigning the item again makes the grid show the value chosen by the browse
				// action.
				if (option.Key.Equals("BrowseForImage"))
				{
					propertyGrid1.SelectedObject = i;
				}
			}
			
			_saved = false;
			SetCaption();
		}

		/// <summary>
		/// Records the changed property's label and its old value as one undo step. It then
		/// refreshes the tree node so a renamed object shows its new text.
		/// </summary>
		private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			object selection = propertyGrid1.SelectedObject;
			if (selection != null)
			{
                UndoAction action = _undo.CreateAction((ObjectBase)selection);
				action.Add(e.ChangedItem.Label, e.OldValue);
                _undo.Add(action);
				SetUndoButtons();
			}

            if (selection is ObjectBase)
            {
                reportTreePanel.GetNode((ObjectBase)selection).Refresh();
            }
		
			if (selection is DataSourceBase)
			{
				reportTreePanel.GetNode((DataSourceBase)selection).Refresh();
			}

			_saved = false;
			SetCaption();
		}

		/// <summary>
		/// Writes the report. An empty fileName means "Save as" and opens the dialog. A current
		/// name with an old extension is first confirmed and extended, so "a.mr4" becomes
		/// "a.mr4.mr5". Cancelling any prompt leaves _saved false, which callers check to see
		/// whether the save happened.
		/// </summary>
		private void SaveReport(string fileName)
		{
			try
			{
				{

					bool saveIt = true;

					if (!_fileName.Equals(string.Empty) &&
						!_fileName.ToLower().EndsWith(".mr5") && !_fileName.ToLower().EndsWith(".sr5"))
					{
						if (MessageBox.Show("The report will be saved into " + FILE_DEFAULT_EXT.ToUpper() + " version!\n\nSave?",
							"Warning!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
						{
							saveIt = false;
						}
						else
						{
							_fileName += "." + FILE_DEFAULT_EXT;
							// A caller-given target is redirected to the extended name; "Save as"
							// still opens the dialog, prefilled with that name.
							if (!string.IsNullOrEmpty(fileName))
								fileName = _fileName;
						}
					}

					if (saveIt)
					{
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
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error saving the report to '" + _fileName + "'\n" + ex.Message, 
					"Save report", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Opens the file chosen in the dialog, or _fileName when showDialog is false. Unsaved work
		/// is offered for saving first.
		/// </summary>
		private void OpenReport(bool showDialog)
		{
			try
			{
				try
				{
					if (!_saved)
					{
						DialogResult result = MessageBox.Show("Report was changed and not saved\n\n" +
							"Save the report before opening another one?",
							"Warning!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
						if (result == DialogResult.Yes)
							SaveReport(_fileName);
						// Stops on Cancel, and also on Yes when the save was cancelled or failed,
						// because _saved is then still false.
						if (result == DialogResult.Cancel || (result == DialogResult.Yes && !_saved))
							return;
					}

                    if (showDialog)
                    {
                        openFile.FileName = "";
                        if (openFile.ShowDialog() != DialogResult.OK)
                            return;
                        _fileName = openFile.FileName;
                    }

					if (_fileName != "" && File.Exists(_fileName))
					{
						bool openIt = true;

						// Old formats are converted to UpdatedFileName only after the user agrees.
						// Update is also called when no conversion is needed.
						ReportUpdater updater = new ReportUpdater(_fileName);
						
						if (updater.NeedUpdate)
						{
							if (MessageBox.Show("The report is in " + Path.GetExtension(_fileName) + " format.\n" +
								"It will be saved to " + updater.UpdatedFileName,
								"Open report", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
							{
								updater.Update();
								_fileName = updater.UpdatedFileName;
							}
							else
								openIt = false;
						}
						else
						{
							updater.Update();
						}

						if (openIt)
						{
							// Loads into a new Report before replacing _report, so a failed load
							// leaves the current report in place.
							Report report = new Report();
							report.LoadFrom(_fileName, false);
							_report = report;
							_pageControl.SetPage(_report.Page);

							_undo.Clear();
							SetUndoButtons();

							_saved = true;
                            // Forces SetCaption to rewrite the title for the new file.
                            _lastSaveState = !_saved;
                            RefreshTree(_report.Page);

							MyTreeNode nodeSelection = reportTreePanel.GetNode(_page);
							reportTreePanel.Select(nodeSelection);
						}
					}
					else
					{
						// An empty name or a missing file gives a blank report. _saved is set
						// first so OpenNewReport does not ask again.
						_fileName = "";
                        _saved = true;
						OpenNewReport();
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("Error loading the report from '" + _fileName + "'\n" + ex.Message,
						"Load report", MessageBoxButtons.OK, MessageBoxIcon.Error);

					// the current report stays, under its own file name; at start there is none yet
					if (_report == null)
						OpenNewReport();
					else
						_fileName = _report.FileName;
				}
			}
			finally
			{
                // Runs even after a failed load; the catch above ensures a report exists by then.
                ShowDiagnostic();
			}
		}

		/// <summary>
		/// Replaces the report with a blank one and clears undo history, unless the user cancels or
		/// the offered save does not complete.
		/// </summary>
		private void OpenNewReport()
		{

			bool reset = true;
			if (!_saved)
			{
				switch (MessageBox.Show("Report was changed and not saved\n\n" +
					"Save the report before creating a new one?",
					"Warning!", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning))
				{
					case DialogResult.Yes:
						SaveReport(_fileName);
						reset = _saved;
						break;
					case DialogResult.Cancel:
						reset = false;
						break;
				}
			}

			if (reset)
			{
				_undo.Clear();
				SetUndoButtons();

				_fileName = "";
				_saved = true;
                _lastSaveState = !_saved;
				
                _report = new Report();
				_pageControl.SetPage(_report.Page);
				RefreshTree(_report.Page);

				MyTreeNode nodeSelection = reportTreePanel.GetNode(_page);
				reportTreePanel.Select(nodeSelection);
			}

		}

		/// <summary>
		/// Splits on CR and LF separately, so "a\r\nb" gives the lines "a", "" and "b". Only the
		/// first line gets an icon: 2 for errors, 1 for warnings, 0 otherwise. The column is then
		/// sized to its content plus 32 pixels.
		/// </summary>
		private void AddMessages(ReportMessage rm)
		{
			string[] lines = rm.Message.Split(new char [2] {'\r', '\n'});
			int imgIdx = -1;
			if (rm.Level == ReportMessageLevel.Error) imgIdx = 2;
			else if (rm.Level == ReportMessageLevel.Warning) imgIdx = 1;
			else imgIdx = 0;
			foreach (string line in lines)
			{
				ListViewItem li = new ListViewItem(line);
				li.ImageIndex = imgIdx;
				li.StateImageIndex = imgIdx;
				messageList.Items.Add(li);
				imgIdx = -1;
			}
			messageList.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
			messageList.Columns[0].Width += 32;
		}

		/// <summary>
		/// Refills the message list from the report's diagnostics. The tab title counts messages,
		/// not lines, for example "3 Messages".
		/// </summary>
		private void ShowDiagnostic()
		{
			messageList.Items.Clear();
			ReportMessage[] rms = _report.DiagnosticMessages;
			if (rms.Length > 0)
			{
				foreach (ReportMessage rm in rms)
				{
					AddMessages(rm);
				}
				designerTabs.TabPages["tabPageMessages"].Text = rms.Length + " Messages";
			}
			else
			{
				AddMessages(new ReportMessage(ReportMessageLevel.Normal, "All ok!"));
				designerTabs.TabPages["tabPageMessages"].Text = "Messages";
			}
		}

		/// <summary>
		/// Compiles the script only when the report needs it. After a failed compile the user
		/// chooses whether to preview anyway.
		/// </summary>
		private void ShowPreview(Preview p)
		{
			try
			{
				_report.ClearDiagnostics();
				bool previewIt = (!_report.NeedCompile || (_report.NeedCompile && _report.CompileScript()));
				if (!previewIt)
				{
					if (MessageBox.Show("There was errors compiling the script\n" +
						"Continue with previewing the report?", "Warning!",
						MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
					{
						previewIt = true;
					}
				}
				else
				{
					foreach (ReportMessage rm in _report.DiagnosticMessages)
					{
						_report.AddDiagnostic(rm);
					}
				}

				if (previewIt)
				{
					// The preview runs on a copy, so printing does not change the report being
					// edited. The copy's diagnostics are merged back in copy_EndPrint.
					Report copy = new Report();
					
					_report.CopyTo(copy);

					copy.EndPrint += new ReportEndPrint(copy_EndPrint);

					// With no preview control, the copy opens its own maximized preview window;
					// otherwise it is shown in the Preview tab at 100% zoom.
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
			catch (Exception ex)
			{
				MessageBox.Show("Error while previewing the report \n" + ex.Message + "\n" + ex.StackTrace, 
					"Preview", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Copies the finished print's messages into the edited report and shows them.
		/// </summary>
		private void copy_EndPrint(object sender, ReportEndPrintEventArgs e)
		{
			foreach (ReportMessage rm in ((Report)sender).DiagnosticMessages)
			{
				_report.AddDiagnostic(rm);
			}
			ShowDiagnostic();
		}

		/// <summary>
		/// Builds the option buttons from the first selected node only. That node's own actions
		/// come first, followed by extras for its kind.
		/// </summary>
		private void SetItemsOptions()
		{
			reportTreePanel.ClearOptions();

			TreeNode[] nodes = reportTreePanel.SelectedNodes;
			if (nodes.Length > 0)
			{
                MyTreeNode node = (MyTreeNode)nodes[0];

                foreach (ObjectAction oa in node.Item.ActionManager.ActionList)
				{
					reportTreePanel.AddOptionButton(oa.Text, oa.Image, oa.Key);
				}

				if (node.Item is Section)
				{
					reportTreePanel.AddOptionSpace();

					// For sections the extras are "Add" buttons, one per loaded item type.
					ShowItemList();
				}
				else if (node.Item is ItemBase)
				{
					reportTreePanel.AddOptionSpace();
					
					ObjectAction moveToSection = new ObjectAction("Move to section...", "MoveToSection", actionImageList.Images[0]);
					reportTreePanel.AddOptionButton(moveToSection.Text, moveToSection.Image, moveToSection.Key);

				}
				else if (node.Item is DataSourceBase)
				{
					// A data source can be switched to the other kind; the switch itself is
					// handled in reportTreePanel_OptionClick.
					if (node.Item is OleDbDataSource)
						reportTreePanel.AddOptionButton("Use Table", treeImageList.Images[3], "UseTable");
					if (node.Item is TableDataSource)
						reportTreePanel.AddOptionButton("Use Database", treeImageList.Images[2], "UseDatabase");
				}
			}
		}

        /// <summary>
        /// Mirrors a tree selection onto the page control, where only item nodes can be
        /// highlighted. ShowItemsInPropertyGrid clears the guard afterwards.
        /// </summary>
        private void reportTreePanel_NodeAfterSelect(object sender, TreeViewEventArgs e)
		{
			if (_selectionSource == null)
			{
				_selectionSource = reportTreePanel;

                _pageControl.DeselectAllItems();

				foreach (MyTreeNode node in reportTreePanel.SelectedNodes)
				{
                    if (node.Item is ItemBase)
                        _pageControl.SelectItem((ItemBase)node.Item);
				}

				SetItemsOptions();
				ShowItemsInPropertyGrid();
			}
		}

		/// <summary>
		/// Shows all selected objects in the grid. The label shows the single object's text or, for
		/// example, "&lt;3 items selected&gt;". It also clears _selectionSource, which both
		/// selection paths rely on.
		/// </summary>
		private void ShowItemsInPropertyGrid()
		{
			TreeNode[] nodes = reportTreePanel.SelectedNodes;
			object[] objects = new object[nodes.Length];

			for (int i=0; i < nodes.Length; i++)
			{
                objects[i] = ((MyTreeNode)nodes[i]).Item;
			}
			
			propertyGrid1.SelectedObjects = objects;
			if (objects.Length == 1)
			{
				lblSelectedObject.Text = objects[0].ToString();
			}
			else
			{
				lblSelectedObject.Text = "<" + objects.Length + " items selected>";
			}

			_selectionSource = null;
		}

		/// <summary>
		/// Dispatches an option by the kind of each selected object. Page, section and item
		/// handlers act on the whole selection themselves, so the loop stops after them. Each
		/// selected data source is handled in turn, with its own confirmation.
		/// </summary>
		private void reportTreePanel_OptionClick(object sender, MyOptionPanel.OptionEventArgs e)
		{
			if (reportTreePanel.SelectedNodes.Length > 0)
			{
				foreach (TreeNode node in reportTreePanel.SelectedNodes)
				{
                    MyTreeNode treeNode = (MyTreeNode)node;
					object o = treeNode.Item;

					if (o is Page)
					{
                        switch (e.Option.Key.ToString())
                        {
                            case "AddCustomItems":
                                {
                                    LibrariesForm lfDlg = new LibrariesForm(_report);
                                    lfDlg.ShowDialog();

                                    LoadLibraries();
                                    break;
                                }
						    case "AddGroup":
							    ((Page)o).ActionManager.ManageAction(e.Option.Key.ToString());
							    _saved = false;
							    RefreshTree(_page);
							    break;
					    }
						break;
					}

					if (o is DataSourceBase)
					{
                        // A substring test on the joined keys; for example "UseTable" is found at
                        // position 0.
                        if ("UseTable;UseDatabase".IndexOf(e.Option.Key.ToString()) != -1)                    
						{
							if (MessageBox.Show("Changing the DataSource type you will loose the current \n" +
								"DataSource settings and you will not able to undo.", "Warning!", 
								MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
							{
								Section s = ((DataSourceBase)o).Section;
								_saved = false;

                                switch (e.Option.Key.ToString())
                                {
                                    case "UseTable":
                                        s.DataSource = new TableDataSource();
                                        break;
                                    case "UseDatabase":
                                        s.DataSource = new OleDbDataSource();
                                        break;
                                }

								RefreshTree(_page);
							}
						}
					}

					if (o is Section)
					{
						ManageItemContainer(e.Option);
						break;
					}

					if (o is ItemBase)
					{
						ManageItem(e.Option);
						break;
					}

				}
			}
		}

		private void ShowAbout()
		{
			Form f = new SplashForm();

			f.ShowDialog();
		}

        /// <summary>
        /// Loads one assembly and registers its item types and export managers. System assemblies
        /// are skipped. A name is first matched against this program's referenced assemblies, and
        /// otherwise loaded from a path, where a ".dll" name is resolved in the report file's
        /// folder. Errors go to the message list.
        /// </summary>
        private void LoadLibrary(string assemblyName, bool dataItem)
        {
            try
            {
                if (assemblyName.StartsWith("System.") || assemblyName.Equals("System") || assemblyName.Equals("mscorlib"))
                    return;

                Assembly assembly = null;

                foreach (AssemblyName name in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
                {
                    if (name.Name == assemblyName)
                    {
                        assembly = Assembly.Load(name);
                        break;
                    }
                }

                if (assembly == null)
                {
                    if (assemblyName.EndsWith(".dll") && _report.FileName.Length > 0)
                        assemblyName = Path.GetDirectoryName(_report.FileName) + Path.DirectorySeparatorChar + assemblyName;
                    assembly = Assembly.LoadFrom(assemblyName);
                }

                if (assembly != null)
                {
                    ItemOption iOption;

                    foreach (System.Type t in assembly.GetTypes())
                    {
                        if (t.IsClass)
                        {
                            // The dataItem pass takes subclasses of DataItemBase; the other pass
                            // takes the remaining ItemBase subclasses. This splits each assembly
                            // into two groups.
                            if ((t.IsSubclassOf(typeof(DataItemBase)) && dataItem)
                                || (t.IsSubclassOf(typeof(ItemBase)) && !dataItem && !t.IsSubclassOf(typeof(DataItemBase))))
                            {
                                // An instance is needed to read its toolbox image, so only types
                                // with a parameterless constructor are listed; image 3 is used
                                // when the item gives none.
                                if (t.GetConstructor(System.Type.EmptyTypes) != null)
                                {
                                    ItemBase o = (ItemBase)assembly.CreateInstance(t.FullName);
                                    Image img;
                                    if (o.ToolBoxImage == null)
                                        img = treeImageList.Images[3];
                                    else
                                        img = o.ToolBoxImage;

                                    iOption.Type = t;
                                    iOption.Name = t.Name;
                                    iOption.Image = img;
                                    // Taken before the image is added, so it equals the index that
                                    // Add gives the new image.
                                    iOption.ImageIdx = treeImageList.Images.Count;
                                    _itemOptions.Add(iOption);
                                    treeImageList.Images.Add(img);
                                }
                            }

                            if (t.IsSubclassOf(typeof(ExportManagerBase)) && !dataItem)
                            {
                                // Export managers are registered in the non-data pass only. Each
                                // one is built with a placeholder file name just to read its menu
                                // text.
                                ExportManagerBase emb = (ExportManagerBase)assembly.CreateInstance(t.FullName,
                                                false, BindingFlags.CreateInstance, null, new object[] { "@tmp" }, null, null);
                                // Hashtable.Add throws on a repeated menu text, which lands in the
                                // catch and becomes an error message.
                                _exporters.Add(emb.Text, t.FullName);
                                System.Windows.Forms.ToolStripMenuItem exportMenuSubItem =
                                                    new ToolStripMenuItem(emb.Text, null, new EventHandler(ExportToSubMenuItem_Click));
                                exportToMenuItem.DropDownItems.Add(exportMenuSubItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AddMessages(new ReportMessage(ReportMessageLevel.Error, "Assembly '" + assemblyName + "'\n" + ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds the item options, tree images and export menu. The order is library items, a
        /// separator, library data items, a separator, then both groups for each referenced file.
        /// For example, with 6 built-in images MIN_TREE_IMAGES_IDX is 5 and the list is trimmed
        /// back to 6 images.
        /// </summary>
        private void LoadLibraries()
        {
            while (treeImageList.Images.Count > MIN_TREE_IMAGES_IDX + 1)
                treeImageList.Images.RemoveAt(treeImageList.Images.Count - 1);

            exportToMenuItem.DropDownItems.Clear();


            _itemOptions = new ArrayList();
            _exporters = new Hashtable();


            string myAssName = _report.GetType().Assembly.GetName().Name;

            LoadLibrary(myAssName, false);

            ItemOption iOption = new ItemOption();
            iOption.Name = "";
            _itemOptions.Add(iOption);

            LoadLibrary(myAssName, true);

            _itemOptions.Add(iOption);

            foreach (string name in _report.Configuration.ReferencedFiles)
            {
                LoadLibrary(name, false);
                LoadLibrary(name, true);
            }

            // Refreshes the add buttons when a section is selected, since the type list may have
            // changed.
            if (reportTreePanel.SelectedNodes.Length > 0 
                && ((MyTreeNode)reportTreePanel.SelectedNodes[0]).Item is Section)
            {
                reportTreePanel.ClearOptions();
                ShowItemList();
            }

            // A disabled placeholder keeps the submenu from being empty.
            if (exportToMenuItem.DropDownItems.Count == 0)
            {
                exportToMenuItem.DropDownItems.Add("No export manager loaded.");
                exportToMenuItem.DropDownItems[0].Enabled = false;
            }
        }

		/// <summary>
		/// Adds an "Add" button for each loaded type other than the selected object's own type, and
		/// a spacer for each separator.
		/// </summary>
		private void ShowItemList()
		{
			if (SelectedItems.Length > 0)
			{
				object selectedObject = SelectedItems[0];
				foreach (ItemOption ioption in _itemOptions)
				{
					if (ioption.Name.Length > 0)
					{
						if (selectedObject != null && ioption.Type != null 
							&& !ioption.Type.Equals(selectedObject.GetType()))
						{
							reportTreePanel.AddOptionButton("Add " + ioption.Name, ioption.Image, ioption.Type);
						}
					}
					else
					{
						reportTreePanel.AddOptionSpace();
					}
				}
			}
		}

		/// <summary>
		/// Searches for the type in the loaded assemblies, this program, its referenced assemblies
		/// and the report's referenced files, in that order, and returns null when none has it.
		/// </summary>
		private System.Type MyGetType(string typeName)
		{
			System.Type t;

			t = System.Type.GetType(typeName);
			if (t != null) { return t; };

			t = Assembly.GetExecutingAssembly().GetType(typeName);
			if (t != null) { return t; }

			foreach (AssemblyName name in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
			{
				t = Assembly.Load(name).GetType(typeName);
				if (t != null) { return t; }
			}

			foreach (string name in _report.Configuration.ReferencedFiles)
			{
				// the file that LoadLibrary loaded the type from
				string file = name.EndsWith(".dll") && _report.FileName.Length > 0 ? Path.GetDirectoryName(_report.FileName) + Path.DirectorySeparatorChar + name : name;
				t = Assembly.LoadFrom(file).GetType(typeName);
				if (t != null) { return t; }
			}

			return null;
		}

		/// <summary>
		/// Dispatches toolbar clicks by item name. For split buttons only a click on the body acts;
		/// a click on the arrow just opens the dropdown.
		/// </summary>
		private void reportToolbar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			switch (e.ClickedItem.Name)
			{
				case "tsbNewReport":
					OpenNewReport();
					break;
				case "tsbOpenReport":
					OpenReport(true);
					break;
				case "tsbSaveReport":
					if (!((ToolStripSplitButton)e.ClickedItem).DropDownButtonPressed)
						SaveReport(_fileName);
					break;
				case "tsbPreview":
					if (!((ToolStripSplitButton)e.ClickedItem).DropDownButtonPressed)
						ShowPreview(null);
					break;
				case "tsbAbout":
					ShowAbout();
					break;
				case "tsbUndo":
					// After undo or redo, the object that changed is selected so its new state
					// shows in the tree and grid.
					_undo.Undo();
					SelectTreeItem(_undo.GetCurrentItem());
					SetUndoButtons();
					break;
				case "tsbRedo":
					_undo.Redo();
					SelectTreeItem(_undo.GetCurrentItem());
					SetUndoButtons();
					break;
				case "tsbOptions":
					OptionForm frm = new OptionForm();
					frm.ShowDialog();
					
					// The drawing settings may have changed in the dialog, so they are read again
					// and the page is redrawn.
					_pageControl.DrawDesignBounds = (bool)Settings.GetSetting("DrawItemBounds");
					_pageControl.DrawDesignNames = (bool)Settings.GetSetting("DrawItemNames");
					_pageControl.DrawDesignGuideLines = (bool)Settings.GetSetting("DrawGuideLines");
					_pageControl.Refresh();
					frm.Dispose();
					
					break;
			}
		}

		private void saveMenuItem_Click(object sender, EventArgs e)
		{
			SaveReport(_fileName);
		}

		private void saveReportAsMenuItem_Click(object sender, EventArgs e)
		{
			SaveReport("");
		}

		private void showPreviewMenuItem_Click(object sender, EventArgs e)
		{
			ShowPreview(null);
		}

        /// <summary>
        /// The page is redrawn after a new printer is chosen.
        /// </summary>
        private void selectPrinterMenuItem_Click(object sender, EventArgs e)
        {
            if (_report.ShowPrinterDialog() == DialogResult.OK)
            {
                ShowSelectedPrinterMenuText();
                _pageControl.Refresh();
            }
        }

        /// <summary>
        /// Builds the chosen export manager with the report's file name and proposes its file name
        /// in the save dialog. The dialog's name is put back afterwards, so the next save is not
        /// affected.
        /// </summary>
        private void ExportToSubMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string fileName = _fileName;

                string typeName = _exporters[((ToolStripDropDownItem)sender).Text].ToString();
                System.Type t = MyGetType(typeName);
                ExportManagerBase em = (ExportManagerBase)t.Assembly.CreateInstance(typeName,
                                false, BindingFlags.CreateInstance, null, new object[] { fileName }, null, null);

                saveFile.FileName = em.FileName;
                fileName = saveFile.ShowDialog() == DialogResult.OK ? saveFile.FileName : "";
                saveFile.FileName = _fileName;

                if (fileName != "")
                {
                    em.FileName = fileName;
                    _report.Export(em);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error exporting the report\n" + ex.Message, "Export", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                ShowDiagnostic();
            }
        }

        /// <summary>
        /// Cancels closing when the user cancels, or when the offered save did not complete.
        /// </summary>
        private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_saved)
            {
                switch (MessageBox.Show("The report is not saved.\nSave it?", "Warning", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                {
                    case DialogResult.Cancel:
                        e.Cancel = true;
                        break;
                    case DialogResult.Yes:
                        SaveReport(_fileName);
                        e.Cancel = !_saved;
                        break;
                }
            }
        }

		/// <summary>
		/// MIN_TREE_IMAGES_IDX must be set before the first report is opened, because opening calls
		/// RefreshTree and LoadLibraries, which trim images down to it.
		/// </summary>
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			openFile.Filter = FILE_FILTER;
			openFile.DefaultExt = FILE_DEFAULT_EXT;
            openFile.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			saveFile.Filter = FILE_FILTER;
			saveFile.DefaultExt = FILE_DEFAULT_EXT;
            saveFile.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            MIN_TREE_IMAGES_IDX = treeImageList.Images.Count - 1;

			_preview = new NeoDataType.MyNeoReport.UI.Preview();
			_preview.Dock = DockStyle.Fill;
            _preview.ButtonOpenReportVisible = false;
            tabPagePreview.Controls.Add(_preview);

			if (_fileName != "")
				OpenReport(false);
			else
				OpenNewReport();

			ShowSelectedPrinterMenuText();

            CreateReleaseFile();
		}

		/// <summary>
		/// Opens a web page in the default browser.
		/// </summary>
		private void pictureBox1_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.reportvendor.example");
		}

		/// <summary>
		/// Tab indexes follow the order in which the tabs were added: 1 Preview, 2 Messages, 3
		/// Script, 4 Source.
		/// </summary>
		private void designerTabs_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			switch (designerTabs.SelectedIndex)
			{
				case 1:
					ShowPreview(_preview);
					break;
				case 2:
					ShowDiagnostic();
					break;
				case 3:
					string[] lines = _report.GetScriptCode().Replace("\r\n", "\n").Split(new char[]{'\n'});
					string sCode = "";
					int i = 0;
					int mLen = lines.Length.ToString().Length;
					foreach (string line in lines)
					{
						i++;
						sCode += i.ToString().PadLeft(mLen) + ":  " + line + "\r\n";
					}
					scriptTextbox.Text = sCode;
					break;
				case 4:
					txtSource.Text = _report.GetSource();
					break;
			}
		}


		/// <summary>
		/// Writes a text file of "~key:value" lines next to the program, describing the designer
		/// and engine releases. Any old file is replaced. A folder that cannot be written leaves no
		/// file; other errors reach MainForm_Load.
		/// </summary>
		private void CreateReleaseFile()
		{
			string fileName = Assembly.GetExecutingAssembly().Location;
			string appPath = Path.GetDirectoryName(fileName);

			StreamWriter sw = null;

			try
			{
				File.Delete(appPath + "\\releaseinfo.txt");
				sw = new StreamWriter(appPath + "\\releaseinfo.txt");

				sw.WriteLine("~product:MyNeoReport Designer");
				sw.WriteLine("~date:" + File.GetLastWriteTime(fileName).ToString("yyyy/MM/dd"));
				sw.WriteLine("~release:" + Assembly.GetExecutingAssembly().GetName().Version.ToString());
				sw.WriteLine("~description:MyNeoReport Designer update");
				sw.WriteLine("~n:");
				sw.WriteLine("~end:");
				sw.WriteLine();

				sw.WriteLine("~product:MyNeoReport Engine");
				sw.WriteLine("~date:" + BuildInfo.ReleaseDate.ToString("yyyy/MM/dd"));
				sw.WriteLine("~release:" + BuildInfo.FullVersion);
				sw.WriteLine("~description:MyNeoReport Engine update");
				sw.WriteLine("~n:");
				sw.WriteLine("~end:");
			}
			catch (UnauthorizedAccessException)
			{
				// a read-only install folder keeps no release file
			}
			finally
			{
				if (sw != null)
					sw.Close();
			}

		}

		private void button1_Click(object sender, EventArgs e)
		{
		}

        /// <summary>
        /// Applies the same rule as page_ItemSelected before the tree changes its selection: a node
        /// of another depth or kind clears the current selection.
        /// </summary>
        private void reportTreePanel_NodeBeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (reportTreePanel.SelectedNodes.Length > 0)
            {
                MyTreeNode selectedNode = (MyTreeNode)reportTreePanel.SelectedNodes[0];
                MyTreeNode node = (MyTreeNode)e.Node;

                if (selectedNode.Level != node.Level || !ItemsAreCompatible(selectedNode.Item, node.Item))
                {
                    reportTreePanel.DeselectAll();
                }
            }
        }
	}
}
