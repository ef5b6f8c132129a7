using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO
{
	/// <summary>
	/// The Viewer: a small tool window owned by the main window that shows, for the layer under
	/// the cursor, its value at that point and the values of the layers it is built from.
	/// dx and dy are the relative position in the layer's bounds, as DrawToPalette takes them.
	/// </summary>
	public class MultiWayFloat : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox ctlView;
		private System.ComponentModel.Container components = null;
		private DataLayerItem m_Layer;
		private float m_DX, m_DY;

		public MultiWayFloat()
		{
			InitializeComponent();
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
			this.ctlView = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// ctlView
			// 
			this.ctlView.BackColor = System.Drawing.SystemColors.Window;
			this.ctlView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlView.Location = new System.Drawing.Point(0, 0);
			this.ctlView.Name = "ctlView";
			this.ctlView.Size = new System.Drawing.Size(200, 280);
			this.ctlView.TabIndex = 0;
			this.ctlView.TabStop = false;
			this.ctlView.Paint += new System.Windows.Forms.PaintEventHandler(this.ctlView_Paint);
			this.ctlView.Resize += new System.EventHandler(this.ctlView_Resize);
			// 
			// MultiWayFloat
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(200, 280);
			this.Controls.Add(this.ctlView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "MultiWayFloat";
			this.ShowInTaskbar = false;
			this.Text = "Viewer";
			this.Closed += new System.EventHandler(this.MultiWayFloat_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// A null layer (the cursor left the layers) clears the view.
		/// </summary>
		public void SetCurrentItem(DataLayerItem layer, float dx, float dy)
		{
			m_Layer = layer;
			m_DX = dx;
			m_DY = dy;
			ctlView.Invalidate();
		}

		private void ctlView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (m_Layer != null)
				m_Layer.DrawToPalette(e.Graphics, ctlView.Width, ctlView.Height, 0, m_DX, m_DY);
		}

		private void ctlView_Resize(object sender, System.EventArgs e)
		{
			ctlView.Invalidate();
		}

		private void MultiWayFloat_Closed(object sender, System.EventArgs e)
		{
			VisualModel.MainWnd.ViewClosed();
		}
	}
}
