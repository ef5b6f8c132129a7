using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRITAVIO.Dialogs;
using Xunit;

namespace PRITAVIO.Tests
{
	/// <summary>
	/// The live report (Reporting... on one layer) and the two-way layer with its report (Reporting... on
	/// two layers), through the pane's context menu, the editors and the dialogs.
	/// </summary>
	public class ReportJobsTests
	{
		[Fact]
		public void LiveReportCountsTheClassesOfAPrimaryAndOfACompositeByRegion()
		{
			Open();
			DataLayerItem alpha = Layer("Alpha");
			// The graph of a report by cells, scrolled to its end, then of one with two rows draws them from its left.
			LiveReport report = Report(alpha, "radCells", null, "cells.tif");
			Ui.Run(() =>
			{
				ScrollBar bar = (ScrollBar)Ui.Find(report, "hScrollBar1");
				bar.Value = bar.Maximum - bar.LargeChange;
				Ui.Call(bar, "OnScroll", new ScrollEventArgs(ScrollEventType.ThumbPosition, bar.Value));
			});
			report = Report(alpha, "radCells", null);
			Assert.Equal(new[] { "West,3,3,2,2,2", "East,2,2,2,3,3" }, Ui.Run(() => Rows(report.ListItems)));
			Ui.Run(() =>
			{
				Control chart = Ui.Find(report, "pictureBox1");
				using (Bitmap b = new Bitmap(chart.Width, chart.Height))
				using (Graphics g = Graphics.FromImage(b))
				{
					Ui.Call(chart, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, chart.Width, chart.Height)));
					Assert.Equal(Color.AliceBlue.ToArgb(), b.GetPixel(30, chart.Height - 32).ToArgb());
				}
			});
			Color plain = Ui.Run(() => alpha.GetBitmap(60, 40).GetPixel(0, 0));
			Ui.Run(() =>
			{
				Control rows = Ui.Find(report, "liveReportContent1");
				rows.Refresh();
				Ui.Mouse(rows, "OnMouseDown", 30, rows.Font.Height * 3 / 2);
				Ui.Mouse(rows, "OnMouseUp", 30, rows.Font.Height * 3 / 2);
			});
			Assert.NotEqual(plain, Ui.Run(() => alpha.GetBitmap(60, 40).GetPixel(0, 0)));
			// A grid whose report is taken away drops its header buttons and takes a press on its rows.
			Ui.Run(() =>
			{
				DataGridTest.LiveReportGrid grid = (DataGridTest.LiveReportGrid)Ui.Find(report, "ctlGrid");
				grid.Report = null;
				Assert.Empty(grid.Controls.OfType<Button>());
				Ui.Mouse(Ui.Find(grid, "liveReportContent1"), "OnMouseDown", 30, 5);
			});

			report = Report(Layer("Combo"), "radArea", alpha);
			Assert.Equal(new[] { "West,0,0,0,0,120000", "East,0,0,0,0,120000" }, Ui.Run(() => Rows(report.ListItems)));
			Assert.Equal(plain, Ui.Run(() => alpha.GetBitmap(60, 40).GetPixel(0, 0)));
			Ui.Run(() => report.Close());

