/*
 * Reads the series' temporalData.xml, gives each listed item a date, sorts the items by date and
 * shows them all ticked in a checked list. On OK, the ticked items become two index-aligned lists:
 * one of file paths and one of layer names. Each name is the folder name followed by the item's
 * display text. An empty selection is refused. The caller reads LayerPaths, LayerNames and
 * IsComputed after the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Lists the dates of a temporal series (temporalData.xml in its folder) so the ticked ones
	/// are added as layers. IsComputed adds them all as continuous data without asking whether
	/// each looks categorical.
	/// </summary>
	public class TemporalImportDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckedListBox lstDates;
		private System.Windows.Forms.CheckBox chkComputed;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private string m_SetName;
		private List<string> m_LayerPaths = new List<string>();
		private List<string> m_LayerNames = new List<string>();

		public TemporalImportDlg(Project project, string path)
		{
			InitializeComponent();

			// The series' folder name is used both as the window title and as the prefix of every
			// layer name.
			m_SetName = Path.GetFileName(path);
			Text = m_SetName + " - Temporal Data";
			List<TemporalLayerInstance> items = new List<TemporalLayerInstance>();
			XmlDocument doc = new XmlDocument();
			// With no resolver, external entities or DTDs that the file references are not
			// fetched.
			doc.XmlResolver = null;
			// A missing or malformed file throws out of the constructor before the form is shown.
			doc.Load(Path.Combine(path, "temporalData.xml"));
			bool allFirstOfMonth = true;
			DataSetScanner scanner = new DataSetScanner();
			foreach (XmlElement item in doc.SelectNodes("temporal-data/temporal-item"))
			{
				// An item without a date is dated by the digits in its name, as the scanner does.
				string itemPath = Path.Combine(path, item.GetAttribute("path"));
				DateTime date;
				if (item.HasAttribute("date"))
					date = DateTime.Parse(item.GetAttribute("date"), CultureInfo.InvariantCulture);
				else
					scanner.IsApparentTemporalMember(out date, itemPath);
				items.Add(new TemporalLayerInstance(itemPath, date));
				// A single item dated off the 1st clears the flag for the whole list, so 1 Mar and
				// 15 Mar both show their day.
				allFirstOfMonth &= date.Day == 1;
			}
			// The sort uses only the date, and this list order also sets the order of the ticked
			// paths and names.
			items.Sort(delegate(TemporalLayerInstance a, TemporalLayerInstance b) { return a.Date.CompareTo(b.Date); });
			// Monthly series (every date on the 1st) are named by month only.
			foreach (TemporalLayerInstance item in items)
			{
				item.showDay = !allFirstOfMonth;
				lstDates.Items.Add(item, true);
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.lstDates = new System.Windows.Forms.CheckedListBox();
			this.chkComputed = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(256, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Add a layer for each ticked date:";
			// 
			// lstDates
			// 
			this.lstDates.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstDates.CheckOnClick = true;
			this.lstDates.Location = new System.Drawing.Point(8, 28);
			this.lstDates.Name = "lstDates";
			this.lstDates.Size = new System.Drawing.Size(256, 184);
			this.lstDates.TabIndex = 1;
			// 
			// chkComputed
			// 
			this.chkComputed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkComputed.Location = new System.Drawing.Point(8, 220);
			this.chkComputed.Name = "chkComputed";
			this.chkComputed.Size = new System.Drawing.Size(256, 20);
			this.chkComputed.TabIndex = 2;
			this.chkComputed.Text = "Computed values: add all as continuous data";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(108, 248);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(189, 248);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// TemporalImportDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(272, 280);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.chkComputed);
			this.Controls.Add(this.lstDates);
			this.Controls.Add(this.label1);
			this.MinimizeBox = false;
			this.Name = "TemporalImportDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Temporal Data";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Both lists are cleared first so that a repeated OK after the error message does not
			// pile up entries.
			m_LayerPaths.Clear();
			m_LayerNames.Clear();
			foreach (TemporalLayerInstance item in lstDates.CheckedItems)
			{
				m_LayerPaths.Add(item.Path);
				// The name reuses the item's display text, so a monthly series gives month-only
				// layer names.
				m_LayerNames.Add(m_SetName + " " + item.ToString());
			}
			if (m_LayerPaths.Count == 0)
			{
				MessageBox.Show(this, "Please tick at least one date.", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			DialogResult = DialogResult.OK;
		}

		public List<string> LayerPaths
		{
			get { return m_LayerPaths; }
		}

		public List<string> LayerNames
		{
			get { return m_LayerNames; }
		}

		public bool IsComputed
		{
			// This is read straight from the check box, whatever result the dialog closed with.
			get { return chkComputed.Checked; }
		}
	}
}
