/*
 * Lets the user recolour five numbered bins and assign each category value of a DataLayerItem to
 * one of those bins, pushing every assignment straight back to the layer. The constructor builds
 * five bin rows, five selector swatches and one row per category from the layer's category set. It
 * then calls recategorize once, so the layer starts with every category in bin 1. Rows are matched
 * to their data by position: each handler looks up its sender's index in the parallel ArrayLists
 * and uses that index into binColors, categoryMap and m_CategoryColors. Each category click stores
 * the selected bin, rebuilds the layer's CategoricalMap and invalidates the view picture box.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using PRITAVIO.Colours;

namespace PRITAVIO {
	public class EditCategoricalDlg : System.Windows.Forms.Form {
		private System.Windows.Forms.GroupBox binGroupBox;
		private System.Windows.Forms.Button ctlCancel;
		private System.Windows.Forms.Button ctlOK;
		private System.ComponentModel.Container components;
		/// <summary>
		/// Same list the palette control draws from. It is indexed 0 to 4 by bin row, while the bin
		/// numbers stored for categories are 1-based.
		/// </summary>
		private List<Color> binColors;
		private ArrayList binColorControls;
		private ArrayList binDescriptionControls;
		private ArrayList categorySelectorControls;
		private System.Windows.Forms.Panel ctlCategoryPanel;
		private System.Collections.ArrayList categoryDescriptionControls = new System.Collections.ArrayList();
		private System.Collections.ArrayList categoryColorControls = new System.Collections.ArrayList();
        /// <summary>
        /// Maps row index to category value, in the order GetCategorySet returned them. It keys the
        /// map built by recategorize and rebuilds the placeholder text.
        /// </summary>
        private System.Collections.ArrayList categoryMap = new System.Collections.ArrayList();
		private System.Windows.Forms.GroupBox ctlCategoriesGroup;
		/// <summary>
		/// Maps row index to a 1-based bin number, which painting reads back as binColors[bin - 1].
		/// Every row starts at 1 when it is created.
		/// </summary>
		private System.Collections.Hashtable m_CategoryColors = new Hashtable();
		private BinPalette binPalette1;
		/// <summary>
		/// Supplied by the caller and only invalidated here, so the layer is redrawn after each
		/// change of mapping.
		/// </summary>
		private System.Windows.Forms.PictureBox m_View;
        private DataLayerItem m_Layer;


		public EditCategoricalDlg(DataLayerItem item, PictureBox updateView) {
			InitializeComponent();

            this.m_View = updateView;
            this.m_Layer = item;

            binColors = item.Colors;
            binPalette1.Colors = binColors;

			Dictionary<int, string> categoryNames = item.LoadDefaultCategoricalLabels();

			binColorControls = new ArrayList();
			binDescriptionControls = new ArrayList();
			categorySelectorControls = new ArrayList();
			// Five rows 28 pixels apart. The second argument is the 1-based number shown in the
			// placeholder text.
			CreateBinEditRow( 16, 1 );
			CreateBinEditRow( 44, 2 );
			CreateBinEditRow( 72, 3 );
			CreateBinEditRow( 100, 4 );
			CreateBinEditRow( 128, 5 );


			for (int i = 0; i < 5; i++) {
				PictureBox box = new PictureBox();
				box.Location = new System.Drawing.Point( 8 + i*30, 16 );
				box.Size = new System.Drawing.Size(24, 24);
				// Only the second swatch gets a border.
				if (i == 1)
					box.BorderStyle = BorderStyle.FixedSingle;
				else
					box.BorderStyle = BorderStyle.None;
				box.Paint += new PaintEventHandler( binSelector_Paint );
				ctlCategoriesGroup.Controls.Add( box );
				categorySelectorControls.Add( box );
			}

			int[] existingCategories = item.GetCategorySet();

			int y = 4;
			for (int i = 0; i < existingCategories.Length; i++) {
				int category = existingCategories[i];
				CreateCategoryRow( y, category, categoryNames );
				y += 24;
			}

            // Overrides the height that follows from the designer's client size.
            this.Height = 630;

            // Without this call the layer keeps its previous map until the first category click,
            // even though every row already shows bin 1.
            recategorize();
		}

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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.binGroupBox = new System.Windows.Forms.GroupBox();
            this.ctlCancel = new System.Windows.Forms.Button();
            this.ctlOK = new System.Windows.Forms.Button();
            this.ctlCategoriesGroup = new System.Windows.Forms.GroupBox();
            this.binPalette1 = new BinPalette();
            this.ctlCategoryPanel = new System.Windows.Forms.Panel();
            this.ctlCategoriesGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // binGroupBox
            // 
            this.binGroupBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left)));
            this.binGroupBox.Location = new System.Drawing.Point(8, 8);
            this.binGroupBox.Name = "binGroupBox";
            this.binGroupBox.Size = new System.Drawing.Size(360, 82);
            this.binGroupBox.TabIndex = 8;
            this.binGroupBox.TabStop = false;
            this.binGroupBox.Text = "Bins";
            // 
            // ctlCancel
            // 
            this.ctlCancel.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.ctlCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ctlCancel.Location = new System.Drawing.Point(376, 40);
            this.ctlCancel.Name = "ctlCancel";
            this.ctlCancel.TabIndex = 10;
            this.ctlCancel.Text = "Cancel";
            // 
            // ctlOK
            // 
            this.ctlOK.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.ctlOK.Location = new System.Drawing.Point(376, 8);
            this.ctlOK.Name = "ctlOK";
            this.ctlOK.TabIndex = 9;
            this.ctlOK.Text = "OK";
            this.ctlOK.Click += new System.EventHandler(this.ctlOK_Click);
            // 
            // ctlCategoriesGroup
            // 
            this.ctlCategoriesGroup.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.ctlCategoriesGroup.Controls.Add(this.binPalette1);
            this.ctlCategoriesGroup.Controls.Add(this.ctlCategoryPanel);
            this.ctlCategoriesGroup.Location = new System.Drawing.Point(8, 98);
            this.ctlCategoriesGroup.Name = "ctlCategoriesGroup";
            this.ctlCategoriesGroup.Size = new System.Drawing.Size(360, 414);
            this.ctlCategoriesGroup.TabIndex = 12;
            this.ctlCategoriesGroup.TabStop = false;
            this.ctlCategoriesGroup.Text = "Categories";
            // 
            // binPalette1
            // 
            this.binPalette1.Colors = null;
            this.binPalette1.Location = new System.Drawing.Point(8, 16);
            this.binPalette1.Name = "binPalette1";
            this.binPalette1.Size = new System.Drawing.Size(336, 40);
            this.binPalette1.TabIndex = 5;
            // 
            // ctlCategoryPanel
            // 
            this.ctlCategoryPanel.AutoScroll = true;
            this.ctlCategoryPanel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.ctlCategoryPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ctlCategoryPanel.Location = new System.Drawing.Point(8, 56);
            this.ctlCategoryPanel.Name = "ctlCategoryPanel";
            this.ctlCategoryPanel.Size = new System.Drawing.Size(336, 344);
            this.ctlCategoryPanel.TabIndex = 4;
            // 
            // EditCategoricalDlg
            // 
            this.AcceptButton = this.ctlOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.ctlCancel;
            this.ClientSize = new System.Drawing.Size(456, 520);
            this.Controls.Add(this.ctlCategoriesGroup);
            this.Controls.Add(this.ctlCancel);
            this.Controls.Add(this.ctlOK);
            this.Controls.Add(this.binGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EditCategoricalDlg";
            this.Text = "Edit Categorical Layer";
            this.ctlCategoriesGroup.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		private void CreateBinEditRow( int y, int idx ) {
			PictureBox pic = new PictureBox();
			pic.Location = new System.Drawing.Point( 8, y-2 );
			pic.Size = new System.Drawing.Size( 24, 24 );
			pic.BorderStyle = BorderStyle.Fixed3D;
			pic.Paint += new PaintEventHandler( colorBox_Paint );
			pic.Click += new EventHandler( colorBox_Click );
			binGroupBox.Controls.Add( pic );

			TextBox text = new TextBox();
			text.Location = new System.Drawing.Point( 40, y );
			text.Size = new System.Drawing.Size( 94, 20 );
			text.Text = "bin " + idx;
			// Gray text marks a placeholder. The focus handlers clear it on entry and restore it
			// when the box is left empty.
			text.ForeColor = Color.Gray;
			text.GotFocus +=new EventHandler(descriptionTextBox_GotFocus );
			text.LostFocus +=new EventHandler(descriptionTextBox_LostFocus);
			binGroupBox.Controls.Add( text );

			binDescriptionControls.Add( text );
			binColorControls.Add( pic );
		}

		private void CreateCategoryRow(int y, int idx, Dictionary<int, string> names ) {
			PictureBox pic = new PictureBox();
			pic.Location = new System.Drawing.Point( 8, y );
			pic.Size = new System.Drawing.Size( 22, 22 );
			pic.BorderStyle = BorderStyle.Fixed3D;
			pic.Click += new EventHandler( categoryBin_Click );
			pic.Paint += new PaintEventHandler( categoryBin_Paint );
			ctlCategoryPanel.Controls.Add( pic );

			string name = null;
			if (names != null)
				if (names.ContainsKey( idx ))
					name = names[idx];
			TextBox text = new TextBox();
			text.Location = new System.Drawing.Point( 40, y );
			text.Size = new System.Drawing.Size( 254, 20 );
			if (name != null)
				text.Text = name;
			else {
				// When the dictionary is null or has no name for this value, the row falls back to
				// a gray placeholder using the category value, such as "category 7".
				text.Text = "category " + idx;
				text.ForeColor = Color.Gray;
			}
			text.GotFocus +=new EventHandler( categoryDescription_GotFocus );
			text.LostFocus +=new EventHandler( categoryDescription_LostFocus );
			ctlCategoryPanel.Controls.Add( text );

			categoryMap.Add( idx );
			// The key is this row's index, taken before the picture box is appended, so keys run
			// 0, 1, 2 in step with the control lists.
			m_CategoryColors.Add( categoryColorControls.Count, 1 );
			categoryColorControls.Add( pic );
			categoryDescriptionControls.Add( text );
		}

		private void colorBox_Paint(object sender, PaintEventArgs e) {	
			PictureBox box = sender as PictureBox;
			int idx = binColorControls.IndexOf( box );
			using (SolidBrush brush = new SolidBrush( binColors[idx] ))
				e.Graphics.FillRectangle( brush, 0,0, box.Width, box.Height );
		}

		private void colorBox_Click(object sender, System.EventArgs e) {
			PictureBox box = sender as PictureBox;
			int idx = binColorControls.IndexOf( box );

            // The edit works on binColors itself, and this swatch is repainted only when the edit
            // reports a change.
            if (ColourManager.EditBinColor(m_Layer, binColors, idx))
                box.Invalidate();
		} 

		private void descriptionTextBox_GotFocus(object sender, System.EventArgs e) {
			TextBox tb = sender as TextBox;
			if (tb.ForeColor == Color.Gray) {
				tb.ForeColor = Color.Black;
				tb.Text = "";
			}
		}

		private void descriptionTextBox_LostFocus(object sender, System.EventArgs e) {
			TextBox tb = sender as TextBox;
			int idx = binDescriptionControls.IndexOf( tb );
			if (tb.Text.Length == 0) {
				tb.ForeColor = Color.Gray;
				// Index 0 restores "bin 1", matching the numbering used when the rows were
				// created.
				tb.Text = "bin " + (idx + 1);
			}
		}

		private void categoryBin_Paint(object sender, PaintEventArgs e) {	
			PictureBox box = sender as PictureBox;
			int idx = categoryColorControls.IndexOf( sender );
			// Rows with no entry stay unpainted. The subtraction turns bin 3 into binColors[2].
			if (m_CategoryColors.ContainsKey( idx )) {
				int assignedBin = (int)m_CategoryColors[idx];
				using (SolidBrush brush = new SolidBrush( binColors[assignedBin - 1] ))
					e.Graphics.FillRectangle( brush, 0,0, box.Width, box.Height );
			}
		}
 
		private void categoryDescription_GotFocus(object sender, System.EventArgs e) {
			TextBox tb = sender as TextBox;
			if (tb.ForeColor == Color.Gray) {
				tb.ForeColor = Color.Black;
				tb.Text = "";
			}
		}

		private void categoryDescription_LostFocus(object sender, System.EventArgs e) {
			TextBox tb = sender as TextBox;
			int idx = categoryDescriptionControls.IndexOf( tb );
			if (tb.Text.Length == 0) {
				tb.ForeColor = Color.Gray;
				// Restores the category value from categoryMap, not the row index, so row 0 for
				// category 7 shows "category 7".
				tb.Text = "category " + categoryMap[idx];
			}
		}



		private void recategorize() {
			// Keyed by category value. Example: row 0 with category 7 in bin 3 sets palette[7] = 3.
			Dictionary<int, byte> palette = new Dictionary<int, byte>();
			foreach (int i in m_CategoryColors.Keys) {
                int category = (int)categoryMap[i];
                // A category value that appears in more than one row keeps whichever row is
                // visited last.
                palette[category] = (byte)(int)m_CategoryColors[i];
			} 
			// Assigned on every call, so the layer changes while the dialog is still open, before
			// OK or Cancel is chosen.
			m_Layer.CategoricalMap = palette;

			m_View.Invalidate(); // force invalidate layer
		}


		private void categoryBin_Click(object sender, System.EventArgs e) {
			PictureBox box = sender as PictureBox;
			int idx = categoryColorControls.IndexOf( sender );
			// Stored as is and later read as a 1-based bin number by categoryBin_Paint.
			int tobin = binPalette1.SelectedBin;
			if (m_CategoryColors.ContainsKey( idx )) {
				m_CategoryColors[idx] = tobin;
			} else
				m_CategoryColors.Add( idx, tobin );
			box.Invalidate();
		
			// Repaints the layer view with the new assignment.
			recategorize();
		}

		private void binSelector_Paint(object sender, PaintEventArgs e) {	
			PictureBox box = sender as PictureBox;
			int idx = categorySelectorControls.IndexOf( sender );
			// Selector index i uses binColors[i], the same colour as bin row i + 1.
			using (SolidBrush brush = new SolidBrush( binColors[idx] ))
				e.Graphics.FillRectangle( brush, 0,0, box.Width, box.Height );
		}

		private void ctlOK_Click(object sender, System.EventArgs e) {
			// Setting DialogResult closes the modal dialog. Cancel closes through the button's own
			// DialogResult.
			DialogResult = DialogResult.OK;
        }
	}
}