			// Regions given as floats, one not whole, keep the names of the zones' name file.
			Data.Raster(Path.Combine(Ui.Run(() => Ui.Window.ProjectFolder), "Data", "Mask", "zones.tif"), 6, 4, (x, y) => x < 3 ? (x + y == 0 ? 1.25f : 1) : 2);
			report = Report(alpha, "radCells", null);
			Assert.Equal(new[] { "West,3,3,2,2,2", "East,2,2,2,3,3" }, Ui.Run(() => Rows(report.ListItems)));
			Ui.Run(() => report.Close());
		}

		[Fact]
		public void TwoWayLayerFollowsItsClassMapAndTwoLayersReportTheirCrossCounts()
		{
			Open();
			DataLayerItem alpha = Layer("Alpha"), soil = Layer("Soil");
			DataLayerItem twoWay = Ui.Drop(new DragCombinerFactory(new TwoWayFactory()), new Point(300, 400));
			TwoWayEditor editor = Ui.Run(() => (TwoWayEditor)Ui.Find(Ui.Window, "TwoWayEditor"));
			Ui.Run(() =>
			{
				ComboBox x = (ComboBox)Ui.Find(editor, "ctlXAxis"), y = (ComboBox)Ui.Find(editor, "ctlYAxis");
				x.SelectedIndex = x.Items.IndexOf("Alpha");
				y.SelectedIndex = y.Items.IndexOf("Soil");
			});
			Ui.Answer<EditMultiLayer>(d =>
			{
				Control palette = Ui.Find(d, "ctlPalette"), map = Ui.Find(d, "ctlMap");
				int swatch = Math.Max(4, Math.Min(palette.Height - 4, (palette.Width - 4) / 5));
				Ui.Mouse(palette, "OnMouseDown", 2 + 2 * swatch + swatch / 2, 5);
				object[] metrics = new object[5];
				map.GetType().GetMethod("CalculateMetrics", Ui.Any).Invoke(map, metrics);
				int ratio = (int)metrics[0];
				Ui.Mouse(map, "OnMouseDown", (int)metrics[1] + 4 * ratio + ratio / 2, (int)metrics[2] + ratio / 2);
				Ui.Click(d, "ctlOK");
			});
			Ui.Run(() => Ui.Click(editor, "btnEdit"));
			Assert.Equal(new[] { "111111", "111111", "111111", "133333" }, Ui.Run(() =>
			{
				Evaluate.ClassifiedDataProvider data = twoWay.ClassifiedData(alpha.GeoBounds(), 6, 4, null);
				return Enumerable.Range(0, 4).Select(r => { byte[] row = new byte[6]; data.GetRow(r, row); return string.Concat(row); }).ToArray();
			}));

			string[] rows = null;
			Ui.Answer<TwoWayReport>(d =>
			{
				rows = Rows(((ListView)Ui.Find(d, "lstReport")).Items);
				d.Close();
			});
			Ui.Select(alpha, soil);
			Ui.LayerMenu("Reporting...");
			Assert.Equal(new[] { "Class 1,5,0,5", "Class 2,5,0,5", "Class 3,2,2,4", "Class 4,0,5,5", "Class 5,0,5,5", "Total,12,12,24" }, rows);
		}

		/// <summary>
		/// Opens a project of 6 x 4 rasters of 100 m cells: Alpha the values 1 to 24 by rows (five even
		/// classes), Beta (25 - Alpha) * 2, Combo the composite Alpha + Beta (all class 5), Soil classes
		/// 1 (rows 0 and 1) and 2, the regions Mask/zones.tif, 1 West (columns 0 to 2) and 2 East, and
		/// Mask/cells.tif, a region of each cell.
		/// </summary>
		static void Open()
		{
			string mcas = Data.ProjectFolder();
			string data = Path.Combine(Path.GetDirectoryName(mcas), "Data");
			Data.Raster(Path.Combine(data, "Primary", "alpha.tif"), 6, 4, (x, y) => y * 6 + x + 1);
			Data.Raster(Path.Combine(data, "Primary", "beta.tif"), 6, 4, (x, y) => (24 - y * 6 - x) * 2);
			Data.Classes(Path.Combine(data, "Classified", "soil.tif"), 6, 4, (x, y) => y < 2 ? 1 : 2);
			Data.Classes(Path.Combine(data, "Mask", "zones.tif"), 6, 4, (x, y) => x < 3 ? 1 : 2);
			File.WriteAllText(Path.Combine(data, "Mask", "zones.txt"), "1=West\n2=East\n");
			Data.Classes(Path.Combine(data, "Mask", "cells.tif"), 6, 4, (x, y) => y * 6 + x + 1);
			string colors = "<colors>" + string.Concat(Enumerable.Repeat("<color red=\"9\" green=\"99\" blue=\"199\" />", 5)) + "</colors>";
			Ui.Open(Data.Project(mcas, "<layers>" +
				"<layer layer-id=\"1\" type=\"continuous\" caption=\"Alpha\" path=\"Data\\Primary\\alpha.tif\" X=\"20\" Y=\"20\" Width=\"200\" Height=\"150\">" + colors + "</layer>" +
				"<layer layer-id=\"2\" type=\"continuous\" caption=\"Beta\" path=\"Data\\Primary\\beta.tif\" X=\"240\" Y=\"20\" Width=\"200\" Height=\"150\">" + colors + "</layer>" +
				"<layer layer-id=\"3\" type=\"classified\" caption=\"Soil\" path=\"Data\\Classified\\soil.tif\" X=\"460\" Y=\"20\" Width=\"200\" Height=\"150\">" +
				"<colors><color red=\"230\" green=\"200\" blue=\"120\" /><color red=\"120\" green=\"80\" blue=\"40\" /></colors></layer>" +
				"<layer layer-id=\"4\" type=\"multi-criteria\" method=\"Standard\" manual-function=\"Addition\" caption=\"Combo\" X=\"20\" Y=\"220\" Width=\"200\" Height=\"150\">" + colors +
				"<weighting><layer layer-id=\"1\" weight=\"1\" /><layer layer-id=\"2\" weight=\"1\" /></weighting></layer></layers>"));
		}

		static DataLayerItem Layer(string caption)
		{
			return Ui.Run(() => Ui.Window.Project.Layers.Single(l => l.Caption == caption));
		}

		/// <summary>
		/// Reporting... on the layer, answering ReportingDlg with the regions, cell counts or areas (the radio
		/// button named) and the grid layer when the dialog asks for one; returns the live report window.
		/// </summary>
		static LiveReport Report(DataLayerItem layer, string measure, DataLayerItem grid, string regions = "zones.tif")
		{
			Ui.Select(layer);
			bool asked = false;
			Ui.Answer<ReportingDlg>(d =>
			{
				ComboBox grids = (ComboBox)Ui.Find(d, "cmbGrid");
				asked = grids.Enabled;
				grids.SelectedItem = grid ?? layer;
				((ComboBox)Ui.Find(d, "cmbRegion")).SelectedItem = regions;
				((RadioButton)Ui.Find(d, measure)).Checked = true;
				Ui.Click(d, "btnOK");
			});
			Ui.LayerMenu("Reporting...");
			Assert.Equal(grid != null, asked);
			return Ui.Run(() => Application.OpenForms.OfType<LiveReport>().Single());
		}

		/// <summary>The rows of a report, the texts of a row joined by commas.</summary>
		static string[] Rows(IEnumerable items)
		{
			return items.Cast<ListViewItem>().Select(i => string.Join(",", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}
	}
}
