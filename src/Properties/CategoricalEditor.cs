/*
 * A WinForms user control for editing a categorical data layer: its caption, source, whether it is
 * classified or numerical, its classes (bins) with colours and names, and a scrolling list of
 * per-category rows. Assigning Layers and then Layer fills every control while m_Initializing is
 * raised, so most change handlers skip writing back. A classified layer gets a bin list, a palette
 * and a colour swatch per category. A numerical layer hides those and shows a weight box per
 * category plus clickable minimum and maximum labels. Edits write straight into the DataLayerItem
 * and then call UpdateLayer, FireChanged or MainWnd.MarkDirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using PRITAVIO.Colours;

using static PRITAVIO.VisualModel;
using PRITAVIO.Dialogs;

namespace PRITAVIO.Properties
{
    /// <summary>
    /// Summary description for CategoricalEditor.
    /// </summary>
    /// 

    public class CategoricalEditor : System.Windows.Forms.UserControl
    {
        #region

        /// <summary>
        /// Maps a category row's position (its index in categoryMap), not the category id, to a
        /// 1-based bin number. CreateCategoryRow adds an entry for every row, including rows of
        /// numerical layers.
        /// </summary>
        private Dictionary<int, int> m_CategoryColors = new Dictionary<int, int>();
        /// <summary>
        /// Together with the next three lists this forms one record per category row, kept in the
        /// same order. categoryColorControls holds null in the numerical layout, and
        /// categoryWeightControls holds null in the classified layout, so the indexes stay aligned.
        /// </summary>
        private List<TextBox> categoryDescriptionControls = new List<TextBox>();
        private List<PictureBox> categoryColorControls = new List<PictureBox>();
        private List<TextBox> categoryWeightControls = new List<TextBox>();
        /// <summary>
        /// Row position to category id. Row-based handlers use it to turn IndexOf(sender) into the
        /// id the layer stores names, weights and bins under.
        /// </summary>
        private List<int> categoryMap = new List<int>();
        /// <summary>
        /// Vertical pixel step between category rows. HandleResize also uses it to work out how
        /// tall the panel must be for all rows.
        /// </summary>
        private readonly int kCategoryRowHeight = 24;
        #endregion
        private ThemeGroupBox ctlCategoriesGroup;
        private BinPalette binPalette1;
        private Panel ctlCategoryPanel;
        private ThemeGroupBox binGroupBox;
        private ComboBox ctlBinCount;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The bin row lists are created here so they exist before Layer is assigned. The Layer
        /// setter replaces them again with new empty lists.
        /// </summary>
        public CategoricalEditor()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            binColorControls = new List<PictureBox>();
            binDescriptionControls = new List<TextBox>();
            // Double-clicking a palette entry opens the colour dialog for the bin the palette
            // reports as selected.
            binPalette1.ColorDoubleClicked += new MouseEventHandler(paletteColorDoubleClicked);
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released on an explicit dispose. The base call always
            // runs.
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
            this.ctlBinCount = new System.Windows.Forms.ComboBox();
            this.binGroupBox = new PRITAVIO.Properties.ThemeGroupBox();
            this.btnInfo = new System.Windows.Forms.Button();
            this.btnSaveCategorical = new System.Windows.Forms.Button();
            this.btnContinuous = new System.Windows.Forms.Button();
            this.ctlLayerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ctlCategoriesGroup = new PRITAVIO.Properties.ThemeGroupBox();
            this.ctlMaximum = new System.Windows.Forms.Label();
            this.ctlMinimum = new System.Windows.Forms.Label();
            this.binPalette1 = new BinPalette();
            this.ctlCategoryPanel = new System.Windows.Forms.Panel();
            this.ctlColors = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbSource = new System.Windows.Forms.ComboBox();
            this.btnSecondaryInfo = new System.Windows.Forms.Button();
            this.cmbWeightDefault = new System.Windows.Forms.ComboBox();
            this.binGroupBox.SuspendLayout();
            this.ctlCategoriesGroup.SuspendLayout();
            this.SuspendLayout();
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
            this.ctlBinCount.Location = new System.Drawing.Point(72, 84);
            this.ctlBinCount.Name = "ctlBinCount";
            this.ctlBinCount.Size = new System.Drawing.Size(64, 21);
            this.ctlBinCount.TabIndex = 8;
            this.ctlBinCount.SelectedIndexChanged += new System.EventHandler(this.ctlBinCount_SelectedIndexChanged);
            // 
            // binGroupBox
            // 
            this.binGroupBox.Controls.Add(this.btnInfo);
            this.binGroupBox.Controls.Add(this.btnSaveCategorical);
            this.binGroupBox.Location = new System.Drawing.Point(8, 88);
            this.binGroupBox.Name = "binGroupBox";
            this.binGroupBox.Size = new System.Drawing.Size(320, 218);
            this.binGroupBox.TabIndex = 7;
            this.binGroupBox.TabStop = false;
            this.binGroupBox.Text = "Classes";
            // 
            // btnInfo
            // 
            this.btnInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInfo.Location = new System.Drawing.Point(192, 186);
            this.btnInfo.Name = "btnInfo";
            this.btnInfo.Size = new System.Drawing.Size(56, 24);
            this.btnInfo.TabIndex = 26;
            this.btnInfo.Text = "Info";
            this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
            // 
            // btnSaveCategorical
            // 
            this.btnSaveCategorical.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSaveCategorical.Location = new System.Drawing.Point(256, 186);
            this.btnSaveCategorical.Name = "btnSaveCategorical";
            this.btnSaveCategorical.Size = new System.Drawing.Size(56, 24);
            this.btnSaveCategorical.TabIndex = 25;
            this.btnSaveCategorical.Text = "Save";
            this.btnSaveCategorical.Click += new System.EventHandler(this.btnSaveCategorical_Click);
            // 
            // btnContinuous
            // 
            this.btnContinuous.Location = new System.Drawing.Point(245, 6);
            this.btnContinuous.Name = "btnContinuous";
            this.btnContinuous.Size = new System.Drawing.Size(83, 23);
            this.btnContinuous.TabIndex = 2;
            this.btnContinuous.Text = "Continuous";
            this.btnContinuous.Click += new System.EventHandler(this.btnContinuous_Click);
            // 
            // ctlLayerName
            // 
            this.ctlLayerName.Location = new System.Drawing.Point(88, 8);
            this.ctlLayerName.Name = "ctlLayerName";
            this.ctlLayerName.Size = new System.Drawing.Size(151, 20);
            this.ctlLayerName.TabIndex = 1;
            this.ctlLayerName.Text = "newLayer1";
            this.ctlLayerName.TextChanged += new System.EventHandler(this.ctlLayerName_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Layer name:";
            // 
            // ctlCategoriesGroup
            // 
            this.ctlCategoriesGroup.Controls.Add(this.ctlMaximum);
            this.ctlCategoriesGroup.Controls.Add(this.ctlMinimum);
            this.ctlCategoriesGroup.Controls.Add(this.binPalette1);
            this.ctlCategoriesGroup.Controls.Add(this.ctlCategoryPanel);
            this.ctlCategoriesGroup.Location = new System.Drawing.Point(8, 314);
            this.ctlCategoriesGroup.Name = "ctlCategoriesGroup";
            this.ctlCategoriesGroup.Size = new System.Drawing.Size(320, 241);
            this.ctlCategoriesGroup.TabIndex = 10;
            this.ctlCategoriesGroup.TabStop = false;
            this.ctlCategoriesGroup.Text = "Categories";
            // 
            // ctlMaximum
            // 
            this.ctlMaximum.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ctlMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ctlMaximum.ForeColor = System.Drawing.Color.Blue;
            this.ctlMaximum.Location = new System.Drawing.Point(256, 16);
            this.ctlMaximum.Name = "ctlMaximum";
            this.ctlMaximum.Size = new System.Drawing.Size(56, 16);
            this.ctlMaximum.TabIndex = 1;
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
            this.ctlMinimum.Size = new System.Drawing.Size(72, 16);
            this.ctlMinimum.TabIndex = 0;
            this.ctlMinimum.Text = "0";
            this.ctlMinimum.Click += new System.EventHandler(this.ctlMinimum_Click);
            // 
            // binPalette1
            // 
            this.binPalette1.Colors = null;
            this.binPalette1.Location = new System.Drawing.Point(8, 16);
            this.binPalette1.Name = "binPalette1";
            this.binPalette1.Size = new System.Drawing.Size(304, 32);
            this.binPalette1.TabIndex = 5;
            // 
            // ctlCategoryPanel
            // 
            this.ctlCategoryPanel.AutoScroll = true;
            this.ctlCategoryPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(197)))), ((int)(((byte)(223)))));
            this.ctlCategoryPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ctlCategoryPanel.Location = new System.Drawing.Point(8, 56);
            this.ctlCategoryPanel.Name = "ctlCategoryPanel";
            this.ctlCategoryPanel.Size = new System.Drawing.Size(304, 175);
            this.ctlCategoryPanel.TabIndex = 2;
            // 
            // ctlColors
            // 
            this.ctlColors.Cursor = System.Windows.Forms.Cursors.Default;
            this.ctlColors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlColors.Location = new System.Drawing.Point(152, 84);
            this.ctlColors.Name = "ctlColors";
            this.ctlColors.Size = new System.Drawing.Size(121, 21);
            this.ctlColors.TabIndex = 9;
            this.ctlColors.SelectedIndexChanged += new System.EventHandler(this.ctlColors_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 23);
            this.label2.TabIndex = 5;
            this.label2.Text = "Type:";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.Items.AddRange(new object[] {
            "Classified",
            "Numerical"});
            this.cmbType.Location = new System.Drawing.Point(88, 56);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(84, 21);
            this.cmbType.TabIndex = 6;
            this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 35);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(64, 23);
            this.label3.TabIndex = 3;
            this.label3.Text = "Source:";
            // 
            // cmbSource
            // 
            this.cmbSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSource.Location = new System.Drawing.Point(88, 32);
            this.cmbSource.Name = "cmbSource";
            this.cmbSource.Size = new System.Drawing.Size(240, 21);
            this.cmbSource.TabIndex = 4;
            this.cmbSource.SelectedIndexChanged += new System.EventHandler(this.cmbSource_SelectedIndexChanged);
            // 
            // btnSecondaryInfo
            // 
            this.btnSecondaryInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSecondaryInfo.Location = new System.Drawing.Point(272, 562);
            this.btnSecondaryInfo.Name = "btnSecondaryInfo";
            this.btnSecondaryInfo.Size = new System.Drawing.Size(56, 24);
            this.btnSecondaryInfo.TabIndex = 26;
            this.btnSecondaryInfo.Text = "Info";
            this.btnSecondaryInfo.Click += new System.EventHandler(this.btnInfo_Click);
            // 
            // cmbWeightDefault
            // 
            this.cmbWeightDefault.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWeightDefault.FormattingEnabled = true;
            this.cmbWeightDefault.Location = new System.Drawing.Point(178, 56);
            this.cmbWeightDefault.Name = "cmbWeightDefault";
            this.cmbWeightDefault.Size = new System.Drawing.Size(150, 21);
            this.cmbWeightDefault.TabIndex = 27;
            this.cmbWeightDefault.SelectedIndexChanged += new System.EventHandler(this.cmbWeightDefault_SelectedIndexChanged);
            // 
            // CategoricalEditor
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.cmbWeightDefault);
            this.Controls.Add(this.btnSecondaryInfo);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ctlColors);
            this.Controls.Add(this.btnContinuous);
            this.Controls.Add(this.ctlLayerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ctlBinCount);
            this.Controls.Add(this.ctlCategoriesGroup);
            this.Controls.Add(this.binGroupBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbSource);
            this.Name = "CategoricalEditor";
            this.Size = new System.Drawing.Size(336, 772);
            this.Resize += new System.EventHandler(this.CategoricalEditor_Resize);
            this.binGroupBox.ResumeLayout(false);
            this.ctlCategoriesGroup.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// ctlMaximum and ctlMinimum are labels styled as links. Their Click handlers open a dialog
        /// to set a custom bound.
        /// </summary>
        private TextBox ctlLayerName;
        private System.Windows.Forms.Label label1;
        private Button btnContinuous;
        private ComboBox ctlColors;
        private Button btnSaveCategorical;
        private Button btnInfo;
        private System.Windows.Forms.Label label2;
        private ComboBox cmbType;
        private System.Windows.Forms.Label ctlMaximum;
        private System.Windows.Forms.Label ctlMinimum;
        private System.Windows.Forms.Label label3;
        private ComboBox cmbSource;
        private Button btnSecondaryInfo;
        private ComboBox cmbWeightDefault;

        #region Category Control Support

        /// <summary>
        /// Write-only. It populates the whole editor from the given layer. It reads m_Layers to
        /// fill the source list for non-disk layers, so Layers must be set first for that list to
        /// have entries. Handlers for the bin count, colours, weights, weight source and source
        /// return early while m_Initializing is true, so filling the controls does not push values
        /// back into the layer.
        /// </summary>
        public DataLayerItem Layer
        {
            set
            {
                DataLayerItem layer = value;
                m_Layer = layer;
                
                // The palette and the bin swatches both paint from binColors, so the two are set
                // from the layer's colours together.
                binColors = layer.Colors;
                binPalette1.Colors = binColors;

                // Raised before the caption is written, so ctlLayerName_TextChanged stores the
                // caption without marking the document dirty.
                m_Initializing = true;
                ctlLayerName.Text = m_Layer.Caption;

                // A layer read from disk has one fixed source: its file name, shown selected and
                // disabled.
                if ((layer.Type == DataLayerType.DiskCategoricalData) || (layer.Type == DataLayerType.DiskNumericalCategorical)) {
                    cmbSource.Items.Add(Path.GetFileNameWithoutExtension(m_Layer.SourcePath));
                    cmbSource.Enabled = false;
                    cmbSource.SelectedIndex = 0;
                } else {
                    // Other layers take their source from another layer: every layer in m_Layers
                    // is listed and the current XAxis is selected. If XAxis is not in the list,
                    // IndexOf gives -1, which leaves nothing selected.
                    this.btnContinuous.Visible = false;
                    foreach (DataLayerItem dli in this.m_Layers) {
                        cmbSource.Items.Add(dli.Caption);
                    }
                    if (m_Layer.XAxis != null) {
                        cmbSource.SelectedIndex = m_Layers.IndexOf(m_Layer.XAxis);
                    }
                }
                // The Info button is only hidden here, never shown again, so a layer without info
                // keeps it hidden.
                if (!m_Layer.HasInfo) {
                    this.btnInfo.Visible = false;
                }

                binColorControls = new List<PictureBox>();
                binDescriptionControls = new List<TextBox>();

                // Item 0 is "Classified" and item 1 is "Numerical". For these four types
                // cmbType_SelectedIndexChanged finds the type already matching and returns without
                // switching.
                if ((m_Layer.Type == DataLayerType.DiskCategoricalData) || (m_Layer.Type == DataLayerType.ReclassLayer)) {
                    cmbType.SelectedIndex = 0;
                }
                else {
                    cmbType.SelectedIndex = 1;
                }

                UpdateNumericalRange();
                
                // Bin rows are 1-based and 28 pixels apart. Bin 1 sits at y = 22, bin 2 at 50, and
                // bin 3 at 78.
                for (int i=0; i<m_Layer.BinCount; i++) {
                    CreateBinEditRow(22 + (i*28), i+1, m_Layer.BinNames);
                }

                // The combo lists "2" to "10", so the index is the count minus 2: five bins select
                // index 3. BinCount must be in that range.
                ctlBinCount.SelectedIndex = m_Layer.BinCount - 2;

                ColourManager.InitialiseComboBox(ctlColors, m_Layer);

                List<string> weightSources = m_Layer.DefaultCategoryWeightSources;
                foreach (string wt in weightSources) {
                    cmbWeightDefault.Items.Add(wt);
                }
                // If the selected weight source is not among the listed sources, IndexOf gives -1
                // and no item is selected.
                cmbWeightDefault.SelectedIndex = weightSources.IndexOf(m_Layer.SelectedCategoryWeightRAT);
                // Builds the category rows and places the groups for the layer's type before
                // m_Initializing is lowered.
                this.UpdateLayout();

                m_Initializing = false;
            }
        }

        /// <summary>
        /// Only numerical layers show a range. For other types the labels keep whatever text they
        /// had.
        /// </summary>
        private void UpdateNumericalRange()
        {
            // Update the max and min category displays.
            if ((m_Layer.Type == DataLayerType.DiskNumericalCategorical) || (m_Layer.Type == DataLayerType.ReclassNumericalLayer)) {
                float minValue, maxValue;
                m_Layer.GetNumericalCategoricalRange(out minValue, out maxValue);
                this.ctlMinimum.Text = minValue.ToString();
                this.ctlMaximum.Text = maxValue.ToString();
            }
        }

        private List<PictureBox> binColorControls;
        private List<TextBox> binDescriptionControls;
        private List<Color> binColors;
        private DataLayerItem m_Layer;

        /// <summary>
        /// Adds one bin row, a colour swatch and a name box, to binGroupBox and appends both to the
        /// bin lists. A control's list position is therefore idx - 1. A missing name shows grey
        /// placeholder text "class N"; the grey colour is what the focus handlers test to recognise
        /// a placeholder.
        /// </summary>
        private void CreateBinEditRow(int y, int idx, Dictionary<int, string> binNames)
        {
            PictureBox p = null;
            p = new PictureBox();
            // The swatch starts 2 pixels above the text box so the two line up.
            p.Location = new Point(8, y-2);
            p.Size = new Size(24, 24);
            p.BorderStyle = BorderStyle.FixedSingle;
            p.Paint += new PaintEventHandler(colorBox_Paint);
            p.Click += new EventHandler(colorBox_Click);
            binGroupBox.Controls.Add(p);

            TextBox t = new TextBox();
            t.Location = new Point(40, y);
            // With the designer width of 320 the name box is 270 pixels wide.
            t.Size = new Size(this.binGroupBox.Width - 50, 20);

            string binName;
            if (binNames.TryGetValue(idx, out binName)) {
                t.Text = binName;
                t.ForeColor = Color.Black;
            } else {
                t.Text = "class " + idx.ToString();
                t.ForeColor = Color.Gray;
            }
            // Handlers are attached after the initial text is set, so that text does not reach
            // descriptionTextBox_TextChanged or BinNames.
            t.GotFocus += new System.EventHandler(descriptionTextBox_GotFocus);
            t.LostFocus += new System.EventHandler(descriptionTextBox_LostFocus);
            t.TextChanged += new System.EventHandler(descriptionTextBox_TextChanged);
            binGroupBox.Controls.Add(t);

            binDescriptionControls.Add(t);
            binColorControls.Add(p);
        }

        /// <summary>
        /// Appends one category row at height y for category id idx. The name comes from the
        /// layer's names, then from the default labels, then from a grey "category N" placeholder.
        /// Classified layers get a swatch and a wide name box. Numerical layers get a narrower name
        /// box and a weight box at x = 220. The row's bin comes from the layer's CategoricalMap, or
        /// is 1 if the id is not mapped.
        /// </summary>
        private void CreateCategoryRow(int y, int idx, Dictionary<int, string> names, Dictionary<int, string> defaultNames)
        {
            // Taken before categoryMap.Add, so it equals the position this row will have in every
            // parallel list and is the key used in m_CategoryColors.
            int newIdx = categoryMap.Count;

            PictureBox p = null;
            if ((m_Layer.Type == DataLayerType.DiskCategoricalData) || (m_Layer.Type == DataLayerType.ReclassLayer)) {

                p = new PictureBox();
                p.Location = new Point(8, y);
                p.Size = new Size(22, 22);
                p.BorderStyle = BorderStyle.FixedSingle;
                p.Click += new EventHandler(categoryBin_Click);
                p.Paint += new PaintEventHandler(categoryBin_Paint);
                ctlCategoryPanel.Controls.Add(p);
            }

            string name = null;
            if (names.ContainsKey(idx)) {
                name = names[idx];
            } else if ((defaultNames != null) && (defaultNames.ContainsKey(idx))) {
                name = defaultNames[idx];
            }
            TextBox t = new TextBox();

            TextBox actualWeight = null;
            if (m_Layer.Type == DataLayerType.DiskCategoricalData || m_Layer.Type == DataLayerType.ReclassLayer) {
                t.Location = new Point(40, y);
                t.Size = new Size(240, 20);
            } else {
                t.Location = new Point(8, y);
                t.Size = new Size(210, 20);
            }
            if (name != null) {
                t.Text = name;
            } else {
                t.Text = "category " + idx.ToString();
                t.ForeColor = Color.Gray;
            }

            // As with bin rows, these handlers come after the initial text, so creating a row
            // writes no name into the layer.
            t.GotFocus += new EventHandler(categoryDescription_GotFocus);
            t.LostFocus += new EventHandler(categoryDescription_LostFocus);
            t.TextChanged += new EventHandler(categoryDescription_TextChanged);

            ctlCategoryPanel.Controls.Add(t);

            if (m_Layer.Type != DataLayerType.DiskCategoricalData && m_Layer.Type != DataLayerType.ReclassLayer) {
                actualWeight = new TextBox();
                actualWeight.Location = new Point(220, y);
                actualWeight.Size = new Size(60, 20);
                float weight;
                // The weight box stays empty when the layer has no weight for this id.
                if (m_Layer.TryGetCategoryWeight(idx, out weight)) {
                    actualWeight.Text = weight.ToString();
                }

                actualWeight.TextChanged += new System.EventHandler(this.categoryWeight_TextChanged);
                ctlCategoryPanel.Controls.Add(actualWeight);
            }

            categoryMap.Add(idx);

            if (m_Layer.CategoricalMap != null && m_Layer.CategoricalMap.ContainsKey(idx)) {
                byte bin = m_Layer.CategoricalMap[idx];
                m_CategoryColors.Add(newIdx, bin);
            } else {
                m_CategoryColors.Add(newIdx, 1);
            }

            // Always appends to all three lists, even with null entries, so one index addresses
            // the same row everywhere.
            categoryColorControls.Add(p);
            categoryDescriptionControls.Add(t);
            categoryWeightControls.Add(actualWeight);
        }

        /// <summary>
        /// idx is 0-based into binColors and binColorControls. It returns true only when the dialog
        /// is confirmed. The Invalidate calls only queue repaints, which run after the new colour
        /// is stored. The new colours are then written back to the layer, the layer is updated and
        /// listeners are notified.
        /// </summary>
        private bool EditBinColor(int idx)
        {
            using ColorDialog d = new ColorDialog();
            d.Color = binColors[idx];
            ColourManager.InitColorPicker(d);

            if (DialogResult.OK == d.ShowDialog()) {
                ColourManager.CommitColorPicker(d);
                binColorControls[idx].Invalidate();
                this.binPalette1.Invalidate();
                foreach (PictureBox p in this.categoryColorControls) {
                    p.Invalidate();
                }
                binColors[idx] = d.Color;
                m_Layer.Colors = binColors;
                m_Layer.UpdateLayer();
                this.FireChanged();
                return true;
            }
            return false;
        }

        private void colorBox_Paint(object sender, PaintEventArgs e)
        {
            PictureBox p = sender as PictureBox;
            int idx = this.binColorControls.IndexOf(p);

            // A swatch with no colour entry is left unpainted rather than indexed out of range.
            if ((idx >= 0) && (idx < this.binColors.Count)) {
                using (SolidBrush brush = new SolidBrush(this.binColors[idx])) {
                    e.Graphics.FillRectangle(brush, 0, 0, p.Width, p.Height);
                }
            }
        }

        private void paletteColorDoubleClicked(object sender, MouseEventArgs e)
        {
            // The palette's SelectedBin is 1-based, while EditBinColor takes a 0-based index.
            EditBinColor(binPalette1.SelectedBin - 1);
        }
        private void colorBox_Click(object sender, EventArgs e)
        {
            PictureBox p = sender as PictureBox;
            int idx = this.binColorControls.IndexOf(p);

            EditBinColor(idx);
        }

        /// <summary>
        /// A grey box holds a placeholder, so it is cleared for typing. Clearing it fires
        /// descriptionTextBox_TextChanged, which briefly stores an empty name until focus leaves.
        /// </summary>
        private void descriptionTextBox_GotFocus(object sender, EventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t.ForeColor == Color.Gray) {
                t.ForeColor = Color.Black;
                t.Text = "";
            }
        }

        private void descriptionTextBox_LostFocus(object sender, EventArgs e)
        {
           TextBox t = sender as TextBox;
            int idx = this.binDescriptionControls.IndexOf(t);
            // Restoring the placeholder fires descriptionTextBox_TextChanged again. Because the
            // text then matches "class N", that handler removes the stored name. For example, an
            // emptied bin 2 ends with no key 2 in BinNames.
            if (t.Text.Length == 0) {
                t.ForeColor = Color.Gray;
                t.Text = "class " + (idx+1).ToString();
            }
        }

        /// <summary>
        /// Looks up the row's bin, which is 1-based, in binColors. Bin 3 paints binColors[2]. A bin
        /// beyond the current colour count, for example after the bin count drops from 5 to 3,
        /// leaves the swatch unpainted.
        /// </summary>
        private void categoryBin_Paint(object sender, PaintEventArgs e)
        {
            PictureBox p = sender as PictureBox;
            int idx = this.categoryColorControls.IndexOf(p);

            if (this.m_CategoryColors.ContainsKey(idx)) {
                int colorIdx = this.m_CategoryColors[idx];
                if ((colorIdx >= 1) && (colorIdx <= this.binColors.Count)) {
                    using (SolidBrush brush = new SolidBrush(this.binColors[colorIdx - 1])) {
                        e.Graphics.FillRectangle(brush, 0, 0, p.Width, p.Height);
                    }
                }
            }
        }

        /// <summary>
        /// The same placeholder handling as for bin names, applied to category name boxes.
        /// </summary>
        private void categoryDescription_GotFocus(object sender, EventArgs e)
        {
            TextBox t = sender as TextBox;
            if (t.ForeColor == Color.Gray) {
                t.ForeColor = Color.Black;
                t.Text = "";
            }
        }

        private void categoryDescription_LostFocus(object sender, EventArgs e)
        {
           TextBox t = sender as TextBox;
            int idx = this.categoryDescriptionControls.IndexOf(t);
            // The placeholder uses the category id, not the row position. A row for id 17 shows
            // "category 17".
            int categoryIdx = this.categoryMap[idx];
            if (t.Text.Length == 0) {
                t.ForeColor = Color.Gray;
                t.Text = "category " + categoryIdx.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the layer's whole CategoricalMap from every row and replaces it in one
        /// assignment. With rows {0: 2, 1: 1} and categoryMap [7, 9] the result is {7: 2, 9: 1}.
        /// Bin numbers are cast to byte. If two rows held the same id, the later one would win.
        /// </summary>
        private void recategorize()
        {
            Dictionary<int, byte> newMap = new Dictionary<int, byte>();
            foreach (int row in m_CategoryColors.Keys) {

                int category = categoryMap[row];

                newMap[category] = (byte)m_CategoryColors[row];
            }
            m_Layer.CategoricalMap = newMap;

            FireChanged();
        }

        /// <summary>
        /// Assigns the palette's currently selected bin to the clicked category, repaints that
        /// swatch, and pushes the rebuilt map to the layer.
        /// </summary>
        private void categoryBin_Click(object sender, EventArgs e)
        {
            PictureBox p = sender as PictureBox;
            int idx = this.categoryColorControls.IndexOf(p);

            int colorIdx = this.binPalette1.SelectedBin;
            if (this.m_CategoryColors.ContainsKey(idx)) {
                this.m_CategoryColors[idx] = colorIdx;
            } else {
                m_CategoryColors.Add(idx, colorIdx);
            }
            p.Invalidate();

            this.recategorize();
        }

        #endregion

        #region Bin Count


        /// <summary>
        /// Removes the last bin row. Disposing a control also removes it from its parent's
        /// Controls, so only the lists need trimming here.
        /// </summary>
        private void RemoveBinEditRow()
        {
            int idx = binColorControls.Count - 1;
            PictureBox p = binColorControls[idx];
            TextBox t = binDescriptionControls[idx];
            p.Dispose();
            t.Dispose();
            binColorControls.RemoveAt(idx);
            binDescriptionControls.RemoveAt(idx);
        }

        /// <summary>
        /// Brings the bin rows and the control's size into line with the layer's BinCount. For a
        /// classified layer with 4 bins, the bin group becomes 4*28+50 = 162 high and the control
        /// 390+112 = 502 high. Numerical layers get a fixed height of 600. Setting Height raises
        /// Resize, which runs HandleResize.
        /// </summary>
        private void UpdateBinCount()
        {
            int desiredBinCount = m_Layer.BinCount;

            // Update the bin count selector without reacting to it.
            m_Initializing = true;
            this.ctlBinCount.SelectedIndex = desiredBinCount - 2;
            m_Initializing = false;

            if ((m_Layer.Type == DataLayerType.DiskCategoricalData) || (m_Layer.Type == DataLayerType.ReclassLayer)) {
                this.binGroupBox.Height = desiredBinCount * 28 + 50;
                this.ctlCategoriesGroup.Top = this.binGroupBox.Top + this.binGroupBox.Height + 10;
                this.Height = 390 + desiredBinCount * 28;
            } else {
                this.Height = 600;
            }
            // Reread after the count change so the swatches and palette paint with the layer's
            // current colour list.
            binColors = m_Layer.Colors;
            // We must recompute color button positions and colors.
            foreach (PictureBox p in this.binColorControls) {
                p.Invalidate();
            }

            // New rows continue the 28-pixel spacing. Growing from 3 rows adds bin 4 at y = 22 +
            // 84 = 106.
            while (binColorControls.Count < desiredBinCount) {
                int idx = binColorControls.Count;
                CreateBinEditRow(22 + (idx * 28), idx + 1, m_Layer.BinNames);
            }

            while (binColorControls.Count > desiredBinCount) {
                RemoveBinEditRow();
            }


            binPalette1.Colors = binColors;
            ctlCategoryPanel.Refresh();
        }


        #endregion

        #region getters, setters & events


        /// <summary>
        /// True while code is setting controls itself. Several change handlers check it and skip
        /// writing back to the layer.
        /// </summary>
        bool m_Initializing = false;

        /// <summary>
        /// Items are strings, so the count is parsed from the selected item. The layer only changes
        /// when the count actually differs, and the rows are rebuilt before the layer updates.
        /// </summary>
        private void ctlBinCount_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_Initializing) {
                return;
            }
            if (ctlBinCount.SelectedIndex >= 0) {
                int newBinCount = int.Parse(ctlBinCount.SelectedItem as string);
                if (newBinCount != m_Layer.BinCount) {
                    m_Layer.BinCount = newBinCount;
                    this.UpdateBinCount();
                    m_Layer.UpdateLayer();
                }
            }
        }

        /// <summary>
        /// Hook this event to update access to the data layer.
        /// </summary>
        public LayerChangedEvent Changed;

        /// <summary>
        /// Listeners receive the edited layer. Nothing happens if no handler is attached.
        /// </summary>
        private void FireChanged()
        {
            if (this.Changed != null) {
                this.Changed(this.m_Layer);
            }
        }

        /// <summary>
        /// Bin names are keyed by 1-based bin number. Text equal to the placeholder "class N"
        /// removes the name; any other text, including an empty string, is stored. Typing "class 2"
        /// into bin 2 therefore also clears its stored name.
        /// </summary>
        private void descriptionTextBox_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            int idx = binDescriptionControls.IndexOf(tb) + 1;
            string val = tb.Text;

            string defaultText = "class " + idx.ToString();
            if (val == defaultText) {
                if (m_Layer.BinNames.ContainsKey(idx)) { 
                   m_Layer.BinNames.Remove(idx);
                }
            } else {
                m_Layer.BinNames[idx] = val;
            }
        }


        /// <summary>
        /// The same rule for categories, keyed by category id through categoryMap, with "category
        /// N" as the text that removes a name.
        /// </summary>
        private void categoryDescription_TextChanged(object sender, EventArgs e)
        {
            TextBox t = sender as TextBox;
            int idx = this.categoryDescriptionControls.IndexOf(t);
            int categoryIdx = this.categoryMap[idx];
            string val = t.Text;

            string defaultText = "category " + categoryIdx.ToString();
            if (val == defaultText) {
                if (m_Layer.CategoryNames.ContainsKey(categoryIdx)) { 
                    m_Layer.CategoryNames.Remove(categoryIdx);
                }
            } else {
                m_Layer.CategoryNames[categoryIdx] = val;
            }
        }

        /// <summary>
        /// A failed parse leaves newWeight at 0, so empty or non-numeric text stores a weight of 0
        /// as an override for this id. The displayed range is then refreshed and the layer updated.
        /// </summary>
        private void categoryWeight_TextChanged(object sender, EventArgs e)
        {
            if (m_Initializing) {
                return;
            }
            TextBox t = sender as TextBox;
            int idx = this.categoryWeightControls.IndexOf(t);
            int categoryIdx = this.categoryMap[idx];

            float newWeight;
            float.TryParse(t.Text, out newWeight);

            m_Layer.OverridenCategoryWeights[categoryIdx] = newWeight;
            UpdateNumericalRange();
            m_Layer.UpdateLayer();
        }



        /// <summary>
        /// After the layer converts itself, TypeChanged tells the host, which receives the same
        /// layer object.
        /// </summary>
        private void btnContinuous_Click(object sender, System.EventArgs e)
        {
            m_Layer.SwitchToContinuous();
            if (this.TypeChanged != null) {
                this.TypeChanged(m_Layer);
            }
        }

        /// <summary>
        /// The caption is stored on every change. Only edits made outside initialisation mark the
        /// document dirty.
        /// </summary>
        private void ctlLayerName_TextChanged(object sender, EventArgs e)
        {
            m_Layer.Caption = ctlLayerName.Text;
            if (!m_Initializing) {
                MainWnd.MarkDirty();
            }
        }

        /// <summary>
        /// ColourManager applies the chosen scheme to the layer. The swatches, palette and category
        /// panel are then repainted from the layer's new colours. Refresh repaints the panel's
        /// child swatches too.
        /// </summary>
        private void ctlColors_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_Initializing) {
                return;
            }
            ColourManager.ChangedComboBox(ctlColors, m_Layer);
            binColors = m_Layer.Colors;
            binPalette1.Colors = binColors;

            foreach (PictureBox p in binColorControls) {
                p.Invalidate();
            }
            ctlCategoryPanel.Refresh();
        }

        /// <summary>
        /// The defaults are saved only after the user confirms with Yes.
        /// </summary>
        private void btnSaveCategorical_Click(object sender, EventArgs e)
        {
            if (DialogResult.Yes == MessageBox.Show(this, "Are you sure you want to save these settings as the default for this layer?",
                                                    Application.ProductName,
                                                    MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Question)) {
                this.m_Layer.SaveDefault();
            }
        }

        /// <summary>
        /// Shown by both Info buttons, since btnSecondaryInfo uses this same handler.
        /// </summary>
        private void btnInfo_Click(object sender, EventArgs e)
        {
            CopyMessageBox.Show(this, m_Layer.SourcePath, m_Layer.Info);
        }

        // When we are looking at a reclassified raster.
        List<DataLayerItem> m_Layers = new List<DataLayerItem>();

        /// <summary>
        /// Lays out the groups for the layer's type, then disposes every category row control,
        /// clears all parallel lists and the bin map, and rebuilds the rows from the layer. Null
        /// entries in the swatch and weight lists are skipped when disposing.
        /// </summary>
        private void UpdateLayout()
        {
            if ((m_Layer.Type == DataLayerType.DiskNumericalCategorical) || (m_Layer.Type == DataLayerType.ReclassNumericalLayer)) {
                binGroupBox.Visible = false;
                ctlBinCount.Visible = false;
                ctlColors.Visible = false;

                // The numerical layout takes over the space of the hidden bin group. With the
                // panel at 40 inside a 400-high group, the panel is 352 high before HandleResize
                // adjusts it.
                this.ctlCategoriesGroup.Top = binGroupBox.Top;
                this.ctlCategoriesGroup.Height = 400;
                ctlCategoryPanel.Top = 40;
                ctlCategoryPanel.Height = ctlCategoriesGroup.Height - ctlCategoryPanel.Top - 8;

                btnSecondaryInfo.Visible = m_Layer.HasInfo;

                // With the group at 88 and 400 high, the button lands at 498. HandleResize moves
                // it again once the height is final.
                btnSecondaryInfo.Top = ctlCategoriesGroup.Top + ctlCategoriesGroup.Height + 10;

                this.ctlMaximum.Visible = true;
                this.ctlMinimum.Visible = true;
                binPalette1.Visible = false;

                // A weight source choice is only offered when there is more than one source.
                this.cmbWeightDefault.Visible = this.m_Layer.DefaultCategoryWeightSources.Count > 1;
            } else {
                this.ctlMaximum.Visible = false;
                this.ctlMinimum.Visible = false;

                binGroupBox.Visible = true;
                ctlBinCount.Visible = true;
                // With 5 bins the bin group is 190 high, putting the category group at 88 + 190 +
                // 10 = 288. The panel starts 8 pixels below the palette, at 16 + 32 + 8 = 56.
                binGroupBox.Height = 28 * m_Layer.BinCount + 50;
                ctlColors.Visible = true;
              
                this.ctlCategoriesGroup.Top = binGroupBox.Top + binGroupBox.Height + 10;
                this.ctlCategoriesGroup.Height = 240;
                this.ctlCategoryPanel.Top = binPalette1.Bottom + 8;
                this.ctlCategoryPanel.Height = ctlCategoriesGroup.Height - ctlCategoryPanel.Top - 16;
                binPalette1.Visible = true;
                btnSecondaryInfo.Visible = false;
                this.cmbWeightDefault.Visible = false;
            }

            // Clear existing category stuff.
            for (int i = 0; i < this.categoryDescriptionControls.Count; i++) {
                (categoryDescriptionControls[i]).Dispose();
            }
            for (int i = 0; i < this.categoryWeightControls.Count; i++) {
                TextBox t = (categoryWeightControls[i]);
                if (t != null) {
                    t.Dispose();
                }
            }
            for (int i = 0; i < this.categoryColorControls.Count; i++) {
                PictureBox p = (categoryColorControls[i]);
                if (p != null) {
                    p.Dispose();
                }
            }
            categoryDescriptionControls.Clear();
            categoryColorControls.Clear();
            categoryWeightControls.Clear();
            this.m_CategoryColors.Clear();
            this.categoryMap.Clear();

            // Recreate the category stuff.
            int[] cats = m_Layer.GetCategorySet();
            Dictionary<int, string> defaultCats = m_Layer.LoadDefaultCategoricalLabels();

            // In this sorted branch rows come from the default label keys, not from
            // GetCategorySet. Only ids that have a default label get a row, ordered by label with
            // StringNumericComparer.
            if (("true" == this.m_Layer.GetTipValue("CategorySort")) && (defaultCats != null)) {
                // The category ids are sorted by their labels, so categories that share a label
                // each keep their own row.
                List<int> ids = defaultCats.Keys.OrderBy(id => defaultCats[id], new StringNumericComparer()).ToList();

                // Rows sit at y = 2, 26, 50, and so on.
                int y = 2;
                for (int i = 0; i < ids.Count; i++) {
                    int idx = ids[i];
                    CreateCategoryRow(y, idx, m_Layer.CategoryNames, defaultCats);
                    y += kCategoryRowHeight;
                }
            } else {
                // Without sorting, rows follow the order GetCategorySet returns.
                int y = 2;
                for (int i = 0; i < cats.Length; i++) {
                    int idx = cats[i];
                    CreateCategoryRow(y, idx, m_Layer.CategoryNames, defaultCats);
                    y += kCategoryRowHeight;    
                }
            }
            // Fits the group and panel height to the rows just created.
            HandleResize();
        }

        /// <summary>
        /// Height for the categories group: the space left below it, minus 10, but at least 60, and
        /// 30 less again when the secondary Info button shows. It is then capped at what the rows
        /// need, the larger of panel top + 40 and 16 + rows*24 + panel top. With the panel at 56, 3
        /// rows need 144. A control 502 high with the group at 288 offers 204, so the group gets
        /// 144 and the panel 78.
        /// </summary>
        void HandleResize()
        {
            int desiredHeight = Math.Max(this.Height - ctlCategoriesGroup.Top - 10, 60);
            if (btnSecondaryInfo.Visible) {
                desiredHeight -= 30;
            }

            int minHeight = Math.Max(ctlCategoryPanel.Top + 40, 16 + categoryDescriptionControls.Count * kCategoryRowHeight + ctlCategoryPanel.Top);
            if (desiredHeight > minHeight) {
                desiredHeight = minHeight;
            }

            ctlCategoriesGroup.Height = desiredHeight;
            ctlCategoryPanel.Height = desiredHeight - ctlCategoryPanel.Top - 10;

            if (btnSecondaryInfo.Visible) {
                btnSecondaryInfo.Top = ctlCategoriesGroup.Top + ctlCategoriesGroup.Height + 10;
            }
        }

        /// <summary>
        /// The Layer setter and cmbSource_SelectedIndexChanged both index into this list by combo
        /// position, so the list order must match the source combo. Replacing the list does not
        /// refill the combo.
        /// </summary>
        public List<DataLayerItem> Layers
        {
            get { return m_Layers; }
            set
            {
                m_Layers = value;
            }
        }
        /// <summary>
        /// Index 1 switches to numerical and index 0 to classified. It returns early when the layer
        /// already has that kind, which also makes the Layer setter's own selection harmless.
        /// UpdateLayout rebuilds the rows for the new kind first, then UpdateBinCount resizes the
        /// control.
        /// </summary>
        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selIdx = cmbType.SelectedIndex;
            if (selIdx == 1) {
                if ((m_Layer.Type == DataLayerType.DiskNumericalCategorical) || (m_Layer.Type == DataLayerType.ReclassNumericalLayer)) {
                    return;
                }
                m_Layer.SwitchNumericalCategorical();

            } else if (selIdx == 0) {
                if ((m_Layer.Type == DataLayerType.DiskCategoricalData) || (m_Layer.Type == DataLayerType.ReclassLayer)) {
                    return;
                }
                m_Layer.SwitchClassifiedCategorical();
            }

            UpdateLayout();
            UpdateBinCount();
        }

        /// <summary>
        /// Pre-fills the dialog with the current custom minimum, if any. OK with a value sets it,
        /// and OK with no value drops the custom minimum; Cancel changes nothing. The label is
        /// refreshed before listeners and the layer are updated.
        /// </summary>
        private void ctlMinimum_Click(object sender, EventArgs e)
        {
            dlgGetBound dlg = new dlgGetBound();
            dlg.Text = "Set New Minimum";
            if (m_Layer.HasCustomMinimum) {
                dlg.Value = m_Layer.CustomMinimum;
            }
            if (DialogResult.OK == dlg.ShowDialog(this)) {
                if (dlg.HasValue) {
                    m_Layer.CustomMinimum = dlg.Value;
                } else {
                    m_Layer.HasCustomMinimum = false;
                }
                this.UpdateNumericalRange();
                this.FireChanged();
                this.m_Layer.UpdateLayer();
            }
            dlg.Dispose();
        }

        /// <summary>
        /// Mirrors the minimum handler for the custom maximum.
        /// </summary>
        private void ctlMaximum_Click(object sender, EventArgs e)
        {
            dlgGetBound dlg = new dlgGetBound();
            dlg.Text = "Set New Maximum";
            if (m_Layer.HasCustomMaximum) {
                dlg.Value = m_Layer.CustomMaximum;
            }
            if (DialogResult.OK == dlg.ShowDialog(this)) {
                if (dlg.HasValue) {
                    m_Layer.CustomMaximum = dlg.Value;
                } else {
                    m_Layer.HasCustomMaximum = false;
                }
                this.UpdateNumericalRange();
                this.FireChanged();
                this.m_Layer.UpdateLayer();
            }
            dlg.Dispose();
        }

        #endregion


        /// <summary>
        /// Picking a weight source first discards all per-category overrides, then records the
        /// source name, or null when nothing is selected. Every weight box is rewritten with
        /// m_Initializing raised so categoryWeight_TextChanged does not turn the new values back
        /// into overrides.
        /// </summary>
        private void cmbWeightDefault_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_Initializing) {
                return;
            }
            int selIdx = this.cmbWeightDefault.SelectedIndex;

            m_Layer.OverridenCategoryWeights.Clear();

            if (selIdx >= 0) {
                m_Layer.SelectedCategoryWeightRAT = (string)this.cmbWeightDefault.SelectedItem;
            } else {
                m_Layer.SelectedCategoryWeightRAT = null;
            }

            m_Initializing = true;
            for (int i = 0; i < categoryMap.Count; i++) {
                int catID = categoryMap[i]; 
                float weight;
                if (m_Layer.TryGetCategoryWeight(catID, out weight)) {
                    categoryWeightControls[i].Text = weight.ToString();
                } else {
                    categoryWeightControls[i].Text = "";
                }
            }
            m_Initializing = false;

            UpdateNumericalRange();
            this.FireChanged();
            MainWnd.MarkDirty();
        }

        /// <summary>
        /// Hook this event to update access to the data layer.  This is used when the layer type
        /// changed from classification to continuous.
        /// </summary>
        public LayerTypeChangedEvent TypeChanged;


        /// <summary>
        /// Only layers derived from another layer can change source; disk layers keep their fixed
        /// file. The chosen layer becomes XAxis and the category rows are rebuilt from the layer.
        /// </summary>
        private void cmbSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            if ((m_Layer.Type != DataLayerType.ReclassLayer) && (m_Layer.Type != DataLayerType.ReclassNumericalLayer)) {
                return;
            }
            if (m_Initializing) {
                return;
            }

            int selIdx = this.cmbSource.SelectedIndex;
            DataLayerItem other = this.m_Layers[selIdx];

            m_Layer.XAxis = other;

            this.UpdateLayout();

            MainWnd.MarkDirty();

        }

        /// <summary>
        /// Resizing the control refits the categories group to the new height.
        /// </summary>
        private void CategoricalEditor_Resize(object sender, EventArgs e)
        {
            this.HandleResize();
        }
    }
}
