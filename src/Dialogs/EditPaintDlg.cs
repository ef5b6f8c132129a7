/*
 * Shows a data layer scaled to fit the screen and lets the user paint grid cells with the selected
 * bin value, either by brush strokes or by filling from a region mask. Painting depends on
 * drawBounds, which is set only when picLayer paints, and on scale, which the size handler keeps
 * in step with the picture box. Mouse events turn a screen point into a cell with MouseToOffset,
 * write straight into the layer's native data and repaint. UpdateLayer is called once when a
 * stroke or mask fill ends, not for every cell.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PRITAVIO.Controls;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Summary description for EditPaintDlg.
	/// </summary>
	public class EditPaintDlg : System.Windows.Forms.Form
	{
		private BinPalette binPalette1;
		private System.ComponentModel.Container components;
		private PRITAVIO.Controls.PaintToolPalette paintToolPalette1;
		private System.Windows.Forms.PictureBox picLayer;
		private DataLayerItem layer;
		private int lastX = 0;
		private int lastY = 0;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbClip;
		private System.Windows.Forms.Button btnCancel;
		private double[] drawBounds;
		/// <summary>
		/// Screen pixels per data cell, computed in EditPaintDlg_SizeChanged; MouseToOffset divides
		/// by it to undo the zoom.
		/// </summary>
		private float scale = 1;

		public EditPaintDlg (DataLayerItem layer)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			int layerWidth;
			int layerHeight;
			DataLayerItem.GetLayerSize(layer.m_DataPtr, out layerWidth, out layerHeight);
			int scrWidth =System.Windows.Forms. Screen.PrimaryScreen.WorkingArea.Width - 64;
			int scrHeight = Screen.PrimaryScreen.WorkingArea.Height - 64;
			// Must be assigned before Width and Height below, because setting them raises
			// SizeChanged, whose handler reads layer.
			this.layer = layer;

			// The 64 and 104 margins match those subtracted in EditPaintDlg_SizeChanged, so a
			// layer that fits on screen is shown at scale 1.
			Width = Math.Min(layerWidth + 64, scrWidth);
			Height = Math.Min(layerHeight + 104, scrHeight);
			Top = Screen.PrimaryScreen.WorkingArea.Top + (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
			Left = Screen.PrimaryScreen.WorkingArea.Left + (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
			binPalette1.Colors = layer.Colors;
			// Index 1 is "Clip out no data"; the selected index is passed as the clipping argument
			// to every fill.
			cmbClip.SelectedIndex = 1;
			paintToolPalette1.ToolClicked += new
				  PRITAVIO.Controls.ToolClickedEvent(paint_tool);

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
			this.btnSave = new System.Windows.Forms.Button();
			this.binPalette1 = new BinPalette();
			this.paintToolPalette1 = new PRITAVIO.Controls.PaintToolPalette();
			this.picLayer = new System.Windows.Forms.PictureBox();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cmbClip = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnSave.Location = new System.Drawing.Point(344, 304);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 2;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// binPalette1
			// 
			this.binPalette1.Colors = null;
			this.binPalette1.Location = new System.Drawing.Point(0, 0);
			this.binPalette1.Name = "binPalette1";
			this.binPalette1.Size = new System.Drawing.Size(528, 32);
			this.binPalette1.TabIndex = 1;
			// 
			// paintToolPalette1
			// 
			this.paintToolPalette1.Location = new System.Drawing.Point(0, 32);
			this.paintToolPalette1.Name = "paintToolPalette1";
			this.paintToolPalette1.Size = new System.Drawing.Size(32, 296);
			this.paintToolPalette1.TabIndex = 2;
			// 
			// picLayer
			// 
			this.picLayer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.picLayer.Location = new System.Drawing.Point(40, 32);
			this.picLayer.Name = "picLayer";
			this.picLayer.Size = new System.Drawing.Size(376, 272);
			this.picLayer.TabIndex = 3;
			this.picLayer.TabStop = false;
			this.picLayer.Paint += new System.Windows.Forms.PaintEventHandler(this.picLayer_Paint);
			this.picLayer.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picLayer_MouseUp);
			this.picLayer.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picLayer_MouseMove);
			this.picLayer.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picLayer_MouseDown);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(432, 304);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Location = new System.Drawing.Point(40, 312);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 23);
			this.label1.TabIndex = 6;
			this.label1.Text = "Clipping:";
			// 
			// cmbClip
			// 
			this.cmbClip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cmbClip.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbClip.Items.AddRange(new object[] {
														 "No clipping",
														 "Clip out no data",
														 "Clip to -9999"});
			this.cmbClip.Location = new System.Drawing.Point(96, 309);
			this.cmbClip.Name = "cmbClip";
			this.cmbClip.Size = new System.Drawing.Size(121, 21);
			this.cmbClip.TabIndex = 7;
			// 
			// EditPaintDlg
			// 
			this.AcceptButton = this.btnSave;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(530, 336);
			this.Controls.Add(this.cmbClip);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.picLayer);
			this.Controls.Add(this.paintToolPalette1);
			this.Controls.Add(this.binPalette1);
			this.Controls.Add(this.btnSave);
			this.Name = "EditPaintDlg";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "EditPaintDlg";
			this.SizeChanged += new System.EventHandler(this.EditPaintDlg_SizeChanged);
			this.Load += new System.EventHandler(this.EditPaintDlg_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The tool name is not used: any tool click opens the mask editor, then copies each chosen
		/// fill value into every cell whose mask value matches that entry's key. Entries with a
		/// fill of 0 are skipped, and NaN mask cells are never tested.
		/// </summary>
		private void paint_tool (string name)
		{
			// Bring up a region/mask editor form
			RegionFiller regFill = new RegionFiller(layer.Project, layer.BinCount);
			if (DialogResult.OK == regFill.ShowDialog(this)) {
				int colwidth;
				int rowheight;
				DataLayerItem.GetLayerSize (layer.m_DataPtr, out colwidth, out rowheight);
				double[] dataBounds = layer.GeoBounds();
				int maskCount = regFill.MaskKeys.Count;
				int[] maskKeys = new int[maskCount];
				int[] maskFills = new int[regFill.MaskFills.Count];
				for (int i = 0; i < maskCount; i++) {
					maskKeys[i] = regFill.MaskKeys[i];
					maskFills[i] = regFill.MaskFills[i];
				}
				int clipping = cmbClip.SelectedIndex;
				PRITAVIO.Evaluate.DirectFloatDataProvider maskData = new PRITAVIO.Evaluate.DirectFloatDataProvider(
					regFill.SelectedMask.MaskData, dataBounds, colwidth, rowheight, null);
				float[] rowbuffer = new float[colwidth];

				for (int j = 0; j < rowheight; j++) {
					maskData.GetRow(j, rowbuffer);
					for (int i = 0; i < colwidth; i++) {
						float testval = rowbuffer[i];
						if (!float.IsNaN(testval)) {
							// see if the testval occurs in maskKeys
							for (int k = 0; k < maskCount; k++) {
								if ((maskKeys[k] == testval) && (maskFills[k] != 0)) {
									DataLayerItem.LayerFillRectClass (layer.m_DataPtr, i, j, 1, 1, 
										 maskFills[k], clipping);
								}
							}
						}
					}
				}
				picLayer.Invalidate();
				layer.UpdateLayer();
			}
			regFill.Dispose();
		}

		/// <summary>
		/// Returns false until the first paint has set drawBounds. Otherwise it maps a mouse point
		/// to geographic coordinates, then to a cell. Example: drawBounds x from 0 to 100,
		/// layerWidth 200, scale 2, mx 40 gives geoX = 100/200*40/2 = 10; with GeoBounds x from 0
		/// to 100 this yields dx = 10/100*200 = 20.
		/// </summary>
		private bool MouseToOffset (out int dx, out int dy, int mx, int my)
		{
			dx = dy = 0;
			if (drawBounds == null) {
				return false;
			}
			int layerWidth, layerHeight;
			DataLayerItem.GetLayerSize (layer.m_DataPtr, out layerWidth, out layerHeight);
			double geoX = drawBounds[0] + (drawBounds[2] - drawBounds[0]) / layerWidth * mx / scale;
			double geoY = drawBounds[1] + (drawBounds[3] - drawBounds[1]) / layerHeight * my / scale;

			double[] dataBounds = layer.GeoBounds();
			dx = ((int) (((geoX - dataBounds[0]) / (dataBounds[2] - dataBounds[0])) * layerWidth));
			dy = ((int) (((geoY - dataBounds[1]) / (dataBounds[3] - dataBounds[1])) * layerHeight));
			return true;
		}

		private void picLayer_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!MouseToOffset (out lastX, out lastY, e.X, e.Y)) {
				return;
			}
			// Capture marks a stroke as active; MouseMove paints only while it is set, and MouseUp
			// clears it.
			picLayer.Capture = true;
			int clipping = cmbClip.SelectedIndex;
			DataLayerItem.LayerFillRectClass (layer.m_DataPtr, lastX - paintToolPalette1.ToolWidth/2, lastY - paintToolPalette1.ToolWidth/2, 
				paintToolPalette1.ToolWidth, paintToolPalette1.ToolWidth, 
				binPalette1.SelectedBin, clipping);
			picLayer.Invalidate();
		}

		private void picLayer_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (picLayer.Capture) {
				int cx, cy;
				int sz;
				if (!MouseToOffset (out cx, out cy, e.X, e.Y)) {
					return;
				}
				// Cells are stepped along the longer axis so a fast drag leaves no gaps. Example:
				// from (0,0) to (4,2) gives steps 4 and points (1,0), (2,1), (3,1), (4,2) by
				// integer division. When steps is 0 the loop does not run, so nothing is divided
				// by zero.
				int steps = Math.Max (Math.Abs (cx - lastX), Math.Abs (cy - lastY));
				int clipping = cmbClip.SelectedIndex;
				for (int i = 1; i <= steps; i++) {
					int x = lastX + (cx - lastX) * i / steps;
					int y = lastY + (cy - lastY) * i / steps;
					sz = paintToolPalette1.ToolWidth;
					// Centres a square brush of ToolWidth cells on the point; a width of 3 covers
					// x-1 to x+1.
					DataLayerItem.LayerFillRectClass (layer.m_DataPtr, x - sz/2, y - sz/2, 
						sz, sz, binPalette1.SelectedBin, clipping);
					picLayer.Invalidate();
				}
				lastX = cx;
				lastY = cy;
			}
		}

		private void picLayer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (picLayer.Capture) {
				picLayer.Capture = false;
				// Commits the whole stroke to the layer once, after all cells have been written.
				layer.UpdateLayer();
			}
		}

		private void picLayer_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Graphics g = e.Graphics;
			int layerWidth, layerHeight;
			DataLayerItem.GetLayerSize (layer.m_DataPtr, out layerWidth, out layerHeight);
			// DrawTo returns the geographic extent it drew into drawBounds, which MouseToOffset
			// needs.
			layer.DrawTo(g, 0, 0, picLayer.Width, picLayer.Height, false, false, out drawBounds);
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{

		}

		private void EditPaintDlg_Load(object sender, System.EventArgs e)
		{

		}

		private void EditPaintDlg_SizeChanged(object sender, System.EventArgs e)
		{
			float pw = Width - 64;
			float ph = Height - 104;
			int dataWidth, dataHeight;
			DataLayerItem.GetLayerSize (layer.m_DataPtr, out dataWidth, out dataHeight);
			// The smaller ratio keeps the whole layer visible. Example: a 464 by 404 form gives
			// 400 by 300 of space; a 200 by 100 layer fits at min(2, 3) = 2, so the box becomes
			// 402 by 202.
			scale = Math.Min (pw/dataWidth, ph/dataHeight);
			picLayer.Width = ((int) (dataWidth * scale)) + 2;
			picLayer.Height = ((int) (dataHeight * scale)) + 2;
			picLayer.Invalidate();
		}
	}
}
