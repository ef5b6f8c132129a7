/*
 * A fixed, uncloseable dialog with a single progress bar that the caller fills in by calls to
 * SetProgress while a long save runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO
{
	/// <summary>
	/// A modeless progress bar shown while a layer is written row by row.
	/// </summary>
	public class ProgressDlg : System.Windows.Forms.Form
	{
		private ProgressBar ctlProgress;
		private System.ComponentModel.Container components = null;

		public ProgressDlg()
		{
			InitializeComponent();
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
			this.ctlProgress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// ctlProgress
			// 
			this.ctlProgress.Location = new System.Drawing.Point(12, 12);
			this.ctlProgress.Name = "ctlProgress";
			this.ctlProgress.Size = new System.Drawing.Size(320, 20);
			this.ctlProgress.TabIndex = 0;
			// 
			// ProgressDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(344, 44);
			this.ControlBox = false;
			this.Controls.Add(this.ctlProgress);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Saving";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows done out of total, and repaints at once.
		/// </summary>
		public void SetProgress(int done, int total)
		{
			// Maximum is set before Value because a ProgressBar throws if Value falls outside its
			// range, so done must lie between 0 and total.
			ctlProgress.Maximum = total;
			ctlProgress.Value = done;
			Update();
		}
	}
}
