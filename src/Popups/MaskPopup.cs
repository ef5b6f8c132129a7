/*
 * Mirrors a scanned mask folder as a tree of MaskFolder, MaskHeading and MaskItem nodes rooted at
 * m_Root. The expanded part of the tree is flattened into an owner-drawn ListBox, and tick,
 * conjunction and mode changes are reported through events. Reload rescans and rebuilds the tree,
 * Build ticks items from the project's current masks, and ShowRows refills the list after every
 * structural change. m_Loading mutes the events while LoadProject pushes project settings into the
 * controls. Engine layers are cached by path in m_Layers and closed only when the project changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;

using PRITAVIO.Custom;
using PRITAVIO.Model;

namespace PRITAVIO.Popups
{
	/// <summary>
	/// The Mask popup: the rasters under the project's mask folder, each with its classes. Ticked
	/// classes mask every layer; classes of one raster are unioned, and several rasters are
	/// intersected or unioned as the conjunction control says. The mode says whether the mask acts
	/// on the display only (0) or on the data too (1).
	/// </summary>
	public class MaskPopup : System.Windows.Forms.UserControl
	{
		private ListBox ctlList;
		private Panel ctlOptions;
		private Label lblCombine;
		private MaskConjunction ctlConjunction;
		private Label lblMode;
		private ComboBox ctlMode;
		private System.ComponentModel.Container components = null;

		private Project m_Project = null;
		/// <summary>
		/// Starts as an empty folder, so TickedItems and ShowRows work before the first Build.
		/// </summary>
		private MaskFolder m_Root = new MaskFolder("", -1);
		/// <summary>
		/// The newline-joined names from the last scan; null forces the next Reload to rebuild.
		/// </summary>
		private string m_Scanned = null;
		// One engine layer per mask raster, shared by its heading and classes.
		private Dictionary<string, MaskDataLayer> m_Layers = new Dictionary<string, MaskDataLayer>();
		/// <summary>
		/// True while LoadProject sets the conjunction and mode, so their change handlers raise
		/// nothing.
		/// </summary>
		private bool m_Loading = false;

		public MaskChangedEvent MaskChanged;
		public MaskModeChangedEvent MaskModeChanged;
		public PopupCancelEvent PopupCancelled;

		public MaskPopup()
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
			this.ctlOptions = new System.Windows.Forms.Panel();
			this.lblCombine = new System.Windows.Forms.Label();
			this.ctlConjunction = new PRITAVIO.Custom.MaskConjunction();
			this.lblMode = new System.Windows.Forms.Label();
			this.ctlMode = new System.Windows.Forms.ComboBox();
			this.ctlOptions.SuspendLayout();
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
			this.ctlList.Size = new System.Drawing.Size(278, 298);
			this.ctlList.TabIndex = 0;
			this.ctlList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ctlList_DrawItem);
			this.ctlList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ctlList_KeyDown);
			this.ctlList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ctlList_MouseDown);
			// 
			// ctlOptions
			// 
			this.ctlOptions.Controls.Add(this.lblCombine);
			this.ctlOptions.Controls.Add(this.ctlConjunction);
			this.ctlOptions.Controls.Add(this.lblMode);
			this.ctlOptions.Controls.Add(this.ctlMode);
			this.ctlOptions.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ctlOptions.Location = new System.Drawing.Point(0, 298);
			this.ctlOptions.Name = "ctlOptions";
			this.ctlOptions.Size = new System.Drawing.Size(278, 60);
			this.ctlOptions.TabIndex = 1;
			// 
			// lblCombine
			// 
			this.lblCombine.Location = new System.Drawing.Point(4, 8);
			this.lblCombine.Name = "lblCombine";
			this.lblCombine.Size = new System.Drawing.Size(150, 20);
			this.lblCombine.TabIndex = 0;
			this.lblCombine.Text = "Intersect or union masks:";
			// 
			// ctlConjunction
			// 
			this.ctlConjunction.Intersect = true;
			this.ctlConjunction.Location = new System.Drawing.Point(160, 3);
			this.ctlConjunction.Name = "ctlConjunction";
			this.ctlConjunction.Size = new System.Drawing.Size(49, 25);
			this.ctlConjunction.TabIndex = 1;
			this.ctlConjunction.Changed += new PRITAVIO.ConjuctionChangedEvent(this.ctlConjunction_Changed);
			// 
			// lblMode
			// 
			this.lblMode.Location = new System.Drawing.Point(4, 36);
			this.lblMode.Name = "lblMode";
			this.lblMode.Size = new System.Drawing.Size(70, 20);
			this.lblMode.TabIndex = 2;
			this.lblMode.Text = "Mask mode:";
			// 
			// ctlMode
			// 
			this.ctlMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ctlMode.Items.AddRange(new object[] {
			"Display only",
			"Display and data"});
			this.ctlMode.Location = new System.Drawing.Point(76, 33);
			this.ctlMode.Name = "ctlMode";
			this.ctlMode.Size = new System.Drawing.Size(196, 21);
			this.ctlMode.TabIndex = 3;
			this.ctlMode.SelectedIndexChanged += new System.EventHandler(this.ctlMode_SelectedIndexChanged);
			// 
			// MaskPopup
			// 
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.ctlList);
			this.Controls.Add(this.ctlOptions);
			this.Name = "MaskPopup";
			this.Size = new System.Drawing.Size(280, 360);
			this.Leave += new System.EventHandler(this.MaskPopup_Leave);
			this.ctlOptions.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The ticked classes, named for the window caption; null when none are ticked.
		/// </summary>
		public string CurrentMaskName
		{
			get
			{
				string name = null;
				foreach (MaskItem item in TickedItems())
				{
					// Example: ticked classes Forest and Water of soils.tif give "soils: Forest,
					// soils: Water".
					name = (name == null ? "" : name + ", ") + Path.GetFileNameWithoutExtension(item.Path) + ": " + item.Caption;
				}
				return name;
			}
		}

		/// <summary>
		/// Rescans the mask folder; the list is rebuilt only when the project or the rasters found
		/// have changed. Classes are ticked as in the project's current masks.
		/// </summary>
		public void Reload(Project project)
		{
			// A different project closes every cached engine layer and clears m_Scanned, so the
			// tree is rebuilt against fresh layers.
			if (project != m_Project)
			{
				foreach (MaskDataLayer layer in m_Layers.Values)
				{
					layer.Close();
				}
				m_Layers.Clear();
				m_Scanned = null;
				m_Project = project;
			}

			// A missing mask folder counts as an empty scan, which still rebuilds if rows were
			// showing before.
			ArrayList rows = Directory.Exists(project.MaskFolder) ? new DataSetScanner().ScanFolder(project.MaskFolder) : new ArrayList();
			string scanned = "";
			foreach (DataSetItem row in rows)
			{
				scanned += row.Name + "\n";
			}

			// Comparing the joined names means any change in order or membership rebuilds the
			// tree. An unchanged scan keeps the user's ticks and each folder's collapsed and
			// sorted state.
			if (scanned != m_Scanned)
			{
				m_Scanned = scanned;
				Build(rows);
			}
			// The list is refilled even when the tree was not rebuilt.
			ShowRows();
		}

		/// <summary>
		/// Takes the project's saved masks, conjunction and mode into the popup, and puts the
		/// popup's own items for the saved masks into the project.
		/// </summary>
		public void LoadProject(Project project)
		{
			Reload(project);

			// Set before touching the controls: the assignments below may raise their change
			// handlers, which would otherwise report the project's own settings back to it.
			m_Loading = true;
			ctlConjunction.Intersect = project.CurrentMaskIntersect;
			ctlMode.SelectedIndex = project.CurrentMaskMode;
			m_Loading = false;

			// The project now holds this popup's MaskItem objects. Their ticks come from Tick
			// during Build, or from the user's clicks if the scan did not change.
			project.CurrentMasks = TickedItems();
		}

		private void Build(ArrayList rows)
		{
			// parents[i] is the folder currently open at indent i, with the root at index 0, so a
			// row of indent n goes into parents[n]. Rows must arrive depth-first, each at most one
			// level deeper than the folder above it.
			List<MaskFolder> parents = new List<MaskFolder>();
			parents.Add(m_Root = new MaskFolder("", -1));

			foreach (DataSetItem row in rows)
			{
				MaskFolder parent = parents[row.Indent];
				MaskFolder folder;

				if (row.IsFolder)
				{
					folder = new MaskFolder(Path.GetFileName(row.Name), row.Indent);
					// Example: a folder at indent 1 drops everything after parents[1], then
					// becomes parents[2] for the rows nested in it.
					parents.RemoveRange(row.Indent + 1, parents.Count - row.Indent - 1);
					parents.Add(folder);
				}
				else
				{
					// A raster becomes a heading that holds its classes; it is never pushed onto
					// parents, so later rows never nest under it.
					folder = MakeHeading(row.Name, row.Indent);
				}

				parent.AddItem(folder);
			}

			// Ticks are restored only after the whole tree exists.
			Tick(m_Root);
		}

		private MaskHeading MakeHeading(string path, int indent)
		{
			MaskDataLayer layer;
			// Reuses the cached layer for a path seen in an earlier scan, so a rebuild for the
			// same project does not reopen it.
			if (!m_Layers.TryGetValue(path, out layer))
			{
				layer = new MaskDataLayer(path);
				m_Layers.Add(path, layer);
			}

			MaskHeading heading = new MaskHeading(layer, Path.GetFileName(path), path, indent);
			foreach (KeyValuePair<int, string> maskClass in ReadClasses(path, layer))
			{
				// Classes sit one indent deeper than their heading and share its layer.
				heading.AddItem(new MaskItem(maskClass.Value, layer, maskClass.Key, path, indent + 1));
			}
			heading.UpdateCanSort();
			return heading;
		}

		/// <summary>
		/// The classes of a mask raster: those of its classified-data .xml (values 1 to n), else the
		/// value=label lines of its .txt, else the distinct values in the raster itself.
		/// </summary>
		private SortedDictionary<int, string> ReadClasses(string path, MaskDataLayer layer)
		{
			SortedDictionary<int, string> classes = new SortedDictionary<int, string>();
			string xmlPath = Path.ChangeExtension(path, ".xml");
			string txtPath = Path.ChangeExtension(path, ".txt");

			if (File.Exists(xmlPath))
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, external entities and DTD references named in the file are not
				// fetched.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(xmlPath);
				foreach (XmlElement entry in xmlDoc.SelectNodes("classified-data/class"))
				{
					// Values are positional: the nth class element gets n. An empty name falls
					// back to the number itself.
					int value = classes.Count + 1;
					string name = entry.GetAttribute("name");
					classes.Add(value, name.Length > 0 ? name : value.ToString());
				}
			}
			else if (File.Exists(txtPath))
			{
				foreach (string line in File.ReadAllLines(txtPath))
				{
					int index = line.IndexOf("=");
					// index > 0 skips lines with no '=' and lines that start with it. A repeated
					// value keeps the last label read.
					if (index > 0)
					{
						classes[int.Parse(line.Substring(0, index))] = line.Substring(index + 1);
					}
				}
			}
			else
			{
				IntPtr data = layer.LoadMaskData();
				// A raster that cannot be loaded yields no classes, and so an empty heading.
				if (data == IntPtr.Zero)
				{
					return classes;
				}

				int width, height;
				DataLayerItem.GetLayerSize(data, out width, out height);
				float noData = DataLayerItem.LayerGetNoData(data);
				float[] row = new float[width];
				for (int y = 0; y < height; y++)
				{
					DataLayerItem.LayerGetFloatRow(data, y, row);
					foreach (float v in row)
					{
						// Every cell is read on each build. Values are truncated to int, so 2.7
						// and 2 both land in class 2, labelled "2".
						if (!float.IsNaN(v) && v != noData && !classes.ContainsKey((int) v))
						{
							classes.Add((int) v, ((int) v).ToString());
						}
					}
				}
			}

			return classes;
		}

		private void Tick(MaskFolder folder)
		{
			foreach (MaskListItem child in folder.Items)
			{
				MaskItem item = child as MaskItem;
				if (item != null)
				{
					item.Value = false;
					// Matching is by path and class index, not by object, so items from a fresh
					// build find the project's saved masks.
					foreach (MaskItem current in m_Project.CurrentMasks)
					{
						if (current.Path == item.Path && current.MaskIndex == item.MaskIndex)
						{
							item.Value = true;
						}
					}
				}
				else
				{
					Tick((MaskFolder) child);
				}
			}
		}

		private List<MaskItem> TickedItems()
		{
			List<MaskItem> ticked = new List<MaskItem>();
			AddTicked(m_Root, ticked);
			return ticked;
		}

		private void AddTicked(MaskFolder folder, List<MaskItem> ticked)
		{
			// Walks Items, not the display order, and ignores collapse state, so classes inside
			// collapsed folders still count.
			foreach (MaskListItem child in folder.Items)
			{
				if (child is MaskFolder)
				{
					AddTicked((MaskFolder) child, ticked);
				}
				else if (((MaskItem) child).Value)
				{
					ticked.Add((MaskItem) child);
				}
			}
		}

		/// <summary>
		/// Lists the rows of every expanded folder, in each folder's order.
		/// </summary>
		private void ShowRows()
		{
			ctlList.BeginUpdate();
			ctlList.Items.Clear();
			AddRows(m_Root);
			ctlList.EndUpdate();
		}

		private void AddRows(MaskFolder folder)
		{
			// Children of a collapsed folder are skipped, so ctlList indexes cover only the
			// visible rows.
			foreach (MaskListItem child in folder.OrderedItems)
			{
				ctlList.Items.Add(child);
				if (child is MaskFolder && !((MaskFolder) child).Collapsed)
				{
					AddRows((MaskFolder) child);
				}
			}
		}

		private void FireMaskChanged()
		{
			// Sends a freshly built list each time; with no handler, or during LoadProject,
			// nothing is sent.
			if (MaskChanged != null && !m_Loading)
			{
				MaskChanged(TickedItems(), ctlConjunction.Intersect);
			}
		}

		private void ctlList_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
			{
				return;
			}

			MaskListItem item = (MaskListItem) ctlList.Items[e.Index];
			MaskFolder folder = item as MaskFolder;
			// Each indent level shifts the row 16 pixels. The sign and icon, or the checkbox, fill
			// the space before x+31, where the caption starts.
			int x = e.Bounds.Left + 2 + item.Indent * 16;
			int y = e.Bounds.Top + 1;

			e.DrawBackground();
			using (Brush text = new SolidBrush(e.ForeColor))
			{
				if (folder != null)
				{
					Bitmap sign = folder.Collapsed ? VisualModel.folderPlusBitmap : VisualModel.folderMinusBitmap;
					e.Graphics.DrawImage(sign, new Rectangle(x, y + 4, 9, 9));
					e.Graphics.DrawIcon(folder is MaskHeading ? VisualModel.catDocIcon : VisualModel.folderIcon, new Rectangle(x + 12, y, 16, 16));

					// The sort toggle shows only where sorting would change the order.
					if (folder.CanSort)
					{
						using (Font sortFont = new Font(e.Font, folder.Sorted ? FontStyle.Bold : FontStyle.Regular))
						{
							// Drawn 30 pixels in from the right edge; ctlList_MouseDown treats the
							// last 32 pixels of the row as the toggle's hit area.
							e.Graphics.DrawString("A-Z", sortFont, text, e.Bounds.Right - 30, y + 2);
						}
					}
				}
				else
				{
					ControlPaint.DrawCheckBox(e.Graphics, x + 13, y + 2, 13, 13, ((MaskItem) item).Value ? ButtonState.Checked : ButtonState.Normal);
				}

				e.Graphics.DrawString(item.Caption, e.Font, text, x + 31, y + 2);
			}
		}

		private void ctlList_MouseDown(object sender, MouseEventArgs e)
		{
			int index = ctlList.IndexFromPoint(e.Location);
			// Only left clicks on a row count; other buttons, and clicks below the last row, do
			// nothing.
			if (index < 0 || e.Button != MouseButtons.Left)
			{
				return;
			}

			MaskListItem item = (MaskListItem) ctlList.Items[index];
			MaskFolder folder = item as MaskFolder;
			if (folder == null)
			{
				MaskItem maskItem = (MaskItem) item;
				// A class row toggles on a click anywhere in its width. Only the list is
				// repainted, and the new set is reported at once.
				maskItem.Value = !maskItem.Value;
				ctlList.Invalidate();
				FireMaskChanged();
				return;
			}

			// On a folder row, the right-hand 32 pixels toggle sorting when the folder can sort. A
			// click anywhere else expands or collapses the folder, and the list is rebuilt either
			// way.
			if (folder.CanSort && e.X >= ctlList.GetItemRectangle(index).Right - 32)
			{
				folder.Sorted = !folder.Sorted;
			}
			else
			{
				folder.Collapsed = !folder.Collapsed;
			}
			ShowRows();
		}

		private void ctlConjunction_Changed()
		{
			FireMaskChanged();
		}

		private void ctlMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Reports the new index unless LoadProject is the one setting it.
			if (MaskModeChanged != null && !m_Loading)
			{
				MaskModeChanged(ctlMode.SelectedIndex);
			}
		}

		private void ctlList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape && PopupCancelled != null)
			{
				PopupCancelled();
			}
		}

		private void MaskPopup_Leave(object sender, EventArgs e)
		{
			// Leaving the popup raises PopupCancelled just as Esc in the list does; the popup
			// itself does nothing more.
			if (PopupCancelled != null)
			{
				PopupCancelled();
			}
		}
	}
}
