/*
 * Fills a list with the data sets that a scan of one project folder finds, leaving out folders and
 * temporal sets, and shows each one as a path relative to that folder. SelectedLayer joins the
 * chosen entry back onto the folder and returns it as a PrimaryItem. OK stays disabled until a row
 * is selected, and a double-click on a row also closes the dialog with OK.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Properties
{
	/// <summary>
	/// Picks a new data set for a layer whose source moved or broke: the rasters under the
	/// project's Classified folder for classified and user layers, else under its Primary folder.
	/// </summary>
	public class ChooseSourceDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblLayer;
		private System.Windows.Forms.ListBox lstSources;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private string m_Folder;

		public ChooseSourceDlg(Project project, DataLayerItem layer)
		{
			InitializeComponent();

			bool classified = layer.Type == DataLayerType.DiskClassifiedData || layer.Type == DataLayerType.UserLayer;
			m_Folder = classified ? project.ClassifiedFolder : project.PrimaryFolder;
			lblLayer.Text = "New source for " + layer.Caption + " (was " + layer.LayerPath + "):";
			// A missing folder leaves the list empty, so OK can never be enabled.
			if (Directory.Exists(m_Folder))
			{
				foreach (DataSetItem item in new DataSetScanner().ScanFolder(m_Folder))
				{
					// The first m_Folder.Length characters of each name are dropped and any
					// leading separators trimmed, which gives the relative form that SelectedLayer
					// recombines with m_Folder.
					if (!item.IsFolder && !item.IsTemporal)
						lstSources.Items.Add(item.Name.Substring(m_Folder.Length).TrimStart(Path.DirectorySeparatorChar));
				}
			}
			btnOK.Enabled = false;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblLayer = new System.Windows.Forms.Label();
			this.lstSources = new System.Windows.Forms.ListBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblLayer
			// 
			this.lblLayer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblLayer.Location = new System.Drawing.Point(8, 8);
			this.lblLayer.Name = "lblLayer";
			this.lblLayer.Size = new System.Drawing.Size(336, 30);
			this.lblLayer.TabIndex = 0;
			// 
			// lstSources
			// 
			this.lstSources.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstSources.Location = new System.Drawing.Point(8, 40);
			this.lstSources.Name = "lstSources";
			this.lstSources.Size = new System.Drawing.Size(336, 212);
			this.lstSources.TabIndex = 1;
			this.lstSources.DoubleClick += new System.EventHandler(this.lstSources_DoubleClick);
			this.lstSources.SelectedIndexChanged += new System.EventHandler(this.lstSources_SelectedIndexChanged);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(188, 262);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(269, 262);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// ChooseSourceDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 294);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lstSources);
			this.Controls.Add(this.lblLayer);
			this.MinimizeBox = false;
			this.Name = "ChooseSourceDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fix Source";
			this.ResumeLayout(false);

		}
		#endregion

		private void lstSources_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnOK.Enabled = lstSources.SelectedIndex >= 0;
		}

		private void lstSources_DoubleClick(object sender, System.EventArgs e)
		{
			if (lstSources.SelectedIndex >= 0)
				DialogResult = DialogResult.OK;
		}

		public PRITAVIO.Popups.PrimaryItem SelectedLayer
		{
			get { return new PRITAVIO.Popups.PrimaryItem(Path.Combine(m_Folder, (string)lstSources.SelectedItem)); }
		}
	}
}
