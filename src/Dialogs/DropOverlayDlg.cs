/*
 * Lists every project layer in a drop-down and returns the chosen one through Mask once the dialog
 * closes with OK. The first layer is preselected. OK is disabled when the project has no layers,
 * so it can only be pressed with a layer selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Asks which layer an overlay range layer is computed over: it takes the extent, grid and
	/// projection of Mask and has values where Mask has data.
	/// </summary>
	public class DropOverlayDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbMask;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public DropOverlayDlg(Project project, string description)
		{
			InitializeComponent();

			lblDescription.Text = "New layer: " + description;
			foreach (DataLayerItem item in project.Layers)
				cmbMask.Items.Add(item);
			if (cmbMask.Items.Count > 0)
				cmbMask.SelectedIndex = 0;
			btnOK.Enabled = cmbMask.Items.Count > 0;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblDescription = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbMask = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(8, 8);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(296, 16);
			this.lblDescription.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Compute the range over the extent and grid of:";
			// 
			// cmbMask
			// 
			this.cmbMask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMask.Location = new System.Drawing.Point(8, 52);
			this.cmbMask.Name = "cmbMask";
			this.cmbMask.Size = new System.Drawing.Size(296, 21);
			this.cmbMask.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(148, 84);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(229, 84);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// DropOverlayDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(312, 116);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.cmbMask);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lblDescription);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "DropOverlayDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Overlay Range";
			this.ResumeLayout(false);

		}
		#endregion

		public DataLayerItem Mask
		{
			// Null when nothing is selected, which happens when the project has no layers.
			get { return cmbMask.SelectedItem as DataLayerItem; }
		}
	}
}
