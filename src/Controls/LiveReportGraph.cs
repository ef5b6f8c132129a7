/*
 * Draws a horizontally scrollable bar chart of one numeric column of a LiveReport. Each list item
 * gets a 50-pixel slot holding a 40-pixel bar and its centred label. Setting Report fills the
 * column picker, resizes the scroll bar and repaints. Scrolling shifts the already drawn pixels
 * with the Win32 ScrollWindowEx call and lets Paint redraw the exposed strip using the stored
 * offset curx.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace PRITAVIO.Controls
{
    public class LiveReportGraph : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.HScrollBar hScrollBar1;

        private System.Windows.Forms.Label label1;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.ComboBox cmbGraph;
        private PRITAVIO.Dialogs.LiveReport report = null;

        /// <summary>
        /// Bar width and slot pitch in pixels; bars start 10 pixels into their slot, so each bar
        /// ends on the next slot's edge.
        /// </summary>
        private const int barWidth = 40;
        private const int barStep = 50;

        /// <summary>
        /// Current horizontal scroll offset in pixels; Paint draws the first slot at -curx.
        /// </summary>
        private int curx;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int ScrollWindowEx(
                                           IntPtr hWnd, int dx, int dy, IntPtr scrollRect, IntPtr clipRect,
                                           IntPtr hrgn, IntPtr updateRect, uint flags);

        public LiveReportGraph()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            hScrollBar1.SmallChange = 16;
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbGraph = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Location = new System.Drawing.Point(0, 24);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(368, 112);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Resize += new System.EventHandler(this.pictureBox1_Resize);
            this.pictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox1_Paint);
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                | System.Windows.Forms.AnchorStyles.Right)));
            this.hScrollBar1.Location = new System.Drawing.Point(0, 136);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(368, 16);
            this.hScrollBar1.TabIndex = 1;
            this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(40, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 16);
            this.label1.TabIndex = 2;
            this.label1.Text = "Graph by:";
            // 
            // cmbGraph
            // 
            this.cmbGraph.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbGraph.Location = new System.Drawing.Point(120, 0);
            this.cmbGraph.Name = "cmbGraph";
            this.cmbGraph.Size = new System.Drawing.Size(144, 21);
            this.cmbGraph.TabIndex = 3;

            this.cmbGraph.SelectedIndexChanged += new System.EventHandler(this.cmbGraph_SelectedIndexChanged);
            // 
            // LiveReportGraph
            // 
            this.Controls.Add(this.cmbGraph);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.pictureBox1);
            this.Name = "LiveReportGraph";
            this.Size = new System.Drawing.Size(368, 152);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Bars are drawn in the top Height - 30 pixels, with the bottom 30 pixels left for item
        /// labels. Bar heights are scaled so the largest value fills h. Every cell of the graphed
        /// column must parse as a double, or Double.Parse throws. Only values above 0 draw a bar,
        /// so maxval is at least that value and the division is never by zero.
        /// </summary>
        private void pictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int h = pictureBox1.Height - 30;

            // draw background
            g.FillRectangle(Brushes.White, 0, 0, pictureBox1.Width, pictureBox1.Height);

            // ten horizontal lines
            for (int y = 1; y <= 10; y++)
                g.DrawLine(Pens.LightGray, 0, h * y / 10, pictureBox1.Width, h * y / 10);

            if (report != null)
            {
                double maxval = 0f;
                // The combo lists report columns from 1 upward, so combo index 0 reads sub-item 1.
                int j = cmbGraph.SelectedIndex + 1;
                int n;
                int i;

                for (n = 0; n < report.ListItems.Count; n++)
                {
                    double vv = Double.Parse((report.ListItems[n] as ListViewItem).SubItems[j].Text);
                    if (vv > maxval) maxval = vv;
                }
                // With curx 100, the first slot starts at -100 and its bar at -90, partly off the
                // left edge, while the third slot starts at 0.
                int left = -curx;
                for (i = 0; i < report.ListItems.Count; i++)
                {
                    ListViewItem lvi = report.ListItems[i] as ListViewItem;
                    double v = Double.Parse(lvi.SubItems[j].Text);
                    if (v > 0)
                    {
                        int height = (int)(v / maxval * h);
                        g.FillRectangle(Brushes.AliceBlue, left + 10,
                            h - height, barWidth, height);
                        g.DrawRectangle(Pens.Black, left + 10,
                            h - height, barWidth, height);
                    }
                    RectangleF textrect = new RectangleF(left, h + 5, barStep, 25);
                    using (StringFormat sf = new StringFormat())
                    {
                        sf.Alignment = StringAlignment.Center;

                        g.DrawString(lvi.Text, this.Font, Brushes.Black, textrect, sf);
                    }
                    left += barStep;
                }
            }
        }

        private void cmbGraph_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            pictureBox1.Invalidate();
        }

        public void Redraw()
        {
            pictureBox1.Invalidate();
        }
        /// <summary>
        /// Sets the scroll range to the total chart width of items * 50 pixels against the visible
        /// picture width. For example, 20 items give 1000 pixels; with a width of 368, Value is
        /// clamped to at most 632. When everything fits, the bar is reset to 0 and disabled.
        /// </summary>
        private void UpdateScrollers()
        {
            int totalsize = 0;
            if (report != null)
            {
                totalsize = report.ListItems.Count * barStep;
            }

            int visiblesize = pictureBox1.Width;
            hScrollBar1.LargeChange = visiblesize;
            if (visiblesize >= totalsize)
            {
                hScrollBar1.Value = 0;
                hScrollBar1.Maximum = 0;
                hScrollBar1.Enabled = false;
            }
            else
            {
                hScrollBar1.Maximum = totalsize;
                hScrollBar1.Enabled = true;
                if (hScrollBar1.Value > totalsize - visiblesize)
                {
                    hScrollBar1.Value = totalsize - visiblesize;
                }
            }
        }
        /// <summary>
        /// Recomputes the range first, because the clamp may lower Value; scrollTo then moves the
        /// drawing to match.
        /// </summary>
        private void pictureBox1_Resize(object sender, System.EventArgs e)
        {
            UpdateScrollers();
            scrollTo(hScrollBar1.Value);
        }
        /// <summary>
        /// Shifts the existing image by the change in offset instead of repainting all of it. Flag
        /// 2 is SW_INVALIDATE, so the uncovered strip is invalidated and repainted by Paint using
        /// the new curx.
        /// </summary>
        private void scrollTo(int v)
        {
            if (v != curx)
            {
                ScrollWindowEx(pictureBox1.Handle, curx - v, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 2);
                curx = v;
            }
        }


        private void hScrollBar1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            scrollTo(e.NewValue);
        }


        /// <summary>
        /// Setting a report refills the picker with every column after the first and preselects
        /// DefaultGraphColumn - 1, which converts a column index to a combo index. It then refits
        /// the scroll bar and repaints. A null report leaves the picker empty and the chart blank.
        /// </summary>
        public PRITAVIO.Dialogs.LiveReport Report
        {
            get { return report; }
            set
            {
                report = value;
                cmbGraph.Items.Clear();
                if (report != null)
                {
                    for (int i = 1; i < report.Columns.Count; i++)
                    {
                        cmbGraph.Items.Add(report.Columns[i]);
                    }
                    cmbGraph.SelectedIndex = report.DefaultGraphColumn - 1;
                }
                UpdateScrollers();
                scrollTo(hScrollBar1.Value);
                pictureBox1.Invalidate(); // redraw chart
            }
        }
    }
}
