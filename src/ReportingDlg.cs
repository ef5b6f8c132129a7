/*
 * Fills two drop-down lists, one with the region rasters found under the mask folder and one with
 * the project layers backed by a disk file. It then passes the chosen region path, grid layer and
 * count-or-area choice to the main window's live report and closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO
{
	/// <summary>
	/// Sets up the live report of a layer: the region layer (a raster of region numbers under the
	/// project's Mask folder), the grid the classes are counted on (the layer's own, or a chosen
	/// disk layer's for a layer without one) and cell counts or areas. OK opens the report window.
	/// </summary>
	public class ReportingDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblRegion;
		private System.Windows.Forms.ComboBox cmbRegion;
		private System.Windows.Forms.Label lblGrid;
		private System.Windows.Forms.ComboBox cmbGrid;
		private System.Windows.Forms.RadioButton radCells;
		private System.Windows.Forms.RadioButton radArea;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private DataLayerItem m_Layer;
		private string m_MaskFolder;

		public ReportingDlg(DataLayerItem layer)
		{
			InitializeComponent();

			m_Layer = layer;
			Text = layer.Caption + " - Reporting";
			m_MaskFolder = layer.Project.MaskFolder;
			if (Directory.Exists(m_MaskFolder))
			{
				// Item names are full paths. The mask folder prefix and its separator are cut off
				// for display, and btnOK_Click joins them back on. Folders and temporal datasets
				// are left out.
				foreach (DataSetItem item in new DataSetScanner().ScanFolder(m_MaskFolder))
				{
					if (!item.IsFolder && !item.IsTemporal)
						cmbRegion.Items.Add(item.Name.Substring(m_MaskFolder.Length).TrimStart(Path.DirectorySeparatorChar));
				}
			}
			if (cmbRegion.Items.Count > 0)
				cmbRegion.SelectedIndex = 0;
			foreach (DataLayerItem item in layer.Project.Layers)
			{
				if (item.LayerPath != null)
					cmbGrid.Items.Add(item);
			}
			// A layer with its own path selects itself and the list is locked. A layer without a
			// path is not among the items, so the selection stays at -1 and the first disk layer
			// is taken instead.
			cmbGrid.SelectedItem = layer;
			cmbGrid.Enabled = layer.LayerPath == null;
			if (cmbGrid.SelectedIndex < 0 && cmbGrid.Items.Count > 0)
				cmbGrid.SelectedIndex = 0;
			// OK stays disabled unless both lists hold a choice, so btnOK_Click always has a
			// selection in each.
			btnOK.Enabled = cmbRegion.Items.Count > 0 && cmbGrid.Items.Count > 0;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblRegion = new System.Windows.Forms.Label();
			this.cmbRegion = new System.Windows.Forms.ComboBox();
			this.lblGrid = new System.Windows.Forms.Label();
			this.cmbGrid = new System.Windows.Forms.ComboBox();
			this.radCells = new System.Windows.Forms.RadioButton();
			this.radArea = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblRegion
			// 
			this.lblRegion.Location = new System.Drawing.Point(8, 11);
			this.lblRegion.Name = "lblRegion";
			this.lblRegion.Size = new System.Drawing.Size(88, 16);
			this.lblRegion.Text = "Regions:";
			// 
			// cmbRegion
			// 
			this.cmbRegion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbRegion.Location = new System.Drawing.Point(96, 8);
			this.cmbRegion.Name = "cmbRegion";
			this.cmbRegion.Size = new System.Drawing.Size(256, 21);
			this.cmbRegion.TabIndex = 0;
			// 
			// lblGrid
			// 
			this.lblGrid.Location = new System.Drawing.Point(8, 39);
			this.lblGrid.Name = "lblGrid";
			this.lblGrid.Size = new System.Drawing.Size(88, 16);
			this.lblGrid.Text = "Grid of layer:";
			// 
			// cmbGrid
			// 
			this.cmbGrid.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbGrid.Location = new System.Drawing.Point(96, 36);
			this.cmbGrid.Name = "cmbGrid";
			this.cmbGrid.Size = new System.Drawing.Size(256, 21);
			this.cmbGrid.TabIndex = 1;
			// 
			// radCells
			// 
			this.radCells.Checked = true;
			this.radCells.Location = new System.Drawing.Point(96, 64);
			this.radCells.Name = "radCells";
			this.radCells.Size = new System.Drawing.Size(96, 20);
			this.radCells.TabIndex = 2;
			this.radCells.TabStop = true;
			this.radCells.Text = "Cell counts";
			// 
			// radArea
			// 
			this.radArea.Location = new System.Drawing.Point(200, 64);
			this.radArea.Name = "radArea";
			this.radArea.Size = new System.Drawing.Size(96, 20);
			this.radArea.TabIndex = 3;
			this.radArea.Text = "Areas";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(196, 96);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(277, 96);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// ReportingDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 128);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.radArea);
			this.Controls.Add(this.radCells);
			this.Controls.Add(this.cmbGrid);
			this.Controls.Add(this.lblGrid);
			this.Controls.Add(this.cmbRegion);
			this.Controls.Add(this.lblRegion);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ReportingDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Reporting";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string regionPath = Path.Combine(m_MaskFolder, (string)cmbRegion.SelectedItem);
			DialogResult = DialogResult.OK;
			// radCells.Checked passed as true asks for cell counts; false asks for areas.
			VisualModel.MainWnd.ShowLiveReport(m_Layer, regionPath, radCells.Checked, (DataLayerItem)cmbGrid.SelectedItem);
		}
	}
}
