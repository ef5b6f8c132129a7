using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// A small window, shown modeless while a project loads or a data set exports, that says what
	/// is being done. Callers set its title and place it.
	/// </summary>
	public class ProjectLoading : Form
	{
		private Label lblStatus;
		private System.ComponentModel.Container components = null;

		public ProjectLoading()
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
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(12, 16);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(320, 20);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.Text = "Please wait...";
			// 
			// ProjectLoading
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(344, 52);
			this.ControlBox = false;
			this.Controls.Add(this.lblStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProjectLoading";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Loading";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shows the step and repaints at once, since the caller keeps the message loop busy.
		/// </summary>
		public void UpdateDisplay(string status)
		{
			lblStatus.Text = status;
			Update();
		}
	}
}
