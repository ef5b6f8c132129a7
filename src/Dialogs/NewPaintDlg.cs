/*
 * Gathers a name, an optional folder, metadata strings, a grid layer and class settings, and hands
 * them to the caller through read-only properties after OK. The constructor seeds the class count
 * from the selected layer's classes and lists only disk layers. EnableControls locks the class
 * count and fill class unless Clear existing is ticked, and resets the count when it is unticked.
 * numClassCount_ValueChanged keeps the fill class no higher than the class count, and OK closes
 * the dialog only when a name and a grid layer are given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Names a new user layer made from the selected layer, under the project's Classified folder,
	/// with the metadata written to its .tip file. Without Clear existing the new layer keeps the
	/// selected layer's classes, so the class count follows that layer; with it every data cell
	/// takes ClearValue.
	/// </summary>
	public class NewPaintDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFolder;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Label lblFilename;
		private System.Windows.Forms.TextBox txtFilename;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.TextBox txtDescription;
		private System.Windows.Forms.Label lblCustodian;
		private System.Windows.Forms.TextBox txtCustodian;
		private System.Windows.Forms.Label lblCurrency;
		private System.Windows.Forms.TextBox txtCurrency;
		private System.Windows.Forms.Label lblLineage;
		private System.Windows.Forms.TextBox txtLineage;
		private System.Windows.Forms.Label lblSource;
		private System.Windows.Forms.TextBox txtSource;
		private System.Windows.Forms.Label lblResolution;
		private System.Windows.Forms.TextBox txtResolution;
		private System.Windows.Forms.Label lblResolutionLayer;
		private System.Windows.Forms.ComboBox cmbResolutionLayer;
		private System.Windows.Forms.Label lblClassCount;
		private System.Windows.Forms.NumericUpDown numClassCount;
		private System.Windows.Forms.CheckBox chkClearExisting;
		private System.Windows.Forms.Label lblClearValue;
		private System.Windows.Forms.NumericUpDown numClearValue;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// The selected layer's class count, kept so the count can be restored whenever Clear
		/// existing is unticked.
		/// </summary>
		private int m_Classes;

		public NewPaintDlg(Project project, DataLayerItem layer, int classes)
		{
			InitializeComponent();

			m_Classes = classes;
			// Maximum is raised before Value is set, because NumericUpDown throws when Value
			// exceeds Maximum. With 14 classes the range becomes 2..14 and the value 14; with 1
			// class it becomes 2..10 and the value 2.
			numClassCount.Maximum = Math.Max(10, classes);
			numClassCount.Value = Math.Max(2, classes);
			// Needed when the value did not change: with 5 classes Value stays at the designer's
			// 5, so ValueChanged never fires and only this line sets the fill class maximum.
			numClearValue.Maximum = numClassCount.Value;
			txtResolution.Text = layer.ResolutionCellSize;
			// Only layers read from disk have a grid to copy.
			foreach (DataLayerItem item in project.Layers)
			{
				if (item.LayerPath != null)
					cmbResolutionLayer.Items.Add(item);
			}
			cmbResolutionLayer.SelectedItem = layer;
			if (cmbResolutionLayer.SelectedIndex < 0 && cmbResolutionLayer.Items.Count > 0)
				cmbResolutionLayer.SelectedIndex = 0;
			EnableControls();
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
			this.lblCustodian = new System.Windows.Forms.Label();
			this.txtCustodian = new System.Windows.Forms.TextBox();
			this.lblCurrency = new System.Windows.Forms.Label();
			this.txtCurrency = new System.Windows.Forms.TextBox();
			this.lblLineage = new System.Windows.Forms.Label();
			this.txtLineage = new System.Windows.Forms.TextBox();
			this.lblSource = new System.Windows.Forms.Label();
			this.txtSource = new System.Windows.Forms.TextBox();
			this.lblResolution = new System.Windows.Forms.Label();
			this.txtResolution = new System.Windows.Forms.TextBox();
			this.lblResolutionLayer = new System.Windows.Forms.Label();
			this.cmbResolutionLayer = new System.Windows.Forms.ComboBox();
			this.lblClassCount = new System.Windows.Forms.Label();
			this.numClassCount = new System.Windows.Forms.NumericUpDown();
			this.chkClearExisting = new System.Windows.Forms.CheckBox();
			this.lblClearValue = new System.Windows.Forms.Label();
			this.numClearValue = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numClassCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numClearValue)).BeginInit();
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
			this.lblFilename.Text = "Layer name:";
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
			// lblCustodian
			// 
			this.lblCustodian.Location = new System.Drawing.Point(8, 83);
			this.lblCustodian.Name = "lblCustodian";
			this.lblCustodian.Size = new System.Drawing.Size(104, 16);
			this.lblCustodian.Text = "Custodian:";
			// 
			// txtCustodian
			// 
			this.txtCustodian.Location = new System.Drawing.Point(120, 80);
			this.txtCustodian.Name = "txtCustodian";
			this.txtCustodian.Size = new System.Drawing.Size(232, 20);
			this.txtCustodian.TabIndex = 3;
			// 
			// lblCurrency
			// 
			this.lblCurrency.Location = new System.Drawing.Point(8, 107);
			this.lblCurrency.Name = "lblCurrency";
			this.lblCurrency.Size = new System.Drawing.Size(104, 16);
			this.lblCurrency.Text = "Currency:";
			// 
			// txtCurrency
			// 
			this.txtCurrency.Location = new System.Drawing.Point(120, 104);
			this.txtCurrency.Name = "txtCurrency";
			this.txtCurrency.Size = new System.Drawing.Size(232, 20);
			this.txtCurrency.TabIndex = 4;
			// 
			// lblLineage
			// 
			this.lblLineage.Location = new System.Drawing.Point(8, 131);
			this.lblLineage.Name = "lblLineage";
			this.lblLineage.Size = new System.Drawing.Size(104, 16);
			this.lblLineage.Text = "Lineage:";
			// 
			// txtLineage
			// 
			this.txtLineage.Location = new System.Drawing.Point(120, 128);
			this.txtLineage.Name = "txtLineage";
			this.txtLineage.Size = new System.Drawing.Size(232, 20);
			this.txtLineage.TabIndex = 5;
			// 
			// lblSource
			// 
			this.lblSource.Location = new System.Drawing.Point(8, 155);
			this.lblSource.Name = "lblSource";
			this.lblSource.Size = new System.Drawing.Size(104, 16);
			this.lblSource.Text = "Source:";
			// 
			// txtSource
			// 
			this.txtSource.Location = new System.Drawing.Point(120, 152);
			this.txtSource.Name = "txtSource";
			this.txtSource.Size = new System.Drawing.Size(232, 20);
			this.txtSource.TabIndex = 6;
			// 
			// lblResolution
			// 
			this.lblResolution.Location = new System.Drawing.Point(8, 179);
			this.lblResolution.Name = "lblResolution";
			this.lblResolution.Size = new System.Drawing.Size(104, 16);
			this.lblResolution.Text = "Resolution:";
			// 
			// txtResolution
			// 
			this.txtResolution.Location = new System.Drawing.Point(120, 176);
			this.txtResolution.Name = "txtResolution";
			this.txtResolution.Size = new System.Drawing.Size(232, 20);
			this.txtResolution.TabIndex = 7;
			// 
			// lblResolutionLayer
			// 
			this.lblResolutionLayer.Location = new System.Drawing.Point(8, 203);
			this.lblResolutionLayer.Name = "lblResolutionLayer";
			this.lblResolutionLayer.Size = new System.Drawing.Size(104, 16);
			this.lblResolutionLayer.Text = "Grid of layer:";
			// 
			// cmbResolutionLayer
			// 
			this.cmbResolutionLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbResolutionLayer.Location = new System.Drawing.Point(120, 200);
			this.cmbResolutionLayer.Name = "cmbResolutionLayer";
			this.cmbResolutionLayer.Size = new System.Drawing.Size(232, 21);
			this.cmbResolutionLayer.TabIndex = 8;
			// 
			// lblClassCount
			// 
			this.lblClassCount.Location = new System.Drawing.Point(8, 229);
			this.lblClassCount.Name = "lblClassCount";
			this.lblClassCount.Size = new System.Drawing.Size(104, 16);
			this.lblClassCount.Text = "Classes:";
			// 
			// numClassCount
			// 
			this.numClassCount.Location = new System.Drawing.Point(120, 226);
			this.numClassCount.Minimum = new decimal(new int[] {2, 0, 0, 0});
			this.numClassCount.Name = "numClassCount";
			this.numClassCount.Size = new System.Drawing.Size(56, 20);
			this.numClassCount.TabIndex = 9;
			this.numClassCount.Value = new decimal(new int[] {5, 0, 0, 0});
			this.numClassCount.ValueChanged += new System.EventHandler(this.numClassCount_ValueChanged);
			// 
			// chkClearExisting
			// 
			this.chkClearExisting.Location = new System.Drawing.Point(120, 252);
			this.chkClearExisting.Name = "chkClearExisting";
			this.chkClearExisting.Size = new System.Drawing.Size(232, 20);
			this.chkClearExisting.TabIndex = 10;
			this.chkClearExisting.Text = "Clear existing classes";
			this.chkClearExisting.CheckedChanged += new System.EventHandler(this.chkClearExisting_CheckedChanged);
			// 
			// lblClearValue
			// 
			this.lblClearValue.Location = new System.Drawing.Point(136, 279);
			this.lblClearValue.Name = "lblClearValue";
			this.lblClearValue.Size = new System.Drawing.Size(104, 16);
			this.lblClearValue.Text = "Fill with class:";
			// 
			// numClearValue
			// 
			this.numClearValue.Location = new System.Drawing.Point(240, 276);
			this.numClearValue.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numClearValue.Name = "numClearValue";
			this.numClearValue.Size = new System.Drawing.Size(56, 20);
			this.numClearValue.TabIndex = 11;
			this.numClearValue.Value = new decimal(new int[] {1, 0, 0, 0});
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(196, 312);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 12;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(277, 312);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 13;
			this.btnCancel.Text = "Cancel";
			// 
			// NewPaintDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(360, 344);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.numClearValue);
			this.Controls.Add(this.lblClearValue);
			this.Controls.Add(this.chkClearExisting);
			this.Controls.Add(this.numClassCount);
			this.Controls.Add(this.lblClassCount);
			this.Controls.Add(this.cmbResolutionLayer);
			this.Controls.Add(this.lblResolutionLayer);
			this.Controls.Add(this.txtResolution);
			this.Controls.Add(this.lblResolution);
			this.Controls.Add(this.txtSource);
			this.Controls.Add(this.lblSource);
			this.Controls.Add(this.txtLineage);
			this.Controls.Add(this.lblLineage);
			this.Controls.Add(this.txtCurrency);
			this.Controls.Add(this.lblCurrency);
			this.Controls.Add(this.txtCustodian);
			this.Controls.Add(this.lblCustodian);
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.txtFilename);
			this.Controls.Add(this.lblFilename);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.lblFolder);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "NewPaintDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New User Layer";
			((System.ComponentModel.ISupportInitialize)(this.numClassCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numClearValue)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void EnableControls()
		{
			numClassCount.Enabled = chkClearExisting.Checked;
			numClearValue.Enabled = chkClearExisting.Checked;
			// Unticking throws away any count the user typed and restores the layer's own, at
			// least 2.
			if (!chkClearExisting.Checked)
				numClassCount.Value = Math.Max(2, m_Classes);
		}

		private void chkClearExisting_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableControls();
		}

		private void numClassCount_ValueChanged(object sender, System.EventArgs e)
		{
			numClearValue.Maximum = numClassCount.Value;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Filename is trimmed, so a name of only spaces counts as empty. ResolutionLayer is
			// null when no disk layer exists to preselect.
			if (Filename.Length == 0 || ResolutionLayer == null)
			{
				MessageBox.Show(this, "Please enter a layer name and choose the layer whose grid it takes.", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Folder and Filename are trimmed; the metadata strings are returned as typed.
		/// </summary>
		public string Folder { get { return txtFolder.Text.Trim(); } }
		public string Filename { get { return txtFilename.Text.Trim(); } }
		public string Description { get { return txtDescription.Text; } }
		public string Custodian { get { return txtCustodian.Text; } }
		public string Currency { get { return txtCurrency.Text; } }
		public string Lineage { get { return txtLineage.Text; } }
		public string Source { get { return txtSource.Text; } }
		public string Resolution { get { return txtResolution.Text; } }
		public int ClassCount { get { return (int)numClassCount.Value; } }
		public bool ClearExisting { get { return chkClearExisting.Checked; } }
		public int ClearValue { get { return (int)numClearValue.Value; } }

		public DataLayerItem ResolutionLayer
		{
			get { return cmbResolutionLayer.SelectedItem as DataLayerItem; }
		}
	}
}
