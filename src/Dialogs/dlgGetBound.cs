/*
 * Collects an optional float through one text box. On OK, the trimmed text is parsed into m_Value
 * only when the box is non-empty. HasValue is read from the box itself, so callers must check it
 * before trusting Value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Asks for one bound. The caller sets Text as the title and Value to preload a bound; an empty
	/// box closed with OK means no bound (HasValue false).
	/// </summary>
	public class dlgGetBound : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtValue;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private float m_Value;

		public dlgGetBound()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Value (leave empty to use the data\'s own):";
			// 
			// txtValue
			// 
			this.txtValue.Location = new System.Drawing.Point(8, 28);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(232, 20);
			this.txtValue.TabIndex = 1;
			this.txtValue.Text = "";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(84, 60);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(165, 60);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			// 
			// dlgGetBound
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(248, 92);
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtValue);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "dlgGetBound";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Set Bound";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// An empty box skips parsing, leaves m_Value at its preloaded or default value, and
			// closes with OK. A non-number keeps the dialog open and returns the focus to the box.
			if (HasValue && !float.TryParse(txtValue.Text.Trim(), out m_Value))
			{
				MessageBox.Show(this, "Please enter a number, or leave the box empty.", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtValue.Focus();
				return;
			}
			DialogResult = DialogResult.OK;
		}

		public float Value
		{
			get { return m_Value; }
			set
			{
				m_Value = value;
				// Writing the value into the box means HasValue becomes true after any preload.
				txtValue.Text = value.ToString();
			}
		}

		public bool HasValue
		{
			// Computed from the current text on every read; nothing is stored.
			get { return txtValue.Text.Trim().Length > 0; }
		}
	}
}
