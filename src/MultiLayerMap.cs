/*
 * A user control that draws the combination layer as a grid, with one column per X-axis bin and
 * one row per Y-axis bin, and lets the user assign a bin to each cell. A left click writes the
 * palette's selected bin into the layer's Map, and a right click fills the whole map with a
 * gradient centred on the clicked cell. After each edit the control calls UpdateLayer on the layer
 * and raises Changed. Painting and hit-testing share CalculateMetrics, so both use the same cell
 * geometry. Colors, Palette and Layer must be set before cells are drawn or edited.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace PRITAVIO
{
    /// <summary>
    /// Raised after the map has been edited by a click or by SetDefault.
    /// </summary>
    public delegate void MapChanged();

    public class MultiLayerMap : System.Windows.Forms.UserControl
    {
        public event MapChanged Changed;

        private System.ComponentModel.Container components = null;
        /// <summary>
        /// One colour per bin: a Map value n above zero is drawn in m_Colors[n - 1], and 0 leaves
        /// the cell unfilled.
        /// </summary>
        private List<Color> m_Colors;
        private BinPalette m_Palette;
        private DataLayerItem m_Layer;

        public MultiLayerMap()
        {
            InitializeComponent();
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
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            // 
            // MultiLayerMap
            // 
            this.Name = "MultiLayerMap";
            this.Resize += new System.EventHandler(this.MultiLayerMap_Resize);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MultiLayerMap_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MultiLayerMap_MouseDown);

        }
        #endregion
        #region Custom code

        public List<Color> Colors
        {
            get
            {
                return m_Colors;
            }
            set
            {
                // Assigning the colours also pushes them to the palette, resets the layer's map
                // when a layer is set, and repaints; ChangeScheme does the same without the reset.
                m_Colors = value;

                // update the palette too
                if (m_Palette != null)
                {
                    m_Palette.Colors = value;
                }
                if (m_Layer != null) m_Layer.ResetMap();


                this.Invalidate();
            }
        }

        /// <summary>
        /// Change the colour scheme without resetting the map
        /// </summary>
        public void ChangeScheme(List<Color> colors)
        {
            m_Colors = colors;

            // update the palette too
            if (m_Palette != null)
            {
                m_Palette.Colors = colors;
            }
            this.Invalidate();
        }

        private int RowCount
        {
            get
            {
                // Rows come from the Y axis's bin count, or 5 when there is no axis, so the
                // metrics never divide by zero.
                return (m_Layer != null && m_Layer.YAxis != null) ? m_Layer.YAxis.BinCount : 5;
            }
        }
        private int ColumnCount
        {
            get
            {
                return (m_Layer != null && m_Layer.XAxis != null) ? m_Layer.XAxis.BinCount : 5;
            }
        }

        public BinPalette Palette
        {
            get
            {
                return m_Palette;
            }
            set
            {
                m_Palette = value;
                if (m_Colors != null)
                {
                    // When colours are already set, the new palette is given them at once.
                    m_Palette.Colors = m_Colors;
                }
            }
        }

        /// <summary>
        /// Computes the square cell size and the grid's offset. For a 240 by 208 control with 5 by
        /// 5 bins: nRatioX = (240-8-40)/5 = 38, nRatioY = (208-8-40)/5 = 32, so the cell size is
        /// 32, the grid is 160 by 160, nDeltaX = 40 + (240-40-160)/2 = 60 and nDeltaY =
        /// (208-40-160)/2 = 4.
        /// </summary>
        private void CalculateMetrics(out int nRatio, out int nDeltaX, out int nDeltaY, out int nWidth, out int nHeight)
        {
            int deltaX = 40;
            int deltaY = 40;

            int nRatioX = (this.Width - 8 - deltaX) / ColumnCount;
            int nRatioY = (this.Height - 8 - deltaY) / RowCount;

            // The smaller of the two ratios keeps the cells square and the grid inside both
            // dimensions.
            if (nRatioX < nRatioY)
                nRatio = nRatioX;
            else
                nRatio = nRatioY;

            nWidth = ColumnCount * nRatio;
            nHeight = RowCount * nRatio;

            // 40 pixels on the left are kept for the Y-axis strip and caption, and 40 at the
            // bottom for the X-axis strip and caption. The grid is centred in the space that is
            // left.
            nDeltaX = deltaX + (this.Width - deltaX - nWidth) / 2;
            nDeltaY = (this.Height - deltaY - nHeight) / 2;
        }

        // called during the paint event to draw a grid based on the variables
        private void MultiLayerMap_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            int axisMargin = 40; // pixels
            int labelMargin = 40; // pixels

            // Returns before the font is created, so nothing needs disposing.
            if (m_Layer == null) return; // layer is not yet initialised
            Font axFont = new Font("Calibri", 10);

            int nDeltaX, nDeltaY, nWidth, nHeight;
            int nRatio;
            CalculateMetrics(out nRatio, out nDeltaX, out nDeltaY, out nWidth, out nHeight);

            if (m_Colors != null && m_Layer.XAxis != null && m_Layer.YAxis != null)
            {
                // draw the colours
                for (int row = 0; row < RowCount; ++row)
                {
                    for (int col = 0; col < ColumnCount; ++col)
                    {
                        // Map is indexed [column, row].
                        int nBin = m_Layer.Map[col, row];
                        if (nBin > 0)
                        {
                            using (SolidBrush b = new SolidBrush(m_Colors[nBin - 1]))
                                g.FillRectangle(b, nDeltaX + col * nRatio, nDeltaY + row * nRatio, nRatio, nRatio);
                        }
                    }
                }
            }

            // draw the grid
            if (m_Layer.XAxis != null && m_Layer.YAxis != null)
            {
                // The loops run to RowCount and ColumnCount inclusive to draw the closing bottom
                // and right lines.
                for (int row = 0; row <= RowCount; ++row)
                {
                    g.FillRectangle(Brushes.Black, nDeltaX, nDeltaY + row * nRatio, nWidth, 1);
                }
                for (int col = 0; col <= ColumnCount; ++col)
                {
                    g.FillRectangle(Brushes.Black, nDeltaX + col * nRatio, nDeltaY, 1, nHeight);
                }
            }

            // draw YAxis
            if (m_Layer.YAxis != null)
            {
                for (int row = 0; row < RowCount; ++row)
                {
                    // The index is reversed so that the top row shows the highest Y bin and the
                    // bins rise upward.
                    using (SolidBrush b = new SolidBrush(m_Layer.YAxis.Colors[RowCount - 1 - row]))
                        g.FillRectangle(b, nDeltaX - 16, nDeltaY + row * nRatio, 8, nRatio);
                    g.DrawRectangle(Pens.Black, nDeltaX - 16, nDeltaY + row * nRatio, 8, nRatio);
                }
            }

            // draw XAxis
            if (m_Layer.XAxis != null)
            {
                for (int col = 0; col < ColumnCount; ++col)
                {
                    // The X-axis strip is 8 pixels tall and sits 8 pixels below the grid.
                    using (SolidBrush b = new SolidBrush(m_Layer.XAxis.Colors[col]))
                        g.FillRectangle(b, nDeltaX + col * nRatio, nDeltaY + nHeight + 8, nRatio, 8);
                    g.DrawRectangle(Pens.Black, nDeltaX + col * nRatio, nDeltaY + nHeight + 8, nRatio, 8);
                }
            }
            // captions
            if (m_Layer.XAxis != null)
            {
                // The X caption sits 22 pixels below the grid (labelMargin - 18).
                g.DrawString(m_Layer.XAxis.Caption, axFont, Brushes.Black, nDeltaX, nDeltaY + nHeight + labelMargin - 18);
            }
            if (m_Layer.YAxis != null)
            {
                GraphicsState savedState = g.Save();
                // After the rotation about the grid's bottom-left corner, moved 40 pixels left,
                // the Y caption reads bottom to top, starting level with the grid's bottom.
                g.TranslateTransform(nDeltaX - axisMargin, nDeltaY + nHeight);
                g.RotateTransform(-90);
                g.DrawString(m_Layer.YAxis.Caption, axFont, Brushes.Black, 0, 0);
                g.Restore(savedState);
            }
            axFont.Dispose();
        }

        private void MultiLayerMap_Resize(object sender, System.EventArgs e)
        {
            this.Invalidate();
        }

        // called to mark flags on a grid tile based on the selected bin and coordinates
        private void MultiLayerMap_MouseDown(object sender, MouseEventArgs e)
        {
            int nDeltaX, nDeltaY, nWidth, nHeight;
            int nRatio;
            CalculateMetrics(out nRatio, out nDeltaX, out nDeltaY, out nWidth, out nHeight);

            int x = e.X;
            int y = e.Y;
            // Clicks outside the grid, or with no palette, layer or axes (no grid drawn), change nothing.
            if (m_Palette == null || m_Layer == null || m_Layer.XAxis == null || m_Layer.YAxis == null || x < nDeltaX || x >= nDeltaX + nWidth || y < nDeltaY || y >= nDeltaY + nHeight)
            {
                // Releasing the capture keeps a missed click from holding the mouse.
                this.Capture = false;
                return;
            }

            // Integer division gives the cell; with a cell size of 32 and nDeltaX 60, x = 130
            // falls in column (130-60)/32 = 2.
            int col = (x - nDeltaX) / nRatio;
            int row = (y - nDeltaY) / nRatio;

            // check if the mouse was right-clicked and subsequently fill up the map with a gradient
            if (e.Button == MouseButtons.Right)
            {
                for (x = 0; x < ColumnCount; x++)
                {
                    for (y = 0; y < RowCount; y++)
                    {
                        // Cells take Count minus their Manhattan distance from the clicked cell,
                        // floored at 1. With 5 colours and a click at (2,2), cell (2,3) gets 4 and
                        // cell (0,0) gets 1.
                        int gradMap = Math.Max(1, m_Colors.Count - Math.Abs(x - col) - Math.Abs(y - row));
                        m_Layer.Map[x, y] = gradMap;
                    }
                }

                m_Layer.UpdateLayer();
                this.Invalidate();
            }
            else
            {
                // normal left-draw
                m_Layer.Map[col, row] = m_Palette.SelectedBin;
                m_Layer.UpdateLayer();
                // Only the edited cell is repainted.
                this.Invalidate(new Rectangle(nDeltaX + col * nRatio, nDeltaY + row * nRatio, nRatio, nRatio));
            }

            if (this.Changed != null) this.Changed();
        }

        /// <summary>
        /// Fills the map with the same gradient as a right click, with its peak at the top-right
        /// cell (last column, row 0). With 5 colours on a 5 by 5 grid, that corner gets 5 and the
        /// bottom-left gets max(1, 5 - 8) = 1.
        /// </summary>
        public void SetDefault()
        {
            int col, row;
            int x = ColumnCount - 1;
            int y = 0;
            for (col = 0; col < ColumnCount; col++)
            {
                for (row = 0; row < RowCount; row++)
                {
                    int gradMap = Math.Max(1, m_Colors.Count - Math.Abs(col - x) - Math.Abs(row - y));
                    m_Layer.Map[col, row] = gradMap;
                }
            }

            if (this.Changed != null) this.Changed();
            m_Layer.UpdateLayer();
            this.Invalidate();
        }

        public DataLayerItem Layer
        {
            set
            {
                // Setting the layer neither resets its map nor repaints.
                m_Layer = value;
            }
            get
            {
                return m_Layer;
            }
        }
        #endregion

    }
}
