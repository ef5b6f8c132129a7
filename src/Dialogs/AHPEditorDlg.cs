/*
 * Lets the user set pairwise importance weights between data layers in an AHPGrid. The constructor
 * hands the grid the edited layer and the layer list, then resizes the form to fit the grid.
 * Selecting a grid cell fills the two captions and the weighting combo. Picking a combo entry
 * writes a signed weight back into the grid's current cell. Only OK calls the grid's Commit before
 * closing. Cancel just closes the dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

namespace PRITAVIO.Dialogs
{
    public class AHPEditorDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private AHPGrid ahpGrid1;
        private System.Windows.Forms.Label lblRightLayer;
        private System.Windows.Forms.ComboBox cmbWeighting;
        private System.Windows.Forms.Label lblLeftLayer;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Set while ahpGrid1_SelChange changes the combo from code, so
        /// cmbWeighting_SelectedIndexChanged does not write that same value back into the grid.
        /// </summary>
        private bool m_Initializing;
        private System.Windows.Forms.Button btnHelp;

        private DataLayerItem m_Layer;

        public AHPEditorDlg(DataLayerItem layer, List<DataLayerItem> layers)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            m_Layer = layer;
            ahpGrid1.SetLayers(layer, layers);
            // The grid is anchored on all sides, so growing the form by the gap between the target
            // size and the grid's current size makes the grid that size. The target is never below
            // 200, and the form is never narrower than 300. Example: a 312x208 grid with BestSize
            // 150 gives size 200, so the form shrinks by 112 in width (floored at 300) and by 8 in
            // height.
            int size = Math.Max(ahpGrid1.BestSize, 200);
            this.Width = Math.Max(this.Width + size - ahpGrid1.Width, 300);
            this.Height += size - ahpGrid1.Height;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.lblRightLayer = new System.Windows.Forms.Label();
            this.cmbWeighting = new System.Windows.Forms.ComboBox();
            this.lblLeftLayer = new System.Windows.Forms.Label();
            this.btnHelp = new System.Windows.Forms.Button();
            this.ahpGrid1 = new AHPGrid();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(160, 328);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(248, 328);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblRightLayer
            // 
            this.lblRightLayer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblRightLayer.Location = new System.Drawing.Point(8, 296);
            this.lblRightLayer.Name = "lblRightLayer";
            this.lblRightLayer.Size = new System.Drawing.Size(304, 23);
            this.lblRightLayer.TabIndex = 5;
            this.lblRightLayer.Text = "label2";
            // 
            // cmbWeighting
            // 
            this.cmbWeighting.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbWeighting.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWeighting.Items.AddRange(new object[] {
            "1/9: is absolutely less important than",
            "1/8",
            "1/7: is very strongly less important than",
            "1/6",
            "1/5: is strongly less important than",
            "1/4",
            "1/3: is weakly less important than",
            "1/2:",
            "1: is of equal importance to",
            "2",
            "3: is weakly more important than",
            "4",
            "5: is strongly more important than",
            "6",
            "7: is very strongly more important than",
            "8",
            "9: is absolutely more important than"});
            this.cmbWeighting.Location = new System.Drawing.Point(8, 272);
            this.cmbWeighting.Name = "cmbWeighting";
            this.cmbWeighting.Size = new System.Drawing.Size(304, 21);
            this.cmbWeighting.TabIndex = 4;
            this.cmbWeighting.SelectedIndexChanged += new System.EventHandler(this.cmbWeighting_SelectedIndexChanged);
            // 
            // lblLeftLayer
            // 
            this.lblLeftLayer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblLeftLayer.Location = new System.Drawing.Point(8, 248);
            this.lblLeftLayer.Name = "lblLeftLayer";
            this.lblLeftLayer.Size = new System.Drawing.Size(296, 24);
            this.lblLeftLayer.TabIndex = 3;
            this.lblLeftLayer.Text = "label1";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnHelp.Location = new System.Drawing.Point(13, 328);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(75, 23);
            this.btnHelp.TabIndex = 6;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // ahpGrid1
            // 
            this.ahpGrid1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ahpGrid1.CurrentWeight = 0;
            this.ahpGrid1.Location = new System.Drawing.Point(8, 8);
            this.ahpGrid1.Name = "ahpGrid1";
            this.ahpGrid1.Size = new System.Drawing.Size(312, 208);
            this.ahpGrid1.TabIndex = 2;
            this.ahpGrid1.SelChange += new AHPSelectionChange(this.ahpGrid1_SelChange);
            // 
            // AHPEditorDlg
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(330, 359);
            this.ControlBox = false;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.lblRightLayer);
            this.Controls.Add(this.cmbWeighting);
            this.Controls.Add(this.lblLeftLayer);
            this.Controls.Add(this.ahpGrid1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AHPEditorDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AHP Editor";
            this.ResumeLayout(false);

        }
        #endregion

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // The grid's edits are only committed on this path; Cancel closes without calling
            // Commit.
            ahpGrid1.Commit();
            this.DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void ahpGrid1_SelChange(AHPGrid grid)
        {
            // A layer compared with itself gets no weight choice.
            cmbWeighting.Enabled = (grid.XAxis != grid.YAxis);
            lblLeftLayer.Text = grid.XAxis.Caption;
            lblRightLayer.Text = grid.YAxis.Caption;

            int w = ahpGrid1.CurrentWeight;
            m_Initializing = true;
            // Weights are signed: n > 1 means n times more important and -n means 1/n, so combo
            // entry 8 ("1") is the middle of 17 entries. Anything from -1 to 1 shows as equal.
            // Example: w = 3 selects index 10 ("3"), and w = -3 selects index 6 ("1/3").
            if (w >= -1 && w <=1)
            {
                cmbWeighting.SelectedIndex = 8;
            }
            else if (w > 1)
            {
                cmbWeighting.SelectedIndex = 7 + w;
            }
            else
                cmbWeighting.SelectedIndex = 9 + w;
            m_Initializing = false;
        }

        private void cmbWeighting_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!m_Initializing)
            {
                int newIndex = cmbWeighting.SelectedIndex;
                // This is the inverse of the mapping in ahpGrid1_SelChange. Index 0 gives -9
                // (1/9), index 7 gives -2, index 9 gives 2, index 16 gives 9, and index 8 gives 1.
                if (newIndex < 8)
                {
                    ahpGrid1.CurrentWeight = newIndex - 9;
                }
                else if(newIndex > 8)
                {
                    ahpGrid1.CurrentWeight = newIndex - 7;
                }
                else
                    ahpGrid1.CurrentWeight = 1;
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            VisualModel.ShowHelpFile("AHP.html");
        }
    }
}
