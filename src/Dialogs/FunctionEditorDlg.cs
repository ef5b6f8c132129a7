/*
 * Loads the layer's FunctionText into the editor and offers every other project layer for
 * insertion. On OK it writes the text back to the layer only if parsing raises no exception.
 * Cancel leaves the layer's function untouched, because the text is copied back only in
 * btnOK_Click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Edits the function of a composite layer. Double-clicking a layer inserts it as [Caption]
	/// (normalised input) or, with the raw box ticked, as {Caption}. OK keeps the text only when
	/// the function parser reads it.
	/// </summary>
	public class FunctionEditorDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtFunction;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox lstLayers;
		private System.Windows.Forms.CheckBox chkRaw;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private Project m_Project;
		private DataLayerItem m_Layer;

		public FunctionEditorDlg(Project project, DataLayerItem layer)
		{
			InitializeComponent();

			m_Project = project;
			m_Layer = layer;
			txtFunction.Text = layer.FunctionText;
			// A composite cannot take itself as an input.
			foreach (DataLayerItem item in project.Layers)
			{
				if (item != layer)
					lstLayers.Items.Add(item);
			}
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtFunction = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.lstLayers = new System.Windows.Forms.ListBox();
			this.chkRaw = new System.Windows.Forms.CheckBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(400, 30);
			this.label1.TabIndex = 0;
			this.label1.Text = "X = a function of [Layer] (normalised input), {Layer} (raw input), numbers, + - * /, " +
				"( ), min(a, b, ...) and max(a, b, ...)";
			// 
			// txtFunction
			// 
			this.txtFunction.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFunction.Location = new System.Drawing.Point(8, 40);
			this.txtFunction.Multiline = true;
			this.txtFunction.Name = "txtFunction";
			this.txtFunction.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtFunction.Size = new System.Drawing.Size(400, 64);
			this.txtFunction.TabIndex = 1;
			this.txtFunction.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(250, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Double-click a layer to insert it:";
			// 
			// lstLayers
			// 
			this.lstLayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstLayers.Location = new System.Drawing.Point(8, 130);
			this.lstLayers.Name = "lstLayers";
			this.lstLayers.Size = new System.Drawing.Size(400, 121);
			this.lstLayers.TabIndex = 3;
			this.lstLayers.DoubleClick += new System.EventHandler(this.lstLayers_DoubleClick);
			// 
			// chkRaw
			// 
			this.chkRaw.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkRaw.Location = new System.Drawing.Point(8, 262);
			this.chkRaw.Name = "chkRaw";
			this.chkRaw.Size = new System.Drawing.Size(200, 20);
			this.chkRaw.TabIndex = 4;
			this.chkRaw.Text = "Insert raw input {Layer}";
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(252, 260);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(333, 260);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Cancel";
			// 
			// FunctionEditorDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(416, 292);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.chkRaw);
			this.Controls.Add(this.lstLayers);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtFunction);
			this.Controls.Add(this.label1);
			this.MinimizeBox = false;
			this.Name = "FunctionEditorDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Composite Function";
			this.ResumeLayout(false);

		}
		#endregion

		private void lstLayers_DoubleClick(object sender, System.EventArgs e)
		{
			DataLayerItem item = lstLayers.SelectedItem as DataLayerItem;
			if (item == null)
				return;
			// For a layer captioned Slope this gives "[Slope]", or "{Slope}" when the raw box is
			// ticked.
			string text = chkRaw.Checked ? "{" + item.Caption + "}" : "[" + item.Caption + "]";
			// Setting SelectedText replaces any highlighted text or inserts at the caret. Focus
			// then hands the box back so typing can go on.
			txtFunction.SelectedText = text;
			txtFunction.Focus();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Parsed as the layer itself parses it, with a placeholder grid: only the reading matters.
			try
			{
				PRITAVIO.Function.Parser.Parser parser = new PRITAVIO.Function.Parser.Parser(m_Layer.Fill9999, m_Layer.FillNoData,
					m_Project.Layers, new double[6], 10, 10, null, false);
				parser.ParseFunction(txtFunction.Text);
			}
			catch (Exception ex)
			{
				// The parser's exception message is the only feedback; the dialog stays open with
				// the text as typed.
				MessageBox.Show(this, ex.Message, Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			m_Layer.FunctionText = txtFunction.Text;
			DialogResult = DialogResult.OK;
		}
	}
}
