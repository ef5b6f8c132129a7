/*
 * Shows the project's layers as boxes on a scrollable, zoomable canvas. Each DataLayerItem keeps
 * its position and size in world units. Multiplying by m_ZoomFactor gives content pixels, and
 * subtracting leftPos/topPos, which track the scroll bars, gives screen pixels. Drops from the
 * popups open rasters or build layers, the mouse handlers select, move, resize, pan and zoom, and
 * DrawProject paints arrows, boxes and captions for both the screen and the printer. Project and
 * Model must be set before use, and JustOpened must run once after a project is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Controls;

namespace PRITAVIO
{
	public class VisualPane : UserControl
	{
        private int lastClickX;
        private int lastClickY;
        /// <summary>
        /// GetKeyState sets the high bit (32768) of its result while the given key is down, so the
        /// handlers can read held keys outside key events.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern short GetKeyState(int nVirtKey);
        
		/// <summary>
		/// Selected layers in the order they were selected. SingleSelectedLayer is element 0, and
		/// the delete, print, report, align and size commands all act on this list.
		/// </summary>
		private ArrayList m_Selection = new ArrayList();
		/// <summary>
		/// Content pixels per world unit. Zoom keeps it between 1/8 and 8 by halving or doubling;
		/// the ZoomFactor setter accepts any value.
		/// </summary>
		private float m_ZoomFactor = 1;
		/// <summary>
		/// Content-pixel position of the pane's top-left corner, kept equal to the horizontal
		/// scroll bar's Value; topPos does the same for the vertical bar.
		/// </summary>
		private int leftPos = 32;
		private int topPos = 32;
        private Hashtable cachedOverlays = new Hashtable();

		private PictureBox pictureBox1;
		private IContainer components = null;

		/// <summary>
		/// Layer being moved or resized while the button is held; VisualPane_MouseUp clears it.
		/// </summary>
		private DataLayerItem m_TrackingLayer;
		/// <summary>
		/// Its meaning depends on the drag. For a pan it is the content point under the cursor at
		/// the press; for a move, the cursor's offset from the layer's top-left; for a resize, its
		/// offset from the bottom-right corner. All are in content pixels.
		/// </summary>
		private int m_TrackingDeltaX;
		private int m_TrackingDeltaY;
		private bool m_TrackingGrab;
		private bool m_TrackingResize;
		public PRITAVIO.Popups.OverlayPopup Overlays;

		/// <summary>
		/// Last tooltip text applied, so SetToolTip is called only when the hovered layer's tip
		/// changes.
		/// </summary>
		private string m_CurrentTip = "";

		public VisualPane()
		{
			InitializeComponent();
            // Cursors and images are loaded from manifest resources scoped to this type's
            // namespace.
            m_OpenGrabCursor = new Cursor(GetType(), "openGrab.cur");
            m_GrabCursor = new Cursor(GetType(), "drag.cur");
            m_MagnifyCursor = new Cursor(GetType(), "magnify.cur");
            m_DemagnifyCursor = new Cursor(GetType(), "unmagnify.cur");
            ctlHorzScroller.Cursor = Cursors.Arrow;
            ctlVertScroller.Cursor = Cursors.Arrow;
            pictureBox1.Cursor = Cursors.Arrow;
            m_SplashImage = new Bitmap(GetType(), "splash.jpg");
            m_HideTools = new Bitmap(GetType(), "hidetools.png");
            m_ShowTools = new Bitmap(GetType(), "showtools.png");
            this.MouseWheel += new MouseEventHandler(VisualPane_MouseWheel);
		}

        /// <summary>
        /// Side length of a new layer box in world units; drops subtract half of it to centre the
        /// box on the cursor.
        /// </summary>
        private int DefaultItemSize { get { return 200; } }

        /// <summary>
        /// Null until set. Paint and MouseDown do nothing without it, but the menu and drop
        /// handlers use it unchecked.
        /// </summary>
        private PRITAVIO.Model.Project m_Project;

        /// <summary>
        /// Get/Set the display's project
        /// </summary>
        public PRITAVIO.Model.Project Project
        {
            get {
                return m_Project;
            }
            set {
                m_Project = value;
            }
        }

		#region Component Designer generated code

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

        internal bool TransparentSliderVisible { set { transparencySlider1.Visible = value; } }

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.ctlHorzScroller = new System.Windows.Forms.HScrollBar();
            this.ctlVertScroller = new System.Windows.Forms.VScrollBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ctlItemContextMenu = new System.Windows.Forms.ContextMenu();
            this.menuCopyLog = new System.Windows.Forms.MenuItem();
            this.menuCopyImage = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuNewUserLayer = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuChangeSource = new System.Windows.Forms.MenuItem();
            this.menuDelete = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuReporting = new System.Windows.Forms.MenuItem();
            this.menuSaveImage = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuUseAsUnderlay = new System.Windows.Forms.MenuItem();
            this.menuGoogleEarth = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuPrint = new System.Windows.Forms.MenuItem();
            this.ctlPrint = new System.Windows.Forms.PrintDialog();
            this.ctlPrintLayer = new System.Drawing.Printing.PrintDocument();
            this.ctlPageSetup = new System.Windows.Forms.PageSetupDialog();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.transparencySlider1 = new PRITAVIO.Controls.TransparencySlider();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // ctlHorzScroller
            // 
            this.ctlHorzScroller.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlHorzScroller.Location = new System.Drawing.Point(0, 397);
            this.ctlHorzScroller.Name = "ctlHorzScroller";
            this.ctlHorzScroller.Size = new System.Drawing.Size(528, 17);
            this.ctlHorzScroller.TabIndex = 0;
            this.ctlHorzScroller.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ctlHorzScroller_Scroll);
            // 
            // ctlVertScroller
            // 
            this.ctlVertScroller.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctlVertScroller.Location = new System.Drawing.Point(528, 0);
            this.ctlVertScroller.Name = "ctlVertScroller";
            this.ctlVertScroller.Size = new System.Drawing.Size(17, 397);
            this.ctlVertScroller.TabIndex = 1;
            this.ctlVertScroller.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ctlVertScroller_Scroll);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox1.Location = new System.Drawing.Point(528, 397);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // ctlItemContextMenu
            // 
            this.ctlItemContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCopyLog,
            this.menuCopyImage,
            this.menuItem4,
            this.menuNewUserLayer,
            this.menuItem3,
            this.menuChangeSource,
            this.menuDelete,
            this.menuItem1,
            this.menuReporting,
            this.menuSaveImage,
            this.menuItem2,
            this.menuUseAsUnderlay,
            this.menuGoogleEarth,
            this.menuItem5,
            this.menuPrint});
            // 
            // menuCopyLog
            // 
            this.menuCopyLog.Index = 0;
            this.menuCopyLog.Text = "Copy Log As Text";
            this.menuCopyLog.Click += new System.EventHandler(this.menuCopyLog_Click);
            // 
            // menuCopyImage
            // 
            this.menuCopyImage.Index = 1;
            this.menuCopyImage.Text = "Copy Layer As Image";
            this.menuCopyImage.Click += new System.EventHandler(this.menuCopyImage_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 2;
            this.menuItem4.Text = "-";
            // 
            // menuNewUserLayer
            // 
            this.menuNewUserLayer.Index = 3;
            this.menuNewUserLayer.Text = "New User Layer...";
            this.menuNewUserLayer.Click += new System.EventHandler(this.menuNewUserLayer_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 4;
            this.menuItem3.Text = "-";
            // 
            // menuChangeSource
            // 
            this.menuChangeSource.Index = 5;
            this.menuChangeSource.Text = "Fix Source...";
            this.menuChangeSource.Visible = false;
            this.menuChangeSource.Click += new System.EventHandler(this.menuChangeSource_Click);
            // 
            // menuDelete
            // 
            this.menuDelete.Index = 6;
            this.menuDelete.Text = "Remove";
            this.menuDelete.Click += new System.EventHandler(this.menuDelete_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 7;
            this.menuItem1.Text = "Export...";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuReporting
            // 
            this.menuReporting.Index = 8;
            this.menuReporting.Text = "Reporting...";
            this.menuReporting.Click += new System.EventHandler(this.menuReporting_Click);
            // 
            // menuSaveImage
            // 
            this.menuSaveImage.Index = 9;
            this.menuSaveImage.Text = "Save Image...";
            this.menuSaveImage.Click += new System.EventHandler(this.menuSaveImage_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 10;
            this.menuItem2.Text = "-";
            // 
            // menuUseAsUnderlay
            // 
            this.menuUseAsUnderlay.Index = 11;
            this.menuUseAsUnderlay.Text = "Use as underlay";
            this.menuUseAsUnderlay.Click += new System.EventHandler(this.menuUseAsUnderlay_Click);
            // 
            // menuGoogleEarth
            // 
            this.menuGoogleEarth.Index = 12;
            this.menuGoogleEarth.Text = "Show in Google Earth";
            this.menuGoogleEarth.Click += new System.EventHandler(this.menuGoogleEarth_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 13;
            this.menuItem5.Text = "-";
            // 
            // menuPrint
            // 
            this.menuPrint.Index = 14;
            this.menuPrint.Text = "Print...";
            this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
            // 
            // ctlPrintLayer
            // 
            this.ctlPrintLayer.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.ctlPrintLayer_PrintPage);
            // 
            // transparencySlider1
            // 
            this.transparencySlider1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.transparencySlider1.BackColor = System.Drawing.SystemColors.Control;
            this.transparencySlider1.Location = new System.Drawing.Point(192, 357);
            this.transparencySlider1.Name = "transparencySlider1";
            this.transparencySlider1.Size = new System.Drawing.Size(336, 40);
            this.transparencySlider1.TabIndex = 3;
            this.transparencySlider1.Visible = false;
            // 
            // VisualPane
            // 
            this.AllowDrop = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.transparencySlider1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.ctlVertScroller);
            this.Controls.Add(this.ctlHorzScroller);
            this.Name = "VisualPane";
            this.Size = new System.Drawing.Size(544, 413);
            this.Load += new System.EventHandler(this.VisualPane_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.VisualPane_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.VisualPane_DragEnter);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.VisualPane_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VisualPane_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.VisualPane_KeyPress);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VisualPane_KeyUp);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VisualPane_MouseDown);
            this.MouseLeave += new System.EventHandler(this.VisualPane_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.VisualPane_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.VisualPane_MouseUp);
            this.Resize += new System.EventHandler(this.VisualPane_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Accepts the popups' dataset, group and overlay items and the combiner factories as
		/// copies; VisualPane_DragDrop handles exactly these formats.
		/// </summary>
		private void VisualPane_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("PRITAVIO.Popups.ClassifiedItem", false) ||
				e.Data.GetDataPresent("PRITAVIO.Popups.OverlayItem", false) ||
                e.Data.GetDataPresent("PRITAVIO.Popups.PrimaryItem", false) ||
                e.Data.GetDataPresent("PRITAVIO.Popups.PrimaryItemGroup", false) ||
                e.Data.GetDataPresent("PRITAVIO.Popups.ClassifiedItemGroup", false)  ||
				e.Data.GetDataPresent("PRITAVIO.DragCombinerFactory"))
				e.Effect = DragDropEffects.Copy;
			else
				e.Effect = DragDropEffects.None;
		}

        /// <summary>
        /// Opens the raster at path, chooses its DataLayerType and adds it centred on pt. A file
        /// that GetIsClassifiedFloatData recognises opens as continuous or classified according to
        /// its float flag. Otherwise a categorical raster becomes continuous when it has a default,
        /// categorical (numerical categorical with label weights) when it has a labels text, and in
        /// any other case the user is asked. forceFloat skips all of this and loads continuous
        /// data.
        /// </summary>
        private bool DropDatasetLayer(Point pt, string path, string datasetName, bool bIsClassifiedData, bool forceFloat)
        {
            bool bIsFloat;
            DataLayerType type;
            IntPtr layer;
            if (!forceFloat && DataLayerItem.GetIsClassifiedFloatData(path, out bIsFloat))
            {
                if (bIsFloat)
                {
                    type = DataLayerType.DiskContinuousData;
                    layer = DataLayerItem.OpenDataLayer(path);
                }
                else
                {
                    type = DataLayerType.DiskClassifiedData;
                    layer = DataLayerItem.OpenClassifiedLayer(path);
                }
                // A zero handle adds nothing but still returns true, so a failed open does not
                // stop the remaining layers of a temporal import.
                if (layer == IntPtr.Zero)
                {
                    return true;
                }
            }
            else
            {
                layer = DataLayerItem.OpenDataLayer(path);
                if (layer == IntPtr.Zero)
                {
                    return true;
                }
                if (!forceFloat && DataLayerItem.LayerIsCategorical(layer)!=0)
                {
                    if (DataLayerItem.LayerHasDefault(path))
                    {
                        type = DataLayerType.DiskContinuousData;
                    }
                    else if (DataLayerItem.HasCategoricalLabelsTxt(path))
                    {
                        type = DataLayerType.DiskCategoricalData;
                        if (DataLayerItem.HasCategoricalLabelsWeight(path))
                        {
                            type = DataLayerType.DiskNumericalCategorical;
                        }
                    }
                    else
                    {
                        // Yes means categorical and No means continuous. Any other result disposes
                        // the opened handle and returns false, which ends a temporal import's
                        // loop.
                        PRITAVIO.AskCategoricalDlg dlg = new AskCategoricalDlg(System.IO.Path.GetFileNameWithoutExtension(path));
                        DialogResult dr = dlg.ShowDialog();
                        if (dr == DialogResult.Yes)
                        {
                            type = DataLayerType.DiskCategoricalData;
                        }
                        else if (dr == DialogResult.No)
                        {
                            type = DataLayerType.DiskContinuousData;
                        }
                        else
                        {
                            DataLayerItem.LayerDispose(layer);
                            return false;
                        }
                    }
                }
                else
                {
                    type = DataLayerType.DiskContinuousData;
                }
            }
            DataLayerItem item = new DataLayerItem(m_Project, layer, path, type);
            item.LoadDefault();
            // World position of the box's top-left: the content pixel under the drop divided by
            // zoom, minus half the box. For example, pt.X 300, leftPos 100 and zoom 2 give 400 / 2
            // - 100 = 100.
            item.X = ((pt.X + leftPos) / m_ZoomFactor) - DefaultItemSize / 2;
            item.Y = ((pt.Y + topPos) / m_ZoomFactor) - DefaultItemSize / 2;
            item.Caption = datasetName;
            _AddLayer(item);
            return true;
        }

        /// <summary>
        /// Temporal datasets go through TemporalImportDlg, which returns parallel lists of paths
        /// and names. Each layer gets a grid cell from CalcDropOffset, and computed datasets are
        /// forced to continuous. The first cancelled prompt stops the rest. Other files drop once,
        /// captioned with the file name without its extension.
        /// </summary>
        private bool DropDataset(Point pt, string path, bool bIsClassifiedData)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            if (DataLayerItem.IsTemporalDataset(path))
            {
                PRITAVIO.Dialogs.TemporalImportDlg dlg = new PRITAVIO.Dialogs.TemporalImportDlg(m_Project, path);
                if (DialogResult.OK != dlg.ShowDialog(this))
                {
                    return false;
                }
                for (int i = 0; i < dlg.LayerPaths.Count; ++i)
                {
                    Point ptDrop = CalcDropOffset(pt, i, dlg.LayerPaths.Count);
                    if (!DropDatasetLayer(ptDrop, dlg.LayerPaths[i], dlg.LayerNames[i], bIsClassifiedData, dlg.IsComputed))
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return DropDatasetLayer(pt, path, name, bIsClassifiedData, false);
            }
        }

        /// <summary>
        /// Unlike SetSelectedLayer, this keeps the layer's place in the drawing order, and it
        /// always repaints and notifies.
        /// </summary>
        private void SetSelection(DataLayerItem layer)
        {
            m_Selection.Clear();
            m_Selection.Add(layer);
            Invalidate();
            FireLayerChanged();
        }

		/// <summary>
		/// Gives the layer the default size, subscribes the pane to its Changed and LinkingChanged
		/// events, and appends it to the end of Layers so it draws and hit-tests on top. It then
		/// builds the layer's data with UpdateLayer, raises LayersChanged and selects it. The
		/// combiner drop branch repeats these steps inline, calling InitialDefault before the add.
		/// </summary>
		private void _AddLayer(DataLayerItem item)
		{
			item.Width = DefaultItemSize;
			item.Height = DefaultItemSize;
			item.Changed += new DataLayerChanged(this.VisualPane_DataLayerChanged);
			item.LinkingChanged += new LinkingChangedEvent(this.VisualPane_LinkingChanged);
			m_Project.Layers.Add(item);
			item.UpdateLayer();
		    if (LayersChanged != null) LayersChanged(this);
            SetSelection(item);
		}		

		private bool m_Expanded = false;

		/// <summary>
		/// Toggled by the icon next to the vertical scroll bar, which paints m_ShowTools when true
		/// and m_HideTools when false. The setter calls m_Model.UpdateExpanded when a model is set,
		/// then repaints.
		/// </summary>
		public bool Expanded
		{
			get { return m_Expanded; }
			set
			{
				m_Expanded = value;
				if (m_Model != null)
					m_Model.UpdateExpanded();
				this.Invalidate();
			}
		}

		private Cursor m_MagnifyCursor;
		private Cursor m_DemagnifyCursor;
		private Cursor m_OpenGrabCursor;
		private Cursor m_GrabCursor;
		private bool m_GrabMode = false;
		private bool m_ZoomMode = false;
		/// <summary>
		/// Tells ctlPrintLayer_PrintPage whether to print every layer (DoProjectPrint) or only the
		/// first selected one (menuPrint_Click).
		/// </summary>
		private bool m_PrintEntire = false;
		private Font m_CaptionFont = new Font("Times New Roman", 12);
		private Image m_SplashImage;
		private Image m_HideTools;
		private Image m_ShowTools;

		/// <summary>
		/// n is the smallest whole number with n * n &gt;= count, so the items fill an n-column
		/// grid row by row, 220 screen pixels apart. For example, count 5 gives n 3, and index 4
		/// lands in row 1, column 1, at (basept.X + 220, basept.Y + 220); count 1 gives no offset.
		/// </summary>
		private Point CalcDropOffset(Point basept, int idx, int count)
		{
			int x, y;
			int n = 1;
			while (n * n < count)
				n += 1;
			y = idx / n;
			x = idx % n;

			return new Point(basept.X + 220 * x, basept.Y + 220 * y);
		}

		private void VisualPane_DragDrop(object sender, DragEventArgs e)
		{
			// Drop coordinates arrive in screen pixels, but the placement code needs client
			// pixels.
			Point pt = PointToClient(new Point(e.X, e.Y));
            if (e.Data.GetDataPresent("PRITAVIO.Popups.PrimaryItem", false))
            {
                PRITAVIO.Popups.PrimaryItem item = e.Data.GetData("PRITAVIO.Popups.PrimaryItem") as PRITAVIO.Popups.PrimaryItem;
                DropDataset(pt, item.Name, false);
            }
            else if (e.Data.GetDataPresent("PRITAVIO.Popups.PrimaryItemGroup", false))
            {
                PRITAVIO.Popups.PrimaryItemGroup group = e.Data.GetData("PRITAVIO.Popups.PrimaryItemGroup") as PRITAVIO.Popups.PrimaryItemGroup;
                int n = 0;
                // DropDataset's result is ignored here, so a cancelled prompt skips only that
                // item.
                foreach (PRITAVIO.Popups.PrimaryItem item in group.Items)
                {
                    Point drop = CalcDropOffset(pt, n, group.Items.Count);
                    DropDataset(drop, item.Name, false);
                    ++n;
                }
            }
            else if (e.Data.GetDataPresent("PRITAVIO.Popups.ClassifiedItemGroup", false))
            {
                PRITAVIO.Popups.ClassifiedItemGroup group = e.Data.GetData("PRITAVIO.Popups.ClassifiedItemGroup") as PRITAVIO.Popups.ClassifiedItemGroup;
                int n = 0;
                foreach (PRITAVIO.Popups.ClassifiedItem item in group.Items)
                {
                    Point drop = CalcDropOffset(pt, n, group.Items.Count);
                    DropDataset(drop, item.Name, false);
                    ++n;
                }
            }
            else if (e.Data.GetDataPresent("PRITAVIO.Popups.ClassifiedItem", false))
            {
                PRITAVIO.Popups.ClassifiedItem item = e.Data.GetData("PRITAVIO.Popups.ClassifiedItem") as PRITAVIO.Popups.ClassifiedItem;
                DropDataset(pt, item.Name, true);
            }
            else if (e.Data.GetDataPresent("PRITAVIO.DragCombinerFactory", false))
            {
                PRITAVIO.DragCombinerFactory factory = e.Data.GetData("PRITAVIO.DragCombinerFactory") as PRITAVIO.DragCombinerFactory;
                // InitialDefault sees the project's layers before this new layer joins them.
                DataLayerItem item = factory.Factory.Construct(m_Project);
                item.X = ((pt.X + leftPos) / m_ZoomFactor) - DefaultItemSize / 2;
                item.Y = ((pt.Y + topPos) / m_ZoomFactor) - DefaultItemSize / 2;
                item.Width = DefaultItemSize;
                item.Height = DefaultItemSize;
                item.Changed += new DataLayerChanged(this.VisualPane_DataLayerChanged);
                item.LinkingChanged += new LinkingChangedEvent(this.VisualPane_LinkingChanged);
                item.InitialDefault(m_Project.Layers);
                m_Project.Layers.Add(item);
                item.UpdateLayer();
                if (LayersChanged != null) LayersChanged(this);
                SetSelectedLayer(item);
                Invalidate();
            }
            else if (e.Data.GetDataPresent("PRITAVIO.Popups.OverlayItem", false))
            {
                PRITAVIO.Popups.OverlayItem item = e.Data.GetData("PRITAVIO.Popups.OverlayItem") as PRITAVIO.Popups.OverlayItem;
                // The overlay is rasterised over the bounds of the mask chosen in DropOverlayDlg
                // into a new float file named through SaveLayer. That file is then dropped like
                // any dataset. Cancelling either dialog leaves nothing written.
                string descr = item.Caption + " range";
                PRITAVIO.Dialogs.DropOverlayDlg dlg = new PRITAVIO.Dialogs.DropOverlayDlg(m_Project, descr);
                if (DialogResult.OK != dlg.ShowDialog(this))
                {
                    return;
                }
                PRITAVIO.Dialogs.SaveLayer dlg2 = new PRITAVIO.Dialogs.SaveLayer(m_Project, descr, "");
                if (DialogResult.OK != dlg2.ShowDialog(this))
                {
                    return;
                }
                // The grid size is the mask's sample limit for its own bounds; a zero on either
                // axis falls back to 3000 cells.
                int[] maxResample = dlg.Mask.MaxSamplesForBounds(dlg.Mask.GeoBounds());
                if (maxResample[0] == 0) maxResample[0] = 3000;
                if (maxResample[1] == 0) maxResample[1] = 3000;
                PRITAVIO.Evaluate.OverlayRangeDataProvider dataProvider = new PRITAVIO.Evaluate.OverlayRangeDataProvider(
                    dlg.Mask.FullRawCompositeInput(dlg.Mask.GeoBounds(), maxResample[0], maxResample[1], null),
                    dlg.Mask.GeoBounds(), maxResample[0], maxResample[1], item.Path, null);
                float[] outRow = new float[maxResample[0]];
                // Maps the mask bounds onto the maxResample grid so the saved file covers the same
                // area as the mask.
                double[] transform = DataLayerItem.BuildAffineTransform(dlg.Mask.GeoBounds(),
                    maxResample[0], maxResample[1]);
                // -999 is the file's no-data value, which is why NaN cells become -999 below. Rows
                // are written in order from 0 to height - 1 between the start and
                // LayerSaveComplete. If the start fails, nothing is written or dropped.
                if (!DataLayerItem.LayerStartFloatSave(0, dlg2.SavePath, dlg.Mask.Projection, transform,
                    maxResample[0], maxResample[1], -999))
                {
                    return;
                }
                for (int n = 0; n < maxResample[1]; ++n)
                {
                    dataProvider.GetRow(n, outRow);
                    // Convert NANs to -999's
                    for (int i = 0; i < maxResample[0]; ++i)
                    {
                        if (float.IsNaN(outRow[i]))
                        {
                            outRow[i] = -999;
                        }
                    }
                    DataLayerItem.LayerSaveAddFloatRow(n, maxResample[0], outRow);
                }
                DataLayerItem.LayerSaveComplete();
                dlg2.SaveTipFile();
                DropDataset(pt, dlg2.SavePath, false);
            }
        }

        /// <summary>
        /// Moves (x1, y1) along the segment toward (x2, y2) until it reaches the edge of a width ×
        /// height box centred on (x1, y1). tx and ty are the fractions of the segment at which it
        /// leaves through a side and through the top or bottom; the smaller one wins. For example,
        /// from (0, 0) to (200, 50) with a 100 × 100 box, tx = 50 / 200 = 0.25 and ty stays 1,
        /// giving (50, 12). When the far end lies inside the box, the point moves all the way to
        /// it.
        /// </summary>
        private void clipLineByBox(ref int x1, ref int y1, int x2, int y2, int width, int height)
        {
            float dx = Math.Abs(x1 - x2);
            float dy = Math.Abs(y1 - y2);
            float tx = 1;
            float ty = 1;

            if (dx > width / 2)
            {
                tx = (width / 2) / dx;
            }

            if (dy > height / 2)
            {
                ty = (height / 2) / dy;
            }

            if (tx < ty)
            {
                x1 = (int)(x1 + (x2 - x1) * tx);
                y1 = (int)(y1 + (y2 - y1) * tx);
            }
            else
            {
                x1 = (int)(x1 + (x2 - x1) * ty);
                y1 = (int)(y1 + (y2 - y1) * ty);
            }
        }

           /// <summary>
           /// World-unit bounding box of all layer boxes, captions not included. Returns true, with
           /// all bounds 0, only when there are no layers; the print code checks the width and
           /// height instead.
           /// </summary>
           private bool CalculateVisibleSpan(out float outLeft, out float outTop, out float outRight, out float outBottom)
        {
            float left = 0; float top = 0; float right = 0; float bottom = 0;
            bool first = true;
            foreach (DataLayerItem layer in m_Project.Layers)
            {
                if (first || layer.X < left)
                {
                    left = layer.X;
                }
                if (first || layer.Y < top)
                {
                    top = layer.Y;
                }
                if (first || layer.X + layer.Width > right)
                {
                    right = layer.X + layer.Width;
                }
                if (first || layer.Y + layer.Height > bottom)
                {
                    bottom = layer.Y + layer.Height;
                }
                first = false;
            }
            outLeft = left; outTop = top; outRight = right; outBottom = bottom;
            return first;
        }

		/// <summary>
		/// Paints into g at the given zoom. It registers the chosen overlays, draws the influence
		/// arrows, then draws each layer's box, picture, selection marks and caption in list order,
		/// so later layers cover earlier ones. For the screen it applies the scroll offset and
		/// moves clipRect into content pixels; for printing the caller sets the transform and
		/// passes no clip. resolutionZoom scales only the pixel size asked of DrawTo, not the box.
		/// </summary>
		private void DrawProject(Graphics g, float zoom, bool bForPrint, float resolutionZoom, bool hasClip, Rectangle clipRect)
		{
			Font f = m_CaptionFont;

			// Move the display down and right the desired amounts
			if (!bForPrint)
			{
				g.TranslateTransform(-leftPos, -topPos);
				clipRect.Offset(leftPos, topPos);
			}

			ArrayList overlays = null;
			if (m_Project.Layers.Count > 0)
			{
				overlays = new ArrayList();
				// The overlay set is rebuilt from the popup's current choice on every call; with
				// no layers, m_Model.Overlays is set to null.
				DataLayerItem.ClearOverlays();
				if (Overlays != null)
				{
					foreach (string ovlName in this.Overlays.OverlaySet)
					{
						PRITAVIO.Model.Overlay ovl = PRITAVIO.Model.Overlay.GetOverlay(ovlName);
						if (ovl != null)
						{
							overlays.Add(ovl);
							DataLayerItem.AddOverlay(ovl.data, Overlays.GetPathColor(ovlName));
						}
					}
				}
			}
			m_Model.Overlays = overlays;

			Pen p = new Pen(Brushes.Black, 1.5F);
			// An arrow goes from each layer to each entry of its InfluencedLayers, trimmed at both
			// ends to the box borders.
			foreach (DataLayerItem layer in m_Project.Layers)
			{
				foreach (DataLayerItem inLayer in layer.InfluencedLayers)
				{
					int x1, y1, x2, y2;

					x1 = (int)(layer.XMid * zoom);
					y1 = (int)(layer.YMid * zoom);
					x2 = (int)(inLayer.XMid * zoom);
					y2 = (int)(inLayer.YMid * zoom);

					clipLineByBox(ref x1, ref y1, x2, y2, (int)(layer.Width * zoom), (int)(layer.Height * zoom));
					clipLineByBox(ref x2, ref y2, x1, y1, (int)(inLayer.Width * zoom), (int)(inLayer.Height * zoom));

					// Equal ends mean the two boxes overlap so much that the trimming met in the
					// middle; no arrow is drawn then.
					if (x1 != x2 || y1 != y2)
					{
						float angle = (float)Math.Atan2(y2 - y1, x2 - x1);

						g.DrawLine(p, x1, y1, x2, y2);

						// The head is two 15-pixel strokes from the tip at angle + 160° and angle
						// + 200°, that is, 20° either side of the line pointing back.
						g.DrawLine(p, x2, y2, x2 + 15 * (float)Math.Cos(angle + 8 * Math.PI / 9), y2 + 15 * (float)Math.Sin(angle + 8 * Math.PI / 9));
						g.DrawLine(p, x2, y2, x2 + 15 * (float)Math.Cos(angle + 10 * Math.PI / 9), y2 + 15 * (float)Math.Sin(angle + 10 * Math.PI / 9));
					}
				}
			}
			p.Dispose();
			// Arrows use the caller's smoothing mode; boxes, pictures and captions are drawn with
			// the default one.
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;

			int lineHeight = (int)Math.Ceiling((double)g.MeasureString("Xj", f).Height);
			foreach (DataLayerItem layer in m_Project.Layers)
			{
				Rectangle r = new Rectangle((int)(layer.X * zoom), (int)(layer.Y * zoom), (int)(layer.Width * zoom), (int)(layer.Height * zoom));
				Rectangle r2 = r;
				r2.Inflate(1, 1);
				// The caption hangs below the box, so the clip test grows by one text line; the
				// 1-pixel inflate covers the frame.
				r2.Height += lineHeight;
				if (hasClip && !r2.IntersectsWith(clipRect))
					continue;
				g.FillRectangle(Brushes.White, r);
				// A broken layer shows a red cross instead of its picture.
				if (layer.IsBroken)
				{
					int x1 = (int)(layer.X * zoom);
					int y1 = (int)(layer.Y * zoom);
					int x2 = x1 + (int)(layer.Width * zoom);
					int y2 = y1 + (int)(layer.Height * zoom);

					g.DrawLine(Pens.Red, x1, y1, x2, y2);
					g.DrawLine(Pens.Red, x1, y2, x2, y1);
				}
				else
				{
					int px = (int)(layer.Width * zoom * resolutionZoom);
					int py = (int)(layer.Height * zoom * resolutionZoom);
					double[] bounds;
					layer.DrawTo(g, (int)(layer.X * zoom), (int)(layer.Y * zoom), px, py, true, true, out bounds);
				}
				// Selection marks are 4-pixel bars around the frame plus a 12 × 12 square past the
				// bottom-right corner, which is the area IsClickInLayerResize accepts. Printing
				// leaves them out.
				if (m_Selection.Contains(layer) && !bForPrint)
				{
					g.FillRectangle(SystemBrushes.Highlight, (int)(layer.X * zoom), (int)(layer.Y * zoom) - 4, (int)(layer.Width * zoom), 4);
					g.FillRectangle(SystemBrushes.Highlight, (int)(layer.X * zoom) - 4, (int)(layer.Y * zoom) - 4, 4, (int)(layer.Height * zoom) + 8);
					g.FillRectangle(SystemBrushes.Highlight, (int)(layer.X * zoom), (int)(layer.Y * zoom) + (int)(layer.Height * zoom), (int)(layer.Width * zoom), 4);
					g.FillRectangle(SystemBrushes.Highlight, (int)(layer.X * zoom) + (int)(layer.Width * zoom), (int)(layer.Y * zoom) - 4, 4, (int)(layer.Height * zoom) + 8);
					g.FillRectangle(SystemBrushes.Highlight, (int)(layer.X * zoom) + (int)(layer.Width * zoom), (int)(layer.Y * zoom) + (int)(layer.Height * zoom), 12, 12);
				}
				g.DrawRectangle(Pens.Black, (int)(layer.X * zoom), (int)(layer.Y * zoom), (int)(layer.Width * zoom), (int)(layer.Height * zoom));
				// The caption is centred on the box's middle and drawn just under its bottom edge.
				g.DrawString(layer.Caption, f, Brushes.Black, (int)(layer.XMid * zoom) - (g.MeasureString(layer.Caption, f).Width / 2), (int)(layer.Y * zoom) + (int)(layer.Height * zoom));
			}
		}

		private void VisualPane_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // e.ClipRectangle is passed in screen pixels; DrawProject shifts it into content
            // pixels to skip layers outside the damaged area.
            if (m_Project != null) DrawProject(e.Graphics, m_ZoomFactor, false, 1, true, e.ClipRectangle);

			// Undoes DrawProject's scroll translation so the tools icon stays fixed 32 pixels left
			// of the vertical scroll bar, where VisualPane_MouseDown tests for clicks on it.
			e.Graphics.ResetTransform();
			if (m_Expanded)
			{
				e.Graphics.DrawImage(m_ShowTools, ctlVertScroller.Left - 32, 8);
			}
			else
			{
				e.Graphics.DrawImage(m_HideTools, ctlVertScroller.Left - 32, 8);
			}
		}

		/// <summary>
		/// Rebuilds the ranges with reset, scrolls to the minimum, then adjusts again so leftPos
		/// and topPos pick up the new values.
		/// </summary>
		public void ResetScrollers()
		{
			AdjustScrollers(true);
			this.ctlHorzScroller.Value = this.ctlHorzScroller.Minimum;
			this.ctlVertScroller.Value = this.ctlVertScroller.Minimum;
			AdjustScrollers(true);
			Invalidate();
		}

		/// <summary>
		/// Fits both scroll ranges to the zoomed bounding box of all layers. Minimum only moves
		/// down unless reset is true, and Maximum is at least the right or bottom edge of the
		/// current view. With no project or no layers, the box is 0, 0, 0, 0. leftPos and topPos
		/// are then read back from the bars.
		/// </summary>
		public void AdjustScrollers(bool reset)
		{
			int left = 0;
			int right = 0;
			int top = 0;
			int bottom = 0;
			bool first = true;
			if (m_Project != null)
			{
				foreach (DataLayerItem layer in m_Project.Layers)
				{
					int l = (int)(layer.X * m_ZoomFactor);
					int t = (int)(layer.Y * m_ZoomFactor);
					int r = l + (int)(layer.Width * m_ZoomFactor);
					int b = t + (int)(layer.Height * m_ZoomFactor);
					if (first)
					{
						left = l;
						top = t;
						right = r;
						bottom = b;
						first = false;
					}
					else
					{
						if (l < left) left = l;
						if (t < top) top = t;
						if (r > right) right = r;
						if (b > bottom) bottom = b;
					}
				}
			}
			int width = this.Width;
			int height = this.Height;

			if (left < this.ctlHorzScroller.Minimum | reset) this.ctlHorzScroller.Minimum = left;
			if (top < this.ctlVertScroller.Minimum | reset) this.ctlVertScroller.Minimum = top;
			// For example, layers reaching content x 900, leftPos 600 and a 544-pixel-wide pane
			// give Maximum = max(900, 1144) = 1144.
			this.ctlHorzScroller.Maximum = Math.Max(right, this.leftPos + width);
			this.ctlVertScroller.Maximum = Math.Max(bottom, this.topPos + height);

			leftPos = this.ctlHorzScroller.Value;
			topPos = this.ctlVertScroller.Value;
			Invalidate();
		}


		/// <summary>
		/// mx and my are content pixels (the client point plus the scroll offset); the right and
		/// bottom edges are exclusive.
		/// </summary>
		private bool IsClickInLayer(DataLayerItem layer, int mx, int my)
		{
			if (mx < (int)(layer.X * m_ZoomFactor)) return false;
			if (my < (int)(layer.Y * m_ZoomFactor)) return false;
			if (mx >= (int)((layer.X + layer.Width) * m_ZoomFactor)) return false;
			if (my >= (int)((layer.Y + layer.Height) * m_ZoomFactor)) return false;
			return true;
		}

		/// <summary>
		/// Hits the 12 × 12 square just outside the bottom-right corner, where the selection's
		/// resize handle is drawn.
		/// </summary>
		private bool IsClickInLayerResize(DataLayerItem layer, int mx, int my)
		{
			if (mx < (int)((layer.X + layer.Width) * m_ZoomFactor)) return false;
			if (my < (int)((layer.Y + layer.Height) * m_ZoomFactor)) return false;
			if (mx >= (int)((layer.X + layer.Width) * m_ZoomFactor + 12.0f)) return false;
			if (my >= (int)((layer.Y + layer.Height) * m_ZoomFactor + 12.0f)) return false;
			return true;
		}

		/// <summary>
		/// Does nothing when clickedLayer is already the one and only selection. Otherwise it
		/// repaints the old selection and selects clickedLayer, or nothing for null. It also moves
		/// the layer to the end of Layers so it draws and hit-tests on top, and raises
		/// SelectionChanged once.
		/// </summary>
		private void SetSelectedLayer(DataLayerItem clickedLayer)
		{
			if (m_Selection.Count != 1 || SingleSelectedLayer != clickedLayer)
			{
				foreach (DataLayerItem layer in m_Selection)
				{
					InvalidateLayer(layer);
				}
				m_Selection.Clear();
				if (clickedLayer != null)
				{
					m_Selection.Add(clickedLayer);
					InvalidateLayer(clickedLayer);
					// move to foreground
					m_Project.Layers.Remove(clickedLayer);
					m_Project.Layers.Add(clickedLayer);
				}
				FireLayerChanged();
			}
		}

		/// <summary>
		/// Shift-click path: adds or removes one layer without touching the others or the drawing
		/// order.
		/// </summary>
		private void ToggleSelection(DataLayerItem clickedLayer)
		{
			if (m_Selection.Contains(clickedLayer))
			{
				m_Selection.Remove(clickedLayer);
			}
			else
			{
				m_Selection.Add(clickedLayer);
			}
			InvalidateLayer(clickedLayer);
			FireLayerChanged();
		}

		/// <summary>
		/// Subscribes the pane to every layer of a freshly loaded project, as _AddLayer does for
		/// new layers. Each call subscribes again, so a second call makes every change repaint
		/// twice.
		/// </summary>
		public void JustOpened()
		{
			foreach (DataLayerItem layer in m_Project.Layers)
			{
				layer.Changed += new DataLayerChanged(this.VisualPane_DataLayerChanged);
				layer.LinkingChanged += new LinkingChangedEvent(this.VisualPane_LinkingChanged);
			}
		}

		public bool IsSingleSelectedLayer { get { return (m_Selection.Count == 1); } }

		public bool IsMultiSel { get { return (m_Selection.Count > 1); } }

		/// <summary>
		/// First selected layer, or null with nothing selected. With several layers selected it
		/// still returns the first, so callers that need exactly one must test
		/// IsSingleSelectedLayer.
		/// </summary>
		public DataLayerItem SingleSelectedLayer
		{
			get { if (m_Selection.Count > 0) return m_Selection[0] as DataLayerItem; else return null; }
		}

		/// <summary>
		/// left and top are in world units, as returned by PanLeft and PanTop. SetScrollPos widens
		/// the ranges if the position lies outside them.
		/// </summary>
		internal void SetTopLeft(float left, float top)
		{
			AdjustScrollers(false);
			SetScrollPos((int)(left * m_ZoomFactor), (int)(top * m_ZoomFactor));
			Invalidate();
		}

		/// <summary>
		/// World-unit coordinates of the view's top-left corner.
		/// </summary>
		internal float PanLeft { get { return leftPos / m_ZoomFactor; } }
		internal float PanTop { get { return topPos / m_ZoomFactor; } }

		/// <summary>
		/// Halves or doubles the zoom and scrolls so the world point under (mx, my) stays under it.
		/// For example, with leftPos 100, mx 50 and zoom 1, px = 150. After doubling, cleft = 150 -
		/// 25 = 125 and leftPos becomes 250, and (250 + 50) / 2 is again 150.
		/// </summary>
		private void Zoom(int mx, int my, bool zoomOut)
		{
			float px = (float)(leftPos + mx) / m_ZoomFactor;
			float py = (float)(topPos + my) / m_ZoomFactor;

			if (zoomOut)
			{
				// Stops at 1/8, since round(0.125 * 8) = 1 is not > 1, and at 8, since round(8) is
				// not < 8. At these limits the scroll step still runs with the unchanged factor.
				if (Math.Round(m_ZoomFactor * 8) > 1)
					m_ZoomFactor = m_ZoomFactor / 2;
			}
			else if (Math.Round(m_ZoomFactor) < 8)
				m_ZoomFactor = m_ZoomFactor * 2;
			// The model learns the new factor before the view is repositioned.
			m_Model.ChangeZoom(m_ZoomFactor);

			float cleft = px - (float)mx / m_ZoomFactor;
			float ctop = py - (float)my / m_ZoomFactor;
			AdjustScrollers(false);
			SetScrollPos((int)(cleft * m_ZoomFactor), (int)(ctop * m_ZoomFactor));
			AdjustScrollers(false);
			Invalidate();
		}

		/// <summary>
		/// Dispatches a press. The tools icon toggles Expanded, a right-click opens the layer menu,
		/// and grab mode or the middle button starts a pan. Zoom mode zooms. Otherwise the press
		/// resizes, opens the zoom dialog, toggles a layer or selects one, ready for MouseMove to
		/// drag it.
		/// </summary>
		private void VisualPane_MouseDown(object sender, MouseEventArgs e)
		{
			DataLayerItem clickedLayer = null;

			if (m_Project == null) return;

			// The 24 × 24 area where VisualPane_Paint draws the tools icon.
			if (e.X >= this.ctlVertScroller.Left - 32 && e.X < this.ctlVertScroller.Left - 8 &&
				e.Y >= 8 && e.Y < 32)
			{
				m_Model.ClosePopup();
				Expanded = !Expanded;
				return;
			}

			int mx = e.X + leftPos;
			int my = e.Y + topPos;

			m_TrackingGrab = false;

			m_Model.ClosePopup();

			if (e.Button == MouseButtons.Right)
			{
				// There is no break, so the last layer in the list that contains the point, the
				// one drawn on top, wins.
				foreach (DataLayerItem test in m_Project.Layers)
				{
					if (IsClickInLayer(test, mx, my))
					{
						clickedLayer = test;
					}
				}
				if (clickedLayer != null)
				{
					// A right-click on a layer that is already part of a multiple selection keeps
					// that selection for the menu commands.
					if (!m_Selection.Contains(clickedLayer))
						SetSelectedLayer(clickedLayer);
					// Fix Source is offered only for layers read from disk files.
					menuChangeSource.Visible = (clickedLayer.Type == DataLayerType.DiskContinuousData) ||
						clickedLayer.Type == DataLayerType.DiskNumericalCategorical ||
						clickedLayer.Type == DataLayerType.DiskCategoricalData ||
						clickedLayer.Type == DataLayerType.DiskClassifiedData;
					menuNewUserLayer.Enabled = !clickedLayer.IsGrayData();
					ctlItemContextMenu.Show(this, new Point(e.X, e.Y));
				}
				// Releases the mouse so the following MouseMove calls are not treated as a drag.
				Capture = false;
				return;
			}

			if (m_GrabMode || e.Button == MouseButtons.Middle)
			{
				// Content point under the cursor at the press; MouseMove keeps it under the
				// cursor.
				m_TrackingDeltaX = e.X + leftPos;
				m_TrackingDeltaY = e.Y + topPos;
				m_TrackingGrab = true;
				Cursor = m_GrabCursor;
			}
			else
			{
				// With shift (key code 16) held, zoom mode zooms out and a click on a layer
				// toggles it in the selection.
				bool shiftPressed = ((GetKeyState(16) & 32768) != 0);
				if (m_ZoomMode)
				{
					Capture = false;
					Zoom(e.X, e.Y, shiftPressed);
				}
				else
				{
					m_TrackingResize = false;
					// Resize handles of selected layers are tested before any layer body, because
					// a handle lies outside its own box and may sit over another layer.
					foreach (DataLayerItem test in m_Selection)
					{
						if (IsClickInLayerResize(test, mx, my))
						{
							m_TrackingResize = true;
							m_TrackingLayer = test;
							// Offset of the cursor from the bottom-right corner, so the corner
							// does not jump to the cursor on the first move.
							m_TrackingDeltaX = mx - (int)(m_ZoomFactor * (test.X + test.Width));
							m_TrackingDeltaY = my - (int)(m_ZoomFactor * (test.Y + test.Height));
							// LiveResizing stays true until VisualPane_MouseUp.
							m_TrackingLayer.LiveResizing = true;
							return;
						}
					}
					if (m_Project != null)
						foreach (DataLayerItem test in m_Project.Layers)
						{
							if (IsClickInLayer(test, mx, my))
							{
								clickedLayer = test;
							}
						}
					// A double-click on a selected layer opens ZoomDlg sized to the whole primary
					// screen.
					if (e.Clicks == 2 && clickedLayer != null && m_Selection.Contains(clickedLayer))
					{
						PRITAVIO.Dialogs.ZoomDlg dlg = new PRITAVIO.Dialogs.ZoomDlg(clickedLayer);
						dlg.Load += delegate { dlg.Bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds; };
						dlg.ShowDialog(this);
						Capture = false;
					}
					else if (shiftPressed && clickedLayer != null)
					{
						ToggleSelection(clickedLayer);
						Capture = false;
					}
					else
					{
						lastClickX = mx;
						lastClickY = my;
						if (clickedLayer != null)
						{
							m_TrackingLayer = clickedLayer;
							// Pressing on a layer that is already selected keeps the whole
							// selection, so the drag moves all of it.
							if (!m_Selection.Contains(clickedLayer))
								SetSelectedLayer(clickedLayer);
							// Cursor offset from the layer's top-left, kept constant while
							// dragging.
							m_TrackingDeltaX = mx - (int)(m_ZoomFactor * clickedLayer.X);
							m_TrackingDeltaY = my - (int)(m_ZoomFactor * clickedLayer.Y);
						}
						else
						{
							// A press on empty canvas clears the selection and starts no drag.
							SetSelectedLayer(null);
							Capture = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Repaints one layer's screen rectangle; the 1-pixel growth covers the frame and the
		/// 4-pixel inflate covers the selection bars.
		/// </summary>
		private void InvalidateLayer(DataLayerItem layer)
		{
			Rectangle r = new Rectangle((int)(m_ZoomFactor * layer.X) - leftPos,
				(int)(m_ZoomFactor * layer.Y) - topPos,
				(int)(m_ZoomFactor * layer.Width) + 1,
				(int)(m_ZoomFactor * layer.Height) + 1);
			r.Inflate(4, 4);
			// The selection's resize handle reaches 12 pixels past the box's right and bottom edges.
			r.Width += 8;
			r.Height += 8;
			Invalidate(r);
		}

		/// <summary>
		/// Setting Value outside Minimum..Maximum throws, so each range is first widened to include
		/// the new position. This lets a pan or zoom scroll past the layers.
		/// </summary>
		private void SetScrollPos(int x, int y)
		{
			leftPos = x;
			topPos = y;
			if (ctlHorzScroller.Minimum > leftPos)
				ctlHorzScroller.Minimum = leftPos;
			if (ctlHorzScroller.Maximum < leftPos)
				ctlHorzScroller.Maximum = leftPos;
			ctlHorzScroller.Value = leftPos;

			if (ctlVertScroller.Minimum > topPos)
				ctlVertScroller.Minimum = topPos;
			if (ctlVertScroller.Maximum < topPos)
				ctlVertScroller.Maximum = topPos;
			ctlVertScroller.Value = topPos;

			Invalidate();
		}

		/// <summary>
		/// Finds the top-most layer under content point (mx, my) and its data position.
		/// shapeOffsetX/Y are the fraction across the box; for example, a 200-unit box at x 100,
		/// zoom 1, clicked at mx 150 gives 0.25. OffsetToDelta turns that into the data fractions
		/// returned. With no hit, the layer is null and both fractions are 0.
		/// </summary>
		private void PointToLayer(out DataLayerItem clickedLayer, out float dx, out float dy, int mx, int my)
		{
			clickedLayer = null;
			dx = 0.0F;
			dy = 0.0F;
			if (m_Project != null)
			{
				foreach (DataLayerItem test in m_Project.Layers)
				{
					if (mx < (int)(test.X * m_ZoomFactor)) continue;
					if (my < (int)(test.Y * m_ZoomFactor)) continue;
					if (mx >= (int)((test.X + test.Width) * m_ZoomFactor)) continue;
					if (my >= (int)((test.Y + test.Height) * m_ZoomFactor)) continue;
					float shapeOffsetX = (mx - (int)(test.X * m_ZoomFactor)) / (test.Width * m_ZoomFactor);
					float shapeOffsetY = (my - (int)(test.Y * m_ZoomFactor)) / (test.Height * m_ZoomFactor);
					float dataX, dataY;
					test.OffsetToDelta(shapeOffsetX, shapeOffsetY, out dataX, out dataY);
					// Deltas outside [0, 1) are rejected
					if ((dataX >= 0 && dataX < 1) && (dataY >= 0 && dataY < 1))
					{
						clickedLayer = test;
						dx = dataX;
						dy = dataY;
						// No break, so the last matching layer in the list wins
					}
				}
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031")]
		private void VisualPane_MouseMove(object sender, MouseEventArgs e)
		{
			int mx = e.X + leftPos;
			int my = e.Y + topPos;
			// Capture stays set while a button is held after MouseDown; the click paths that must
			// not drag release it.
			if (Capture)
			{
				if (m_TrackingGrab)
				{
					// For example, pressed at e.X 100 with leftPos 50 gives a delta of 150; moving
					// to e.X 80 then gives leftPos 70, so the grabbed content follows the cursor.
					SetScrollPos(m_TrackingDeltaX - e.X, m_TrackingDeltaY - e.Y);
				}
				else
				{
					if (m_TrackingLayer != null)
					{
						float oldX = m_TrackingLayer.X;
						float oldY = m_TrackingLayer.Y;
						float oldWidth = m_TrackingLayer.Width;
						float oldHeight = m_TrackingLayer.Height;
						// The whole pane is repainted because other selected layers and their
						// arrows move too.
						Invalidate();
						if (m_TrackingResize)
						{
							// The new size in world units is where the corner should be (the
							// cursor minus the saved offset) minus the layer's left edge, divided
							// by zoom, with a minimum of 20. For example, zoom 2, X 50, mx 520 and
							// delta 20 give (500 - 100) / 2 = 200.
							float dx = Math.Max(20, ((mx - m_TrackingDeltaX) - m_TrackingLayer.X * m_ZoomFactor) / m_ZoomFactor);
							float dy = Math.Max(20, ((my - m_TrackingDeltaY) - m_TrackingLayer.Y * m_ZoomFactor) / m_ZoomFactor);
							// Boxes stay square: the larger of the two sizes is used for both
							// sides.
							if (dx > dy)
							{
								m_TrackingLayer.Width = dx;
								m_TrackingLayer.Height = dx;
							}
							else
							{
								m_TrackingLayer.Width = dy;
								m_TrackingLayer.Height = dy;
							}
						}
						else
						{
							m_TrackingLayer.X = (mx - m_TrackingDeltaX) / m_ZoomFactor;
							m_TrackingLayer.Y = (my - m_TrackingDeltaY) / m_ZoomFactor;
						}
						if (oldX != m_TrackingLayer.X || oldY != m_TrackingLayer.Y ||
							oldWidth != m_TrackingLayer.Width || oldHeight != m_TrackingLayer.Height)
						{
							// Only a move drags the rest of the selection along by the same
							// amount; a resize changes one layer.
							if (!m_TrackingResize)
							foreach (PRITAVIO.DataLayerItem L in m_Selection)
							{
								if (L != m_TrackingLayer)
								{
									L.X += m_TrackingLayer.X - oldX;
									L.Y += m_TrackingLayer.Y - oldY;
								}
							}
							// Fires only when something actually changed, at most once per mouse
							// move.
							if (LayersChanged != null) LayersChanged(this);
						}
					}
				}
			}
			else
			{
				DataLayerItem layer;
				float dataX, dataY;
				// Without a drag, hovering updates the multi-way palette and the tooltip of the
				// layer under the cursor.
				PointToLayer(out layer, out dataX, out dataY, mx, my);
				m_Model.UpdateMultiWayPalette(layer, dataX, dataY);
				string localTip;
				// Tips are looked up by LayerPath for continuous, categorical, classified and user
				// layers; any other layer clears the tip.
				if (layer != null && (layer.Type == DataLayerType.DiskContinuousData ||
					layer.Type == DataLayerType.DiskCategoricalData ||
					layer.Type == DataLayerType.DiskClassifiedData ||
					layer.Type == DataLayerType.UserLayer))
				{
					localTip = m_Project.GetLayerTip(layer.LayerPath);
				}
				else
				{
					localTip = "";
				}
				if (m_CurrentTip != localTip)
				{
					m_CurrentTip = localTip;
					toolTip1.SetToolTip(this, m_CurrentTip);
				}
			}
		}

		private void VisualPane_MouseUp(object sender, MouseEventArgs e)
		{
			AdjustScrollers(false);	// Expand scale to accomodate new range, if needed
			if (m_TrackingResize)
				if (m_TrackingLayer != null)
					m_TrackingLayer.LiveResizing = false;
			m_TrackingLayer = null;
			m_TrackingGrab = false;
			// Ends any drag and re-reads the held keys, so a pan that ends while its key is still
			// down returns to the open-hand cursor.
			UpdateMouseCursor();
		}

		private void VisualPane_Load(object sender, System.EventArgs e)
		{
			// Painting goes through VisualPane_Paint into an off-screen buffer, with no separate
			// background erase.
			SetStyle(ControlStyles.UserPaint 
				| ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// A layer's own change repaints only its box; a linking change repaints the whole pane,
		/// since arrows can cross anywhere.
		/// </summary>
		private void VisualPane_DataLayerChanged(DataLayerItem item)
		{
			InvalidateLayer(item);
		}

		private void VisualPane_LinkingChanged(DataLayerItem item)
		{
			Invalidate();
		}

		private void FireLayerChanged()
		{
			if (SelectionChanged != null)
				SelectionChanged();
		}

		/// <summary>
		/// Sets the modes from the held keys, read through GetKeyState. An active pan keeps the
		/// closed-hand cursor, key code 32 turns on grab mode, and key code 17 turns on zoom mode,
		/// with the zoom-out cursor when shift (16) is also down. With no key held, both modes and
		/// the pane's own cursor are cleared.
		/// </summary>
		private void UpdateMouseCursor()
		{
			if (m_TrackingGrab)
			{
				Cursor = m_GrabCursor;
			}
			else if ((GetKeyState(32) & 32768) != 0)
			{
				m_GrabMode = true;
				m_ZoomMode = false;
				this.Cursor = m_OpenGrabCursor;
			}
			else if ((GetKeyState(17) & 32768) != 0)
			{
				if ((GetKeyState(16) & 32768) != 0)
					Cursor=m_DemagnifyCursor;
				else
					Cursor = m_MagnifyCursor;
				m_ZoomMode = true;
				m_GrabMode = false;
			}
			else
			{
				m_GrabMode = false;
				m_ZoomMode = false;
                Cursor = null;
			}
		}

		/// <summary>
		/// Every key press and release re-reads the modes, so they follow the keys only while the
		/// pane receives key events. Escape restores the project's saved view.
		/// </summary>
		private void VisualPane_KeyDown(object sender, KeyEventArgs e)
		{
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                ResetView();
            }
			UpdateMouseCursor();
		}

		private void VisualPane_KeyUp(object sender, KeyEventArgs e)
		{
			UpdateMouseCursor();
		}

		private void VisualPane_KeyPress(object sender, KeyPressEventArgs e)
		{
		}

		/// <summary>
		/// Changes the zoom while keeping the world point at the centre of the pane in place. For
		/// example, with a pane 544 wide, leftPos 0 and zoom 1, cx = 272; at zoom 2, leftPos
		/// becomes 544 - 272 = 272.
		/// </summary>
		public float ZoomFactor
		{
			get { return m_ZoomFactor; }
			set
			{
				float cx = (float)(leftPos + this.Width / 2) / m_ZoomFactor;
				float cy = (float)(topPos + this.Height / 2) / m_ZoomFactor;
				m_ZoomFactor = value;
				AdjustScrollers(false);

				SetScrollPos((int)(cx * m_ZoomFactor) - this.Width / 2, (int)(cy * m_ZoomFactor) - this.Height / 2);

				AdjustScrollers(false);

				Invalidate();
			}
		}

        private ContextMenu ctlItemContextMenu;
        private MenuItem menuItem3;
        private MenuItem menuPrint;
        private MenuItem menuDelete;
        private PrintDialog ctlPrint;
        private System.Drawing.Printing.PrintDocument ctlPrintLayer;
        private MenuItem menuItem1;
        private MenuItem menuItem2;
        private HScrollBar ctlHorzScroller;
        private VScrollBar ctlVertScroller;
        /// <summary>
        /// Raised through FireLayerChanged whenever the selection set may have changed.
        /// </summary>
        public LayerSelectionEvent SelectionChanged;
        private PageSetupDialog ctlPageSetup;
        private MenuItem menuReporting;
        private MenuItem menuCopyLog;
        private MenuItem menuCopyImage;
        private MenuItem menuSaveImage;
        private ToolTip toolTip1;
        private MenuItem menuGoogleEarth;
        private MenuItem menuItem5;
        private MenuItem menuChangeSource;
        private MenuItem menuItem4;
        private MenuItem menuNewUserLayer;
        /// <summary>
        /// Raised when a layer is added, or moved or resized by dragging.
        /// </summary>
        public LayersChangedEvent LayersChanged;
        private MenuItem menuUseAsUnderlay;
        private TransparencySlider transparencySlider1;

        /// <summary>
        /// Removes every selected layer, then lets each remaining layer drop its references to it;
        /// ClearLayer returning true marks a layer for rebuilding. Rebuilds run after all removals,
        /// once per affected layer, so none of them sees a layer that is about to be removed.
        /// </summary>
        private void menuDelete_Click(object sender, EventArgs e)
        {
            ArrayList affected = new ArrayList();
            foreach (DataLayerItem item in m_Selection)
            {
                m_Project.Layers.Remove(item);
                foreach (DataLayerItem checkItem in m_Project.Layers)
                {
                    if (checkItem.ClearLayer(item) && !affected.Contains(checkItem))
                        affected.Add(checkItem);
                }
            }
            foreach (object z in affected)
            {
                ((PRITAVIO.DataLayerItem)z).UpdateLayer();
            }
            m_Selection.Clear();
            FireLayerChanged();
            this.Invalidate();
            m_Model.MarkDirty();
        }

        private void menuPrint_Click(object sender, EventArgs e)
        {
            // Prints only the first selected layer; the right-click that opens this menu puts a
            // layer into the selection.
            m_PrintEntire = false;
            ctlPrint.Document = ctlPrintLayer;
            if (DialogResult.OK == ctlPrint.ShowDialog(this))
            {
                ctlPrintLayer.Print();
            }
        }
        /// <summary>
        /// Prints the whole project, scaled to the page margins.
        /// </summary>
        public void DoProjectPrint()
        {
            m_PrintEntire = true;
            ctlPrint.Document = ctlPrintLayer;
            if (DialogResult.OK == ctlPrint.ShowDialog(this))
            {
                ctlPrintLayer.Print();
            }
        }

        /// <summary>
        /// Both branches compare fitting the content upright (f3) with fitting it turned 90° (f4),
        /// use the larger scale, and rotate the drawing when the turned fit wins.
        /// </summary>
        private void ctlPrintLayer_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            if (m_PrintEntire)
            {
                float left, top, right, bottom;
                CalculateVisibleSpan(out left, out top, out right, out bottom);
                float wr = (right - left); float hr = (bottom - top);
                if (wr > 0 && hr > 0)
                {
                    // Room right of the span for the frames' right lines and under it for the lowest captions.
                    int line = m_CaptionFont.Height;
                    // For example, margins of 600 × 800, a span of 400 × 200 and a line of 20 give
                    // upright f3 = min(599/400, 780/200) ≈ 1.50 and turned f4 = min(580/200,
                    // 799/400) ≈ 2.00, so the project prints turned at a scale of about 2.
                    float f1 = (float)(e.MarginBounds.Width - 1) / wr;
                    float f2 = (float)(e.MarginBounds.Height - line) / hr;
                    float f3 = Math.Min(f1, f2);
                    f1 = (float)(e.MarginBounds.Width - line) / hr;
                    f2 = (float)(e.MarginBounds.Height - 1) / wr;

                    float f4 = Math.Min(f1, f2);
                    float f = Math.Max(f3, f4);

                    // Drawn on a bitmap that is then printed whole, as a single layer is: a printer's
                    // Graphics under Mono puts text and images drawn from a source rectangle at 100/72
                    // of their place.
                    Bitmap bitmap = f4 > f3 ? new Bitmap(e.MarginBounds.Height, e.MarginBounds.Width) : new Bitmap(e.MarginBounds.Width, e.MarginBounds.Height);
                    Graphics bg = Graphics.FromImage(bitmap);
                    // Moves the span's top-left to the bitmap origin; DrawProject with bForPrint
                    // adds no scroll offset and no selection marks.
                    bg.TranslateTransform(-(int)(left * f), -(int)(top * f));
                    DrawProject(bg, f, true, 1, false, Rectangle.Empty);
                    if (f4 > f3)
                    {
                        // Rotating by 90° maps (x, y) to (-y, x), and the shift by the bitmap's
                        // height brings it back onto the page. The margin offset is appended last
                        // so it applies after both.
                        g.RotateTransform(90, System.Drawing.Drawing2D.MatrixOrder.Append);
                        g.TranslateTransform(bitmap.Height, 0, System.Drawing.Drawing2D.MatrixOrder.Append);
                    }
                    g.TranslateTransform(e.MarginBounds.Left, e.MarginBounds.Top, System.Drawing.Drawing2D.MatrixOrder.Append);
                    g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                }
            }
            else
            {
                // The single-layer page uses the layer's world-unit width and height for its
                // aspect, scaled to the margins.
                DataLayerItem item = SingleSelectedLayer;
                float f1 = (float)e.MarginBounds.Width / item.Width;
                float f2 = (float)e.MarginBounds.Height / item.Height;
                float f3 = Math.Min(f1, f2);
                f1 = (float)e.MarginBounds.Height / item.Width;
                f2 = (float)e.MarginBounds.Width / item.Height;
                float f4 = Math.Min(f1, f2);
                if (f4 > f3)
                {
                    // The bitmap is centred in the scaled area by the difference in size. If it is
                    // null, only the frame prints when turned, and nothing prints when upright.
                    Bitmap bitmap = item.GetBitmap((int)(item.Width * f4), (int)(item.Height * f4));
                    g.RotateTransform(90, System.Drawing.Drawing2D.MatrixOrder.Append);
                    g.TranslateTransform((item.Height) * f4, 0, System.Drawing.Drawing2D.MatrixOrder.Append);
                    g.TranslateTransform(e.MarginBounds.Left, e.MarginBounds.Top, System.Drawing.Drawing2D.MatrixOrder.Append);
                    g.DrawRectangle(Pens.Black, 0, 0, (int)(item.Width * f4), (int)(item.Height * f4));
                    if (bitmap != null) g.DrawImage(bitmap, ((int)(item.Width * f4) - bitmap.Width) / 2, ((int)(item.Height * f4) - bitmap.Height) / 2, bitmap.Width, bitmap.Height);
                }
                else
                {
                    Bitmap bitmap = item.GetBitmap((int)(item.Width * f3), (int)(item.Height * f3));
                    if (bitmap != null)
                        g.DrawImage(bitmap, e.MarginBounds.Left + ((int)(item.Width * f3) - bitmap.Width) / 2, e.MarginBounds.Top + ((int)(item.Height * f3) - bitmap.Height) / 2, bitmap.Width, bitmap.Height);
                }
            }
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            if (SingleSelectedLayer != null)
            {
                PRITAVIO.Dialogs.ExportLayer dlg = new PRITAVIO.Dialogs.ExportLayer(m_Project, SingleSelectedLayer, m_Model.DataFolder);
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Scrolling only moves the view; the ranges are not refitted.
        /// </summary>
        private void ctlVertScroller_Scroll(object sender, ScrollEventArgs e)
        {
            topPos = ctlVertScroller.Value;
            Invalidate();
        }

        private void ctlHorzScroller_Scroll(object sender, ScrollEventArgs e)
        {
            leftPos = ctlHorzScroller.Value;
            Invalidate();
        }

        private void VisualPane_Resize(object sender, EventArgs e)
        {
            // One page of scrolling is one pane width or height; the arrow buttons step 32 pixels.
            ctlHorzScroller.LargeChange = Width;
            ctlHorzScroller.SmallChange = 32;
            ctlVertScroller.LargeChange = Height;
            ctlVertScroller.SmallChange = 32;
            AdjustScrollers(false);
        }

        public void DoPageSetup()
        {
            // Page settings are kept on ctlPrintLayer, which both print commands use.
            ctlPageSetup.Document = ctlPrintLayer;
            ctlPageSetup.ShowDialog(this);
        }

        private void VisualPane_MouseLeave(object sender, EventArgs e)
        {
            // Passes no layer to UpdateMultiWayPalette when the cursor leaves the pane.
            m_Model.UpdateMultiWayPalette(null, 0, 0);
        }

        /// <summary>
        /// Exactly two selected layers open the two-way report in selection order; otherwise the
        /// first selected layer opens ReportingDlg.
        /// </summary>
        private void menuReporting_Click(object sender, EventArgs e)
        {
            if (m_Selection.Count == 2)
            {
                PRITAVIO.Dialogs.TwoWayReport TwoWayReportDlg = new PRITAVIO.Dialogs.TwoWayReport(m_Selection[0] as DataLayerItem, m_Selection[1] as DataLayerItem);
                TwoWayReportDlg.ShowDialog();
            }
            else if (SingleSelectedLayer != null)
            {
                PRITAVIO.ReportingDlg dlg = new PRITAVIO.ReportingDlg(SingleSelectedLayer);
                dlg.ShowDialog();
            }
        }

        private void menuCopyLog_Click(object sender, EventArgs e)
        {
            if (SingleSelectedLayer != null)
            {
                // GenerateReport writes the layer's log to a string, which goes to the clipboard
                // as text.
                System.IO.StringWriter sw = new System.IO.StringWriter();
                SingleSelectedLayer.GenerateReport(sw);
                Clipboard.SetDataObject(sw.ToString());
            }
        }

        private void menuCopyImage_Click(object sender, EventArgs e)
        {
            if (SingleSelectedLayer != null)
            {
                // The image is requested at 1024 × 1024. A null bitmap leaves the clipboard
                // unchanged, and passing true keeps the data after the program exits.
                Bitmap bitmap = SingleSelectedLayer.GetBitmap(1024, 1024);
                if (bitmap != null)
                    Clipboard.SetDataObject(bitmap, true);
            }
        }

		/// <summary>
		/// Receives zoom, overlay, palette, popup and dirty-flag calls from this pane. Handlers use
		/// it without checking, so it must be set before the pane gets input or paints a project.
		/// </summary>
		private VisualModel m_Model;

		public VisualModel Model
		{
			get { return m_Model; }
			set { m_Model = value; }
		}

		private void exportData()
		{
			DataLayerItem sourceLayer = m_Project.Layers[0];
			this.m_Model.DemandCreateOverlay();
			foreach (string ovlName in this.Overlays.AllOverlays)
			{
				// Note - we cache the handles for the overlays here. This is a MAJOR performance enhancement. GDAL gets REALLY slow if you keep reopening files.
				IntPtr ovlData = IntPtr.Zero;
				if (!cachedOverlays.ContainsKey(ovlName))
				{
					IntPtr data = DataLayerItem.OpenOverlay(ovlName);
					if (data != IntPtr.Zero)
					{
						cachedOverlays.Add(ovlName, data);
						ovlData = data;
					}
				}
				else
					ovlData = (IntPtr)cachedOverlays[ovlName];
				if (ovlData != IntPtr.Zero)
				{
					DataLayerItem.ExportOverlayXML(ovlData, "c:\\dev\\" + System.IO.Path.GetFileNameWithoutExtension(ovlName) + ".ovl", sourceLayer.DataPtr);
				}
			}
		}

		/// <summary>
		/// Writes a legend of the layer's classes to an EMF file at path: one 60-unit row per class
		/// with a 50 × 50 colour swatch and its name, or "class N" when no name is set. The
		/// screen's device context serves only as the metafile's reference and is released after g2
		/// is disposed.
		/// </summary>
		private void RenderLayerLegend(DataLayerItem layer, bool showRange, string path)
		{
			Graphics g = this.CreateGraphics();
			System.IntPtr hDC = g.GetHdc();
			System.Drawing.Imaging.Metafile mf = new System.Drawing.Imaging.Metafile(path, hDC);
			Graphics g2 = Graphics.FromImage(mf);


			int bins = layer.BinCount;
			Font f = new Font("Arial", 40);

			float[] cp = null;
			if (showRange)
			{
				cp = layer.ClassSplits;
			}
			for (int n = 0; n < bins; ++n)
			{
				int y = n * 60;
				int c;
				// Reverse lists the classes from the last one down: with BinCount 5, row 0 shows
				// class 5 and row 4 shows class 1. Class numbers start at 1, hence Colors[c - 1].
				if (layer.Reverse)
				{
					c = layer.BinCount - n;
				}
				else
				{
					c = n + 1;
				}
				string s = layer.BinNames.ContainsKey(c) ? layer.BinNames[c] : null;
				// bins start at 1

				if (s == null || s == "") s = "class " + c;
				Color color = layer.Colors[c - 1];
				g2.FillRectangle(new SolidBrush(color), 4, y + 4, 50, 50);
				g2.DrawRectangle(Pens.Black, 4, y + 4, 50, 50);
				if (showRange)
				{
					float mi;

					// With showRange, row n shows its lower bound: EffectiveMinimum for row 0,
					// otherwise ClassSplits[n - 1].
					if (n == 0) mi = layer.EffectiveMinimum; else mi = cp[n - 1];
					s = s + " (from " + mi + ")";
				}
				g2.DrawString(s, f, Brushes.Black, 60, y + 4);
			}

			g2.Dispose();
			g.ReleaseHdc(hDC);
			g.Dispose();
			mf.Dispose();
		}

        /// <summary>
        /// Runs on Escape: refits the scroll bars, then restores the zoom and pan saved in the
        /// project.
        /// </summary>
        private void ResetView()
        {
            ResetScrollers();
            ZoomFactor = m_Project.ZoomFactor;
            m_Model.ChangeZoom(ZoomFactor);
            SetTopLeft(m_Project.PanLeft, m_Project.PanTop);
        }

        /// <summary>
        /// Writes the layer's histogram as a 384 × 80 EMF file. With includeMinMax, a white band 15
        /// units above it holds the effective minimum at the left and the maximum right-aligned.
        /// </summary>
        private void RenderHistogram(DataLayerItem layer, bool includeMinMax, string path)
		{
			Graphics g = this.CreateGraphics();
			System.IntPtr hDC = g.GetHdc();
			System.Drawing.Imaging.Metafile mf = new System.Drawing.Imaging.Metafile(path, hDC);
			Graphics g2 = Graphics.FromImage(mf);

			Font f = new Font("Arial", 10);
			if (includeMinMax)
				g2.FillRectangle(Brushes.White, 0, -15, 384, 95);
			if (includeMinMax)
			{
				g2.DrawString("" + layer.EffectiveMinimum, f, Brushes.Black, 0, -15);
				float strWid = g2.MeasureString("" + layer.EffectiveMaximum, f).Width;
				g2.DrawString("" + layer.EffectiveMaximum, f, Brushes.Black, 384 - strWid, -15);
			}
			Properties.BinContinuous.DrawHistogram(g2, 384, 80, layer);
			g2.Dispose();
			g.ReleaseHdc(hDC);
			g.Dispose();
			mf.Dispose();
		}

		private void LaunchFile(string path)
		{
			VisualModel.OpenWithDesktop(path);
		}

		/// <summary>
		/// Mode 0 saves a 1024-pixel PNG converted to 16-bit ARGB 1555, which has 1 bit of alpha;
		/// mode 1 saves an EMF legend and mode 2 an EMF histogram. Each saved file is then opened
		/// with the desktop's default program.
		/// </summary>
		private void menuSaveImage_Click(object sender, EventArgs e)
		{
			if (SingleSelectedLayer != null)
			{
				PRITAVIO.Dialogs.SaveImageDlg dlg = new PRITAVIO.Dialogs.SaveImageDlg(SingleSelectedLayer);

				if (DialogResult.OK == dlg.ShowDialog(this))
				{
					if (dlg.Mode == 0)
					{
						Bitmap bitmap = SingleSelectedLayer.GetBitmap(1024, 1024);
						if (bitmap != null)
						{
							SaveFileDialog saveBmp = new SaveFileDialog();
							saveBmp.Filter = "PNG file (*.png)|*.png";
							Bitmap newBmp = bitmap.Clone(new Rectangle(0,0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.PixelFormat.Format16bppArgb1555);
							if (DialogResult.OK == saveBmp.ShowDialog(this)) { newBmp.Save(saveBmp.FileName); LaunchFile(saveBmp.FileName); }
						}
					}
					else if (dlg.Mode == 1)
					{
						SaveFileDialog saveBmp = new SaveFileDialog();
						saveBmp.Filter = "EMF file (*.emf)|*.emf";
						if (DialogResult.OK == saveBmp.ShowDialog(this))
						{
							 RenderLayerLegend(SingleSelectedLayer, dlg.ShowRange, saveBmp.FileName); LaunchFile(saveBmp.FileName);
						}
					}
					else if (dlg.Mode == 2)
					{
						SaveFileDialog saveBmp = new SaveFileDialog();
						saveBmp.Filter = "EMF file (*.emf)|*.emf";
						if (DialogResult.OK == saveBmp.ShowDialog(this))
						{
							RenderHistogram(SingleSelectedLayer, dlg.ShowMinMax, saveBmp.FileName);
							LaunchFile(saveBmp.FileName);
						}

					}


				}
			}
		}

		/// <summary>
		/// Renders the selected layer into KMLFolder as image.png, plus image.kml describing its
		/// latitude and longitude box, then opens the KML with the desktop's handler. The layer
		/// needs a projection to compute the box; without one, only a message is shown.
		/// </summary>
		private void menuGoogleEarth_Click(object sender, EventArgs e)
		{
			string KMLFolder = m_Project.KMLFolder;
			if (!System.IO.Directory.Exists(KMLFolder))
				System.IO.Directory.CreateDirectory(KMLFolder);

			if (SingleSelectedLayer != null)
			{
				string basisLayerProjection = SingleSelectedLayer.Projection;
				if (basisLayerProjection != null && basisLayerProjection != "")
				{
					// Sets the projection that TransformCoords converts from, before any
					// coordinate below is transformed.
					DataLayerItem.EstablishTransformProjection(basisLayerProjection);
					double[] leastBounds = SingleSelectedLayer.GeoBounds();

					int[] maxSamples = SingleSelectedLayer.MaxSamplesForBounds(leastBounds);
					// GeoBounds are in the order left, top, right, bottom, in the layer's
					// projection.
					double basisLeft = leastBounds[0];
					double basisTop = leastBounds[1];
					double basisWidth = leastBounds[2] - leastBounds[0];
					double basisHeight = leastBounds[3] - leastBounds[1];
					double basisRight = basisLeft + basisWidth;
					double basisBottom = basisTop + basisHeight;
					double minLatitude = 0;
					double maxLatitude = 0;
					double minLongitude = 0;
					double maxLongitude = 0;
					{
						// Each edge is sampled at 128 points, because a projected edge may bend so
						// that the extreme latitude or longitude lies between the corners. The top
						// edge gives the largest latitude, the bottom edge the smallest, the left
						// edge the smallest longitude and the right edge the largest.
						int nSegments = 128;
						for (int n = 0; n < nSegments; ++n)
						{
							double x = basisLeft + n * (basisWidth) / (double)(nSegments);
							double y = basisTop;
							DataLayerItem.TransformCoords(ref x, ref y);
							if (n == 0)
								maxLatitude = y;
							else
								maxLatitude = Math.Max(maxLatitude, y);

							x = basisLeft + n * (basisWidth) / (double)(nSegments);
							y = basisBottom;
							DataLayerItem.TransformCoords(ref x, ref y);
							if (n == 0)
								minLatitude = y;
							else
								minLatitude = Math.Min(minLatitude, y);

							x = basisLeft;
							y = basisTop + n * (basisHeight) / (double)(nSegments);
							DataLayerItem.TransformCoords(ref x, ref y);
							if (n == 0)
								minLongitude = x;
							else
								minLongitude = Math.Min(minLongitude, x);

							x = basisRight;
							y = basisTop + n * (basisHeight) / (double)(nSegments);
							DataLayerItem.TransformCoords(ref x, ref y);
							if (n == 0)
								maxLongitude = x;
							else
								maxLongitude = Math.Max(maxLongitude, x);
						}
					}
					List<Color> colors = SingleSelectedLayer.Colors;
					bool isMultiWayRiskMap = SingleSelectedLayer.Type == DataLayerType.MultiWayLayer
						&& SingleSelectedLayer.MultiWayFunction == 0;
					bool isRiskMap = SingleSelectedLayer.Type == DataLayerType.MultiWayLayer
						&& SingleSelectedLayer.MultiWayFunction != 0;

					// Layers without classes, and multi-way layers whose function is non-zero, use
					// a grey ramp instead of their own colours.
					if (!isMultiWayRiskMap && !SingleSelectedLayer.HasClasses())
					{
						isRiskMap = true;
					}

					if (isRiskMap)
					{
						colors = new List<Color>();
						// 233 greys from light to dark: bin 1 maps to 232 and bin 233 to 0.
						for (int n = 0; n < 233; ++n)
						{
							int co = (233 - (n + 1));
							colors.Add(Color.FromArgb(co, co, co));
						}
					}

					int imageWidth = maxSamples[0];
					int imageHeight = maxSamples[1];

					if (imageWidth == 0)
						imageWidth = 3000;
					if (imageHeight == 0)
						imageHeight = 3000;

					// The longer side is capped at 4000 pixels, keeping the aspect ratio, so 6000
					// × 3000 becomes 4000 × 2000.
					if (imageWidth >= 4000 || imageHeight >= 4000)
					{
						if (imageWidth > imageHeight)
						{
							imageHeight = 4000 * imageHeight / imageWidth;
							imageWidth = 4000;
						}
						else
						{
							imageWidth = 4000 * imageWidth / imageHeight;
							imageHeight = 4000;
						}
					}

					// A new Bitmap starts fully transparent, so cells that are skipped stay
					// see-through in the PNG.
					Bitmap img = new Bitmap(imageWidth, imageHeight);
					// The box is in longitude and latitude: west, north, east, south.
					double[] toBounds = new double[4];
					toBounds[0] = minLongitude;
					toBounds[1] = maxLatitude;
					toBounds[2] = maxLongitude;
					toBounds[3] = minLatitude;
					bool grayData = SingleSelectedLayer.IsGrayData();
					Evaluate.ClassifiedDataProvider dataProvider;
					if (grayData)
					{
						dataProvider = SingleSelectedLayer.GrayClassifiedData(toBounds,
							imageWidth, imageHeight, basisLayerProjection);
					}
					else
					{
						dataProvider = SingleSelectedLayer.ClassifiedData(toBounds,
							imageWidth, imageHeight, basisLayerProjection);
					}
					Evaluate.ClassifiedDataProvider mask = DataLayerItem.GetMaskProvider(toBounds,
						imageWidth, imageHeight, basisLayerProjection);
					byte[] row = new byte[imageWidth];
					byte[] maskRow = new byte[imageWidth];
					for (int q = 0; q < imageHeight; ++q)
					{
						if (mask != null)
							mask.GetRow(q, maskRow);
						dataProvider.GetRow(q, row);
						for (int i = 0; i < imageWidth; ++i)
						{
							int bin = row[i];
							// Cells where the mask row holds 0 are left transparent; without a
							// mask, every cell is considered.
							if (mask != null && maskRow[i] == 0)
								continue;
							// Only bins 1 to 253 are painted; 0 and 254 and above stay
							// transparent.
							if (bin > 0 && bin < 254)
							{
								if (isMultiWayRiskMap)
								{
									// A multi-way risk map shows only bins above 50, in black.
									if (bin > 50)
										img.SetPixel(i, q, Color.Black);
									else
										continue;
								}
								else if (grayData)
								{
									// Grey data darkens as the bin rises: bin 20 gives 250 - 50 =
									// 200.
									img.SetPixel(i, q, Color.FromArgb(250 - (bin * 5 / 2), 250 - (bin * 5 / 2), 250 - (bin * 5 / 2)));
								}
								else
									img.SetPixel(i, q, colors[bin - 1]);
							}
						}
					}
					// The file names are fixed, so each export replaces the previous one in
					// KMLFolder.
					img.Save(System.IO.Path.Combine(KMLFolder, "image.png"), System.Drawing.Imaging.ImageFormat.Png);

					string KMLPath = System.IO.Path.Combine(KMLFolder, "image.kml");
					KML.KMLWriter.WriteKML(KMLPath, minLongitude, maxLatitude,
						maxLongitude, minLatitude);
					// Any exception from opening the file is caught and reported; the written
					// files stay in place.
					try
					{

					VisualModel.OpenWithDesktop(KMLPath);
					}
					catch{
						MessageBox.Show(this, "Unable to display generated map. Is Google Earth installed?",System.Windows.Forms.Application.ProductName);
					}

				}
				else
				{
					MessageBox.Show(this, "Unable to export to Google Earth as layer is missing projection information.\n\nThis is often caused by using a file format such as .flt", System.Windows.Forms.Application.ProductName);
				}
			}
		}

		/// <summary>
		/// Points the selected layer at another primary dataset chosen in ChooseSourceDlg, then
		/// marks the main window dirty.
		/// </summary>
		private void menuChangeSource_Click(object sender, EventArgs e)
		{
            PRITAVIO.Properties.ChooseSourceDlg dlg = new PRITAVIO.Properties.ChooseSourceDlg(m_Project, SingleSelectedLayer);
            if (DialogResult.OK == dlg.ShowDialog())
            {
                PRITAVIO.Popups.PrimaryItem item = dlg.SelectedLayer;
                this.SingleSelectedLayer.ChangeSource(item.Name);
                this.FireLayerChanged();
                VisualModel.MainWnd.MarkDirty();
            }
		}

		/// <summary>
		/// Creates a user layer covering the selected layer's area. It is a new classified .tif
		/// under ClassifiedFolder or a subfolder, with the grid size and transform of the
		/// resolution layer chosen in NewPaintDlg and the selected layer's projection. It is filled
		/// with the selected layer's classes, or, when ClearExisting is set, with one value
		/// wherever there is data. A .tip description and, when classes are kept, an .xml export
		/// log are written beside it, and the layer is added to the canvas.
		/// </summary>
		private void menuNewUserLayer_Click(object sender, EventArgs e)
		{
			// First, fetch bounds
			double[] b = SingleSelectedLayer.GeoBounds();
			double width = Math.Abs(b[0] - b[2]);
			double height = Math.Abs(b[1] - b[3]);
			// A width or height of 0 means the layer has no boundary yet, so the new grid cannot
			// be sized.
			if (width == 0 || height == 0)
			{
				MessageBox.Show(this, "Unable to create user layer as selected layer doesn't currently have a boundary", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			int classes = SingleSelectedLayer.BinCount;
			PRITAVIO.Dialogs.NewPaintDlg dlg = new PRITAVIO.Dialogs.NewPaintDlg(m_Project, SingleSelectedLayer, classes);
			if (DialogResult.OK == dlg.ShowDialog())
			{
				string classifiedFolder = m_Project.ClassifiedFolder;
				string dir;
				if (dlg.Folder.Length > 0)
				{
					dir = System.IO.Path.Combine(classifiedFolder, dlg.Folder);
				}
				else
				{
					dir = classifiedFolder;
				}
				string newpath = System.IO.Path.Combine(dir, dlg.Filename+".tif");
				// Replacing an existing file needs an explicit Yes; the default button is No.
				if (System.IO.File.Exists(newpath))
				{
					if (DialogResult.Yes != MessageBox.Show(this, "A layer already exists with that name. Do you want to replace it?", Application.ProductName,
						MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2))
					{
						return;
					}
				}
				if (!System.IO.Directory.Exists(dir))
				{
					try
					{
						System.IO.Directory.CreateDirectory(dir);
					}
					catch
					{
						MessageBox.Show(this, "Unable to create folder", Application.ProductName,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
						return;
					}
				}
				DataLayerItem usrLayer = new DataLayerItem(m_Project, DataLayerType.UserLayer);
				// Placed half a default box right of and below the source, 100 world units each
				// way.
				usrLayer.X = SingleSelectedLayer.X + DefaultItemSize/2;
				usrLayer.Y = SingleSelectedLayer.Y + DefaultItemSize/2;
				usrLayer.Caption = dlg.Filename;
				usrLayer.BinCount = dlg.ClassCount;
				if (!dlg.ClearExisting)
				{
					usrLayer.ClassSplits = SingleSelectedLayer.ClassSplits;
					usrLayer.hasClassifiedClassSplits = true;
				}

				// Copy basic info to new layer
				double[] transform = new double[6];
				int w, h;
				DataLayerItem.GetLayerSize(dlg.ResolutionLayer.DataPtr, out w, out h);
				DataLayerItem.GetLayerAffineTransform(dlg.ResolutionLayer.DataPtr, transform);
				// The new layer's bin grid takes the resolution layer's cell count and transform,
				// but the selected layer's projection.
				DataLayerItem.LayerRecreateBin(usrLayer.m_DataPtr, this.SingleSelectedLayer.Projection, transform, w, h);
				// The selected layer's classes are sampled over its own bounds at that w × h size,
				// one row per iteration.
				Evaluate.ClassifiedDataProvider dataProvider = SingleSelectedLayer.ClassifiedData(b, w, h, null);

				// Transfer data across
				byte[] outRow = new byte[w];
				for (int n = 0; n < h; ++n)
				{
					dataProvider.GetRow(n, outRow);
					if (dlg.ClearExisting)
					{
						// Clear all existing classes here
						byte setValue = (byte)dlg.ClearValue;
						// Every cell with data becomes ClearValue; cells holding 0 stay 0.
						for (int i = 0; i < w; ++i)
						{
							if (outRow[i] != 0)
								outRow[i] = setValue;
						}
					}

					DataLayerItem.LayerSetBinRow(usrLayer.m_DataPtr, n, outRow);
				}

				// Save layer
				usrLayer.SourcePath = newpath;
				DataLayerItem.SaveLayer(usrLayer.m_DataPtr, usrLayer.SourcePath, false);

				// Generate human-readable summary files
				string tipFilePath = System.IO.Path.Combine(dir, dlg.Filename + ".tip");
				string xmlFilePath = System.IO.Path.Combine(dir, dlg.Filename + ".xml");
				System.IO.StreamWriter sw = null;
				try
				{
					// The description is written twice, as the first line and again after
					// "Description:"; the optional fields follow only when they are filled in.
					sw = System.IO.File.CreateText(tipFilePath);
					sw.WriteLine(dlg.Description);
					sw.WriteLine("Description: "+dlg.Description);
					if (dlg.Custodian.Length > 0)
						sw.WriteLine("Custodian: " + dlg.Custodian);
					if (dlg.Currency.Length > 0)
						sw.WriteLine("Currency: " + dlg.Currency);
					if (dlg.Lineage.Length > 0)
						sw.WriteLine("Lineage: " + dlg.Lineage);
					if (dlg.Source.Length > 0)
						sw.WriteLine("Source: " + dlg.Source);
					if (dlg.Resolution.Length > 0)
						sw.WriteLine("Resolution: " + dlg.Resolution);
				sw.Close();
				}
				catch
				{
					// A write failure only closes the writer; the layer is still saved and added.
					if (sw != null)
					{
						sw.Close();
						sw = null;
					}
				}
				// The export log is written only when the classes were copied from the source.
				if (!dlg.ClearExisting)
				{
					// Export export log
					SingleSelectedLayer.WriteExportLog(xmlFilePath, dlg.Description, false);
				}

				// Add to model
				usrLayer.LoadClassifiedLogText();
				// Sizes, subscribes, adds, builds and selects the new layer in the same way as a
				// dropped one.
				_AddLayer(usrLayer);
			}
		}


		private void menuUseAsUnderlay_Click(object sender, EventArgs e)
		{
			m_Model.UnderlayLayer = SingleSelectedLayer;
		}

		/// <summary>
		/// The align commands mark the project dirty, find the extreme edge over the selection, and
		/// move every selected layer to it. For example, tops at 40 and 90 both become 40.
		/// MultiAlignRight keeps widths, so right edges at 300 and 250 both end at 300.
		/// </summary>
		public void MultiAlignTop()
		{
			m_Model.MarkDirty();
			bool first = true;
			float y = 0;
			foreach (DataLayerItem layer in m_Selection)
			{
				if (first || layer.Y < y)
				{
					y = layer.Y;
					first = false;
				}
			}
			foreach (DataLayerItem layer in m_Selection)
			{
				layer.Y = y;
			}
			Invalidate();
		}

		public void MultiAlignLeft()
		{
			m_Model.MarkDirty();
			bool first = true;
			float x = 0;
			foreach (DataLayerItem layer in m_Selection)
			{
				if (first || layer.X < x)
				{
					x = layer.X;
					first = false;
				}
			}
			foreach (DataLayerItem layer in m_Selection)
			{
				layer.X = x;
			}
			Invalidate();
		}

		public void MultiAlignRight()
		{
			m_Model.MarkDirty();
			bool first = true;
			float x = 0;
			foreach (DataLayerItem layer in m_Selection)
			{
				if (first || layer.X + layer.Width > x)
				{
					x = layer.X + layer.Width;
					first = false;
				}
			}
			foreach (DataLayerItem layer in m_Selection)
			{
				layer.X = x - layer.Width;
			}
			Invalidate();
		}

		public void MultiAlignBottom()
		{
			m_Model.MarkDirty();
			bool first = true;
			float y = 0;
			foreach (DataLayerItem layer in m_Selection)
			{
				if (first || layer.Y + layer.Height > y)
				{
					y = layer.Y + layer.Height;
					first = false;
				}
			}
			foreach (DataLayerItem layer in m_Selection)
			{
				layer.Y = y - layer.Height;
			}
			Invalidate();
		}

		/// <summary>
		/// Copies the width and height of the selected layer with the smallest width + height to
		/// all selected layers; a later layer replaces the choice only when strictly smaller. For
		/// example, 200 × 200 and 150 × 150 both become 150 × 150. MultiSizeLargest does the same
		/// with the largest.
		/// </summary>
		public void MultiSizeSmallest()
		{
			m_Model.MarkDirty();
			float max = 10;
			float dy = 5;
			float dx = 5;
			bool first = true;
			foreach (DataLayerItem layer in m_Selection)
			{
				if (first || layer.Width + layer.Height < max)
				{
					max = layer.Width + layer.Height;
					dx = layer.Width;
					dy = layer.Height;
					first = false;
				}
			}
			foreach (DataLayerItem layer in m_Selection)
			{
				layer.Width = dx;
				layer.Height = dy;
			}
			Invalidate();
		}

		public void MultiSizeLargest()
		{
			m_Model.MarkDirty();
			float max = 10;
			float dy = 5;
			float dx = 5;
			bool first = true;
			foreach (DataLayerItem layer in m_Selection)
			{
				if (first || layer.Width + layer.Height > max)
				{
					max = layer.Width + layer.Height;
					dx = layer.Width;
					dy = layer.Height;
					first = false;
				}
			}
			foreach (DataLayerItem layer in m_Selection)
			{
				layer.Width = dx;
				layer.Height = dy;
			}
			Invalidate();
		}

		/// <summary>
		/// Sets the colour scheme on each selected layer; this method itself does not invalidate
		/// the pane.
		/// </summary>
		public void MultiColour(string scheme)
		{
			m_Model.MarkDirty();
			foreach (DataLayerItem l in m_Selection)
			{
				l.ColorScheme = scheme;
			}
		}

        private void VisualPane_MouseWheel(object sender, MouseEventArgs e)
        {
            // A wheel turned toward the user (negative delta) zooms out around the cursor;
            // otherwise it zooms in.
            Zoom(e.X, e.Y, e.Delta < 0);
        }
	}
}
