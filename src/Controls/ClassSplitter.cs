/*
 * Shows one editable row per class bin of a DataLayerItem: a colour swatch, a description box, a
 * "From" box holding the bin's lower bound, and a deviation label. Setting Layer removes any old
 * rows, subscribes LayerChanged to the layer's Changed event and builds one row per bin.
 * LayerChanged then adds or removes rows at the end until they match BinCount, and refreshes the
 * split values and swatches. The five row lists run in parallel, so index i in each holds a
 * control of row i; rows are only appended or removed from the end. Description edits are written
 * into the layer's BinNames, and colour edits into its Colors list, followed by UpdateLayer.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using PRITAVIO.Data;
using PRITAVIO.Colours;
using System.Collections.Generic;

namespace PRITAVIO.Controls
{
    public class ClassSplitter : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Layer being edited; null until Layer is assigned, and every handler below dereferences
        /// it.
        /// </summary>
        private DataLayerItem m_Layer;

        /// <summary>
        /// Swatch boxes, one per row; its Count is taken as the number of rows present.
        /// </summary>
        private ArrayList binColorControls;
        private ArrayList binDescriptionControls;
        private ArrayList binFromLabels;
        private ArrayList binDeviationLabels;
        private ArrayList binSplitControls;

        /// <summary>
        /// Guard flag checked by fromTextBox_TextChanged, which returns at once while it is set.
        /// </summary>
        bool bInSplitChange;
        /// <summary>
        /// True while Layer builds its rows, so TextChanged events raised by filling the split
        /// boxes are ignored.
        /// </summary>
        bool m_Initializing = false;

        /// <summary>
        /// The exact delegate instance subscribed to m_Layer.Changed, kept so that same instance
        /// can be unsubscribed later.
        /// </summary>
        DataLayerChanged m_ChangedEvent = null;

        public ClassSplitter()
        {
            InitializeComponent();
            binColorControls = new ArrayList();
            binDescriptionControls = new ArrayList();
            binSplitControls = new ArrayList();
            binFromLabels = new ArrayList();
            binDeviationLabels = new ArrayList();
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

            // Unsubscribes even when disposing is false, so a layer that outlives this control
            // stops calling LayerChanged on it.
            if (m_ChangedEvent != null)
            {
                m_Layer.Changed -= m_ChangedEvent;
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
            this.Name = "ClassSplitter";
            this.Size = new System.Drawing.Size(272, 432);
            this.Load += new System.EventHandler(this.ClassSplitter_Load);

        }
        #endregion

        private void ClassSplitter_Load(object sender, System.EventArgs e)
        {

        }

        #region Layer Property Functions

        /// <summary>
        /// Keeps the rows in step with the layer after it changes. For example, going from 3 bins
        /// to 5 appends rows at y = 4 + 3*28 = 88 and 116 with 1-based indexes 4 and 5, while going
        /// to 2 removes the last row. Split boxes that have focus are skipped so text the user is
        /// typing is not overwritten. Each swatch is invalidated because colours or Reverse may
        /// have changed.
        /// </summary>
        private void LayerChanged(DataLayerItem item)
        {
            int needBins = m_Layer.BinCount;
            while (binColorControls.Count < needBins)
            {
                int count = binColorControls.Count;
                CreateBinEditRow(4 + count * 28, count + 1, m_Layer.BinNames);
            }
            while (binColorControls.Count > needBins)
            {
                RemoveBinEditRow();
            }
            for (int i = 0; i < m_Layer.BinCount; i++)
            {
                TextBox b = (TextBox)binSplitControls[i];
                if (!b.Focused)
                {
                    // Row 0 has no split of its own and shows the layer's denormalized 0.0, while
                    // row i shows ClassSplits[i - 1], the boundary between bins i - 1 and i.
                    if (i == 0)
                        b.Text = m_Layer.DenormalizeValue(0.0f).ToString();
                    else
                        b.Text = m_Layer.ClassSplits[i - 1].ToString();
                }
                ((PictureBox)binColorControls[i]).Invalidate();
            }
        }

        #region external control members

        public DataLayerItem Layer
        {
            get { return m_Layer; }
            set
            {
                // The previous layer's handler and rows go before the new layer's are added.
                if (m_ChangedEvent != null)
                    m_Layer.Changed -= m_ChangedEvent;
                m_ChangedEvent = null;
                while (binColorControls.Count > 0)
                    RemoveBinEditRow();
                m_Layer = value;
                if (m_Layer != null)
                {
                    // Rows are built only after subscribing, and m_Initializing is raised around
                    // the build so split TextChanged handlers do nothing while the boxes are
                    // filled.
                    m_ChangedEvent = new DataLayerChanged(LayerChanged);
                    m_Layer.Changed += m_ChangedEvent;
                    m_Initializing = true;
                    for (int i = 0; i < m_Layer.BinCount; i++)
                    {
                        CreateBinEditRow(4 + i * 28, i + 1, m_Layer.BinNames);
                    }
                    m_Initializing = false;
                }

            }
        }
        #endregion
        #endregion

        #region Bin Editing Functions for Bin Editor functions

        /// <summary>
        /// Appends one row of controls. y is the row's top in pixels and idx is the 1-based bin
        /// number used for BinNames keys and the placeholder text. Each control is appended to its
        /// list, so idx must equal the current row count plus one to keep the lists aligned.
        /// m_Layer must be set, because it supplies the split and deviation values.
        /// </summary>
        private void CreateBinEditRow(int y, int idx, Dictionary<int, string> binNames)
        {
            PictureBox box = new PictureBox();
            box.Location = new Point(8, y - 2);
            box.Size = new Size(24, 24);
            box.BorderStyle = BorderStyle.Fixed3D;
            box.Paint += new PaintEventHandler(this.colorBox_Paint);
            box.Click += new EventHandler(this.colorBox_Click);
            this.Controls.Add(box);

            TextBox txt = new TextBox();
            txt.Location = new Point(40, y);
            txt.Size = new Size(94, 20);
            // Text is set before TextChanged is hooked, so filling in a stored name or the
            // placeholder writes nothing back to BinNames.
            string desc;
            if (binNames.TryGetValue(idx, out desc))
            {
                txt.Text = desc;
                txt.ForeColor = Color.Black;
            }
            else
            {
                // A gray "class N" is the placeholder shown for bins without a stored name. The
                // description handlers detect it by its gray colour and by this exact text.
                txt.Text = "class " + idx.ToString();
                txt.ForeColor = Color.Gray;
            }
            txt.GotFocus += new EventHandler(this.descriptionTextBox_GotFocus);
            txt.LostFocus += new EventHandler(this.descriptionTextBox_LostFocus);
            txt.TextChanged += new EventHandler(this.descriptionTextBox_TextChanged);
            this.Controls.Add(txt);
            binDescriptionControls.Add(txt);


            Label lbl = new Label();
            lbl.Location = new Point(148, y + 2);
            lbl.Size = new Size(38, 20);
            lbl.Text = "From";
            this.Controls.Add(lbl);
            binFromLabels.Add(lbl);

            TextBox split = new TextBox();
            split.Location = new Point(188, y);
            split.Size = new Size(56, 20);
            split.TextChanged += new EventHandler(this.fromTextBox_TextChanged);
            split.LostFocus += new EventHandler(this.fromTextBox_LostFocus);
            this.Controls.Add(split);
            binSplitControls.Add(split);



            // The first bin's lower bound is fixed at the denormalized 0.0, so its box is
            // disabled. Bin idx >= 2 shows ClassSplits[idx - 2]; for example, row 3 shows
            // ClassSplits[1].
            if (idx == 1)
            {
                split.Enabled = false;
                split.Text = m_Layer.DenormalizeValue(0.0f).ToString();
            }
            else
                split.Text = m_Layer.ClassSplits[idx - 2].ToString();

            binColorControls.Add(box);

            Label deviation = new Label();
            deviation.Location = new Point(250, y + 2);
            deviation.Size = new Size(38, 20);
            // The label is created for every row so the lists stay parallel, but it only gets text
            // in StandardDeviation mode, using the 0-based row index.
            if (m_Layer.DistributionMode == DistributionMode.StandardDeviation)
                deviation.Text = m_Layer.DeviationLabel(idx - 1);
            this.Controls.Add(deviation);
            binDeviationLabels.Add(deviation);
        }

        /// <summary>
        /// Disposes and removes the last row's controls from every list. It must not be called with
        /// no rows, because last would be -1.
        /// </summary>
        private void RemoveBinEditRow()
        {
            int last = binColorControls.Count - 1;
            PictureBox swatch = binColorControls[last] as PictureBox;
            TextBox split = binSplitControls[last] as TextBox;
            TextBox description = binDescriptionControls[last] as TextBox;
            Label from = binFromLabels[last] as Label;
            if (last < binDeviationLabels.Count)
            {
                (binDeviationLabels[last] as Label).Dispose();
                binDeviationLabels.RemoveAt(last);
            }

            swatch.Dispose();
            split.Dispose();
            description.Dispose();
            from.Dispose();

            binColorControls.RemoveAt(last);
            binSplitControls.RemoveAt(last);
            binDescriptionControls.RemoveAt(last);
            binFromLabels.RemoveAt(last);
        }


        /// <summary>
        /// Fills the swatch with the colour of its row, mapped through IndexToColorIndex so a
        /// reversed layer paints its colours in reverse order.
        /// </summary>
        private void colorBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            List<Color> colors = m_Layer.Colors;
            PictureBox box = sender as PictureBox;
            int idx = binColorControls.IndexOf(box);
            using (SolidBrush brush = new SolidBrush(colors[IndexToColorIndex(idx)]))
                e.Graphics.FillRectangle(brush, 0, 0, box.Width, box.Height);

        }

        /// <summary>
        /// Only a confirmed dialog triggers a repaint and UpdateLayer; a cancelled one changes
        /// nothing.
        /// </summary>
        private void colorBox_Click(object sender, System.EventArgs e)
        {
            PictureBox box = sender as PictureBox;
            int idx = binColorControls.IndexOf(box);
            if (EditBinColor(idx))
            {
                box.Invalidate();
                m_Layer.UpdateLayer();
            }
        }

        /// <summary>
        /// Focusing a gray placeholder clears it for typing. Setting Text to "" raises TextChanged,
        /// which stores "" as the bin's name until focus leaves.
        /// </summary>
        private void descriptionTextBox_GotFocus(object sender, System.EventArgs e)
        {
            TextBox b = sender as TextBox;
            if (b.ForeColor == Color.Gray)
            {
                b.ForeColor = Color.Black;
                b.Text = "";
            }
        }

        /// <summary>
        /// On leaving an empty box, the gray placeholder is restored. That raises TextChanged
        /// again, which removes the bin's BinNames entry because the text matches "class N".
        /// </summary>
        private void descriptionTextBox_LostFocus(object sender, System.EventArgs e)
        {
            TextBox b = sender as TextBox;
            int idx = binDescriptionControls.IndexOf(b);
            if (b.Text.Length == 0)
            {
                b.ForeColor = Color.Gray;
                b.Text = "class " + (idx + 1).ToString();
            }
        }

        /// <summary>
        /// Mirrors each edit into m_Layer.BinNames under the 1-based bin number. Text equal to the
        /// placeholder removes the entry rather than storing it, so typing exactly "class 2" in row
        /// 2 also clears that name.
        /// </summary>
        private void descriptionTextBox_TextChanged(object sender, System.EventArgs e)
        {
            TextBox b = sender as TextBox;
            int idx = binDescriptionControls.IndexOf(b) + 1;
            string t = b.Text;
            if (t == "class " + idx.ToString())
            {
                if (m_Layer.BinNames.ContainsKey(idx))
                    m_Layer.BinNames.Remove(idx);
            }
            else
                m_Layer.BinNames[idx] = t;



        }


        private void fromTextBox_TextChanged(object sender, System.EventArgs e)
        {
            if (bInSplitChange || m_Initializing)
                return;
            TextBox b = sender as TextBox;
            int idx = binSplitControls.IndexOf(b);
            if (idx == 0)
                return;
            try
            {
                float.Parse(b.Text);
            }
            catch
            {
            }
        }

        private void fromTextBox_LostFocus(object sender, System.EventArgs e)
        {
            TextBox b = sender as TextBox;
            int idx = binSplitControls.IndexOf(b);
        }

        /// <summary>
        /// Maps a row to its slot in m_Layer.Colors. With Reverse set and BinCount 5, row 0 uses
        /// colour 4 and row 4 uses colour 0; otherwise the index is unchanged.
        /// </summary>
        private int IndexToColorIndex(int idx)
        {
            if (m_Layer.Reverse)
                return m_Layer.BinCount - idx - 1;
            else
                return idx;
        }

        /// <summary>
        /// Opens a colour dialog preset to the row's current colour, with
        /// ColourManager.InitColorPicker called before it is shown. On OK it calls
        /// ColourManager.CommitColorPicker, writes the chosen colour into the list returned by
        /// m_Layer.Colors and returns true. On any other result it returns false and writes
        /// nothing.
        /// </summary>
        private bool EditBinColor(int idx)
        {
            List<Color> colors = m_Layer.Colors;
            using ColorDialog dlg = new ColorDialog();
            dlg.Color = colors[IndexToColorIndex(idx)];
            ColourManager.InitColorPicker(dlg);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                ColourManager.CommitColorPicker(dlg);
                colors[IndexToColorIndex(idx)] = dlg.Color;
                return true;
            }
            return false;
        }

        #endregion
    }
}
