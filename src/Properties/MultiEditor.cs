/*
 * Gives a panel of commands that act on several selected items at once: align to an edge, resize
 * to the smallest or largest, and set one colour. It holds no state except the VisualPane it is
 * bound to. Every button and the colour list pass straight to one of that pane's Multi methods, so
 * SetVisualPane must be called before the user can click anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Colours;

namespace PRITAVIO.Properties
{
	/// <summary>
	/// Summary description for MultiEditor.
	/// </summary>
	public class MultiEditor : UserControl
	{
		private System.Windows.Forms.Button btnAlignTop;
		private System.Windows.Forms.Button btnAlignLeft;
		private System.Windows.Forms.Button btnAlignRight;
		private System.Windows.Forms.Button btnAlignBottom;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ThemeGroupBox groupBox1;
		private ThemeGroupBox groupBox2;
		private System.Windows.Forms.Button btnShrink;
		private System.Windows.Forms.Button btnGrow;
		private ThemeGroupBox groupBox3;
		private System.Windows.Forms.ComboBox ctlColors;

		/// <summary>
		/// Stays null until SetVisualPane is called, and every handler below uses it without a
		/// check.
		/// </summary>
		private VisualPane owner = null;

		public MultiEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // The colour list is filled with no layer passed in, because this panel serves a group
            // of items rather than one layer.
            ColourManager.InitialiseComboBox(ctlColors, null);
		}

		public void SetVisualPane ( VisualPane pane )
		{
			owner = pane;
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
			base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnAlignTop = new System.Windows.Forms.Button();
            this.btnAlignLeft = new System.Windows.Forms.Button();
            this.btnAlignRight = new System.Windows.Forms.Button();
            this.btnAlignBottom = new System.Windows.Forms.Button();
            this.groupBox1 = new PRITAVIO.Properties.ThemeGroupBox();
            this.groupBox2 = new PRITAVIO.Properties.ThemeGroupBox();
            this.btnGrow = new System.Windows.Forms.Button();
            this.btnShrink = new System.Windows.Forms.Button();
            this.groupBox3 = new PRITAVIO.Properties.ThemeGroupBox();
            this.ctlColors = new System.Windows.Forms.ComboBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnAlignTop
            // 
            this.btnAlignTop.Location = new System.Drawing.Point(112, 24);
            this.btnAlignTop.Name = "btnAlignTop";
            this.btnAlignTop.Size = new System.Drawing.Size(80, 23);
            this.btnAlignTop.TabIndex = 0;
            this.btnAlignTop.Text = "Align Top";
            this.btnAlignTop.Click += new System.EventHandler(this.btnAlignTop_Click);
            // 
            // btnAlignLeft
            // 
            this.btnAlignLeft.Location = new System.Drawing.Point(64, 56);
            this.btnAlignLeft.Name = "btnAlignLeft";
            this.btnAlignLeft.Size = new System.Drawing.Size(75, 23);
            this.btnAlignLeft.TabIndex = 1;
            this.btnAlignLeft.Text = "Align Left";
            this.btnAlignLeft.Click += new System.EventHandler(this.btnAlignLeft_Click);
            // 
            // btnAlignRight
            // 
            this.btnAlignRight.Location = new System.Drawing.Point(160, 56);
            this.btnAlignRight.Name = "btnAlignRight";
            this.btnAlignRight.Size = new System.Drawing.Size(75, 23);
            this.btnAlignRight.TabIndex = 2;
            this.btnAlignRight.Text = "Align Right";
            this.btnAlignRight.Click += new System.EventHandler(this.btnAlignRight_Click);
            // 
            // btnAlignBottom
            // 
            this.btnAlignBottom.Location = new System.Drawing.Point(112, 88);
            this.btnAlignBottom.Name = "btnAlignBottom";
            this.btnAlignBottom.Size = new System.Drawing.Size(80, 23);
            this.btnAlignBottom.TabIndex = 3;
            this.btnAlignBottom.Text = "Align Bottom";
            this.btnAlignBottom.Click += new System.EventHandler(this.btnAlignBottom_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnAlignTop);
            this.groupBox1.Controls.Add(this.btnAlignLeft);
            this.groupBox1.Controls.Add(this.btnAlignRight);
            this.groupBox1.Controls.Add(this.btnAlignBottom);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(296, 128);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Alignment";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnGrow);
            this.groupBox2.Controls.Add(this.btnShrink);
            this.groupBox2.Location = new System.Drawing.Point(8, 144);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(296, 96);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Resizing";
            // 
            // btnGrow
            // 
            this.btnGrow.Location = new System.Drawing.Point(16, 56);
            this.btnGrow.Name = "btnGrow";
            this.btnGrow.Size = new System.Drawing.Size(128, 23);
            this.btnGrow.TabIndex = 1;
            this.btnGrow.Text = "Expand to largest";
            this.btnGrow.Click += new System.EventHandler(this.btnGrow_Click);
            // 
            // btnShrink
            // 
            this.btnShrink.Location = new System.Drawing.Point(16, 24);
            this.btnShrink.Name = "btnShrink";
            this.btnShrink.Size = new System.Drawing.Size(128, 23);
            this.btnShrink.TabIndex = 0;
            this.btnShrink.Text = "Shrink to smallest";
            this.btnShrink.Click += new System.EventHandler(this.btnShrink_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.ctlColors);
            this.groupBox3.Location = new System.Drawing.Point(8, 248);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(296, 64);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Colour";
            // 
            // ctlColors
            // 
            this.ctlColors.Cursor = System.Windows.Forms.Cursors.Default;
            this.ctlColors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlColors.Location = new System.Drawing.Point(8, 24);
            this.ctlColors.Name = "ctlColors";
            this.ctlColors.Size = new System.Drawing.Size(272, 21);
            this.ctlColors.TabIndex = 35;
            this.ctlColors.SelectedIndexChanged += new System.EventHandler(this.ctlColors_SelectedIndexChanged);
            // 
            // MultiEditor
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "MultiEditor";
            this.Size = new System.Drawing.Size(312, 520);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        private void btnAlignTop_Click(object sender, System.EventArgs e)
        {
            owner.MultiAlignTop();
        }

        private void btnAlignLeft_Click(object sender, System.EventArgs e)
        {
            owner.MultiAlignLeft();
        }

        private void btnAlignRight_Click(object sender, System.EventArgs e)
        {
            owner.MultiAlignRight();
        }

        private void btnAlignBottom_Click(object sender, System.EventArgs e)
        {
            owner.MultiAlignBottom();
        }

        private void btnShrink_Click(object sender, System.EventArgs e)
        {
            owner.MultiSizeSmallest();
        }

        private void btnGrow_Click(object sender, System.EventArgs e)
        {
            owner.MultiSizeLargest();
        }

        private void ctlColors_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The as-cast gives null when nothing is selected or the item is not a string, and
            // that null is passed to the pane unchanged.
            string newColour = ctlColors.SelectedItem as string;
            owner.MultiColour ( newColour );
        }
	}
}
