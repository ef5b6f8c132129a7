/*
 * Drives the running application through the Ui helpers to build and edit layers, one scenario a
 * test. Each test opens a fresh project from Project and drops items onto the pane with Drop,
 * which returns the layer the drop selected. It then finds the property panel's editor with Editor
 * and sets its controls or answers its dialogs, registering each Ui.Answer before the action that
 * opens the modal dialog. Results are read back through Classes and Values, which sample a layer
 * on the 10 x 10 grid of Bounds, so each expected number is a cell [row][column] of the rasters
 * Project writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PRITAVIO.Dialogs;
using PRITAVIO.Popups;
using PRITAVIO.Properties;
using Xunit;

namespace PRITAVIO.Tests
{
	/// <summary>
	/// Jobs 7 to 20 of shared/JOBS.md, through the main window, the pane's drops and context menu,
	/// the editors and the dialogs. Each test opens a small project of its own (see Project).
	/// </summary>
	public class LayerJobsTests
	{
		[Fact]
		public void CategoricalRasterIsAskedOnDropAndItsEditorNamesAndSwitchesCategories()
		{
			string mcas = Project();
			bool asked = false;
			// The drop asks whether the raster is categorical; this answer picks categorical and
			// records that the question came.
			Ui.Answer<AskCategoricalDlg>(d => { asked = true; Ui.Click(d, "ctlCategorical"); });
			DataLayerItem layer = Drop(new PrimaryItem(Primary(mcas, "landcover.tif")));
			Assert.True(asked);
			Assert.Equal(DataLayerType.DiskCategoricalData, layer.Type);

			CategoricalEditor editor = Editor<CategoricalEditor>();
			// The categories are the distinct values of landcover.tif: 10 in the west half and 20
			// in the east.
			Assert.Equal(new[] { 10, 20 }, layer.GetCategorySet());
			// The first name box belongs to category 10, the lower value.
			Ui.Run(() => Ui.Find(editor, "ctlCategoryPanel").Controls.OfType<TextBox>().First().Text = "Forest");
			Assert.Equal("Forest", layer.CategoryNames[10]);
			Ui.Run(() =>
			{
				// The dialog is built on the layer and driven without being shown; the PictureBox
				// passed in is a throwaway, and the using block disposes the dialog afterwards.
				using (EditCategoricalDlg dialog = new EditCategoricalDlg(layer, new PictureBox()))
				{
					// Picks class 2 on the palette, then clicks the last category's swatch,
					// category 20, so 20 takes class 2 while 10 keeps class 1.
					PickClass(Ui.Find(dialog, "binPalette1"), 2, layer.Colors.Count);
					Ui.Call(Ui.Find(dialog, "ctlCategoryPanel").Controls.OfType<PictureBox>().Last(), "OnClick", EventArgs.Empty);
				}
			});
			Assert.Equal(new Dictionary<int, byte> { { 10, 1 }, { 20, 2 } }, layer.CategoricalMap);

			// Index 1 switches the layer to numerical categorical.
			Ui.Run(() => ((ComboBox)Ui.Find(editor, "cmbType")).SelectedIndex = 1);
			Assert.Equal(DataLayerType.DiskNumericalCategorical, layer.Type);
			// After the switch the boxes right of 100 pixels are weights; the last one is category
			// 20's, set to 7.
			Ui.Run(() => Ui.Find(Editor<CategoricalEditor>(), "ctlCategoryPanel").Controls.OfType<TextBox>()
				.Where(t => t.Left > 100).Last().Text = "7");
			Assert.Equal(7f, layer.OverridenCategoryWeights[20]);
		}

		[Fact]
		public void CategoricalEditorNamesTheCategoriesOfAGridFromItsAttributeTable()
		{
			string mcas = Project();
			// crops holds 1 in the five west columns and 2 in the five east ones.
			string grid = Grid(Primary(mcas, "crops"), (x, y) => x < 5 ? 1 : 2);
			using (BinaryWriter vat = new BinaryWriter(File.Create(Path.Combine(grid, "vat.adf"))))
			{
				// Each table row is the value as a big-endian integer, four bytes of 50, and the
				// name padded to 40 ASCII characters.
				foreach (KeyValuePair<int, string> row in new Dictionary<int, string> { { 1, "Wheat" }, { 2, "Barley" } })
				{
					vat.Write(Data.BigEndian(row.Key));
					vat.Write(BitConverter.GetBytes(50));
					vat.Write(System.Text.Encoding.ASCII.GetBytes(row.Value.PadRight(40)));
				}
			}
			Ui.Answer<AskCategoricalDlg>(d => Ui.Click(d, "ctlCategorical"));
			Drop(new PrimaryItem(grid));

			// The names come from the table in value order: 1 is Wheat, then 2 is Barley.
			Assert.Equal(new[] { "Wheat", "Barley" }, Ui.Run(() => Ui.Find(Editor<CategoricalEditor>(), "ctlCategoryPanel")
				.Controls.OfType<TextBox>().Select(t => t.Text).ToArray()));
			// The table was closed after reading, so it can be written again.
			File.OpenWrite(Path.Combine(grid, "vat.adf")).Close();
		}

		[Fact]
		public void CategoricalEditorSortedByLabelKeepsARowForEachCategoryOfASharedLabel()
		{
			string mcas = Project();
			string landcover = Primary(mcas, "landcover.tif");
			// Both categories share the label Forest, and the .tip asks for the editor sorted by
			// label.
			File.WriteAllText(Path.ChangeExtension(landcover, ".txt"), "10=Forest\n20=Forest\n");
			File.WriteAllText(Path.ChangeExtension(landcover, ".tip"), "landcover\nCategorySort: true\n");
			Ui.Answer<AskCategoricalDlg>(d => Ui.Click(d, "ctlCategorical"));
			DataLayerItem layer = Drop(new PrimaryItem(landcover));

			// Clicking the first swatch assigns its category; both 10 and 20 must still be keys
			// afterwards, which one row per label would lose.
			Ui.Run(() => Ui.Call(Ui.Find(Editor<CategoricalEditor>(), "ctlCategoryPanel").Controls.OfType<PictureBox>().First(), "OnClick", EventArgs.Empty));
			// Keys are sorted because dictionary order is not part of the check.
			Assert.Equal(new[] { 10, 20 }, Ui.Run(() => layer.CategoricalMap.Keys.OrderBy(k => k).ToArray()));
		}

		[Fact]
		public void CompositeDraggedOntoThePaneWeighsItsInputsInTheEditor()
		{
			string mcas = Project();
			DataLayerItem east = Drop(new PrimaryItem(Primary(mcas, "east.tif")));
			DataLayerItem north = Drop(new PrimaryItem(Primary(mcas, "north.tif")));
			// Three inputs left unweighed fill the weight list, whose rows go by name, past its height.
			Drop(new PrimaryItem(Primary(mcas, "gaps.tif")));
			Drop(new PrimaryItem(Primary(mcas, "height.tif")));
			Drop(new ClassifiedItem(Classified(mcas, "soil.tif")));
			// The composite is dropped after five inputs, so Drop places it at x = 120 + 220 × 5 =
			// 1220.
			DataLayerItem composite = Drop(new DragCombinerFactory(new CompositeFactory(Pane)));
			Assert.Equal(DataLayerType.CompositeLayer, composite.Type);

			CompositeEditor editor = Editor<CompositeEditor>();
			Ui.Run(() =>
			{
				Panel list = (Panel)Ui.Find(editor, "ctlWeightingPanel");
				Control last = list.Controls[list.Controls.Count - 1];
				// After scrolling, the last row must lie wholly inside the list's client area.
				list.ScrollControlIntoView(last);
				Assert.True(last.Bottom <= list.ClientSize.Height);
			});
			// Rows go by name (east, gaps, height, north, soil), so east gets 1 and north gets 2,
			// while gaps and height get 0 and soil is left unweighed.
			Weigh(editor, 1, 0, 0, 2);
			// Only inputs with a nonzero weight enter the weighting, in row order.
			Assert.Equal(new[] { 1f, 2f }, Ui.Run(() => composite.Weighting.Select(w => w.Weight).ToArray()));
			Assert.Equal(new[] { east, north }, Ui.Run(() => composite.Weighting.Select(w => w.Layer).ToArray()));
			// Cell [0][9] is where east and north are both highest (9.5), [9][0] where both are
			// lowest (0.5) and [5][4] where both are in between, giving the top, bottom and middle
			// of five classes.
			byte[][] classes = Classes(composite);
			Assert.Equal(5, classes[0][9]);
			Assert.Equal(1, classes[9][0]);
			Assert.Equal(3, classes[5][4]);
		}

		[Theory]
		[InlineData(0, 3f)]
		[InlineData(1, 2f)]
		[InlineData(2, 1f)]
		[InlineData(3, 2f)]
		public void CompositeFunctionCombinesTheWeightedInputs(int function, float top)
		{
			// In every case [0][9] has both inputs at their top and [9][0] at their bottom. The
			// expected values there fit each input scaled over its range to 0..1 and combined with
			// the weights 1 and 2.
			DataLayerItem composite = Composite("east.tif", "north.tif");
			CompositeEditor editor = Editor<CompositeEditor>();
			Weigh(editor, 1, 2);

			Ui.Run(() => ((ComboBox)Ui.Find(editor, "ctlManualFunction")).SelectedIndex = function);
			Assert.Equal(top, Values(composite)[0][9], 3);
			Assert.Equal(0f, Values(composite)[9][0], 3);
		}

		[Theory]
		[InlineData("chkFill9999", 0)]
		[InlineData("chkFillNoData", 1)]
		public void CompositeFillsMissingDataOfAnInputWhenTicked(string fill, int column)
		{
			DataLayerItem composite = Composite("east.tif", "gaps.tif");
			CompositeEditor editor = Editor<CompositeEditor>();
			Weigh(editor, 1, 1);
			// Written as not >= 0 so that a NaN result passes as well as a negative one.
			Assert.False(Values(composite)[0][column] >= 0);

			Ui.Run(() => ((CheckBox)Ui.Find(editor, fill)).Checked = true);
			// Once filled, the gaps input adds nothing in row 0 and east scales as (x + 0.5 − 0.5)
			// / 9, so column 0 gives 0 and column 1 gives 1/9.
			Assert.Equal(column / 9f, Values(composite)[0][column], 3);
		}

		[Fact]
		public void CompositeClassCountSpreadsCustomSplitsOverTheLayersRange()
		{
			DataLayerItem composite = Composite("height.tif");
			CompositeEditor editor = Editor<CompositeEditor>();
			// Ticks the only input, height.tif, before it is weighted.
			Ui.Run(() => Ui.Find(editor, "ctlWeightingPanel").Controls.OfType<CheckBox>().First().Checked = true);
			Weigh(editor, 1);
			// Typing 103 into the second box right of 150 pixels sets a split by hand, which
			// switches the layer to custom distribution.
			Ui.Run(() => Type(Ui.Find(editor, "binGroupBox").Controls.OfType<TextBox>().Where(t => t.Left > 150).ElementAt(1), "103"));
			Assert.Equal(DistributionMode.Custom, composite.DistributionMode);

			// Height runs from 100.5 to 109.5 across row 0; after index 2 the custom splits spread
			// over that range into the four classes expected.
			Ui.Run(() => ((ComboBox)Ui.Find(editor, "ctlBinCount")).SelectedIndex = 2);
			Assert.Equal(new byte[] { 1, 1, 1, 2, 2, 3, 3, 4, 4, 4 }, Classes(composite)[0]);
		}

		[Fact]
		public void DraggingAClassSplitOnTheHistogramMovesTheNearestSplit()
		{
			DataLayerItem composite = Composite("east.tif", "north.tif");
			CompositeEditor editor = Editor<CompositeEditor>();
			Weigh(editor, 1, 2);
			Ui.Run(() =>
			{
				TextBox[] from = Ui.Find(editor, "binGroupBox").Controls.OfType<TextBox>().Where(t => t.Left > 150).ToArray();
				// The two splits are typed 0.01 apart, so the drag below must choose the nearer
				// one.
				Type(from[1], "1.5");
				Type(from[2], "1.51");
			});

			Ui.Run(() =>
			{
				Control histogram = Ui.Find(editor, "binContinuous1");
				// The control holds the mouse capture while the press and move are sent, as during
				// a held drag.
				histogram.Capture = true;
				// The press is at half the width and the move at a fifth. The expected 0.6 for
				// split 0, with 1.51 unchanged, fits a scale of 0 to 3 across the width, where 3 /
				// 5 = 0.6.
				Ui.Mouse(histogram, "OnMouseDown", histogram.Width / 2, 10);
				Ui.Mouse(histogram, "OnMouseMove", histogram.Width / 5, 10);
				histogram.Capture = false;
			});
			Assert.Equal(0.6f, composite.ClassSplits[0], 1);
			Assert.Equal(1.51f, composite.ClassSplits[1], 3);

			Ui.Run(() =>
			{
				// Attaching the composite to a fresh histogram and then detaching it must not
				// throw before disposal.
				BinContinuous histogram = new BinContinuous();
				histogram.LayerItem = composite;
				histogram.LayerItem = null;
				histogram.Dispose();
			});
		}

		[Fact]
		public void CompositeWeighsByAhpPairwiseComparison()
		{
			string mcas = Project();
			DataLayerItem east = Drop(new PrimaryItem(Primary(mcas, "east.tif")));
			Drop(new PrimaryItem(Primary(mcas, "north.tif")));
			DataLayerItem composite = Drop(new DragCombinerFactory(new CompositeFactory(Pane)));
			CompositeEditor editor = Editor<CompositeEditor>();
			Ui.Run(() =>
			{
				((RadioButton)Ui.Find(editor, "radioAHPWeighting")).Checked = true;
				foreach (CheckBox input in Ui.Find(editor, "ctlWeightingPanel").Controls.OfType<CheckBox>())
					input.Checked = true;
			});

			Ui.Answer<AHPEditorDlg>(d =>
			{
				// Presses the grid at (116, 92) and sets index 10 in the comparison list; the
				// expected weights 0.75 and 0.25 are a 3 to 1 ratio in favour of east, summing to
				// 1.
				Ui.Mouse(Ui.Find(d, "ahpGrid1"), "OnMouseDown", 80 + 24 + 12, 80 + 12);
				((ComboBox)Ui.Find(d, "cmbWeighting")).SelectedIndex = 10;
				Ui.Click(d, "btnOK");
			});
			// btnAHPEdit opens the dialog of the chosen weighting method, here the AHP editor
			// answered above.
			Ui.Run(() => Ui.Click(editor, "btnAHPEdit"));
			Assert.Equal(east, composite.Weighting[0].Layer);
			Assert.Equal(new[] { 0.75f, 0.25f }, composite.Weighting.Select(w => w.Weight).ToArray());
		}

		[Fact]
		public void CompositeFunctionFromTheFunctionEditorGivesItsValues()
		{
			DataLayerItem composite = Composite("east.tif", "north.tif");
			CompositeEditor editor = Editor<CompositeEditor>();
			Ui.Run(() => ((RadioButton)Ui.Find(editor, "radioFunctionWeighting")).Checked = true);

			Ui.Answer<FunctionEditorDlg>(d =>
			{
				// The expected values fit {east} as the raw value and [north] scaled over its
				// range to 0..1: at [0][9] 9.5 − 2 × 1 = 7.5, and at [9][0] 0.5 − 2 × 0 = 0.5.
				Ui.Find(d, "txtFunction").Text = "{east} - 2 * [north]";
				Ui.Click(d, "btnOK");
			});
			Ui.Run(() => Ui.Click(editor, "btnAHPEdit"));
			Assert.Equal(CompositeMethod.Function, composite.CompositeMethod);
			Assert.Equal(7.5f, Values(composite)[0][9], 3);
			Assert.Equal(0.5f, Values(composite)[9][0], 3);
		}

		[Fact]
		public void SensitivityTestAddsAVariantWithItsWeightShiftedAndTheLayersFunction()
		{
			DataLayerItem composite = Composite("east.tif", "north.tif");
			CompositeEditor editor = Editor<CompositeEditor>();
			Weigh(editor, 2, 4);
			Ui.Run(() => ((ComboBox)Ui.Find(editor, "ctlManualFunction")).SelectedIndex = (int)Evaluate.CompositeFunction.Multiplication);

			Ui.Answer<SensitivityTestDlg>(d =>
			{
				foreach (CheckBox input in Ui.Find(d, "panel1").Controls.OfType<CheckBox>())
					input.Checked = true;
				// OK is posted so that this callback returns first; the result dialog it leads to
				// is answered by the next Answer.
				d.BeginInvoke((MethodInvoker)(() => Ui.Click(d, "btnOK")));
			});
			Ui.Answer<SensitivityTestResultDlg>(d => d.BeginInvoke((MethodInvoker)delegate
			{
				Control maps = Ui.Find(d, "pic");
				// Presses the map in the third column and second row, each map step being a third
				// of the size less 30 pixels, 6 pixels into the map.
				Ui.Mouse(maps, "OnMouseDown", 30 + 2 * ((maps.Width - 30) / 3) + 6, (maps.Height - 30) / 3 + 6);
			}));
			// Yes answers the message that follows, adding the picked variant as a new layer.
			Ui.AnswerMessage(DialogResult.Yes);
			Ui.Run(() => Ui.Click(editor, "btnAHPEdit"));

			DataLayerItem copy = Ui.Run(() => Pane.Project.Layers.Last());
			Assert.NotSame(composite, copy);
			Assert.Equal(Evaluate.CompositeFunction.Multiplication, copy.ManualCompositeFunction);
			// The copy keeps multiplication; its expected top of 3 × 4 = 12 shows the picked
			// variant's east weight shifted from 2 to 3, with north still at 4.
			Assert.Equal(3f * 4f, Values(copy)[0][9], 3);
		}

		[Fact]
		public void ReclassMapsTheClassesOfItsSourceToNewClassesInTheEditor()
		{
			string mcas = Project();
			Drop(new ClassifiedItem(Classified(mcas, "soil.tif")));
			DataLayerItem reclass = Drop(new DragCombinerFactory(new ReclassFactory()));
			Assert.Equal(DataLayerType.ReclassLayer, reclass.Type);

			CategoricalEditor editor = Editor<CategoricalEditor>();
			// Index 0 picks soil.tif, the only layer besides the reclass, as the source.
			Ui.Run(() => ((ComboBox)Ui.Find(editor, "cmbSource")).SelectedIndex = 0);
			Ui.Run(() =>
			{
				// Picks class 3, then clicks the last swatch, Clay, so Clay maps to 3 while Sand
				// keeps 1; [0][0] lies in the Sand top half and [9][9] in Clay.
				PickClass(Ui.Find(editor, "binPalette1"), 3, reclass.BinCount);
				Control panel = Ui.Find(editor, "ctlCategoryPanel");
				Assert.Equal(new[] { "Sand", "Clay" }, panel.Controls.OfType<TextBox>().Select(t => t.Text).ToArray());
				Ui.Call(panel.Controls.OfType<PictureBox>().Last(), "OnClick", EventArgs.Empty);
			});
			byte[][] classes = Classes(reclass);
			Assert.Equal(1, classes[0][0]);
			Assert.Equal(3, classes[9][9]);
		}

		[Fact]
		public void MultiWayMasksTheCellsWhoseLayersLieWithinTheirClassBounds()
		{
			string mcas = Project();
			Drop(new PrimaryItem(Primary(mcas, "east.tif")));
			Drop(new PrimaryItem(Primary(mcas, "north.tif")));
			DataLayerItem multi = Drop(new DragCombinerFactory(new MultiWayFactory()));
			MultiWayEditor editor = Editor<MultiWayEditor>();
			Ui.Run(() =>
			{
				CheckedListBox inputs = (CheckedListBox)Ui.Find(editor, "ctlLayers");
				inputs.SetItemChecked(0, true);
				inputs.SetItemChecked(1, true);
				Control chart = Ui.Find(editor, "ctlMultiWay");
				// The chart is painted first, so the outer points read next are the ones it drew.
				chart.Refresh();
				PointF outer = ((PointF[])Ui.Get(chart, "m_OuterPoints"))[0];
				// Presses the first outer point and drags it to the right edge at mid height.
				Ui.Mouse(chart, "OnMouseDown", (int)outer.X, (int)outer.Y);
				Ui.Mouse(chart, "OnMouseMove", chart.Width - 1, chart.Height / 2);
				Ui.Mouse(chart, "OnMouseUp", chart.Width - 1, chart.Height / 2);
			});
			byte[][] all = Classes(multi);
			// [5][9] meets both layers' bounds, [5][1] and [0][9] meet one each and [0][0] meets
			// neither, so all masks only the first.
			Assert.Equal(new byte[] { 2, 1, 1, 1 }, new[] { all[5][9], all[5][1], all[0][9], all[0][0] });

			// A press on the conjunction control switches to any, which masks every cell meeting
			// at least one bound.
			Ui.Run(() => Ui.Mouse(Ui.Find(editor, "ctlMaskConjunction"), "OnMouseDown", 40, 10));
			byte[][] any = Classes(multi);
			Assert.Equal(new byte[] { 2, 2, 2, 1 }, new[] { any[5][9], any[5][1], any[0][9], any[0][0] });
		}

		[Fact]
		public void OverlayDroppedOnThePaneWritesItsDistanceRasterAndAddsItAsALayer()
		{
			string mcas = Project();
			string roads = Path.Combine(Path.GetDirectoryName(mcas), "Data", "Overlay", "roads");
			// A single road point at the grid's top-left corner, 500000, 6000000.
			Data.Shapefile(Path.Combine(roads, "roads.shp"), 1, new[] { 500000.0, 6000000.0 });
			Drop(new ClassifiedItem(Classified(mcas, "soil.tif")));

			// Both dialogs of the overlay drop are answered with OK, and the raster is then
			// expected as roads range.tif under Primary.
			Ui.Answer<DropOverlayDlg>(d => Ui.Click(d, "btnOK"));
			Ui.Answer<SaveLayer>(d => Ui.Click(d, "btnOK"));
			DataLayerItem range = Drop(new OverlayItem("roads", roads));
			string tif = Primary(mcas, "roads range.tif");
			Assert.Equal(tif, range.SourcePath);
			// The raster's .tip is written beside it.
			Assert.True(File.Exists(Path.ChangeExtension(tif, ".tip")));
			// The project now holds soil and the distance raster.
			Assert.Equal(2, Ui.Run(() => Pane.Project.Layers.Count));
			int width, height;
			DataLayerItem.GetLayerSize(range.DataPtr, out width, out height);
			Assert.Equal(new[] { 10, 10 }, new[] { width, height });
			float[][] distances = Values(range);
			// Distances fit the cells' top-left corners: [0][0] is on the point, and [4][3] lies
			// 300 m east and 400 m south, so √(300² + 400²) = 500.
			Assert.Equal(0f, distances[0][0], 1);
			Assert.Equal(500f, distances[4][3], 1);

			Ui.Run(() =>
			{
				PRITAVIO.Controls.ClassSplitter rows = new PRITAVIO.Controls.ClassSplitter();
				// The same layer is set twice; the count must show the second set added no rows,
				// five controls per class.
				rows.Layer = range;
				rows.Layer = range;
				Assert.Equal(5 * range.BinCount, rows.Controls.Count);
				rows.Layer = null;
				rows.Dispose();
			});
		}

		[Fact]
		public void UserLayerIsPaintedAndFilledFromRegionsAndKeepsItsClassesInTheProject()
		{
			string mcas = Project();
			Drop(new ClassifiedItem(Classified(mcas, "soil.tif")));
			Ui.Answer<NewPaintDlg>(d =>
			{
				Ui.Find(d, "txtFilename").Text = "painted";
				Ui.Click(d, "btnOK");
			});
			Ui.LayerMenu("New User Layer...");
			// New User Layer selects the layer it creates.
			DataLayerItem user = Ui.Run(() => Pane.SingleSelectedLayer);
			Assert.Equal(DataLayerType.UserLayer, user.Type);

			// Mask index 0 is regions.tif, and the last region's class choice is set to index 1.
			Ui.Answer<RegionFiller>(f =>
			{
				((ComboBox)Ui.Find(f, "cmbMask")).SelectedIndex = 0;
				((ComboBox)Ui.Find(f, "pnlRegions").Controls.OfType<ComboBox>().Last()).SelectedIndex = 1;
				Ui.Click(f, "btnOK");
			});
			// Posted with BeginInvoke so that the steps run after the dialog has shown, inside its
			// modal loop.
			Ui.Answer<EditPaintDlg>(d => d.BeginInvoke((MethodInvoker)delegate
			{
				Control tools = Ui.Find(d, "paintToolPalette1"), picture = Ui.Find(d, "picLayer");
				Ui.Click(tools, "btnFill");
				// The fill tool and class 2 of two are picked before the picture is clicked.
				PickClass(Ui.Find(d, "binPalette1"), 2, 2);
				Ui.Mouse(tools, "OnMouseDown", 16, 16);
				picture.Refresh();
				// Half a cell of the ten across the picture, after its 2 border pixels, puts the
				// click near the centre of cell [0][0].
				int cell = (picture.Width - 2) / 20;
				Ui.Mouse(picture, "OnMouseDown", cell, cell);
				Ui.Mouse(picture, "OnMouseUp", cell, cell);
				Ui.Click(d, "btnSave");
			}));
			Ui.Run(() => Ui.Click(Editor<PaintEditor>(), "btnEdit"));
			byte[][] painted = Classes(user);
			// Row 0 has class 2 only in the clicked cell, and row 9 has it over the west half, x <
			// 5, the West region of regions.tif.
			Assert.Equal(new byte[] { 2, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, painted[0]);
			Assert.Equal(new byte[] { 2, 2, 2, 2, 2, 1, 1, 1, 1, 1 }, painted[9]);

			Ui.Run(() => Ui.Menu(Ui.Window, "File", "Save"));
			// Saving and reopening the project must keep the user layer's classes cell for cell.
			Ui.Open(mcas);
			// Single also proves the reopened project holds exactly one user layer.
			Assert.Equal(painted, Classes(Ui.Run(() => Pane.Project.Layers.Single(l => l.Type == DataLayerType.UserLayer))));

			// Cleared classes have no names: the saved paint's log names them by number.
			Ui.Select(Ui.Run(() => Pane.Project.Layers.First()));
			Ui.Answer<NewPaintDlg>(d =>
			{
				Ui.Find(d, "txtFilename").Text = "cleared";
				((CheckBox)Ui.Find(d, "chkClearExisting")).Checked = true;
				Ui.Click(d, "btnOK");
			});
			Ui.LayerMenu("New User Layer...");
			Ui.Answer<EditPaintDlg>(d => d.BeginInvoke((MethodInvoker)(() => Ui.Click(d, "btnSave"))));
			Ui.Run(() => Ui.Click(Editor<PaintEditor>(), "btnEdit"));
			Assert.Contains("name=\"Class 2\"", File.ReadAllText(Path.ChangeExtension(Classified(mcas, "cleared.tif"), ".xml")));
		}


		// ---- The project, the pane and the editors ----

		/// <summary>
		/// A project of 10 x 10 rasters of 100 m cells: Primary/east.tif is x + 0.5 and north.tif
		/// 9.5 - y (five even classes: two columns or rows each); height.tif 100.5 + x; gaps.tif
		/// y + 0.5 but -9999 in column 0 and no data in column 1; landcover.tif the whole
		/// numbers 10 (west half) and 20; Classified/soil.tif classes 1 (top half) and 2, named Sand
		/// and Clay; Mask/regions.tif regions 1 (West, x &lt; 5) and 2 (East). It is opened empty.
		/// </summary>
		static string Project()
		{
			string mcas = Data.ProjectFolder();
			string data = Path.Combine(Path.GetDirectoryName(mcas), "Data");
			Data.Raster(Path.Combine(data, "Primary", "east.tif"), 10, 10, (x, y) => x + 0.5f);
			Data.Raster(Path.Combine(data, "Primary", "north.tif"), 10, 10, (x, y) => 9.5f - y);
			Data.Raster(Path.Combine(data, "Primary", "landcover.tif"), 10, 10, (x, y) => x < 5 ? 10 : 20);
			Data.Raster(Path.Combine(data, "Primary", "height.tif"), 10, 10, (x, y) => 100.5f + x);
			Data.Raster(Path.Combine(data, "Primary", "gaps.tif"), 10, 10, (x, y) => x == 0 ? -9999 : x == 1 ? -1 : y + 0.5f, -1);
			Data.Classes(Path.Combine(data, "Classified", "soil.tif"), 10, 10, (x, y) => y < 5 ? 1 : 2);
			// Class elements go in order, so Sand is class 1 and Clay is class 2.
			File.WriteAllText(Path.Combine(data, "Classified", "soil.xml"), "<classified-data float-data=\"false\">" +
				"<class name=\"Sand\" color=\"230,200,120\" /><class name=\"Clay\" color=\"120,80,40\" /></classified-data>");
			Data.Classes(Path.Combine(data, "Mask", "regions.tif"), 10, 10, (x, y) => x < 5 ? 1 : 2);
			File.WriteAllText(Path.Combine(data, "Mask", "regions.txt"), "1=West\n2=East\n");
			Ui.Open(Data.Project(mcas));
			return mcas;
		}

		/// <summary>Opens a new project, drops the primaries named and then a composite; returns the composite.</summary>
		static DataLayerItem Composite(params string[] primaries)
		{
			string mcas = Project();
			foreach (string name in primaries)
				Drop(new PrimaryItem(Primary(mcas, name)));
			return Drop(new DragCombinerFactory(new CompositeFactory(Pane)));
		}

		static string Primary(string mcas, string name)
		{
			return Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary", name);
		}

		static string Classified(string mcas, string name)
		{
			return Path.Combine(Path.GetDirectoryName(mcas), "Data", "Classified", name);
		}

		static VisualPane Pane
		{
			get { return Ui.Window.Pane; }
		}

		/// <summary>
		/// Drops what a popup or toolbar button drags onto the pane, each drop 220 pixels right of
		/// the last one's layer; returns the layer the drop selected.
		/// </summary>
		static DataLayerItem Drop(object item)
		{
			// Each drop goes 220 pixels further right for every layer already present: 120 for the
			// first, 340 for the second, 560 for the third.
			return Ui.Drop(item, new Point(120 + 220 * Ui.Run(() => Pane.Project.Layers.Count), 120));
		}

		/// <summary>The editor the property panel shows for the selected layer.</summary>
		static T Editor<T>() where T : Control
		{
			// Single fails the test if the window holds no editor of that type or several.
			return Ui.Run(() => All<T>(Ui.Window).Single());
		}

		static IEnumerable<T> All<T>(Control parent) where T : Control
		{
			// Walks depth first, yielding a match before searching inside it, so nested matches
			// are found too.
			foreach (Control child in parent.Controls)
			{
				if (child is T)
					yield return (T)child;
				foreach (T inner in All<T>(child))
					yield return inner;
			}
		}

		/// <summary>
		/// Types the weights into the composite editor's weight boxes, one a layer in the order
		/// listed, and waits for the editor to apply them (a second after the last key).
		/// </summary>
		static void Weigh(CompositeEditor editor, params float[] weights)
		{
			Ui.Run(() =>
			{
				// Boxes are taken in panel order to match the weights given; extra boxes keep
				// their text.
				TextBox[] boxes = Ui.Find(editor, "ctlWeightingPanel").Controls.OfType<TextBox>().ToArray();
				for (int i = 0; i < weights.Length; i++)
					boxes[i].Text = weights[i].ToString();
			});
			// reweightBox is null once the typed weights have been applied to the layer.
			Ui.WaitFor(() => Ui.Get(editor, "reweightBox") == null);
		}

		/// <summary>The layer's classes on the 10 x 10 grid of the project's rasters, by row.</summary>
		static byte[][] Classes(DataLayerItem layer)
		{
			return Ui.Run(() =>
			{
				// The layer is sampled over Bounds at 10 x 10, matching the project's rasters cell
				// for cell, and read row by row.
				Evaluate.ClassifiedDataProvider data = layer.ClassifiedData(Bounds, 10, 10, null);
				return Enumerable.Range(0, 10).Select(y => { byte[] row = new byte[10]; data.GetRow(y, row); return row; }).ToArray();
			});
		}

		/// <summary>The layer's values (before classes) on the 10 x 10 grid of the project's rasters.</summary>
		static float[][] Values(DataLayerItem layer)
		{
			return Ui.Run(() =>
			{
				Evaluate.FloatDataProvider data = layer.RawCompositeInput(Bounds, 10, 10, null);
				return Enumerable.Range(0, 10).Select(y => { float[] row = new float[10]; data.GetRow(y, row); return row; }).ToArray();
			});
		}

		static double[] Bounds
		{
			// Left, top, right, bottom in metres: 1000 m over 10 cells makes each cell 100 m, and
			// row 0 is the northern one.
			get { return new double[] { 500000, 6000000, 501000, 5999000 }; }
		}

		/// <summary>
		/// Writes an ArcInfo binary grid folder of whole numbers (uncompressed, one tile, the
		/// statistics without a deviation) on the 10 x 10 grid of the project's rasters.
		/// </summary>
		static string Grid(string folder, Func<int, int, int> value)
		{
			Directory.CreateDirectory(folder);
			byte[] header = new byte[308];
			System.Text.Encoding.ASCII.GetBytes("GRID1.2").CopyTo(header, 0);
			// Pairs of offset and value: each value is written big-endian at its offset, e.g. 10
			// at 296 and at 304.
			int[] words = { 16, 1, 20, 1, 288, 1, 292, 1, 296, 10, 300, 1, 304, 10 };
			for (int i = 0; i < words.Length; i += 2)
				Data.BigEndian(words[i + 1]).CopyTo(header, words[i]);
			Data.BigEndian(100.0).CopyTo(header, 256);
			Data.BigEndian(100.0).CopyTo(header, 264);
			File.WriteAllBytes(Path.Combine(folder, "hdr.adf"), header);
			// The same extent as Bounds, with the low y before the high one.
			File.WriteAllBytes(Path.Combine(folder, "dblbnd.adf"),
				new[] { 500000.0, 5999000.0, 501000.0, 6000000.0 }.SelectMany(Data.BigEndian).ToArray());
			// Cell i is column i % 10 and row i / 10: i = 23 gives column 3, row 2.
			int[] values = Enumerable.Range(0, 100).Select(i => value(i % 10, i / 10)).ToArray();
			File.WriteAllBytes(Path.Combine(folder, "sta.adf"),
				new double[] { values.Min(), values.Max(), values.Average(), 0 }.SelectMany(Data.BigEndian).ToArray());
			// Each value takes four big-endian bytes, 400 for the tile.
			byte[] tile = values.SelectMany(Data.BigEndian).ToArray();
			byte[] magic = { 0, 0, 0x27, 0x0A, 0xFF, 0xFF, 0xFC, 0x14 };
			// The record follows the 100-byte head (8 + 92) as a 2-byte length in 16-bit words,
			// 400 / 2 = 200, then the values.
			byte[] cells = magic.Concat(new byte[92]).Concat(new[] { (byte)0, (byte)(tile.Length / 2) }).Concat(tile).ToArray();
			// Offset 24 holds the file's length in 16-bit words: (100 + 2 + 400) / 2 = 251.
			Data.BigEndian(cells.Length / 2).CopyTo(cells, 24);
			File.WriteAllBytes(Path.Combine(folder, "w001001.adf"), cells);
			// The index points at the record: offset 50 words, i.e. 100 bytes where the record
			// starts, and length 200 words; its own length is (100 + 8) / 2 = 54 words.
			byte[] index = magic.Concat(new byte[92]).Concat(Data.BigEndian(50)).Concat(Data.BigEndian(tile.Length / 2)).ToArray();
			Data.BigEndian(index.Length / 2).CopyTo(index, 24);
			File.WriteAllBytes(Path.Combine(folder, "w001001x.adf"), index);
			return folder;
		}

		/// <summary>Clicks the swatch of the class on a palette of count classes.</summary>
		static void PickClass(Control palette, int bin, int count)
		{
			// Swatches split the width less 4 pixels, capped at the height less 4: width 204,
			// height 30 and count 5 give min(26, 40) = 26.
			int swatch = Math.Min(palette.Height - 4, (palette.Width - 4) / count);
			// Clicks the middle of swatch bin: for bin 2 and a swatch of 26, x = 2 + 26 + 13 = 41.
			Ui.Mouse(palette, "OnMouseDown", 2 + swatch * (bin - 1) + swatch / 2, palette.Height / 2);
		}

		/// <summary>Types the text into the box a key at a time.</summary>
		static void Type(TextBox box, string text)
		{
			// Each prefix is set in turn (1, 10, 103), so the box's change handlers run as they
			// would for typed keys.
			for (int i = 1; i <= text.Length; i++)
				box.Text = text.Substring(0, i);
		}
	}
}
