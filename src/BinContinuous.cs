/*
 * A histogram strip for one data layer. It draws 128 distribution bars, a one-pixel black line at
 * each normalized split point, a 4-pixel colour band along the bottom and a dashed line at the
 * mean. In Custom distribution mode the user can drag a split line: a mouse press picks the
 * nearest line, and mouse moves clamp the new position between its neighbours, write it back to
 * the layer, raise SplitChanged and repaint only the strips that changed. Split indices are
 * zero-based inside the control and one-based in SplitPoint, ChangeSplitPoint and SplitChanged.
 */
namespace PRITAVIO.Properties
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;

	public class BinContinuous : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// This is the zero-based index into NormalSplits and ClassSplits of the line being
		/// dragged. It is set only when a mouse press lands on a split.
		/// </summary>
		private int m_TrackingSplit;
		private DataLayerItem m_LayerItem;

		/// <summary>
		/// It holds the exact delegate added to m_LayerItem.Changed, so that same instance can be
		/// removed later. It is non-null only while m_LayerItem is non-null.
		/// </summary>
		private DataLayerChanged m_ChangedEvent;  // used to unhookup events

		/// <summary>
		/// Raised during a drag with the one-based split index and the denormalized value.
		/// </summary>
		public event SplitPointChanged SplitChanged;

		public BinContinuous()
		{
			InitializeComponent();

			m_LayerItem = null;
		}

		public DataLayerItem LayerItem
		{
			get
			{
				return m_LayerItem;
			}
			// The handler comes off the previous item before the item is replaced, so that item no
			// longer repaints this control. Assigning null leaves no handler hooked.
			set
			{
				if (m_ChangedEvent != null)
					m_LayerItem.Changed  -= m_ChangedEvent;
				m_ChangedEvent = null;
				m_LayerItem = value;
				if (m_LayerItem != null)
				{
					m_ChangedEvent = new DataLayerChanged(LayerChanged);
					m_LayerItem.Changed  += m_ChangedEvent;
				}
			}
		}

		private void LayerChanged(DataLayerItem item)
		{
			this.Invalidate();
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

			if (m_ChangedEvent != null)
			{
				// if there's an active changed handler, unhook it
				m_LayerItem.Changed  -= m_ChangedEvent;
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
			// 
			// BinContinuous
			// 
			this.Name = "BinContinuous";
			this.Size = new System.Drawing.Size(200, 88);
			this.Resize += new System.EventHandler(this.BinContinuous_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.BinContinuous_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BinContinuous_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BinContinuous_MouseDown);

		}
		#endregion

		private void UpdateLayer()
		{
			if (m_LayerItem == null)
				return;

			m_LayerItem.UpdateLayer();
		}


		/// <summary>
		/// Returns the index of the split line closest to pixel x, but only in Custom mode and only
		/// if it is within 3 pixels.
		/// </summary>
		private bool FindSplit(out int splitIdx, int x)
		{
			// Squared pixel distance: d <= 9 means within 3 pixels. When several splits are that
			// close, the nearest one wins.
			int mind = 20;
			bool found = false;

			splitIdx = 0;

			if (m_LayerItem == null)
				return false;
			if (m_LayerItem.DistributionMode != DistributionMode.Custom)
				return false;

			for (int i = 0; i < m_LayerItem.NormalSplits.Length; i++)
			{
				// For example, with Width 200 and a split of 0.5 the line sits at pixel 100. x =
				// 102 gives d = 4, which counts as a hit; x = 104 gives d = 16, which is rejected.
				// The starting mind of 20 is above 9, so the first split within range is always
				// taken.
				int split = (int) (m_LayerItem.NormalSplits[i] * this.Width);
				int d = (split - x) * (split - x);
				if (d <= 9 && d < mind)
				{
					splitIdx = i;
					mind = d;
					found = true;
				}
			}
			return found;
		}


		/// <summary>
		/// idx is one-based, so 1 returns ClassSplits[0]; 0 is out of range.
		/// </summary>
		public float SplitPoint(int idx)
		{
			return m_LayerItem.ClassSplits[idx - 1];
		}

		private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
		}

		private void BinContinuous_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int trackSplit;
			if (FindSplit(out trackSplit, e.X))
			{
				m_TrackingSplit = trackSplit;
			}
			else
				this.Capture = false;
		}

		/// <summary>
		/// The new normalized value is clamped to lie at least 0.001 inside its neighbours, with 0
		/// and 1 used at the ends. With neighbours 0.2 and 0.4, a value of 0.1 becomes 0.201 and
		/// 0.45 becomes 0.399. This keeps the splits strictly increasing.
		/// </summary>
		private float ConstrainSplit(int idx, float newSplit)
		{
			float min, max;

			float[] ns = m_LayerItem.NormalSplits;

			if (idx > 0)
				min = ns[idx - 1];
			else
				min = 0.0f;

			if (idx + 1 < ns.Length)
				max = ns[idx + 1];
			else
				max = 1.0f;

			if (newSplit < min + 0.001)
				newSplit = min + 0.001f;
			else if (newSplit > max - 0.001)
				newSplit = max - 0.001f;

			return newSplit;
		}

		private void BinContinuous_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int trackSplit;
			bool found = false;
			if (this.Capture)
			{
				// Dragging past either edge gives a value below 0 or above 1, which ConstrainSplit
				// pulls back in.
				float newSplit = (float) e.X / this.Width;

				// This pixel column is read before the ClassSplits write below, so it can be
				// compared with the new column.
				int oldPos = (int) (m_LayerItem.NormalSplits[m_TrackingSplit] * this.Width);

				newSplit = ConstrainSplit(m_TrackingSplit, newSplit);

				m_LayerItem.ClassSplits[m_TrackingSplit] = m_LayerItem.DenormalizeValue(newSplit);

				int newPos = (int)(newSplit * this.Width);

				if (SplitChanged != null)
					SplitChanged(m_TrackingSplit + 1, m_LayerItem.DenormalizeValue(newSplit));

				// When the move stays within the same pixel column, no repaint and no layer update
				// happen. Otherwise the old bar, the new bar and the whole colour band are
				// invalidated.
				if (oldPos != newPos)
				{
					// clear old and new split bars
					this.Invalidate(new Rectangle(oldPos, 0, 1, this.Height));
					this.Invalidate(new Rectangle(newPos, 0, 1, this.Height));

					// also clear old color indicator
					this.Invalidate(new Rectangle(0, this.Height - 4, this.Width, 4));
					UpdateLayer();
				}

				// Paints the invalidated strips at once, so the line follows the mouse during the
				// drag.
				this.Update();
				return;
			}
			else if (FindSplit(out trackSplit, e.X))
				found = true;

			if (found)
				this.Cursor = Cursors.SizeWE;
			else
				this.Cursor = Cursors.Arrow;
			
		}

		/// <summary>
		/// idx is one-based. It reads the pixel column from NormalSplits before and after writing
		/// ClassifySplits, and repaints and updates the layer only when that column moved.
		/// </summary>
		public void ChangeSplitPoint(int idx, float newVal, bool bNotify, bool bConstrain)
		{
			int oldPos = (int) (m_LayerItem.NormalSplits[idx - 1] * this.Width);

			if (bConstrain)
				m_LayerItem.ClassifySplits[idx - 1] = ConstrainSplit(idx - 1, newVal);
			else
				m_LayerItem.ClassifySplits[idx - 1] = newVal;

			int newPos = (int)(m_LayerItem.NormalSplits[idx - 1] * this.Width);

			if (oldPos != newPos)
			{
				// clear old and new split bars
				this.Invalidate(new Rectangle(oldPos, 0, 1, this.Height));
				this.Invalidate(new Rectangle(newPos, 0, 1, this.Height));

				// also clear old color indicator
				this.Invalidate(new Rectangle(0, this.Height - 4, this.Width, 4));
				UpdateLayer();
			}
		}

		/// <summary>
		/// Static, so it can draw into any Graphics at any size. The bottom 4 pixels of height hold
		/// the colour band. With n splits there are n+1 bands, so colors needs entries 0 through
		/// ClassSplits.Length.
		/// </summary>
		public static void DrawHistogram(
			Graphics g, int width, int height,
			DataLayerItem layerItem
			)
		{
			List<Color> colors = layerItem.Colors;

			bool reverse = layerItem.Reverse;

			g.FillRectangle(Brushes.White, 0, 0, width, height);

			int height2 = height - 4;

			int lastx = 0;
			if (layerItem != null)
			{
				float[] dist = layerItem.Distribution();
				// Distribution must return at least 128 values. Each bin is width/128 wide; with
				// width 256, bin 3 runs from x=6 to x=8, and a value of 0.5 with height2 = 84
				// gives a bar 42 pixels tall. Ceiling makes any positive bin at least one pixel
				// tall.
				for (int i = 0; i < 128; i++)
				{
					float x = ((float) width / 128) * i;
					float x2 = ((float) width / 128) * (i + 1);
					float y = (float) Math.Ceiling(height2 * dist[i]);
					g.FillRectangle(Brushes.DarkGray, x, height2 - y, x2 - x, y);
				}
			}

			if (layerItem != null)
			{
				for (int i = 0; i < layerItem.NormalSplits.Length; i++)
				{
					int x = (int) (layerItem.NormalSplits[i] * width);

					g.FillRectangle(Brushes.Black, x, 0, 1, height);

					// Band i fills the space from the previous split to this one. With 3 splits,
					// normal order uses colors 0, 1 and 2 here and then colors[3] for the last
					// band; reversed order uses 3, 2 and 1 and then colors[0].
					if (colors != null)
					{
						// draw the color band at the bottom of the control
						if (reverse)
							g.FillRectangle(
								new SolidBrush(colors[layerItem.ClassSplits.Length - i]),
								lastx, height2, x - lastx, 4);
						else
							g.FillRectangle(new SolidBrush(colors[i]), lastx, height2, x - lastx, 4);
						lastx = x;
					}
				}
			}
			if (colors != null && layerItem != null)
			{
				// last band is from last split to right end
				if (reverse)
					g.FillRectangle(
						new SolidBrush(colors[0]), 
						lastx, height2, width - lastx, 4);
				else
					g.FillRectangle(
						new SolidBrush(colors[layerItem.ClassSplits.Length]), 
						lastx, height2, width - lastx, 4);
			}
			// draw average line
			if (!double.IsNaN(layerItem.DistributionMean))
			{
				// The mean is normalized first and then scaled to pixels, like the split lines. It
				// stops above the colour band.
				int x = (int) (layerItem.NormalizeValue((float) layerItem.DistributionMean) * width);
				Pen p = new Pen(Brushes.Black, 1f);
				p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				g.DrawLine(p, x, 0, x, height - 4);
				p.Dispose();
			}
		}

		private void BinContinuous_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			if (m_LayerItem != null)
				BinContinuous.DrawHistogram(g, this.Width, this.Height, m_LayerItem);
		}

		/// <summary>
		/// Every position scales with Width, so the whole control is repainted.
		/// </summary>
		private void BinContinuous_Resize(object sender, System.EventArgs e)
		{
			this.Invalidate();
		}
	}
}
