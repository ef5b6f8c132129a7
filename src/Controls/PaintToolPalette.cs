/*
 * Draws a vertical column of six square brush sizes in 32-pixel cells, outlines the selected one,
 * and changes the selection on a mouse press. ToolWidth exposes the selected size, and the Fill
 * button raises ToolClicked with "fill".
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PRITAVIO.Data;

namespace PRITAVIO.Controls
{
    public class PaintToolPalette : System.Windows.Forms.UserControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Raised with "fill" by the Fill button; it may be null, so it is checked before calling.
        /// </summary>
        public ToolClickedEvent ToolClicked;
        private System.Windows.Forms.Button btnFill;
        /// <summary>
        /// Index into toolWidths; it starts at 5, the 24-pixel tool.
        /// </summary>
        private int selectedTool = 5;
        private int[] toolWidths = new int[] { 2, 4, 6, 10, 16, 24 };
        public PaintToolPalette()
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
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnFill = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnFill
            // 
            this.btnFill.Location = new System.Drawing.Point(1, 208);
            this.btnFill.Name = "btnFill";
            this.btnFill.Size = new System.Drawing.Size(30, 23);
            this.btnFill.TabIndex = 0;
            this.btnFill.Text = "Fill";
            this.btnFill.Click += new System.EventHandler(this.btnFill_Click);
            // 
            // PaintToolPalette
            // 
            this.Controls.Add(this.btnFill);
            this.Name = "PaintToolPalette";
            this.Size = new System.Drawing.Size(32, 296);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PaintToolPalette_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PaintToolPalette_MouseDown);
            this.ResumeLayout(false);

        }
        #endregion

        private void DrawCircleTool(Graphics g, int pos, int diameter)
        {
            g.FillEllipse(Brushes.Black, 16 - diameter / 2,
                pos * 32 + 16 - diameter / 2, diameter, diameter);
        }

        /// <summary>
        /// Centres a square of the given size in cell pos. For pos 2 and size 6, it fills 6x6 at
        /// (13, 77). The selected cell also gets a 31x31 outline.
        /// </summary>
        private void DrawSquareTool(Graphics g, int pos, int diameter)
        {
            if (pos == selectedTool)
                g.DrawRectangle(Pens.Black, 0, pos * 32, 31, 31);
            g.FillRectangle(Brushes.Black, 16 - diameter / 2,
                pos * 32 + 16 - diameter / 2, diameter, diameter);
        }

        private void PaintToolPalette_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            for (int i = 0; i < toolWidths.Length; i++)
                DrawSquareTool(g, i, toolWidths[i]);
        }

        /// <summary>
        /// The cell is e.Y / 32. Presses below the sixth cell (y &gt;= 192) leave the selection
        /// unchanged but still repaint.
        /// </summary>
        private void PaintToolPalette_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int pos = e.Y / 32;
            if (pos >= 0 && pos < toolWidths.Length)
                selectedTool = pos;
            this.Invalidate();
        }

        public int ToolWidth
        {
            get { return toolWidths[selectedTool]; }
        }

        private void btnFill_Click(object sender, System.EventArgs e)
        {
            if (ToolClicked != null)
                ToolClicked("fill");
        }
    }
}
