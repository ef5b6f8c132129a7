/*
 * Modal form that shows a fixed notice in a read-only, scrolling text box and is closed by its OK
 * button, since the form has no control box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace PRITAVIO.Dialogs
{
	public class Disclaimer : Form
	{
		private TextBox textBox1;
		private System.Windows.Forms.Button ctlOK;
		private System.ComponentModel.Container components;

		public Disclaimer()
		{
			InitializeComponent();

			ctlOK.Focus();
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.ctlOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox1.Size = new System.Drawing.Size(412, 176);
			this.textBox1.TabIndex = 2;
			this.textBox1.Text = "The Northwind Land Office (NLO) is making available the Multi-Criteria Analysis Shell for Spatial Decision Support (MCAS-S) software under the Creative Commons Attribution- NoDerivs 3.0 Australia License: http://creativecommons.org/licenses/by-nd/3.0/au/\r\n\r\n" +
				"NLO does not represent or warrant that calculations in MCAS-S are accurate, correct, useful or meaningful, and does not accept any responsibility for the use of MCAS-S in either the form as supplied or as modified by others.\r\n\r\n" +
				"© Copyright Northwind Land Office, 2014";
			// 
			// ctlOK
			// 
			this.ctlOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.ctlOK.Location  = new System.Drawing.Point(326, 185);
			this.ctlOK.Name = "ctlOK";
			this.ctlOK.TabIndex = 1;
			this.ctlOK.Text = "OK";
			this.ctlOK.Click += new System.EventHandler(this.ctlOK_Click);
			// 
			// Disclaimer
			// 

			
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(410, 216);
			this.ControlBox = false;
			this.Controls.Add(this.ctlOK);
			this.Controls.Add(this.textBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Disclaimer";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Disclaimer";
			this.ResumeLayout(false);

		}
		#endregion

		private void ctlOK_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes the form when it is shown modally, and the caller
			// receives OK.
			this.DialogResult = DialogResult.OK;
		}

	}
}
