/*
 * Lets the user pick a region layer from the project's Mask folder and choose, for each of its
 * regions, which class to fill that region with. The constructor lists the layers and leaves Fill
 * disabled. Choosing a layer opens it and builds one row per region, keeping MaskKeys and the row
 * boxes in step. Fill copies each row's choice into MaskFills in that same order and closes the
 * dialog with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PRITAVIO.Model;
using PRITAVIO.Popups;

namespace PRITAVIO
{
	/// <summary>
	/// Chooses a region layer under the project's Mask folder and, for each of its regions, the
	/// class a user layer's cells in that region are filled with. MaskKeys holds the region values
	/// and MaskFills the chosen classes in the same order; a fill of 0 leaves the region as it is.
	/// </summary>
	public class RegionFiller : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMask;
		private System.Windows.Forms.ComboBox cmbMask;
		private System.Windows.Forms.Panel pnlRegions;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private string m_MaskFolder;
		private int m_ClassCount;
		private MaskDataLayer m_MaskData;
		private MaskHeading m_SelectedMask;
		private List<int> m_MaskKeys = new List<int>();
		private List<int> m_MaskFills = new List<int>();
		private List<ComboBox> m_FillBoxes = new List<ComboBox>();

		public RegionFiller(Project project, int classCount)
		{
			InitializeComponent();

			m_ClassCount = classCount;
			m_MaskFolder = project.MaskFolder;
			if (Directory.Exists(m_MaskFolder))
			{
				foreach (DataSetItem item in new DataSetScanner().ScanFolder(m_MaskFolder))
				{
					if (!item.IsFolder && !item.IsTemporal)
						cmbMask.Items.Add(item.Name.Substring(m_MaskFolder.Length).TrimStart(Path.DirectorySeparatorChar));
				}
			}
			// Stays off until a chosen layer yields at least one region.
			btnOK.Enabled = false;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblMask = new System.Windows.Forms.Label();
			this.cmbMask = new System.Windows.Forms.ComboBox();
			this.pnlRegions = new System.Windows.Forms.Panel();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMask
			// 
			this.lblMask.Location = new System.Drawing.Point(8, 11);
			this.lblMask.Name = "lblMask";
			this.lblMask.Size = new System.Drawing.Size(80, 16);
			this.lblMask.Text = "Regions:";
			// 
			// cmbMask
			// 
			this.cmbMask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbMask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMask.Location = new System.Drawing.Point(88, 8);
			this.cmbMask.Name = "cmbMask";
			this.cmbMask.Size = new System.Drawing.Size(256, 21);
			this.cmbMask.TabIndex = 0;
			this.cmbMask.SelectedIndexChanged += new System.EventHandler(this.cmbMask_SelectedIndexChanged);
			// 
			// pnlRegions
			// 
			this.pnlRegions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlRegions.AutoScroll = true;
			this.pnlRegions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlRegions.Location = new System.Drawing.Point(8, 36);
			this.pnlRegions.Name = "pnlRegions";
			this.pnlRegions.Size = new System.Drawing.Size(336, 224);
			this.pnlRegions.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(188, 268);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "Fill";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(269, 268);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// RegionFiller
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 300);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.pnlRegions);
			this.Controls.Add(this.cmbMask);
			this.Controls.Add(this.lblMask);
			this.MinimizeBox = false;
			this.Name = "RegionFiller";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fill Regions";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Opens the chosen region layer and lists its regions, one row each: the region name and
		/// the class to fill it with, "No change" by default.
		/// </summary>
		private void cmbMask_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string caption = (string)cmbMask.SelectedItem;
			// Rebuilds the full path from the relative name listed by the constructor.
			string path = Path.Combine(m_MaskFolder, caption);
			Cursor.Current = Cursors.WaitCursor;
			// Only the layer last chosen stays open.
			if (m_MaskData != null)
				m_MaskData.Close();
			m_MaskData = new MaskDataLayer(path);
			m_SelectedMask = new MaskHeading(m_MaskData, caption, path, 0);
			Dictionary<int, string> regions = DataLayerItem.ReportingCategoryNames(m_SelectedMask.MaskData, path);

			// Clearing all three together keeps each key at the same index as its combo box.
			pnlRegions.Controls.Clear();
			m_MaskKeys.Clear();
			m_FillBoxes.Clear();
			int top = 4;
			foreach (KeyValuePair<int, string> region in regions)
			{
				Label label = new Label();
				label.Location = new Point(4, top + 3);
				label.Size = new Size(180, 18);
				label.Text = region.Value;
				pnlRegions.Controls.Add(label);

				ComboBox fill = new ComboBox();
				fill.DropDownStyle = ComboBoxStyle.DropDownList;
				fill.Location = new Point(190, top);
				fill.Size = new Size(120, 21);
				fill.Items.Add("No change");
				for (int c = 1; c <= m_ClassCount; c++)
					fill.Items.Add("Class " + c);
				// Index 0 is "No change", which reaches MaskFills as fill 0.
				fill.SelectedIndex = 0;
				pnlRegions.Controls.Add(fill);

				m_MaskKeys.Add(region.Key);
				m_FillBoxes.Add(fill);
				// Rows sit 26 pixels apart, so the fourth row's box is at top 4 + 3 × 26 = 82.
				top += 26;
			}
			btnOK.Enabled = m_MaskKeys.Count > 0;
			Cursor.Current = Cursors.Default;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			m_MaskFills.Clear();
			foreach (ComboBox fill in m_FillBoxes)
				m_MaskFills.Add(fill.SelectedIndex);
			// Setting DialogResult closes the modal dialog.
			DialogResult = DialogResult.OK;
		}

		public List<int> MaskKeys
		{
			get { return m_MaskKeys; }
		}

		/// <summary>
		/// Filled only by Fill, so it is empty after Cancel.
		/// </summary>
		public List<int> MaskFills
		{
			get { return m_MaskFills; }
		}

		public MaskHeading SelectedMask
		{
			get { return m_SelectedMask; }
		}
	}
}
