/*
 * A two-state switch drawn from a shared bitmap. A press on the left 25 pixels selects state 0,
 * reported by Intersect as true, and anywhere else selects state 1. Each mouse press raises
 * Changed and repaints, while setting Intersect in code only repaints.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PRITAVIO.Custom
{
    public class MaskConjunction : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Loaded on first paint from the resource "Icons.MaskButtons.bmp" beside the VisualPane
        /// type, then shared by all instances.
        /// </summary>
        private static Bitmap maskButtonsBmp = null;
        private int m_Sel = 0;
        public ConjuctionChangedEvent Changed;

        public MaskConjunction()
        {
            // This call is required by the Windows.Forms Designer.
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
            this.Name = "MaskConjunction";
            this.Size = new System.Drawing.Size(49, 25);
            this.Click += new System.EventHandler(this.MaskConjunction_Click);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MaskConjunction_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MaskConjunction_MouseDown);
        }
        #endregion

        /// <summary>
        /// The bitmap holds 25-pixel rows. The whole control is drawn from row 1 - m_Sel, then the
        /// part from x = 24 onward is overdrawn from row m_Sel, so the two halves always come from
        /// opposite rows.
        /// </summary>
        private void MaskConjunction_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (maskButtonsBmp == null)
                maskButtonsBmp = new Bitmap(typeof(VisualPane), "Icons.MaskButtons.bmp");
            Graphics g = e.Graphics;
            g.DrawImage(maskButtonsBmp, new Rectangle(0, 0, 49, 25), 0, (1 - m_Sel) * 25, 49, 25, GraphicsUnit.Pixel);
            g.DrawImage(maskButtonsBmp, new Rectangle(24, 0, 49, 25), 24, (0 + m_Sel) * 25, 49, 25, GraphicsUnit.Pixel);
        }



        private void MaskConjunction_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Changed fires on every press, even if the same half is pressed again.
        /// </summary>
        private void MaskConjunction_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.X < 25)
                m_Sel = 0;
            else
                m_Sel = 1;
            if (Changed != null)
                Changed();
            this.Invalidate();
        }

        public bool Intersect
        {
            get { return m_Sel == 0; }
            set
            {
                m_Sel = value ? 0 : 1;
                this.Invalidate();
            }
        }
    }
}
