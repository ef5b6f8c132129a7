/*
 * Draws a square grid of pairwise weights between the layers given to SetLayers, with each layer's
 * caption labelling one row and one column, and lets the user pick a cell with the mouse and type
 * a weight from 1 to 9. Weights live in m_ValueMap under "column,row" index keys. A cell shows its
 * own key's weight, or "1/w" when only the mirrored key holds w. SetLayers must run before the
 * axis properties, CurrentWeight or Commit are used, and Commit writes the grid back to the layer
 * as a new list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Handler type for SelChange; it receives the grid whose selection or weights changed, so a
	/// listener can read CurrentWeight and the axis layers.
	/// </summary>
	public delegate void AHPSelectionChange(AHPGrid AHPGrid);

	public class AHPGrid : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;

        /// <summary>
        /// Layer whose AHPMap is read by SetLayers and replaced by Commit.
        /// </summary>
        private DataLayerItem m_Layer;
        /// <summary>
        /// Layers in grid order; an index here is both a row number and a column number.
        /// </summary>
        private List<DataLayerItem> m_Layers;
        /// <summary>
        /// Column and row of the selected cell; both start at 0, so the top-left cell is selected
        /// until a click moves it.
        /// </summary>
        private int m_SelX;
        private int m_SelY;

        public event AHPSelectionChange SelChange;

		/// <summary>
		/// Pixels kept free to the left of and above the grid for captions, and the width a caption
		/// is trimmed to; boxSize is the side of one cell.
		/// </summary>
		int margin = 80;
		int boxSize = 24;

		public AHPGrid()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Makes the control focusable, so the Focus call in MouseDown can succeed and typed
			// digits reach KeyPress.
			this.SetStyle(ControlStyles.Selectable, true);
		}

        public DataLayerItem XAxis
        {
            // Layer of the selected row.
            get { return m_Layers[m_SelY]; }
        }

        public DataLayerItem YAxis
        {
            // Layer of the selected column.
            get { return m_Layers[m_SelX]; }
        }


        /// <summary>
        /// Keys are "a,b" strings of two layer indices, where a is the cell's column and b its row.
        /// Values are boxed ints read back with an unboxing cast, so every value stored must be an
        /// int.
        /// </summary>
        System.Collections.Hashtable m_ValueMap = new System.Collections.Hashtable();

        public void SetLayers(DataLayerItem layer, List<DataLayerItem> layers)
        {
            m_Layer = layer;
            m_Layers = layers;

            // Items whose source or target is not in layers are skipped; the target's index
            // becomes the key's column part and the source's index its row part.
            foreach (AHPItem item in layer.AHPMap)
            {
                int x = layers.IndexOf(item.Source);
                int y = layers.IndexOf(item.Target);
                if (y >= 0 && x >= 0)
                {
                    string key = y + "," + x;
                    m_ValueMap[key] = item.Weight;
                }
            }

            this.Invalidate();
            // Listeners are notified even though the selected indices are unchanged, because the
            // weights under them may be new.
            SelChanged();
        }



        public int BestSize
        {
            get
            {
                // The +1 leaves room for the right and bottom edge line, drawn at margin + count *
                // boxSize; with 5 layers this gives 80 + 5 * 24 + 1 = 201.
                return margin + m_Layers.Count * boxSize + 1;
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
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "AHPGrid";
			this.Size = new System.Drawing.Size(320, 264);
			this.KeyPress += new KeyPressEventHandler(AHPGrid_KeyPress);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.AHPGrid_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AHPGrid_MouseDown);

		}
		#endregion

		private void AHPGrid_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Graphics g = e.Graphics;
			System.Drawing.Font f = this.Font;

			int i, count = m_Layers != null ? m_Layers.Count : 0;
			for (i = 0; i < count; i++)
			{
                string s = m_Layers[i].Caption;
				int length = (int)g.MeasureString(s, f).Width;
				// A caption wider than margin loses one character at a time until it plus "..."
				// fits. Length then holds the trimmed width, so the row label ends at the grid's
				// left edge.
				if (length > margin)
				{
					string ellipsis = "...";
					do
					{
						s = s.Substring(0, s.Length - 1);
						length = (int)g.MeasureString(s + ellipsis, f).Width;

					} while (length > margin);
					s += ellipsis;
				}

				g.DrawString(s, f, System.Drawing.Brushes.Black, margin - length, margin + 4 + boxSize * i);

				// The column caption is rotated 90 degrees and then moved over column i, with its
				// end near the grid's top edge; restoring the saved state keeps the transform from
				// affecting later drawing.
				System.Drawing.Drawing2D.GraphicsState save = g.Save();
				g.RotateTransform(90.0f, System.Drawing.Drawing2D.MatrixOrder.Append);
				g.TranslateTransform(margin + 18 + boxSize * i, margin - length, System.Drawing.Drawing2D.MatrixOrder.Append);
					g.DrawString(s, f, System.Drawing.Brushes.Black, 0.0f, 0.0f);
				g.Restore(save);
			}

			g.DrawRectangle(System.Drawing.Pens.Black, margin, margin, count * boxSize, count * boxSize);
			for (i = 1; i < count; i++)
			{
				g.DrawLine(System.Drawing.Pens.Black, margin, margin + i * boxSize, margin + count * boxSize, margin + i * boxSize);
				g.DrawLine(System.Drawing.Pens.Black, margin + i * boxSize, margin, margin + i * boxSize, margin + count * boxSize);
			}

			for (int y = 0; y < count; y++)
			{
				for (int x = 0; x < count; x++)
				{
					int x0 = margin + x * boxSize;
					int y0 = margin + y * boxSize;
					bool noWeight = false;
					string s = "1";

					string key1 = x + "," + y;
					string key2 = y + "," + x;
					// The cell's own key wins; otherwise the mirrored key's weight w shows as
					// "1/w", or as "1" when w is 1. With "2,0" holding 5, column 2 row 0 shows 5
					// and column 0 row 2 shows 1/5.
					if (m_ValueMap.ContainsKey(key1))
					{
						s = m_ValueMap[key1].ToString();
					}
					else if (m_ValueMap.ContainsKey(key2))
					{
						int value = (int)m_ValueMap[key2];
						if (value != 1)
							s = "1/" + value;
					}
					else
					{
						noWeight = true;
					}

					// The selected cell takes the highlight colour first, then the diagonal is
					// gray, then cells with no weight in either direction are light gray.
					if (x == m_SelX && y == m_SelY)
						g.FillRectangle(System.Drawing.SystemBrushes.Highlight, x0 + 1, y0 + 1, boxSize - 1, boxSize - 1);
					else if (x == y)
						g.FillRectangle(System.Drawing.Brushes.Gray, x0 + 1, y0 + 1, boxSize - 1, boxSize - 1);
					else if (noWeight)
						g.FillRectangle(System.Drawing.Brushes.LightGray, x0 + 1, y0 + 1, boxSize - 1, boxSize - 1);
					else
						g.FillRectangle(System.Drawing.SystemBrushes.Window, x0 + 1, y0 + 1, boxSize - 1, boxSize - 1);

					System.Drawing.SizeF size = g.MeasureString(s, f);
					// Centres the text in its cell: in a 24 px cell, text 10 px wide starts 7 px
					// in.
					float x1 = margin + x * boxSize + (boxSize - size.Width) / 2.0f;
					float y1 = margin + y * boxSize + (boxSize - size.Height) / 2.0f;

					if (x == m_SelX && y == m_SelY)
						g.DrawString(s, f, System.Drawing.SystemBrushes.HighlightText, x1, y1);
					else
					g.DrawString(s, f, System.Drawing.SystemBrushes.WindowText, x1, y1);
				}
			}

		}

		private void AHPGrid_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Only digits 1 to 9 off the diagonal are taken. The digit is stored under the
			// selected cell's key and the mirror key is removed, so the pair keeps one weight.
			// Both cells are redrawn because the mirror now shows the reciprocal.
			if ('1' <= e.KeyChar && e.KeyChar <= '9' && m_SelX != m_SelY)
			{
				int value = e.KeyChar - '0';
				string key1 = m_SelX + "," + m_SelY;
				string key2 = m_SelY + "," + m_SelX;
				m_ValueMap[key1] = value;
				m_ValueMap.Remove(key2);

    			RedrawBox(m_SelX, m_SelY);
				RedrawBox(m_SelY, m_SelX);

                SelChanged();
			}
		}

		void RedrawBox(int x, int y)
		{
			// Invalidates only the box at column x, row y, so the repaint is limited to that cell.
			this.Invalidate(new System.Drawing.Rectangle(margin + x * boxSize, margin + y * boxSize, boxSize, boxSize));
		}

		private void AHPGrid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int count = m_Layers != null ? m_Layers.Count : 0;
			// Clicks in the caption margin or beyond the last cell are ignored.
			if (e.X >= margin && e.Y >= margin 
				&& e.X < margin + count * boxSize && e.Y < margin + count * boxSize)
			{
				if (!Focus())
					MessageBox.Show("unable to focus");

				int i = m_SelX;
				int j = m_SelY;
				// Integer division maps the pixel to a cell: a click at (130, 90) gives column
				// (130 - 80) / 24 = 2 and row (90 - 80) / 24 = 0. The old cell is redrawn so that
				// its highlight is removed.
				m_SelX = (e.X - margin) / boxSize;
				m_SelY = (e.Y - margin) / boxSize;

				RedrawBox(i, j);
                RedrawBox(m_SelX, m_SelY);

                SelChanged();
			}
		}

        private void SelChanged()
        {
            if (SelChange != null)
                SelChange(this);
        }

		/// <summary>
		/// Zero when no layers are set, so Commit then builds an empty list.
		/// </summary>
		private int Count
		{
			get	{ return m_Layers != null ? m_Layers.Count : 0; }
		}

        /// <summary>
        /// Returns w when the selected cell's key holds w, -w when only the mirrored key does, and
        /// 0 when neither does; the setter uses the same encoding.
        /// </summary>
        public int CurrentWeight
        {
            get
            {
                if (HasWeight(m_SelX, m_SelY))
                    return GetWeight(m_SelX, m_SelY);
                if (HasWeight(m_SelY, m_SelX))
                    return -GetWeight(m_SelY, m_SelX);

                return 0;
            }
            set 
            {
                // Any positive value is stored unchanged, not only the 1 to 9 that a key press
                // allows.
                string key1 = m_SelX + "," + m_SelY;
                string key2 = m_SelY + "," + m_SelX;

                // Negative values are taken as a negated mirror weight and 0 clears the pair,
                // matching the getter.
                if (value >= 1)
                {
                    m_ValueMap[key1] = value;
                    m_ValueMap.Remove(key2);
                }
                else if (value < 0)
                {
                    m_ValueMap[key2] = -value;
                    m_ValueMap.Remove(key1);
                }
                else
                {
                    m_ValueMap.Remove(key1);
                    m_ValueMap.Remove(key2);
                }

                RedrawBox(m_SelX, m_SelY);
                RedrawBox(m_SelY, m_SelX);
            }
        }

        /// <summary>
        /// True when the map has an entry for column x, row y.
        /// </summary>
        private bool HasWeight(int x, int y)
        {
            string key = x + "," + y;
            return m_ValueMap.ContainsKey(key);
        }

        private int GetWeight(int x, int y)
        {
            string key = x + "," + y;
            return (int)m_ValueMap[key];
        }

        public void Commit()
        {
            // Each stored key (a,b) becomes one item built from the layers at b and at a, in that
            // order, and then its weight; the new list replaces the layer's map.
            List<AHPItem> map = new List<AHPItem>();

            for (int row = 0; row < this.Count; row++)
            {
                for (int column = 0; column < this.Count; column++)
                {
                    if (HasWeight(row, column))
                    {
                        map.Add(new AHPItem(
                            m_Layers[column],
                            m_Layers[row],
                            GetWeight(row, column))
                        );
                    }
                }
            }

            m_Layer.AHPMap = map;
        }
    }
}
