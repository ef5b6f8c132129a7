/*
 * Binds a composite DataLayerItem's name, weighting method, class bins, colours, bounds and fill
 * flags to controls, and writes each user edit straight back onto the layer. The constructor
 * builds per-bin rows and per-input weighting rows while m_Initializing is set, and handlers check
 * that flag so filling controls is not taken as an edit. Manual weights reach the layer through a
 * one-second timer, while AHP pickers and raw checks apply at once. Edits are announced through
 * Changed, and the layer's own Changed event comes back through LayerChanged to refresh the split
 * boxes and bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PRITAVIO.Model;
using PRITAVIO.Properties;
using PRITAVIO.Evaluate;

namespace PRITAVIO.Properties
{
	public class CompositeEditor : System.Windows.Forms.UserControl
	{
		private ComboBox ctlBinCount;
		private Panel ctlWeightingPanel;
		private ThemeGroupBox groupBox1;
		private ThemeGroupBox binGroupBox;
		private PRITAVIO.Properties.BinContinuous binContinuous1;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// These four lists run in parallel with one entry per bin row in bin order, so index i in
		/// each belongs to bin i + 1.
		/// </summary>
		private ArrayList binColorControls;
		private ArrayList binDescriptionControls;
		private ArrayList binSplitControls;
		private ArrayList binFromLabels;
		/// <summary>
		/// Taken from m_Layer.Colors and read again whenever the bin count or palette changes; it
		/// is indexed by colour index, not row index.
		/// </summary>
		private List<Color> binColors;
		private Project m_Project;
		private DataLayerItem m_Layer;
		private List<DataLayerItem> m_Layers;
		/// <summary>
		/// These lists run in parallel with index i matching m_Layers[i]. Manual mode fills the
		/// edit fields, raw checks and labels, and AHP mode fills only the pickers.
		/// </summary>
		private ArrayList m_LayerEditFields = new ArrayList();
		private ArrayList m_LayerRawChecks = new ArrayList();
		private ArrayList m_AHPPickers = new ArrayList();
		private ArrayList m_LayerLabels = new ArrayList();
		/// <summary>
		/// Set while the code itself writes a split box, so fromTextBox_TextChanged does not feed
		/// the value back into binContinuous1.
		/// </summary>
		private bool bInSplitChange = false;
		private bool m_InTextChanged = false;
		public LayerChangedEvent Changed = null;
		/// <summary>
		/// Kept so that Dispose can remove the same delegate from the layer.
		/// </summary>
		private DataLayerChanged m_ChangedEvent;
		private System.Windows.Forms.TextBox ctlLayerName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioManualWeighting;
		private System.Windows.Forms.RadioButton radioAHPWeighting;
		private System.Windows.Forms.Button btnAHPEdit;
		private System.Windows.Forms.RadioButton radioFunctionWeighting;
        private System.Windows.Forms.ComboBox ctlColors;
        private bool m_Initializing = false;
        /// <summary>
        /// Created on the first weight edit; reweightBox holds the weight box whose edit is still
        /// waiting for the tick.
        /// </summary>
        private Timer reweightTimer;
        private TextBox reweightBox;
        private Label lblWeighting;
        private Label lblUseRaw;
        private Label lblLayer;
        private Controls.Distribution ctlDistribution;
        private TextBox lblFunction;
        private Label ctlMaximum;
        private Label ctlMinimum;
        private Label lblManualFunction;
        private ComboBox ctlManualFunction;
        private CheckBox ctlBinReverse;
        private CheckBox chkFillNoData;
        private CheckBox chkFill9999;
        private LinkLabel lnk_HelpFill;

		public CompositeEditor(Project project, List<DataLayerItem> layers, DataLayerItem item)
		{
			InitializeComponent();
			I18n.Localise(this);

			m_Initializing = true;
			m_Project = project;
			m_Layer = item;
			m_Layers = layers;
			m_ChangedEvent = new DataLayerChanged(LayerChanged);
			m_Layer.Changed += m_ChangedEvent;

			ctlBinReverse.Checked = m_Layer.Reverse;

			// Checking a radio here runs its CheckedChanged handler, which ignores m_Initializing;
			// the AHP and Function handlers find the method already set and so leave the layer's
			// weighting alone.
			if (m_Layer.CompositeMethod == CompositeMethod.AHP)
			{
				radioAHPWeighting.Checked = true;
			}
			else if (m_Layer.CompositeMethod == CompositeMethod.Function)
			{
				radioFunctionWeighting.Checked = true;
			}
			else
			{
				radioManualWeighting.Checked = true;
			}

			ctlLayerName.Text = item.Caption;
            
            chkFill9999.Checked = item.Fill9999;
            chkFillNoData.Checked = item.FillNoData;

			binContinuous1.LayerItem = item;
			binColors = item.Colors;

			// The combo's item order (Add, Multiply, Minimum, Maximum) must match the
			// CompositeFunction values, because the index is cast directly both here and in
			// ctlManualFunction_SelectedIndexChanged.
			ctlManualFunction.SelectedIndex = (int)m_Layer.ManualCompositeFunction;
            ctlDistribution.Layer = item;

			binColorControls = new ArrayList();
			binDescriptionControls = new ArrayList();
			binSplitControls = new ArrayList();
			binFromLabels = new ArrayList();

			m_AHPPickers = new ArrayList();

			// Rows start at y = 164 and step down 28 pixels, so bin 3 sits at 164 + 56 = 220; the
			// bin-count handler places the rows it adds with the same formula.
			for (int i = 0; i < m_Layer.BinCount; i++)
			{
				CreateBinEditRow(164 + (28 * i), i + 1, m_Layer.BinNames);
			}

			// The combo lists 2 to 10, so the index is BinCount - 2 (5 bins selects index 3), and
			// BinCount must lie in that range for the index to exist.
			ctlBinCount.SelectedIndex = m_Layer.BinCount - 2;

			// The weighting rows must exist before LoadWeighting fills them by index.
			RebuildWeightingControls();
			AdjustControls();
			LoadWeighting();

			this.Height = 464 + m_Layer.BinCount * 28;

			UpdateFunctionLabel();
			PRITAVIO.Colours.ColourManager.InitialiseComboBox(ctlColors, item);
            UpdateMinMax();

            m_Initializing = false;
		}

        /// <summary>
        /// Rounds v to three significant figures. Dividing by 10^floor(log10 |v|) gives a mantissa
        /// in [1, 10), two decimals are kept, and the scale is restored; for -1234.5, e = 3 and
        /// 1.2345 becomes 1.23, so the result is -1230. Zero returns early because Log10(0) is
        /// negative infinity.
        /// </summary>
        private double TwoSignificant(double v)
        {
            double sign = 1;
            if (v == 0)
            {
                return v;
            }
            if (v < 0)
            {
                v = -v;
                sign = -1;
            }

            double e = Math.Floor(Math.Log10(v));

            v = (Math.Round(v / Math.Pow(10, e), 2) * Math.Pow(10, e));

            
            return v*sign;
        }

        /// <summary>
        /// Shows a custom bound as stored. Otherwise it shows the value that normalized 0 or 1 maps
        /// back to, rounded and prefixed with ~ to mark it as approximate.
        /// </summary>
        private void UpdateMinMax()
        {
            if (m_Layer.HasCustomMinimum)
            {
                ctlMinimum.Text = m_Layer.CustomMinimum.ToString("G4");
            }
            else
            {
                double v = TwoSignificant(m_Layer.DenormalizeValue(0.0f));
                ctlMinimum.Text = "~" + v.ToString("G4");
            }
            if (m_Layer.HasCustomMaximum)
            {
                ctlMaximum.Text = m_Layer.CustomMaximum.ToString("G4");
            }
            else
            {
                double v = TwoSignificant(m_Layer.DenormalizeValue(1.0f));
                ctlMaximum.Text = "~" + v.ToString("G4");
            }
        }

		/// <summary>
		/// Throws away every weighting row and builds one per input at 22-pixel steps from y = 5.
		/// The kind of row follows m_Layer.UseAHP at call time. The index lists are cleared
		/// together so that position i stays tied to m_Layers[i].
		/// </summary>
		private void RebuildWeightingControls()
		{
			m_LayerEditFields.Clear();
			m_LayerRawChecks.Clear();
			m_LayerLabels.Clear();
			m_AHPPickers.Clear();

			ctlWeightingPanel.Controls.Clear();

			int y = 5;

			foreach (DataLayerItem layer in m_Layers)
			{
				CreateWeightingRow(y, layer);
				y += 22;
			}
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
			// Unhooked even when disposing is false, so the layer no longer calls LayerChanged on
			// this editor.
			m_Layer.Changed -= m_ChangedEvent;
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ctlBinCount = new System.Windows.Forms.ComboBox();
			this.ctlLayerName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ctlColors = new System.Windows.Forms.ComboBox();
			this.lblFunction = new System.Windows.Forms.TextBox();
			this.groupBox1 = new PRITAVIO.Properties.ThemeGroupBox();
			this.chkFillNoData = new System.Windows.Forms.CheckBox();
			this.chkFill9999 = new System.Windows.Forms.CheckBox();
			this.ctlManualFunction = new System.Windows.Forms.ComboBox();
			this.lblManualFunction = new System.Windows.Forms.Label();
			this.lblUseRaw = new System.Windows.Forms.Label();
			this.lblWeighting = new System.Windows.Forms.Label();
			this.lblLayer = new System.Windows.Forms.Label();
			this.radioFunctionWeighting = new System.Windows.Forms.RadioButton();
			this.ctlWeightingPanel = new System.Windows.Forms.Panel();
			this.radioManualWeighting = new System.Windows.Forms.RadioButton();
			this.radioAHPWeighting = new System.Windows.Forms.RadioButton();
			this.btnAHPEdit = new System.Windows.Forms.Button();
			this.binGroupBox = new PRITAVIO.Properties.ThemeGroupBox();
			this.ctlMaximum = new System.Windows.Forms.Label();
			this.ctlMinimum = new System.Windows.Forms.Label();
			this.ctlDistribution = new PRITAVIO.Controls.Distribution();
			this.binContinuous1 = new PRITAVIO.Properties.BinContinuous();
			this.ctlBinReverse = new System.Windows.Forms.CheckBox();
			this.lnk_HelpFill = new System.Windows.Forms.LinkLabel();
			this.groupBox1.SuspendLayout();
			this.binGroupBox.SuspendLayout();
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
			this.ctlBinCount.Location = new System.Drawing.Point(72, 283);
			this.ctlBinCount.Name = "ctlBinCount";
			this.ctlBinCount.Size = new System.Drawing.Size(64, 21);
			this.ctlBinCount.TabIndex = 4;
			this.ctlBinCount.SelectedIndexChanged += new System.EventHandler(this.ctlBinCount_SelectedIndexChanged);
			// 
			// ctlLayerName
			// 
			this.ctlLayerName.Location = new System.Drawing.Point(88, 6);
			this.ctlLayerName.Name = "ctlLayerName";
			this.ctlLayerName.Size = new System.Drawing.Size(120, 20);
			this.ctlLayerName.TabIndex = 1;
			this.ctlLayerName.Text = "newLayer1";
			this.ctlLayerName.TextChanged += new System.EventHandler(this.ctlLayerName_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Layer name:";
			// 
			// ctlColors
			// 
			this.ctlColors.Cursor = System.Windows.Forms.Cursors.Default;
			this.ctlColors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ctlColors.Location = new System.Drawing.Point(152, 283);
			this.ctlColors.Name = "ctlColors";
			this.ctlColors.Size = new System.Drawing.Size(121, 21);
			this.ctlColors.TabIndex = 5;
			this.ctlColors.SelectedIndexChanged += new System.EventHandler(this.ctlColors_SelectedIndexChanged);
			// 
			// lblFunction
			// 
			this.lblFunction.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(197)))), ((int)(((byte)(223)))));
			this.lblFunction.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.lblFunction.Location = new System.Drawing.Point(8, 228);
			this.lblFunction.Multiline = true;
			this.lblFunction.Name = "lblFunction";
			this.lblFunction.ReadOnly = true;
			this.lblFunction.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.lblFunction.Size = new System.Drawing.Size(320, 48);
			this.lblFunction.TabIndex = 3;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lnk_HelpFill);
			this.groupBox1.Controls.Add(this.chkFillNoData);
			this.groupBox1.Controls.Add(this.chkFill9999);
			this.groupBox1.Controls.Add(this.ctlManualFunction);
			this.groupBox1.Controls.Add(this.lblManualFunction);
			this.groupBox1.Controls.Add(this.lblUseRaw);
			this.groupBox1.Controls.Add(this.lblWeighting);
			this.groupBox1.Controls.Add(this.lblLayer);
			this.groupBox1.Controls.Add(this.radioFunctionWeighting);
			this.groupBox1.Controls.Add(this.ctlWeightingPanel);
			this.groupBox1.Controls.Add(this.radioManualWeighting);
			this.groupBox1.Controls.Add(this.radioAHPWeighting);
			this.groupBox1.Controls.Add(this.btnAHPEdit);
			this.groupBox1.Location = new System.Drawing.Point(8, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(320, 192);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Weighting";
			// 
			// chkFillNoData
			// 
			this.chkFillNoData.AutoSize = true;
			this.chkFillNoData.Location = new System.Drawing.Point(204, 167);
			this.chkFillNoData.Name = "chkFillNoData";
			this.chkFillNoData.Size = new System.Drawing.Size(86, 17);
			this.chkFillNoData.TabIndex = 11;
			this.chkFillNoData.Text = "Fill NODATA";
			this.chkFillNoData.UseVisualStyleBackColor = true;
			this.chkFillNoData.CheckedChanged += new System.EventHandler(this.chkFillNoData_CheckedChanged);
			// 
			// chkFill9999
			// 
			this.chkFill9999.AutoSize = true;
			this.chkFill9999.Location = new System.Drawing.Point(134, 167);
			this.chkFill9999.Name = "chkFill9999";
			this.chkFill9999.Size = new System.Drawing.Size(68, 17);
			this.chkFill9999.TabIndex = 10;
			this.chkFill9999.Text = "Fill -9999";
			this.chkFill9999.UseVisualStyleBackColor = true;
			this.chkFill9999.CheckedChanged += new System.EventHandler(this.chkFill9999_CheckedChanged);
			// 
			// ctlManualFunction
			// 
			this.ctlManualFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ctlManualFunction.Items.AddRange(new object[] {
            "Add",
            "Multiply",
            "Minimum",
            "Maximum"});
			this.ctlManualFunction.Location = new System.Drawing.Point(64, 165);
			this.ctlManualFunction.Name = "ctlManualFunction";
			this.ctlManualFunction.Size = new System.Drawing.Size(64, 21);
			this.ctlManualFunction.TabIndex = 9;
			this.ctlManualFunction.SelectedIndexChanged += new System.EventHandler(this.ctlManualFunction_SelectedIndexChanged);
			// 
			// lblManualFunction
			// 
			this.lblManualFunction.Location = new System.Drawing.Point(8, 168);
			this.lblManualFunction.Name = "lblManualFunction";
			this.lblManualFunction.Size = new System.Drawing.Size(64, 16);
			this.lblManualFunction.TabIndex = 8;
			this.lblManualFunction.Text = "Function:";
			// 
			// lblUseRaw
			// 
			this.lblUseRaw.Location = new System.Drawing.Point(240, 40);
			this.lblUseRaw.Name = "lblUseRaw";
			this.lblUseRaw.Size = new System.Drawing.Size(72, 16);
			this.lblUseRaw.TabIndex = 6;
			this.lblUseRaw.Text = "Use raw";
			// 
			// lblWeighting
			// 
			this.lblWeighting.Location = new System.Drawing.Point(168, 40);
			this.lblWeighting.Name = "lblWeighting";
			this.lblWeighting.Size = new System.Drawing.Size(64, 16);
			this.lblWeighting.TabIndex = 5;
			this.lblWeighting.Text = "Weighting";
			// 
			// lblLayer
			// 
			this.lblLayer.Location = new System.Drawing.Point(16, 40);
			this.lblLayer.Name = "lblLayer";
			this.lblLayer.Size = new System.Drawing.Size(72, 16);
			this.lblLayer.TabIndex = 4;
			this.lblLayer.Text = "Input Layer";
			// 
			// radioFunctionWeighting
			// 
			this.radioFunctionWeighting.Location = new System.Drawing.Point(80, 16);
			this.radioFunctionWeighting.Name = "radioFunctionWeighting";
			this.radioFunctionWeighting.Size = new System.Drawing.Size(72, 24);
			this.radioFunctionWeighting.TabIndex = 1;
			this.radioFunctionWeighting.Text = "Function";
			this.radioFunctionWeighting.CheckedChanged += new System.EventHandler(this.radioFunctionWeighting_CheckedChanged);
			// 
			// ctlWeightingPanel
			// 
			this.ctlWeightingPanel.AutoScroll = true;
			this.ctlWeightingPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(177)))), ((int)(((byte)(197)))), ((int)(((byte)(223)))));
			this.ctlWeightingPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ctlWeightingPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ctlWeightingPanel.Location = new System.Drawing.Point(8, 56);
			this.ctlWeightingPanel.Name = "ctlWeightingPanel";
			this.ctlWeightingPanel.Size = new System.Drawing.Size(296, 104);
			this.ctlWeightingPanel.TabIndex = 7;
			// 
			// radioManualWeighting
			// 
			this.radioManualWeighting.Location = new System.Drawing.Point(8, 16);
			this.radioManualWeighting.Name = "radioManualWeighting";
			this.radioManualWeighting.Size = new System.Drawing.Size(72, 24);
			this.radioManualWeighting.TabIndex = 0;
			this.radioManualWeighting.Text = "Manual";
			this.radioManualWeighting.CheckedChanged += new System.EventHandler(this.radioManualWeighting_CheckedChanged);
			// 
			// radioAHPWeighting
			// 
			this.radioAHPWeighting.Location = new System.Drawing.Point(160, 16);
			this.radioAHPWeighting.Name = "radioAHPWeighting";
			this.radioAHPWeighting.Size = new System.Drawing.Size(56, 24);
			this.radioAHPWeighting.TabIndex = 2;
			this.radioAHPWeighting.Text = "AHP";
			this.radioAHPWeighting.CheckedChanged += new System.EventHandler(this.radioAHPWeighting_CheckedChanged);
			// 
			// btnAHPEdit
			// 
			this.btnAHPEdit.Location = new System.Drawing.Point(240, 16);
			this.btnAHPEdit.Name = "btnAHPEdit";
			this.btnAHPEdit.Size = new System.Drawing.Size(64, 23);
			this.btnAHPEdit.TabIndex = 3;
			this.btnAHPEdit.Text = "Edit...";
			this.btnAHPEdit.Click += new System.EventHandler(this.btnAHPEdit_Click);
			// 
			// binGroupBox
			// 
			this.binGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this.binGroupBox.Controls.Add(this.ctlMaximum);
			this.binGroupBox.Controls.Add(this.ctlMinimum);
			this.binGroupBox.Controls.Add(this.ctlDistribution);
			this.binGroupBox.Controls.Add(this.binContinuous1);
			this.binGroupBox.Controls.Add(this.ctlBinReverse);
			this.binGroupBox.Location = new System.Drawing.Point(8, 288);
			this.binGroupBox.Name = "binGroupBox";
			this.binGroupBox.Size = new System.Drawing.Size(320, 320);
			this.binGroupBox.TabIndex = 6;
			this.binGroupBox.TabStop = false;
			this.binGroupBox.Text = "Classes";
			// 
			// ctlMaximum
			// 
			this.ctlMaximum.Cursor = System.Windows.Forms.Cursors.Hand;
			this.ctlMaximum.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ctlMaximum.ForeColor = System.Drawing.Color.Blue;
			this.ctlMaximum.Location = new System.Drawing.Point(184, 16);
			this.ctlMaximum.Name = "ctlMaximum";
			this.ctlMaximum.Size = new System.Drawing.Size(128, 16);
			this.ctlMaximum.TabIndex = 3;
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
			this.ctlMinimum.Size = new System.Drawing.Size(120, 16);
			this.ctlMinimum.TabIndex = 0;
			this.ctlMinimum.Text = "0";
			this.ctlMinimum.Click += new System.EventHandler(this.ctlMinimum_Click);
			// 
			// ctlDistribution
			// 
			this.ctlDistribution.Location = new System.Drawing.Point(8, 112);
			this.ctlDistribution.Name = "ctlDistribution";
			this.ctlDistribution.Size = new System.Drawing.Size(296, 24);
			this.ctlDistribution.TabIndex = 0;
			// 
			// binContinuous1
			// 
			this.binContinuous1.LayerItem = null;
			this.binContinuous1.Location = new System.Drawing.Point(8, 32);
			this.binContinuous1.Name = "binContinuous1";
			this.binContinuous1.Size = new System.Drawing.Size(304, 80);
			this.binContinuous1.TabIndex = 2;
			this.binContinuous1.SplitChanged += new SplitPointChanged(this.binContinuous1_SplitChanged);
			// 
			// ctlBinReverse
			// 
			this.ctlBinReverse.Location = new System.Drawing.Point(8, 136);
			this.ctlBinReverse.Name = "ctlBinReverse";
			this.ctlBinReverse.Size = new System.Drawing.Size(296, 24);
			this.ctlBinReverse.TabIndex = 11;
			this.ctlBinReverse.Text = "Allocate classes in reverse order";
			this.ctlBinReverse.CheckedChanged += new System.EventHandler(this.ctlBinReverse_CheckedChanged);
			// 
			// lnk_HelpFill
			// 
			this.lnk_HelpFill.AutoSize = true;
			this.lnk_HelpFill.Location = new System.Drawing.Point(291, 168);
			this.lnk_HelpFill.Name = "lnk_HelpFill";
			this.lnk_HelpFill.Size = new System.Drawing.Size(13, 13);
			this.lnk_HelpFill.TabIndex = 12;
			this.lnk_HelpFill.TabStop = true;
			this.lnk_HelpFill.Text = "?";
			this.lnk_HelpFill.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnk_HelpFill_LinkClicked);
			// 
			// CompositeEditor
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.lblFunction);
			this.Controls.Add(this.ctlColors);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.ctlBinCount);
			this.Controls.Add(this.binGroupBox);
			this.Controls.Add(this.ctlLayerName);
			this.Controls.Add(this.label1);
			this.Name = "CompositeEditor";
			this.Size = new System.Drawing.Size(336, 616);
			this.Load += new System.EventHandler(this.CompositeEditor_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.binGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Adds the colour box, name box, From label and split box for the 1-based bin idx at
		/// height y, and appends them to the parallel lists, so rows must be created in bin order.
		/// A bin with no stored name shows a grey placeholder of the form class idx.
		/// </summary>
		void CreateBinEditRow(int y, int idx, Dictionary<int, string> binNames)
		{
			PictureBox colorBox = new PictureBox();
			colorBox.Location = new Point(8, y - 2);
			colorBox.Size = new Size(24, 24);
			colorBox.BorderStyle = BorderStyle.FixedSingle;
			colorBox.Paint += new PaintEventHandler(colorBox_Paint);
			colorBox.Click += new EventHandler(colorBox_Click);
			binGroupBox.Controls.Add(colorBox);

			TextBox textBox = new TextBox();
			textBox.Location = new Point(40, y);
			textBox.Size = new Size(94, 20);

			string name;
			if (binNames.TryGetValue(idx, out name))
			{
				textBox.Text = name;
				textBox.ForeColor = Color.Black;
			}
			else
			{
				textBox.Text = "class " + idx;
				textBox.ForeColor = Color.Gray;
			}

			// The handlers are attached after the initial text is set, so building the row does
			// not store a name.
			textBox.GotFocus += new EventHandler(descriptionTextBox_GotFocus);
			textBox.LostFocus += new EventHandler(descriptionTextBox_LostFocus);
			textBox.TextChanged += new EventHandler(descriptionTextBox_TextChanged);
			
			binGroupBox.Controls.Add(textBox);

			binDescriptionControls.Add(textBox);

			Label label = new Label();
			label.Location = new Point(148,y+2);
			label.Size = new Size(38, 20);
			label.Text = I18n.Text("From");
			binGroupBox.Controls.Add(label);
			binFromLabels.Add(label);

			TextBox splitBox = new TextBox();
			splitBox.Location = new Point(188,y);
			splitBox.Size = new Size(56, 20);
			splitBox.TextChanged += new EventHandler(fromTextBox_TextChanged);
			splitBox.LostFocus+=new EventHandler(fromTextBox_LostFocus);
			binGroupBox.Controls.Add(splitBox);
			binSplitControls.Add(splitBox);

			// The split text is written under bInSplitChange so that the text handler ignores it.
			// Bin 1's box is fixed at 0.0, and the box at list index k shows binContinuous1's
			// split point k.
			bInSplitChange = true;

			if (idx == 1)
			{
				splitBox.Enabled = false;
				splitBox.Text = "0.0";
			}
			else
			{
				splitBox.Text = binContinuous1.SplitPoint(idx -1).ToString();
			}

			bInSplitChange = false;

			binColorControls.Add(colorBox);
		}

		/// <summary>
		/// Removes only the last bin row; disposing each control also takes it off binGroupBox.
		/// </summary>
		void RemoveBinEditRow()
		{
			int idx = binColorControls.Count - 1;

			PictureBox colorBox = binColorControls[idx] as PictureBox;
			TextBox splitBox = binSplitControls[idx] as TextBox;
			TextBox textBox = binDescriptionControls[idx] as TextBox;
			Label label = binFromLabels[idx] as Label;

			colorBox.Dispose();
			splitBox.Dispose();
			textBox.Dispose();
			label.Dispose();

			binColorControls.RemoveAt(idx);
			binSplitControls.RemoveAt(idx);
			binDescriptionControls.RemoveAt(idx);
			binFromLabels.RemoveAt(idx);
		}

		/// <summary>
		/// In AHP mode a row is a single checkbox, checked when the input is already in AHPLayers,
		/// and its handler is attached only afterwards so building does not add the layer again.
		/// Otherwise a row has a weight box starting at 0, a caption label and a use-raw checkbox,
		/// which is disabled for two-way layers and for disk classified data without classes.
		/// </summary>
		void CreateWeightingRow(int y, DataLayerItem layer)
		{
			if (m_Layer.UseAHP)
			{
				CheckBox picker = new CheckBox();
				picker.Location = new Point(10, y);
				picker.Size = new Size(ctlWeightingPanel.Width - 30, 24);
				picker.Text = "[" + layer.Caption + "]";

				m_AHPPickers.Add(picker);

				if (m_Layer.AHPLayers.Contains(layer))
				{
					picker.Checked = true;
				}

				ctlWeightingPanel.Controls.Add(picker);

				picker.CheckedChanged +=new EventHandler(picker_CheckedChanged);
			}
			else
			{

			TextBox textBox = new TextBox();
			textBox.Location = new Point(160,y);
			textBox.Size=new Size(60,19);
			textBox.Text = "0";
			textBox.TextChanged += new EventHandler(ctlWeightValue_TextChanged);
			ctlWeightingPanel.Controls.Add(textBox);

			Label label = new Label();
			label.Location = new Point(5,y);
			label.Size = new Size(150,22);
			label.Text = "[" + layer.Caption + "]";
			label.Font = this.ctlWeightingPanel.Font;
			ctlWeightingPanel.Controls.Add(label);
			m_LayerLabels.Add(label);

			CheckBox checkBox = new CheckBox();
			checkBox.Location = new Point(ctlWeightingPanel.Width - 60, y);
			checkBox.Size = new Size(24, 24);
			checkBox.Text = " ";
			checkBox.CheckedChanged += new EventHandler(useRaw_CheckedChanged);

			if (layer.Type == DataLayerType.TwoWayLayer || 
				(layer.Type == DataLayerType.DiskClassifiedData && !layer.HasClasses()))
			{
				checkBox.Enabled = false;
			}

			ctlWeightingPanel.Controls.Add(checkBox);

			m_LayerEditFields.Add(textBox);
			m_LayerRawChecks.Add(checkBox);
			}
		}

		/// <summary>
		/// When Reverse is set with 5 bins, row 0 takes colour 4 and row 4 takes colour 0.
		/// </summary>
		private int IndexToColorIndex(int idx)
		{
			if (m_Layer.Reverse)
			{
				return (m_Layer.BinCount - idx - 1);
			}
			return idx;
		}

		private void colorBox_Paint(object sender, PaintEventArgs e)
		{
			PictureBox box = sender as PictureBox;
			int index = binColorControls.IndexOf(box);

			if (index < 0 || index >= binColors.Count)
			{
				return;
			}
			using (SolidBrush brush = new SolidBrush(binColors[IndexToColorIndex(index)]))
			{
				e.Graphics.FillRectangle(brush, 0, 0, box.Width, box.Height);
			}
		}

		/// <summary>
		/// Opens on the bin's current colour and, on OK, stores the pick at the mapped index. The
		/// return value tells colorBox_Click whether to update the layer and repaint.
		/// </summary>
		private bool EditBinColor(int idx)
		{
			using ColorDialog editor = new ColorDialog();
			editor.Color = binColors[IndexToColorIndex(idx)];
			PRITAVIO.Colours.ColourManager.InitColorPicker(editor);

			if (DialogResult.OK == editor.ShowDialog())
			{
				binColors[IndexToColorIndex(idx)] = editor.Color;
				PRITAVIO.Colours.ColourManager.CommitColorPicker(editor);
				return true;
			}

			return false;
		}

		private void colorBox_Click(object sender, EventArgs e)
		{
			PictureBox box = sender as PictureBox;
			int index = binColorControls.IndexOf(box);
			if (EditBinColor(index))
			{
				m_Layer.UpdateLayer();
				box.Invalidate();
			}		
		}

		private void descriptionTextBox_GotFocus(object sender, EventArgs e)
		{
			TextBox box = sender as TextBox;
			// Grey text marks the placeholder, so focus clears it. That clear raises TextChanged,
			// which stores an empty name until LostFocus puts the placeholder back and the name is
			// removed.
			if (box.ForeColor == Color.Gray)
			{
				box.ForeColor = Color.Black;
				box.Text = "";
			}
		}

		private void descriptionTextBox_LostFocus(object sender, EventArgs e)
		{
			TextBox box = sender as TextBox;
			int idx = binDescriptionControls.IndexOf(box);
			if (box.Text.Length == 0)
			{
				box.ForeColor = Color.Gray;
				box.Text = "class " + (idx + 1);
			}
		}

		/// <summary>
		/// idx is both the split number and the list index of the box that shows it, because row 0
		/// holds the fixed lower bound. The write is guarded so it is not parsed back as a typed
		/// edit.
		/// </summary>
		private void binContinuous1_SplitChanged(int idx, float newValue)
		{
			TextBox box = binSplitControls[idx] as TextBox;
			bInSplitChange = true;
			box.Text = newValue.ToString();
			bInSplitChange = false;
			
			if (Changed != null)
                Changed(m_Layer);
		}

		/// <summary>
		/// Applies a typed split at once. Text that does not parse as a float is ignored until it
		/// does, and any accepted value switches the distribution control to Custom.
		/// </summary>
		private void fromTextBox_TextChanged(object sender, EventArgs e)
		{
			if (bInSplitChange || m_Initializing)
			{
				return;
			}

			TextBox box = sender as TextBox;
			int idx = binSplitControls.IndexOf(box);
			float newValue = 0.0f;
			
			// Box 0 is the fixed lower bound, not a split point.
			if (idx == 0)
			{
				return;
			}

			try
			{
			newValue = float.Parse(box.Text);
			}
			catch
			{
				return;
			}

			binContinuous1.ChangeSplitPoint(idx, newValue, false, false);

			ctlDistribution.SetDistribution(DistributionMode.Custom);

		}

		/// <summary>
		/// Replaces the box text with the value binContinuous1 actually holds, which drops unparsed
		/// text, and raises Changed.
		/// </summary>
		private void fromTextBox_LostFocus(object sender, EventArgs e)
		{
			TextBox box = sender as TextBox;

			int idx = binSplitControls.IndexOf(box);

			if (idx > 0)
			{
				binContinuous1_SplitChanged(idx, binContinuous1.SplitPoint(idx));
			}
		}

		private void hslider_ValueChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Copies stored weights into the rows by finding each weighted layer's position in
		/// m_Layers; layers no longer listed are skipped. Outside the constructor m_Initializing is
		/// false, so these writes run the weight and raw handlers as edits.
		/// </summary>
		private void LoadWeighting()
		{
			if (m_Layer.Weighting == null || m_Layer.UseAHP)
			{
				return;
			}

			foreach (LayerWeighting weighting in m_Layer.Weighting)
			{
				int idx = m_Layers.IndexOf(weighting.Layer);

				if (idx >= 0)
				{
					(m_LayerEditFields[idx] as TextBox).Text = weighting.Weight.ToString();
					(m_LayerRawChecks[idx] as CheckBox).Checked = weighting.UseRaw;

					Label lbl = m_LayerLabels[idx] as Label;

					if (weighting.UseRaw)
					{
						lbl.Text = "{" + weighting.Layer.Caption + "}";
					}
					else
					{
						lbl.Text = "[" + weighting.Layer.Caption + "]";
					}
				}
			}
		}
		
		/// <summary>
		/// Needs the manual rows, with box i matching m_Layers[i]. A nonzero parsed weight keeps
		/// the input and links it into InfluencedLayers; 0 or unparseable text drops and unlinks
		/// it, and FireLinkingChanged runs only when a link changes. For boxes 2, x and 0.5, the
		/// weighting holds the first and third inputs.
		/// </summary>
		private void ReweightLayer()
		{
			int idx = 0;
			List<LayerWeighting> weighting = new List<LayerWeighting>();

			foreach (DataLayerItem layer in m_Layers)
			{
				TextBox box = m_LayerEditFields[idx] as TextBox;
				CheckBox raw = m_LayerRawChecks[idx] as CheckBox;

				float weight = 0.0f;

				float.TryParse(box.Text, out weight);

				if (weight != 0.0f)
				{
					if (!layer.InfluencedLayers.Contains(m_Layer))
					{
						layer.InfluencedLayers.Add(m_Layer);
						layer.FireLinkingChanged();
					}
					weighting.Add(new LayerWeighting(layer, weight, raw.Checked));
				}
				else
				{
					if (layer.InfluencedLayers.Contains(m_Layer))
					{
						layer.InfluencedLayers.Remove(m_Layer);
						layer.FireLinkingChanged();
					}
				}
				idx++;
			}

			m_Layer.Weighting = weighting;
			binContinuous1.Invalidate();
			m_Layer.UpdateLayer();

			if (Changed != null)
                Changed(m_Layer);

			UpdateFunctionLabel();
		}

		private void ctlEvenSpacing_CheckedChanged(object sender, EventArgs e)
		{
			if (!m_Initializing)
			{
				m_Layer.DistributionMode = DistributionMode.EvenInterval;
			}
		}

		private void ctlEvenWeighting_CheckedChanged(object sender, EventArgs e)
		{
			if (!m_Initializing)
			{
				m_Layer.DistributionMode = DistributionMode.EqualArea;
			}
		}

		private void ctlCustomWeighting_CheckedChanged(object sender, EventArgs e)
		{
			if (!m_Initializing)
			{
				m_Layer.DistributionMode = DistributionMode.Custom;
			}
		}

		/// <summary>
		/// Turns the index back into a count (index 3 gives 5 bins). binColors and binContinuous1
		/// are reread because colours and splits depend on the count, and rows are then added or
		/// removed at the end until there is one per bin.
		/// </summary>
		private void ctlBinCount_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.m_Initializing) return;

			bool changed = false;

			if (ctlBinCount.SelectedIndex >= 0)
			{
				int newCount = 2 + ctlBinCount.SelectedIndex;

				if (newCount != m_Layer.BinCount)
				{
					m_Layer.BinCount = newCount;

					this.Height = 460 + newCount * 28;

					binColors = m_Layer.Colors;
					binContinuous1.LayerItem = m_Layer;

					foreach (PictureBox pb in binColorControls)
					{
						pb.Invalidate();
					}

					changed = true;
				}

				while (binColorControls.Count < newCount)
				{
					int position = binColorControls.Count;
					CreateBinEditRow(164 + position * 28, position + 1, m_Layer.BinNames);
				}

				while (binColorControls.Count > newCount)
				{
					RemoveBinEditRow();
				}

				if (changed)
				{
					m_Layer.UpdateLayer();
					if (Changed != null)
                        Changed(m_Layer);
				}
			}
		}

		private void applyReweight(TextBox box)
		{
			ReweightLayer();
		}

		/// <summary>
		/// Fires once after the pause and applies the pending edit only if manual weighting is
		/// still selected.
		/// </summary>
		private void reweightTimer_Tick(object sender, EventArgs e)
		{
			reweightTimer.Stop();

			if (!radioManualWeighting.Checked)
			{
				return;
			}

			if (reweightBox != null)
			{
				applyReweight(reweightBox);
				reweightBox = null;
			}
		}


		/// <summary>
		/// ReweightLayer runs on the timer tick rather than on every keystroke. A pending edit from
		/// another box is applied first, so moving to a new box never loses a weight.
		/// </summary>
		private void ctlWeightValue_TextChanged(object sender, EventArgs e)
		{
			if (m_Initializing)
			{
				return;
			}

			TextBox txt = sender as TextBox;

			if (reweightBox != null && reweightBox != txt)
			{
				applyReweight(reweightBox);
				reweightBox = null;
				reweightTimer.Stop();
			}

			if (reweightTimer == null)
			{
				reweightTimer = new Timer();
				reweightTimer.Tick += new EventHandler(reweightTimer_Tick);
			}

			reweightTimer.Interval = 1000;

			reweightBox = txt;

			reweightTimer.Start();
		}

		private void ctlLayerName_TextChanged(object sender, EventArgs e)
		{
            if (!m_Initializing)
            {
                m_Layer.Caption = ctlLayerName.Text;
            }
		}

		private void descriptionTextBox_TextChanged(object sender, EventArgs e)
		{
			TextBox box = sender as TextBox;

			int index = binDescriptionControls.IndexOf(box) + 1;
			string val = box.Text;

			// Text equal to the bin's own placeholder, such as class 2 in the second box, counts
			// as unnamed and removes the stored name; anything else, including the empty string,
			// is stored under the 1-based bin number.
			if (val == "class " + index)
			{
				if (m_Layer.BinNames.ContainsKey(index))
				{
					m_Layer.BinNames.Remove(index);
				}
			}
			else
			{
				m_Layer.BinNames[index] = val;
			}
		}

		/// <summary>
		/// Refreshes the bounds and every split box except the focused one, so text being typed is
		/// not overwritten. Box 0 shows the denormalised lower bound and box i shows
		/// ClassSplits[i-1], with the text handlers held off meanwhile.
		/// </summary>
		private void LayerChanged(DataLayerItem item)
		{
			m_Initializing = true;
            UpdateMinMax();
			for (int i = 0; i < m_Layer.BinCount; i++)
			{
				TextBox box = (TextBox)binSplitControls[i];
				if (!box.Focused)
				{
					if (i == 0)
					{
						box.Text = m_Layer.DenormalizeValue(0.0f).ToString();
					}
					else
					{
						box.Text = m_Layer.ClassSplits[i-1].ToString();
					}
				}
			}

			m_Initializing = false;
		}

		/// <summary>
		/// AHP mode lists the stored weights as a sum, and Function mode shows the layer's own
		/// text. Manual mode reads the weight boxes rather than the stored weighting, so the label
		/// also shows typing the timer has not applied yet.
		/// </summary>
		private void UpdateFunctionLabel()
		{
			string lbl = "";
			int idx = 0;

			if(m_Layer.UseAHP)
			{
				// Update the function label with weighting sums...
				foreach (LayerWeighting weighting in m_Layer.Weighting)
				{
					if (lbl.Length > 0)
					{
						lbl += " + ";
					}

					lbl += weighting.Weight + " * [" + weighting.Layer.Caption + "]";
				}
			}
			else if (m_Layer.CompositeMethod == CompositeMethod.Function)
			{
				lbl = m_Layer.FunctionText;
			}
			else
			{
				
				// Zero or unparseable weights are left out, and braces mark raw inputs. Under
				// Maximum, weights 2 and 0.5 on A and on raw B give max(2 * [A], 0.5 * {B}).
				foreach (TextBox box in m_LayerEditFields)
				{
					float f = 0.0f;
					DataLayerItem item = m_Layers[idx];
					CheckBox raw = (CheckBox)m_LayerRawChecks[idx];

					float.TryParse(box.Text, out f);

					if (f != 0.0f)
					{
						if (lbl.Length != 0)
						{
							switch(m_Layer.ManualCompositeFunction)
							{
								case CompositeFunction.Addition:
									lbl += " + ";
									break;
								case CompositeFunction.Multiplication:
									lbl += " * ";
									break;
								default:
									lbl += ", ";
									break;
							}
						}

						if (raw.Checked)
						{
							lbl += f + " * {" + item.Caption + "}";
						}
						else
						{
							lbl += f + " * [" + item.Caption + "]";
						}

					}

					idx++;
				}

				switch(m_Layer.ManualCompositeFunction)
				{
					case CompositeFunction.Minimum:
						lbl = "min(" + lbl + ")";
						break;
					case CompositeFunction.Maximum:
						lbl = "max(" + lbl + ")";
						break;
				}
			}

			lblFunction.Text = "X = " + lbl;
		}

		private void lblFunction_MouseDown(object sender, MouseEventArgs e)
		{
			MessageBox.Show(this, this.lblFunction.Text, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// One button serves as the AHP or function editor and, in manual mode, as the sensitivity
		/// test; btnAHPEdit_Click chooses by the same radio state.
		/// </summary>
		private void AdjustControls()
		{
			ctlWeightingPanel.Visible = !this.radioFunctionWeighting.Checked;
			lblLayer.Visible = !this.radioFunctionWeighting.Checked;
			lblUseRaw.Visible = this.radioManualWeighting.Checked;
			lblWeighting.Visible = this.radioManualWeighting.Checked;
			lblManualFunction.Visible = this.radioManualWeighting.Checked;
			ctlManualFunction.Visible = this.radioManualWeighting.Checked;
            btnAHPEdit.Enabled = true;

			if (radioAHPWeighting.Checked || radioFunctionWeighting.Checked)
			{
				btnAHPEdit.Text = I18n.Text("Edit...");
			}
			else
			{
				btnAHPEdit.Text = I18n.Text("Test...");
			}
		}

		/// <summary>
		/// This handler runs on both check and uncheck, and a pending weight edit is applied first
		/// so it is not lost. Entering AHP clears the weighting, AHP layers and map, and sets the
		/// method before the rebuild so that pickers are built.
		/// </summary>
		private void radioAHPWeighting_CheckedChanged(object sender, EventArgs e)
		{
			if (this.reweightBox != null)
			{
				this.applyReweight(this.reweightBox);
				reweightBox = null;
				reweightTimer.Stop();
			}

			AdjustControls();

			if (radioAHPWeighting.Checked && m_Layer.CompositeMethod != CompositeMethod.AHP)
			{
				// Transforming from standard to AHP, clear prior values
				m_Layer.Weighting = new List<LayerWeighting>();	
				m_Layer.AHPLayers = new List<DataLayerItem>();
				m_Layer.AHPMap = new List<AHPItem>();
				m_Layer.CompositeMethod = CompositeMethod.AHP;
				this.RebuildWeightingControls();
			}
            UpdateFunctionLabel();
		}

		/// <summary>
		/// Any weighting the layer still holds, such as weights kept through a switch to Function,
		/// is loaded back into the rebuilt boxes.
		/// </summary>
		private void radioManualWeighting_CheckedChanged(object sender, EventArgs e)
		{
			AdjustControls();

			if (radioManualWeighting.Checked)
			{
				if (m_Layer.CompositeMethod != CompositeMethod.Standard)
				{
					m_Layer.CompositeMethod = CompositeMethod.Standard;
					RebuildWeightingControls();
					LoadWeighting();
				}
				
				UpdateFunctionLabel();
			}
		}

		private void FireChanged()
		{
			if (Changed != null)
                Changed(m_Layer);
		}

        /// <summary>
        /// AHP needs at least two selected inputs, and only OK in its editor raises Changed. The
        /// function editor's result is not checked before the label refresh.
        /// </summary>
        private void btnAHPEdit_Click(object sender, EventArgs e)
        {
            if (radioAHPWeighting.Checked)
            {
                if (m_Layer.AHPLayers.Count < 2)
                {
                    MessageBox.Show(this, I18n.Text("Select at least 2 input layers to allocate weightings using AHP"),
                        Application.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }

                PRITAVIO.Dialogs.AHPEditorDlg dlg = new PRITAVIO.Dialogs.AHPEditorDlg(m_Layer, m_Layer.AHPLayers);

                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    UpdateFunctionLabel();
					FireChanged();
                }
            }
            else if (radioFunctionWeighting.Checked)
            {
                PRITAVIO.Dialogs.FunctionEditorDlg funcDlg = new PRITAVIO.Dialogs.FunctionEditorDlg(m_Project, m_Layer);
                funcDlg.ShowDialog(this);
                UpdateFunctionLabel();
            }
            else if (radioManualWeighting.Checked)
            {
                PRITAVIO.Dialogs.SensitivityTestDlg testDlg = new PRITAVIO.Dialogs.SensitivityTestDlg(m_Project, m_Layer);
                testDlg.ShowDialog(this);
            }
        }

		/// <summary>
		/// The picker's position names the input in m_Layers. AHPLayers and InfluencedLayers change
		/// only when membership changes, while RecalcAHP and the label refresh run on every toggle.
		/// </summary>
		private void picker_CheckedChanged(object sender, EventArgs e)
		{
			int idx = m_AHPPickers.IndexOf(sender);

			if (idx >= 0)
			{
				CheckBox b = m_AHPPickers[idx] as CheckBox;
				DataLayerItem layer = m_Layers[idx];

				if (b.Checked)
				{
					if (!m_Layer.AHPLayers.Contains(layer))
					{
						layer.InfluencedLayers.Add(m_Layer);
						m_Layer.AHPLayers.Add(layer);
						m_Layer.UpdateLayer();
						m_Layer.FireLinkingChanged();
						FireChanged();
					}
				}
				else
				{
					if (m_Layer.AHPLayers.Contains(layer))
					{
						layer.InfluencedLayers.Remove(m_Layer);
						m_Layer.AHPLayers.Remove(layer);
						m_Layer.UpdateLayer();
						m_Layer.FireLinkingChanged();
						FireChanged();
					}
				}

				m_Layer.RecalcAHP();
				UpdateFunctionLabel();
			}
		}

		/// <summary>
		/// Unlike the AHP switch, entering Function keeps the existing weighting and rows.
		/// </summary>
		private void radioFunctionWeighting_CheckedChanged(object sender, EventArgs e)
		{
			if (radioFunctionWeighting.Checked && m_Layer.CompositeMethod != CompositeMethod.Function)
			{
				m_Layer.CompositeMethod = CompositeMethod.Function;

			}
			AdjustControls();
			UpdateFunctionLabel();
		}

		/// <summary>
		/// Once ColourManager has applied the palette to the layer, binColors is reread and every
		/// colour box is repainted.
		/// </summary>
		private void ctlColors_SelectedIndexChanged(object sender, EventArgs e)
		{
			PRITAVIO.Colours.ColourManager.ChangedComboBox(ctlColors, m_Layer);

			binColors = m_Layer.Colors;

			foreach (PictureBox pb in binColorControls)
			{
				pb.Invalidate();
			}

			FireChanged();
		}

		private void CompositeEditor_Load(object sender, EventArgs e)
		{
			// Under Mono the rows built in the constructor, before the panel had a window, get
			// their scrollbar only from a layout made now.
			ctlWeightingPanel.PerformLayout();
		}

		private void chkNormalizeResult_CheckedChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Recaptions the input, with braces for raw and brackets otherwise, and reweights at once
		/// instead of waiting for the timer.
		/// </summary>
		private void useRaw_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox box = sender as CheckBox;

			if (m_Initializing)
			{
				return;
			}

			int idx = m_LayerRawChecks.IndexOf(box);

			Label lbl = (Label)m_LayerLabels[idx];
			DataLayerItem lyr = m_Layers[idx];

			if (box.Checked)
			{
				lbl.Text = "{" + lyr.Caption + "}";
			}
			else
			{
				lbl.Text = "[" + lyr.Caption + "]";
			}

			this.ReweightLayer();

		}

		/// <summary>
		/// An empty entry in the dialog clears the custom flag. The computed fallback here is
		/// formatted with G4 only, without TwoSignificant rounding or the ~ prefix.
		/// </summary>
		private void ctlMaximum_Click(object sender, EventArgs e)
		{
			PRITAVIO.Dialogs.dlgGetBound dlg = new PRITAVIO.Dialogs.dlgGetBound();
            dlg.Text = I18n.Text("Set New Maximum");

            if (m_Layer.HasCustomMaximum)
            {
                dlg.Value = m_Layer.CustomMaximum;
            }

            if (DialogResult.OK == dlg.ShowDialog(this))
            {
                if (dlg.HasValue)
                {
                    m_Layer.CustomMaximum = dlg.Value;
                }
                else
                {
                    m_Layer.HasCustomMaximum = false;
                }
                if (m_Layer.HasCustomMaximum)
                {
                    ctlMaximum.Text = m_Layer.CustomMaximum.ToString("G4");
                }
                else
                {
                    ctlMaximum.Text = m_Layer.DenormalizeValue(1.0f).ToString("G4");
                }
                FireChanged();

                m_Layer.UpdateLayer();
            }
            dlg.Dispose();
		}

		/// <summary>
		/// Works the same way as ctlMaximum_Click, but for the lower bound, whose fallback comes
		/// from normalized 0.
		/// </summary>
		private void ctlMinimum_Click(object sender, EventArgs e)
		{
            PRITAVIO.Dialogs.dlgGetBound dlg = new PRITAVIO.Dialogs.dlgGetBound();
            dlg.Text = I18n.Text("Set New Minimum");

            if (m_Layer.HasCustomMinimum)
            {
                dlg.Value = m_Layer.CustomMinimum;
            }

            if (DialogResult.OK == dlg.ShowDialog(this))
            {
                if (dlg.HasValue)
                {
                    m_Layer.CustomMinimum = dlg.Value;
                }
                else
                {
                    m_Layer.HasCustomMinimum = false;
                }
                if (m_Layer.HasCustomMinimum)
                {
                    ctlMinimum.Text = m_Layer.CustomMinimum.ToString("G4");
                }
                else
                {
                    ctlMinimum.Text = m_Layer.DenormalizeValue(0.0f).ToString("G4");
                }
                FireChanged();

                m_Layer.UpdateLayer();


            }
            dlg.Dispose();
		}

		private void ctlManualFunction_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (m_Initializing)
			{
				return;
			}
			m_Layer.ManualCompositeFunction = (CompositeFunction)ctlManualFunction.SelectedIndex;
			UpdateFunctionLabel();
		}

		/// <summary>
		/// Reversing changes the colour each row maps to through IndexToColorIndex, so every colour
		/// box is repainted.
		/// </summary>
		private void ctlBinReverse_CheckedChanged(object sender, EventArgs e)
		{
			if (m_Initializing)
			{
				return;
			}

			m_Layer.Reverse = ctlBinReverse.Checked;

			if (Changed != null)
				Changed(m_Layer);

			foreach (PictureBox pb in binColorControls)
			{
				pb.Invalidate();
			}
		}

        /// <summary>
        /// Both fill flags are written straight to the layer and announced through Changed.
        /// </summary>
        private void chkFill9999_CheckedChanged(object sender, EventArgs e)
        {
            if (m_Initializing)
            {
                return;
            }

            m_Layer.Fill9999 = chkFill9999.Checked;
            FireChanged();
        }

        private void chkFillNoData_CheckedChanged(object sender, EventArgs e)
        {
            if (m_Initializing)
            {
                return;
            }
            m_Layer.FillNoData = chkFillNoData.Checked;
            FireChanged();
        }

        private void lnk_HelpFill_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            VisualModel.ShowHelpFile("MissingData.html");
        }

	}
}
