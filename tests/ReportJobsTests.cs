using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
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
			LiveReport report = Report(alpha, "radCells", null);
			Assert.Equal(new[] { "West,3,3,2,2,2", "East,2,2,2,3,3" }, Rows(report));
			Color plain = Ui.Run(() => alpha.GetBitmap(60, 40).GetPixel(0, 0));
			Ui.Run(() =>
			{
				Control rows = Ui.Find(report, "liveReportContent1");
				rows.Refresh();
				Mouse(rows, "OnMouseDown", 30, rows.Font.Height * 3 / 2);
				Mouse(rows, "OnMouseUp", 30, rows.Font.Height * 3 / 2);
			});
			Assert.NotEqual(plain, Ui.Run(() => alpha.GetBitmap(60, 40).GetPixel(0, 0)));

			report = Report(Layer("Combo"), "radArea", alpha);
			Assert.Equal(new[] { "West,0,0,0,0,120000", "East,0,0,0,0,120000" }, Rows(report));
			Assert.Equal(plain, Ui.Run(() => alpha.GetBitmap(60, 40).GetPixel(0, 0)));
			Ui.Run(() => report.Close());
		}

		[Fact]
		public void TwoWayLayerFollowsItsClassMapAndTwoLayersReportTheirCrossCounts()
		{
			Open();
			DataLayerItem alpha = Layer("Alpha"), soil = Layer("Soil");
			DataLayerItem twoWay = Ui.Run(() =>
			{
				VisualPane pane = Ui.Window.Pane;
				Point at = pane.PointToScreen(new Point(300, 400));
				typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pane, new object[] {
					new DragEventArgs(new DataObject(new DragCombinerFactory(new TwoWayFactory())), 0, at.X, at.Y,
					DragDropEffects.Copy, DragDropEffects.Copy) });
				return pane.SingleSelectedLayer;
			});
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
				Mouse(palette, "OnMouseDown", 2 + 2 * swatch + swatch / 2, 5);
				object[] metrics = new object[5];
				map.GetType().GetMethod("CalculateMetrics", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(map, metrics);
				int ratio = (int)metrics[0];
				Mouse(map, "OnMouseDown", (int)metrics[1] + 4 * ratio + ratio / 2, (int)metrics[2] + ratio / 2);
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
				rows = ((ListView)Ui.Find(d, "lstReport")).Items.Cast<ListViewItem>()
					.Select(i => string.Join(",", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
				d.Close();
			});
			Choose(alpha, soil);
			Menu();
			Assert.Equal(new[] { "Class 1,5,0,5", "Class 2,5,0,5", "Class 3,2,2,4", "Class 4,0,5,5", "Class 5,0,5,5", "Total,12,12,24" }, rows);
		}

		/// <summary>
		/// Opens a project of 6 x 4 rasters of 100 m cells: Alpha the values 1 to 24 by rows (five even
		/// classes), Beta (25 - Alpha) * 2, Combo the composite Alpha + Beta (all class 5), Soil classes
		/// 1 (rows 0 and 1) and 2, and the regions Mask/zones.tif, 1 West (columns 0 to 2) and 2 East.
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
			string colors = "<colors>" + string.Concat(Enumerable.Repeat("<color red=\"9\" green=\"99\" blue=\"199\" />", 5)) + "</colors>";
			File.WriteAllText(mcas, "<?xml version=\"1.0\" encoding=\"utf-8\"?><project version=\"3.2.0\"><layers>" +
				"<layer layer-id=\"1\" type=\"continuous\" caption=\"Alpha\" path=\"Data\\Primary\\alpha.tif\" X=\"20\" Y=\"20\" Width=\"200\" Height=\"150\">" + colors + "</layer>" +
				"<layer layer-id=\"2\" type=\"continuous\" caption=\"Beta\" path=\"Data\\Primary\\beta.tif\" X=\"240\" Y=\"20\" Width=\"200\" Height=\"150\">" + colors + "</layer>" +
				"<layer layer-id=\"3\" type=\"classified\" caption=\"Soil\" path=\"Data\\Classified\\soil.tif\" X=\"460\" Y=\"20\" Width=\"200\" Height=\"150\">" +
				"<colors><color red=\"230\" green=\"200\" blue=\"120\" /><color red=\"120\" green=\"80\" blue=\"40\" /></colors></layer>" +
				"<layer layer-id=\"4\" type=\"multi-criteria\" method=\"Standard\" manual-function=\"Addition\" caption=\"Combo\" X=\"20\" Y=\"220\" Width=\"200\" Height=\"150\">" + colors +
				"<weighting><layer layer-id=\"1\" weight=\"1\" /><layer layer-id=\"2\" weight=\"1\" /></weighting></layer></layers></project>");
			VisualModel window = Ui.Window;
			MethodInfo open = typeof(VisualModel).GetMethod("OpenFile", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.True(Ui.Run(() => (bool)open.Invoke(window, new object[] { mcas })));
		}

		static DataLayerItem Layer(string caption)
		{
			return Ui.Run(() => Ui.Window.Project.Layers.Single(l => l.Caption == caption));
		}

		/// <summary>Selects these layers together, as shift-clicks do.</summary>
		static void Choose(params DataLayerItem[] layers)
		{
			Ui.Run(() =>
			{
				VisualPane pane = Ui.Window.Pane;
				ArrayList selection = (ArrayList)typeof(VisualPane).GetField("m_Selection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pane);
				selection.Clear();
				selection.AddRange(layers);
				pane.SelectionChanged();
			});
		}

		/// <summary>Clicks Reporting... in the pane's context menu.</summary>
		static void Menu()
		{
			Ui.Run(() => ((ContextMenu)typeof(VisualPane).GetField("ctlItemContextMenu", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(Ui.Window.Pane)).MenuItems.Cast<MenuItem>().First(m => m.Text == "Reporting...").PerformClick());
		}

		/// <summary>
		/// Reporting... on the layer, answering ReportingDlg with the zones, cell counts or areas (the radio
		/// button named) and the grid layer when the dialog asks for one; returns the live report window.
		/// </summary>
		static LiveReport Report(DataLayerItem layer, string measure, DataLayerItem grid)
		{
			Choose(layer);
			bool asked = false;
			Ui.Answer<ReportingDlg>(d =>
			{
				ComboBox grids = (ComboBox)Ui.Find(d, "cmbGrid");
				asked = grids.Enabled;
				grids.SelectedItem = grid ?? layer;
				((ComboBox)Ui.Find(d, "cmbRegion")).SelectedItem = "zones.tif";
				((RadioButton)Ui.Find(d, measure)).Checked = true;
				Ui.Click(d, "btnOK");
			});
			Menu();
			Assert.Equal(grid != null, asked);
			return Ui.Run(() => Application.OpenForms.OfType<LiveReport>().Single());
		}

		static string[] Rows(LiveReport report)
		{
			return Ui.Run(() => report.ListItems.Cast<ListViewItem>()
				.Select(i => string.Join(",", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());
		}

		static void Mouse(Control control, string handler, int x, int y)
		{
			typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}
	}
}
