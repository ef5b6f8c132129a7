using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO
{
	/// <summary>
	/// A row of class colour swatches. A click selects a class; SelectedBin is 1-based, like the
	/// class numbers. Swatches are square, as wide as the control is high unless the row would
	/// not fit.
	/// </summary>
	public class BinPalette : System.Windows.Forms.UserControl
	{
		public event MouseEventHandler ColorDoubleClicked;

		private System.ComponentModel.Container components = null;
		private List<Color> m_Colors;
		private int m_SelectedBin = 1;

		public BinPalette()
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
			// 
			// BinPalette
			// 
			this.Name = "BinPalette";
			this.Size = new System.Drawing.Size(304, 32);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.BinPalette_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BinPalette_MouseDown);
			this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.BinPalette_MouseDoubleClick);
			this.Resize += new System.EventHandler(this.BinPalette_Resize);
		}
		#endregion

		public List<Color> Colors
		{
			get { return m_Colors; }
			set
			{
				m_Colors = value;
				if (m_Colors != null && m_SelectedBin > m_Colors.Count)
					m_SelectedBin = 1;
				Invalidate();
			}
		}

		public int SelectedBin
		{
			get { return m_SelectedBin; }
		}

		private int SwatchSize
		{
			get { return Math.Max(4, Math.Min(Height - 4, (Width - 4) / Math.Max(1, m_Colors.Count))); }
		}

		private void BinPalette_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (m_Colors == null)
				return;

			int size = SwatchSize;
			for (int i = 0; i < m_Colors.Count; i++)
			{
				Rectangle r = new Rectangle(2 + i * size, 2, size - 2, size - 2);
				e.Graphics.FillRectangle(new SolidBrush(m_Colors[i]), r);
				e.Graphics.DrawRectangle(Pens.Gray, r);
				if (i + 1 == m_SelectedBin)
				{
					r.Inflate(1, 1);
					e.Graphics.DrawRectangle(Pens.Black, r);
					r.Inflate(-2, -2);
					e.Graphics.DrawRectangle(Pens.White, r);
				}
			}
		}

		/// <summary>
		/// The 1-based class under x, or 0 between or past the swatches.
		/// </summary>
		private int BinAt(int x)
		{
			if (m_Colors == null || x < 2)
				return 0;
			int bin = (x - 2) / SwatchSize;
			return bin < m_Colors.Count ? bin + 1 : 0;
		}

		private void BinPalette_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int bin = BinAt(e.X);
			if (bin > 0)
			{
				m_SelectedBin = bin;
				Invalidate();
			}
		}

		private void BinPalette_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (BinAt(e.X) > 0 && ColorDoubleClicked != null)
				ColorDoubleClicked(this, e);
		}

		private void BinPalette_Resize(object sender, System.EventArgs e)
		{
			Invalidate();
		}
	}
}
