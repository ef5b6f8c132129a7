/*
 * A modal dialog for editing a combination layer: the user picks an X-axis and a Y-axis layer,
 * sets the bin count, and edits each bin's colour and description, while the embedded
 * MultiLayerMap paints the layer's grid of categories. Edits are written straight into the
 * DataLayerItem as they happen. The layer's colour list is shared by the bin swatches, the map and
 * its palette. Each bin has a row made of a colour swatch and a text box, held in two parallel
 * lists, so a control's position in its list is its bin index.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using PRITAVIO.Colours;

namespace PRITAVIO
{
	public class EditMultiLayer : Form
	{
        private CheckBox ctlPreview;
        private Button ctlCancel;
        private Button ctlOK;
        private GroupBox binGroupBox;
        private GroupBox ctlCrossRefGroup;
        private Container components;
        /// <summary>
        /// Parallel to binColorControls: entry i is the description text box of bin i, and the
        /// focus handlers find a box's bin number by its position here.
        /// </summary>
        private ArrayList binDescriptionControls;
        private ArrayList binColorControls;
        /// <summary>
        /// The layer's colour list, indexed by bin; swatches paint from it, and it is passed to
        /// ColourManager.EditBinColor when a swatch is clicked.
        /// </summary>
        private List<Color> binColors;
        private ComboBox ctlBinCount;
        private GroupBox groupBox1;
        private Label label1;
        private Label label2;
        private ComboBox ctlXAxis;
        private ComboBox ctlYAxis;
        private TextBox ctlLayerName;
        private Label label3;
        private MultiLayerMap ctlMap;
        private BinPalette ctlPalette;

        private ArrayList m_Layers;
        /// <summary>
        /// The caller's view, invalidated whenever the map reports a change, so the main display
        /// follows edits live.
        /// </summary>
        private PictureBox m_View;
        /// <summary>
        /// The layer being edited; axis and bin count changes are assigned to it directly rather
        /// than on OK.
        /// </summary>
        private DataLayerItem m_Layer;

		public EditMultiLayer(ArrayList layers, DataLayerItem item, PictureBox updateView)
		{
			InitializeComponent();

            m_Layer = item;

            m_Layers = layers;
            m_View = updateView;

            // Layer is assigned last because the Colors setter resets the layer's map once a layer
            // is set, which would wipe the existing map on opening. The Palette setter copies the
            // colours already assigned to the palette.
            binColors = item.Colors;
            ctlMap.Colors = item.Colors;
            ctlMap.Palette = ctlPalette;
            ctlMap.Layer = item;


            binColorControls = new ArrayList();
            binDescriptionControls = new ArrayList();

            // One row per bin, 28 pixels apart starting at 26; for three bins the rows sit at y =
            // 26, 54 and 82.
            for (int i = 0; i < m_Layer.BinCount; ++i)
            {
                CreateBinEditRow(26 + i * 28, i + 1);
            }
            // The list starts at "2", so the index is BinCount - 2; for 4 bins it is 2. The change
            // handler that this fires finds the same count and rebuilds nothing.
            ctlBinCount.SelectedIndex = m_Layer.BinCount - 2;
            // The dialog grows 28 pixels per bin, so 4 bins give 612.
            this.Height = 500 + m_Layer.BinCount * 28;

			// populate the axis lists with data layers
            foreach(DataLayerItem layer in layers)
			{
                // Both lists are filled in the order of layers, so a combo index is also an index
                // into m_Layers, which the axis handlers rely on.
                ctlXAxis.Items.Add(layer.Caption);
                ctlYAxis.Items.Add(layer.Caption);
                
                
            }
            // Setting the selection runs the axis handler, which writes the same layer back.
            // IndexOf gives -1 for an axis not in the list, which leaves no selection.
            if (m_Layer.XAxis != null) ctlXAxis.SelectedIndex = layers.IndexOf(m_Layer.XAxis);
            if (m_Layer.YAxis != null) ctlYAxis.SelectedIndex = layers.IndexOf(m_Layer.YAxis);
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
            this.ctlPreview = new System.Windows.Forms.CheckBox();
            this.ctlCancel = new System.Windows.Forms.Button();
            this.ctlOK = new System.Windows.Forms.Button();
            this.binGroupBox = new System.Windows.Forms.GroupBox();
            this.ctlCrossRefGroup = new System.Windows.Forms.GroupBox();
            this.ctlPalette = new PRITAVIO.BinPalette();
            this.ctlMap = new PRITAVIO.MultiLayerMap();
            this.ctlBinCount = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ctlYAxis = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ctlXAxis = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ctlLayerName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.ctlCrossRefGroup.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctlPreview
            // 
            this.ctlPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlPreview.Checked = true;
            this.ctlPreview.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ctlPreview.Location = new System.Drawing.Point(192, 554);
            this.ctlPreview.Name = "ctlPreview";
            this.ctlPreview.Size = new System.Drawing.Size(72, 24);
            this.ctlPreview.TabIndex = 17;
            this.ctlPreview.Text = "Pre&view";
            // 
            // ctlCancel
            // 
            this.ctlCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ctlCancel.Location = new System.Drawing.Point(376, 40);
            this.ctlCancel.Name = "ctlCancel";
            this.ctlCancel.TabIndex = 16;
            this.ctlCancel.Text = "Cancel";
            // 
            // ctlOK
            // 
            this.ctlOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlOK.Location = new System.Drawing.Point(376, 8);
            this.ctlOK.Name = "ctlOK";
            this.ctlOK.TabIndex = 15;
            this.ctlOK.Text = "OK";
            this.ctlOK.Click += new System.EventHandler(this.ctlOK_Click);
            // 
            // binGroupBox
            // 
            this.binGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.binGroupBox.Location = new System.Drawing.Point(8, 128);
            this.binGroupBox.Name = "binGroupBox";
            this.binGroupBox.Size = new System.Drawing.Size(360, 104);
            this.binGroupBox.TabIndex = 14;
            this.binGroupBox.TabStop = false;
            this.binGroupBox.Text = "Bins";
            // 
            // ctlCrossRefGroup
            // 
            this.ctlCrossRefGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ctlCrossRefGroup.Controls.Add(this.ctlPalette);
            this.ctlCrossRefGroup.Controls.Add(this.ctlMap);
            this.ctlCrossRefGroup.Location = new System.Drawing.Point(8, 242);
            this.ctlCrossRefGroup.Name = "ctlCrossRefGroup";
            this.ctlCrossRefGroup.Size = new System.Drawing.Size(360, 288);
            this.ctlCrossRefGroup.TabIndex = 18;
            this.ctlCrossRefGroup.TabStop = false;
            this.ctlCrossRefGroup.Text = "Categories";
            // 
            // ctlPalette
            // 
            this.ctlPalette.Location = new System.Drawing.Point(16, 16);
            this.ctlPalette.Name = "ctlPalette";
            this.ctlPalette.Size = new System.Drawing.Size(336, 40);
            this.ctlPalette.TabIndex = 1;
            // 
            // ctlMap
            // 
            this.ctlMap.Colors = null;
            this.ctlMap.Layer = null;
            this.ctlMap.Location = new System.Drawing.Point(16, 72);
            this.ctlMap.Name = "ctlMap";
            this.ctlMap.Palette = null;
            this.ctlMap.Size = new System.Drawing.Size(240, 208);
            this.ctlMap.TabIndex = 0;
            this.ctlMap.Changed += new PRITAVIO.MapChanged(this.ctlMap_Changed);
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
            this.ctlBinCount.Location = new System.Drawing.Point(56, 124);
            this.ctlBinCount.Name = "ctlBinCount";
            this.ctlBinCount.Size = new System.Drawing.Size(64, 21);
            this.ctlBinCount.TabIndex = 13;
            this.ctlBinCount.SelectedIndexChanged += new System.EventHandler(this.ctlBinCount_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ctlYAxis);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.ctlXAxis);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(8, 40);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(360, 80);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Variables";
            // 
            // ctlYAxis
            // 
            this.ctlYAxis.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlYAxis.Location = new System.Drawing.Point(72, 45);
            this.ctlYAxis.Name = "ctlYAxis";
            this.ctlYAxis.Size = new System.Drawing.Size(168, 21);
            this.ctlYAxis.TabIndex = 3;
            this.ctlYAxis.SelectedIndexChanged += new System.EventHandler(this.ctlYAxis_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Y-Axis:";
            // 
            // ctlXAxis
            // 
            this.ctlXAxis.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlXAxis.Location = new System.Drawing.Point(72, 13);
            this.ctlXAxis.Name = "ctlXAxis";
            this.ctlXAxis.Size = new System.Drawing.Size(168, 21);
            this.ctlXAxis.TabIndex = 1;
            this.ctlXAxis.SelectedIndexChanged += new System.EventHandler(this.ctlXAxis_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "X-Axis:";
            // 
            // ctlLayerName
            // 
            this.ctlLayerName.Location = new System.Drawing.Point(88, 8);
            this.ctlLayerName.Name = "ctlLayerName";
            this.ctlLayerName.Size = new System.Drawing.Size(120, 20);
            this.ctlLayerName.TabIndex = 21;
            this.ctlLayerName.Text = "newLayer1";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 8);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 23);
            this.label3.TabIndex = 20;
            this.label3.Text = "Layer name:";
            // 
            // EditMultiLayer
            // 
            this.AcceptButton = this.ctlOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.ctlCancel;
            this.ClientSize = new System.Drawing.Size(456, 544);
            this.ControlBox = false;
            this.Controls.Add(this.ctlLayerName);
            this.Controls.Add(this.ctlPreview);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.ctlBinCount);
            this.Controls.Add(this.ctlCancel);
            this.Controls.Add(this.ctlOK);
            this.Controls.Add(this.binGroupBox);
            this.Controls.Add(this.ctlCrossRefGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EditMultiLayer";
            this.Text = "Edit Combination Layer";
            this.Load += new System.EventHandler(this.EditMultiLayer_Load);
            this.ctlCrossRefGroup.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

        #region Controls

        /// <summary>
        /// Adds a swatch and a placeholder description for bin idx (1-based) at height y, and
        /// appends both to the parallel lists. Rows must be appended in bin order because their
        /// list positions are their bin indices.
        /// </summary>
        private void CreateBinEditRow(int y, int idx)
        {
            PictureBox pb = new PictureBox();
            // The swatch sits 2 pixels higher than the text box because it is 24 pixels tall
            // against the box's 20.
            pb.Location = new Point(8, y - 2);
            pb.Size = new Size(24, 24);
            pb.BorderStyle = BorderStyle.Fixed3D;
            pb.Paint += new PaintEventHandler(colorBox_Paint);
            pb.Click += new EventHandler(colorBox_Click);
            binGroupBox.Controls.Add(pb);
            TextBox tb = new TextBox();
            tb.Location = new Point(40, y);
            tb.Size = new Size(94, 20);
            tb.Text = "bin " + idx.ToString();
            // Gray text marks the placeholder; the focus handlers test the colour, not the text.
            tb.ForeColor = Color.Gray;
            tb.GotFocus += new EventHandler(descriptionTextBox_GotFocus);
            tb.LostFocus += new EventHandler(descriptionTextBox_LostFocus);
            binGroupBox.Controls.Add(tb);

            binDescriptionControls.Add(tb);
            binColorControls.Add(pb);
        }

        /// <summary>
        /// Drops the last bin's row. Disposing the controls also takes them off binGroupBox.
        /// </summary>
        private void RemoveBinEditRow()
        {
            int idx = binColorControls.Count - 1;
            PictureBox pb = binColorControls[idx] as PictureBox;
            TextBox tb = binDescriptionControls[idx] as TextBox;
            pb.Dispose();
            tb.Dispose();
            binColorControls.RemoveAt(idx);
            binDescriptionControls.RemoveAt(idx);
        }

        private void colorBox_Paint(object sender, PaintEventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            // The bin is found by the swatch's position, so the colour follows binColors even
            // after that list is replaced.
            int idx = binColorControls.IndexOf(pb);
            using (SolidBrush brush = new SolidBrush(binColors[idx]))
                e.Graphics.FillRectangle(brush, 0, 0, pb.Width, pb.Height);
        }

        private void colorBox_Click(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            int idx = binColorControls.IndexOf(pb);
            // Repaints only when EditBinColor returns true.
            if (ColourManager.EditBinColor(m_Layer, binColors, idx))
            {
                pb.Invalidate();
            }
        }

        private void descriptionTextBox_GotFocus(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Clears only a gray placeholder, so text that the user typed survives refocusing.
            if (tb.ForeColor == Color.Gray)
            {
                tb.ForeColor = Color.Black;
                tb.Text = "";
            }
        }

        private void descriptionTextBox_LostFocus(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            int idx = binDescriptionControls.IndexOf(tb);
            if (tb.Text.Length == 0)
            {
                tb.ForeColor = Color.Gray;
                // An emptied box gets its placeholder back, numbered from its list position; the
                // second box gets "bin 2".
                tb.Text = "bin " + (idx + 1).ToString();
            }
        }

        private void EditMultiLayer_Load(object sender, EventArgs e)
        {

        }

        private void ctlXAxis_SelectedIndexChanged(object sender, EventArgs e)
        {
            int idx = ctlXAxis.SelectedIndex;
            // Relies on the combo order matching m_Layers.
            DataLayerItem item = m_Layers[idx] as DataLayerItem;
            m_Layer.XAxis = item;
        }

        private void ctlYAxis_SelectedIndexChanged(object sender, EventArgs e)
        {
            int idx = ctlYAxis.SelectedIndex;
            DataLayerItem item = m_Layers[idx] as DataLayerItem;
            m_Layer.YAxis = item;
        }

        /// <summary>
        /// Raised by the map after each click edit.
        /// </summary>
        private void ctlMap_Changed()
        {
            // refresh the main map
            m_View.Invalidate();
        }

        private void ctlOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal dialog; Cancel does the same through its
            // button's DialogResult.
            this.DialogResult = DialogResult.OK;
        }

        private void ctlBinCount_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ctlBinCount.SelectedIndex >= 0)
            {
                // The items are the numbers 2 to 10 as strings, so the parse takes the selected
                // text.
                int count = int.Parse(ctlBinCount.SelectedItem as string);
                if (count != m_Layer.BinCount)
                {
                    m_Layer.BinCount = count;
                    this.Height = 500 + count * 28;

                    // binColors and the map are pointed at the layer's Colors again after the
                    // count changes. The map's Colors setter also resets the layer's map and
                    // updates the palette.
                    binColors = m_Layer.Colors;
                    foreach (PictureBox pb in binColorControls) pb.Invalidate();
                    ctlMap.Colors = binColors;

                    // Rows are added or removed at the end to match the count; going from 4 to 6
                    // adds rows at y = 138 and 166, labelled "bin 5" and "bin 6".
                    while (binColorControls.Count < count)
                    {
                        int idx = binColorControls.Count;
                        CreateBinEditRow(26 + idx * 28, idx + 1);
                    }
                    while (binColorControls.Count > count)
                    {
                        RemoveBinEditRow();
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads and writes the name text box directly.
        /// </summary>
        public string LayerName
        {
            get
            {
                return ctlLayerName.Text;
            }
            set
            {
                ctlLayerName.Text = value;
            }
        }

        #endregion
    }
}
