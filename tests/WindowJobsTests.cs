/*
 * Drives the main window as a user would, through the shared window from Ui.Window. It uses menus,
 * toolbar presses, drops onto the pane, answered dialogs and direct calls to protected handlers
 * such as OnMouseDown and OnPaint. Each test opens a project written by Data and acts on the
 * window inside Ui.Run, on the thread that owns it. It then checks the layers, private fields read
 * by Ui.Get, files on disk or pixels painted into a bitmap. Dialogs are answered before the action
 * that shows them, and many tests end on m_Dirty, the flag for unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using PRITAVIO.Dialogs;
using PRITAVIO.Model;
using PRITAVIO.Popups;
using PRITAVIO.Properties;
using Xunit;

namespace PRITAVIO.Tests
{
	/// <summary>
	/// The main window's jobs: new, open and save projects, the data popups and drops, masks,
	/// overlays, the view, the viewer, several layers at once, layer housekeeping, printing and the Help menu.
	/// </summary>
	public class WindowJobsTests
	{
		/// <summary>
		/// Set again in the constructor, which xUnit runs before each test, so the static helpers
		/// always reach the current window.
		/// </summary>
		static VisualModel W;

		public WindowJobsTests()
		{
			W = Ui.Window;
		}

		static string Layer(int id, string caption, string path, int x, int y)
		{
			// One continuous layer element as a project file stores it, with a 200 × 200 box at
			// (x, y); callers pass paths relative to the project folder.
			return string.Format("<layer layer-id=\"{0}\" type=\"continuous\" caption=\"{1}\" path=\"{2}\" X=\"{3}\" Y=\"{4}\" Width=\"200\" Height=\"200\" />", id, caption, path, x, y);
		}

		static DataLayerItem LayerNamed(string caption)
		{
			// Throws unless exactly one layer has the caption.
			return W.Project.Layers.Single(l => l.Caption == caption);
		}

		/// <summary>A press on a toolbar button, at the offset the toolbar keeps for it.</summary>
		static void Toolbar(string offset)
		{
			// The press lands 20 pixels right of the offset the toolbar keeps for the button and
			// 20 pixels down.
			Ui.Mouse(Ui.Get(W, "ctlMapToolbar"), "OnMouseDown", (int)Ui.Get(W, offset) + 20, 20);
		}

		static ListBox List(object popup)
		{
			return (ListBox)Ui.Get(popup, "ctlList");
		}

		/// <summary>A press on a row of a popup's list, x pixels from the row's left edge.</summary>
		static void PressRow(ListBox list, int index, int x)
		{
			Rectangle r = list.GetItemRectangle(index);
			// Presses at the row's mid-height, so index must name a row of the list.
			Ui.Mouse(list, "OnMouseDown", r.X + x, r.Y + r.Height / 2);
		}

		/// <summary>The control as its Paint handlers draw it, on white.</summary>
		static Bitmap Picture(Control c)
		{
			Bitmap b = new Bitmap(c.Width, c.Height);
			using (Graphics g = Graphics.FromImage(b))
			{
				g.Clear(Color.White);
				// OnPaint is called straight onto an off-screen bitmap, so the picture does not
				// depend on the control being shown or covered.
				Ui.Call(c, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, c.Width, c.Height)));
			}
			return b;
		}

		/// <summary>Where the pane draws a layer's box.</summary>
		static Rectangle Box(DataLayerItem l)
		{
			float z = W.Pane.ZoomFactor;
			// Layer units are scaled by the zoom and shifted by the pane's scroll position. At
			// zoom 2 with leftPos 30, a layer at X 20 starts at pixel 10.
			return new Rectangle((int)(l.X * z) - (int)Ui.Get(W.Pane, "leftPos"), (int)(l.Y * z) - (int)Ui.Get(W.Pane, "topPos"),
				(int)(l.Width * z), (int)(l.Height * z));
		}

		static int Count(Bitmap b, Rectangle r, Color c)
		{
			int n = 0;
			// The rectangle is clipped to the bitmap, and colours match only when their ARGB
			// values are equal.
			for (int y = Math.Max(r.Top, 0); y < Math.Min(r.Bottom, b.Height); y++)
				for (int x = Math.Max(r.Left, 0); x < Math.Min(r.Right, b.Width); x++)
					if (b.GetPixel(x, y).ToArgb() == c.ToArgb())
						n++;
			return n;
		}

		static bool Dirty
		{
			get { return Ui.Run(() => (bool)Ui.Get(W, "m_Dirty")); }
		}

		/// <summary>The class a layer shows at cell (x, y) of the grid that Data.Raster writes.</summary>
		static int ClassAt(DataLayerItem layer, int x, int y)
		{
			double[] b = (double[])Ui.Call(layer, "GetRenderBounds");
			// Data.Raster lays out cells 100 units wide from the transform's origin, counting y
			// downward. Cell (x, y)'s centre is therefore (x + 0.5) × 100 across and (y + 0.5) ×
			// 100 down from it. That point goes to GetPointClass as fractions of the render bounds
			// measured from b[0] and b[1]. For example, cell 3 of an 8-cell row whose bounds span
			// its own 800 units sits at 350 / 800 = 0.4375 across.
			double gx = Data.Transform()[0] + (x + 0.5) * 100, gy = Data.Transform()[3] - (y + 0.5) * 100;
			return layer.GetPointClass((gx - b[0]) / (b[2] - b[0]), (gy - b[1]) / (b[3] - b[1]));
		}

		static string Describe(object row)
		{
			string name = Path.GetFileName((string)Ui.Get(row, "Name"));
			// Indent spaces, the file name, then / for a folder or ~ for a temporal series, as in
			// "series~".
			return new string(' ', (int)Ui.Get(row, "Indent")) + name + ((bool)Ui.Get(row, "IsFolder") ? "/" : (bool)Ui.Get(row, "IsTemporal") ? "~" : "");
		}

		static string Sample(Func<string, string> edit)
		{
			// A fresh copy of the sample project whose .mcas text edit rewrites before anything
			// opens it.
			string mcas = Data.SampleProject();
			File.WriteAllText(mcas, edit(File.ReadAllText(mcas)));
			return mcas;
		}

		[Fact]
		public void NewProjectMakesItsFolderWithTheDataFoldersAndSavesAtOnce()
		{
			Ui.Open(Data.SampleProject());
			string parent = Ui.TempFolder();
			Ui.Answer<NewProjectDlg>(d =>
			{
				Ui.Find(d, "txtName").Text = "Lake";
				Ui.Find(d, "txtFolder").Text = parent;
				Ui.Click(d, "btnCreate");
			});
			Ui.Run(() => Ui.Menu(W, "File", "New..."));

			// A new project is saved at once: its .mcas exists with an empty overlays element, the
			// four data folders exist, no layer is loaded and the title starts with the name.
			string folder = Path.Combine(parent, "Lake");
			Assert.True(File.Exists(Path.Combine(folder, "Lake.mcas")));
			foreach (string sub in new[] { "Primary", "Classified", "Mask", "Overlay" })
				Assert.True(Directory.Exists(Path.Combine(folder, "Data", sub)), sub);
			Assert.Equal(0, Ui.Run(() => W.Project.Layers.Count));
			Assert.Equal(Path.Combine(folder, "Data"), Ui.Run(() => W.DataFolder));
			Assert.StartsWith("Lake - ", Ui.Run(() => W.Text));
			Assert.Empty(Ui.Run(() => ((OverlayPopup)Ui.Get(W, "m_Overlay")).OverlaySet));
			Assert.Contains("<overlays />", File.ReadAllText(Path.Combine(folder, "Lake.mcas")));
		}

		[Fact]
		public void OpeningAProjectBringsBackLayersMasksOverlaysZoomAndPan()
		{
			// The sample's view becomes zoom 2 panned 30 by 40, and one mask is added after the
			// layers: class 2 of landuse, captioned Cropping, with intersect off and mode 1.
			string mcas = Sample(x => x.Replace("<view zoom=\"1\" left=\"0\" top=\"0\" />", "<view zoom=\"2\" left=\"30\" top=\"40\" />")
				.Replace("</layers>", "</layers><masks intersect=\"false\" mode=\"1\"><mask path=\"Data\\Mask\\landuse.tif\" index=\"2\" caption=\"Cropping\" /></masks>"));
			string roads = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Overlay", "roads");
			Ui.Open(mcas);

			Ui.Run(() =>
			{
				Assert.Equal(new[] { "Rainfall", "Slope", "Soils", "Soils at risk" }, W.Project.Layers.Select(l => l.Caption).OrderBy(c => c));
				Assert.DoesNotContain(W.Project.Layers, l => l.IsBroken);
				Assert.Equal(new PointF(240, 20), new PointF(LayerNamed("Slope").X, LayerNamed("Slope").Y));
				Assert.Equal(2f, W.Pane.ZoomFactor);
				Assert.Equal("200%", ((ComboBox)Ui.Get(W, "ctlZoom")).Text);
				Assert.Equal(30f, (float)Ui.Get(W.Pane, "PanLeft"));
				Assert.Equal(40f, (float)Ui.Get(W.Pane, "PanTop"));
				Assert.Equal("Cropping", W.CurrentMasks.Single().Caption);
				Assert.False(W.MaskIntersect);
				Assert.Equal(1, W.CurrentMaskMode);
				// The title names each chosen mask as file: caption.
				Assert.Contains("(landuse: Cropping)", W.Text);
				OverlayPopup overlays = (OverlayPopup)Ui.Get(W, "m_Overlay");
				Assert.Equal(new[] { roads }, overlays.OverlaySet);
				Assert.Equal(Color.FromArgb(200, 0, 0).ToArgb(), overlays.GetPathColorCol(roads).ToArgb());
			});
		}

		[Theory]
		[InlineData("Open...")]
		[InlineData("Recent Projects")]
		public void FileMenuOpensAnEarlierProject(string item)
		{
			string first = Data.SampleProject(), second = Data.SampleProject(), path = first;
			Ui.Open(first);
			Ui.Open(second);
			Ui.Run(() =>
			{
				if (item == "Open...")
				{
					// The file dialog is answered with the first project before the menu shows it.
					Ui.AnswerFileDialog(first);
					Ui.Menu(W, "File", item);
				}
				else
				{
					// The sample's entry is kept with a backslash before the file name.
					path = Path.GetDirectoryName(first) + "\\" + Path.GetFileName(first);
					// RecentProject2 is written in the current user's registry. OnPopup is then
					// raised so the File menu rebuilds its recent list, whose items are numbered.
					Registry.CurrentUser.CreateSubKey("Software\\FENDABEX\\MCAS").SetValue("RecentProject2", path);
					Ui.Call(W.Menu.MenuItems[0], "OnPopup", EventArgs.Empty);
					Ui.Menu(W, "File", item, "2 " + path);
				}
			});
			// The current project must be exactly the path chosen, and its Data folder becomes the
			// data folder.
			Assert.Equal(path, Ui.Run(() => (string)Ui.Get(W, "m_CurrentProject")));
			Assert.Equal(Path.Combine(Path.GetDirectoryName(first), "Data"), Ui.Run(() => W.DataFolder));
			Assert.Equal(4, Ui.Run(() => W.Project.Layers.Count(l => !l.IsBroken)));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SaveAsCopiesTheDataAndReopensFromTheNewPlace(bool onlyRequired)
		{
			string mcas = Data.SampleProject();
			string primary = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary");
			// A raster that no layer uses shows whether Save As copied every file or only the ones
			// layers need.
			File.Copy(Path.Combine(primary, "slope.tif"), Path.Combine(primary, "unused.tif"));
			Ui.Open(mcas);
			string parent = Ui.TempFolder();
			Ui.Answer<SaveAsProjectDlg>(d =>
			{
				((RadioButton)Ui.Find(d, "radioNewFolders")).Checked = true;
				Ui.Find(d, "txtName").Text = "Copy";
				Ui.Find(d, "txtFolder").Text = parent;
				((CheckBox)Ui.Find(d, "chkOnlyCopyRequired")).Checked = onlyRequired;
				Ui.Click(d, "btnCreate");
			});
			Ui.Run(() => Ui.Menu(W, "File", "Save As..."));

			string folder = Path.Combine(parent, "Copy");
			// After Save As the window works from the copy: every layer path lies under the new
			// folder, and the classified metadata and the overlay shapefile came along.
			Assert.Equal(Path.Combine(folder, "Copy.mcas"), Ui.Run(() => (string)Ui.Get(W, "m_CurrentProject")));
			Assert.True(File.Exists(Path.Combine(folder, "Data", "Classified", "soils.xml")));
			Assert.True(File.Exists(Path.Combine(folder, "Data", "Overlay", "roads", "roads.shp")));
			Assert.Equal(!onlyRequired, File.Exists(Path.Combine(folder, "Data", "Primary", "unused.tif")));
			Ui.Run(() =>
			{
				Assert.Equal(4, W.Project.Layers.Count(l => !l.IsBroken));
				Assert.All(W.Project.Layers.Where(l => l.LayerPath != null), l => Assert.StartsWith(folder, l.LayerPath));
			});
		}

		/// <summary>Issue 28, find 23: Yes to the save question on closing goes on only if the save succeeds.</summary>
		[Fact]
		public void ClosingGoesOnOnlyWhenTheAskedSaveSucceeds()
		{
			string mcas = Data.SampleProject();
			Ui.Open(mcas);
			// A folder with the .mcas file's name makes the save fail. In the first round Yes is
			// answered to the save question and OK to the error, so closing is cancelled and the
			// project stays dirty. The folder is then removed, so the second round's save writes
			// the file and closing goes on.
			File.Delete(mcas);
			Directory.CreateDirectory(mcas);
			foreach (bool fails in new[] { true, false })
			{
				Ui.AnswerMessage(DialogResult.Yes);
				if (fails)
					Ui.AnswerMessage(DialogResult.OK);
				System.ComponentModel.CancelEventArgs closing = new System.ComponentModel.CancelEventArgs();
				// MarkDirty comes first in each round, so the save question is asked every time.
				Ui.Run(() => { W.MarkDirty(); Ui.Call(W, "OnClosing", closing); });
				Assert.Equal(fails, closing.Cancel);
				Assert.Equal(fails, Dirty);
				if (fails)
					Directory.Delete(mcas);
			}
			Assert.True(File.Exists(mcas));
		}

		[Fact]
		public void PrimaryPopupListsTheRastersAndDroppedOnesAreDrawnAsMaps()
		{
			string mcas = Data.ProjectFolder();
			string primary = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary");
			foreach (string name in new[] { "a.tif", "b.tif", "sub/c.tif", "series/rain200701.tif", "series/rain200702.tif" })
				Data.Raster(Path.Combine(primary, name), 8, 6, (x, y) => x + 8 * y + 0.5f);
			Ui.Open(Data.Project(mcas));

			Ui.Run(() =>
			{
				Toolbar("nPrimaryDropDownOffset");
				PrimaryIndicatorPopup popup = (PrimaryIndicatorPopup)Ui.Get(W, "m_Primary");
				Assert.True(popup.Visible);
				// sub's raster is listed one space in, right after sub/, and series, holding two
				// dated rasters, is one temporal row.
				List<string> rows = List(popup).Items.Cast<object>().Select(Describe).ToList();
				Assert.Equal(new[] { " c.tif", "a.tif", "b.tif", "series~", "sub/" }, rows.OrderBy(r => r, StringComparer.Ordinal));
				Assert.Equal(rows.IndexOf("sub/") + 1, rows.IndexOf(" c.tif"));

				PrimaryItemGroup group = new PrimaryItemGroup();
				group.Items.Add(new PrimaryItem(Path.Combine(primary, "a.tif")));
				group.Items.Add(new PrimaryItem(Path.Combine(primary, "b.tif")));
				// Dropping a group of two adds both as Primary layers, with b's box 220 units
				// right of a's. Each box's centre pixel must be one of that layer's colours.
				Ui.Drop(group, new Point(150, 150));

				DataLayerItem a = LayerNamed("a"), b = LayerNamed("b");
				Assert.Equal(DataLayerType.PrimaryLayer, a.Type);
				Assert.Equal(220f, b.X - a.X);
				Bitmap picture = Picture(W.Pane);
				foreach (DataLayerItem layer in new[] { a, b })
				{
					Rectangle box = Box(layer);
					Color centre = picture.GetPixel(box.X + box.Width / 2, box.Y + box.Height / 2);
					Assert.Contains(centre.ToArgb(), layer.Colors.Select(c => c.ToArgb()));
				}
			});
		}

		/// <summary>
		/// Cells 5, 40, 65 and 95 of a raster whose cell i holds i * i / 100 + 0.25, classed as the Primary
		/// editor sets the layer: class count, distribution (0 even interval, 1 equal area), a bound
		/// (discard or truncate values above 50) and reverse. The name given to class 1 stays on class 1's row
		/// when the count changes.
		/// </summary>
		[Theory]
		[InlineData(4, 0, "", false, "1124")]
		[InlineData(2, 0, "", false, "1112")]
		[InlineData(4, 1, "", false, "1234")]
		[InlineData(4, 0, "", true, "4431")]
		[InlineData(4, 0, "truncate", false, "1244")]
		[InlineData(4, 0, "discard", false, "1240")]
		public void PrimaryEditorClassifiesTheLayer(int classes, int distribution, string bound, bool reverse, string expected)
		{
			// Cells 5, 40, 65 and 95 hold 0.5, 16.25, 42.5 and 90.5, within a range of 0.25 to
			// 98.26. Four even classes about 24.5 wide give 1124, two give 1112, and equal area's
			// quarters of 100 cells give 1234. With the upper bound at 50 the classes are about
			// 12.4 wide. Truncating moves 90.5 to 50, class 4, and discarding leaves it class 0.
			string mcas = Data.ProjectFolder();
			string path = Data.Raster(Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary", "p.tif"), 10, 10,
				(x, y) => (y * 10 + x) * (y * 10 + x) / 100f + 0.25f);
			Ui.Open(Data.Project(mcas));
			Ui.Run(() =>
			{
				Ui.Drop(new PrimaryItem(path), new Point(150, 150));
				PrimaryEditor editor = (PrimaryEditor)Ui.Get(W, "m_CurrentEditor");
				((CheckBox)Ui.Find(editor, "ctlBinReverse")).Checked = reverse;
				System.Collections.IList names = (System.Collections.IList)Ui.Get(editor, "binDescriptionControls");
				((TextBox)names[reverse ? names.Count - 1 : 0]).Text = "Low";
				((ComboBox)Ui.Find(editor, "ctlBinCount")).SelectedIndex = classes - 2;
				Assert.Equal("Low", ((TextBox)names[reverse ? names.Count - 1 : 0]).Text);
				((ComboBox)Ui.Get(Ui.Find(editor, "ctlDistribution"), "cmbDistribution")).SelectedIndex = distribution;
				if (bound != "")
				{
					((ComboBox)Ui.Find(editor, "ctlBoundsFunction")).SelectedIndex = bound == "discard" ? 0 : 1;
					Ui.Find(editor, "ctlCropUpperValue").Text = "50";
					((CheckBox)Ui.Find(editor, "ctlCropUpper")).Checked = true;
				}

				DataLayerItem layer = editor.Layer;
				Assert.Equal(expected, string.Concat(new[] { 5, 40, 65, 95 }.Select(i => ClassAt(layer, i % 10, i / 10))));
			});
		}

		[Fact]
		public void ClassifiedPopupListsClassifiedDataAndADroppedLayerGetsTheClassifiedEditor()
		{
			string mcas = Data.SampleProject();
			string soils = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Classified", "soils.tif");
			Ui.Open(mcas);
			Ui.Run(() =>
			{
				Toolbar("nClassifiedDropDownOffset");
				ClassifiedPopup popup = (ClassifiedPopup)Ui.Get(W, "m_Classified");
				Assert.True(popup.Visible);
				// soils.tif is the one classified file listed. Dropped, it becomes a fifth layer
				// with four classes, class 1 named Sand, cell (0, 0) in class 1 and cell (35, 0)
				// in class 4.
				Assert.Equal(new[] { "soils.tif" }, List(popup).Items.Cast<object>().Select(Describe));

				Ui.Drop(new ClassifiedItem(soils), new Point(300, 300));
				DataLayerItem layer = W.Pane.SingleSelectedLayer;
				Assert.Equal(5, W.Project.Layers.Count);
				Assert.Equal(DataLayerType.DiskClassifiedData, layer.Type);
				Assert.IsType<ClassifiedEditor>(Ui.Get(W, "m_CurrentEditor"));
				Assert.Equal(4, layer.BinCount);
				Assert.Equal("Sand", layer.BinNames[1]);
				Assert.Equal(new[] { 1, 4 }, new[] { ClassAt(layer, 0, 0), ClassAt(layer, 35, 0) });
			});
		}

		[Fact]
		public void TickedOverlaysAreDrawnOnEveryMapInTheirColour()
		{
			// The sample's roads overlay is rewritten as unticked and magenta, so ticking it is
			// the change under test.
			string mcas = Sample(x => x.Replace(" visible=\"true\" red=\"200\" green=\"0\" blue=\"0\"", " red=\"200\" green=\"0\" blue=\"200\""));
			string roads = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Overlay", "roads");
			Ui.Open(Data.Project(Data.ProjectFolder()));
			Ui.Open(mcas);
			Ui.Run(() =>
			{
				Bitmap before = Picture(W.Pane);
				Toolbar("nOverlayDropDownOffset");
				OverlayPopup popup = (OverlayPopup)Ui.Get(W, "m_Overlay");
				Assert.True(popup.Visible);
				Assert.Equal(new[] { roads }, popup.AllOverlays);
				// A press seven pixels into the first row ticks roads.
				PressRow(List(popup), 0, 7);

				Assert.Equal(new[] { roads }, popup.OverlaySet);
				Bitmap after = Picture(W.Pane);
				foreach (DataLayerItem layer in W.Project.Layers)
				{
					Rectangle box = Box(layer);
					int magenta = 0;
					for (int y = box.Top; y < box.Bottom; y++)
						for (int x = box.Left; x < box.Right; x++)
						{
							Color c = after.GetPixel(x, y);
							// A pixel counts when it changed and both red and blue exceed green by
							// more than 80. Each layer's box must hold over 50 such pixels, so the
							// overlay is drawn on every map.
							if (c != before.GetPixel(x, y) && c.R > c.G + 80 && c.B > c.G + 80)
								magenta++;
						}
					Assert.True(magenta > 50, layer.Caption);
				}
			});
			Assert.True(Dirty);
		}

		/// <summary>
		/// Two layers of 8 x 8 cells; mask a.tif holds West (x &lt; 4) and East, mask b.tif North (y &lt; 4) and
		/// South. Expected: whether the NW, NE, SW and SE quarters of both layers still show.
		/// </summary>
		[Theory]
		[InlineData("West", true, "a: West", "1010")]
		[InlineData("West,East", true, "a: West, a: East", "1111")]
		[InlineData("West,North", true, "a: West, b: North", "1000")]
		[InlineData("West,North", false, "a: West, b: North", "1110")]
		public void ChosenMaskClassesMaskEveryLayer(string ticks, bool intersect, string caption, string shown)
		{
			string mcas = Data.ProjectFolder();
			string data = Path.Combine(Path.GetDirectoryName(mcas), "Data");
			foreach (string name in new[] { "p", "q" })
				Data.Raster(Path.Combine(data, "Primary", name + ".tif"), 8, 8, (x, y) => x + 8 * y + 0.5f);
			// a.tif is class 1 where x < 4 and class 2 elsewhere, named West and East by a.txt;
			// b.tif splits at y < 4 into North and South. The popup lists each file followed by
			// its class names in order.
			Data.Classes(Path.Combine(data, "Mask", "a.tif"), 8, 8, (x, y) => x < 4 ? 1 : 2);
			File.WriteAllText(Path.Combine(data, "Mask", "a.txt"), "1=West\n2=East\n");
			Data.Classes(Path.Combine(data, "Mask", "b.tif"), 8, 8, (x, y) => y < 4 ? 1 : 2);
			File.WriteAllText(Path.Combine(data, "Mask", "b.txt"), "1=North\n2=South\n");
			Ui.Open(Data.Project(mcas, "<layers>" + Layer(1, "p", "Data\\Primary\\p.tif", 0, 0) + Layer(2, "q", "Data\\Primary\\q.tif", 220, 0) + "</layers>"));

			Ui.Run(() =>
			{
				Toolbar("nMaskDropDownOffset");
				MaskPopup popup = (MaskPopup)Ui.Get(W, "m_Mask");
				Assert.True(popup.Visible);
				ListBox list = List(popup);
				Assert.Equal(new[] { "a.tif", "East", "West", "b.tif", "North", "South" }, list.Items.Cast<MaskListItem>().Select(i => i.Caption));
				// The conjunction control is pressed at x 10 for intersect or at x 35 for union.
				Ui.Mouse(Ui.Get(popup, "ctlConjunction"), "OnMouseDown", intersect ? 10 : 35, 10);
				foreach (string tick in ticks.Split(','))
					PressRow(list, list.Items.Cast<MaskListItem>().ToList().FindIndex(i => i.Caption == tick), 20);

				Assert.Contains("(" + caption + ")", W.Text);
				foreach (DataLayerItem layer in W.Project.Layers)
					Assert.Equal(shown, string.Concat(new[] { ClassAt(layer, 1, 1), ClassAt(layer, 6, 1), ClassAt(layer, 1, 6), ClassAt(layer, 6, 6) }.Select(c => c == 0 ? "0" : "1")));
			});
		}

		[Fact]
		public void ZoomAndPanAreSavedWithTheProject()
		{
			string mcas = Data.SampleProject();
			Ui.Open(mcas);
			float left = 0, top = 0;
			Ui.Run(() =>
			{
				((ComboBox)Ui.Get(W, "ctlZoom")).SelectedIndex = 4;
				Assert.Equal(2f, W.Pane.ZoomFactor);
				left = (float)Ui.Get(W.Pane, "PanLeft");
				top = (float)Ui.Get(W.Pane, "PanTop");
				Ui.Call(W.Pane, "OnMouseDown", new MouseEventArgs(MouseButtons.Middle, 1, 300, 200, 0));
				W.Pane.Capture = true;
				Ui.Call(W.Pane, "OnMouseMove", new MouseEventArgs(MouseButtons.Middle, 0, 240, 160, 0));
				Ui.Call(W.Pane, "OnMouseUp", new MouseEventArgs(MouseButtons.Middle, 1, 240, 160, 0));
				W.Pane.Capture = false;
				Assert.Equal(new PointF(left + 30, top + 20), new PointF((float)Ui.Get(W.Pane, "PanLeft"), (float)Ui.Get(W.Pane, "PanTop")));
				Ui.Menu(W, "File", "Save");
			});
			// The saved file is loaded into a separate Project, so the values are checked as they
			// were written.
			Project saved = Ui.Run(() => { Project p = new Project(mcas); p.Load(new ProjectLoading()); p.Close(); return p; });
			Assert.Equal(new[] { 2f, left + 30, top + 20 }, new[] { saved.ZoomFactor, saved.PanLeft, saved.PanTop });
		}

		[Fact]
		public void TheWheelZoomsInAndOutAtTheCursor()
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				// The project point under the cursor at (300, 200) is the pan plus the cursor
				// divided by the zoom. Each notch of +120 doubles the zoom and -120 halves it, and
				// that point must stay under the cursor. From 100% the zoom goes to 200%, back to
				// 100%, then to 50%.
				Func<PointF> underCursor = () => new PointF((float)Ui.Get(W.Pane, "PanLeft") + 300 / W.Pane.ZoomFactor, (float)Ui.Get(W.Pane, "PanTop") + 200 / W.Pane.ZoomFactor);
				PointF at = underCursor();
				foreach (int delta in new[] { 120, -120, -120 })
				{
					float zoom = W.Pane.ZoomFactor;
					Ui.Call(W.Pane, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 300, 200, delta));
					Assert.Equal(delta > 0 ? zoom * 2 : zoom / 2, W.Pane.ZoomFactor);
					Assert.Equal(at, underCursor());
				}
				Assert.Equal("50%", ((ComboBox)Ui.Get(W, "ctlZoom")).Text);
			});
		}

		[Fact]
		public void TheToolsHideAndShowAgainBesideThePane()
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				VisualPane pane = W.Pane;
				Control toolbar = (Control)Ui.Get(W, "ctlMapToolbar"), panel = (Control)Ui.Get(W, "infoPanel");
				// A press 20 pixels left of the vertical scroller, near the top, toggles the
				// toolbar and info panel. Hidden, the pane fills the client area; shown, it sits
				// right of the panel and below the toolbar.
				Action press = () => Ui.Mouse(pane, "OnMouseDown", ((Control)Ui.Get(pane, "ctlVertScroller")).Left - 20, 20);

				press();
				Assert.False(toolbar.Visible || panel.Visible);
				Assert.Equal(new Rectangle(Point.Empty, W.ClientSize), pane.Bounds);

				press();
				Assert.True(toolbar.Visible && panel.Visible);
				Assert.Equal(new Point(panel.Right, toolbar.Bottom), pane.Location);
			});
		}

		[Fact]
		public void TheViewerShowsTheClassOfEveryLayerUnderTheCursor()
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				// A viewer left open by an earlier test is closed, so Show Viewer makes a fresh
				// one.
				Form old = (Form)Ui.Get(W, "m_Floater");
				if (old != null)
					old.Close();
				Ui.Menu(W, "Edit", "Show Viewer");
				MultiWayFloat viewer = (MultiWayFloat)Ui.Get(W, "m_Floater");
				Assert.True(viewer.Visible);

				DataLayerItem composite = LayerNamed("Soils at risk");
				Rectangle box = Box(composite);
				Point cursor = new Point(box.X + 30, box.Y + 10);
				Ui.Call(W.Pane, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, cursor.X, cursor.Y, 0));
				Assert.Same(composite, Ui.Get(viewer, "m_Layer"));
				// The viewer keeps the layer under the cursor and the cursor's place in it as
				// fractions m_DX and m_DY. Classes number from 1, so class c's colour is Colors[c
				// - 1], and that colour must match the pane's pixel.
				Assert.Equal(Picture(W.Pane).GetPixel(cursor.X, cursor.Y).ToArgb(), composite.Colors[composite.GetPointClass((float)Ui.Get(viewer, "m_DX"), (float)Ui.Get(viewer, "m_DY")) - 1].ToArgb());

				float dx = (float)Ui.Get(viewer, "m_DX"), dy = (float)Ui.Get(viewer, "m_DY");
				Bitmap shown = Picture((Control)Ui.Get(viewer, "ctlView"));
				foreach (DataLayerItem layer in new[] { composite, LayerNamed("Rainfall"), LayerNamed("Slope") })
				{
					Color swatch = layer.Colors[layer.GetPointClass(dx, dy) - 1];
					// The viewer's picture must hold at least 100 pixels of each layer's class
					// colour at that place.
					Assert.True(Count(shown, new Rectangle(Point.Empty, shown.Size), swatch) >= 100, layer.Caption);
				}
			});
		}

		[Fact]
		public void TheMultiEditorAlignsSizesAndColoursTheSelectedLayers()
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				DataLayerItem rainfall = LayerNamed("Rainfall"), slope = LayerNamed("Slope");
				// Slope is moved and shrunk so that aligning and growing have something to change.
				slope.Y = 60;
				slope.Width = 100;
				slope.Height = 75;
				Rectangle box = Box(rainfall);
				// A press and release on Rainfall selects it alone, and ToggleSelection adds
				// Slope; with two layers selected the MultiEditor is the current editor.
				Ui.Mouse(W.Pane, "OnMouseDown", box.X + 10, box.Y + 10);
				Ui.Mouse(W.Pane, "OnMouseUp", box.X + 10, box.Y + 10);
				Ui.Call(W.Pane, "ToggleSelection", slope);
				MultiEditor editor = Assert.IsType<MultiEditor>(Ui.Get(W, "m_CurrentEditor"));

				Ui.Click(editor, "btnAlignTop");
				Ui.Click(editor, "btnGrow");
				ComboBox colours = (ComboBox)Ui.Find(editor, "ctlColors");
				colours.SelectedIndex = colours.Items.Count - 1;

				// Align top brings Slope to Rainfall's Y of 20 and Grow sizes it to 200 × 150. The
				// unselected Soils keeps its height, and both chosen layers take the last colour
				// scheme.
				Assert.Equal(new[] { 20f, 20f }, new[] { rainfall.Y, slope.Y });
				Assert.Equal(new SizeF(200, 150), new SizeF(slope.Width, slope.Height));
				Assert.Equal(new[] { (string)colours.SelectedItem, (string)colours.SelectedItem }, new[] { rainfall.ColorScheme, slope.ColorScheme });
				Assert.Equal(150f, LayerNamed("Soils").Height);
			});
			Assert.True(Dirty);
		}

		[Fact]
		public void FixSourceGivesALayerWhoseFileMovedItsNewFile()
		{
			string mcas = Data.SampleProject();
			string primary = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary");
			// The moved file breaks Rainfall, and the composite built on it gives class 0 at its
			// centre. The source dialog is answered with the moved file before Fix Source opens
			// it.
			File.Move(Path.Combine(primary, "rainfall.tif"), Path.Combine(primary, "moved.tif"));
			Ui.Open(mcas);
			Ui.Answer<ChooseSourceDlg>(d =>
			{
				((ListBox)Ui.Find(d, "lstSources")).SelectedItem = "moved.tif";
				Ui.Click(d, "btnOK");
			});
			Ui.Run(() =>
			{
				DataLayerItem rainfall = LayerNamed("Rainfall"), composite = LayerNamed("Soils at risk");
				Assert.True(rainfall.IsBroken);
				Assert.Equal(0, composite.GetPointClass(0.5, 0.5));
				Ui.Select(rainfall);
				Ui.LayerMenu("Fix Source...");

				Assert.Equal(Path.Combine(primary, "moved.tif"), rainfall.LayerPath);
				Assert.False(rainfall.IsBroken);
				Assert.NotEqual(0, composite.GetPointClass(0.5, 0.5));
			});
			Assert.True(Dirty);
		}

		[Fact]
		public void RemoveTakesALayerOutAndItsDependantsFollow()
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				DataLayerItem composite = LayerNamed("Soils at risk"), slope = LayerNamed("Slope");
				Ui.Select(LayerNamed("Rainfall"));
				// Removing Rainfall drops it from the composite's weighting as well, leaving only
				// Slope, and the composite still gives a class.
				Ui.LayerMenu("Remove");

				Assert.Equal(new[] { "Slope", "Soils", "Soils at risk" }, W.Project.Layers.Select(l => l.Caption).OrderBy(c => c));
				Assert.Equal(new[] { slope }, composite.Weighting.Select(w => w.Layer));
				Assert.NotEqual(0, composite.GetPointClass(0.5, 0.5));
			});
			Assert.True(Dirty);
		}

		[Fact]
		public void AnUnderlayShowsThroughTheMapsAsTheSliderSets()
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				DataLayerItem soils = LayerNamed("Soils");
				// Points 20 pixels in from the top left corners of Rainfall's and Soils' boxes.
				Point map = Box(LayerNamed("Rainfall")).Location + new Size(20, 20), under = Box(soils).Location + new Size(20, 20);
				Color before = Picture(W.Pane).GetPixel(map.X, map.Y);
				Ui.Select(soils);
				Ui.LayerMenu("Use as underlay");
				Control slider = (Control)Ui.Get(W.Pane, "transparencySlider1");
				Assert.True(slider.Visible);
				TrackBar track = (TrackBar)Ui.Get(slider, "ctlTrack");
				track.Value = 20;
				// Setting Value raises no Scroll event, so OnScroll is called as a drag would call
				// it. At 20 the map is 20% of itself over 80% of the underlay, each channel within
				// 2.
				Ui.Call(track, "OnScroll", EventArgs.Empty);

				Bitmap picture = Picture(W.Pane);
				Color blend = picture.GetPixel(map.X, map.Y), soil = picture.GetPixel(under.X, under.Y);
				Assert.InRange(blend.R, 0.2 * before.R + 0.8 * soil.R - 2, 0.2 * before.R + 0.8 * soil.R + 2);
				Assert.InRange(blend.B, 0.2 * before.B + 0.8 * soil.B - 2, 0.2 * before.B + 0.8 * soil.B + 2);
				Ui.Click(slider, "btnClose");
				Assert.False(slider.Visible);
				Assert.Equal(before, Picture(W.Pane).GetPixel(map.X, map.Y));
			});
		}

		[Fact]
		public void ATemporalSeriesAddsALayerForEachTickedDate()
		{
			string mcas = Data.ProjectFolder();
			string series = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary", "rain");
			foreach (string month in new[] { "01", "02", "03" })
				Data.Raster(Path.Combine(series, "rain2007" + month + ".tif"), 8, 6, (x, y) => x + 8 * y + 0.5f);
			Ui.Open(Data.Project(mcas));
			Ui.Answer<TemporalImportDlg>(d =>
			{
				((CheckedListBox)Ui.Find(d, "lstDates")).SetItemChecked(1, false);
				Ui.Click(d, "btnOK");
			});
			Ui.Run(() =>
			{
				Toolbar("nPrimaryDropDownOffset");
				Ui.Drop(new PrimaryItem(series), new Point(150, 150));

				Assert.Equal(new[] { "rain January 2007", "rain March 2007" }, W.Project.Layers.Select(l => l.Caption).OrderBy(c => c));
				Assert.Equal(new[] { "rain200701.tif", "rain200703.tif" }, W.Project.Layers.Select(l => Path.GetFileName(l.LayerPath)).OrderBy(c => c));
			});
		}

		/// <summary>
		/// A preview of a printed page on a bitmap of the page's size, with the page's margins (Mono's
		/// PreviewPrintController makes every page upright, landscape or not).
		/// </summary>
		class PagePreview : PrintController
		{
			public Bitmap Page;
			public Rectangle Margins;

			/// <summary>
			/// Paper sizes and margin bounds both come in hundredths of an inch, so one pixel
			/// stands for one such unit. The document's page handler draws on the Graphics returned
			/// here.
			/// </summary>
			public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
			{
				Size paper = new Size(e.PageSettings.PaperSize.Width, e.PageSettings.PaperSize.Height);
				Page = e.PageSettings.Landscape ? new Bitmap(paper.Height, paper.Width) : new Bitmap(paper.Width, paper.Height);
				Margins = e.MarginBounds;
				return Graphics.FromImage(Page);
			}
		}

		/// <summary>Prints through print, answering the print dialog, to a preview that the test sets.</summary>
		static PagePreview Printed(Action print)
		{
			PagePreview preview = new PagePreview();
			((PrintDocument)Ui.Get(W.Pane, "ctlPrintLayer")).PrintController = preview;
			Ui.AnswerCommonDialog("accept_button", d => { });
			print();
			return preview;
		}

		/// <summary>Where a page shows the colours.</summary>
		static Rectangle Extent(Bitmap page, IEnumerable<Color> colours)
		{
			HashSet<int> argb = new HashSet<int>(colours.Select(c => c.ToArgb()));
			// With no matching pixel, left stays above right, and the rectangle comes out with
			// negative size.
			int left = page.Width, top = page.Height, right = 0, bottom = 0;
			for (int y = 0; y < page.Height; y++)
				for (int x = 0; x < page.Width; x++)
					if (argb.Contains(page.GetPixel(x, y).ToArgb()))
					{
						left = Math.Min(left, x); top = Math.Min(top, y);
						right = Math.Max(right, x + 1); bottom = Math.Max(bottom, y + 1);
					}
			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		/// <summary>
		/// Page Setup's orientation, then File > Print and Print... on a layer: the maps fill the page's margins
		/// along one side, turned a quarter where that makes them larger (the sample is wider than high); stacked
		/// higher than wide, every frame and caption is inside the margins too.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PrintingDrawsTheMapsInsideThePageMargins(bool landscape)
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				Ui.AnswerCommonDialog("button_ok", d => ((RadioButton)Ui.Get(d, landscape ? "radio_landscape" : "radio_portrait")).Checked = true);
				Ui.Menu(W, "File", "Page Setup...");
				PagePreview project = Printed(() => Ui.Menu(W, "File", "Print..."));
				DataLayerItem soils = LayerNamed("Soils");
				Ui.Select(soils);
				PagePreview layer = Printed(() => Ui.LayerMenu("Print..."));

				// Landscape must turn the page, and both the whole layout and the single printed
				// layer must fit inside the margins.
				Assert.Equal(landscape, project.Page.Width > project.Page.Height);
				Rectangle margins = project.Margins;
				Rectangle maps = Extent(project.Page, W.Project.Layers.SelectMany(l => l.Colors)), map = Extent(layer.Page, soils.Colors);
				Assert.True(margins.Contains(maps) && margins.Contains(map), maps + " " + map + " in " + margins);
				// The sample's maps span 640 x 350 and its boxes are 200 x 150; their frames are drawn over their outer pixels.
				int along = Math.Max(margins.Width, margins.Height), across = Math.Min(margins.Width, margins.Height);
				Assert.InRange(Math.Max(maps.Width, maps.Height), along - 5, along);
				// For margins 1000 long, the short side must be 543 to 546, since 350 × 1000 / 640
				// is 546 in whole numbers.
				Assert.InRange(Math.Min(maps.Width, maps.Height), 350 * along / 640 - 3, 350 * along / 640);
				Assert.Equal(landscape, maps.Width > maps.Height);
				Assert.InRange(Math.Min(map.Width, map.Height), across - 3, across);

				// The maps stacked, spanning 200 x 675 from (20, 20): the page's height sets the fit, at a scale off whole pixels.
				foreach (DataLayerItem l in W.Project.Layers)
				{
					l.X = 20;
					l.Y = 20 + 175 * W.Project.Layers.IndexOf(l);
				}
				PagePreview stack = Printed(() => Ui.Menu(W, "File", "Print..."));
				maps = Extent(stack.Page, W.Project.Layers.SelectMany(l => l.Colors));
				Rectangle drawn = Extent(stack.Page, W.Project.Layers.SelectMany(l => l.Colors).Concat(new[] { Color.Black }));
				Assert.True(margins.Contains(drawn), drawn + " in " + margins);
				// The top map's frame at its top left corner (top right, turned), the lowest map's caption under it (left of it, turned).
				Assert.Equal(Color.Black.ToArgb(), stack.Page.GetPixel(landscape ? margins.Right - 1 : margins.Left, margins.Top).ToArgb());
				Assert.True(landscape ? drawn.Left < maps.Left - 3 : drawn.Bottom > maps.Bottom + 3, drawn + " and " + maps);

				// In a box of another shape than its data, the layer prints in its data's shape (turned on a landscape page).
				int cells, rows;
				// LayerSize gives the data's cells and rows. Boxed at 150 × 250, the printed width
				// over height must still match cells over rows within 2%, with the sides swapped
				// on a landscape page.
				soils.LayerSize(out cells, out rows);
				soils.Width = 150;
				soils.Height = 250;
				Rectangle shaped = Extent(Printed(() => Ui.LayerMenu("Print...")).Page, soils.Colors);
				Assert.InRange((landscape ? shaped.Height : shaped.Width) * rows / (double)((landscape ? shaped.Width : shaped.Height) * cells), 0.98, 1.02);
			});
		}

		[Fact]
		public void HelpMenuShowsTheAboutBoxAndTheDisclaimer()
		{
			string version = null;
			bool disclaimer = false;
			// Both dialogs are answered before the menu items show them.
			Ui.Answer<AboutDlg>(d => { version = Ui.Find(d, "lblVersion").Text; Ui.Click(d, "btnOK"); });
			Ui.Answer<Disclaimer>(d => { disclaimer = true; Ui.Click(d, "ctlOK"); });
			Ui.Run(() =>
			{
				Ui.Menu(W, "Help", "About MCASS-S");
				Ui.Menu(W, "Help", "Disclaimer");
			});
			Assert.Equal("Version " + Application.ProductVersion, version);
			Assert.True(disclaimer);
		}

		/// <summary>Issue 7, slip 1: a map fills a box that is wider than it is high (the sample's 200 x 150).</summary>
		[Fact]
		public void MapsFillBoxesThatAreNotSquare()
		{
			Ui.Open(Data.SampleProject());
			Ui.Run(() =>
			{
				Bitmap picture = Picture(W.Pane);
				foreach (DataLayerItem layer in W.Project.Layers)
				{
					// A band 10 pixels high, one pixel below each box's top and one pixel in from
					// either side, must be more than half map colour.
					Rectangle top = Box(layer);
					top.Inflate(-1, 0);
					top.Height = 10;
					top.Offset(0, 1);
					int coloured = layer.Colors.Sum(c => Count(picture, top, c));
					Assert.True(coloured > top.Width * top.Height / 2, layer.Caption);
				}
			});
		}

		/// <summary>Issue 7, slip 9: a change made in the Categorical editor marks the project as changed.</summary>
		[Fact]
		public void ACategoricalEditorChangeMarksTheProjectChanged()
		{
			string mcas = Data.ProjectFolder();
			string path = Data.Classes(Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary", "landuse.tif"), 6, 6, (x, y) => 1 + x / 2);
			File.WriteAllText(Path.ChangeExtension(path, ".txt"), "1=Forest\n2=Cropping\n3=Grazing\n");
			Ui.Open(Data.Project(mcas));
			Ui.Run(() =>
			{
				Ui.Drop(new PrimaryItem(path), new Point(150, 150));
				CategoricalEditor editor = Assert.IsType<CategoricalEditor>(Ui.Get(W, "m_CurrentEditor"));
				// Saving clears m_Dirty first, so the click on the first category's colour box is
				// what sets it.
				Ui.Menu(W, "File", "Save");
				Assert.False((bool)Ui.Get(W, "m_Dirty"));
				Ui.Call(((List<PictureBox>)Ui.Get(editor, "categoryColorControls"))[0], "OnClick", EventArgs.Empty);
				Assert.True((bool)Ui.Get(W, "m_Dirty"));
			});
		}

		[Theory]
		[InlineData("rain200703", "2007-03-01")]
		[InlineData("rain_20070315.tif", "2007-03-15")]
		[InlineData("v2_1234567_200811", "2008-11-01")]
		[InlineData("rain2007", null)]
		[InlineData("rain200713", null)]
		[InlineData("rain2007031", null)]
		public void ANameIsDatedByItsFirstRunOfSixOrEightDigits(string name, string date)
		{
			object[] args = { null, name };
			// The method is private and writes the date into its out parameter, args[0], which
			// Invoke copies back. The first run of six or eight digits counts, so a seven-digit
			// run is passed over for a six-digit run after it. A four-digit run alone, month 13,
			// or seven digits leave the name undated.
			bool dated = (bool)typeof(DataSetScanner).GetMethod("IsApparentTemporalMember", Ui.Any).Invoke(new DataSetScanner(), args);
			Assert.Equal(date, dated ? ((DateTime)args[0]).ToString("yyyy-MM-dd") : null);
		}

		[Fact]
		public void TheDataSetListShowsRastersGridsSeriesAndFolders()
		{
			string root = Ui.TempFolder();
			foreach (string name in new[] { "a.tif", "B.TIF", "c.flt", "d.bil", "notes.txt", ".hidden.tif", "grid/hdr.adf",
				"series/rain200701.tif", "series/rain200702.flt", "mixed/rain200701.tif", "mixed/other.tif", "single/rain200701.tif", "nested/deeper/x.tif" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, name)));
				File.WriteAllText(Path.Combine(root, name), "");
			}

			// Rasters are known by extension in any case, while notes.txt and .hidden.tif are left
			// out, and a folder holding hdr.adf is one grid row. series becomes a temporal row
			// with a temporalData.xml of paths and dates. mixed and single stay plain folders.
			// Rasters come before folders, and nested rows follow their folder one space deeper
			// per level.
			List<string> rows = new DataSetScanner().ScanFolder(root).Cast<object>().Select(Describe).ToList();

			Assert.Equal(new[] { "  x.tif", " deeper/", " other.tif", " rain200701.tif", " rain200701.tif", "B.TIF", "a.tif", "c.flt", "d.bil",
				"grid", "mixed/", "nested/", "series~", "single/" }, rows.OrderBy(r => r, StringComparer.Ordinal));
			Assert.True(rows.IndexOf("a.tif") < rows.IndexOf("grid"));
			Assert.Equal(new[] { "nested/", " deeper/", "  x.tif" }, rows.Skip(rows.IndexOf("nested/")).Take(3));
			XmlDocument series = new XmlDocument();
			series.Load(Path.Combine(root, "series", "temporalData.xml"));
			Assert.Equal(new[] { "rain200701.tif 2007-01-01", "rain200702.flt 2007-02-01" },
				series.SelectNodes("temporal-data/temporal-item").Cast<XmlElement>().Select(e => e.GetAttribute("path") + " " + e.GetAttribute("date")).OrderBy(x => x));
			Assert.False(File.Exists(Path.Combine(root, "mixed", "temporalData.xml")));
		}

		[Fact]
		public void TheOverlayListShowsFoldersOfShapefilesAndCoveragesButNotInfo()
		{
			string root = Ui.TempFolder();
			foreach (string name in new[] { "roads/roads.dbf", "soils/arc.adf", "info/arc.dir", "water/rivers/rivers.dbf", "water/info/x.dbf", "empty/readme.txt" })
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, name)));
				File.WriteAllText(Path.Combine(root, name), "");
			}

			IEnumerable<string> rows = new OverlayScanner().ScanFolder(root).Cast<object>()
				.Select(i => new string(' ', (int)Ui.Get(i, "m_Indent")) + Path.GetFileName((string)Ui.Get(i, "Path")) + ((bool)Ui.Get(i, "IsFolder") ? "/" : ""));

			// A folder holding a .dbf or an arc.adf is one overlay row, and info folders are left
			// out at any depth. water is a folder row with rivers under it, and empty, holding
			// only a text file, is still listed as a folder.
			Assert.Equal(new[] { " rivers", "empty/", "roads", "soils", "water/" }, rows.OrderBy(r => r, StringComparer.Ordinal));
		}
	}
}
