/*
 * Builds a cross-tabulation of two layers entirely in the constructor, under a wait cursor, before
 * the form is shown. Both layers are sampled as classified rows on one grid over layer A's bounds.
 * Each pair of class bytes is counted cell by cell, and the counts fill a details ListView with a
 * total column and a total row. The grid takes the larger sample count of the two layers on each
 * axis, so neither layer is read coarser than it can give. ClassLabel supplies the row and column
 * headings from each layer's BinNames.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Evaluate;

namespace PRITAVIO.Dialogs
{
	/// <summary>
	/// Cross-tabulates two layers over the first one's extent: a row per class of layer A, a
	/// column per class of layer B, each cell counting the grid cells in both, with totals. Cells
	/// where either layer has no class are not counted.
	/// </summary>
	public class TwoWayReport : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListView lstReport;
		private System.Windows.Forms.Button btnClose;

		public TwoWayReport(DataLayerItem layerA, DataLayerItem layerB)
		{
			InitializeComponent();

			Text = layerA.Caption + " by " + layerB.Caption;
			Cursor.Current = Cursors.WaitCursor;

			double[] bounds = layerA.GeoBounds();
			int[] sizeA = layerA.MaxSamplesForBounds(bounds);
			int[] sizeB = layerB.MaxSamplesForBounds(bounds);
			// Example: if A gives 400 by 300 samples over these bounds and B gives 600 by 200, the
			// grid is 600 by 300.
			int width = Math.Max(sizeA[0], sizeB[0]);
			int height = Math.Max(sizeA[1], sizeB[1]);
			// When a size comes back as zero, that axis falls back to 3000 samples.
			if (width == 0) width = 3000;
			if (height == 0) height = 3000;
			ClassifiedDataProvider srcA = layerA.ClassifiedData(bounds, width, height, null);
			ClassifiedDataProvider srcB = layerB.ClassifiedData(bounds, width, height, null);
			int countA = srcA.ClassCount();
			int countB = srcB.ClassCount();

			// Valid classes run from 1 to the count, so the array is sized count+1 and indexed
			// directly by the class byte; index 0 on either axis is never filled.
			long[,] counts = new long[countA + 1, countB + 1];
			byte[] rowA = new byte[width];
			byte[] rowB = new byte[width];
			for (int y = 0; y < height; y++)
			{
				srcA.GetRow(y, rowA);
				srcB.GetRow(y, rowB);
				for (int x = 0; x < width; x++)
				{
					// A byte of 0, or any byte above the layer's class count such as 254 or 255,
					// is left out of every cell and every total.
					if (rowA[x] >= 1 && rowA[x] <= countA && rowB[x] >= 1 && rowB[x] <= countB)
						counts[rowA[x], rowB[x]]++;
				}
			}

			lstReport.Columns.Add(layerA.Caption + " \\ " + layerB.Caption, 160, HorizontalAlignment.Left);
			for (int b = 1; b <= countB; b++)
				lstReport.Columns.Add(ClassLabel(layerB, b), 80, HorizontalAlignment.Right);
			lstReport.Columns.Add("Total", 80, HorizontalAlignment.Right);
			// Column totals are summed while the rows are built, so the final row needs no second
			// pass over counts.
			long[] columnTotals = new long[countB + 1];
			for (int a = 1; a <= countA; a++)
			{
				ListViewItem row = new ListViewItem(ClassLabel(layerA, a));
				long rowTotal = 0;
				for (int b = 1; b <= countB; b++)
				{
					row.SubItems.Add(counts[a, b].ToString());
					rowTotal += counts[a, b];
					columnTotals[b] += counts[a, b];
				}
				row.SubItems.Add(rowTotal.ToString());
				lstReport.Items.Add(row);
			}
			ListViewItem totals = new ListViewItem("Total");
			long total = 0;
			for (int b = 1; b <= countB; b++)
			{
				totals.SubItems.Add(columnTotals[b].ToString());
				total += columnTotals[b];
			}
			totals.SubItems.Add(total.ToString());
			lstReport.Items.Add(totals);
			Cursor.Current = Cursors.Default;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lstReport = new System.Windows.Forms.ListView();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lstReport
			// 
			this.lstReport.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lstReport.FullRowSelect = true;
			this.lstReport.GridLines = true;
			this.lstReport.Location = new System.Drawing.Point(8, 8);
			this.lstReport.Name = "lstReport";
			this.lstReport.Size = new System.Drawing.Size(576, 320);
			this.lstReport.TabIndex = 0;
			this.lstReport.View = System.Windows.Forms.View.Details;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(509, 336);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 1;
			this.btnClose.Text = "Close";
			// 
			// TwoWayReport
			// 
			this.AcceptButton = this.btnClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(592, 368);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.lstReport);
			this.MinimizeBox = false;
			this.Name = "TwoWayReport";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Two-way Report";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Falls back to "Class n" when the layer has no BinNames, has no entry for n, or has a
		/// null or empty name.
		/// </summary>
		private static string ClassLabel(DataLayerItem layer, int c)
		{
			string s;
			if (layer.BinNames == null || !layer.BinNames.TryGetValue(c, out s) || s == null || s == "")
				s = "Class " + c;
			return s;
		}
	}
}
