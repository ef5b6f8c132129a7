/*
 * Builds a picker for a composite layer with one row per weighting: a checkbox with the layer
 * caption, the current weight, a "+/-" label and an editable range box. The user checks two rows.
 * The first one checked becomes the X axis and the second the Y axis. OK is enabled only when
 * exactly two rows are checked. OK then opens the result dialog full-screen and passes it this
 * dialog, which it reads through the public properties for the layer, project, axes, weights and
 * ranges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using PRITAVIO.Model;
using PRITAVIO.Dialogs;

namespace PRITAVIO.Dialogs
{
	public class SensitivityTestDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Panel panel1;

		private System.ComponentModel.Container components = null;

		private DataLayerItem	m_Layer;
		private Project			m_Project;

		/// <summary>
		/// These lists run in parallel: index i in each one refers to the same weighting row, and
		/// the axis properties find that index through m_Checks.IndexOf.
		/// </summary>
		private ArrayList		m_Layers;
		private ArrayList		m_Checks;
		private ArrayList		m_Labels;
		private ArrayList		m_Ranges;
		private ArrayList		m_Weights;

		/// <summary>
		/// Checked boxes in the order they were checked, never more than two; entry 0 is the X axis
		/// and entry 1 the Y axis.
		/// </summary>
		private ArrayList		m_ClickedList;


		public SensitivityTestDlg(Project project, DataLayerItem layer)
		{
			InitializeComponent();

			m_ClickedList = new ArrayList();

			m_Project		= project;
			m_Layer			= layer;

			m_Layers		= new ArrayList();
			m_Checks		= new ArrayList();
			m_Labels		= new ArrayList();
			m_Ranges		= new ArrayList();
			m_Weights		= new ArrayList();

			// Rows are stacked 30 pixels apart from the top of the panel, which auto-scrolls when
			// they overflow.
			int top = 5;
			foreach(LayerWeighting weight in m_Layer.Weighting) {
				m_Layers.Add(weight.Layer);
				m_Weights.Add(weight.Weight);

				CheckBox check = new CheckBox();
				check.Left		= 10;
				check.Top		= top;
				check.Width		= 150;
				check.Height	= 30;
				check.Text		= weight.Layer.Caption;
				check.CheckedChanged += new EventHandler(check_CheckedChanged);

				m_Checks.Add(check);
				panel1.Controls.Add(check);

				Label label = new Label();
				label.Left		= 180;
				label.Top		= top+7;
				label.Width		= 70;
				label.Height	= 22;
				label.Text		= weight.Weight.ToString();

				panel1.Controls.Add(label);

				label = new Label();
				label.Left		= 260;
				label.Top		= top+7;
				label.Width		= 30;
				label.Height	= 22;
				label.Text		= "+/-";
				m_Labels.Add(label);

				panel1.Controls.Add(label);

				TextBox range = new TextBox();
				range.Left		= 290;
				range.Top		= top+5;
				range.Width		= 40;
				range.Height	= 24;
				// The default range is half the weight; for example, weight 4 gives range 2, so
				// the test covers weights 2, 4 and 6.
				range.Text		= (weight.Weight/2.0f).ToString();

				m_Ranges.Add(range);

				panel1.Controls.Add(range);


				top += 30;
			}
			// No box is checked yet, so this hides every "+/-" label and range box and disables
			// OK.
			EnableControls();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(176, 240);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(264, 240);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.AutoScroll = true;
			this.panel1.Location = new System.Drawing.Point(8, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(336, 224);
			this.panel1.TabIndex = 2;
			// 
			// SensitivityTestDlg
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(352, 269);
			this.ControlBox = false;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Name = "SensitivityTestDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Composite Sensitivity Test";
			this.ResumeLayout(false);

		}
		#endregion

		private void EnableControls() 
		{
			btnOK.Enabled = (m_ClickedList.Count == 2);

			for(int i=0; i<m_Checks.Count; i++) {
				CheckBox cb = m_Checks[i] as CheckBox;
				(m_Labels[i] as Label).Visible = cb.Checked;
				(m_Ranges[i] as TextBox).Visible = cb.Checked;
			}
		}

		/// <summary>
		/// Keeps m_ClickedList in click order with at most two entries, then refreshes visibility
		/// and the OK button.
		/// </summary>
		private void check_CheckedChanged(object sender, System.EventArgs e)
		{
			CheckBox c = (CheckBox)sender;
			if(c.Checked) {
				if(!m_ClickedList.Contains(c)) 
				{
					m_ClickedList.Add(c);
					// A third check evicts the oldest one. For example, checking A, then B, then C
					// leaves [B, C], unchecks A, and makes B the X axis. Clearing cb.Checked
					// re-enters this handler through the else branch, where Remove finds nothing
					// left to remove.
					if(m_ClickedList.Count>2) 
					{
						CheckBox cb = (CheckBox)m_ClickedList[0];
						m_ClickedList.RemoveAt(0);
						cb.Checked = false;
					}
				}
			}
			else {
				m_ClickedList.Remove(c);
			}
			EnableControls();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The result dialog builds its variant layers in its constructor from this dialog's
			// axes and ranges, so both selections must already be made.
			SensitivityTestResultDlg dlg = new SensitivityTestResultDlg(this);
			dlg.Load += delegate { dlg.Bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds; };
			// This dialog closes with OK only when the result dialog added a variant to the
			// project.
			if(DialogResult.OK == dlg.ShowDialog(this))
				DialogResult = DialogResult.OK;
			dlg.Dispose();
		}

		public DataLayerItem Layer {
			get { return m_Layer; }
		}

		public Project Project {
			get { return m_Project; }
		}

		/// <summary>
		/// Maps the first checked box back to its layer through the shared row index; returns null
		/// when nothing is checked.
		/// </summary>
		public DataLayerItem XAxis 
		{
			get {
				if(m_ClickedList.Count>0) {
					CheckBox cb = (CheckBox)m_ClickedList[0];
					int index = m_Checks.IndexOf(cb);
					return m_Layers[index] as DataLayerItem;
				}
				return null;
			}
		}

		public DataLayerItem YAxis 
		{
			get {
				if(m_ClickedList.Count>1) {
					CheckBox cb = (CheckBox)m_ClickedList[1];
					int index = m_Checks.IndexOf(cb);
					return m_Layers[index] as DataLayerItem;
				}
				return null; 
			}
		}

		public float XWeight {
			get {
				if(m_ClickedList.Count>0) {
					CheckBox cb = (CheckBox)m_ClickedList[0];
					int index = m_Checks.IndexOf(cb);
					return (float)m_Weights[index];
				}
				return 0;
			}
		}

		/// <summary>
		/// Unlike XWeight, this has no count check and needs at least one checked row. Text that
		/// does not parse yields 0, which makes every X variant keep the original weight.
		/// </summary>
		public float XRange {
			get {
				CheckBox cb = (CheckBox)m_ClickedList[0];
				int index = m_Checks.IndexOf(cb);
				TextBox tb = m_Ranges[index] as TextBox;
				try {
					return float.Parse(tb.Text);
				}
				catch {
					return 0;
				}
			}
		}

		public float YWeight {
			get {
				if(m_ClickedList.Count>1) {
					CheckBox cb = (CheckBox)m_ClickedList[1];
					int index = m_Checks.IndexOf(cb);
					return (float)m_Weights[index];
				}
				return 0;
			}
		}

		/// <summary>
		/// Needs two checked rows; unparsable text yields 0, as in XRange.
		/// </summary>
		public float YRange {
			get {
				CheckBox cb = (CheckBox)m_ClickedList[1];
				int index = m_Checks.IndexOf(cb);
				TextBox tb = m_Ranges[index] as TextBox;
				try {
					return float.Parse(tb.Text);
				}
				catch {
					return 0;
				}
			}
		}
	}
}
