/*
 * Draws a radial range selector with one spoke per entry in Layers. Each spoke is split into
 * colored bins with a tick at every bin edge, and carries an inner and an outer round thumb that
 * mark a low and a high tick index read from Layer.MultiWayMap for that layer. Paint works out the
 * thumb centers and their tick indices and stores them in fields, and MouseDown hit-tests against
 * those stored points, so hit testing always reflects the last paint. A drag runs from MouseDown
 * through MouseMove to MouseUp using the m_Tracking fields: MouseMove snaps the thumb to the
 * nearest tick, and MouseUp writes that index into the map as MinValue or MaxValue and raises
 * Changed. With no layers set, six placeholder spokes of five bins are drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRITAVIO
{
	/// <summary>
	/// Summary description for MultiWay.
	/// </summary>
	public class MultiWay : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Spokes in order; each entry is read as a DataLayerItem, and its position i sets the
        /// spoke angle 2π·i/Count, with i = 0 pointing right and later spokes turning clockwise on
        /// screen.
        /// </summary>
        private ArrayList m_Layers;
        /// <summary>
        /// Layer whose MultiWayMap holds the min and max tick of every spoke, and whose
        /// MultiWayFunction decides whether the ring and thumbs are shown; the mouse handlers do
        /// nothing while it is null.
        /// </summary>
        private DataLayerItem m_Layer;
        /// <summary>
        /// Thumb centers from the last paint, one per spoke in m_Layers order; MouseDown hit-tests
        /// against them.
        /// </summary>
        private PointF[] m_InnerPoints;
        private PointF[] m_OuterPoints;
        /// <summary>
        /// Tick index each cached thumb stood at when painted, in the same order as the point
        /// arrays; it seeds m_TrackingIndex when a drag starts.
        /// </summary>
        private int[] m_InnerPointIndex;
        private int[] m_OuterPointIndex;
        /// <summary>
        /// Layer whose thumb is being dragged, or null when no drag is in progress; Paint draws
        /// that thumb at m_TrackingIndex instead of the map value.
        /// </summary>
        private DataLayerItem m_TrackingLayer;
        /// <summary>
        /// True when the inner (MinValue) thumb is being dragged, false for the outer (MaxValue)
        /// thumb.
        /// </summary>
        private bool m_TrackingLower;
        /// <summary>
        /// Tick index the dragged thumb currently snaps to, from 1 to BinCount + 1.
        /// </summary>
        private int m_TrackingIndex;
        /// <summary>
        /// Raised from MouseUp with Layer after a drag has written a new bound into its map.
        /// </summary>
        public PRITAVIO.Properties.LayerChangedEvent Changed;

		public MultiWay()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// MultiWay
			// 
			this.Name = "MultiWay";
			this.Size = new System.Drawing.Size(232, 224);
            this.Resize += new EventHandler(MultiWay_Resize);
            this.Load += new EventHandler(MultiWay_Load);
            this.MouseUp += new MouseEventHandler(MultiWay_MouseUp);
            this.Paint += new PaintEventHandler(MultiWay_Paint);
            this.MouseMove += new MouseEventHandler(MultiWay_MouseMove);
            this.MouseDown += new MouseEventHandler(MultiWay_MouseDown);
		}
		#endregion
        /// <summary>
        /// Radius available for the spokes, which is half the smaller side, e.g. 112 for the
        /// default 232 by 224 size; it matches r in Paint, so the tick positions MouseMove tests
        /// line up with the drawn ones.
        /// </summary>
        private int Span
        {
            get
            {
                return Math.Min(this.Width, this.Height) / 2;
            }
        }
        /// <summary>
        /// Besides drawing, stores the thumb positions and indices that the mouse handlers use, so
        /// after any change to Layers, Layer or size a repaint must happen before a click is
        /// hit-tested correctly.
        /// </summary>
        private void MultiWay_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.InterpolationMode = InterpolationMode.High;
            g.SmoothingMode = SmoothingMode.HighQuality;
            int cx = this.Width;
            int cy = this.Height;
            int cxc = cx / 2;
            int cyc = cy / 2;
            int r = Math.Min(cx , cy) / 2;
            Font fontMore = new Font("Arial", 10);
            Font fontLess = new Font("Arial", 6);
            // Six placeholder spokes are drawn when Layers is unset.
            int nLayers = 6;
            if (m_Layers != null)
            {
                nLayers = m_Layers.Count;
            }
            int iLayer;
            PointF[] innerPoints = new PointF[nLayers];
            PointF[] tickTopPoints = new PointF[nLayers];
            PointF[] outerPoints = new PointF[nLayers];
            PointF[] tickBottomPoints = new PointF[nLayers];
            int[] innerPointsIndex = new int[nLayers];
            int[] outerPointsIndex = new int[nLayers];

            /// Compute the positions for the inner and outer thumb points
            for (iLayer = 0; iLayer < nLayers; iLayer++)
            {
                float fAngle = (float) (2 * Math.PI / nLayers * iLayer);
                DataLayerItem layer = null;
                if (m_Layers != null)
                {
                    layer = m_Layers[iLayer] as DataLayerItem;
                }

                int nBins = 5;
                if (layer != null)
                {
                    nBins = layer.BinCount;
                }

                // Default thumb ticks when no map applies: with 5 bins, integer division puts the
                // inner thumb at 1 + 5/4 = 2 and the outer one at 1 + 15/4 = 4.
                int innerBinIndex = 1 + nBins / 4;
                int outerBinIndex = 1 + (nBins * 3) / 4;

                if (m_Layer != null && layer != null)
                {
                    MultiMapItem map = m_Layer.MultiWayMap[layer];
                    innerBinIndex = map.MinValue;
                    outerBinIndex = map.MaxValue;
                    // Caps the outer thumb at the last tick, nBins + 1, so it is not drawn beyond
                    // the end of the spoke.
                    if (outerBinIndex > nBins + 1)
                    {
                        outerBinIndex = nBins + 1;
                    }
                }

                // If this is the layer that is being tracked then override it
                if (layer != null && layer == m_TrackingLayer)
                {
                    if (m_TrackingLower == true)
                    {
                        innerBinIndex = m_TrackingIndex;
                    }
                    else
                    {
                        outerBinIndex = m_TrackingIndex;
                    }
                }

                // Splits the radius minus a 14 pixel margin into nBins + 1 units, so tick k sits k
                // units from the center; with r = 112 and 5 bins a unit is 98 / 6 ≈ 16.33, which
                // puts inner tick 2 at ≈ 32.7 and outer tick 4 at ≈ 65.3 pixels.
                float fBinUnits = (r - 14) / (float) (nBins + 1);
                float fInnerRadius = innerBinIndex * fBinUnits;
                float fOuterRadius = outerBinIndex * fBinUnits;

                // The inner thumb sits 5 pixels nearer the center than its tick and the outer
                // thumb 5 pixels farther out, so two thumbs on the same tick are still 10 pixels
                // apart.
                innerPoints[iLayer].X = (float) (cxc +  (fInnerRadius - 5) * Math.Cos(fAngle));
                innerPoints[iLayer].Y = (float) (cyc +  (fInnerRadius - 5) * Math.Sin(fAngle));
                // tickTopPoints trace the inner bound on the spoke itself and form the inner
                // polygon of the ring; tickBottomPoints do the same for the outer bound.
                tickTopPoints[iLayer].X = (float) (cxc +  (fInnerRadius) * Math.Cos(fAngle));
                tickTopPoints[iLayer].Y = (float) (cyc +  (fInnerRadius) * Math.Sin(fAngle));
                innerPointsIndex[iLayer] = innerBinIndex;

                outerPoints[iLayer].X = (float) (cxc +  (fOuterRadius + 5) * Math.Cos(fAngle));
                outerPoints[iLayer].Y = (float) (cyc +  (fOuterRadius + 5) * Math.Sin(fAngle));
                tickBottomPoints[iLayer].X = (float) (cxc +  (fOuterRadius) * Math.Cos(fAngle));
                tickBottomPoints[iLayer].Y = (float) (cyc +  (fOuterRadius) * Math.Sin(fAngle));
                outerPointsIndex[iLayer] = outerBinIndex;
            }

            // The selected range is shown as a ring between the inner and outer polygons
            Brush midColor = new SolidBrush(Color.FromArgb(0x96, 0x96, 0x96));
            if( m_Layer != null)
            {
                // A polygon needs at least three corners, so the ring is only drawn with three or
                // more spokes; SelectRandom mode shows no ring at all.
                if(m_Layer.MultiWayFunction != MultiWayFunctionEnum.SelectRandom 
                    && nLayers > 2)
                {
                    // First draw a medium colored ring
                    g.FillPolygon(midColor, tickBottomPoints, FillMode.Alternate);
                    // Now cover the middle of the ring
                    g.FillPolygon(SystemBrushes.Control, tickTopPoints, FillMode.Alternate);
                }
            }
            midColor.Dispose();

            /// Now draw the bins for each layer
            for (iLayer = 0; iLayer < nLayers; iLayer++)
            {
                float fAngle = (float) (2 * Math.PI / nLayers * iLayer);
                DataLayerItem layer = null;
                if (m_Layers != null)
                {
                    layer = m_Layers[iLayer] as DataLayerItem;
                }

                // Each spoke is drawn along the positive X axis of its own frame: the appended
                // rotate and then translate turn the frame by the spoke angle in degrees and move
                // its origin to the center, and the saved state is restored after the spoke so
                // rotations do not accumulate.
                GraphicsState layerState = g.Save();

                g.RotateTransform((float) (360 * fAngle / (2 * Math.PI)), MatrixOrder.Append);
                g.TranslateTransform(cxc, cyc, MatrixOrder.Append);

                int nBins = 5;
                if (layer != null)
                {
                    nBins = layer.BinCount;
                }

                // This is the width of each small bin area, starting with the current amount of bins for the layers
                float fBinUnits = (r - 14) / (float) (nBins + 1);
                // Bins start one unit out, so bin iBin spans units iBin + 1 to iBin + 2 and the
                // ticks below fall at units 1 to nBins + 1, the same indices the thumbs and
                // MouseMove use.
                float fBinOffset = fBinUnits;

                /// Draw each bin, colorized.
                for (int iBin = 0; iBin < nBins; iBin++)
                {
                    float fBinPos = iBin * fBinUnits;
                    if (layer != null)
                    {
                        // layer.Colors is indexed by bin, 0 to BinCount − 1.
                        using (SolidBrush b = new SolidBrush(layer.Colors[iBin]))
                            g.FillRectangle(b, fBinOffset + fBinPos, -3, fBinUnits, 6);
                    }
                    else
                    {
                        g.FillRectangle(Brushes.Blue, fBinOffset + fBinPos, -3, fBinUnits, 6);
                    }
                }
                /// Now draw the axis and its ticks.
                g.DrawLine(Pens.Black, 0, 0, fBinUnits * (nBins + 1), 0);
                for (int iBin = 0; iBin <= nBins; iBin++)
                {
                    float fBinPos = iBin * fBinUnits;
                    g.DrawLine(Pens.Black, fBinOffset + fBinPos, -5, fBinOffset + fBinPos, 5);
                }

                // Draw the layer caption
                if (layer != null)
                {
                    bool bMore = false;
                    SizeF size = g.MeasureString(layer.Caption, fontMore);
                    // Captions wider than 140 pixels at 10 points are switched to the 6 point
                    // font.
                    if (size.Width > 140)
                    {
                        size = g.MeasureString(layer.Caption, fontLess);
                        bMore = true;
                    }

                    // If this current way is in the left half of the control, we need to flip the text on its head so its readable 
                    if (fAngle > Math.PI / 2 && fAngle < 3 * Math.PI / 2)
                    {
                        // Prepended transforms apply in reverse order: the text is turned 180
                        // degrees about its origin, shifted by its own size and then by (20, 4),
                        // so it fills the same box as the unflipped case but reads upright.
                        GraphicsState state = g.Save();
                        g.TranslateTransform(20, 4, MatrixOrder.Prepend);
                        g.TranslateTransform(size.Width, size.Height, MatrixOrder.Prepend);
                        g.RotateTransform(180, MatrixOrder.Prepend);
                        g.DrawString(layer.Caption, (bMore) ? fontLess : fontMore, Brushes.Black, 0, 0);
                        g.Restore(state);
                    }
                    else
                    {
                        g.DrawString(layer.Caption, (bMore) ? fontLess : fontMore, Brushes.Black, 20, 4);
                    }
                }
                // Without layers, draw a placeholder caption below the ticks:
                else
                {
                    // The placeholder caption shows the spoke angle in radians.
                    g.DrawString("Layer " + fAngle, fontMore, Brushes.Black, 20, 4);
                }
                g.Restore(layerState);
            }
            fontMore.Dispose();
            fontLess.Dispose();

            /// Draw the figures
            if (m_Layer != null && m_Layer.MultiWayFunction != MultiWayFunctionEnum.SelectRandom)
            {
                if (nLayers > 2)
                {
                    g.DrawPolygon(Pens.Black, tickBottomPoints);
                    g.DrawPolygon(Pens.Black, tickTopPoints);
                }

                // Outer thumbs are drawn before inner ones, so where they overlap the inner thumb
                // lies on top; the dragged thumb is filled with the system highlight color.
                for (iLayer = 0; iLayer <= outerPoints.GetUpperBound(0); iLayer++)
                {
                    PointF pt = outerPoints[iLayer];
                    DataLayerItem layer = null;
                    if (m_Layers != null)
                    {
                        layer = m_Layers[iLayer] as DataLayerItem;
                    }

                    if (layer != null && layer == m_TrackingLayer && m_TrackingLower == false)
                    {
                        g.FillEllipse(SystemBrushes.Highlight, pt.X - 5, pt.Y - 5, 10, 10);
                    }
                    else
                    {
                        g.FillEllipse(Brushes.White, pt.X - 5, pt.Y - 5, 10, 10);
                    }
                    g.DrawEllipse(Pens.Black, pt.X - 5, pt.Y - 5, 10, 10);
                }
                for (iLayer = 0; iLayer <= innerPoints.GetUpperBound(0); iLayer++)
                {
                    PointF pt = innerPoints[iLayer];
                    DataLayerItem layer = null;
                    if (m_Layers != null)
                    {
                        layer = m_Layers[iLayer] as DataLayerItem;
                    }

                    if (layer != null && layer == m_TrackingLayer && m_TrackingLower == true)
                    {
                        g.FillEllipse(SystemBrushes.Highlight, pt.X - 5, pt.Y - 5, 10, 10);
                    }
                    else
                    {
                        g.FillEllipse(Brushes.White, pt.X - 5, pt.Y - 5, 10, 10);
                    }

                    g.DrawEllipse(Pens.Black, pt.X - 5, pt.Y - 5, 10, 10);

                }
            }


            // Cached for the mouse handlers; the arrays describe what was just drawn, including a
            // thumb moved by a drag in progress.
            m_InnerPoints = innerPoints;
            m_OuterPoints = outerPoints;
            m_InnerPointIndex = innerPointsIndex;
            m_OuterPointIndex = outerPointsIndex;
        }

        /// <summary>
        /// The geometry depends on size, so any resize repaints, which also refreshes the cached
        /// thumbs.
        /// </summary>
        private void MultiWay_Resize(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Starts a drag when the press lands within 7 pixels of a thumb center, where the thumb
        /// radius is 5. Inner thumbs are checked first, so when both are in reach the inner one
        /// wins, matching it being drawn on top. Capture keeps MouseMove events coming after the
        /// pointer leaves the control.
        /// </summary>
        private void MultiWay_MouseDown(object sender, MouseEventArgs e)
        {
            if (m_Layers == null || m_Layer == null)
            {
                return;
            }
            // SelectRandom mode shows no thumbs, so nothing can be dragged.
            if (m_Layer.MultiWayFunction == MultiWayFunctionEnum.SelectRandom)
            {
                return;
            }

            if (m_InnerPoints != null)
            {
                for (int i = 0; i <= m_InnerPoints.GetUpperBound(0); i++)
                {
                    PointF pt = m_InnerPoints[i];
                    if (Math.Sqrt((e.X - pt.X) * (e.X - pt.X) + (e.Y - pt.Y) * (e.Y - pt.Y)) < 7)
                    {
                        m_TrackingLayer = m_Layers[i] as DataLayerItem;
                        m_TrackingLower = true;
                        this.Capture = true;
                        // Starts from the index the thumb was painted at, so a press without
                        // movement commits that same value.
                        m_TrackingIndex = m_InnerPointIndex[i];
                        this.Invalidate();
                        return;
                    }
                }
            }
            if (m_OuterPoints != null)
            {
                for (int i = 0; i <= m_OuterPoints.GetUpperBound(0); i++)
                {
                    PointF pt = m_OuterPoints[i];
                    if (Math.Sqrt((e.X - pt.X) * (e.X - pt.X) + (e.Y - pt.Y) * (e.Y - pt.Y)) < 7)
                    {
                        m_TrackingLayer = m_Layers[i] as DataLayerItem;
                        m_TrackingLower = false;
                        m_TrackingIndex = m_OuterPointIndex[i];
                        this.Capture = true;
                        this.Invalidate();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Snaps the dragged thumb to the tick on its spoke that is nearest the pointer, comparing
        /// squared distances to ticks 1 to BinCount + 1. The pointer may be anywhere, so dragging
        /// across the center lands at tick 1. Only a change of tick triggers a repaint.
        /// </summary>
        private void MultiWay_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_Layers == null)
            {
                return;
            }
            if (m_TrackingLayer == null)
            {
                return;
            }

            // Recomputes the spoke angle and unit length the same way Paint does, so the tick
            // positions tested here match the drawn ones.
            int layer = m_Layers.IndexOf(m_TrackingLayer);
            int nLayers = m_Layers.Count;
            float fAngle = (float) (2 * Math.PI / nLayers * layer);

            int ticks = m_TrackingLayer.BinCount;
            float fBinUnits = (Span - 14) / (float) (ticks + 1);

            int cx = this.Width;
            int cy = this.Height;
            
            int cxc = cx / 2;
            int cyc = cy / 2;
            int index = 0;
            double distance = 0.0f;
            // Example: with 5 bins and a unit of ≈ 16.33, ticks 1 to 6 lie from ≈ 16.3 to 98
            // pixels out, and a pointer 40 pixels out along the spoke is nearest tick 2 at ≈ 32.7.
            for (int i = 1; i <= ticks + 1; i++)
            {
                float fRadius = i * fBinUnits;
                float x = (float) (cxc +  (fRadius) * Math.Cos(fAngle));
                float y = (float) (cyc +  (fRadius) * Math.Sin(fAngle));
                double dist = (x - e.X) * (x - e.X) + (y - e.Y) * (y - e.Y);
                // The i == 1 case seeds the minimum, so the starting value of distance never
                // matters.
                if (i == 1 || dist < distance)
                {
                    index = i;
                    distance = dist;
                }
            }

            if (index != m_TrackingIndex)
            {
                m_TrackingIndex = index;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Commits the drag. The snapped index is written into the layer's map entry, as MinValue
        /// for the inner thumb or MaxValue for the outer one; tracking then ends, Changed is raised
        /// and the control repaints from the map.
        /// </summary>
        private void MultiWay_MouseUp(object sender, MouseEventArgs e)
        {
            if (m_Layers == null)
            {
                return;
            }

            // A release that did not start on a thumb leaves m_TrackingLayer null and changes
            // nothing.
            if (m_TrackingLayer != null)
            {
                MultiMapItem map = m_Layer.MultiWayMap[m_TrackingLayer];
                
                if (m_TrackingLower)
                {
                    map.MinValue = m_TrackingIndex;
                }
                else
                {
                    map.MaxValue = m_TrackingIndex;
                }

                m_TrackingLayer = null;
                if (Changed != null)
                {
                    Changed(m_Layer);
                }
                this.Invalidate();
            }
        }

        /// <summary>
        /// Double buffering with all painting done in WM_PAINT keeps the many-step redraw during a
        /// drag from flickering.
        /// </summary>
        private void MultiWay_Load(object sender, EventArgs e)
        {
            this.SetStyle(ControlStyles.DoubleBuffer
                | ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint,
                true);
        }

        /// <summary>
        /// Setting either property repaints, which also refreshes the cached thumb positions;
        /// changing the contents of the same list does not trigger a repaint by itself.
        /// </summary>
        public ArrayList Layers
        {
            get
            {
                return m_Layers;
            }
            set
            {
                m_Layers = value;
                this.Invalidate();
            }
        }
        public DataLayerItem Layer
        {
            get
            {
                return m_Layer;
            }
            set
            {
                m_Layer = value;
                this.Invalidate();
            }
        }
    }
}
