/*
 * Lets the user choose which image of a data layer to save. The caller reads the choice through
 * Mode, ShowRange and ShowMinMax after the dialog closes with OK. The constructor decides from the
 * layer whether ranges and the histogram option are available. EnableControls runs again on every
 * radio change and keeps each check box enabled only while its own option is selected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Picks what Save Image writes: Mode 0 the map, 1 the legend (ShowRange adds each class's
	/// lower bound), 2 the histogram (ShowMinMax adds the minimum and maximum).
	/// </summary>
	public class SaveImageDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RadioButton radMap;
		private System.Windows.Forms.RadioButton radLegend;
		private System.Windows.Forms.CheckBox chkShowRange;
		private System.Windows.Forms.RadioButton radHistogram;
		private System.Windows.Forms.CheckBox chkShowMinMax;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private bool m_HasRanges;

		public SaveImageDlg(DataLayerItem layer)
		{
			InitializeComponent();

			Text = layer.Caption + " - Save Image";
			// Only layers with class splits have ranges, and only the layers whose editors show a
			// histogram (continuous, composite, overlay range) keep one.
			m_HasRanges = layer.ClassSplits != null;
			radHistogram.Enabled = layer.Type == DataLayerType.ContinuousData || layer.Type == DataLayerType.CompositeLayer
				|| layer.Type == DataLayerType.OverlayRange;
			// Map starts checked, so this first call disables both check boxes.
			EnableControls();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.radMap = new System.Windows.Forms.RadioButton();
			this.radLegend = new System.Windows.Forms.RadioButton();
			this.chkShowRange = new System.Windows.Forms.CheckBox();
			this.radHistogram = new System.Windows.Forms.RadioButton();
			this.chkShowMinMax = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// radMap
			// 
			this.radMap.Checked = true;
			this.radMap.Location = new System.Drawing.Point(8, 8);
			this.radMap.Name = "radMap";
			this.radMap.Size = new System.Drawing.Size(220, 20);
			this.radMap.TabIndex = 0;
			this.radMap.TabStop = true;
			this.radMap.Text = "Map (PNG)";
			this.radMap.CheckedChanged += new System.EventHandler(this.rad_CheckedChanged);
			// 
			// radLegend
			// 
			this.radLegend.Location = new System.Drawing.Point(8, 32);
			this.radLegend.Name = "radLegend";
			this.radLegend.Size = new System.Drawing.Size(220, 20);
			this.radLegend.TabIndex = 1;
			this.radLegend.Text = "Legend (EMF)";
			this.radLegend.CheckedChanged += new System.EventHandler(this.rad_CheckedChanged);
			// 
			// chkShowRange
			// 
			this.chkShowRange.Location = new System.Drawing.Point(28, 54);
			this.chkShowRange.Name = "chkShowRange";
			this.chkShowRange.Size = new System.Drawing.Size(200, 20);
			this.chkShowRange.TabIndex = 2;
			this.chkShowRange.Text = "Show class ranges";
			// 
			// radHistogram
			// 
			this.radHistogram.Location = new System.Drawing.Point(8, 78);
			this.radHistogram.Name = "radHistogram";
			this.radHistogram.Size = new System.Drawing.Size(220, 20);
			this.radHistogram.TabIndex = 3;
			this.radHistogram.Text = "Histogram (EMF)";
			this.radHistogram.CheckedChanged += new System.EventHandler(this.rad_CheckedChanged);
			// 
			// chkShowMinMax
			// 
			this.chkShowMinMax.Location = new System.Drawing.Point(28, 100);
			this.chkShowMinMax.Name = "chkShowMinMax";
			this.chkShowMinMax.Size = new System.Drawing.Size(200, 20);
			this.chkShowMinMax.TabIndex = 4;
			this.chkShowMinMax.Text = "Show minimum and maximum";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(72, 132);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(153, 132);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// SaveImageDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(236, 164);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.chkShowMinMax);
			this.Controls.Add(this.radHistogram);
			this.Controls.Add(this.chkShowRange);
			this.Controls.Add(this.radLegend);
			this.Controls.Add(this.radMap);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "SaveImageDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Save Image";
			this.ResumeLayout(false);

		}
		#endregion

		private void EnableControls()
		{
			chkShowRange.Enabled = radLegend.Checked && m_HasRanges;
			chkShowMinMax.Enabled = radHistogram.Checked;
		}

		private void rad_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableControls();
		}

		public int Mode
		{
			// Legend is tested before histogram, and when neither is checked the map default gives
			// 0.
			get { return radLegend.Checked ? 1 : radHistogram.Checked ? 2 : 0; }
		}

		public bool ShowRange
		{
			// Testing Enabled keeps a stale tick out of the result. For example, ticking ranges
			// and then choosing Histogram gives false.
			get { return chkShowRange.Enabled && chkShowRange.Checked; }
		}

		public bool ShowMinMax
		{
			// Follows the same rule: the tick counts only while Histogram is selected.
			get { return chkShowMinMax.Enabled && chkShowMinMax.Checked; }
		}
	}
}
