/*
 * Hosts LiveReportContent under a row of header buttons, one per report column, with vertical and
 * horizontal scroll bars. Assigning Report rebuilds the buttons from the content's column layout
 * and recomputes the scroll ranges. Scroll bar events, and auto-scroll calls from the content
 * during a drag, go to the content's ScrollTo and HScrollTo. HScrollTo calls back OffsetHeader so
 * the buttons move with the cells. A click on a header button passes its column index to the
 * report.
 */
namespace DataGridTest
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;

	/// <summary>
	/// Summary description for LiveReportGrid.
	/// </summary>
	public class LiveReportGrid : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.VScrollBar vScrollBar;
		private System.Windows.Forms.HScrollBar hScrollBar;
		private LiveReportContent liveReportContent1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		private Button[] buttons;
		private PRITAVIO.Dialogs.LiveReport report;

		public LiveReportGrid()
		{
			InitializeComponent();
			// Set straight after the child is created, because the content reads the report
			// through this reference when it paints and handles the mouse.
			liveReportContent1.ownerGrid = this;
		}

		public PRITAVIO.Dialogs.LiveReport Report
		{
			get
			{
				return report;
			}
			set
			{
				report = value;

				// Old header buttons are removed first so assigning another report does not stack
				// buttons, and no report leaves none.
				if (buttons != null)
				{
					foreach (Button button in buttons)
					{
						this.Controls.Remove(button);
						button.Dispose();
					}
					buttons = null;
				}
				if (report == null)
					return;

				buttons = new Button[report.Columns.Count];
				for (int i = 0; i < report.Columns.Count; i++)
				{
					Button btn = new Button();
					// Buttons share the content's column geometry, shifted by the current
					// horizontal scroll.
					btn.Left = liveReportContent1.ColumnStart(i) - hScrollBar.Value;
					btn.Top = 0;
					btn.Width = liveReportContent1.ColumnWidth(i);
					// The content's top offset is 20; Mono draws no text on a button lower than 22, so
					// the content covers the last 2 pixels.
					btn.Height = 22;
					btn.Text = (string) report.Columns[i];
					btn.Enter += new EventHandler(btn_Enter);
					btn.Click += new EventHandler(btn_Click);

					buttons[i] = btn;
					Controls.Add(btn);
				}

				liveReportContent1.Invalidate();
				UpdateScrollers();
			}
		}

		/// <summary>
		/// Drops the selection and repaints every cell. The header and scroll ranges are not
		/// recomputed.
		/// </summary>
		public void RefreshContent()
		{
			liveReportContent1.ClearSelection();
			liveReportContent1.Invalidate();
		}

		/// <summary>
		/// Re-lays the buttons, because a resize changes the width of column 0 and so the start of
		/// every later column.
		/// </summary>
		private void UpdateHeader()
		{
			if (report == null)
				return;

			for (int i = 0; i < report.Columns.Count; i++)
			{
				Button btn = buttons[i];
				btn.Left = liveReportContent1.ColumnStart(i) - hScrollBar.Value;
				btn.Width = liveReportContent1.ColumnWidth(i);
			}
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vScrollBar = new System.Windows.Forms.VScrollBar();
			this.hScrollBar = new System.Windows.Forms.HScrollBar();
			this.liveReportContent1 = new DataGridTest.LiveReportContent();
			this.SuspendLayout();
			// 
			// vScrollBar
			// 
			this.vScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.vScrollBar.LargeChange = 50;
			this.vScrollBar.Location = new System.Drawing.Point(408, 20);
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Size = new System.Drawing.Size(16, 172);
			this.vScrollBar.TabIndex = 0;
			this.vScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar_Scroll);
			// 
			// hScrollBar
			// 
			this.hScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.hScrollBar.Enabled = false;
			this.hScrollBar.Location = new System.Drawing.Point(0, 192);
			this.hScrollBar.Name = "hScrollBar";
			this.hScrollBar.Size = new System.Drawing.Size(408, 16);
			this.hScrollBar.TabIndex = 1;
			this.hScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar_Scroll);
			// 
			// liveReportContent1
			// 
			this.liveReportContent1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.liveReportContent1.BackColor = System.Drawing.SystemColors.Window;
			this.liveReportContent1.Location = new System.Drawing.Point(0, 20);
			this.liveReportContent1.Name = "liveReportContent1";
			this.liveReportContent1.Size = new System.Drawing.Size(408, 172);
			this.liveReportContent1.TabIndex = 2;
			// 
			// LiveReportGrid
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.liveReportContent1);
			this.Controls.Add(this.hScrollBar);
			this.Controls.Add(this.vScrollBar);
			this.Name = "LiveReportGrid";
			this.Size = new System.Drawing.Size(424, 208);
			this.Resize += new System.EventHandler(this.LiveReportGrid_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.LiveReportGrid_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		private void LiveReportGrid_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}

		/// <summary>
		/// The vertical bar counts rows: Maximum is cnt − 1 and LargeChange is vis, so the highest
		/// reachable Value is cnt − vis; 100 rows with 13 visible allow tops 0 to 87. The
		/// horizontal bar counts pixels in the same way.
		/// </summary>
		private void UpdateScrollers()
		{
			int vis = liveReportContent1.VisibleRows;
			int cnt = liveReportContent1.Count;
			if (cnt > vis)
			{
				vScrollBar.Enabled = true;
				vScrollBar.Maximum = cnt - 1;
				vScrollBar.LargeChange = vis;
				if (vScrollBar.Value > cnt - vis)
					vScrollBar.Value = cnt - vis;
			}
			else
			{
				vScrollBar.Enabled = false;
				vScrollBar.Value = 0;
			}

			// horizontal scroller
			if (liveReportContent1.ContentWidth > liveReportContent1.Width)
			{
				hScrollBar.Enabled = true;
				hScrollBar.Maximum = liveReportContent1.ContentWidth;
				hScrollBar.LargeChange = liveReportContent1.Width;
				if (hScrollBar.Value > liveReportContent1.ContentWidth - liveReportContent1.Width)
					hScrollBar.Value = liveReportContent1.ContentWidth - liveReportContent1.Width;
			}
			else
			{
				hScrollBar.Enabled = false;
				hScrollBar.Value = 0;
			}
		}

		/// <summary>
		/// Scroll ranges are updated first so that the clamped values are what get pushed to the
		/// content. The header is updated last, against the new widths.
		/// </summary>
		private void LiveReportGrid_Resize(object sender, System.EventArgs e)
		{
			UpdateScrollers();
			liveReportContent1.ScrollTo(vScrollBar.Value);
			liveReportContent1.HScrollTo(hScrollBar.Value);
			liveReportContent1.Invalidate();
			UpdateHeader();
		}

		private void vScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			liveReportContent1.ScrollTo(e.NewValue);
		}

		private void hScrollBar_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			liveReportContent1.HScrollTo(e.NewValue);
		}

		internal void AutoVScroll(int dy)
		{
			int vis = liveReportContent1.VisibleRows;
			int cnt = liveReportContent1.Count;

			// The upper clamp runs first. When fewer rows exist than are visible, cnt − vis is
			// negative and the Minimum clamp then wins.
			int val = vScrollBar.Value + dy;

			if (val > cnt - vis)
				val = cnt - vis;
			if (val < vScrollBar.Minimum)
				val = vScrollBar.Minimum;

			vScrollBar.Value = val;
			liveReportContent1.ScrollTo(vScrollBar.Value);
		}

		internal void OffsetHeader(int dx)
		{
			if (buttons != null)
			{
				for (int i = 0; i < buttons.Length; i++)
					buttons[i].Left += dx;
			}
		}

		/// <summary>
		/// Clamped to Maximum − LargeChange, the highest value the user can reach with the bar
		/// itself.
		/// </summary>
		internal void AutoHScroll(int dx)
		{
			int val = hScrollBar.Value + dx;
			if (val < hScrollBar.Minimum)
				val = hScrollBar.Minimum;
			if (val > hScrollBar.Maximum - hScrollBar.LargeChange)
				val = hScrollBar.Maximum - hScrollBar.LargeChange;

			hScrollBar.Value = val;
			liveReportContent1.HScrollTo(hScrollBar.Value);
		}

		private void btn_Enter(object sender, EventArgs e)
		{
			// stop annoying cell focus
			liveReportContent1.Focus();
		}

		/// <summary>
		/// The clicked button is found by reference, and its array position is the column index
		/// passed on.
		/// </summary>
		private void btn_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				if (buttons[i] == (Button) sender)
					report.lstReport_ColumnClick(i);
			}
		}
	}
}
