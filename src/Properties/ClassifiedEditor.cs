/*
 * Shows a classified data layer as a list of class rows (number, color swatch, name) above a
 * read-only process log, with an Info button for the layer's details. The constructor builds one
 * row per bin inside the group box and then stacks the log and button below it. If there are no
 * usable classes, it hides the group and lets the log take its space instead. Swatches are painted
 * on demand by colorBox_Paint, which finds a swatch's row from its position in binColorControls.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using PRITAVIO.Dialogs;

namespace PRITAVIO.Properties
{
	public class ClassifiedEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TextBox ctlLogText;
		private ThemeGroupBox grpClasses;

		private System.ComponentModel.Container components;
		private System.Windows.Forms.Button btnInfo;
		DataLayerItem layer;
		/// <summary>
		/// Swatches in row order, so a swatch's list position equals its row number.
		/// </summary>
		ArrayList   binColorControls = new ArrayList();

		public ClassifiedEditor(DataLayerItem item)
		{
			InitializeComponent();

			if (!item.HasInfo)
				btnInfo.Visible = false;

			layer = item;

			 // set the lut slices up to show the colors
			 if (item.HasClasses() && item.BinCount > 0 && !item.IsGrayscaleClassified() ) 
			 {
				 // Rows are 28 pixels apart, so 30 per bin plus 10 leaves a margin; for example, 5
				 // bins give a height of 160.
				 grpClasses.Height = item.BinCount * 30 + 10;
				 ctlLogText.Top = grpClasses.Top + grpClasses.Height + 8;
				 // The log box keeps a height of at least 100 even when many bins push it down.
				 ctlLogText.Height			= Math.Max( 100, Height - ctlLogText.Top - 35 );
				 btnInfo.Top				= ctlLogText.Top + ctlLogText.Height + 10;

				 float[] splits = null;
				 if (item.HasClassRange)
					 splits = item.ClassSplits;

				 for (int child=0; child < item.BinCount; child++)
				 {
					 int index;
					 // The class number is 1-based: with 4 bins and Reverse set, row 0 is class 4
					 // and row 3 is class 1; otherwise row 0 is class 1.
					 if (item.Reverse)
						 index = item.BinCount - child;
					 else
						 index = child+1;

					 // distinctive index number
					 Label l = new Label();
					 l.Location	= new Point(8, child*28+24);
					 l.Size		= new Size(20, 16);
					 l.Text		= index.ToString();

					 grpClasses.Controls.Add(l);

					 // fixed sized color button
					 PictureBox b = new PictureBox();

					 b.Location = new Point(28, child*28+18);
					 b.Size = new Size(24, 24);
					 b.BorderStyle = BorderStyle.FixedSingle;
					 b.Paint += new PaintEventHandler(colorBox_Paint);

					 binColorControls.Add(b);

					 grpClasses.Controls.Add(b);

					 // BinNames is read with the 1-based class number.
					 string name = item.BinNames.ContainsKey(index) ? item.BinNames[index] : null;
					 if (name == null)
						 name = "Class " + index;

					 // bin description.
					 if (item.HasClassRange)
					 {
						 float splitValue;
						 
						 // The first row starts at EffectiveMinimum and each later row at the
						 // previous split, so splits needs BinCount-1 entries. It is indexed by
						 // row, not by class number.
						 if ( child == 0 )
							 splitValue = item.EffectiveMinimum;
						 else
							 splitValue = splits[child-1];

						 name = name + " (from " + splitValue + ")";
					 }
					 
					 Label t = new Label();
					 t.Location	= new Point(60, child*28+24);
					 t.Size		= new Size(180, 16);
					 t.Text		= name;

					 grpClasses.Controls.Add(t);
				 }
			 } 
			else
			{
				// no or grayscale classification, just go on with log stuff.
				int bottom=ctlLogText.Bottom;
				grpClasses.Visible = false;
				ctlLogText.Top		= grpClasses.Top;
				ctlLogText.Height   = bottom - ctlLogText.Top;
				btnInfo.Top			= ctlLogText.Bottom + 10;
			}
			
			 // Append Process log if there is any
			if (item.LogText != null)
				ctlLogText.Text = item.LogText;
		}

		private void colorBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			int index;

			PictureBox g = sender as PictureBox;
			// This uses the same row-to-class mapping as the constructor.
			int child = binColorControls.IndexOf( g );

			if (layer.Reverse)
				index = layer.BinCount - child;
			else
				index = child+1;

			// Colors is 0-based, hence index-1.
			using (SolidBrush brush = new SolidBrush(layer.Colors[index-1]))
				e.Graphics.FillRectangle( brush, 0, 0, g.Width, g.Height );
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ctlLogText = new System.Windows.Forms.TextBox();
			this.grpClasses = new ThemeGroupBox();
			this.btnInfo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ctlLogText
			// 
			this.ctlLogText.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ctlLogText.Location = new System.Drawing.Point(8, 200);
			this.ctlLogText.Multiline = true;
			this.ctlLogText.Name = "ctlLogText";
			this.ctlLogText.ReadOnly = true;
			this.ctlLogText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.ctlLogText.Size = new System.Drawing.Size(320, 312);
			this.ctlLogText.TabIndex = 0;
			// 
			// grpClasses
			// 
			this.grpClasses.Location = new System.Drawing.Point(8, 8);
			this.grpClasses.Name = "grpClasses";
			this.grpClasses.Size = new System.Drawing.Size(320, 184);
			this.grpClasses.TabIndex = 1;
			this.grpClasses.TabStop = false;
			this.grpClasses.Text = "Classes";
			// 
			// btnInfo
			// 
			this.btnInfo.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnInfo.Location = new System.Drawing.Point(272, 520);
			this.btnInfo.Name = "btnInfo";
			this.btnInfo.Size = new System.Drawing.Size(56, 24);
			this.btnInfo.TabIndex = 29;
			this.btnInfo.Text = "Info";
			this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
			// 
			// ClassifiedEditor
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.btnInfo);
			this.Controls.Add(this.grpClasses);
			this.Controls.Add(this.ctlLogText);
			this.Name = "ClassifiedEditor";
			this.Size = new System.Drawing.Size(336, 552);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnInfo_Click(object sender, System.EventArgs e)
		{
			CopyMessageBox.Show( this, layer.SourcePath, layer.Info );
		}
	}
}
