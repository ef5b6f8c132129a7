/*
 * Builds one editing row per class of a layer and writes edits straight back into that layer.
 * SetLayer creates the controls. The two lists keep them in class order, so a control's position
 * in its list gives its 0-based class index. Paint and click handlers use that index for the
 * layer's Colors, and the name handler uses it plus one as the BinNames key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Colours;

namespace PRITAVIO.Controls
{
	/// <summary>
	/// One row per class of a layer: a colour box that opens the colour picker, and the class
	/// name, written back to BinNames (1-based) as it is typed.
	/// </summary>
	public class SimpleClassEditor : System.Windows.Forms.UserControl
	{
		private PRITAVIO.Properties.ThemeGroupBox grpClasses;
		private System.ComponentModel.Container components = null;
		private DataLayerItem m_Layer;
		private List<PictureBox> binColorControls = new List<PictureBox>();
		private List<TextBox> binNameControls = new List<TextBox>();

		public SimpleClassEditor()
		{
			InitializeComponent();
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

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.grpClasses = new PRITAVIO.Properties.ThemeGroupBox();
			this.SuspendLayout();
			// 
			// grpClasses
			// 
			this.grpClasses.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.grpClasses.Location = new System.Drawing.Point(8, 0);
			this.grpClasses.Name = "grpClasses";
			this.grpClasses.Size = new System.Drawing.Size(320, 200);
			this.grpClasses.TabIndex = 0;
			this.grpClasses.TabStop = false;
			this.grpClasses.Text = "Classes";
			// 
			// SimpleClassEditor
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.grpClasses);
			this.Name = "SimpleClassEditor";
			this.Size = new System.Drawing.Size(336, 208);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The height that shows every class row: 28 pixels a row, plus the box's caption and
		/// margins.
		/// </summary>
		public int OptimalHeight
		{
			// For example, 3 classes give 3 * 28 + 32 = 116 pixels. This is only right after
			// SetLayer has filled the lists; before that it is the bare 32.
			get { return binColorControls.Count * 28 + 32; }
		}

		/// <summary>
		/// Row i is placed at y = i * 28 + 18 for the colour box and two pixels lower for the text
		/// box. For example, row 2 sits at y = 74, matching the 28-pixel step used in
		/// OptimalHeight.
		/// </summary>
		public void SetLayer(DataLayerItem layer)
		{
			m_Layer = layer;

			for (int child = 0; child < layer.BinCount; child++)
			{
				PictureBox p = new PictureBox();
				p.Location = new Point(8, child * 28 + 18);
				p.Size = new Size(24, 24);
				p.BorderStyle = BorderStyle.FixedSingle;
				p.Paint += new PaintEventHandler(colorBox_Paint);
				p.Click += new EventHandler(colorBox_Click);
				binColorControls.Add(p);
				grpClasses.Controls.Add(p);

				string name;
				// BinNames is keyed from 1, so row 0 reads key 1. A class with no stored name
				// shows "Class n" in its box without writing anything back.
				if (!layer.BinNames.TryGetValue(child + 1, out name))
					name = "Class " + (child + 1);

				TextBox t = new TextBox();
				t.Location = new Point(40, child * 28 + 20);
				t.Size = new Size(200, 20);
				t.Text = name;
				// The handler is attached after Text is set, so filling in the initial name
				// neither writes to BinNames nor marks the project dirty.
				t.TextChanged += new EventHandler(nameBox_TextChanged);
				binNameControls.Add(t);
				grpClasses.Controls.Add(t);
			}
		}

		private void colorBox_Paint(object sender, PaintEventArgs e)
		{
			PictureBox p = sender as PictureBox;
			// The box's index in binColorControls is its class index in m_Layer.Colors, and the
			// whole box is filled with that colour.
			int idx = binColorControls.IndexOf(p);
			e.Graphics.FillRectangle(new SolidBrush(m_Layer.Colors[idx]), 0, 0, p.Width, p.Height);
		}

		private void colorBox_Click(object sender, EventArgs e)
		{
			PictureBox p = sender as PictureBox;
			// The box is repainted only when EditBinColor returns true, that is, when the colour
			// was changed.
			if (ColourManager.EditBinColor(m_Layer, m_Layer.Colors, binColorControls.IndexOf(p)))
				p.Invalidate();
		}

		private void nameBox_TextChanged(object sender, EventArgs e)
		{
			TextBox t = sender as TextBox;
			// Each keystroke stores the whole text under the 1-based class key and marks the main
			// window dirty, so an empty box stores an empty name.
			m_Layer.BinNames[binNameControls.IndexOf(t) + 1] = t.Text;
			VisualModel.MainWnd.MarkDirty();
		}
	}
}
