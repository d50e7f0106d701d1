using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace NeoDataType.MyNeoReport.UI
{
	/// <summary>Status of a drag of items.</summary>
	public enum DragItemStatus
	{
		/// <summary>The items start moving.</summary>
		DragStarting,
		/// <summary>The items were dropped.</summary>
		DragEnding
	}

	/// <summary>Handles a mouse press on the page.</summary>
	public delegate void MouseEventHandler(object sender, MouseEventArgs e);

	/// <summary>Handles a drag of items.</summary>
	public delegate void ItemDragEventHandler(object sender, ItemDragEventArgs e);

	/// <summary>
	/// Data of a mouse press on the page: the item and the section under the mouse.
	/// </summary>
	public class MouseEventArgs : System.Windows.Forms.MouseEventArgs
	{
		private ItemBase _item;
		private Section _section;

		/// <summary>Creates the event data.</summary>
		public MouseEventArgs(System.Windows.Forms.MouseEventArgs e, ItemBase item, Section section)
			: base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
		{
			_item = item;
			_section = section;
		}

		/// <summary>The item under the mouse, or null.</summary>
		public ItemBase Item
		{
			get { return _item; }
		}

		/// <summary>The section under the mouse, or null.</summary>
		public Section Section
		{
			get { return _section; }
		}
	}

	/// <summary>
	/// Data of a drag of items.
	/// </summary>
	public class ItemDragEventArgs : EventArgs
	{
		private ItemBaseCollection _items;
		private Rectangle[] _initialBounds;
		private DragItemStatus _status;
		private Section _sectionUnderMouse;

		/// <summary>Creates the event data.</summary>
		public ItemDragEventArgs(ItemBaseCollection items, Rectangle[] initialBounds, DragItemStatus status, Section sectionUnderMouse)
		{
			_items = items;
			_initialBounds = initialBounds;
			_status = status;
			_sectionUnderMouse = sectionUnderMouse;
		}

		/// <summary>The dragged items.</summary>
		public ItemBaseCollection Items
		{
			get { return _items; }
		}

		/// <summary>Bounds of the items before the drag.</summary>
		public Rectangle[] InitialBounds
		{
			get { return _initialBounds; }
		}

		/// <summary>Status of the drag.</summary>
		public DragItemStatus Status
		{
			get { return _status; }
		}

		/// <summary>The section under the mouse.</summary>
		public Section SectionUnderMouse
		{
			get { return _sectionUnderMouse; }
		}
	}

	/// <summary>
	/// The design surface: the page's sections as bands, their items drawn as they print.
	/// Items are selected with a click (Ctrl toggles), moved by dragging and resized from their lower-right corner.
	/// </summary>
	public class PageControl : UserControl
	{
		private const int MARGIN = 10;
		private const int TITLE_HEIGHT = 18;
		private const int GRIP = 6;
		private const int GUIDE_STEP = 50;

		private Page _page;
		private bool _drawDesignBounds;
		private bool _drawDesignNames;
		private bool _drawDesignGuideLines;
		private ItemBaseCollection _selected = new ItemBaseCollection();
		private bool _mouseDown;
		private bool _dragging;
		private bool _resizing;
		private Point _dragStart;
		private Rectangle[] _initialBounds;

		/// <summary>Raised when a click selects or deselects an item.</summary>
		public event ItemSelectedEventHandler ItemSelected;

		/// <summary>Raised when the mouse is pressed on the page.</summary>
		public event MouseEventHandler ItemMouseDown;

		/// <summary>Raised when a drag of the selected items starts and ends.</summary>
		public event ItemDragEventHandler ItemDragging;

		/// <summary>Creates the control.</summary>
		public PageControl()
		{
			this.DoubleBuffered = true;
			this.AutoScroll = true;
			this.BackColor = SystemColors.AppWorkspace;
		}

		/// <summary>Shows a page.</summary>
		public void SetPage(Page page)
		{
			if (_page != null)
			{
				_page.Changed -= new EventHandler(page_Changed);
			}
			_page = page;
			if (_page != null)
			{
				_page.Changed += new EventHandler(page_Changed);
			}
			_selected.Clear();
			Invalidate();
		}

		/// <summary>Repaints the page when a property of it, of a section or of an item changes.</summary>
		private void page_Changed(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>Outlines the items.</summary>
		public bool DrawDesignBounds
		{
			get { return _drawDesignBounds; }
			set
			{
				_drawDesignBounds = value;
				Invalidate();
			}
		}

		/// <summary>Writes the items' names.</summary>
		public bool DrawDesignNames
		{
			get { return _drawDesignNames; }
			set
			{
				_drawDesignNames = value;
				Invalidate();
			}
		}

		/// <summary>Draws guide lines in the bands.</summary>
		public bool DrawDesignGuideLines
		{
			get { return _drawDesignGuideLines; }
			set
			{
				_drawDesignGuideLines = value;
				Invalidate();
			}
		}

		/// <summary>Adds an item to the shown selection, raising no event.</summary>
		public void SelectItem(ItemBase item)
		{
			if (!_selected.Contains(item))
			{
				_selected.Add(item);
			}
			Invalidate();
		}

		/// <summary>Empties the shown selection, raising no event.</summary>
		public void DeselectAllItems()
		{
			_selected.Clear();
			Invalidate();
		}

		#region Layout
		/// <summary>Gets the areas of the sections' bands, below their titles, in page coordinates.</summary>
		private Rectangle[] GetBandAreas()
		{
			Section[] sections = _page == null ? new Section[0] : _page.Sections;
			Rectangle[] areas = new Rectangle[sections.Length];
			int width = GetPageWidth();
			int y = MARGIN;
			for (int i = 0; i < sections.Length; i++)
			{
				areas[i] = new Rectangle(MARGIN, y + TITLE_HEIGHT, width, sections[i].Height);
				y = areas[i].Bottom + MARGIN;
			}
			this.AutoScrollMinSize = new Size(width + 2 * MARGIN, y);
			return areas;
		}

		/// <summary>Gets the printable width of the report's page settings: the paper's width less the side margins.</summary>
		private int GetPageWidth()
		{
			if (_page == null)
			{
				return 0;
			}
			PageSettings settings = _page.Report.Engine.DefaultPageSettings;
			int paperWidth = settings.Landscape ? settings.PaperSize.Height : settings.PaperSize.Width;
			return paperWidth - settings.Margins.Left - settings.Margins.Right;
		}

		private Rectangle GetItemBounds(ItemBase item, Rectangle area)
		{
			return new Rectangle(area.Left + item.X, area.Top + item.Y, item.Width, item.Height);
		}

		/// <summary>Gets the index of the section whose band (title included) holds the point, or -1.</summary>
		private int SectionAt(Rectangle[] areas, Point p)
		{
			for (int i = 0; i < areas.Length; i++)
			{
				if (p.Y >= areas[i].Top - TITLE_HEIGHT && p.Y < areas[i].Bottom + MARGIN)
				{
					return i;
				}
			}
			return -1;
		}

		private Point ToPage(Point p)
		{
			return new Point(p.X - this.AutoScrollPosition.X, p.Y - this.AutoScrollPosition.Y);
		}
		#endregion

		#region Painting
		/// <summary>Draws the bands and their items.</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_page == null)
			{
				return;
			}
			Graphics g = e.Graphics;
			g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);
			Rectangle[] areas = GetBandAreas();
			Section[] sections = _page.Sections;
			Pen dotted = new Pen(Color.Gray);
			dotted.DashStyle = DashStyle.Dot;
			for (int i = 0; i < sections.Length; i++)
			{
				Rectangle area = areas[i];
				Rectangle title = new Rectangle(area.Left, area.Top - TITLE_HEIGHT, area.Width, TITLE_HEIGHT);
				g.FillRectangle(SystemBrushes.Control, title);
				g.DrawString(sections[i].Name + " (" + sections[i].Height + ")", this.Font, SystemBrushes.ControlText, title.Left + 2, title.Top + 2);
				g.FillRectangle(Brushes.White, area);
				if (_drawDesignGuideLines)
				{
					for (int x = area.Left + GUIDE_STEP; x < area.Right; x += GUIDE_STEP)
					{
						g.DrawLine(dotted, x, area.Top, x, area.Bottom);
					}
					for (int y = area.Top + GUIDE_STEP; y < area.Bottom; y += GUIDE_STEP)
					{
						g.DrawLine(dotted, area.Left, y, area.Right, y);
					}
				}
				Region clip = g.Clip;
				g.SetClip(area);
				foreach (ItemBase item in sections[i].Items)
				{
					Rectangle bounds = GetItemBounds(item, area);
					item.Draw(g, bounds, true);
					if (_drawDesignBounds)
					{
						g.DrawRectangle(dotted, bounds);
					}
					if (_drawDesignNames)
					{
						g.DrawString(item.Name, this.Font, Brushes.Gray, bounds.Left, bounds.Top);
					}
					if (_selected.Contains(item))
					{
						g.DrawRectangle(Pens.Blue, bounds);
						g.FillRectangle(Brushes.Blue, bounds.Right - GRIP, bounds.Bottom - GRIP, GRIP, GRIP);
					}
				}
				g.Clip = clip;
			}
			dotted.Dispose();
		}
		#endregion

		#region Mouse
		/// <summary>Selects the item under the mouse and prepares a drag.</summary>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Point p = ToPage(e.Location);
			Rectangle[] areas = GetBandAreas();
			int index = SectionAt(areas, p);
			Section section = index < 0 ? null : _page.Sections[index];
			ItemBase item = null;
			if (section != null)
			{
				foreach (ItemBase candidate in section.Items)
				{
					if (GetItemBounds(candidate, areas[index]).Contains(p))
					{
						item = candidate;
					}
				}
			}
			bool control = (Control.ModifierKeys & Keys.Control) != 0;
			if (item == null)
			{
				if (!control)
				{
					_selected.Clear();
				}
			}
			else if (control && _selected.Contains(item))
			{
				_selected.Remove(item);
				OnItemSelected(item, false);
			}
			else if (!_selected.Contains(item))
			{
				if (!control)
				{
					_selected.Clear();
				}
				_selected.Add(item);
				OnItemSelected(item, true);
			}
			Invalidate();
			if (ItemMouseDown != null)
			{
				ItemMouseDown(this, new MouseEventArgs(e, item, section));
			}
			_mouseDown = e.Button == MouseButtons.Left && item != null && _selected.Contains(item);
			if (_mouseDown)
			{
				Rectangle bounds = GetItemBounds(item, areas[index]);
				_resizing = p.X >= bounds.Right - GRIP && p.Y >= bounds.Bottom - GRIP;
				_dragStart = p;
			}
		}

		private void OnItemSelected(ItemBase item, bool selected)
		{
			if (ItemSelected != null)
			{
				ItemSelected(this, new ItemSelectedEventArgs(item, selected));
			}
		}

		/// <summary>Moves or resizes the selected items with the mouse.</summary>
		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!_mouseDown)
			{
				return;
			}
			Point p = ToPage(e.Location);
			int dx = p.X - _dragStart.X;
			int dy = p.Y - _dragStart.Y;
			if (!_dragging)
			{
				if (dx == 0 && dy == 0)
				{
					return;
				}
				_dragging = true;
				_initialBounds = new Rectangle[_selected.Count];
				for (int i = 0; i < _selected.Count; i++)
				{
					_initialBounds[i] = new Rectangle(_selected[i].X, _selected[i].Y, _selected[i].Width, _selected[i].Height);
				}
				if (ItemDragging != null)
				{
					ItemDragging(this, new ItemDragEventArgs(_selected, _initialBounds, DragItemStatus.DragStarting, null));
				}
			}
			for (int i = 0; i < _selected.Count; i++)
			{
				if (_resizing)
				{
					_selected[i].Width = Math.Max(1, _initialBounds[i].Width + dx);
					_selected[i].Height = Math.Max(1, _initialBounds[i].Height + dy);
				}
				else
				{
					_selected[i].X = _initialBounds[i].X + dx;
					_selected[i].Y = _initialBounds[i].Y + dy;
				}
			}
			Invalidate();
		}

		/// <summary>Ends a drag: moved items dropped on another band go into its section.</summary>
		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (_dragging)
			{
				Rectangle[] areas = GetBandAreas();
				Section[] sections = _page.Sections;
				int index = SectionAt(areas, ToPage(e.Location));
				Section target = index < 0 ? null : sections[index];
				if (target != null && !_resizing)
				{
					foreach (ItemBase item in _selected)
					{
						if (item.Section != target)
						{
							// keep the item where it was dropped: its top in page coordinates, made relative to the new band
							int top = areas[Array.IndexOf(sections, item.Section)].Top + item.Y;
							item.Y = top - areas[index].Top;
							item.MoveToSection(target);
						}
					}
				}
				if (ItemDragging != null)
				{
					ItemDragging(this, new ItemDragEventArgs(_selected, _initialBounds, DragItemStatus.DragEnding, target));
				}
				Invalidate();
			}
			_mouseDown = false;
			_dragging = false;
		}
		#endregion
	}
}
