using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Report of a layer's classes by region, as a grid and a bar graph. Reload runs the layer's
	/// RegionReport into a temporary file and reads it back as CSV: a header line of column
	/// names ("Region", then "Mask" when a mask is set, then one per class, or In and Out for a
	/// multi-way mask), then one line per region: its name
	/// (quoted when it holds a comma or quote; its number when unnamed) and one value per
	/// column. Class column k holds class k. Selecting cells highlights those regions and
	/// classes on the maps until the window closes.
	/// </summary>
	public class LiveReport : System.Windows.Forms.Form
	{
		private DataGridTest.LiveReportGrid ctlGrid;
		private System.Windows.Forms.Splitter splitter1;
		private PRITAVIO.Controls.LiveReportGraph ctlGraph;
		private System.ComponentModel.Container components = null;

		private ArrayList m_Items = new ArrayList();
		private ArrayList m_Columns = new ArrayList();
		private DataLayerItem m_Layer;
		private IntPtr m_RegionData = IntPtr.Zero;
		private bool m_Gray;
		private int m_ClassColumn = 1;
		private int m_SortColumn = -1;
		private bool m_SortDown;

		public LiveReport(Project project)
		{
			InitializeComponent();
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
		private void InitializeComponent()
		{
			this.ctlGrid = new DataGridTest.LiveReportGrid();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.ctlGraph = new PRITAVIO.Controls.LiveReportGraph();
			this.SuspendLayout();
			// 
			// ctlGrid
			// 
			this.ctlGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlGrid.Location = new System.Drawing.Point(0, 0);
			this.ctlGrid.Name = "ctlGrid";
			this.ctlGrid.Report = null;
			this.ctlGrid.Size = new System.Drawing.Size(512, 213);
			this.ctlGrid.TabIndex = 0;
			// 
			// splitter1
			// 
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point(0, 213);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(512, 3);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// ctlGraph
			// 
			this.ctlGraph.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ctlGraph.Location = new System.Drawing.Point(0, 216);
			this.ctlGraph.Name = "ctlGraph";
			this.ctlGraph.Report = null;
			this.ctlGraph.Size = new System.Drawing.Size(512, 184);
			this.ctlGraph.TabIndex = 2;
			// 
			// LiveReport
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(512, 400);
			this.Controls.Add(this.ctlGrid);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.ctlGraph);
			this.Name = "LiveReport";
			this.ShowInTaskbar = false;
			this.Text = "Live Report";
			this.Closed += new System.EventHandler(this.LiveReport_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Rows of the grid, one ListViewItem per region; the Tag holds the region value.
		/// </summary>
		public ArrayList ListItems
		{
			get { return m_Items; }
		}

		/// <summary>
		/// Column names, as strings.
		/// </summary>
		public ArrayList Columns
		{
			get { return m_Columns; }
		}

		/// <summary>
		/// The first class column, after Region and Mask.
		/// </summary>
		public int DefaultGraphColumn
		{
			get { return m_ClassColumn; }
		}

		/// <summary>
		/// The last column a selection may reach.
		/// </summary>
		public int ClassCount
		{
			get { return m_Columns.Count - 1; }
		}

		/// <summary>
		/// regionPath is a raster of region numbers; names come from ReportingCategoryNames.
		/// bCellCount reports cell counts, otherwise areas (fractions for a multi-way mask).
		/// The layer's classes are counted on the cells of resolutionLayer.
		/// </summary>
		public void Reload(DataLayerItem layer, string regionPath, bool bCellCount, DataLayerItem resolutionLayer)
		{
			ClearLiveReport();
			VisualModel.MainWnd.LiveReportRefresh();
			m_Layer = layer;
			m_Gray = layer.Type == DataLayerType.MultiWayLayer && layer.MultiWayFunction != 0;
			m_RegionData = DataLayerItem.OpenDataLayer(regionPath);
			Dictionary<int, string> names = DataLayerItem.ReportingCategoryNames(m_RegionData, regionPath);

			m_Items.Clear();
			m_Columns.Clear();
			m_SortColumn = -1;
			string reportPath = Path.GetTempFileName();
			bool ok = layer.RegionReport(reportPath, m_RegionData, new Hashtable(names), bCellCount, resolutionLayer);
			string[] lines = ok ? File.ReadAllLines(reportPath) : new string[0];
			File.Delete(reportPath);
			if (lines.Length == 0)
			{
				MessageBox.Show(this, "Unable to generate the report.", Application.ProductName,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			m_Columns.AddRange(lines[0].Split(','));
			for (int i = 1; i < lines.Length; i++)
			{
				if (lines[i].Length == 0)
					continue;
				ListViewItem lvi = new ListViewItem(SplitRow(lines[i]));
				foreach (KeyValuePair<int, string> name in names)
				{
					if (name.Value == lvi.Text)
						lvi.Tag = name.Key;
				}
				int region;
				if (lvi.Tag == null && int.TryParse(lvi.Text, out region))
					lvi.Tag = region;
				m_Items.Add(lvi);
			}

			m_ClassColumn = (m_Columns.Count > 2 && (string)m_Columns[1] == "Mask") ? 2 : 1;
			this.Text = "Live Report - " + layer.Caption + " by " + Path.GetFileNameWithoutExtension(regionPath);
			ctlGrid.Report = this;
			ctlGrid.RefreshContent();
			ctlGraph.Report = this;
		}

		/// <summary>
		/// Rows row1 to row2 and columns col1 to col2, inclusive; row1 -1 is no selection and
		/// col1 0 is whole rows, which highlights every class of those regions.
		/// </summary>
		public void lstReport_SelectionChanged(int row1, int row2, int col1, int col2)
		{
			ArrayList regions = new ArrayList();
			for (int i = row1; i >= 0 && i <= row2; i++)
			{
				object region = (m_Items[i] as ListViewItem).Tag;
				if (region != null)
					regions.Add(region);
			}

			if (regions.Count == 0)
				DataLayerItem.LayerLiveReport(IntPtr.Zero, null, null, false, 0, 0);
			else if (col1 == 0)
				DataLayerItem.LayerLiveReport(m_RegionData, regions, m_Layer, m_Gray, 0, 255);
			else
				DataLayerItem.LayerLiveReport(m_RegionData, regions, m_Layer, m_Gray, ColumnClass(col1), ColumnClass(col2));

			VisualModel.MainWnd.LiveReportRefresh();
		}

		private int ColumnClass(int col)
		{
			return col - m_ClassColumn + 1;
		}

		/// <summary>
		/// Splits a CSV line; a quoted field may hold commas, and "" inside it is one quote.
		/// </summary>
		private static string[] SplitRow(string line)
		{
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < line.Length; i++)
			{
				char c = line[i];
				if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
					field.Append(line[++i]);
				else if (c == '"')
					quoted = !quoted;
				else if (c == ',' && !quoted)
				{
					fields.Add(field.ToString());
					field.Length = 0;
				}
				else
					field.Append(c);
			}
			fields.Add(field.ToString());
			return fields.ToArray();
		}

		/// <summary>
		/// Sorts the rows by a column, names as text and the rest as numbers; a second click on
		/// the same column reverses the order.
		/// </summary>
		public void lstReport_ColumnClick(int col)
		{
			m_SortDown = (col == m_SortColumn) && !m_SortDown;
			m_SortColumn = col;
			m_Items.Sort(Comparer<object>.Create(delegate(object a, object b)
			{
				string sa = (a as ListViewItem).SubItems[col].Text;
				string sb = (b as ListViewItem).SubItems[col].Text;
				int order = (col == 0) ? String.Compare(sa, sb) : Double.Parse(sa).CompareTo(Double.Parse(sb));
				return m_SortDown ? -order : order;
			}));

			// The grid drops its selection, so the highlight goes too.
			ctlGrid.RefreshContent();
			ctlGraph.Redraw();
			lstReport_SelectionChanged(-1, -1, 0, 0);
		}

		private void ClearLiveReport()
		{
			DataLayerItem.LayerLiveReport(IntPtr.Zero, null, null, false, 0, 0);
			if (m_RegionData != IntPtr.Zero)
			{
				DataLayerItem.LayerDispose(m_RegionData);
				m_RegionData = IntPtr.Zero;
			}
		}

		private void LiveReport_Closed(object sender, System.EventArgs e)
		{
			ClearLiveReport();
			VisualModel.MainWnd.LiveReportRefresh();
			VisualModel.MainWnd.LiveReportClosed();
		}
	}
}
