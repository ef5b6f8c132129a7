/*
 * Shows a modal prompt for a name, an organisation and an email address, and keeps Register
 * disabled until the name and the email hold non-blank text. On Register, the three trimmed values
 * are written under a subkey of the current user's registry hive, and the dialog closes with OK.
 * The constructor and both watched text boxes call UpdateRegister, so the button's state is
 * correct from the first display.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// The registration prompt shown at start until the user has registered. Register records the
	/// details under the program's registry key and returns OK; Cancel returns Cancel, and the
	/// main window then closes the program.
	/// </summary>
	public class Registration : Form
	{
		private Label lblIntro;
		private Label lblName;
		private TextBox txtName;
		private Label lblOrganisation;
		private TextBox txtOrganisation;
		private Label lblEmail;
		private TextBox txtEmail;
		private Button btnRegister;
		private Button btnCancel;
		private System.ComponentModel.Container components = null;

		public Registration()
		{
			InitializeComponent();

			// No TextChanged event has fired yet, so this call is what disables Register for the
			// empty boxes.
			UpdateRegister();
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
			this.lblIntro = new System.Windows.Forms.Label();
			this.lblName = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.lblOrganisation = new System.Windows.Forms.Label();
			this.txtOrganisation = new System.Windows.Forms.TextBox();
			this.lblEmail = new System.Windows.Forms.Label();
			this.txtEmail = new System.Windows.Forms.TextBox();
			this.btnRegister = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblIntro
			// 
			this.lblIntro.Location = new System.Drawing.Point(8, 8);
			this.lblIntro.Name = "lblIntro";
			this.lblIntro.Size = new System.Drawing.Size(392, 44);
			this.lblIntro.TabIndex = 0;
			this.lblIntro.Text = "Please register your copy of PRITAVIO. " +
				"The program cannot be used without registering.";
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(8, 63);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(88, 20);
			this.lblName.TabIndex = 1;
			this.lblName.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(100, 60);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(300, 20);
			this.txtName.TabIndex = 2;
			this.txtName.TextChanged += new System.EventHandler(this.txt_TextChanged);
			// 
			// lblOrganisation
			// 
			this.lblOrganisation.Location = new System.Drawing.Point(8, 91);
			this.lblOrganisation.Name = "lblOrganisation";
			this.lblOrganisation.Size = new System.Drawing.Size(88, 20);
			this.lblOrganisation.TabIndex = 3;
			this.lblOrganisation.Text = "Organisation:";
			// 
			// txtOrganisation
			// 
			this.txtOrganisation.Location = new System.Drawing.Point(100, 88);
			this.txtOrganisation.Name = "txtOrganisation";
			this.txtOrganisation.Size = new System.Drawing.Size(300, 20);
			this.txtOrganisation.TabIndex = 4;
			// 
			// lblEmail
			// 
			this.lblEmail.Location = new System.Drawing.Point(8, 119);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(88, 20);
			this.lblEmail.TabIndex = 5;
			this.lblEmail.Text = "Email:";
			// 
			// txtEmail
			// 
			this.txtEmail.Location = new System.Drawing.Point(100, 116);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new System.Drawing.Size(300, 20);
			this.txtEmail.TabIndex = 6;
			this.txtEmail.TextChanged += new System.EventHandler(this.txt_TextChanged);
			// 
			// btnRegister
			// 
			this.btnRegister.Location = new System.Drawing.Point(244, 152);
			this.btnRegister.Name = "btnRegister";
			this.btnRegister.Size = new System.Drawing.Size(75, 23);
			this.btnRegister.TabIndex = 7;
			this.btnRegister.Text = "Register";
			this.btnRegister.Click += new System.EventHandler(this.btnRegister_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(325, 152);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			// 
			// Registration
			// 
			this.AcceptButton = this.btnRegister;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(410, 184);
			this.ControlBox = false;
			this.Controls.Add(this.lblIntro);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.lblOrganisation);
			this.Controls.Add(this.txtOrganisation);
			this.Controls.Add(this.lblEmail);
			this.Controls.Add(this.txtEmail);
			this.Controls.Add(this.btnRegister);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Registration";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Registration";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Register needs a name and an email address.
		/// </summary>
		private void UpdateRegister()
		{
			// Blank-only input counts as empty, so a name of "  " keeps Register disabled. The
			// organisation is never checked.
			btnRegister.Enabled = txtName.Text.Trim().Length > 0 && txtEmail.Text.Trim().Length > 0;
		}

		private void txt_TextChanged(object sender, EventArgs e)
		{
			UpdateRegister();
		}

		private void btnRegister_Click(object sender, EventArgs e)
		{
			// CreateSubKey opens the key if it already exists, so registering again overwrites the
			// three values. If it returns null, nothing is stored, but the dialog still closes
			// with OK.
			RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\QUADERIO\\MCAS");
			if (key != null)
			{
				key.SetValue("RegisteredName", txtName.Text.Trim());
				key.SetValue("RegisteredOrganisation", txtOrganisation.Text.Trim());
				key.SetValue("RegisteredEmail", txtEmail.Text.Trim());
				key.Close();
			}

			DialogResult = DialogResult.OK;
		}
	}
}
