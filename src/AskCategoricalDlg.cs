/*
 * A modal prompt that asks whether a data layer should be imported as categorical or continuous
 * data. The caller reads the choice from the dialog result: Yes means Categorical, No means
 * Continuous and Cancel means Cancel. Enter picks Continuous, because it is the accept button, and
 * Escape cancels.
 */
namespace PRITAVIO
{
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for AskCategoricalDlg.
	/// </summary>
	public class AskCategoricalDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button ctlCategorical;
		private System.Windows.Forms.Button ctlContinuous;
		private System.Windows.Forms.Button ctlCancel;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AskCategoricalDlg(string name)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// This replaces the designer title set in InitializeComponent, so it must come after
			// that call. A null name becomes an empty string, which leaves " - Layer Data Format".
			this.Text = name + " - Layer Data Format";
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.ctlCategorical = new System.Windows.Forms.Button();
			this.ctlContinuous = new System.Windows.Forms.Button();
			this.ctlCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(280, 48);
			this.label1.TabIndex = 0;
			this.label1.Text = "The data layer you are adding appears as though it may be categorical data, rathe" +
				"r than a continuous data layer.";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 72);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(280, 24);
			this.label2.TabIndex = 1;
			this.label2.Text = "How do you want to import the data?";
			// 
			// ctlCategorical
			// 
			this.ctlCategorical.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.ctlCategorical.Location = new System.Drawing.Point(96, 112);
			this.ctlCategorical.Name = "ctlCategorical";
			this.ctlCategorical.Size = new System.Drawing.Size(88, 23);
			this.ctlCategorical.TabIndex = 3;
			this.ctlCategorical.Text = "Categorical";
			// 
			// ctlContinuous
			// 
			this.ctlContinuous.DialogResult = System.Windows.Forms.DialogResult.No;
			this.ctlContinuous.Location = new System.Drawing.Point(8, 112);
			this.ctlContinuous.Name = "ctlContinuous";
			this.ctlContinuous.Size = new System.Drawing.Size(80, 23);
			this.ctlContinuous.TabIndex = 2;
			this.ctlContinuous.Text = "Continuous";
			// 
			// ctlCancel
			// 
			this.ctlCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ctlCancel.Location = new System.Drawing.Point(208, 112);
			this.ctlCancel.Name = "ctlCancel";
			this.ctlCancel.TabIndex = 4;
			this.ctlCancel.Text = "Cancel";
			// 
			// AskCategoricalDlg
			// 
			this.AcceptButton = this.ctlContinuous;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ctlCancel;
			this.ClientSize = new System.Drawing.Size(292, 141);
			this.ControlBox = false;
			this.Controls.Add(this.ctlCancel);
			this.Controls.Add(this.ctlContinuous);
			this.Controls.Add(this.ctlCategorical);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "AskCategoricalDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Layer Data Format";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
