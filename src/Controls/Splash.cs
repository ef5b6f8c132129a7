/*
 * Shows an embedded image centred on the control whatever its size. The image is loaded once in
 * the constructor and reused. Every resize forces a full repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO.Controls
{
	/// <summary>
	/// Fills the main window until a project is open: the splash picture, centred on the
	/// background colour.
	/// </summary>
	public class Splash : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components = null;
		private Image m_Image;

		public Splash()
		{
			InitializeComponent();

			// The bitmap is read from a manifest resource named relative to VisualPane's
			// namespace, so the file must stay embedded under that name.
			m_Image = new Bitmap(typeof(VisualPane), "splash.jpg");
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

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Splash
			// 
			this.Name = "Splash";
			this.Size = new System.Drawing.Size(552, 344);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Splash_Paint);
			this.Resize += new System.EventHandler(this.Splash_Resize);
			this.ResumeLayout(false);
		}
		#endregion

		private void Splash_Paint(object sender, PaintEventArgs e)
		{
			// Centring uses integer halves of the spare space. If the control is smaller than the
			// image, the offsets go negative and the image is clipped evenly on both sides.
			e.Graphics.DrawImage(m_Image, (Width - m_Image.Width) / 2, (Height - m_Image.Height) / 2, m_Image.Width, m_Image.Height);
		}

		private void Splash_Resize(object sender, EventArgs e)
		{
			// The image position depends on the control's size, so a resize must repaint
			// everything and not only the newly exposed strip.
			Invalidate();
		}
	}
}
