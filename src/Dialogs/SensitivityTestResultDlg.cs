/*
 * Shows a composite layer and eight variants of it as a 3x3 grid of renders. Columns shift the
 * X-axis weight by minus range, zero and plus range. Rows shift the Y-axis weight by plus range,
 * zero and minus range. The constructor builds the eight variants once from the settings dialog.
 * Paint draws the grid along with the axis captions and the weight values. Clicking a cell other
 * than the centre offers to add that variant to the project, then closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PRITAVIO.Model;
using PRITAVIO.Dialogs;

namespace PRITAVIO.Dialogs
{
	public class SensitivityTestResultDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.PictureBox pic;
		private System.ComponentModel.Container components = null;

		private SensitivityTestDlg m_Settings;

		/// <summary>
		/// Indexed as j + i*3, where j is the column and i the row; the centre slot, index 4, stays
		/// null.
		/// </summary>
		private DataLayerItem[]		alternateLayers;

		public SensitivityTestResultDlg(SensitivityTestDlg settings)
		{
			InitializeComponent();
			m_Settings = settings;

			alternateLayers = new DataLayerItem[9];

			PrepareAlternateLayers(m_Settings.Layer);
		}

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
			this.btnClose = new System.Windows.Forms.Button();
			this.pic = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(208, 248);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 0;
			this.btnClose.Text = "Close";
			// 
			// pic
			// 
			this.pic.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pic.Location = new System.Drawing.Point(0, 0);
			this.pic.Name = "pic";
			this.pic.Size = new System.Drawing.Size(296, 240);
			this.pic.TabIndex = 1;
			this.pic.TabStop = false;
			this.pic.Click += new System.EventHandler(this.pic_Click);
			this.pic.Paint += new System.Windows.Forms.PaintEventHandler(this.pic_Paint);
			this.pic.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pic_MouseDown);
			// 
			// SensitivityTestResultDlg
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(292, 280);
			this.ControlBox = false;
			this.Controls.Add(this.pic);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "SensitivityTestResultDlg";
			this.ShowInTaskbar = false;
			this.Text = "SensitivityTestResultDlg";
			this.ResumeLayout(false);

		}
		#endregion

		private void PrepareAlternateLayers(DataLayerItem layer)
		{
			// diffX = j-1 gives -1, 0, 1 from left to right, and diffY = 1-i gives +1, 0, -1 from
			// top to bottom, so the top row carries the largest Y weight.
			for(int j=0; j<3; j++) {
				for(int i=0; i<3; i++) {
					int diffX = j-1;
					int diffY = 1-i;
					if(diffX != 0 || diffY !=0 ) {
						DataLayerItem newLayer = new DataLayerItem(layer.Project, DataLayerType.CompositeLayer);
						List<LayerWeighting> weightings = new List<LayerWeighting>();
						foreach(LayerWeighting weighting in layer.Weighting) {
							// Matches the layers chosen in the settings dialog by reference. For
							// example, with weight 4 and XRange 2, the left column gets 4 + (-1)*2
							// = 2.
							if(weighting.Layer == m_Settings.XAxis) {
								if(diffX!=0) 
									weightings.Add(new LayerWeighting(weighting.Layer, weighting.Weight+diffX*m_Settings.XRange, weighting.UseRaw));
								else
									weightings.Add(weighting);
							}
							else if(weighting.Layer == m_Settings.YAxis) {
								if(diffY!=0) 
									weightings.Add(new LayerWeighting(weighting.Layer, weighting.Weight+diffY*m_Settings.YRange, weighting.UseRaw));
								else
									weightings.Add(weighting);
							}
							else {
								weightings.Add(weighting);
							}
						}

						// The remaining display and classification settings are copied from the
						// source, so the variants differ from it only in weights and position.
						newLayer.BinCount			= layer.BinCount;
						newLayer.Colors				= layer.Colors;
						newLayer.ManualCompositeFunction	= layer.ManualCompositeFunction;
						newLayer.Reverse			= layer.Reverse;
						newLayer.CustomMinimum		= layer.CustomMinimum;
						newLayer.HasCustomMinimum	= layer.HasCustomMinimum;
						newLayer.CustomMaximum		= layer.CustomMaximum;
						newLayer.HasCustomMaximum	= layer.HasCustomMaximum;
						newLayer.Weighting			= weightings;
						newLayer.DistributionMode	= layer.DistributionMode;
						newLayer.ClassSplits		= layer.ClassSplits;
						// Each variant is placed 64 units to the right of the source layer's
						// position.
						newLayer.X					= layer.X + 64f;
						newLayer.Y					= layer.Y;
						newLayer.Width				= layer.Width;
						newLayer.Height				= layer.Height;
						newLayer.Fill9999			= layer.Fill9999;
						newLayer.FillNoData			= layer.FillNoData;

						newLayer.UpdateLayer(false);
						alternateLayers[j+i*3] = newLayer;
					}
				}
			}
		}

		private void pic_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			
			int W = 0, bmpW = pic.Width, H = 0, bmpH = pic.Height;

			// A 30-pixel margin on the left and bottom holds the labels, and the rest is split
			// into three; for example, a width of 330 gives itemW 100. Each cell is drawn inset by
			// 5 pixels on each side.
			int itemW = (bmpW-30)/3;
			int itemH = (bmpH-30)/3;

			for(int j=0; j<3; j++) {
				for(int i=0; i<3; i++) {
					int diffX = j-1;
					int diffY = 1-i;
					DataLayerItem dl;
					// The centre cell draws the original layer, because slot 4 of alternateLayers
					// is never filled.
					if(diffX==0 && diffY==0) {
						dl = m_Settings.Layer;
					}
					else {
						dl = alternateLayers[j+i*3];
					}
					double[] dInfo;
					dl.DrawTo(e.Graphics, W + 30+j*itemW + 5, H + i*itemH + 5, itemW-10, itemH-10, true, false, out dInfo);
				}
			}

			string xLabel = m_Settings.XAxis.Caption;
			int strWidth = (int)g.MeasureString(xLabel, Font).Width;

			// The X caption goes near the middle column, 14 pixels above the bottom edge, with the
			// weight values 28 pixels above it.
			g.DrawString(m_Settings.XAxis.Caption, Font, Brushes.Black, 20+(float)(itemW)+5+itemW/2-strWidth/2, bmpH-14);
			for(int j=0; j<3; j++) {
				int diffX = j-1;
				// Column labels follow the same diffX as the layers; for example, XWeight 4 with
				// XRange 2 gives 2, 4 and 6.
				float weight = m_Settings.XWeight+diffX*m_Settings.XRange;
				string str = weight.ToString();
				int w = (int)(20+j*itemW+5+itemW/2-g.MeasureString(str, Font).Width/2);
				g.DrawString(weight.ToString(), Font, Brushes.Black, w, bmpH-28);
			}

			string yLabel = m_Settings.YAxis.Caption;
			strWidth = (int)g.MeasureString(yLabel, Font).Width;

			GraphicsState gs = g.Save();
			// After the 90-degree rotation, drawing x runs down the screen, and drawing y of -14
			// or -28 lands 14 or 28 pixels from the left edge.
			g.RotateTransform(90);

			g.DrawString(m_Settings.YAxis.Caption, Font, Brushes.Black, itemH+5+itemH/2-strWidth/2, -14);
			for(int j=0; j<3; j++) {
				// Row j shows YWeight + (1-j)*YRange, which matches the diffY used to build that
				// row's layers.
				int diffY = 1-j;
				float weight = m_Settings.YWeight+diffY*m_Settings.YRange;
				string str = weight.ToString();
				int w = (int)(j*itemH+5+itemH/2-g.MeasureString(str, Font).Width/2);
				g.DrawString(weight.ToString(), Font, Brushes.Black, w, -28);
			}


			// Undoes the rotation so that any later painting is unrotated.
			g.Restore(gs);
		}

		private void pic_Click(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// Hit-tests with the same cell geometry as pic_Paint, so the two must change together.
		/// Clicks in the 10-pixel gaps between cells match no cell.
		/// </summary>
		private void pic_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			//find which element was clicked
			int W = 0, bmpW = pic.Width, H = 0, bmpH = pic.Height;

			int itemW = (bmpW-30)/3;
			int itemH = (bmpH-30)/3;

			for(int j=0; j<3; j++) {
				for(int i=0; i<3; i++) {
					int x = 30+j*itemW + 5;
					int y = i*itemH + 5;
					int w = itemW-10;
					int h = itemH-10;
					if(x<=e.X && e.X<x+w)
						if(y<=e.Y && e.Y<y+h) {
							
							if(j!=1 || i!=1) // do nothing when center item was clicked
							{
								if(DialogResult.Yes != MessageBox.Show(this, "Do you want to create a copy of the composite with these settings?", Application.ProductName, MessageBoxButtons.YesNo))
									return;

								// Adds the prebuilt variant object itself to the project. OK
								// closes this dialog and lets the settings dialog close with OK as
								// well.
								m_Settings.Project.AddLayer(alternateLayers[j+i*3]);

								DialogResult = DialogResult.OK;
								return;
							}
						}
				}
			}
		}


	}
}
