/*
 * Collects the export settings and checks them. It then hands them to the layer's Save and, only
 * when Save succeeds, to WriteExportLog. The constructor fills the grid list with disk layers and
 * preselects the exported layer. EnableControls keeps the integer, multiplier and masked-value
 * fields in step with the radio buttons and check boxes, and every toggle calls it through
 * control_Changed. The Export button has no DialogResult of its own, so the dialog stays open
 * after any failed check and closes only when btnOK_Click sets OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Exports a layer as a GeoTIFF (.tif) or a float grid (.flt with .hdr), as classes or as
	/// values, on the grid of a chosen disk layer, and writes its log beside it (.xml) so the file
	/// reads back as classified or continuous data.
	/// </summary>
	public class ExportLayer : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblPath;
		private System.Windows.Forms.TextBox txtPath;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.RadioButton radClasses;
		private System.Windows.Forms.RadioButton radValues;
		private System.Windows.Forms.CheckBox chkAsInt;
		private System.Windows.Forms.TextBox txtScale;
		private System.Windows.Forms.Label lblResolution;
		private System.Windows.Forms.ComboBox cmbResolution;
		private System.Windows.Forms.CheckBox chkExcludeMasked;
		private System.Windows.Forms.TextBox txtMaskValue;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// The layer being exported; its Caption seeds the title, the description and the default
		/// file name.
		/// </summary>
		private DataLayerItem m_Layer;

		public ExportLayer(Project project, DataLayerItem layer, string dataFolder)
		{
			InitializeComponent();

			m_Layer = layer;
			Text = layer.Caption + " - Export";
			txtDescription.Text = layer.Caption;
			txtPath.Text = Path.Combine(Path.Combine(dataFolder, "Classified"), layer.Caption + ".tif");
			foreach (DataLayerItem item in project.Layers)
			{
				if (item.LayerPath != null)
					cmbResolution.Items.Add(item);
			}
			// A layer without LayerPath is not in the list, so this selection fails and
			// SelectedIndex stays -1, and the first disk layer is chosen instead. With no disk
			// layers nothing is selected, and Export later reports the missing grid.
			cmbResolution.SelectedItem = layer;
			if (cmbResolution.SelectedIndex < 0 && cmbResolution.Items.Count > 0)
				cmbResolution.SelectedIndex = 0;
			// Run once so the disabled fields match the designer defaults (Classes ticked) before
			// any event fires.
			EnableControls();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblPath = new System.Windows.Forms.Label();
			this.txtPath = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.lblDescription = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.radClasses = new System.Windows.Forms.RadioButton();
			this.radValues = new System.Windows.Forms.RadioButton();
			this.chkAsInt = new System.Windows.Forms.CheckBox();
			this.txtScale = new System.Windows.Forms.TextBox();
			this.lblResolution = new System.Windows.Forms.Label();
			this.cmbResolution = new System.Windows.Forms.ComboBox();
			this.chkExcludeMasked = new System.Windows.Forms.CheckBox();
			this.txtMaskValue = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblPath
			// 
			this.lblPath.Location = new System.Drawing.Point(8, 11);
			this.lblPath.Name = "lblPath";
			this.lblPath.Size = new System.Drawing.Size(80, 16);
			this.lblPath.Text = "File:";
			// 
			// txtPath
			// 
			this.txtPath.Location = new System.Drawing.Point(96, 8);
			this.txtPath.Name = "txtPath";
			this.txtPath.Size = new System.Drawing.Size(256, 20);
			this.txtPath.TabIndex = 0;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(360, 7);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Text = "Browse...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(8, 35);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(80, 16);
			this.lblDescription.Text = "Description:";
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(96, 32);
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.Size = new System.Drawing.Size(339, 20);
			this.txtDescription.TabIndex = 2;
			// 
			// radClasses
			// 
			this.radClasses.Checked = true;
			this.radClasses.Location = new System.Drawing.Point(96, 58);
			this.radClasses.Name = "radClasses";
			this.radClasses.Size = new System.Drawing.Size(120, 20);
			this.radClasses.TabIndex = 3;
			this.radClasses.TabStop = true;
			this.radClasses.Text = "Classes";
			this.radClasses.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// radValues
			// 
			this.radValues.Location = new System.Drawing.Point(96, 80);
			this.radValues.Name = "radValues";
			this.radValues.Size = new System.Drawing.Size(120, 20);
			this.radValues.TabIndex = 4;
			this.radValues.Text = "Values";
			this.radValues.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// chkAsInt
			// 
			this.chkAsInt.Location = new System.Drawing.Point(216, 80);
			this.chkAsInt.Name = "chkAsInt";
			this.chkAsInt.Size = new System.Drawing.Size(160, 20);
			this.chkAsInt.TabIndex = 5;
			this.chkAsInt.Text = "as integers, multiplied by";
			this.chkAsInt.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// txtScale
			// 
			this.txtScale.Location = new System.Drawing.Point(379, 80);
			this.txtScale.Name = "txtScale";
			this.txtScale.Size = new System.Drawing.Size(56, 20);
			this.txtScale.TabIndex = 6;
			this.txtScale.Text = "1";
			// 
			// lblResolution
			// 
			this.lblResolution.Location = new System.Drawing.Point(8, 111);
			this.lblResolution.Name = "lblResolution";
			this.lblResolution.Size = new System.Drawing.Size(88, 16);
			this.lblResolution.Text = "Grid of layer:";
			// 
			// cmbResolution
			// 
			this.cmbResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbResolution.Location = new System.Drawing.Point(96, 108);
			this.cmbResolution.Name = "cmbResolution";
			this.cmbResolution.Size = new System.Drawing.Size(339, 21);
			this.cmbResolution.TabIndex = 7;
			// 
			// chkExcludeMasked
			// 
			this.chkExcludeMasked.Location = new System.Drawing.Point(96, 136);
			this.chkExcludeMasked.Name = "chkExcludeMasked";
			this.chkExcludeMasked.Size = new System.Drawing.Size(216, 20);
			this.chkExcludeMasked.TabIndex = 8;
			this.chkExcludeMasked.Text = "Write masked cells with the value";
			this.chkExcludeMasked.CheckedChanged += new System.EventHandler(this.control_Changed);
			// 
			// txtMaskValue
			// 
			this.txtMaskValue.Location = new System.Drawing.Point(316, 136);
			this.txtMaskValue.Name = "txtMaskValue";
			this.txtMaskValue.Size = new System.Drawing.Size(56, 20);
			this.txtMaskValue.TabIndex = 9;
			this.txtMaskValue.Text = "-9999";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(279, 172);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "Export";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(360, 172);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 11;
			this.btnCancel.Text = "Cancel";
			// 
			// ExportLayer
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(443, 204);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtMaskValue);
			this.Controls.Add(this.chkExcludeMasked);
			this.Controls.Add(this.cmbResolution);
			this.Controls.Add(this.lblResolution);
			this.Controls.Add(this.txtScale);
			this.Controls.Add(this.chkAsInt);
			this.Controls.Add(this.radValues);
			this.Controls.Add(this.radClasses);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.txtPath);
			this.Controls.Add(this.lblPath);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ExportLayer";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Export Layer";
			this.ResumeLayout(false);

		}
		#endregion

		private void EnableControls()
		{
			chkAsInt.Enabled = radValues.Checked;
			txtScale.Enabled = radValues.Checked && chkAsInt.Checked;
			txtMaskValue.Enabled = chkExcludeMasked.Checked;
		}

		private void control_Changed(object sender, System.EventArgs e)
		{
			EnableControls();
		}

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "GeoTIFF (*.tif)|*.tif|Float grid (*.flt)|*.flt";
			dlg.FileName = txtPath.Text;
			if (DialogResult.OK == dlg.ShowDialog(this))
				txtPath.Text = dlg.FileName;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			string path = txtPath.Text.Trim();
			bool asInt = radValues.Checked && chkAsInt.Checked;
			// Defaults passed to Save when the multiplier or the masked value is not used. A
			// failed TryParse returns early, so the zero it leaves never reaches Save.
			double scale = 1;
			float maskValue = -9999;
			DataLayerItem resolutionLayer = cmbResolution.SelectedItem as DataLayerItem;
			if (path.Length == 0 || resolutionLayer == null
				|| (asInt && !double.TryParse(txtScale.Text, out scale))
				|| (chkExcludeMasked.Checked && !float.TryParse(txtMaskValue.Text, out maskValue)))
			{
				MessageBox.Show(this, "Please give a file, a grid layer and numbers for the multiplier and the masked value.",
					Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// Format 1 is the float grid with its .hdr; anything else is written as GeoTIFF.
			int format = Path.GetExtension(path).ToLower() == ".flt" ? 1 : 0;
			// Any other extension gets .tif appended: "out.txt" becomes "out.txt.tif" and "out"
			// becomes "out.tif". ".FLT" counts as a float grid because of ToLower.
			if (format == 0 && Path.GetExtension(path).ToLower() != ".tif")
				path += ".tif";
			try
			{
				// GetFullPath resolves a relative name against the current directory. Any
				// exception here, such as from bad characters in the path, ends in the message
				// below.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			}
			catch
			{
				MessageBox.Show(this, "Unable to create folder", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Cursor = Cursors.WaitCursor;
			bool saved = m_Layer.Save(this, format, path, radValues.Checked, asInt, scale, resolutionLayer,
				chkExcludeMasked.Checked, maskValue);
			Cursor = Cursors.Default;
			if (!saved)
			{
				MessageBox.Show(this, "Unable to export the layer to " + path, Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			// ChangeExtension swaps only the last extension, so "out.tif" and "out.flt" both log
			// to "out.xml".
			m_Layer.WriteExportLog(Path.ChangeExtension(path, ".xml"), txtDescription.Text, radValues.Checked);
			DialogResult = DialogResult.OK;
		}
	}
}
