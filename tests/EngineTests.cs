/*
 * Exercises the native raster, mask, bitmap, overlay and projection calls declared on
 * DataLayerItem, plus the classes built on them, against small rasters, shapefiles and DBF tables
 * written into the temp folder. Each test writes its inputs first and then drives the engine
 * inside Ui.Run. Cell values are read back as space-separated strings, so a whole expected row can
 * be compared in one assertion. The current mask and the coordinate transform projection are
 * engine-wide state, so every test that sets them resets them in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using PRITAVIO.Data;
using PRITAVIO.Evaluate;
using PRITAVIO.Model;
using Xunit;

namespace PRITAVIO.Tests
{
	/// <summary>
	/// The native engine through DataLayerItem's declarations of it, and the classes that use it, on
	/// rasters the tests write.
	/// </summary>
	public class EngineTests
	{
		const float NaN = float.NaN;
		/// <summary>
		/// One project shared by all tests, stored in the temp folder; the DataLayerItem
		/// constructors below require it.
		/// </summary>
		static readonly Project s_Project = new Project(Path.Combine(Ui.TempFolder(), "engine.mcas"));

		static string Floats(float[] values)
		{
			// Invariant culture keeps the decimal point a '.' on every machine, so strings such as
			// "10.5" match.
			return string.Join(" ", values.Select(v => v.ToString(System.Globalization.CultureInfo.InvariantCulture)));
		}

		static string FloatRow(IntPtr layer, int row)
		{
			int width, height;
			// The row length comes from the layer's own width, so callers pass only the layer and
			// the row.
			DataLayerItem.GetLayerSize(layer, out width, out height);
			float[] values = new float[width];
			DataLayerItem.LayerGetFloatRow(layer, row, values);
			return Floats(values);
		}

		static string ByteRow(IntPtr layer, int row)
		{
			int width, height;
			DataLayerItem.GetLayerSize(layer, out width, out height);
			byte[] values = new byte[width];
			DataLayerItem.LayerGetByteRow(layer, row, values);
			return string.Join(" ", values);
		}

		static string Classes(string name, int[][] rows)
		{
			// The width is taken from the first row, so every row must be the same length; the
			// lambda indexes rows[y][x].
			return Data.Classes(Path.Combine(Ui.TempFolder(), name), rows[0].Length, rows.Length, (x, y) => rows[y][x]);
		}

		[Fact]
		public void GeoTiffOpensWithItsGridProjectionAndNoData()
		{
			// Each cell is x + 10y + 0.5, except cell (2,1), which is -9999. Row 1 is therefore
			// 10.5, 11.5, -9999.
			string path = Data.Raster(Path.Combine(Ui.TempFolder(), "slope.tif"), 3, 2, (x, y) => x == 2 && y == 1 ? -9999 : x + 10 * y + 0.5f);
			Ui.Run(() =>
			{
				IntPtr layer = DataLayerItem.OpenDataLayer(path);
				int width, height;
				DataLayerItem.GetLayerSize(layer, out width, out height);
				Assert.Equal(new[] { 3, 2 }, new[] { width, height });
				double[] transform = new double[6];
				DataLayerItem.GetLayerAffineTransform(layer, transform);
				Assert.Equal(Data.Transform(), transform);
				// Three columns span 500000 to 500300 and two rows span 6000000 down to 5999800,
				// so each cell is 100 units on a side.
				Assert.Equal(new double[] { 500000, 6000000, 500300, 5999800 }, DataLayerItem.CalcDataGeoBounds(layer));
				StringBuilder projection = new StringBuilder(2048);
				DataLayerItem.GetLayerProjection(layer, projection);
				Assert.Contains("\"28355\"", projection.ToString());
				Assert.Equal(-9999f, DataLayerItem.LayerGetNoData(layer));
				Assert.Equal("10.5 11.5 -9999", FloatRow(layer, 1));
				DataLayerItem.LayerDispose(layer);
			});
		}

		[Theory]
		[InlineData(0, true, false, -999f, "1.5 2.25 -999 -9999|10 20 30 40")]
		[InlineData(1, true, false, -999f, "1.5 2.25 -999 -9999|10 20 30 40")]
		[InlineData(0, true, true, -999f, "15 22 -999 -9999|100 200 300 400")]
		[InlineData(0, false, false, 0f, "1 2 0 254|2 3 4 5")]
		[InlineData(1, false, false, -999f, "1 2 0 254|2 3 4 5")]
		public void ExportedLayerReadsBackWithItsGrid(int format, bool exportValues, bool asInt, float noData, string rows)
		{
			// With splits 2, 15, 25, 35 the class export maps 1.5→1, 2.25→2, 10→2, 20→3, 30→4 and
			// 40→5, and the two no-data cells become 0 and 254. With asInt and a factor of 10, 1.5
			// becomes 15 and 2.25 becomes 22.
			float[] cells = { 1.5f, 2.25f, -9999, -9998, 10, 20, 30, 40 };
			string source = Data.Raster(Path.Combine(Ui.TempFolder(), "rain.tif"), 4, 2, (x, y) => cells[4 * y + x]);
			string path = Path.Combine(Ui.TempFolder(), format == 1 ? "rain.flt" : "rain.tif");
			Ui.Run(() =>
			{
				DataLayerItem layer = new DataLayerItem(s_Project, DataLayerItem.OpenDataLayer(source), source, DataLayerType.ContinuousData);
				layer.DistributionMode = DistributionMode.Custom;
				layer.ClassSplits = new float[] { 2, 15, 25, 35 };
				Assert.True(layer.Save(null, format, path, exportValues, asInt, 10, layer, false, 0));
				IntPtr saved = DataLayerItem.OpenDataLayer(path);
				double[] transform = new double[6];
				DataLayerItem.GetLayerAffineTransform(saved, transform);
				Assert.Equal(Data.Transform(), transform);
				Assert.Equal(noData, DataLayerItem.LayerGetNoData(saved));
				Assert.Equal(rows, FloatRow(saved, 0) + "|" + FloatRow(saved, 1));
				DataLayerItem.LayerDispose(saved);
			});
		}

		[Theory]
		[InlineData(5, 0, 1, 1, 1)]
		[InlineData(5, 1, 0.5f, 0, 0)]
		[InlineData(5, -2, 1, 1, 0)]
		[InlineData(5, 250, 1, 1, 0)]
		[InlineData(150, 0, 1, 0, 1)]
		[InlineData(0, 0, 1, 0, 0)]
		public void WholeValuesMakeALayerCategorical(int count, float first, float step, int categorical, int loose)
		{
			// The first count cells run first, first+step, …, and are followed by -9999, -9998 and
			// 0.5. For example, count 5 and first -2 give -2..2: categorical but not loose.
			// Starting at 250 gives the same result. 150 whole values are loose only, and a step
			// of 0.5 is neither.
			string path = Data.Raster(Path.Combine(Ui.TempFolder(), "zones.tif"), count + 3, 1,
				(x, y) => x < count ? first + step * x : new[] { -9999f, -9998f, 0.5f }[x - count], 0.5f);
			Ui.Run(() =>
			{
				IntPtr layer = DataLayerItem.OpenDataLayer(path);
				Assert.Equal(categorical, DataLayerItem.LayerIsCategorical(layer));
				Assert.Equal(loose, DataLayerItem.LayerIsCategoricalLoose(layer));
			});
		}

		[Fact]
		public void MarkingClassifiedDataTurnsValuesIntoClasses()
		{
			string path = Data.Raster(Path.Combine(Ui.TempFolder(), "soils.tif"), 8, 1, (x, y) => new[] { 1, 2.4f, 2.6f, -9999, -9998, -1, 300, -3 }[x], -1);
			// LayerMarkClassifiedData is not public, so it is reached through reflection with
			// Ui.Any.
			MethodInfo mark = typeof(DataLayerItem).GetMethod("LayerMarkClassifiedData", Ui.Any);
			Ui.Run(() =>
			{
				IntPtr layer = DataLayerItem.OpenDataLayer(path);
				// The byte view rounds 2.4 to 2 and 2.6 to 3, and maps -9999 and -9998 to 255 and
				// 254. The values -1, 300 and -3 become 0.
				Assert.Equal("1 2 3 255 254 0 0 0", ByteRow(layer, 0));
				mark.Invoke(null, new object[] { layer });
				// Marking rewrites the floats in place: 255 and 254 read back as -9999 and -9998,
				// and the layer's no-data becomes 0.
				Assert.Equal("1 2 3 -9999 -9998 0 0 0", FloatRow(layer, 0));
				Assert.Equal(0f, DataLayerItem.LayerGetNoData(layer));
			});
		}

		/// <summary>A user layer built as New User Layer builds it, with two rows of classes.</summary>
		static DataLayerItem UserLayer(byte[] first, byte[] second)
		{
			DataLayerItem layer = new DataLayerItem(s_Project, DataLayerType.UserLayer);
			layer.BinCount = 3;
			// Gives the user layer a classified buffer on the shared test grid, first.Length cells
			// wide and two rows high, before rows are written.
			DataLayerItem.LayerRecreateBin(layer.m_DataPtr, Data.Projection, Data.Transform(), first.Length, 2);
			DataLayerItem.LayerSetBinRow(layer.m_DataPtr, 0, first);
			DataLayerItem.LayerSetBinRow(layer.m_DataPtr, 1, second);
			return layer;
		}

		[Theory]
		[InlineData(1, 0, 10, 2, 0, "1 7 7 7|0 7 7 7")]
		[InlineData(1, 0, 10, 2, 1, "1 0 7 7|0 0 7 7")]
		[InlineData(1, 0, 10, 2, 2, "1 0 255 7|0 0 7 255")]
		[InlineData(-1, -1, 2, 2, 0, "7 0 255 2|0 0 3 255")]
		public void PaintingFillsTheRectangleWithinTheLayerAndTheClip(int x, int y, int w, int h, int clip, string rows)
		{
			Ui.Run(() =>
			{
				// Starting rows 1 0 255 2 / 0 0 3 255, painted with class 7. The clip mode decides
				// which cells survive: mode 0 overwrites all of them, mode 1 keeps 0 cells, and
				// mode 2 keeps both 0 and 255. The rectangle at (-1,-1) sized 2×2 reaches only
				// cell (0,0).
				DataLayerItem layer = UserLayer(new byte[] { 1, 0, 255, 2 }, new byte[] { 0, 0, 3, 255 });
				DataLayerItem.LayerFillRectClass(layer.m_DataPtr, x, y, w, h, 7, clip);
				// Reads the painted classes through the provider over the layer's full bounds at
				// its own 4×2 size, so each output cell is one layer cell.
				ClassifiedDataProvider data = layer.ClassifiedData(layer.GeoBounds(), 4, 2, null);
				byte[] first = new byte[4], second = new byte[4];
				data.GetRow(0, first);
				data.GetRow(1, second);
				Assert.Equal(rows, string.Join(" ", first) + "|" + string.Join(" ", second));
			});
		}

		[Fact]
		public void SavedUserLayerOpensWithTheSameClasses()
		{
			string path = Path.Combine(Ui.TempFolder(), "painted.tif");
			Ui.Run(() =>
			{
				DataLayerItem layer = UserLayer(new byte[] { 1, 0, 255, 2 }, new byte[] { 0, 3, 3, 255 });
				// Cell values 255 and 0 are included so the round trip shows that they survive
				// saving unchanged.
				Assert.True(DataLayerItem.SaveLayer(layer.m_DataPtr, path, false));
				IntPtr saved = DataLayerItem.OpenClassifiedLayer(path);
				Assert.Equal("1 0 255 2|0 3 3 255", ByteRow(saved, 0) + "|" + ByteRow(saved, 1));
				double[] transform = new double[6];
				DataLayerItem.GetLayerAffineTransform(saved, transform);
				Assert.Equal(Data.Transform(), transform);
			});
		}

		/// <summary>
		/// Four by three grid of classes. Class 2 sits at (1,0) and (2,0), class 3 at (2,1), (3,1)
		/// and (3,2), and class 1 at (0,0) and (1,1).
		/// </summary>
		static readonly int[][] Landuse = { new[] { 1, 2, 2, 0 }, new[] { 0, 1, 3, 3 }, new[] { 0, 0, 0, 3 } };

		static int[] MaskBounds()
		{
			int left, top, width, height;
			bool set = DataLayerItem.GetCurrentMaskBounds(out left, out top, out width, out height);
			// Packed as {set, left, top, width, height}, so one Assert.Equal checks both whether a
			// mask exists and its extent.
			return new[] { set ? 1 : 0, left, top, width, height };
		}

		[Fact]
		public void CurrentMaskIsTheUnionOfTheChosenClasses()
		{
			string path = Classes("landuse.tif", Landuse);
			Ui.Run(() =>
			{
				IntPtr mask = DataLayerItem.OpenDataLayer(path);
				try
				{
					DataLayerItem.SetCurrentMask(mask, 2);
					Assert.Equal(new[] { 1, 1, 0, 2, 1 }, MaskBounds());
					DataLayerItem.UnionMask(mask, 3);
					// Adding class 3 to class 2 gives cells from column 1 to 3 and row 0 to 2, so
					// the bounds are left 1, top 0, 3 wide and 3 high.
					Assert.Equal(new[] { 1, 1, 0, 3, 3 }, MaskBounds());
					DataLayerItem.SetCurrentMask(mask, 1);
					Assert.Equal(new[] { 1, 0, 0, 2, 2 }, MaskBounds());
					DataLayerItem.SetCurrentMask(mask, 9);
					// A class with no cells still leaves a mask set, with zero size; only
					// ClearMask makes the flag 0.
					Assert.Equal(new[] { 1, 0, 0, 0, 0 }, MaskBounds());
					DataLayerItem.ClearMask();
					Assert.Equal(new[] { 0, 0, 0, 0, 0 }, MaskBounds());
				}
				finally
				{
					// The current mask is engine-wide state, so it is cleared even if an assertion
					// fails, to keep it out of later tests.
					DataLayerItem.ClearMask();
				}
			});
		}

		[Theory]
		[InlineData(false, new[] { 1, 0, 0, 3, 3 })]
		[InlineData(true, new[] { 1, 2, 0, 1, 1 })]
		public void MasksOfDifferentSizesCombineOnTheFirstMasksGrid(bool intersect, int[] bounds)
		{
			string landuse = Classes("landuse.tif", Landuse);
			// Three columns by five rows. On landuse's four-by-three grid, class 5 covers (2,0),
			// (2,1) and (0,2); its last two rows fall outside that grid.
			string zones = Classes("zones.tif", new[] { new[] { 0, 0, 5 }, new[] { 0, 0, 5 }, new[] { 5, 0, 0 }, new[] { 5, 5, 5 }, new[] { 5, 5, 5 } });
			Ui.Run(() =>
			{
				IntPtr first = DataLayerItem.OpenDataLayer(landuse), second = DataLayerItem.OpenDataLayer(zones);
				try
				{
					LayerMask result = new LayerMask(first, 2);
					if (intersect)
						result.IntersectMask(new LayerMask(second, 5));
					else
						result.UnionMask(second, 5);
					result.SetMask();
					Assert.Equal(bounds, MaskBounds());
				}
				finally
				{
					DataLayerItem.ClearMask();
				}
			});
		}

		static int Argb(Bitmap bitmap, int x, int y)
		{
			return bitmap.GetPixel(x, y).ToArgb();
		}

		[Fact]
		public void LayerBitmapDrawsClassColoursAndNoDataCells()
		{
			string path = Classes("soils.tif", new[] { new[] { 1, 2, 3, 0 }, new[] { -9998, -9999, 1, 2 } });
			VisualModel window = Ui.Window;
			Ui.Run(() =>
			{
				DataLayerItem.ClearOverlays();
				DataLayerItem layer = new DataLayerItem(s_Project, DataLayerItem.OpenClassifiedLayer(path), path, DataLayerType.DiskClassifiedData);
				layer.BinCount = 3;
				// A 4×2 layer drawn at 40×20 gives each cell 10×10 pixels, so pixel (5+10x, 5+10y)
				// samples cell (x,y).
				Bitmap bitmap = layer.GetBitmap(40, 20);
				Assert.Equal(new[] { 40, 20 }, new[] { bitmap.Width, bitmap.Height });
				int[] classes = { layer.Colors[0].ToArgb(), layer.Colors[1].ToArgb(), layer.Colors[2].ToArgb() };
				// Classes 1–3 take their bin colours. Class 0 and -9999 cells are transparent,
				// which is checked through the alpha byte (>> 24 gives 0). -9998 cells are drawn
				// in the fixed opaque colour 0xFFE0E0E0.
				Assert.Equal(new[] { classes[0], classes[1], classes[2], 0, unchecked((int)0xFFE0E0E0), 0, classes[0], classes[1] },
					new[] { Argb(bitmap, 5, 5), Argb(bitmap, 15, 5), Argb(bitmap, 25, 5), Argb(bitmap, 35, 5) >> 24,
						Argb(bitmap, 5, 15), Argb(bitmap, 15, 15) >> 24, Argb(bitmap, 25, 15), Argb(bitmap, 35, 15) });
			});
		}

		[Fact]
		public void BitmapShadesMaskedCellsAndDrawsOverlayPaths()
		{
			string folder = Path.Combine(Ui.TempFolder(), "road");
			// Shape type 3 is a polyline in the shapefile standard. The one line runs from x = -5
			// to x = 25 at y = 9.5, which is wider than the 20-pixel bitmap.
			Data.Shapefile(Path.Combine(folder, "road.shp"), 3, new double[] { -5, 9.5, 25, 9.5 });
			int blue = Color.Blue.ToArgb();
			Ui.Run(() =>
			{
				DataLayerItem.ClearOverlays();
				DataLayerItem.AddOverlay(DataLayerItem.OpenOverlay(folder), Color.Red.ToArgb());
				DataLayerItem.StartBuildClassifiedBitmap(20, 20);
				byte[] classes = Enumerable.Repeat((byte)1, 20).ToArray();
				// Every cell is class 1 (blue). The mask is 1 only in the left ten columns, so the
				// right half is expected to come out in the shaded 0xFFE0E0E0 colour.
				byte[] mask = Enumerable.Range(0, 20).Select(x => (byte)(x < 10 ? 1 : 0)).ToArray();
				for (int y = 0; y < 20; y++)
					DataLayerItem.AddClassifiedBitmapRow(classes, new[] { 0x00FFFFFF, blue }, mask, null, null);
				IntPtr hbitmap = DataLayerItem.CompleteBuildBitmap(0, 20, 1, -1);
				DataLayerItem.ClearOverlays();
				Bitmap bitmap = Image.FromHbitmap(hbitmap);
				Assert.Equal(new[] { blue, unchecked((int)0xFFE0E0E0), blue, unchecked((int)0xFFE0E0E0) },
					new[] { Argb(bitmap, 5, 5), Argb(bitmap, 15, 5), Argb(bitmap, 5, 15), Argb(bitmap, 15, 15) });
				// The red road must cross the whole width at row 10, including the edge columns 0
				// and 19.
				foreach (int x in new[] { 0, 5, 15, 19 })
				{
					Color c = bitmap.GetPixel(x, 10);
					Assert.True(c.R > 200 && c.G < 60 && c.B < 60, "overlay at " + x + " is " + c);
				}
			});
		}

		static List<double[]> ShapefileLines(string shp)
		{
			byte[] b = File.ReadAllBytes(shp);
			List<double[]> lines = new List<double[]>();
			// Follows the shapefile layout: a 100-byte file header, then records each made of an
			// 8-byte header and content whose big-endian length, at bytes 4–7, counts 16-bit
			// words; hence 8 + 2 × length bytes per record.
			for (int p = 100; p < b.Length; p += 8 + 2 * (b[p + 4] << 24 | b[p + 5] << 16 | b[p + 6] << 8 | b[p + 7]))
			{
				// Inside a polyline record, the part count sits 44 bytes from the record start and
				// the point count at 48. The part index array, 4 bytes per part, comes before the
				// x,y doubles.
				int parts = BitConverter.ToInt32(b, p + 44), count = BitConverter.ToInt32(b, p + 48);
				int at = p + 52 + 4 * parts;
				lines.Add(Enumerable.Range(0, 2 * count).Select(i => BitConverter.ToDouble(b, at + 8 * i)).ToArray());
			}
			return lines;
		}

		[Fact]
		public void OverlayGivesTheRoadsAsPathsAndTheTownsAsPoints()
		{
			string roads = Path.Combine(Path.GetDirectoryName(typeof(VisualModel).Assembly.Location), "Sample", "Data", "Overlay", "roads");
			string towns = Path.Combine(Ui.TempFolder(), "towns");
			Data.Shapefile(Path.Combine(towns, "towns.shp"), 1, new[] { 500100.5, 5999000.0 }, new[] { 501200.0, 5998500.25 });
			Data.Dbf(Path.Combine(towns, "towns.dbf"), new[] { "POP2006:N:8", "UCL_NAME:C:20" }, new[] { new[] { "1200", "Ashby" }, new[] { "560", "Burn Creek" } });
			Ui.Run(() =>
			{
				IntPtr overlay = DataLayerItem.OpenOverlay(roads);
				List<double[]> paths = new List<double[]>();
				for (IntPtr path = DataLayerItem.FirstOverlayPath(overlay); path != IntPtr.Zero; path = DataLayerItem.NextOverlayPath(path))
					paths.Add(Enumerable.Range(0, DataLayerItem.GetOverlayPathCount(path))
						.SelectMany(i => new[] { DataLayerItem.GetOverlayPathPointX(path, i), DataLayerItem.GetOverlayPathPointY(path, i) }).ToArray());
				// The overlay's paths must match the raw vertex coordinates in the sample roads
				// file, in the same order.
				Assert.Equal(ShapefileLines(Path.Combine(roads, "roads.shp")), paths);
				// The roads overlay holds no point records, so asking it for points returns a null
				// handle.
				Assert.Equal(IntPtr.Zero, DataLayerItem.FirstOverlayPoint(overlay, "POP2006", "UCL_NAME"));

				List<string> points = new List<string>();
				for (IntPtr point = DataLayerItem.FirstOverlayPoint(DataLayerItem.OpenOverlay(towns), "POP2006", "UCL_NAME"); point != IntPtr.Zero; point = DataLayerItem.NextOverlayPoint(point))
				{
					StringBuilder name = new StringBuilder(512);
					DataLayerItem.GetOverlayPointName(point, name);
					// Each point is rendered as "x y data name", where data comes from POP2006 and
					// the name from UCL_NAME.
					points.Add(DataLayerItem.GetOverlayPointX(point) + " " + DataLayerItem.GetOverlayPointY(point) + " " + DataLayerItem.GetOverlayPointData(point) + " " + name);
				}
				Assert.Equal(new[] { "500100.5 5999000 1200 Ashby", "501200 5998500.25 560 Burn Creek" }, points);
			});
		}

		[Fact]
		public void MapCoordinatesGoToLongitudeLatitudeAndBack()
		{
			string path = Data.Raster(Path.Combine(Ui.TempFolder(), "slope.tif"), 1, 1, (x, y) => 1);
			Ui.Run(() =>
			{
				StringBuilder projection = new StringBuilder(2048);
				DataLayerItem.GetLayerProjection(DataLayerItem.OpenDataLayer(path), projection);
				try
				{
					DataLayerItem.EstablishTransformProjection(projection.ToString());
					double x = 500000, y = 6000000;
					DataLayerItem.TransformCoords(ref x, ref y);
					// Grid point 500000, 6000000 on the test projection maps to longitude 147 and
					// a latitude between -36.2 and -36.0. The reverse transform must return it to
					// within 3 decimal places.
					Assert.Equal(147, x, 6);
					Assert.InRange(y, -36.2, -36.0);
					DataLayerItem.ReverseTransformCoords(ref x, ref y);
					Assert.Equal(500000, x, 3);
					Assert.Equal(6000000, y, 3);
				}
				finally
				{
					// An empty projection resets the engine-wide transform so later coordinate
					// calls are not affected.
					DataLayerItem.EstablishTransformProjection("");
				}
			});
		}

		[Theory]
		[InlineData(100, true, "North,2,1,0|\"South, east\",1,1,1")]
		[InlineData(100, false, "North,20000,10000,0|\"South, east\",10000,10000,10000")]
		[InlineData(200, true, "North,3,1,0|\"South, east\",0,1,1")]
		public void RegionReportCountsEachClassInEachRegion(int regionCell, bool cellCount, string rows)
		{
			string path = Classes("soils.tif", new[] { new[] { 1, 2, 2, 3 }, new[] { 1, 1, 0, -9999 } });
			// At 100-unit cells the regions lie over soils cell by cell. At 200-unit cells, region
			// 1 covers soils 1,2,1,1 (counts 3,1,0) and region 2 covers 2,3,0,-9999 (counts
			// 0,1,1).
			float[] regions = regionCell == 100 ? new float[] { 1, 1, 2, 2, 1, 2, 2, -9999 } : new float[] { 1, 2 };
			string regionPath = Path.Combine(Ui.TempFolder(), "regions.tif");
			string report = Path.Combine(Ui.TempFolder(), "report.csv");
			Ui.Run(() =>
			{
				// 400 units divided by the region cell size gives 4 or 2 columns; the rows follow
				// from the number of values.
				int width = 400 / regionCell, height = regions.Length / width;
				DataLayerItem.LayerStartFloatSave(0, regionPath, Data.Projection, Data.Transform(regionCell), width, height, -9999);
				for (int y = 0; y < height; y++)
					DataLayerItem.LayerSaveAddFloatRow(y, width, regions.Skip(y * width).Take(width).ToArray());
				DataLayerItem.LayerSaveComplete();
				// Clears any mask left set by earlier engine calls, so the report counts every
				// cell.
				DataLayerItem.ClearMask();
				DataLayerItem layer = new DataLayerItem(s_Project, DataLayerItem.OpenClassifiedLayer(path), path, DataLayerType.DiskClassifiedData);
				layer.BinCount = 3;
				layer.BinNames[2] = "Wet";
				// With area rather than count, each 100×100 soils cell adds 10000, so region 1's
				// two class-1 cells give 20000. A name containing a comma is quoted in the CSV.
				Assert.True(layer.RegionReport(report, DataLayerItem.OpenDataLayer(regionPath), new Hashtable { { 1, "North" }, { 2, "South, east" } }, cellCount, layer));
			});
			// The header uses the default "Class n" names except for bin 2, which was renamed
			// "Wet".
			Assert.Equal("Region,Class 1,Wet,Class 3|" + rows, string.Join("|", File.ReadAllLines(report)));
		}
	}
}
