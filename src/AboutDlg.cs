using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO
{
	/// <summary>
	/// Help > About: the program's name, version and copyright.
	/// </summary>
	public class AboutDlg : System.Windows.Forms.Form
	{
		private Label lblTitle;
		private Label lblVersion;
		private Label lblCopyright;
		private Button btnOK;
		private System.ComponentModel.Container components = null;

		public AboutDlg()
		{
			InitializeComponent();

			// The version is read at run time from the application's assembly, so it follows each
			// build.
			lblVersion.Text = "Version " + Application.ProductVersion;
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
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 10F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(12, 12);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(336, 40);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "PRITAVIO";
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(12, 60);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(336, 20);
			this.lblVersion.TabIndex = 1;
			// 
			// lblCopyright
			// 
			this.lblCopyright.Location = new System.Drawing.Point(12, 84);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(336, 20);
			this.lblCopyright.TabIndex = 2;
			this.lblCopyright.Text = "© Copyright Northwind Land Office, 2014";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(273, 116);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// AboutDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(360, 150);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About PRITAVIO";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
