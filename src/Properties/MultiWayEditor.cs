/*
 * Edits a layer built from several parent layers. The parent layers are listed as a checklist, the
 * function is Mask, Coincidence Count or Composite, and the layer has its own name and colour. The
 * constructor loads the layer's current map into the controls while bInLoad is set, so the loading
 * does not fire changes back into the layer. Every later user change updates the layer's
 * MultiWayMap or its settings, refreshes the MultiWay view through UpdateLayers, and raises
 * Changed so the host can react. Checking a parent also adds this layer to that parent's
 * InfluencedLayers, and unchecking removes it from both.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Colours;
using PRITAVIO.Custom;
using System.Collections.Generic;

namespace PRITAVIO.Properties
{
	/// <summary>
	/// Summary description for MultiWayEditor.
	/// </summary>
	public class MultiWayEditor : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.CheckedListBox ctlLayers;
		private ThemeGroupBox Layers;
		private MultiWay ctlMultiWay;
		private ThemeGroupBox groupBox1;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// A public delegate field that the host sets after construction, so it is always null
		/// while the constructor runs.
		/// </summary>
		public LayerChangedEvent Changed;
		private PRITAVIO.DataLayerItem m_Layer = null;
		private List<DataLayerItem> m_ParentLayers = null;
		private System.Windows.Forms.TextBox ctlLayerName;
		private System.Windows.Forms.Label label1;
        private ThemeGroupBox groupBox2;
        private System.Windows.Forms.ComboBox ctlMultiWayFunction;
        private MaskConjunction ctlMaskConjunction;
        private System.Windows.Forms.ComboBox ctlColors;
        /// <summary>
        /// While this is set, the checklist, function and conjunction handlers return at once and
        /// do not write back to the layer.
        /// </summary>
        private bool bInLoad = false;

		public MultiWayEditor( List<DataLayerItem> parentLayers, DataLayerItem layer )
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            m_Layer = layer;
            m_ParentLayers = parentLayers;
            // The captions are added in the same order as parentLayers, so a checklist index is
            // also an index into m_ParentLayers, and ctlLayers_ItemCheck relies on this.
            foreach (DataLayerItem item in parentLayers)
                ctlLayers.Items.Add(item.Caption);
            UpdateLayers();

            ctlMultiWay.Layer = layer;
            
            ColourManager.InitialiseComboBox(ctlColors, layer);

			ctlLayerName.Text = layer.Caption;
            // Set only after the name and colour are loaded, just before the steps whose handlers
            // would otherwise change the map or the function.
            bInLoad = true;
            ctlMaskConjunction.Intersect = !layer.MultiMatchAny;
            foreach (MultiMapItem item in m_Layer.MultiWayMap.Values)
            {
				int k = parentLayers.IndexOf(item.Layer);
                if (k >= 0)
                    ctlLayers.SetItemChecked(k, true);
			}

            // The index follows the order of the items: 0 is Mask, 1 is Coincidence Count and 2 is
            // Composite.
            ctlMultiWayFunction.SelectedIndex = m_Layer.MultiWayFunction;
            bInLoad = false;
            
            // These handlers are attached after loading, so setting Intersect above raises
            // nothing.
            ctlMultiWay.Changed += new LayerChangedEvent(ctlMultiWay_Changed);
            ctlMaskConjunction.Changed += new ConjuctionChangedEvent(ctlMaskConjunction_Changed);
            // The AND/OR conjunction matters only for Mask (function 0). The other functions show
            // the colour choice instead.
            ctlMaskConjunction.Visible = m_Layer.MultiWayFunction == 0;
            ctlColors.Visible = m_Layer.MultiWayFunction != 0;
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

        /// <summary>
        /// Recomputes the layer before passing the event on, so listeners see up-to-date data.
        /// </summary>
        void ctlMultiWay_Changed(DataLayerItem layer)
		{
			layer.UpdateLayer();
			if (Changed != null)
				Changed(layer);
		}

		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.Layers = new PRITAVIO.Properties.ThemeGroupBox();
            this.ctlLayers = new System.Windows.Forms.CheckedListBox();
            this.ctlMultiWay = new PRITAVIO.MultiWay();
            this.groupBox1 = new PRITAVIO.Properties.ThemeGroupBox();
            this.ctlMaskConjunction = new PRITAVIO.Custom.MaskConjunction();
            this.ctlLayerName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new PRITAVIO.Properties.ThemeGroupBox();
            this.ctlColors = new System.Windows.Forms.ComboBox();
            this.ctlMultiWayFunction = new System.Windows.Forms.ComboBox();
            this.Layers.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Layers
            // 
            this.Layers.Controls.Add(this.ctlLayers);
            this.Layers.Location = new System.Drawing.Point(8, 40);
            this.Layers.Name = "Layers";
            this.Layers.Size = new System.Drawing.Size(320, 184);
            this.Layers.TabIndex = 0;
            this.Layers.TabStop = false;
            this.Layers.Text = "Source Layers";
            // 
            // ctlLayers
            // 
            this.ctlLayers.CheckOnClick = true;
            this.ctlLayers.IntegralHeight = false;
            this.ctlLayers.Location = new System.Drawing.Point(8, 16);
            this.ctlLayers.Name = "ctlLayers";
            this.ctlLayers.Size = new System.Drawing.Size(304, 160);
            this.ctlLayers.TabIndex = 0;
            this.ctlLayers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ctlLayers_ItemCheck);
            // 
            // ctlMultiWay
            // 
            this.ctlMultiWay.Layer = null;
            this.ctlMultiWay.Layers = null;
            this.ctlMultiWay.Location = new System.Drawing.Point(16, 320);
            this.ctlMultiWay.Name = "ctlMultiWay";
            this.ctlMultiWay.Size = new System.Drawing.Size(304, 280);
            this.ctlMultiWay.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ctlMaskConjunction);
            this.groupBox1.Location = new System.Drawing.Point(8, 304);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(320, 328);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Multi-way map";
            // 
            // ctlMaskConjunction
            // 
            this.ctlMaskConjunction.Intersect = true;
            this.ctlMaskConjunction.Location = new System.Drawing.Point(264, 296);
            this.ctlMaskConjunction.Name = "ctlMaskConjunction";
            this.ctlMaskConjunction.Size = new System.Drawing.Size(49, 25);
            this.ctlMaskConjunction.TabIndex = 0;
            // 
            // ctlLayerName
            // 
            this.ctlLayerName.Location = new System.Drawing.Point(88, 8);
            this.ctlLayerName.Name = "ctlLayerName";
            this.ctlLayerName.Size = new System.Drawing.Size(120, 20);
            this.ctlLayerName.TabIndex = 21;
            this.ctlLayerName.Text = "newLayer1";
            this.ctlLayerName.TextChanged += new System.EventHandler(this.ctlLayerName_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 23);
            this.label1.TabIndex = 20;
            this.label1.Text = "Layer name:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.ctlColors);
            this.groupBox2.Controls.Add(this.ctlMultiWayFunction);
            this.groupBox2.Location = new System.Drawing.Point(8, 232);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(320, 72);
            this.groupBox2.TabIndex = 22;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Function";
            // 
            // ctlColors
            // 
            this.ctlColors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlColors.Location = new System.Drawing.Point(152, 16);
            this.ctlColors.Name = "ctlColors";
            this.ctlColors.Size = new System.Drawing.Size(160, 21);
            this.ctlColors.TabIndex = 1;
            this.ctlColors.SelectedIndexChanged += new System.EventHandler(this.ctlColors_SelectedIndexChanged);
            // 
            // ctlMultiWayFunction
            // 
            this.ctlMultiWayFunction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ctlMultiWayFunction.Items.AddRange(new object[] {
            "Mask",
            "Coincidence Count",
            "Composite"});
            this.ctlMultiWayFunction.Location = new System.Drawing.Point(8, 16);
            this.ctlMultiWayFunction.Name = "ctlMultiWayFunction";
            this.ctlMultiWayFunction.Size = new System.Drawing.Size(136, 21);
            this.ctlMultiWayFunction.TabIndex = 0;
            this.ctlMultiWayFunction.SelectedIndexChanged += new System.EventHandler(ctlMultiWayFunction_SelectedIndexChanged);
            // 
            // MultiWayEditor
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.ctlLayerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ctlMultiWay);
            this.Controls.Add(this.Layers);
            this.Controls.Add(this.groupBox1);
            this.Name = "MultiWayEditor";
            this.Size = new System.Drawing.Size(336, 672);
            this.Layers.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        /// <summary>
        /// Rebuilds the list of source layers shown by the MultiWay view, in the order the map
        /// gives its values.
        /// </summary>
        private void UpdateLayers()
        {
            ArrayList layers = new ArrayList();
            foreach (MultiMapItem item in m_Layer.MultiWayMap.Values)
                layers.Add(item.Layer);
            ctlMultiWay.Layers = layers;
        }

        /// <summary>
        /// ItemCheck fires before the box state changes, which is why e.NewValue is read rather
        /// than the list's current state.
        /// </summary>
        private void ctlLayers_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            if (bInLoad) return;
            DataLayerItem item = m_ParentLayers[e.Index];
            if (e.NewValue == CheckState.Checked)
            {
                // Checking a parent adds a new map entry and registers this layer with that
                // parent. Unchecking undoes both steps, so the map and the parent's
                // InfluencedLayers stay in step.
                m_Layer.MultiWayMap[item] = new MultiMapItem(item, 2, 4);
                item.InfluencedLayers.Add(m_Layer);
            }
            else
            {
                m_Layer.MultiWayMap.Remove(item);
                item.InfluencedLayers.Remove(m_Layer);
            }
            UpdateLayers();
            m_Layer.UpdateLayer();
            if (Changed != null)
                Changed(m_Layer);
        }

        private void ctlLayerName_TextChanged(object sender, System.EventArgs e)
        {
            m_Layer.Caption = ctlLayerName.Text;
            if (Changed != null)
                Changed(m_Layer);
        }

        private void ctlMultiWayFunction_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bInLoad) return;
            m_Layer.MultiWayFunction = ctlMultiWayFunction.SelectedIndex;
            ctlMultiWay.Invalidate();
            if (Changed != null)
                Changed(m_Layer);
            ctlMaskConjunction.Visible = m_Layer.MultiWayFunction == 0;
            ctlColors.Visible = m_Layer.MultiWayFunction != 0;
        }

        private void ctlMaskConjunction_Changed()
        {
            if (bInLoad) return;
            // Intersect means every source must match, so MultiMatchAny is stored as its inverse.
            m_Layer.MultiMatchAny = !ctlMaskConjunction.Intersect;
            if (Changed != null)
                Changed(m_Layer);
        }

        private void ctlColors_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This handler has no bInLoad guard, so it also runs for any selection change made
            // while the list is being filled.
            PRITAVIO.Colours.ColourManager.ChangedComboBox(ctlColors, m_Layer);
            if (Changed != null)
                Changed(m_Layer);
        }
	}
}
