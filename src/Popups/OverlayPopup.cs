using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using PRITAVIO.Model;

namespace PRITAVIO.Popups
{
	/// <summary>
	/// The Overlay popup: the overlays under the Overlay folder of the data folder. The tick box of
	/// an overlay draws it on every map; its colour swatch picks the colour it is drawn in; dragging
	/// it onto the pane makes an overlay range layer.
	/// </summary>
	public class OverlayPopup : System.Windows.Forms.UserControl
	{
		private ListBox ctlList;
		private System.ComponentModel.Container components = null;

		private string m_Root = "";
		private ArrayList m_Items = new ArrayList();
		private List<string> m_Set = new List<string>();
		private Dictionary<string, Color> m_ColorMap;
		private int m_PressIndex = -1;
		private Point m_PressPoint;

		public OverlaysChangedEvent OverlayChanged;
		public ColorChangedEvent ColorChanged;
		public PopupCancelEvent PopupCancelled;

		public OverlayPopup()
		{
			InitializeComponent();
		}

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
		private void InitializeComponent()
		{
			this.ctlList = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// ctlList
			// 
			this.ctlList.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.ctlList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.ctlList.IntegralHeight = false;
			this.ctlList.ItemHeight = 18;
			this.ctlList.Location = new System.Drawing.Point(0, 0);
			this.ctlList.Name = "ctlList";
			this.ctlList.Size = new System.Drawing.Size(258, 298);
			this.ctlList.TabIndex = 0;
			this.ctlList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ctlList_DrawItem);
			this.ctlList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ctlList_KeyDown);
			this.ctlList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ctlList_MouseDown);
			this.ctlList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ctlList_MouseMove);
			// 
			// OverlayPopup
			// 
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.ctlList);
			this.Name = "OverlayPopup";
			this.Size = new System.Drawing.Size(260, 300);
			this.Leave += new System.EventHandler(this.OverlayPopup_Leave);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The project's overlay colours, keyed by the project-relative path of the overlay.
		/// </summary>
		public Dictionary<string, Color> ColorMap
		{
			get { return m_ColorMap; }
			set { m_ColorMap = value; ctlList.Invalidate(); }
		}

		/// <summary>
		/// Paths of the ticked overlays.
		/// </summary>
		public List<string> OverlaySet
		{
			get { return m_Set; }
		}

		/// <summary>
		/// Paths of every overlay listed.
		/// </summary>
		public List<string> AllOverlays
		{
			get
			{
				List<string> all = new List<string>();
				foreach (Model.OverlayItem item in m_Items)
				{
					if (!item.IsFolder)
					{
						all.Add(item.Path);
					}
				}
				return all;
			}
		}

		/// <summary>
		/// The rows OverlayScanner found, folders included.
		/// </summary>
		public ArrayList AllOverlayItems
		{
			get { return m_Items; }
		}

		/// <summary>
		/// Rescans the overlays of the open project, whose colours it takes; a missing Overlay folder
		/// lists nothing. Ticks are kept.
		/// </summary>
		public void Reload(string dataFolder)
		{
			m_ColorMap = VisualModel.MainWnd.Project.OverlayColors;
			m_Root = Path.Combine(dataFolder, "Overlay");
			m_Items = Directory.Exists(m_Root) ? new OverlayScanner().ScanFolder(m_Root) : new ArrayList();

			ctlList.BeginUpdate();
			ctlList.Items.Clear();
			foreach (Model.OverlayItem item in m_Items)
			{
				ctlList.Items.Add(item);
			}
			ctlList.EndUpdate();
		}

		/// <summary>
		/// Ticks exactly these overlays. Raises no OverlayChanged, as this restores a saved state.
		/// </summary>
		public void SetCurrentOverlays(List<string> overlays)
		{
			m_Set = (overlays == null) ? new List<string>() : new List<string>(overlays);
			ctlList.Invalidate();
		}

		public Color GetPathColorCol(string path)
		{
			Color color;
			if (m_ColorMap != null && m_ColorMap.TryGetValue(VisualModel.MainWnd.Project.RelativeDataPath(path), out color))
			{
				return color;
			}
			return Color.Black;
		}

		/// <summary>
		/// The colour as the engine's AddOverlay takes it (ARGB).
		/// </summary>
		public int GetPathColor(string path)
		{
			return GetPathColorCol(path).ToArgb();
		}

		public void MakeActive()
		{
			ctlList.Focus();
		}

		private int RowLeft(Model.OverlayItem item)
		{
			// The depth below the Overlay folder gives the indent.
			string relative = item.Path.Substring(m_Root.Length).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			int indent = relative.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length - 1;
			return 2 + indent * 16;
		}

		private void ctlList_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
			{
				return;
			}

			Model.OverlayItem item = (Model.OverlayItem) ctlList.Items[e.Index];
			int x = e.Bounds.Left + RowLeft(item);
			int y = e.Bounds.Top + 1;

			e.DrawBackground();
			if (item.IsFolder)
			{
				e.Graphics.DrawIcon(VisualModel.folderIcon, new Rectangle(x, y, 16, 16));
			}
			else
			{
				ControlPaint.DrawCheckBox(e.Graphics, x + 1, y + 2, 13, 13, m_Set.Contains(item.Path) ? ButtonState.Checked : ButtonState.Normal);
				using (Brush swatch = new SolidBrush(GetPathColorCol(item.Path)))
				{
					e.Graphics.FillRectangle(swatch, x + 18, y + 3, 12, 12);
				}
				e.Graphics.DrawRectangle(Pens.Gray, x + 18, y + 3, 12, 12);
			}

			using (Brush text = new SolidBrush(e.ForeColor))
			{
				e.Graphics.DrawString(Path.GetFileName(item.Path), e.Font, text, x + 34, y + 2);
			}
		}

		private void ctlList_MouseDown(object sender, MouseEventArgs e)
		{
			int index = ctlList.IndexFromPoint(e.Location);
			m_PressIndex = -1;

			if (index < 0 || e.Button != MouseButtons.Left)
			{
				return;
			}

			Model.OverlayItem item = (Model.OverlayItem) ctlList.Items[index];
			if (item.IsFolder)
			{
				return;
			}

			int x = e.X - ctlList.GetItemRectangle(index).Left - RowLeft(item);
			if (x >= 0 && x < 16)
			{
				// Tick box: draw the overlay on every map, or stop drawing it.
				if (!m_Set.Remove(item.Path))
				{
					m_Set.Add(item.Path);
				}
				ctlList.Invalidate();
				if (OverlayChanged != null)
				{
					OverlayChanged();
				}
			}
			else if (x >= 16 && x < 32)
			{
				PickColor(item.Path);
			}
			else
			{
				m_PressIndex = index;
				m_PressPoint = e.Location;
			}
		}

		private void PickColor(string path)
		{
			ColorDialog dlg = new ColorDialog();
			dlg.Color = GetPathColorCol(path);
			if (DialogResult.OK != dlg.ShowDialog(this))
			{
				return;
			}

			// The main window stores the colour in the project's map, which ColorMap refers to.
			if (ColorChanged != null)
			{
				ColorChanged(path, dlg.Color);
			}
			ctlList.Invalidate();

			// Maps cache their overlays, so a ticked overlay needs them redrawn.
			if (m_Set.Contains(path) && OverlayChanged != null)
			{
				OverlayChanged();
			}
		}

		private void ctlList_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || m_PressIndex < 0)
			{
				return;
			}

			Size drag = SystemInformation.DragSize;
			if (Math.Abs(e.X - m_PressPoint.X) < drag.Width && Math.Abs(e.Y - m_PressPoint.Y) < drag.Height)
			{
				return;
			}

			Model.OverlayItem item = (Model.OverlayItem) ctlList.Items[m_PressIndex];
			m_PressIndex = -1;
			DoDragDrop(new OverlayItem(Path.GetFileName(item.Path), item.Path), DragDropEffects.Copy);
		}

		private void ctlList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape && PopupCancelled != null)
			{
				PopupCancelled();
			}
		}

		private void OverlayPopup_Leave(object sender, EventArgs e)
		{
			if (PopupCancelled != null)
			{
				PopupCancelled();
			}
		}
	}
}
