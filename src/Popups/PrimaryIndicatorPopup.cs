using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using PRITAVIO.Controls;
using PRITAVIO.Model;

namespace PRITAVIO.Popups
{
	/// <summary>
	/// Lists the data sets under a folder as DataSetScanner finds them, as an indented tree whose
	/// folders collapse and expand on a click, and drags the selected data sets onto the pane.
	/// MultiSelListBox ignores mouse down, so rows are selected on mouse up here and a press on a
	/// selected row drags the whole selection.
	/// </summary>
	public abstract class DataSetPopup : System.Windows.Forms.UserControl
	{
		private MultiSelListBox ctlList;
		private System.ComponentModel.Container components = null;

		// Folders the user collapsed, by path, so a rescan keeps them collapsed.
		private HashSet<string> m_Collapsed = new HashSet<string>();
		private HashSet<string> m_Categorical = new HashSet<string>();
		private bool m_Pressed = false;
		private bool m_Dragged = false;
		private Point m_PressPoint;
		private int m_PressIndex = -1;
		private int m_Anchor = -1;

		public PopupCancelEvent PopupCancelled;

		protected DataSetPopup()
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
			this.ctlList = new PRITAVIO.Controls.MultiSelListBox();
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
			this.ctlList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.ctlList.Size = new System.Drawing.Size(298, 358);
			this.ctlList.TabIndex = 0;
			this.ctlList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.ctlList_DrawItem);
			this.ctlList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ctlList_KeyDown);
			this.ctlList.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ctlList_MouseMove);
			this.ctlList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ctlList_MouseUp);
			// 
			// DataSetPopup
			// 
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.ctlList);
			this.Name = "DataSetPopup";
			this.Size = new System.Drawing.Size(300, 360);
			this.Leave += new System.EventHandler(this.DataSetPopup_Leave);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// What a drag carries for the given data set paths (one or more).
		/// </summary>
		protected abstract object MakeDragData(List<string> names);

		/// <summary>
		/// Rescans the folder; a folder that does not exist lists nothing.
		/// </summary>
		protected void LoadFolder(string folder, bool resetExpansion)
		{
			if (resetExpansion)
			{
				m_Collapsed.Clear();
			}

			ArrayList rows = Directory.Exists(folder) ? new DataSetScanner().ScanFolder(folder) : new ArrayList();

			m_Categorical.Clear();
			ctlList.BeginUpdate();
			ctlList.Items.Clear();
			foreach (DataSetItem item in rows)
			{
				// Same test as a drop uses to make a categorical layer.
				if (!item.IsFolder && !item.IsTemporal && DataLayerItem.HasCategoricalLabelsTxt(item.Name))
				{
					m_Categorical.Add(item.Name);
				}
				ctlList.Items.Add(item);
			}

			// Bottom up, so a folder inside a collapsed folder keeps its own hidden rows.
			for (int i = ctlList.Items.Count - 1; i >= 0; i--)
			{
				DataSetItem item = (DataSetItem) ctlList.Items[i];
				if (item.IsFolder && m_Collapsed.Contains(item.Name))
				{
					Collapse(i);
				}
			}
			ctlList.EndUpdate();
			m_Anchor = -1;
		}

		public void MakeActive()
		{
			ctlList.Focus();
		}

		private void Collapse(int index)
		{
			DataSetItem folder = (DataSetItem) ctlList.Items[index];
			ArrayList hidden = new ArrayList();

			while (index + 1 < ctlList.Items.Count && ((DataSetItem) ctlList.Items[index + 1]).Indent > folder.Indent)
			{
				hidden.Add(ctlList.Items[index + 1]);
				ctlList.Items.RemoveAt(index + 1);
			}

			folder.CollapseItems = hidden;
			folder.IsExpanded = false;
		}

		private void ToggleFolder(int index)
		{
			DataSetItem folder = (DataSetItem) ctlList.Items[index];

			ctlList.BeginUpdate();
			ctlList.ClearSelected();
			if (folder.IsExpanded)
			{
				Collapse(index);
				m_Collapsed.Add(folder.Name);
			}
			else
			{
				for (int i = 0; i < folder.CollapseItems.Count; i++)
				{
					ctlList.Items.Insert(index + 1 + i, folder.CollapseItems[i]);
				}
				folder.CollapseItems = null;
				folder.IsExpanded = true;
				m_Collapsed.Remove(folder.Name);
			}
			ctlList.EndUpdate();
			m_Anchor = -1;
		}

		private void ctlList_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
			{
				return;
			}

			DataSetItem item = (DataSetItem) ctlList.Items[e.Index];
			int x = e.Bounds.Left + 2 + item.Indent * 16;
			int y = e.Bounds.Top + 1;
			Icon icon;

			e.DrawBackground();
			if (item.IsFolder)
			{
				Bitmap sign = item.IsExpanded ? VisualModel.folderMinusBitmap : VisualModel.folderPlusBitmap;
				e.Graphics.DrawImage(sign, new Rectangle(x, y + 4, 9, 9));
				icon = VisualModel.folderIcon;
			}
			else if (item.IsTemporal)
			{
				icon = VisualModel.stackIcon;
			}
			else if (m_Categorical.Contains(item.Name))
			{
				icon = VisualModel.catDocIcon;
			}
			else
			{
				icon = VisualModel.docIcon;
			}

			e.Graphics.DrawIcon(icon, new Rectangle(x + 12, y, 16, 16));
			using (Brush text = new SolidBrush(e.ForeColor))
			{
				e.Graphics.DrawString(Path.GetFileName(item.Name), e.Font, text, x + 31, y + 2);
			}
		}

		private void ctlList_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				m_Pressed = false;
				m_Dragged = false;
				return;
			}

			// No mouse down reaches us, so the first move with the button held marks the press.
			if (!m_Pressed)
			{
				m_Pressed = true;
				m_PressPoint = e.Location;
				m_PressIndex = ctlList.IndexFromPoint(e.Location);
				return;
			}

			Size drag = SystemInformation.DragSize;
			if (m_PressIndex < 0 || (Math.Abs(e.X - m_PressPoint.X) < drag.Width && Math.Abs(e.Y - m_PressPoint.Y) < drag.Height))
			{
				return;
			}

			int index = m_PressIndex;
			m_PressIndex = -1;

			if (!ctlList.GetSelected(index))
			{
				ctlList.ClearSelected();
				ctlList.SetSelected(index, true);
				m_Anchor = index;
			}

			List<string> names = new List<string>();
			foreach (DataSetItem item in ctlList.SelectedItems)
			{
				if (!item.IsFolder)
				{
					names.Add(item.Name);
				}
			}

			if (names.Count > 0)
			{
				m_Dragged = true;
				DoDragDrop(MakeDragData(names), DragDropEffects.Copy);
			}
		}

		private void ctlList_MouseUp(object sender, MouseEventArgs e)
		{
			bool dragged = m_Dragged;
			int index = ctlList.IndexFromPoint(e.Location);

			m_Pressed = false;
			m_Dragged = false;

			if (dragged || e.Button != MouseButtons.Left || index < 0)
			{
				return;
			}

			if (((DataSetItem) ctlList.Items[index]).IsFolder)
			{
				ToggleFolder(index);
				return;
			}

			if ((ModifierKeys & Keys.Control) != 0)
			{
				ctlList.SetSelected(index, !ctlList.GetSelected(index));
			}
			else if ((ModifierKeys & Keys.Shift) != 0 && m_Anchor >= 0)
			{
				ctlList.ClearSelected();
				for (int i = Math.Min(m_Anchor, index); i <= Math.Max(m_Anchor, index); i++)
				{
					ctlList.SetSelected(i, true);
				}
				return;
			}
			else
			{
				ctlList.ClearSelected();
				ctlList.SetSelected(index, true);
			}

			m_Anchor = index;
		}

		private void ctlList_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape && PopupCancelled != null)
			{
				PopupCancelled();
			}
		}

		private void DataSetPopup_Leave(object sender, EventArgs e)
		{
			if (PopupCancelled != null)
			{
				PopupCancelled();
			}
		}
	}

	/// <summary>
	/// The Primary Input Data popup: the data sets under the project's primary folder.
	/// </summary>
	public class PrimaryIndicatorPopup : DataSetPopup
	{
		/// <summary>
		/// Rescans the primary folder. Unless resetExpansion is set, folders collapsed before stay
		/// collapsed.
		/// </summary>
		public void Reload(Project project, bool resetExpansion)
		{
			LoadFolder(project.PrimaryFolder, resetExpansion);
		}

		protected override object MakeDragData(List<string> names)
		{
			if (names.Count == 1)
			{
				return new PrimaryItem(names[0]);
			}

			PrimaryItemGroup group = new PrimaryItemGroup();
			foreach (string name in names)
			{
				group.Items.Add(new PrimaryItem(name));
			}
			return group;
		}
	}
}
