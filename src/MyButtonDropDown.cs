/*
 * Draws a drop-down button labeled "Add" with a combo arrow in its rightmost 20 pixels, and on a
 * press shows the control's ContextMenu just below its bottom-left corner. m_CurrentState holds
 * the pushed or normal look that Paint draws.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRITAVIO
{
	/// <summary>
	/// Summary description for MyButtonDropDown.
	/// </summary>
	public class MyButtonDropDown : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Look passed to ControlPaint; the mouse handlers switch it between Pushed and Normal.
        /// </summary>
        private ButtonState m_CurrentState;

		public MyButtonDropDown()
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
			// MyButtonDropDown
			// 
			this.Name = "MyButtonDropDown";
			this.Size = new System.Drawing.Size(136, 24);
			this.MouseUp += new MouseEventHandler(MyButtonDropDown_MouseUp);
			this.Paint += new PaintEventHandler(MyButtonDropDown_Paint);
			this.MouseMove += new MouseEventHandler(MyButtonDropDown_MouseMove);
			this.MouseDown += new MouseEventHandler(MyButtonDropDown_MouseDown);
		}
		#endregion
		private void MyButtonDropDown_Paint(object sender, PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// The full button face is drawn first and the arrow button over its right 20 pixels;
			// the label is centered in the remaining width.
			ControlPaint.DrawButton(e.Graphics, 0, 0, this.Width, this.Height, m_CurrentState);
			ControlPaint.DrawComboButton(e.Graphics, Width - 20, 0, 20, Height, m_CurrentState);
			RectangleF rect = new RectangleF(0, 0, Width - 20, Height);
			SizeF size = g.MeasureString("Add", this.Font);
			g.DrawString("Add", this.Font, Brushes.Black, (Width - 20 - size.Width) / 2, (Height - size.Height) / 2);
		}

		private void MyButtonDropDown_MouseDown(object sender, MouseEventArgs e)
		{
			m_CurrentState = System.Windows.Forms.ButtonState.Pushed;
			this.Invalidate();
			// Releases mouse capture before the menu opens; MouseMove only changes the look while
			// capture is held.
			this.Capture = false;
			if (ContextMenu != null)
			{
				ContextMenu.Show(this, new Point(0, Height));
			}
			// Returns to the normal look after showing the menu.
			m_CurrentState = System.Windows.Forms.ButtonState.Normal;
			this.Invalidate();
		}

		private void MyButtonDropDown_MouseMove(object sender, MouseEventArgs e)
		{
			if (Capture == true)
			{
				ButtonState newState;
				// Shows the pushed look only while the pointer is inside the control's bounds.
				if (e.X >= 0 && e.Y >= 0 && e.X < Width && e.Y < Height)
				{
					newState = ButtonState.Pushed;
				}
				else
				{
					newState = ButtonState.Normal;
				}
				if (m_CurrentState != newState)
				{
					m_CurrentState = newState;
					Invalidate();
				}
			}
		}

		private void MyButtonDropDown_MouseUp(object sender, MouseEventArgs e)
		{
			m_CurrentState = System.Windows.Forms.ButtonState.Normal;
			Invalidate();
		}
	}
}
