/*
 * A WinForms user control that edits how a continuous data layer is split into classes. It covers
 * the layer caption, the number of classes, each class's colour, name and lower split value,
 * custom minimum and maximum, cropping, out-of-bounds handling and the colour palette. Assigning
 * Layer stores the layer, subscribes to its Changed event and builds one row of controls per
 * class. Edits are written straight into the layer and announced through Changed, and layer
 * changes flow back through LayerChanged. The per-row controls live in five parallel ArrayLists
 * indexed by row position. m_Initializing keeps handlers from echoing values while controls are
 * filled in code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Colours;
using PRITAVIO.Controls;
using PRITAVIO.Dialogs;


namespace PRITAVIO.Properties
{
  public class PrimaryEditor : UserControl
  {
    private TextBox ctlLayerName;
    private Label label1;
    private ComboBox ctlBinCount;
    private ThemeGroupBox binGroupBox;

    private CheckBox ctlCropUpper;
    private TextBox ctlCropUpperValue;
    private TextBox ctlCropLowerValue;
    private CheckBox ctlCropLower;

    private Container components;
    /// <summary>
    /// Colour list taken from m_Layer.Colors and indexed by colour index, not by row; rows are
    /// mapped with IndexToColorIndex. It is re-read after the class count or palette changes, so
    /// painting uses the layer's current list.
    /// </summary>
    private List<Color> binColors;
    /// <summary>
    /// Row-ordered colour boxes. Its Count is taken as the number of rows when rows are added or
    /// removed.
    /// </summary>
    private ArrayList binColorControls;
    private ArrayList binDescriptionControls;
    private ArrayList binFromLabels;
    private ArrayList binDeviationLabels;
    private ArrayList binSplitControls;
    /// <summary>
    /// True only while binContinuous1_SplitChanged writes a split box, so fromTextBox_TextChanged
    /// does not push that value back into binContinuous1.
    /// </summary>
    private bool bInSplitChange;
    private DataLayerItem m_Layer;
    private CheckBox ctlBinReverse;
    private BinContinuous binContinuous1;
    private ComboBox ctlBoundsFunction;
    /// <summary>
    /// Guard flag: while true, the change handlers that test it return early, so values assigned in
    /// code are not written back to the layer.
    /// </summary>
    private bool m_Initializing;
    private Button btnCategorical;

    public LayerChangedEvent Changed;
    private Label ctlMinimum;
    private Label ctlMaximum;
    private ComboBox ctlColors;
    private Button btnSavePrimary;
    private Button btnLog;
    private Button btnInfo;
    private Distribution ctlDistribution;

    public LayerTypeChangedEvent TypeChanged;
    
    /// <summary>
    /// Kept so Dispose can unsubscribe the same delegate from the layer; it is only assigned in
    /// Initialize, after m_Layer is set.
    /// </summary>
    private DataLayerChanged m_ChangedEvent = null;


    public PrimaryEditor()
    {
      InitializeComponent();

      I18n.Localise(this);
    }

    protected override void Dispose( bool disposing )
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      if (m_ChangedEvent != null)
      {
        m_Layer.Changed -= m_ChangedEvent;
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.ctlLayerName = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.ctlBinCount = new System.Windows.Forms.ComboBox();
      this.binGroupBox = new ThemeGroupBox();
      this.ctlDistribution = new PRITAVIO.Controls.Distribution();
      this.btnInfo = new System.Windows.Forms.Button();
      this.btnLog = new System.Windows.Forms.Button();
      this.btnSavePrimary = new System.Windows.Forms.Button();
      this.ctlMaximum = new System.Windows.Forms.Label();
      this.ctlMinimum = new System.Windows.Forms.Label();
      this.ctlBoundsFunction = new System.Windows.Forms.ComboBox();
      this.binContinuous1 = new PRITAVIO.Properties.BinContinuous();
      this.ctlBinReverse = new System.Windows.Forms.CheckBox();
      this.ctlCropUpperValue = new System.Windows.Forms.TextBox();
      this.ctlCropUpper = new System.Windows.Forms.CheckBox();
      this.ctlCropLowerValue = new System.Windows.Forms.TextBox();
      this.ctlCropLower = new System.Windows.Forms.CheckBox();
      this.btnCategorical = new System.Windows.Forms.Button();
      this.ctlColors = new System.Windows.Forms.ComboBox();
      this.binGroupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // ctlLayerName
      // 
      this.ctlLayerName.Location = new System.Drawing.Point(88, 8);
      this.ctlLayerName.Name = "ctlLayerName";
      this.ctlLayerName.Size = new System.Drawing.Size(151, 20);
      this.ctlLayerName.TabIndex = 19;
      this.ctlLayerName.Text = "newLayer1";
      this.ctlLayerName.TextChanged += new System.EventHandler(this.ctlLayerName_TextChanged);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(8, 11);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(72, 20);
      this.label1.TabIndex = 18;
      this.label1.Text = "Layer name:";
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
      this.ctlBinCount.Location = new System.Drawing.Point(72, 37);
      this.ctlBinCount.Name = "ctlBinCount";
      this.ctlBinCount.Size = new System.Drawing.Size(64, 21);
      this.ctlBinCount.TabIndex = 17;
      this.ctlBinCount.SelectedIndexChanged += new System.EventHandler(this.ctlBinCount_SelectedIndexChanged);
      // 
      // binGroupBox
      // 
      this.binGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
      this.binGroupBox.Controls.Add(this.ctlDistribution);
      this.binGroupBox.Controls.Add(this.btnInfo);
      this.binGroupBox.Controls.Add(this.btnLog);
      this.binGroupBox.Controls.Add(this.btnSavePrimary);
      this.binGroupBox.Controls.Add(this.ctlMaximum);
      this.binGroupBox.Controls.Add(this.ctlMinimum);
      this.binGroupBox.Controls.Add(this.ctlBoundsFunction);
      this.binGroupBox.Controls.Add(this.binContinuous1);
      this.binGroupBox.Controls.Add(this.ctlBinReverse);
      this.binGroupBox.Controls.Add(this.ctlCropUpperValue);
      this.binGroupBox.Controls.Add(this.ctlCropUpper);
      this.binGroupBox.Controls.Add(this.ctlCropLowerValue);
      this.binGroupBox.Controls.Add(this.ctlCropLower);
      this.binGroupBox.Location = new System.Drawing.Point(8, 40);
      this.binGroupBox.Name = "binGroupBox";
      this.binGroupBox.Size = new System.Drawing.Size(320, 492);
      this.binGroupBox.TabIndex = 16;
      this.binGroupBox.TabStop = false;
      this.binGroupBox.Text = "Classes";
      // 
      // ctlDistribution
      // 
      this.ctlDistribution.Location = new System.Drawing.Point(8, 112);
      this.ctlDistribution.Name = "ctlDistribution";
      this.ctlDistribution.Size = new System.Drawing.Size(304, 24);
      this.ctlDistribution.TabIndex = 28;
      // 
      // btnInfo
      // 
      this.btnInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnInfo.Location = new System.Drawing.Point(192, 462);
      this.btnInfo.Name = "btnInfo";
      this.btnInfo.Size = new System.Drawing.Size(56, 24);
      this.btnInfo.TabIndex = 27;
      this.btnInfo.Text = "Info";
      this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
      // 
      // btnLog
      // 
      this.btnLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnLog.Location = new System.Drawing.Point(128, 462);
      this.btnLog.Name = "btnLog";
      this.btnLog.Size = new System.Drawing.Size(56, 24);
      this.btnLog.TabIndex = 15;
      this.btnLog.Text = "Log";
      this.btnLog.Click += new System.EventHandler(this.btnLog_Click);
      // 
      // btnSavePrimary
      // 
      this.btnSavePrimary.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnSavePrimary.Location = new System.Drawing.Point(256, 462);
      this.btnSavePrimary.Name = "btnSavePrimary";
      this.btnSavePrimary.Size = new System.Drawing.Size(56, 24);
      this.btnSavePrimary.TabIndex = 14;
      this.btnSavePrimary.Text = "Save";
      this.btnSavePrimary.Click += new System.EventHandler(this.btnSavePrimary_Click);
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
      // ctlBoundsFunction
      // 
      this.ctlBoundsFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.ctlBoundsFunction.Items.AddRange(new object[] {
            "Discard values that are out of bounds",
            "Truncate values that are out of bounds"});
      this.ctlBoundsFunction.Location = new System.Drawing.Point(8, 144);
      this.ctlBoundsFunction.Name = "ctlBoundsFunction";
      this.ctlBoundsFunction.Size = new System.Drawing.Size(304, 21);
      this.ctlBoundsFunction.TabIndex = 11;
      this.ctlBoundsFunction.SelectedIndexChanged += new System.EventHandler(this.ctlBoundsFunction_SelectedIndexChanged);
      // 
      // binContinuous1
      // 
      this.binContinuous1.LayerItem = null;
      this.binContinuous1.Location = new System.Drawing.Point(8, 32);
      this.binContinuous1.Name = "binContinuous1";
      this.binContinuous1.Size = new System.Drawing.Size(304, 80);
      this.binContinuous1.TabIndex = 10;
      this.binContinuous1.SplitChanged += new PRITAVIO.Properties.SplitPointChanged(this.binContinuous1_SplitChanged);
      // 
      // ctlBinReverse
      // 
      this.ctlBinReverse.Location = new System.Drawing.Point(8, 224);
      this.ctlBinReverse.Name = "ctlBinReverse";
      this.ctlBinReverse.Size = new System.Drawing.Size(296, 24);
      this.ctlBinReverse.TabIndex = 9;
      this.ctlBinReverse.Text = "Allocate classes in reverse order";
      this.ctlBinReverse.CheckedChanged += new System.EventHandler(this.ctlBinReverse_CheckedChanged);
      // 
      // ctlCropUpperValue
      // 
      this.ctlCropUpperValue.Enabled = false;
      this.ctlCropUpperValue.Location = new System.Drawing.Point(184, 192);
      this.ctlCropUpperValue.Name = "ctlCropUpperValue";
      this.ctlCropUpperValue.Size = new System.Drawing.Size(80, 20);
      this.ctlCropUpperValue.TabIndex = 8;
      this.ctlCropUpperValue.Text = "100";
      this.ctlCropUpperValue.TextChanged += new System.EventHandler(this.ctlCropUpperValue_TextChanged);
      // 
      // ctlCropUpper
      // 
      this.ctlCropUpper.Location = new System.Drawing.Point(24, 192);
      this.ctlCropUpper.Name = "ctlCropUpper";
      this.ctlCropUpper.Size = new System.Drawing.Size(144, 24);
      this.ctlCropUpper.TabIndex = 7;
      this.ctlCropUpper.Text = "Truncate values >";
      this.ctlCropUpper.CheckedChanged += new System.EventHandler(this.ctlCropUpper_CheckedChanged);
      // 
      // ctlCropLowerValue
      // 
      this.ctlCropLowerValue.Enabled = false;
      this.ctlCropLowerValue.Location = new System.Drawing.Point(184, 168);
      this.ctlCropLowerValue.Name = "ctlCropLowerValue";
      this.ctlCropLowerValue.Size = new System.Drawing.Size(80, 20);
      this.ctlCropLowerValue.TabIndex = 6;
      this.ctlCropLowerValue.Text = "0";
      this.ctlCropLowerValue.TextChanged += new System.EventHandler(this.ctlCropLowerValue_TextChanged);
      // 
      // ctlCropLower
      // 
      this.ctlCropLower.Location = new System.Drawing.Point(24, 168);
      this.ctlCropLower.Name = "ctlCropLower";
      this.ctlCropLower.Size = new System.Drawing.Size(144, 24);
      this.ctlCropLower.TabIndex = 5;
      this.ctlCropLower.Text = "Truncate values <";
      this.ctlCropLower.CheckedChanged += new System.EventHandler(this.ctlCropLower_CheckedChanged);
      // 
      // btnCategorical
      // 
      this.btnCategorical.Location = new System.Drawing.Point(245, 6);
      this.btnCategorical.Name = "btnCategorical";
      this.btnCategorical.Size = new System.Drawing.Size(83, 23);
      this.btnCategorical.TabIndex = 20;
      this.btnCategorical.Text = "Categorical";
      this.btnCategorical.Click += new System.EventHandler(this.btnCategorical_Click);
      // 
      // ctlColors
      // 
      this.ctlColors.Cursor = System.Windows.Forms.Cursors.Default;
      this.ctlColors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.ctlColors.Location = new System.Drawing.Point(160, 37);
      this.ctlColors.Name = "ctlColors";
      this.ctlColors.Size = new System.Drawing.Size(121, 21);
      this.ctlColors.TabIndex = 21;
      this.ctlColors.SelectedIndexChanged += new System.EventHandler(this.ctlColors_SelectedIndexChanged);
      // 
      // PrimaryEditor
      // 
      this.AutoScroll = true;
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(this.ctlColors);
      this.Controls.Add(this.btnCategorical);
      this.Controls.Add(this.ctlLayerName);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.ctlBinCount);
      this.Controls.Add(this.binGroupBox);
      this.Name = "PrimaryEditor";
      this.Size = new System.Drawing.Size(336, 544);
      this.binGroupBox.ResumeLayout(false);
      this.binGroupBox.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Needs m_Layer to be set; it is called from the Layer setter. It fills every control from the
    /// layer with m_Initializing raised, so the guarded handlers ignore these assignments.
    /// </summary>
    private void Initialize()
    {

      // Prevents multiple updates to a single change
      m_Initializing = true;

      // Hook change event.
      m_ChangedEvent = LayerChanged;

      m_Layer.Changed += m_ChangedEvent;

      if (!m_Layer.HasInfo)
      {
        btnInfo.Visible = false;
      }

      if (!m_Layer.HasLog)
      {
        btnLog.Visible = false;
      }

      binColors = m_Layer.Colors;

      this.binContinuous1.LayerItem = m_Layer;

      binColorControls = new ArrayList();
      binDescriptionControls = new ArrayList();
      binSplitControls = new ArrayList();
      binFromLabels = new ArrayList();
      binDeviationLabels = new ArrayList();

      btnCategorical.Enabled = m_Layer.CanSwitchToCategoricalLoose();

      ctlLayerName.Text = m_Layer.Caption;

      ctlBinReverse.Checked = m_Layer.Reverse;

      // Upper and lower bounds
      if (m_Layer.HasCustomMinimum)
      {
        ctlMinimum.Text = DataLayerItem.FormatLimit(m_Layer.CustomMinimum);
      }
      else
      {
        ctlMinimum.Text = DataLayerItem.FormatLimit(m_Layer.DenormalizeValue(0));
      }

      if (m_Layer.HasCustomMaximum)
      {
        ctlMaximum.Text = DataLayerItem.FormatLimit(m_Layer.CustomMaximum);
      }
      else
      {
        ctlMaximum.Text = DataLayerItem.FormatLimit(m_Layer.DenormalizeValue(1));
      }

      // Rows are 28 pixels apart starting at y = 250, with a 1-based row number; with three
      // classes the rows sit at y 250, 278 and 306.
      for (int c = 0; c < m_Layer.BinCount; c++)
      {
        CreateBinEditRow(250 + c * 28, c + 1, m_Layer.BinNames);
      }

      // The count list starts at "2", so index = count - 2; five classes select index 3.
      ctlBinCount.SelectedIndex = m_Layer.BinCount - 2;

      // Fixed part plus 28 pixels per row; five classes give 336 + 140 = 476.
      this.Height = 336 + 28 * m_Layer.BinCount;

      // Cropping
      ctlCropLower.Checked = m_Layer.CropLower;
      ctlCropUpper.Checked = m_Layer.CropUpper;

      if (m_Layer.CropLower)
      {
        ctlCropLowerValue.Text = m_Layer.CropLowerValue.ToString();
      }
      else
      {
        ctlCropLowerValue.Text = "";
      }

      if (m_Layer.CropUpper)
      {
        ctlCropUpperValue.Text = m_Layer.CropUpperValue.ToString();
      }
      else
      {
        ctlCropUpperValue.Text = "";
      }

      // Only these two modes are mapped; any other mode leaves the selection unchanged.
      switch (m_Layer.CroppingMode)
      {
        case CropMode.DiscardData:
          ctlBoundsFunction.SelectedIndex = 0;
          break;

        case CropMode.TruncateData:
          ctlBoundsFunction.SelectedIndex = 1;
          break;
      }

      ctlDistribution.Layer = m_Layer;

      // Layercolors
      ColourManager.InitialiseComboBox(ctlColors, m_Layer);

      // Enabled here because the guarded CheckedChanged handlers did not run UpdateCropping during
      // initialisation.
      ctlCropLowerValue.Enabled = ctlCropLower.Checked;
      ctlCropUpperValue.Enabled = ctlCropUpper.Checked;

      m_Initializing = false;
    }


    /// <summary>
    /// The data layer that is described by this editor control.
    /// </summary>
    public DataLayerItem Layer
    {
      get
      {
        return m_Layer;
      }
      set
      {
        m_Layer = value;

        // Each assignment rebuilds the editor from the new layer.
        Initialize();
      }
    }


    /// <summary>
    /// The underlying layer changed; update the GUI.
    /// </summary>
    /// <param name="item"></param>
    private void LayerChanged( DataLayerItem item )
    {
      // Ignores layer notifications raised while this control is itself filling controls, and
      // stops its own assignments below from re-entering.
      if (m_Initializing)
      {
        return;
      }

      m_Initializing = true;

      if (m_Layer.HasCustomMinimum)
      {
        ctlMinimum.Text = DataLayerItem.FormatLimit(m_Layer.CustomMinimum);
      }
      else
      {
        ctlMinimum.Text = DataLayerItem.FormatLimit(m_Layer.DenormalizeValue(0));
      }

      if (m_Layer.HasCustomMaximum)
      {
        ctlMaximum.Text = DataLayerItem.FormatLimit(m_Layer.CustomMaximum);
      }
      else
      {
        ctlMaximum.Text = DataLayerItem.FormatLimit(m_Layer.DenormalizeValue(1));
      }

      // Split points
      for (int c = 0; c < m_Layer.BinCount; c++)
      {
        TextBox box = (TextBox)binSplitControls[c];

        // A focused box is left alone so the value being typed is not overwritten.
        if (!box.Focused)
        {
          // Row 0 shows the layer's lower bound; row c shows ClassSplits[c - 1], so row 2 shows
          // ClassSplits[1].
          if (c == 0)
          {
            box.Text = m_Layer.DenormalizeValue(0).ToString();
          }
          else
          {
            box.Text = m_Layer.ClassSplits[c - 1].ToString();
          }
        }

        Label deviationLabel = binDeviationLabels[c] as Label;

        // Deviation labels only carry text in standard-deviation mode and are blanked otherwise.
        if (m_Layer.DistributionMode == DistributionMode.StandardDeviation)
        {
          deviationLabel.Text = m_Layer.DeviationLabel(c);
        }
        else
        {
          deviationLabel.Text = "";
        }
      }

      ctlDistribution.Invalidate();

      m_Initializing = false;
    }



    /// <summary>
    /// Update the description boxes
    /// </summary>
    private void UpdateDescriptions()
    {
      // Re-labels every description box after the order or row count changes. m_Initializing stops
      // descriptionTextBox_TextChanged from storing these texts as names.
      m_Initializing = true;

      for (int c = 0; c < binDescriptionControls.Count; c++)
      {
        TextBox descriptionBox = binDescriptionControls[c] as TextBox;
        
        int bin = -1;

        // With Reverse, row c shows bin BinCount - c; with four classes, row 0 is bin 4 and row 3
        // is bin 1.
        if (m_Layer.Reverse)
        {
          bin = m_Layer.BinCount - c;
        }
        else
        {
          bin = c + 1;
        }

        string s;
        if (m_Layer.BinNames.TryGetValue(bin, out s))
        {
          descriptionBox.Text = s;
          // Black marks a real name and gray marks the "class N" placeholder; other handlers test
          // the colour to tell them apart.
          descriptionBox.ForeColor = Color.Black;
        }
        else
        {
          descriptionBox.Text = "class " + bin.ToString();
          descriptionBox.ForeColor = Color.Gray;
        }
      }

      m_Initializing = false;
    }


    /// <summary>
    /// Appends one class row: colour box, description, "From" label, split box and deviation label.
    /// Each goes into binGroupBox and its row list, so rows must be created in order. y is the
    /// row's top and idx its 1-based row number.
    /// </summary>
    private void CreateBinEditRow( int y, int idx, Dictionary<int, string> binNames )
    {
      // Create a colour box for this bin:
      PictureBox colorBox = new PictureBox();
      colorBox.Location = new Point(8, y - 2);
      colorBox.Size = new Size(24, 24);
      colorBox.BorderStyle = BorderStyle.FixedSingle;

      colorBox.Paint += new PaintEventHandler(colorBox_Paint);
      colorBox.Click += new EventHandler(colorBox_Click);

      binGroupBox.Controls.Add(colorBox);

      // Create a textbox for this bin's description:
      TextBox descriptionBox = new TextBox();
      descriptionBox.Location = new Point(40, y);
      descriptionBox.Size = new Size(94, 20);

      int index = -1;

      if (m_Layer.Reverse)
      {
        // Same mapping as UpdateDescriptions with row c = idx - 1; with five classes reversed, row
        // 1 shows bin 5.
        index = m_Layer.BinCount - idx + 1;
      }
      else
      {
        index = idx;
      }

      // Text:
      string s;
      if (binNames.TryGetValue(index, out s))
      {
        descriptionBox.Text = s;
        descriptionBox.ForeColor = Color.Black;
      }
      else
      {
        descriptionBox.Text = "class " + index.ToString();
        descriptionBox.ForeColor = Color.Gray;
      }

      // Events:
      descriptionBox.GotFocus += new EventHandler(descriptionTextBox_GotFocus);
      descriptionBox.LostFocus += new EventHandler(descriptionTextBox_LostFocus);
      descriptionBox.TextChanged += new EventHandler(descriptionTextBox_TextChanged);

      binGroupBox.Controls.Add(descriptionBox);
      binDescriptionControls.Add(descriptionBox);

      // Create a split point for categorical data, when used;
      Label fromLabel = new Label();
      fromLabel.Location = new Point(148, y + 2);
      fromLabel.Size = new Size(38, 20);
      fromLabel.Text = I18n.Text("From");

      binGroupBox.Controls.Add(fromLabel);
      binFromLabels.Add(fromLabel);

      TextBox splitPoint = new TextBox();
      splitPoint.Location = new Point(188, y);
      splitPoint.Size = new Size(56, 20);

      // Events:
      splitPoint.TextChanged += new EventHandler(fromTextBox_TextChanged);
      splitPoint.LostFocus += new EventHandler(fromTextBox_LostFocus);

      binGroupBox.Controls.Add(splitPoint);
      binSplitControls.Add(splitPoint);

      // The first row's lower value is the layer's lower bound and cannot be edited; later rows
      // take split point idx - 1 from binContinuous1.
      if (idx == 1)
      {
        splitPoint.Enabled = false;
        splitPoint.Text = m_Layer.DenormalizeValue(0).ToString();
      }
      else
      {
        splitPoint.Text = binContinuous1.SplitPoint(idx - 1).ToString();
      }

      // The colour box joins its list only here; a paint before this finds index -1 in
      // colorBox_Paint and draws nothing.
      binColorControls.Add(colorBox);

      // Create a split point descriptor label
      Label deviationLabel = new Label();
      deviationLabel.Location = new Point(250, y + 2);
      deviationLabel.Size = new Size(38, 20);

      // Outside standard-deviation mode the label starts empty until LayerChanged fills it.
      if (m_Layer.DistributionMode == DistributionMode.StandardDeviation)
      {
        deviationLabel.Text = m_Layer.DeviationLabel(idx - 1);
      }

      binGroupBox.Controls.Add(deviationLabel);
      binDeviationLabels.Add(deviationLabel);
    }


    /// <summary>
    /// Removes the last row. Control.Dispose also detaches each control from binGroupBox, and the
    /// list entries are dropped at the same index to keep the lists parallel.
    /// </summary>
    private void RemoveBinEditRow()
    {
      int idx = binColorControls.Count - 1;

      PictureBox colorControl = binColorControls[idx] as PictureBox;
      TextBox splitControl = binSplitControls[idx] as TextBox;
      TextBox descriptionControl = binDescriptionControls[idx] as TextBox;
      Label fromLabel = binFromLabels[idx] as Label;

      // Checked separately so a missing deviation label does not stop the rest of the row from
      // being removed.
      if (idx < binDeviationLabels.Count)
      {
        Label deviationLabel = binDeviationLabels[idx] as Label;

        deviationLabel.Dispose();

        binDeviationLabels.RemoveAt(idx);
      }

      colorControl.Dispose();
      splitControl.Dispose();
      descriptionControl.Dispose();
      fromLabel.Dispose();

      binColorControls.RemoveAt(idx);
      binSplitControls.RemoveAt(idx);
      binDescriptionControls.RemoveAt(idx);
      binFromLabels.RemoveAt(idx);
    }

    #region COLOR MANAGEMENT

    /// <summary>
    /// Convert the external index to the internal bin index.
    /// </summary>
    /// <param name="idx">External index.</param>
    /// <returns>Internal bin index.</returns>
    private int IndexToColorIndex( int idx )
    {
      // Maps a row to its colour slot. Reversed with five classes, row 0 uses colour 4 and row 4
      // uses colour 0.
      if (m_Layer.Reverse)
      {
        return ((m_Layer.BinCount) - idx) - 1;
      }
      else
      {
        return idx;
      }
    }


    /// <summary>
    /// Edit the bin colour.
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    private bool EditBinColor( int idx )
    {
      using ColorDialog dlg = new ColorDialog();

      dlg.Color = binColors[IndexToColorIndex(idx)];

      ColourManager.InitColorPicker(dlg);

      // Only an accepted dialog commits the picker state and changes the colour; cancelling
      // returns false and leaves everything as it was.
      if (DialogResult.OK == dlg.ShowDialog())
      {
        ColourManager.CommitColorPicker(dlg);

        // Changed; update the underlying array to keep
        // things in sync:
        binColors[IndexToColorIndex(idx)] = dlg.Color;

        return true;
      }

      return false;
    }
    #endregion

    #region GUI EVENTS

    private void colorBox_Paint( object sender, PaintEventArgs e )
    {
      PictureBox pictureBox = sender as PictureBox;

      int index = binColorControls.IndexOf(pictureBox);

      // Skips boxes not yet in the list (index -1) and rows with no colour in the current list.
      if ((index < 0) || (index >= binColors.Count))
      {
        return;
      }

      using (SolidBrush brush = new SolidBrush(binColors[IndexToColorIndex(index)]))
      {
        e.Graphics.FillRectangle(brush, 0, 0, pictureBox.Width, pictureBox.Height);
      }
    }


    private void colorBox_Click( object sender, EventArgs e )
    {
      PictureBox pictureBox = sender as PictureBox;

      int index = binColorControls.IndexOf(pictureBox);

      // On a changed colour, only this box is repainted and the layer is told to update.
      if (EditBinColor(index))
      {
        pictureBox.Invalidate();

        m_Layer.UpdateLayer();
      }
    }


    private void descriptionTextBox_GotFocus( object sender, EventArgs e )
    {
      TextBox textBox = sender as TextBox;

      // Focusing a placeholder clears it for typing. Setting Text raises
      // descriptionTextBox_TextChanged, which stores an empty name until LostFocus puts the
      // placeholder back.
      if (textBox.ForeColor == Color.Gray)
      {
        textBox.ForeColor = Color.Black;
        textBox.Text = "";
      }
    }


    private void descriptionTextBox_LostFocus( object sender, EventArgs e )
    {
      TextBox textBox = sender as TextBox;
      int index = binDescriptionControls.IndexOf(textBox);

      // An emptied box reverts to gray "class N". That text raises TextChanged, which removes the
      // bin's entry from BinNames.
      if (textBox.Text.Length == 0)
      {
        textBox.ForeColor = Color.Gray;

        int bin;
        if (m_Layer.Reverse)
        {
          bin = m_Layer.BinCount - index;
        }
        else
        {
          bin = index + 1;
        }

        textBox.Text = "class " + bin.ToString();
      }
    }


    /// <summary>
    /// Called when binContinuous1 moves split idx, which is a row index into binSplitControls. The
    /// box is updated under bInSplitChange and Changed is raised.
    /// </summary>
    private void binContinuous1_SplitChanged( int idx, float newValue )
    {
      TextBox splitPointBox = binSplitControls[idx] as TextBox;

      bInSplitChange = true;
      splitPointBox.Text = newValue.ToString();
      bInSplitChange = false;

      FireChanged();
    }


    private void fromTextBox_TextChanged( object sender, EventArgs e )
    {
      // Check the 'reentrancy flags':
      if ((bInSplitChange == true) || (m_Initializing == true))
      {
        return;
      }

      TextBox textBox = sender as TextBox;
      int idx = binSplitControls.IndexOf(textBox);

      float newValue = 0.0f;

      // Row 0 is the fixed lower bound and has no movable split.
      if (idx == 0)
      {
        return;
      }

      try
      {
        newValue = float.Parse(textBox.Text);
      }
      catch
      {
        // Text that does not parse as a float (empty, "-" or partial input) is ignored until it
        // does.
        return;
      }

      // Move the split point
      binContinuous1.ChangeSplitPoint(idx, newValue, false, false);

      // A typed split marks the distribution as custom.
      ctlDistribution.SetDistribution(DistributionMode.Custom);

      FireChanged();
    }

    private void fromTextBox_LostFocus( object sender, EventArgs e )
    {
      TextBox splitBox = sender as TextBox;
      int idx = binSplitControls.IndexOf(splitBox);

      // On leaving a split box, the text is rewritten with the value binContinuous1 holds, which
      // also raises Changed.
      if (idx > 0)
      {
        binContinuous1_SplitChanged(idx, binContinuous1.SplitPoint(idx));
      }
    }

    private void ctlOK_Click( object sender, EventArgs e )
    {
      Dictionary<int, string> names = new Dictionary<int, string>();

      // Update layer name
      this.LayerName = ctlLayerName.Text;

      // Update class names
      for (int c = 0; c < binDescriptionControls.Count; c++)
      {
        TextBox descriptionBox = binDescriptionControls[c] as TextBox;

        if (descriptionBox.ForeColor == Color.Black)
        {
          names[c + 1] = descriptionBox.Text;
        }
      }

      m_Layer.BinNames = names;
    }


    private void ctlCropLower_CheckedChanged( object sender, EventArgs e )
    {
      if (m_Initializing == false)
      {
        UpdateCropping();
      }
    }

    private void ctlCropUpper_CheckedChanged( object sender, EventArgs e )
    {
      if (m_Initializing == false)
      {
        UpdateCropping();
      }
    }

    private void ctlCropLowerValue_TextChanged( object sender, EventArgs e )
    {
      if (m_Initializing == false)
      {
        UpdateCropping();
      }
    }

    private void ctlCropUpperValue_TextChanged( object sender, System.EventArgs e )
    {
      if (m_Initializing == false)
      {
        UpdateCropping();
      }
    }


    /// <summary>
    /// Reads both crop settings into the layer, raises Changed and redraws binContinuous1. Each
    /// side is parsed on its own; text that does not parse, including the empty text Initialize
    /// sets when cropping is off, turns that side's cropping off even when its box is checked.
    /// </summary>
    private void UpdateCropping()
    {
      // Enables or disables text code
      ctlCropLowerValue.Enabled = ctlCropLower.Checked;
      ctlCropUpperValue.Enabled = ctlCropUpper.Checked;

      try
      {
        float newVal = float.Parse(ctlCropLowerValue.Text);

        m_Layer.CropLower = ctlCropLower.Checked;

        m_Layer.CropLowerValue = newVal;
      }
      catch
      {
        m_Layer.CropLower = false;
      }

      try
      {
        float newVal = float.Parse(ctlCropUpperValue.Text);

        m_Layer.CropUpper = ctlCropUpper.Checked;

        m_Layer.CropUpperValue = newVal;
      }
      catch
      {
        m_Layer.CropUpper = false;
      }

      if (Changed != null)
      {
        Changed(m_Layer);
      }

      binContinuous1.Invalidate();
    }

    /// <summary>
    /// Order matters: the layer gets the new count first, then the colour list and binContinuous1
    /// are refreshed, then rows are added or removed. Last, descriptions and split boxes are
    /// refilled through LayerChanged.
    /// </summary>
    private void ctlBinCount_SelectedIndexChanged( object sender, EventArgs e )
    {
      if (m_Initializing)
      {
        return;
      }

      if (ctlBinCount.SelectedIndex >= 0)
      {
        // Update the simple stuff
        int count = int.Parse(ctlBinCount.SelectedItem as string);

        if (count != m_Layer.BinCount)
        {
          m_Layer.BinCount = count;
          this.Height = 336 + count * 28;

          binColors = m_Layer.Colors;
          binContinuous1.LayerItem = m_Layer;

          // Invalidate all the color controls:
          foreach (PictureBox pictureBox in binColorControls)
          {
            pictureBox.Invalidate();
          }
        }

        // Redraw the bin controls:
        m_Initializing = true;
        
        // Going from three to five classes creates rows 4 and 5 at y 334 and 362.
        while (binColorControls.Count < count)
        {
          int position = binColorControls.Count;
          
          CreateBinEditRow(250 + position * 28, position + 1, m_Layer.BinNames);
        }

        while (binColorControls.Count > count)
        {
          RemoveBinEditRow();
        }

        // Lowered before UpdateDescriptions and LayerChanged, which raise and test the flag
        // themselves.
        m_Initializing = false;
        UpdateDescriptions();

        LayerChanged(m_Layer);
      }

      // If in custom ranges, revert to even range split:
      if (m_Layer.DistributionMode == DistributionMode.Custom)
      {
        ctlDistribution.SetDistribution(DistributionMode.EvenInterval);
      }

      // Notify of the change event
      FireChanged();

      m_Layer.UpdateLayer();
    }


    public string LayerName
    {
      get
      {
        return this.ctlLayerName.Text;
      }
      set
      {
        this.ctlLayerName.Text = value;
      }
    }


    private void FireChanged()
    {
      if (Changed != null)
      {
        Changed(m_Layer);
      }
    }

    private void ctlLayerName_TextChanged( object sender, EventArgs e )
    {
      // Not guarded, so Initialize's caption assignment writes the same caption back to the layer.
      m_Layer.Caption = ctlLayerName.Text;
    }

    private void ctlBinReverse_CheckedChanged( object sender, EventArgs e )
    {
      if (m_Initializing)
      {
        return;
      }

      // Flipping the order changes the row-to-colour and row-to-bin mappings, so colour boxes are
      // repainted and descriptions re-labelled.
      m_Layer.Reverse = ctlBinReverse.Checked;

      if (Changed != null)
      {
        Changed(m_Layer);
      }

      // Refresh the colours:
      foreach (PictureBox pictureBox in binColorControls)
      {
        pictureBox.Invalidate();
      }

      this.UpdateDescriptions();
    }

    private void ctlBoundsFunction_SelectedIndexChanged( object sender, EventArgs e )
    {
      // Not guarded by m_Initializing, so the selection made in Initialize also sets CroppingMode
      // and raises Changed. Index 0 discards values and index 1 truncates them; the checkbox
      // captions are switched to match.
      if (ctlBoundsFunction.SelectedIndex == 0)
      {
        ctlCropLower.Text = I18n.Text("Discard values <=");
        ctlCropUpper.Text = I18n.Text("Discard values >");

        m_Layer.CroppingMode = CropMode.DiscardData;
      }
      else
      {
        ctlCropLower.Text = I18n.Text("Truncate values <");
        ctlCropUpper.Text = I18n.Text("Truncate values >");

        m_Layer.CroppingMode = CropMode.TruncateData;
      }

      if (Changed != null)
      {
        Changed(m_Layer);
      }

      binContinuous1.Invalidate();
    }

    private void descriptionTextBox_TextChanged( object sender, EventArgs e )
    {
      if (m_Initializing)
      {
        return;
      }

      TextBox textBox = sender as TextBox;

      int bin;
      if (m_Layer.Reverse)
      {
        bin = m_Layer.BinCount - binDescriptionControls.IndexOf(textBox);
      }
      else
      {
        bin = binDescriptionControls.IndexOf(textBox) + 1;
      }

      string newText = textBox.Text;

      // Text equal to the placeholder counts as no name, so typing exactly "class 3" for bin 3
      // removes its stored name.
      if (newText == "class " + bin.ToString())
      {
        if (m_Layer.BinNames.ContainsKey(bin))
        {
          m_Layer.BinNames.Remove(bin);
        }
      }
      else
      {
        m_Layer.BinNames[bin] = newText;
      }
    }

    private void btnCategorical_Click( object sender, EventArgs e )
    {
      m_Layer.SwitchToCategorical();

      // The layer is switched first, then TypeChanged lets the owner react to the new type.
      if (TypeChanged != null)
      {
        TypeChanged(m_Layer);
      }
    }



    private void ctlColors_SelectedIndexChanged( object sender, EventArgs e )
    {
      // The palette is applied to the layer, then colours are re-read and all boxes repainted.
      ColourManager.ChangedComboBox(ctlColors, m_Layer);

      this.binColors = m_Layer.Colors;

      foreach (PictureBox pictureBox in binColorControls)
      {
        pictureBox.Invalidate();
      }
    }

    #endregion


    private void btnSavePrimary_Click( object sender, EventArgs e )
    {
      // The layer's defaults are saved only after the user answers Yes.
      if (DialogResult.Yes == MessageBox.Show(this, I18n.Text("Are you sure you want to save these settings as the default for this layer?"),
                                              I18n.Text(Application.ProductName), MessageBoxButtons.YesNo,
                                              MessageBoxIcon.Question))
      {
        m_Layer.SaveDefault();
      }
    }

    private void btnLog_Click( object sender, EventArgs e )
    {
      MessageBox.Show(this, m_Layer.LogText, m_Layer.Caption);
    }

    private void ctlMaximum_Click( object sender, EventArgs e )
    {
      dlgGetBound dlg = new dlgGetBound();

      dlg.Text = I18n.Text("Set New Maximum");

      // The dialog is pre-filled only when a custom maximum exists.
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
          ctlMaximum.Text = m_Layer.CustomMaximum.ToString("G6");
        }
        else
        {
          ctlMaximum.Text = m_Layer.DenormalizeValue(1).ToString("G6");
        }

        FireChanged();

        m_Layer.UpdateLayer();
      }

      dlg.Dispose();
    }

    private void ctlMinimum_Click( object sender, EventArgs e )
    {
      dlgGetBound dlg = new dlgGetBound();

      dlg.Text = I18n.Text("Set New Minimum");

      // The dialog is pre-filled only when a custom minimum exists.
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
          ctlMinimum.Text = m_Layer.CustomMinimum.ToString("G6");
        }
        else
        {
          ctlMinimum.Text = m_Layer.DenormalizeValue(0).ToString("G6");
        }

        FireChanged();

        m_Layer.UpdateLayer();
      }

      dlg.Dispose();
    }

    private void btnInfo_Click( object sender, EventArgs e )
    {
      // Shows the layer's info text with its source path in a box whose text can be copied.
      CopyMessageBox.Show(this, m_Layer.SourcePath, m_Layer.Info);
    }

  }
}
