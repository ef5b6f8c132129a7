/*
 * A strip with a label, a track bar and a close button. Both controls write to the main window
 * through VisualModel.MainWnd rather than raising events of their own. The track runs from 0 to
 * 100 in steps of 10 and starts at 50.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO.Controls
{
	/// <summary>
	/// Bar over the visual pane, shown while an underlay is set. The track runs from 0 to 100 and
	/// sets UnderlayTransparency, the alpha of the layers drawn over the underlay, from 0 to 1.
	/// The close button removes the underlay.
	/// </summary>
	public class TransparencySlider : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TrackBar ctlTrack;
		private System.Windows.Forms.Button btnClose;
		private System.ComponentModel.Container components = null;

		public TransparencySlider()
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

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.ctlTrack = new System.Windows.Forms.TrackBar();
			this.btnClose = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.ctlTrack)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Underlay:";
			// 
			// ctlTrack
			// 
			this.ctlTrack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ctlTrack.LargeChange = 10;
			this.ctlTrack.Location = new System.Drawing.Point(64, 4);
			this.ctlTrack.Maximum = 100;
			this.ctlTrack.Name = "ctlTrack";
			this.ctlTrack.Size = new System.Drawing.Size(232, 32);
			this.ctlTrack.TabIndex = 1;
			this.ctlTrack.TickFrequency = 10;
			this.ctlTrack.Value = 50;
			this.ctlTrack.Scroll += new System.EventHandler(this.ctlTrack_Scroll);
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Location = new System.Drawing.Point(304, 8);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(24, 24);
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "X";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// TransparencySlider
			// 
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.ctlTrack);
			this.Controls.Add(this.label1);
			this.Name = "TransparencySlider";
			this.Size = new System.Drawing.Size(336, 40);
			((System.ComponentModel.ISupportInitialize)(this.ctlTrack)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void ctlTrack_Scroll(object sender, System.EventArgs e)
		{
			// The track position is divided by 100 to give a fraction: 0 gives 0, 50 gives 0.5 and
			// 100 gives 1. This runs only on user scrolling, not on the designer's initial value.
			VisualModel.MainWnd.UnderlayTransparency = ctlTrack.Value / 100f;
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			// Closing is left to the main window, which owns both the underlay and this bar.
			VisualModel.MainWnd.CloseTransparency();
		}
	}
}
