/*
 * Draws its own row of tabs and shows one child page below it. Add docks each page hidden under
 * the row, and CurrentPage makes only the chosen one visible. TabRectangles lays the tabs out left
 * to right by text width, and both OnPaint and OnMouseClick use it, so a click hits what was
 * painted. ClosePage lets PageClosing handlers veto a close before the page is removed and
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalmeDor.CustomTab
{
	public delegate void PageAddedEventHandler(TabPage page);

	/// <summary>
	/// A handler sets cancel to true to keep the page; ClosePage acts on the value left after all
	/// handlers ran.
	/// </summary>
	public delegate void PageClosingEventHandler(TabPage page, ref bool cancel);

	/// <summary>
	/// A tab control: a row of tabs TopMargin pixels below its top, one a page, and below it the
	/// current page. A click on a tab makes its page current; a click on a close mark closes it.
	/// </summary>
	public class PageCollection : System.Windows.Forms.Control
	{
		private const int RowHeight = 22;
		/// <summary>
		/// Side of the square close mark; every tab's width includes it, even when its page is not
		/// closable.
		/// </summary>
		private const int MarkSize = 14;
		private readonly List<TabPage> _pages = new List<TabPage>();
		private TabPage _currentPage;

		public event PageAddedEventHandler PageAdded;
		public event PageClosingEventHandler PageClosing;

		public PageCollection()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			TabColor = SystemColors.Control;
		}

		public Color TabColor { get; set; }

		public int TopMargin { get; set; }

		public IList<TabPage> Pages
		{
			get { return _pages.AsReadOnly(); }
		}

		public TabPage CurrentPage
		{
			get { return _currentPage; }
			set
			{
				_currentPage = value;
				foreach (TabPage page in _pages)
					page.Visible = page == value;
				Invalidate();
			}
		}

		public void Add(TabPage page)
		{
			_pages.Add(page);
			// The page is added hidden, so Add does not switch pages; it shows once made
			// CurrentPage.
			page.Visible = false;
			page.Bounds = PageBounds;
			page.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(page);
			Invalidate();
			if (PageAdded != null)
				PageAdded(page);
		}

		/// <summary>
		/// Raises PageClosing; unless a handler cancels, removes and disposes the page. True when
		/// it closed.
		/// </summary>
		public bool ClosePage(TabPage page)
		{
			bool cancel = false;
			if (PageClosing != null)
				PageClosing(page, ref cancel);
			if (cancel)
				return false;
			// The index is taken before removal. Closing current page 0 of three gives Max(0, -1)
			// = 0, the former second page; closing index 2 gives the page at 1.
			int index = _pages.IndexOf(page);
			_pages.Remove(page);
			Controls.Remove(page);
			if (_currentPage == page)
				CurrentPage = _pages.Count == 0 ? null : _pages[Math.Max(0, index - 1)];
			page.Dispose();
			Invalidate();
			return true;
		}

		private Rectangle PageBounds
		{
			// Math.Max keeps the height at 0 when the control is shorter than TopMargin +
			// RowHeight.
			get { return new Rectangle(0, TopMargin + RowHeight, Width, Math.Max(0, Height - TopMargin - RowHeight)); }
		}

		protected override void OnResize(EventArgs e)
		{
			foreach (TabPage page in _pages)
				page.Bounds = PageBounds;
			base.OnResize(e);
		}

		/// <summary>
		/// The tabs' places along the row, one a page, in the pages' order.
		/// </summary>
		internal List<Rectangle> TabRectangles()
		{
			var tabs = new List<Rectangle>();
			int x = 0;
			foreach (TabPage page in _pages)
			{
				// The width is 20 for an image, plus the text width, 12 px padding and the mark:
				// text 60 px wide with no image gives 0 + 60 + 12 + 14 = 86.
				int width = (page.Image == null ? 0 : 20) + TextRenderer.MeasureText(page.Text, Font).Width + 12 + MarkSize;
				tabs.Add(new Rectangle(x, TopMargin, width, RowHeight));
				x += width;
			}
			return tabs;
		}

		internal static Rectangle CloseMarkRectangle(Rectangle tab)
		{
			// The mark's right edge sits 4 px in, and it is vertically centred: with RowHeight 22
			// its top is tab.Top + 4.
			return new Rectangle(tab.Right - MarkSize - 4, tab.Top + (tab.Height - MarkSize) / 2, MarkSize, MarkSize);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			List<Rectangle> tabs = TabRectangles();
			for (int i = 0; i < _pages.Count; i++)
			{
				Rectangle tab = tabs[i];
				if (!tab.Contains(e.Location))
					continue;
				// On a closable page a click on the mark closes it; anywhere else in the tab
				// selects it. Tabs do not overlap, so the first hit ends the loop.
				if (_pages[i].Closable && CloseMarkRectangle(tab).Contains(e.Location))
					ClosePage(_pages[i]);
				else
					CurrentPage = _pages[i];
				return;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			List<Rectangle> tabs = TabRectangles();
			for (int i = 0; i < _pages.Count; i++)
			{
				TabPage page = _pages[i];
				Rectangle tab = tabs[i];
				if (page == _currentPage)
					using (var brush = new SolidBrush(TabColor))
						e.Graphics.FillRectangle(brush, tab);
				// The width and height are drawn minus 1 because DrawRectangle includes the right
				// and bottom edge.
				e.Graphics.DrawRectangle(SystemPens.ControlDark, tab.X, tab.Y, tab.Width - 1, tab.Height - 1);
				int textX = tab.X + 4;
				if (page.Image != null)
				{
					e.Graphics.DrawImage(page.Image, textX, tab.Y + 3, 16, 16);
					textX += 20;
				}
				TextRenderer.DrawText(e.Graphics, page.Text, Font, new Point(textX, tab.Y + 4), ForeColor);
				if (page.Closable)
				{
					Rectangle mark = CloseMarkRectangle(tab);
					e.Graphics.DrawLine(SystemPens.ControlText, mark.Left + 3, mark.Top + 3, mark.Right - 4, mark.Bottom - 4);
					e.Graphics.DrawLine(SystemPens.ControlText, mark.Left + 3, mark.Bottom - 4, mark.Right - 4, mark.Top + 3);
				}
			}
		}
	}
}
