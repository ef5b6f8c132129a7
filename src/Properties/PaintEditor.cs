/*
 * A user control for editing a DataLayerItem. Its text box writes the layer's caption, and a
 * SimpleClassEditor is given the layer. The Edit button opens a paint dialog, and the Info button
 * shows the layer's source path and info. The constructor needs InitializeComponent to run before
 * it sizes the editor and places the buttons below it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRITAVIO.Properties
{
	public class PaintEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Button btnEdit;
		private System.ComponentModel.Container components = null;
		private PRITAVIO.Controls.SimpleClassEditor simpleClassEditor1;
		private System.Windows.Forms.TextBox ctlLayerName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnInfo;
		private DataLayerItem layer;
		public PaintEditor( DataLayerItem layer )
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The Info button is hidden when the layer has no info, so btnInfo_Click can only fire
			// for layers that have it.
			if ( !layer.HasInfo )
			{
				btnInfo.Visible = false;
			}

			this.layer = layer;
			this.simpleClassEditor1.SetLayer( layer );
			// The editor is resized first because the buttons below are positioned from its new
			// Bottom.
			this.simpleClassEditor1.Height = this.simpleClassEditor1.OptimalHeight;

			this.btnEdit.Top = this.simpleClassEditor1.Bottom;
			this.btnInfo.Top = this.simpleClassEditor1.Bottom;
			// Setting Text can raise ctlLayerName_TextChanged, which dereferences layer, so the
			// field must already be assigned.
			this.ctlLayerName.Text = layer.Caption;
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
			this.btnEdit = new System.Windows.Forms.Button();
			this.simpleClassEditor1 = new PRITAVIO.Controls.SimpleClassEditor();
			this.ctlLayerName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnInfo = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnEdit
			// 
			this.btnEdit.Location = new System.Drawing.Point(248, 248);
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(75, 23);
			this.btnEdit.TabIndex = 3;
			this.btnEdit.Text = "Edit...";
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			// 
			// simpleClassEditor1
			// 
			this.simpleClassEditor1.Location = new System.Drawing.Point(0, 32);
			this.simpleClassEditor1.Name = "simpleClassEditor1";
			this.simpleClassEditor1.Size = new System.Drawing.Size(336, 208);
			this.simpleClassEditor1.TabIndex = 4;
			// 
			// ctlLayerName
			// 
			this.ctlLayerName.Location = new System.Drawing.Point(88, 8);
			this.ctlLayerName.Name = "ctlLayerName";
			this.ctlLayerName.Size = new System.Drawing.Size(120, 20);
			this.ctlLayerName.TabIndex = 24;
			this.ctlLayerName.Text = "newLayer1";
			this.ctlLayerName.TextChanged += new System.EventHandler(this.ctlLayerName_TextChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 20);
			this.label1.TabIndex = 23;
			this.label1.Text = "Layer name:";
			// 
			// btnInfo
			// 
			this.btnInfo.Location = new System.Drawing.Point(176, 248);
			this.btnInfo.Name = "btnInfo";
			this.btnInfo.Size = new System.Drawing.Size(56, 24);
			this.btnInfo.TabIndex = 28;
			this.btnInfo.Text = "Info";
			this.btnInfo.Click += new System.EventHandler(this.btnInfo_Click);
			// 
			// PaintEditor
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.btnInfo);
			this.Controls.Add(this.ctlLayerName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.simpleClassEditor1);
			this.Controls.Add(this.btnEdit);
			this.Name = "PaintEditor";
			this.Size = new System.Drawing.Size(336, 464);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnEdit_Click(object sender, System.EventArgs e)
		{
			PRITAVIO.Dialogs.EditPaintDlg dlg = new PRITAVIO.Dialogs.EditPaintDlg( layer );
			// OK saves the layer and writes its log, and any other result reverts the paint. The
			// layer is updated either way.
			if ( dlg.ShowDialog() == DialogResult.OK )
			{
				DataLayerItem.SaveLayer( layer.m_DataPtr, layer.SourcePath, false );
				layer.WriteUserLayerLog();
			}
			else
			{
				layer.RevertUserPaint();
			}
			dlg.Dispose();
			layer.UpdateLayer();
		}

		private void ctlLayerName_TextChanged(object sender, System.EventArgs e)
		{
			layer.Caption = this.ctlLayerName.Text;
		}

		private void btnInfo_Click(object sender, System.EventArgs e)
		{
			PRITAVIO.Dialogs.CopyMessageBox.Show( this, layer.SourcePath, layer.Info );
		}

	}
}
