/*
 * Asks for a project name and a location, and prepares the folders for saving a project under that
 * name. There are two modes: storing the .mcas file beside the open project, or building a new
 * folder named after the project under a chosen parent, with Data and its Primary, Classified,
 * Overlay and Mask subfolders. Every text and radio change calls UpdateNewProjectPath, which
 * previews the target file and enables Create only when both a folder and a name are present.
 * Create validates the input and asks before creating or reusing folders. On success it sets the
 * ProjectPath, ProjectName and OnlyCopyRequired values the caller reads after the dialog returns
 * OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PRITAVIO {
	public class SaveAsProjectDlg : System.Windows.Forms.Form {
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Button btnBrowseFolder;
		private System.Windows.Forms.Button btnCreate;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set only by Create: the open project's folder in alongside mode, or the new project
		/// folder otherwise.
		/// </summary>
		private string m_ProjectPath;
		private string m_ProjectName;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioStoreWithProject;
		private System.Windows.Forms.RadioButton radioNewFolders;
		private System.Windows.Forms.Label lblProjectPath;
        private System.Windows.Forms.CheckBox chkOnlyCopyRequired;
        /// <summary>
        /// Null when no project is open. The alongside option is then disabled, so this value is
        /// not read in that mode.
        /// </summary>
        private string m_OpenProjectFolder;
        private bool m_OnlyCopyRequired = false;

		public SaveAsProjectDlg( string openProject )
		{
			InitializeComponent();

			if (openProject != null) {
				// Takes the folder of the open project file and preselects the option to reuse it.
				m_OpenProjectFolder = Path.GetDirectoryName( openProject );
				radioStoreWithProject.Checked = true;
			} else {
				m_OpenProjectFolder = null;
				radioNewFolders.Checked = true;
				radioStoreWithProject.Enabled = false;
			}

			// Defaults the parent folder to the user's documents folder. Setting Text also fires
			// txtFolder_TextChanged.
			txtFolder.Text = Environment.GetFolderPath( Environment.SpecialFolder.Personal );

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
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.lblProjectPath = new System.Windows.Forms.Label();
            this.radioStoreWithProject = new System.Windows.Forms.RadioButton();
            this.radioNewFolders = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkOnlyCopyRequired = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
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
            this.txtName.Size = new System.Drawing.Size(478, 20);
            this.txtName.TabIndex = 1;
            this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(29, 112);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 23);
            this.label2.TabIndex = 3;
            this.label2.Text = "Folder:";
            // 
            // txtFolder
            // 
            this.txtFolder.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.txtFolder.Location = new System.Drawing.Point(82, 109);
            this.txtFolder.Name = "txtFolder";
            this.txtFolder.Size = new System.Drawing.Size(302, 20);
            this.txtFolder.TabIndex = 4;
            this.txtFolder.TextChanged += new System.EventHandler(this.txtFolder_TextChanged);
            // 
            // btnBrowseFolder
            // 
            this.btnBrowseFolder.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnBrowseFolder.Location = new System.Drawing.Point(384, 107);
            this.btnBrowseFolder.Name = "btnBrowseFolder";
            this.btnBrowseFolder.Size = new System.Drawing.Size(32, 23);
            this.btnBrowseFolder.TabIndex = 5;
            this.btnBrowseFolder.Text = "...";
            this.btnBrowseFolder.Click += new System.EventHandler(this.btnBrowseFolder_Click);
            // 
            // btnCreate
            // 
            this.btnCreate.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCreate.Location = new System.Drawing.Point(288, 283);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(75, 23);
            this.btnCreate.TabIndex = 5;
            this.btnCreate.Text = "Create";
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(376, 283);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(12, 203);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(336, 20);
            this.label3.TabIndex = 3;
            this.label3.Text = "The new project will be created at:";
            // 
            // lblProjectPath
            // 
            this.lblProjectPath.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.lblProjectPath.Location = new System.Drawing.Point(24, 223);
            this.lblProjectPath.Name = "lblProjectPath";
            this.lblProjectPath.Size = new System.Drawing.Size(526, 44);
            this.lblProjectPath.TabIndex = 4;
            // 
            // radioStoreWithProject
            // 
            this.radioStoreWithProject.Checked = true;
            this.radioStoreWithProject.Location = new System.Drawing.Point(16, 24);
            this.radioStoreWithProject.Name = "radioStoreWithProject";
            this.radioStoreWithProject.Size = new System.Drawing.Size(496, 24);
            this.radioStoreWithProject.TabIndex = 0;
            this.radioStoreWithProject.TabStop = true;
            this.radioStoreWithProject.Text = "Store alongside open project, reusing project data";
            this.radioStoreWithProject.CheckedChanged += new System.EventHandler(this.radioStoreWithProject_CheckedChanged);
            // 
            // radioNewFolders
            // 
            this.radioNewFolders.Location = new System.Drawing.Point(16, 56);
            this.radioNewFolders.Name = "radioNewFolders";
            this.radioNewFolders.Size = new System.Drawing.Size(510, 24);
            this.radioNewFolders.TabIndex = 1;
            this.radioNewFolders.Text = "Create new project folder structure (and copy project data)";
            this.radioNewFolders.CheckedChanged += new System.EventHandler(this.radioNewFolders_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.chkOnlyCopyRequired);
            this.groupBox1.Controls.Add(this.radioStoreWithProject);
            this.groupBox1.Controls.Add(this.radioNewFolders);
            this.groupBox1.Controls.Add(this.btnBrowseFolder);
            this.groupBox1.Controls.Add(this.txtFolder);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(8, 40);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(544, 149);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Project Location";
            // 
            // chkOnlyCopyRequired
            // 
            this.chkOnlyCopyRequired.AutoSize = true;
            this.chkOnlyCopyRequired.Location = new System.Drawing.Point(32, 86);
            this.chkOnlyCopyRequired.Name = "chkOnlyCopyRequired";
            this.chkOnlyCopyRequired.Size = new System.Drawing.Size(204, 17);
            this.chkOnlyCopyRequired.TabIndex = 2;
            this.chkOnlyCopyRequired.Text = "Only copy project data that is required";
            this.chkOnlyCopyRequired.UseVisualStyleBackColor = true;
            // 
            // SaveAsProjectDlg
            // 
            this.AcceptButton = this.btnCreate;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(560, 312);
            this.ControlBox = false;
            this.Controls.Add(this.lblProjectPath);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Name = "SaveAsProjectDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Project As";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private void btnBrowseFolder_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			if (DialogResult.OK == dlg.ShowDialog( this )) {
				txtFolder.Text = dlg.SelectedPath;
				// A browsed folder is only used by the new-folder mode, so choosing one switches
				// to that mode.
				radioNewFolders.Checked = true;
			}
		}

		/// <summary>
		/// Returns true when the folder already exists or is created. Any exception shows an error
		/// and returns false, so the caller stops.
		/// </summary>
		private bool CreateFolder( string path ) {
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
            // Both values are trimmed here, while the preview uses them untrimmed.
            string name = txtName.Text.Trim();
            string folder = txtFolder.Text.Trim();

			if (name.Length == 0) {
				MessageBox.Show( this, "You need to specify a project name", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}

            m_OnlyCopyRequired = chkOnlyCopyRequired.Checked;

			if (radioStoreWithProject.Checked) {
                // Only the project file is checked here. Declining the replace prompt leaves the
                // dialog open.
                if (File.Exists(Path.Combine(m_OpenProjectFolder, name + ".mcas")) &&
					DialogResult.OK != MessageBox.Show( this, "A project file already exists with that name. Do you want to replace the existing file?", Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Error ))
					return;

				// Using existing project directory
				m_ProjectPath = m_OpenProjectFolder;
				m_ProjectName = name;
				// Returns before any folder is created, since alongside mode reuses the existing
				// project directory.
				DialogResult = DialogResult.OK;
				return;
			}

			// Creating a new folder structure
			if (folder.Length == 0) {
				MessageBox.Show( this, "You need to specify a project folder", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}

			// See if the parent directory exists, and create it if necessary
			if (!Directory.Exists( folder )) {
				if (DialogResult.OK != MessageBox.Show( this, "The specified parent folder does not exist. Would you like it to be created?", Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question ))
					return;
				try {
					Directory.CreateDirectory( folder );
				} catch {
					MessageBox.Show( this, "Unable to create the parent folder.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
					return;
				}
			}

			// now see if the base folder exists. if not create it
			string newPath = Path.Combine( folder, name );
			// An existing folder is reused after confirmation, and the subfolder checks below
			// still create any that are missing.
			if (Directory.Exists( newPath )) {
				if (DialogResult.OK != MessageBox.Show( this, "The project folder already appears to exist. Continue, and possibly overwrite an existing project?", Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question ))
					return;
			} else {
				try {
					Directory.CreateDirectory( newPath );
				} catch {
					MessageBox.Show( this, "Unable to create the project folder.", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error );
					return;
				}
			}

			// now create the subfolders if they're missing
			m_ProjectPath = newPath;
			m_ProjectName = name;
            string dataFolder = Path.Combine( newPath, "Data" );
            if (!CreateFolder(dataFolder))
                return;
            if (!CreateFolder(Path.Combine( dataFolder, "Primary")))
                return;
            if (!CreateFolder(Path.Combine( dataFolder, "Classified")))
                return;
            if (!CreateFolder(Path.Combine( dataFolder, "Overlay")))
                return;
            if (!CreateFolder(Path.Combine( dataFolder, "Mask")))
                return;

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

		private void UpdateNewProjectPath() {
			string folder = txtFolder.Text;
			string name = txtName.Text;
			if (radioStoreWithProject.Checked) {
				folder = m_OpenProjectFolder;
			}
			// In alongside mode the folder is the open project's folder. It is empty when the open
			// project path had no directory part, which keeps Create disabled.
			if (folder.Length == 0 || name.Length == 0) {
				lblProjectPath.Text = "";
				btnCreate.Enabled = false;
			} else {
				if (radioStoreWithProject.Checked) {
					lblProjectPath.Text = Path.Combine( folder, name + ".mcas" );
				} else {
					// The file sits inside a folder named after the project. For example, parent
					// Projects and name Survey gives Projects\Survey\Survey.mcas.
					lblProjectPath.Text = Path.Combine( Path.Combine( folder, name ), name + ".mcas" );
				}
				btnCreate.Enabled = true;
			}
		}

		private void radioStoreWithProject_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateNewProjectPath();
		}

		private void radioOtherProject_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateNewProjectPath();
		}

		private void radioNewFolders_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateNewProjectPath();
		}

        public string ProjectPath
        {
            get { return m_ProjectPath; }
        }

        public string ProjectName
        {
            get { return m_ProjectName; }
        }

        /// <summary>
        /// Read from the checkbox only after Create passes the name check, so it stays false if the
        /// dialog is cancelled before that.
        /// </summary>
        public bool OnlyCopyRequired
	    {
            get { return m_OnlyCopyRequired; }
	    }
	}
}
