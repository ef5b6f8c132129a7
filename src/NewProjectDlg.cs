/*
 * Collects a name and a folder, and keeps the preview label and the Create button in step with
 * both boxes. Every edit to either box runs UpdateNewProjectPath. Create first asks before
 * replacing an existing project file, then creates each folder through CreateFolder, stopping at
 * the first failure with the dialog left open. ProjectPath and ProjectName are set only after
 * every folder exists.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PRITAVIO {
	/// <summary>
	/// Asks for a project name and a parent folder, then creates the project folder with its Data
	/// folder and sub-folders. ProjectPath is the new project folder; the caller adds
	/// ProjectName + ".mcas" to it.
	/// </summary>
	public class NewProjectDlg : System.Windows.Forms.Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Button btnBrowseFolder;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblProjectPath;
		private System.Windows.Forms.Button btnCreate;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		private string m_ProjectPath;
		private string m_ProjectName;

		/// <summary>
		/// The parent folder starts as the one holding the open project's folder, if a project is
		/// open, else the user's documents.
		/// </summary>
		public NewProjectDlg( string title, string currentProject )
		{
			InitializeComponent();

			Text = title;
			if (currentProject != null) {
				// Two GetDirectoryName calls climb from the project file past its own folder.
				// Example: C:\Maps\Lake\Lake.mcas gives C:\Maps.
				txtFolder.Text = Path.GetDirectoryName( Path.GetDirectoryName( currentProject ) );
			} else {
				txtFolder.Text = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
			}

			// Also run directly, in case setting the folder text raised no TextChanged.
			UpdateNewProjectPath();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.btnBrowseFolder = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.lblProjectPath = new System.Windows.Forms.Label();
			this.btnCreate = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
			| AnchorStyles.Right)));
			this.txtName.Location = new System.Drawing.Point(72, 8);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(440, 20);
			this.txtName.TabIndex = 1;
			this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 43);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Folder:";
			// 
			// txtFolder
			// 
			this.txtFolder.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
			| AnchorStyles.Right)));
			this.txtFolder.Location = new System.Drawing.Point(72, 40);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(400, 20);
			this.txtFolder.TabIndex = 3;
			this.txtFolder.TextChanged += new System.EventHandler(this.txtFolder_TextChanged);
			// 
			// btnBrowseFolder
			// 
			this.btnBrowseFolder.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.btnBrowseFolder.Location = new System.Drawing.Point(480, 38);
			this.btnBrowseFolder.Name = "btnBrowseFolder";
			this.btnBrowseFolder.Size = new System.Drawing.Size(32, 23);
			this.btnBrowseFolder.TabIndex = 4;
			this.btnBrowseFolder.Text = "...";
			this.btnBrowseFolder.Click += new System.EventHandler(this.btnBrowseFolder_Click);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(336, 20);
			this.label3.TabIndex = 5;
			this.label3.Text = "The new project will be created at:";
			// 
			// lblProjectPath
			// 
			this.lblProjectPath.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
			| AnchorStyles.Right)));
			this.lblProjectPath.Location = new System.Drawing.Point(24, 96);
			this.lblProjectPath.Name = "lblProjectPath";
			this.lblProjectPath.Size = new System.Drawing.Size(488, 44);
			this.lblProjectPath.TabIndex = 6;
			// 
			// btnCreate
			// 
			this.btnCreate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.btnCreate.Location = new System.Drawing.Point(356, 150);
			this.btnCreate.Name = "btnCreate";
			this.btnCreate.Size = new System.Drawing.Size(75, 23);
			this.btnCreate.TabIndex = 7;
			this.btnCreate.Text = "Create";
			this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(437, 150);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			// 
			// NewProjectDlg
			// 
			this.AcceptButton = this.btnCreate;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(520, 182);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.btnBrowseFolder);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.lblProjectPath);
			this.Controls.Add(this.btnCreate);
			this.Controls.Add(this.btnCancel);
			this.Name = "NewProjectDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Project";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void btnBrowseFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			// The box changes only on OK; its TextChanged then refreshes the preview.
			if (DialogResult.OK == dlg.ShowDialog( this )) {
				txtFolder.Text = dlg.SelectedPath;
			}
		}

		/// <summary>
		/// An existing folder counts as success; on failure the error is shown.
		/// </summary>
		private bool CreateFolder( string path ) {
			// Directory.CreateDirectory also creates missing parents. Any exception is caught and
			// reported with the path that failed.
			if (!Directory.Exists( path ))
				try {
					Directory.CreateDirectory( path );
				} catch {
					MessageBox.Show( this, "Unable to create " + path, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
					return false;
				}
			return true;
		}

		private void btnCreate_Click(object sender, System.EventArgs e)
		{
			string name = txtName.Text.Trim();
			string folder = txtFolder.Text.Trim();

			string newPath = Path.Combine( folder, name );
			// Only an existing .mcas file prompts; existing folders are reused without asking.
			// Cancelling the prompt leaves the dialog open.
			if (File.Exists( Path.Combine( newPath, name + ".mcas" ) ) &&
				DialogResult.OK != MessageBox.Show( this, "A project already exists there. Do you want to replace it?", Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question ))
				return;

			string dataFolder = Path.Combine( newPath, "Data" );
			// Parents come first in this chain. Short-circuit evaluation stops at the first folder
			// that fails, the dialog stays open, and nothing is recorded.
			if (!CreateFolder( newPath ) || !CreateFolder( dataFolder ) ||
				!CreateFolder( Path.Combine( dataFolder, "Primary" ) ) ||
				!CreateFolder( Path.Combine( dataFolder, "Classified" ) ) ||
				!CreateFolder( Path.Combine( dataFolder, "Overlay" ) ) ||
				!CreateFolder( Path.Combine( dataFolder, "Mask" ) ))
				return;

			m_ProjectPath = newPath;
			m_ProjectName = name;
			// Setting DialogResult closes the modal dialog with OK.
			DialogResult = DialogResult.OK;
		}

		private void txtName_TextChanged(object sender, System.EventArgs e)
		{
			UpdateNewProjectPath();
		}

		private void txtFolder_TextChanged(object sender, System.EventArgs e)
		{
			UpdateNewProjectPath();
		}

		/// <summary>
		/// The only place btnCreate is enabled or disabled; it stays disabled while either trimmed
		/// value is empty.
		/// </summary>
		private void UpdateNewProjectPath() {
			string folder = txtFolder.Text.Trim();
			string name = txtName.Text.Trim();
			// Example: folder "C:\Maps", name "Lake" gives C:\Maps\Lake\Lake.mcas.
			if (folder.Length == 0 || name.Length == 0) {
				lblProjectPath.Text = "";
				btnCreate.Enabled = false;
			} else {
				lblProjectPath.Text = Path.Combine( Path.Combine( folder, name ), name + ".mcas" );
				btnCreate.Enabled = true;
			}
		}

		/// <summary>
		/// Null until Create succeeds.
		/// </summary>
		public string ProjectPath
		{
			get { return m_ProjectPath; }
		}

		/// <summary>
		/// Also null until Create succeeds; it names the .mcas file inside ProjectPath.
		/// </summary>
		public string ProjectName
		{
			get { return m_ProjectName; }
		}
	}
}
