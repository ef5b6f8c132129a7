/*
 * Collects an optional subfolder, a file name and a description for a new layer. It builds the
 * target .tif path under the project's primary folder and validates that path before closing with
 * OK. The caller reads SavePath to write the layer and then calls SaveTipFile, which reuses the
 * same path with a .tip extension. SavePath is recomputed from the text boxes on every read.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Names the GeoTIFF a new computed layer is written to, under the project's Primary folder
	/// (so the Primary popup lists it), and its description for the .tip file beside it.
	/// </summary>
	public class SaveLayer : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFolder;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Label lblFilename;
		private System.Windows.Forms.TextBox txtFilename;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private Project m_Project;

		public SaveLayer(Project project, string description, string folder)
		{
			InitializeComponent();

			m_Project = project;
			txtFolder.Text = folder;
			txtDescription.Text = description;
			// The file name is seeded from the description, with every character that is invalid
			// in file names turned into '_', so "Rain/Temp" becomes "Rain_Temp". The description
			// box keeps the original text.
			foreach (char c in Path.GetInvalidFileNameChars())
				description = description.Replace(c, '_');
			txtFilename.Text = description;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblFolder = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.lblFilename = new System.Windows.Forms.Label();
			this.txtFilename = new System.Windows.Forms.TextBox();
			this.lblDescription = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFolder
			// 
			this.lblFolder.Location = new System.Drawing.Point(8, 11);
			this.lblFolder.Name = "lblFolder";
			this.lblFolder.Size = new System.Drawing.Size(104, 16);
			this.lblFolder.Text = "Folder (optional):";
			// 
			// txtFolder
			// 
			this.txtFolder.Location = new System.Drawing.Point(120, 8);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(232, 20);
			this.txtFolder.TabIndex = 0;
			// 
			// lblFilename
			// 
			this.lblFilename.Location = new System.Drawing.Point(8, 35);
			this.lblFilename.Name = "lblFilename";
			this.lblFilename.Size = new System.Drawing.Size(104, 16);
			this.lblFilename.Text = "File name:";
			// 
			// txtFilename
			// 
			this.txtFilename.Location = new System.Drawing.Point(120, 32);
			this.txtFilename.Name = "txtFilename";
			this.txtFilename.Size = new System.Drawing.Size(232, 20);
			this.txtFilename.TabIndex = 1;
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(8, 59);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(104, 16);
			this.lblDescription.Text = "Description:";
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(120, 56);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(232, 20);
			this.txtDescription.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(196, 88);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(277, 88);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// SaveLayer
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 120);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.txtFilename);
			this.Controls.Add(this.lblFilename);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.lblFolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SaveLayer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Save New Layer";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// A blank-only name is rejected, and the dialog stays open because DialogResult is
			// left unset.
			if (txtFilename.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Please enter a file name.", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Replacing a file needs an explicit Yes. No is the default button, so pressing Enter
			// keeps the existing file and returns to the dialog.
			if (File.Exists(SavePath) && DialogResult.Yes != MessageBox.Show(this,
				"A layer already exists with that name. Do you want to replace it?", Application.ProductName,
				MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2))
			{
				return;
			}
			try
			{
				// Creates the primary folder and any subfolders typed. Any exception shows the
				// message and keeps the dialog open.
				Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
			}
			catch
			{
				MessageBox.Show(this, "Unable to create folder", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		public string SavePath
		{
			get
			{
				// An empty folder box puts the file directly in the primary folder. Under
				// Path.Combine, a rooted folder entry replaces the primary folder entirely.
				string dir = Path.Combine(m_Project.PrimaryFolder, txtFolder.Text.Trim());
				return Path.Combine(dir, txtFilename.Text.Trim() + ".tif");
			}
		}

		/// <summary>
		/// Written after the layer itself, in the form of the user layer's .tip: the description
		/// as the tooltip line, then as the Description entry.
		/// </summary>
		public void SaveTipFile()
		{
			// File.CreateText overwrites any existing .tip file. The description is written
			// untrimmed, unlike the name and the folder.
			using (StreamWriter sw = File.CreateText(Path.ChangeExtension(SavePath, ".tip")))
			{
				sw.WriteLine(txtDescription.Text);
				sw.WriteLine("Description: " + txtDescription.Text);
			}
		}
	}
}
