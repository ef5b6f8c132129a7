/*
 * Fills a borderless, double-buffered window with one layer's drawing. Paint asks the layer to
 * draw into the full client rectangle. Resize invalidates the window, so each new size gets a
 * fresh drawing rather than a stretched one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Shows one layer as large as the window allows; the caller sizes it to the screen. A click
	/// or Esc closes it.
	/// </summary>
	public class ZoomDlg : System.Windows.Forms.Form
	{
		private DataLayerItem m_Layer;

		public ZoomDlg(DataLayerItem layer)
		{
			InitializeComponent();

			m_Layer = layer;
			Text = layer.Caption;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ZoomDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.DoubleBuffered = true;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "ZoomDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Zoom";
			this.Click += new System.EventHandler(this.ZoomDlg_Click);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ZoomDlg_KeyDown);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ZoomDlg_Paint);
			this.Resize += new System.EventHandler(this.ZoomDlg_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		private void ZoomDlg_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			double[] drawBounds;
			// The layer is always drawn from the origin to the current client size, so the picture
			// tracks the window's dimensions.
			m_Layer.DrawTo(e.Graphics, 0, 0, ClientSize.Width, ClientSize.Height, true, false, out drawBounds);
		}

		private void ZoomDlg_Resize(object sender, System.EventArgs e)
		{
			Invalidate();
		}

		private void ZoomDlg_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void ZoomDlg_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				Close();
		}
	}
}
