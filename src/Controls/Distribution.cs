/*
 * Offers a drop-down for choosing a DataLayerItem's distribution mode. It shows the layer's
 * current mode when Layer is set and writes the user's choice back to the layer. SetDistribution
 * and the SelectedIndexChanged handler both rely on the combo items staying in the fixed order
 * Equal Interval, Equal Area, Log, Standard Deviation, Natural Breaks, Custom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PRITAVIO.Data;

namespace PRITAVIO.Controls
{
    public class Distribution : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.ComboBox cmbDistribution;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        private DataLayerItem layer;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// True while Layer pushes the layer's mode into the combo, so the resulting
        /// SelectedIndexChanged does not write it back.
        /// </summary>
        private bool initializing = false;


        public Distribution()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Write-only. The value must not be null, because its DistributionMode is read at once.
        /// </summary>
        public DataLayerItem Layer
        {
            set
            {
                layer = value;
                initializing = true;
                SetDistribution(layer.DistributionMode);
                initializing = false;
            }
        }

        /// <summary>
        /// Selects the combo entry for a mode; any mode not listed here falls to index 5, Custom.
        /// </summary>
        public void SetDistribution(DistributionMode mode)
        {
            if (mode == DistributionMode.EvenInterval)
                cmbDistribution.SelectedIndex = 0;
            else if (mode == DistributionMode.EqualArea)
                cmbDistribution.SelectedIndex = 1;
            else if (mode == DistributionMode.Log)
                cmbDistribution.SelectedIndex = 2;
            else if (mode == DistributionMode.StandardDeviation)
                cmbDistribution.SelectedIndex = 3;
            else if (mode == DistributionMode.NaturalBreaks)
                cmbDistribution.SelectedIndex = 4;
            else
                cmbDistribution.SelectedIndex = 5;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmbDistribution = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // cmbDistribution
            // 
            this.cmbDistribution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDistribution.Items.AddRange(new object[] {
                                                                 "Equal Interval",
                                                                 "Equal Area",
                                                                 "Log",
                                                                 "Standard Deviation",
                                                                 "Natural Breaks",
                                                                 "Custom"});
            this.cmbDistribution.Location = new System.Drawing.Point(64, 0);
            this.cmbDistribution.Name = "cmbDistribution";
            this.cmbDistribution.Size = new System.Drawing.Size(192, 21);
            this.cmbDistribution.TabIndex = 0;
            this.cmbDistribution.SelectedIndexChanged += new System.EventHandler(this.cmbDistribution_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(0, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Distribution:";
            // 
            // Distribution
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbDistribution);
            this.Name = "Distribution";
            this.Size = new System.Drawing.Size(336, 24);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Maps the selected index back to a mode, with any index above 4 meaning Custom. The layer
        /// is assigned only when the mode actually differs, so reselecting the current entry does
        /// not set it again.
        /// </summary>
        private void cmbDistribution_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (initializing)
                return;

            DistributionMode m;
            if (cmbDistribution.SelectedIndex == 0)
                m = DistributionMode.EvenInterval;
            else if (cmbDistribution.SelectedIndex == 1)
                m = DistributionMode.EqualArea;
            else if (cmbDistribution.SelectedIndex == 2)
                m = DistributionMode.Log;
            else if (cmbDistribution.SelectedIndex == 3)
                m = DistributionMode.StandardDeviation;
            else if (cmbDistribution.SelectedIndex == 4)
                m = DistributionMode.NaturalBreaks;
            else
                m = DistributionMode.Custom;
            if (layer.DistributionMode != m)
                layer.DistributionMode = m;
        }
    }
}
