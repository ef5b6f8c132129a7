/*
 * Edits a layer whose values are sorted into classes over a range. The user sets its name and a
 * mask layer from the project, the class count (2 to 10), the colour and reverse order, and the
 * minimum and maximum bounds. The constructor loads all controls while m_Initializing is set, so
 * the handlers do not write back during setup. It also subscribes to the layer's Changed event, so
 * the bound labels refresh whenever the layer changes elsewhere. Most handlers write one property
 * and call UpdateLayer. Dispose removes the subscription.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Dialogs;
using PRITAVIO.Colours;

namespace PRITAVIO.Properties
{
	/// <summary>
	/// Summary description for OverlayRangeEditor.
	/// </summary>
	public class OverlayRangeEditor : System.Windows.Forms.UserControl
	{
        private System.Windows.Forms.TextBox ctlLayerName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox ctlXAxis;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox ctlColors;
        private System.Windows.Forms.ComboBox ctlBinCount;
        private ThemeGroupBox binGroupBox;
        private Controls.Distribution ctlDistribution;
        private System.Windows.Forms.Label ctlMaximum;
        private System.Windows.Forms.Label ctlMinimum;
        private BinContinuous binContinuous1;
        private System.Windows.Forms.CheckBox ctlBinReverse;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// True only during the constructor's loading, and every change handler returns early while
        /// it is set.
        /// </summary>
        private bool m_Initializing;
		private PRITAVIO.Controls.ClassSplitter classSplitter;
        private DataLayerItem m_Layer;
        /// <summary>
        /// The delegate is kept in a field so Dispose can remove the same instance it added.
        /// </summary>
        private DataLayerChanged m_ChangedEvent;

		public OverlayRangeEditor(PRITAVIO.Model.Project project, DataLayerItem layer)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_Layer = layer;
            m_ChangedEvent = new DataLayerChanged(LayerChanged);
            m_Layer.Changed += m_ChangedEvent;
            m_Initializing = true;
            ColourManager.InitialiseComboBox(ctlColors, m_Layer);
            ctlDistribution.Layer = layer;
            ctlBinReverse.Checked = layer.Reverse;
            // The list holds "2" to "10", so a BinCount of 5 maps to index 3. A count outside 2 to
            // 10 has no matching item.
            ctlBinCount.SelectedIndex = m_Layer.BinCount - 2;
			ctlLayerName.Text = layer.Caption;
			binContinuous1.LayerItem = m_Layer;
			classSplitter.Layer = m_Layer;
            UpdateMinMax();

            // The mask list offers every project layer except this one and any layer for which
            // InfluencesLayer returns true.
            foreach (DataLayerItem item in project.Layers)
            {
                if (!m_Layer.InfluencesLayer(item) && item != m_Layer)
                {
                    ctlXAxis.Items.Add(item);
                    // The layer's current mask is selected by taking the index of the item just
                    // added. If that layer is not in the list, nothing is selected.
                    if (item == m_Layer.OverlayRangeDomain)
                        ctlXAxis.SelectedIndex = ctlXAxis.Items.Count - 1;
                }
            }
            m_Initializing = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
            // This unsubscribe runs whatever the value of disposing, so the layer keeps no
            // reference to this editor.
            m_Layer.Changed -= m_ChangedEvent;

			base.Dispose( disposing );
		}

        #region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ctlLayerName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ctlXAxis = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ctlColors = new System.Windows.Forms.ComboBox();
            this.ctlBinCount = new System.Windows.Forms.ComboBox();
            this.binGroupBox = new PRITAVIO.Properties.ThemeGroupBox();
            this.classSplitter = new PRITAVIO.Controls.ClassSplitter();
            this.ctlDistribution = new PRITAVIO.Controls.Distribution();
            this.ctlMaximum = new System.Windows.Forms.Label();
            this.ctlMinimum = new System.Windows.Forms.Label();
            this.binContinuous1 = new PRITAVIO.Properties.BinContinuous();
            this.ctlBinReverse = new System.Windows.Forms.CheckBox();
            this.binGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctlLayerName
            // 
            this.ctlLayerName.Location = new System.Drawing.Point(88, 8);
            this.ctlLayerName.Name = "ctlLayerName";
            this.ctlLayerName.Size = new System.Drawing.Size(120, 20);
            this.ctlLayerName.TabIndex = 29;
            this.ctlLayerName.Text = "newLayer1";
            this.ctlLayerName.TextChanged += new System.EventHandler(this.ctlLayerName_TextChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 23);
            this.label3.TabIndex = 28;
            this.label3.Text = "Layer name:";
            // 
            // ctlXAxis
            // 
            this.ctlXAxis.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlXAxis.Location = new System.Drawing.Point(88, 40);
            this.ctlXAxis.Name = "ctlXAxis";
            this.ctlXAxis.Size = new System.Drawing.Size(168, 21);
            this.ctlXAxis.TabIndex = 31;
            this.ctlXAxis.SelectedIndexChanged += new System.EventHandler(this.ctlXAxis_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 16);
            this.label1.TabIndex = 30;
            this.label1.Text = "Mask:";
            // 
            // ctlColors
            // 
            this.ctlColors.Cursor = System.Windows.Forms.Cursors.Default;
            this.ctlColors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlColors.Location = new System.Drawing.Point(160, 75);
            this.ctlColors.Name = "ctlColors";
            this.ctlColors.Size = new System.Drawing.Size(121, 21);
            this.ctlColors.TabIndex = 34;
            this.ctlColors.SelectedIndexChanged += new System.EventHandler(this.ctlColors_SelectedIndexChanged);
            // 
            // ctlBinCount
            // 
            this.ctlBinCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlBinCount.Items.AddRange(new object[] {
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.ctlBinCount.Location = new System.Drawing.Point(72, 75);
            this.ctlBinCount.Name = "ctlBinCount";
            this.ctlBinCount.Size = new System.Drawing.Size(64, 21);
            this.ctlBinCount.TabIndex = 33;
            this.ctlBinCount.SelectedIndexChanged += new System.EventHandler(this.ctlBinCount_SelectedIndexChanged);
            // 
            // binGroupBox
            // 
            this.binGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.binGroupBox.Controls.Add(this.classSplitter);
            this.binGroupBox.Controls.Add(this.ctlDistribution);
            this.binGroupBox.Controls.Add(this.ctlMaximum);
            this.binGroupBox.Controls.Add(this.ctlMinimum);
            this.binGroupBox.Controls.Add(this.binContinuous1);
            this.binGroupBox.Controls.Add(this.ctlBinReverse);
            this.binGroupBox.Location = new System.Drawing.Point(8, 80);
            this.binGroupBox.Name = "binGroupBox";
            this.binGroupBox.Size = new System.Drawing.Size(320, 520);
            this.binGroupBox.TabIndex = 32;
            this.binGroupBox.TabStop = false;
            this.binGroupBox.Text = "Classes";
            // 
            // classSplitter
            // 
            this.classSplitter.Layer = null;
            this.classSplitter.Location = new System.Drawing.Point(8, 160);
            this.classSplitter.Name = "classSplitter";
            this.classSplitter.Size = new System.Drawing.Size(304, 352);
            this.classSplitter.TabIndex = 29;
            // 
            // ctlDistribution
            // 
            this.ctlDistribution.Location = new System.Drawing.Point(8, 112);
            this.ctlDistribution.Name = "ctlDistribution";
            this.ctlDistribution.Size = new System.Drawing.Size(304, 24);
            this.ctlDistribution.TabIndex = 28;
            // 
            // ctlMaximum
            // 
            this.ctlMaximum.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ctlMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ctlMaximum.ForeColor = System.Drawing.Color.Blue;
            this.ctlMaximum.Location = new System.Drawing.Point(192, 16);
            this.ctlMaximum.Name = "ctlMaximum";
            this.ctlMaximum.Size = new System.Drawing.Size(120, 16);
            this.ctlMaximum.TabIndex = 13;
            this.ctlMaximum.Text = "100";
            this.ctlMaximum.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.ctlMaximum.Click += new System.EventHandler(this.ctlMaximum_Click);
            // 
            // ctlMinimum
            // 
            this.ctlMinimum.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ctlMinimum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ctlMinimum.ForeColor = System.Drawing.Color.Blue;
            this.ctlMinimum.Location = new System.Drawing.Point(8, 16);
            this.ctlMinimum.Name = "ctlMinimum";
            this.ctlMinimum.Size = new System.Drawing.Size(112, 16);
            this.ctlMinimum.TabIndex = 12;
            this.ctlMinimum.Text = "0";
            this.ctlMinimum.Click += new System.EventHandler(this.ctlMinimum_Click);
            // 
            // binContinuous1
            // 
            this.binContinuous1.LayerItem = null;
            this.binContinuous1.Location = new System.Drawing.Point(8, 32);
            this.binContinuous1.Name = "binContinuous1";
            this.binContinuous1.Size = new System.Drawing.Size(304, 80);
            this.binContinuous1.TabIndex = 10;
            // 
            // ctlBinReverse
            // 
            this.ctlBinReverse.Location = new System.Drawing.Point(8, 136);
            this.ctlBinReverse.Name = "ctlBinReverse";
            this.ctlBinReverse.Size = new System.Drawing.Size(296, 24);
            this.ctlBinReverse.TabIndex = 9;
            this.ctlBinReverse.Text = "Allocate classes in reverse order";
            this.ctlBinReverse.CheckedChanged += new System.EventHandler(this.ctlBinReverse_CheckedChanged);
            // 
            // OverlayRangeEditor
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.ctlColors);
            this.Controls.Add(this.ctlBinCount);
            this.Controls.Add(this.binGroupBox);
            this.Controls.Add(this.ctlXAxis);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ctlLayerName);
            this.Controls.Add(this.label3);
            this.Name = "OverlayRangeEditor";
            this.Size = new System.Drawing.Size(336, 608);
            this.binGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void LayerChanged(DataLayerItem item)
        {
            UpdateMinMax();
        }

        private void ctlXAxis_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_Initializing) return;

            DataLayerItem item = ctlXAxis.SelectedItem as DataLayerItem;
            m_Layer.OverlayRangeDomain = item;
            m_Layer.UpdateLayer();
        }

        /// <summary>
        /// Reduces the number of displayed characters to two significant places
        /// </summary>
        private double TwoSignificant(double v)
        {
            // Example: 1234.5 gives pow10 = 3, then 1.2345 × 100 rounds to 123, and 1.23 × 1000
            // gives 1230. Negative input works on the absolute value and restores the sign.
            double sign = 1;
            // Zero returns at once, because Log10(0) is negative infinity.
            if (v == 0) return v;
            if (v < 0) { v = -v; sign = -1; }
            double pow10 = Math.Floor(Math.Log10(v));
            v = Math.Round(v / Math.Pow(10, pow10) * 100) / 100 * Math.Pow(10, pow10);
            return v * sign;
        }

        /// <summary>
        /// A custom bound is shown exactly. Otherwise the bound is rebuilt from the normalised ends
        /// 0 and 1, rounded, and marked with "~" as approximate.
        /// </summary>
        private void UpdateMinMax()
        {
            if (m_Layer.HasCustomMinimum)
                ctlMinimum.Text = m_Layer.CustomMinimum.ToString("G4");
            else
                ctlMinimum.Text = "~"+TwoSignificant(m_Layer.DenormalizeValue(0f)).ToString("G4");

            if (m_Layer.HasCustomMaximum)
                ctlMaximum.Text = m_Layer.CustomMaximum.ToString("G4");
            else
                ctlMaximum.Text = "~" + TwoSignificant(m_Layer.DenormalizeValue(1f)).ToString("G4");
        }

        private void ctlBinReverse_CheckedChanged(object sender, System.EventArgs e)
        {
            if (m_Initializing) return;
            m_Layer.Reverse = ctlBinReverse.Checked;
        }

		private void ctlLayerName_TextChanged(object sender, System.EventArgs e)
		{
            if (m_Initializing) return;
            m_Layer.Caption = ctlLayerName.Text;
		}

        private void ctlBinCount_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_Initializing) return;
            if ( ctlBinCount.SelectedIndex >= 0 )
            {
                // The item text is parsed rather than using SelectedIndex + 2, and UpdateLayer
                // runs only when the count really changes.
                int i = int.Parse(ctlBinCount.SelectedItem as string);
                if (i != m_Layer.BinCount)
                {
                    m_Layer.BinCount = i;
                    m_Layer.UpdateLayer();
                }
            }
        }

        private void ctlColors_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_Initializing) return;
            ColourManager.ChangedComboBox(ctlColors, m_Layer);
            m_Layer.UpdateLayer();
        }

        private void ctlMinimum_Click(object sender, System.EventArgs e)
        {
            dlgGetBound dlg = new dlgGetBound();
            dlg.Text = "Set New Minimum";
            // The dialog is prefilled only when a custom minimum exists.
            if (m_Layer.HasCustomMinimum)
                dlg.Value = m_Layer.CustomMinimum;
            if (DialogResult.OK == dlg.ShowDialog(this))
            {
                // OK with a value stores it as the minimum. OK with no value turns the custom
                // minimum off, so the computed bound is used again.
                if (dlg.HasValue)
                    m_Layer.CustomMinimum = dlg.Value;
                else
                    m_Layer.HasCustomMinimum = false;
                // The label is chosen by reading HasCustomMinimum again after the update. Here the
                // computed bound is shown in G4 without TwoSignificant or "~".
                if (m_Layer.HasCustomMinimum)
                    ctlMinimum.Text = m_Layer.CustomMinimum.ToString("G4");
                else
                    ctlMinimum.Text = m_Layer.DenormalizeValue(0f).ToString("G4");
                m_Layer.UpdateLayer();
            }
            // A form shown with ShowDialog is hidden, not disposed, when it closes, so it is
            // disposed here after either result.
            dlg.Dispose();
        }

        private void ctlMaximum_Click(object sender, System.EventArgs e)
        {
            dlgGetBound dlg = new dlgGetBound();
            dlg.Text = "Set New Maximum";
            // As with the minimum, the dialog is prefilled only when a custom maximum is set.
            if (m_Layer.HasCustomMaximum)
                dlg.Value = m_Layer.CustomMaximum;
            if (DialogResult.OK == dlg.ShowDialog(this))
            {
                // An empty result clears the custom maximum, so the top of the normalised range
                // (1) is used again.
                if (dlg.HasValue)
                    m_Layer.CustomMaximum = dlg.Value;
                else
                    m_Layer.HasCustomMaximum = false;
                if (m_Layer.HasCustomMaximum)
                    ctlMaximum.Text = m_Layer.CustomMaximum.ToString("G4");
                else
                    ctlMaximum.Text = m_Layer.DenormalizeValue(1f).ToString("G4");
                m_Layer.UpdateLayer();
            }
            dlg.Dispose();
        }
    }
}
