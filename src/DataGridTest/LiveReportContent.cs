/*
 * The owner-drawn cell area of LiveReportGrid. It paints the rows of ownerGrid.Report.ListItems
 * starting at row topIndex, shifted left by hdelta pixels, and keeps a rectangular selection as
 * half-open ranges [sely1, sely2) of rows and [selx1, selx2) of columns. When selx1 is 0 the whole
 * row width is highlighted. A mouse press starts a selection, moves and a 50 ms timer extend it
 * and auto-scroll through the grid, and releasing the button reports the inclusive range to the
 * report. ownerGrid must be set before the control paints or handles the mouse.
 */
namespace DataGridTest
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;

	/// <summary>
	/// Summary description for LiveReportContent.
	/// </summary>
	public class LiveReportContent : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Refreshed from the font on each paint. The value 8 applies only until the first paint.
		/// </summary>
		private int lineHeight = 8;
		private int topIndex = 0;
		/// <summary>
		/// The horizontal scroll offset in pixels, subtracted from every column position.
		/// </summary>
		private int hdelta = 0;

		/// <summary>
		/// All zero means no selection.
		/// </summary>
		private int sely1 = 0;
		private int selx1 = 0;
		private int sely2 = 0;
		private int selx2 = 0;

		System.ComponentModel.Container components;
		public LiveReportGrid ownerGrid;

		private bool isTracking = false;
		private int trackCell = 0;
		private int trackRow = 0;
		private System.Windows.Forms.Timer trackTimer;
		/// <summary>
		/// How far to scroll on each timer tick while dragging outside the area: rows for autoDY,
		/// pixels for autoDX.
		/// </summary>
		private int autoDY;
		private int autoDX;
		/// <summary>
		/// The last mouse position, replayed on each timer tick so the selection keeps following
		/// while the view scrolls under a still mouse.
		/// </summary>
		private int lastmx;
		private int lastmy;

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		public static extern int ScrollWindowEx (IntPtr hWnd, int dx, int dy, IntPtr scrollRect, IntPtr clipRect, IntPtr hrgn, IntPtr updateRect, uint flags);

		
		public LiveReportContent()
		{
			InitializeComponent();

			trackTimer = new Timer();
			trackTimer.Interval = 50;
			trackTimer.Tick += new EventHandler(trackTimer_Tick);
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

		private void InitializeComponent()
		{
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "LiveReportContent";
			this.Size = new System.Drawing.Size(288, 184);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.LiveReportContent_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.LiveReportContent_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.LiveReportContent_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LiveReportContent_MouseDown);
		}

		private string ColText(ListViewItem item, int col)
		{
			return item.SubItems[col].Text;
		}

		private void LiveReportContent_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Font font = GetFont();
			lineHeight = font.Height;
			
			g.FillRectangle(SystemBrushes.Window, 0, 0, Width, Height);

			if (ownerGrid.Report == null)
				return;

			int nCols = ownerGrid.Report.Columns.Count;

			// The loop stops after the last item or once y passes the bottom of the control.
			for (int y = 0, i = topIndex; i < this.Count && y < Height; i++)
			{
				ListViewItem lvi = (ListViewItem) ownerGrid.Report.ListItems[i];
				// A selection that starts in column 0 is filled once across the full width, and
				// only the text is then clipped per column.
				if (i >= sely1 && i < sely2 && selx1 == 0)
				{
					// hack for fast full-width selection
					g.SetClip(new Rectangle(
						0, y,
						Width, lineHeight
						));
					g.FillRectangle(SystemBrushes.Highlight, 0, y, Width, lineHeight);
					for (int j = 0; j < nCols; j++)
					{
						// Clipping to each column stops long text from spilling into the next
						// column. Text starts 4 pixels into its column.
						g.SetClip(new Rectangle(
							ColumnStart(j) - hdelta, y,
							ColumnWidth(j), lineHeight
							));
						g.DrawString(ColText(lvi, j), font, SystemBrushes.HighlightText, 
							4 - hdelta + ColumnStart(j), y);
					}
				}
				else
				{
					for (int j = 0; j < nCols; j++)
					{				
						g.SetClip(new Rectangle(
							ColumnStart(j) - hdelta, y,
							ColumnWidth(j), lineHeight
							));
						if (i >= sely1 && i < sely2 && j >= selx1 && j < selx2)
						{
							g.FillRectangle(SystemBrushes.Highlight, ColumnStart(j) - hdelta, y, ColumnWidth(j), lineHeight);
							g.DrawString(ColText(lvi, j), font, SystemBrushes.HighlightText, 
								4 - hdelta + ColumnStart(j), y);
						}
						else
						{
							g.DrawString(ColText(lvi, j), font, SystemBrushes.WindowText,
								4 - hdelta + ColumnStart(j), y);
						}
					}
				}
				y += lineHeight;
			}
		}

		/// <summary>
		/// Column 0 starts at 0, and each later column follows it at a fixed 60 pixels. With Width
		/// 408 and 5 columns, column 0 is 168 wide and column 2 starts at 168 + 60 = 228.
		/// </summary>
		public int ColumnStart(int col)
		{
			if (col == 0)
				return 0;
			return ColumnWidth(0) + (col - 1) * 60;
		}

		/// <summary>
		/// Column 0 takes the width left over after the 60-pixel columns, but never less than 100.
		/// With Width 300 and 5 columns, 300 − 240 = 60, so it gets 100.
		/// </summary>
		public int ColumnWidth(int col)
		{
			if (col == 0)
			{
				// resize first column to fit whole window
				int w = Width - (60) * (ownerGrid.Report.Columns.Count - 1);
				return Math.Max(100, w);
			}
			return 60;
		}

		/// <summary>
		/// x is in content coordinates, with hdelta already added. The column count is returned
		/// when x lies past the last column or there is no report.
		/// </summary>
		private int XToCell(int x)
		{
			int n = ownerGrid.Report != null ? ownerGrid.Report.Columns.Count : 0;
			for (int i = 0; i < n; i++)
			{
				if (x >= ColumnStart(i) && x < ColumnStart(i) + ColumnWidth(i))
					return i;
			}
			return n;
		}

		/// <summary>
		/// dy is the new top row. The pixels move by (old top − new top) × lineHeight; going from
		/// row 10 to row 12 with lineHeight 13 shifts them up 26. Flag 2 invalidates the uncovered
		/// strip. topIndex changes only after the shift, because the shift needs the old value.
		/// </summary>
		public void ScrollTo(int dy)
		{
			// ugly hack adapted from Petzold
			ScrollWindowEx(this.Handle, 0, (topIndex - dy) * lineHeight, IntPtr.Zero, 
				IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 2 /* SW_INVALIDATE */);
			topIndex = dy;
		}

		/// <summary>
		/// The header buttons move by the same pixel amount before the cells do, so the two stay
		/// aligned.
		/// </summary>
		public void HScrollTo(int dx)
		{
			ownerGrid.OffsetHeader(hdelta - dx);
			ScrollWindowEx(this.Handle, hdelta - dx, 0, IntPtr.Zero, 
				IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 2 /* SW_INVALIDATE */);
			hdelta = dx;
		}

		private Font GetFont()
		{
			return this.Font;
		}

		private void InvalidateSelection()
		{
			Invalidate(SelectionRectangle());
		}

		/// <summary>
		/// The result is in client coordinates, so it depends on the current topIndex and hdelta.
		/// </summary>
		private Rectangle SelectionRectangle()
		{
			if (selx1 == 0)
			{
				// hack for fast full width selection
				return new Rectangle(
					0, (sely1 - topIndex) * lineHeight,
					Width, (sely2 - sely1) * lineHeight
					);
			}
			return new Rectangle(
				ColumnStart(selx1) - hdelta, (sely1 - topIndex) * lineHeight,
				ColumnStart(selx2) - ColumnStart(selx1), (sely2 - sely1) * lineHeight
				);
		}

		/// <summary>
		/// The two corners are inclusive cells in any order and are sorted into half-open ranges.
		/// Corners (5,2) and (3,1) give rows 3–6 exclusive and columns 1–3 exclusive. Only the XOR
		/// of the old and new rectangles is repainted.
		/// </summary>
		private void SelectCellRange(int y1, int x1, int y2, int x2)
		{
			Region r = new Region(SelectionRectangle());
			if (y1 <= y2)
			{
				sely1 = y1;
				sely2 = y2 + 1;
			}
			else
			{
				sely1 = y2;
				sely2 = y1 + 1;
			}
			if (x1 <= x2)
			{
				selx1 = x1;
				selx2 = x2 + 1;
			}
			else
			{
				selx1 = x2;
				selx2 = x1 + 1;
			}
			Region r2 = new Region(SelectionRectangle());
			r.Xor(r2);
			Invalidate(r);
		}

		public void ClearSelection()
		{
			// The old area is invalidated before the reset, because afterwards the rectangle is
			// empty.
			InvalidateSelection();
			sely1 = selx1 = sely2 = selx2 = 0;
			InvalidateSelection();
		}

		private void LiveReportContent_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			lastmx = e.X;
			lastmy = e.Y;
			
			int x = e.X + hdelta;
			int y = e.Y;
			int row = this.topIndex + (y / lineHeight);

			int cc = this.XToCell(x);

			autoDX = autoDY = 0;

			// Only rows that exist and columns up to ClassCount start a selection. A press
			// anywhere else clears it.
			if (row >= 0 && row < this.Count && cc <= ClassCount)
			{
				isTracking = true;
				// Shift keeps the existing selection's top-left as the anchor and extends from
				// there to the clicked cell.
				if ((ModifierKeys & Keys.Shift) != 0)
				{
					// get existing origin
					trackRow = sely1;
					trackCell = selx1;
				}
				else
				{
					// start new selection
					trackRow = row;
					trackCell = cc;
				}
				SelectCellRange(trackRow, trackCell, row, cc);
				trackTimer.Start();
			}
			else
				ClearSelection();
		}

		private void trackTimer_Tick(object sender, EventArgs e)
		{
			if (autoDY != 0)
				ownerGrid.AutoVScroll(autoDY);
			if (autoDX != 0)
				ownerGrid.AutoHScroll(autoDX);
			TrackMouse(lastmx, lastmy);
		}

		/// <summary>
		/// A point above the area maps to topIndex, and rows past the end clamp to the last item.
		/// When the anchor is not column 0, the column is held within 1..ClassCount, so the drag
		/// never switches to full-width mode.
		/// </summary>
		private void TrackMouse(int ex, int ey)
		{
			int cx = ex + hdelta, cy = ey;
			
			int row, col;

			if (cy < 0)
				row = this.topIndex;
			else
				row = this.topIndex + (cy / lineHeight);
			if (cx >= 0)
				col = this.XToCell(cx);
			else
				col = 0;

			if (trackCell > 0)
			{
				if (col == 0)
					col = 1;
				if (col > this.ClassCount)
					col = this.ClassCount;
			}

			if (row >= Count)
				row = Count - 1;

			if (row >= 0 && row < Count)
				SelectCellRange(trackRow, trackCell, row, col);


			// auto-scroll
			if (cy < 0)
				autoDY = -1;
			else if (cy > (this.VisibleRows * this.lineHeight))
				autoDY = 1;
			else
				autoDY = 0;
			
			if (ex < 0)
				autoDX = -16;
			else if (ex >= this.Width)
				autoDX = 16;
			else
				autoDX = 0;
		}

		private void LiveReportContent_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (isTracking)
			{
				lastmx = e.X;
				lastmy = e.Y;
				TrackMouse(e.X, e.Y);
			}
		}

		private void LiveReportContent_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (isTracking)
			{
				trackTimer.Stop();
				isTracking = false;
			}
			// Runs on every release, even without tracking. The ranges are passed as inclusive; an
			// empty selection passes -1 as its first row.
			if (ownerGrid.Report != null)
				ownerGrid.Report.lstReport_SelectionChanged(sely1 == sely2 ? -1 : sely1, sely2 - 1, selx1, selx2 - 1);
		}

		public int Count
		{
			get
			{
				if (ownerGrid.Report == null)
					return 0;

				return ownerGrid.Report.ListItems.Count;
			}
		}

		/// <summary>
		/// Integer division counts whole rows only; a partly visible bottom row is not included.
		/// </summary>
		public int VisibleRows
		{
			get
			{
				return Height / lineHeight;
			}
		}

		public int ClassCount
		{
			get
			{
				if (ownerGrid.Report != null)
					return ownerGrid.Report.ClassCount;
				return 5;
			}
		}

		/// <summary>
		/// The sum of all column widths, which the grid uses as the horizontal scroll range. It is
		/// 1000 without a report.
		/// </summary>
		public int ContentWidth
		{
			get
			{
				if (ownerGrid.Report != null)
				{
					int ret = 0;
					// get width of the live report
					ArrayList al = ownerGrid.Report.Columns;
					for (int i = 0; i < al.Count; i++)
						ret += ColumnWidth(i);
					return ret;
				}
				return 1000;
			}
		}
	}
}
