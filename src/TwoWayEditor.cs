/*
 * Binds a two-way layer to its editing controls. Setting Layer copies the caption and the axis
 * choices into the controls under the bInLoad guard. User edits write back into the layer and
 * raise Changed. The two axis boxes index straight into m_Layers, and ctlMap paints the layer's
 * class grid with the axis colours as legends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Properties;

namespace PRITAVIO
{
	/// <summary>
	/// Property panel of a two-way layer: its name, the X and Y axis layers, and a picture of the
	/// class map, which Edit... opens in EditMultiLayer. Layers is set before Layer; combo box
	/// rows follow the order of Layers.
	/// </summary>
	public class TwoWayEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox ctlLayerName;
		private ThemeGroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox ctlXAxis;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox ctlYAxis;
		private ThemeGroupBox groupBox2;
		private System.Windows.Forms.PictureBox ctlMap;
		private System.Windows.Forms.Button btnEdit;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Raised with the edited layer after each user edit and after the Edit dialog closes,
		/// never while the controls are being loaded.
		/// </summary>
		public LayerChangedEvent Changed;
		private List<DataLayerItem> m_Layers;
		private DataLayerItem m_Layer;
		/// <summary>
		/// True while the code itself sets control values, so the change handlers neither write
		/// back nor raise Changed.
		/// </summary>
		private bool bInLoad = false;

		public TwoWayEditor()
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
			this.label3 = new System.Windows.Forms.Label();
			this.ctlLayerName = new System.Windows.Forms.TextBox();
			this.groupBox1 = new PRITAVIO.Properties.ThemeGroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ctlXAxis = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ctlYAxis = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new PRITAVIO.Properties.ThemeGroupBox();
			this.ctlMap = new System.Windows.Forms.PictureBox();
			this.btnEdit = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 11);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 23);
			this.label3.TabIndex = 20;
			this.label3.Text = "Layer name:";
			// 
			// ctlLayerName
			// 
			this.ctlLayerName.Location = new System.Drawing.Point(88, 8);
			this.ctlLayerName.Name = "ctlLayerName";
			this.ctlLayerName.Size = new System.Drawing.Size(120, 20);
			this.ctlLayerName.TabIndex = 21;
			this.ctlLayerName.Text = "newLayer1";
			this.ctlLayerName.TextChanged += new System.EventHandler(this.ctlLayerName_TextChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.ctlYAxis);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.ctlXAxis);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(8, 40);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(320, 80);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Variables";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "X-Axis:";
			// 
			// ctlXAxis
			// 
			this.ctlXAxis.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ctlXAxis.Location = new System.Drawing.Point(72, 13);
			this.ctlXAxis.Name = "ctlXAxis";
			this.ctlXAxis.Size = new System.Drawing.Size(240, 21);
			this.ctlXAxis.TabIndex = 1;
			this.ctlXAxis.SelectedIndexChanged += new System.EventHandler(this.ctlXAxis_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Y-Axis:";
			// 
			// ctlYAxis
			// 
			this.ctlYAxis.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ctlYAxis.Location = new System.Drawing.Point(72, 45);
			this.ctlYAxis.Name = "ctlYAxis";
			this.ctlYAxis.Size = new System.Drawing.Size(240, 21);
			this.ctlYAxis.TabIndex = 3;
			this.ctlYAxis.SelectedIndexChanged += new System.EventHandler(this.ctlYAxis_SelectedIndexChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btnEdit);
			this.groupBox2.Controls.Add(this.ctlMap);
			this.groupBox2.Location = new System.Drawing.Point(8, 128);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(320, 248);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Two-way map";
			// 
			// ctlMap
			// 
			this.ctlMap.Location = new System.Drawing.Point(8, 16);
			this.ctlMap.Name = "ctlMap";
			this.ctlMap.Size = new System.Drawing.Size(304, 192);
			this.ctlMap.TabIndex = 0;
			this.ctlMap.TabStop = false;
			this.ctlMap.Paint += new System.Windows.Forms.PaintEventHandler(this.ctlMap_Paint);
			// 
			// btnEdit
			// 
			this.btnEdit.Location = new System.Drawing.Point(237, 216);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(75, 23);
			this.btnEdit.TabIndex = 1;
			this.btnEdit.Text = "Edit...";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// TwoWayEditor
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.ctlLayerName);
			this.Controls.Add(this.label3);
			this.Name = "TwoWayEditor";
			this.Size = new System.Drawing.Size(336, 384);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public List<DataLayerItem> Layers
		{
			// Rows are appended without clearing, so setting this again doubles the rows while the
			// indexes refer only to the new list.
			set
			{
				m_Layers = value;
				foreach (DataLayerItem item in m_Layers)
				{
					ctlXAxis.Items.Add(item.Caption);
					ctlYAxis.Items.Add(item.Caption);
				}
			}
		}

		public DataLayerItem Layer
		{
			set
			{
				m_Layer = value;
				bInLoad = true;
				ctlLayerName.Text = m_Layer.Caption;
				ShowAxes();
				bInLoad = false;
			}
		}

		private void ShowAxes()
		{
			// IndexOf gives -1 for a missing axis, which leaves the box empty.
			ctlXAxis.SelectedIndex = m_Layers.IndexOf(m_Layer.XAxis);
			ctlYAxis.SelectedIndex = m_Layers.IndexOf(m_Layer.YAxis);
			ctlMap.Invalidate();
		}

		private void FireChanged()
		{
			if (Changed != null)
				Changed(m_Layer);
		}

		private void ctlLayerName_TextChanged(object sender, System.EventArgs e)
		{
			if (bInLoad) return;
			m_Layer.Caption = ctlLayerName.Text;
			FireChanged();
		}

		private void ctlXAxis_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (bInLoad || ctlXAxis.SelectedIndex < 0) return;
			// Row i is m_Layers[i] because both boxes were filled from m_Layers in the same order.
			m_Layer.XAxis = m_Layers[ctlXAxis.SelectedIndex];
			ctlMap.Invalidate();
			FireChanged();
		}

		private void ctlYAxis_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (bInLoad || ctlYAxis.SelectedIndex < 0) return;
			m_Layer.YAxis = m_Layers[ctlYAxis.SelectedIndex];
			ctlMap.Invalidate();
			FireChanged();
		}

		/// <summary>
		/// EditMultiLayer changes the layer as it goes, so Cancel keeps the edits too; OK also
		/// takes the name typed there.
		/// </summary>
		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			// The dialog gets its own copy of the list but the same layer object, along with
			// ctlMap.
			EditMultiLayer dlg = new EditMultiLayer(new ArrayList(m_Layers), m_Layer, ctlMap);
			dlg.LayerName = m_Layer.Caption;
			if (dlg.ShowDialog(this) == DialogResult.OK)
				m_Layer.Caption = dlg.LayerName;

			// Reloads the name and axes under the guard, then raises Changed once whatever the
			// dialog result.
			bInLoad = true;
			ctlLayerName.Text = m_Layer.Caption;
			ShowAxes();
			bInLoad = false;
			FireChanged();
		}

		/// <summary>
		/// Cells as DrawToPalette draws them: Map[x, y] is a 1-based class colour, row 0 at the
		/// top; the Y axis colours run bottom-up on the left and the X axis colours below.
		/// </summary>
		private void ctlMap_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (m_Layer == null || m_Layer.XAxis == null || m_Layer.YAxis == null)
				return;

			Graphics g = e.Graphics;
			int nx = m_Layer.XAxis.BinCount;
			int ny = m_Layer.YAxis.BinCount;
			// One extra column and one extra row hold the Y and X legends, and 8 pixels are kept
			// spare. With a 304×192 box, 4 X bins and 3 Y bins, cell = min(296/5, 184/4) = min(59,
			// 46) = 46.
			int cell = Math.Min((ctlMap.Width - 8) / (nx + 1), (ctlMap.Height - 8) / (ny + 1));
			int[,] map = m_Layer.Map;
			List<Color> colors = m_Layer.Colors;

			for (int i = 0; i < nx; i++)
			{
				for (int j = 0; j < ny; j++)
				{
					Rectangle r = new Rectangle(cell + 4 + i * cell, j * cell, cell, cell);
					// A map value of zero means no class; that cell is left unfilled with only its
					// frame drawn.
					if (map[i, j] > 0)
						g.FillRectangle(new SolidBrush(colors[map[i, j] - 1]), r);
					g.DrawRectangle(Pens.Black, r);
				}
				// The X legend sits 4 pixels below the grid, each swatch aligned with its column.
				Rectangle rx = new Rectangle(cell + 4 + i * cell, ny * cell + 4, cell, cell);
				g.FillRectangle(new SolidBrush(m_Layer.XAxis.Colors[i]), rx);
				g.DrawRectangle(Pens.Black, rx);
			}
			for (int j = 0; j < ny; j++)
			{
				Rectangle ry = new Rectangle(0, j * cell, cell, cell);
				g.FillRectangle(new SolidBrush(m_Layer.YAxis.Colors[ny - 1 - j]), ry);
				g.DrawRectangle(Pens.Black, ry);
			}
		}
	}
}
