/*
 * Checks the rules by which layers turn cell values into composite inputs, normalised values and
 * classes. It also covers the function parser, the tip and attribute-table readers, the folder
 * scanner and the name comparer. Each test writes a one-row raster with Data and opens it through
 * Layer. It then sets the layer's properties inside Ui.Run and reads row 0 of the provider the
 * layer builds. In float rows NaN, -9998 and -9999 are the three kinds of no data; in class rows
 * they show as 0, 254 and 255.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using PRITAVIO.Evaluate;
using PRITAVIO.Function.Parser;
using PRITAVIO.Model;
using Xunit;

namespace PRITAVIO.Tests
{
	/// <summary>
	/// The rules the layers are computed by: the providers as DataLayerItem builds them over one-row
	/// rasters, the function parser, and the readers of what lies beside a raster.
	/// </summary>
	public class RulesTests
	{
		const float NaN = float.NaN;
		/// <summary>
		/// One project that every layer built in these tests belongs to, with its .mcas under a
		/// temporary folder.
		/// </summary>
		static readonly Project s_Project = new Project(Path.Combine(Ui.TempFolder(), "rules.mcas"));

		/// <summary>A one-row raster of the values (NaN its no data), opened as the pane opens a dropped layer.</summary>
		static DataLayerItem Layer(DataLayerType type, params float[] values)
		{
			string path = Path.Combine(Ui.TempFolder(), "layer.tif");
			// A classified raster stores whole classes, so each value is cast to int (2.9 would be
			// stored as 2); other rasters keep the floats and mark NaN as no data.
			if (type == DataLayerType.DiskClassifiedData)
				Data.Classes(path, values.Length, 1, (x, y) => (int)values[x]);
			else
				Data.Raster(path, values.Length, 1, (x, y) => values[x], NaN);
			// Opening the file and UpdateLayer both run through Ui.Run, on the thread that owns
			// the window, and the built layer is handed back to the test.
			return Ui.Run(() =>
			{
				IntPtr data = type == DataLayerType.DiskClassifiedData ? DataLayerItem.OpenClassifiedLayer(path) : DataLayerItem.OpenDataLayer(path);
				DataLayerItem item = new DataLayerItem(s_Project, data, path, type);
				item.UpdateLayer();
				return item;
			});
		}

		/// <summary>
		/// Formats each value with at most four decimals in the invariant culture. 0.83333 then
		/// reads 0.8333 and NaN reads NaN, so expected and actual rows compare as plain strings.
		/// </summary>
		static string Row(FloatDataProvider provider, int width)
		{
			float[] row = new float[width];
			provider.GetRow(0, row);
			return string.Join(" ", row.Select(v => v.ToString("0.####", CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Class rows come back as bytes, so their no-data codes appear as 0, 254 and 255.
		/// </summary>
		static string Row(ClassifiedDataProvider provider, int width)
		{
			byte[] row = new byte[width];
			provider.GetRow(0, row);
			return string.Join(" ", row);
		}

		static string Text(float[] values)
		{
			return string.Join(" ", values.Select(v => v.ToString("0.####", CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Hands back the same fixed values for whatever row is asked for; the row buffer must be
		/// at least as long as the values.
		/// </summary>
		class Values : FloatDataProvider
		{
			float[] values;
			public Values(float[] values) { this.values = values; }
			public override void GetRow(int row, float[] data) { values.CopyTo(data, 0); }
		}

		/// <summary>
		/// a has weight 0.5, b weight 2, and the weight-0 layer of -9998 changes nothing. Addition
		/// at cell 0 gives 0.5 × 2 + 2 × 3 = 7. Without fills, a's NaN, -9999 or -9998 passes
		/// through, and cell 4 shows a's -9999 over b's NaN. Fill9999 treats -9999 as missing, so
		/// cell 2 becomes 2 × 3 = 6. FillNoData does the same for NaN, so Multiplication at cell 1
		/// is 6. Minimum and Maximum at cell 0 choose between 1 and 6.
		/// </summary>
		[Theory]
		[InlineData(CompositeFunction.Addition, false, false, new float[] { 7, NaN, -9999, -9998, -9999 })]
		[InlineData(CompositeFunction.Addition, true, false, new float[] { 7, NaN, 6, -9998, NaN })]
		[InlineData(CompositeFunction.Multiplication, false, true, new float[] { 6, 6, -9999, -9998, -9999 })]
		[InlineData(CompositeFunction.Minimum, true, true, new float[] { 1, 6, 6, -9998, -9999 })]
		[InlineData(CompositeFunction.Maximum, true, true, new float[] { 6, 6, 6, -9998, -9999 })]
		public void CompositeCombinesWeightedInputsAndFillsMissingData(CompositeFunction function, bool fill9999, bool fillNoData, float[] expected)
		{
			DataLayerItem a = Layer(DataLayerType.ContinuousData, 2, NaN, -9999, -9998, -9999);
			DataLayerItem b = Layer(DataLayerType.ContinuousData, 3, 3, 3, 3, NaN);
			DataLayerItem unweighted = Layer(DataLayerType.ContinuousData, -9998, -9998, -9998, -9998, -9998);
			Ui.Run(() =>
			{
				DataLayerItem composite = new DataLayerItem(s_Project, DataLayerType.CompositeLayer);
				composite.Weighting = new List<LayerWeighting> { new LayerWeighting(a, 0.5f, true), new LayerWeighting(b, 2, true), new LayerWeighting(unweighted, 0, true) };
				composite.ManualCompositeFunction = function;
				composite.Fill9999 = fill9999;
				composite.FillNoData = fillNoData;
				Assert.Equal(Text(expected), Row(composite.RawCompositeInput(a.GeoBounds(), 5, 1), 5));
			});
		}

		/// <summary>
		/// The custom range is 0 to 100. Even mode clamps (v - 0) / 100 to 0..1, so -10 gives 0 and
		/// 150 gives 1. With split 10 each band gets half: 5 gives 0.25 and 55 gives 0.5 + 0.5 × 45
		/// / 90 = 0.75. With splits 10 and 20 each band is a third: 55 gives 2/3 + (35 / 80) / 3 =
		/// 0.8125, and Reverse makes that 0.1875. The no-data values pass through unchanged.
		/// </summary>
		[Theory]
		[InlineData(DistributionMode.Even, new float[0], false, new float[] { 0, 0, 0.05f, 0.1f, 0.55f, 1, 1, NaN, -9999, -9998 })]
		[InlineData(DistributionMode.Even, new float[0], true, new float[] { 1, 1, 0.95f, 0.9f, 0.45f, 0, 0, NaN, -9999, -9998 })]
		[InlineData(DistributionMode.Custom, new float[] { 10 }, false, new float[] { 0, 0, 0.25f, 0.5f, 0.75f, 1, 1, NaN, -9999, -9998 })]
		[InlineData(DistributionMode.Custom, new float[] { 10, 20 }, true, new float[] { 1, 1, 0.8333f, 0.6667f, 0.1875f, 0, 0, NaN, -9999, -9998 })]
		public void NormalisingSpreadsTheRangeOrItsBandsOverZeroToOne(DistributionMode mode, float[] splits, bool reverse, float[] expected)
		{
			DataLayerItem layer = Layer(DataLayerType.ContinuousData, -10, 0, 5, 10, 55, 100, 150, NaN, -9999, -9998);
			Ui.Run(() =>
			{
				layer.DistributionMode = mode;
				if (splits.Length > 0)
					layer.ClassSplits = splits;
				layer.Reverse = reverse;
				layer.CustomMinimum = 0;
				layer.CustomMaximum = 100;
				Assert.Equal(Text(expected), Row(layer.NormalCompositeInput(layer.GeoBounds(), 10, 1), 10));
			});
		}

		/// <summary>
		/// The bounds are 10 and 90. TruncateData moves 0 up to 10 and 100 down to 90, while
		/// DiscardData makes them NaN. A bound that is switched off leaves its side alone, and NaN
		/// and -9999 are never cropped.
		/// </summary>
		[Theory]
		[InlineData(CropMode.TruncateData, true, true, new float[] { 10, 10, 20, 50, 90, 90, NaN, -9999 })]
		[InlineData(CropMode.DiscardData, true, true, new float[] { NaN, NaN, 20, 50, 90, NaN, NaN, -9999 })]
		[InlineData(CropMode.DiscardData, true, false, new float[] { NaN, NaN, 20, 50, 90, 100, NaN, -9999 })]
		[InlineData(CropMode.TruncateData, false, true, new float[] { 0, 10, 20, 50, 90, 90, NaN, -9999 })]
		public void CroppingTruncatesOrDiscardsValuesBeyondTheBounds(CropMode mode, bool lower, bool upper, float[] expected)
		{
			DataLayerItem layer = Layer(DataLayerType.ContinuousData, 0, 10, 20, 50, 90, 100, NaN, -9999);
			Ui.Run(() =>
			{
				layer.CroppingMode = mode;
				layer.CropLowerValue = 10;
				layer.CropUpperValue = 90;
				layer.CropLower = lower;
				layer.CropUpper = upper;
				Assert.Equal(Text(expected), Row(layer.RawCompositeInput(layer.GeoBounds(), 8, 1), 8));
			});
		}

		/// <summary>
		/// Splits 10, 20, 30 and 40 make five classes, and a value equal to a split starts the next
		/// class. So 5 is class 1, 10 and 15 are class 2, and 40 and 45 are class 5. Reverse turns
		/// class c into 6 - c.
		/// </summary>
		[Theory]
		[InlineData(false, "1 2 2 5 5 0 254 255")]
		[InlineData(true, "5 4 4 1 1 0 254 255")]
		public void ClassesStartAtEachSplitAndReverseFromTheTop(bool reverse, string expected)
		{
			DataLayerItem layer = Layer(DataLayerType.ContinuousData, 5, 10, 15, 40, 45, NaN, -9998, -9999);
			Ui.Run(() =>
			{
				layer.DistributionMode = DistributionMode.Custom;
				layer.ClassSplits = new float[] { 10, 20, 30, 40 };
				layer.Reverse = reverse;
				Assert.Equal(expected, Row(layer.ClassifiedData(layer.GeoBounds(), 8, 1, null), 8));
			});
		}

		[Fact]
		public void CategoriesTakeTheirMappedClassAndUnmappedOnesClassOne()
		{
			// Categories 1, 3 and 7 take their mapped classes, and 5, which has no entry, takes
			// class 1. The float 3.7 takes category 3's class, so the value is cut to a whole
			// number rather than rounded.
			DataLayerItem layer = Layer(DataLayerType.DiskCategoricalData, 1, 3, 7, 5, 3.7f, NaN, -9998, -9999);
			Ui.Run(() =>
			{
				layer.CategoricalMap = new Dictionary<int, byte> { { 1, 2 }, { 3, 4 }, { 7, 3 } };
				Assert.Equal("2 4 3 1 4 0 254 255", Row(layer.ClassifiedData(layer.GeoBounds(), 8, 1, null), 8));
			});
		}

		[Fact]
		public void ClassesNormaliseFromFirstToLastClass()
		{
			// Class 1 gives 0 and class 5 gives 1, so class 3 gives (3 - 1) / (5 - 1) = 0.5. Class
			// 0 comes out as NaN, and class 7 comes out as -9999 like the -9999 cell.
			DataLayerItem layer = Layer(DataLayerType.DiskClassifiedData, 1, 3, 5, 0, -9998, -9999, 7);
			Ui.Run(() => Assert.Equal("0 0.5 1 NaN -9998 -9999 -9999", Row(layer.NormalCompositeInput(layer.GeoBounds(), 7, 1), 7)));
		}

		[Fact]
		public void TwoWayLooksUpBothClassesAndKeepsTheWorstNoData()
		{
			// Map is indexed by x's class less one, then by y's bin count less y's class. Cell 0
			// (x 1, y 1) reads Map[0, 1] = 2, and cell 1 (x 3, y 2) reads Map[2, 0] = 5. Where
			// either side lacks data the worse code wins, 255 over 254 over 0. So cells 5 and 7,
			// which hold -9999 on x, both give 255.
			DataLayerItem x = Layer(DataLayerType.DiskClassifiedData, 1, 3, 2, 0, -9998, -9999, 1, -9999);
			DataLayerItem y = Layer(DataLayerType.DiskClassifiedData, 1, 2, 2, 1, 1, -9998, 0, 0);
			Ui.Run(() =>
			{
				x.BinCount = 3;
				y.BinCount = 2;
				DataLayerItem twoWay = new DataLayerItem(s_Project, DataLayerType.TwoWayLayer);
				twoWay.XAxis = x;
				twoWay.YAxis = y;
				twoWay.Map = new int[,] { { 1, 2 }, { 3, 4 }, { 5, 1 } };
				Assert.Equal("2 5 3 0 254 255 0 255", Row(twoWay.ClassifiedData(x.GeoBounds(), 8, 1, null), 8));
			});
		}

		[Fact]
		public void ReclassMapsSourceClassesAndUnmappedOnesToClassOne()
		{
			// Classes 1 and 2 become 3 and class 3 becomes 2. Class 4 has no entry and becomes 1,
			// while 0, -9998 and -9999 keep the codes 0, 254 and 255.
			DataLayerItem source = Layer(DataLayerType.DiskClassifiedData, 1, 2, 3, 4, 0, -9998, -9999);
			Ui.Run(() =>
			{
				DataLayerItem reclass = new DataLayerItem(s_Project, DataLayerType.ReclassLayer);
				reclass.XAxis = source;
				reclass.CategoricalMap = new Dictionary<int, byte> { { 1, 3 }, { 2, 3 }, { 3, 2 } };
				Assert.Equal("3 3 2 1 0 254 255", Row(reclass.ClassifiedData(source.GeoBounds(), 7, 1, null), 7));
			});
		}

		[Theory]
		[InlineData(0, false, "1 1 0 0 0 -9998 0 -9999", "2 2 1 1 1 254 1 255")]
		[InlineData(0, true, "1 1 1 0 1 -9998 1 -9999", "2 2 2 1 2 254 2 255")]
		[InlineData(1, false, "1 1 0.5 0 0.5 -9998 0.5 -9999", "3 3 2 1 2 254 2 255")]
		public void MultiWayMatchesTheLayersWhoseClassIsInRange(int function, bool matchAny, string values, string classes)
		{
			// a's range is given as 2 to 4 and b's as 1 to 2, but a's class 4 and b's class 2 do
			// not match, so only the lower end is inside. Function 0 gives 1 where all layers
			// match, or any layer with MultiMatchAny. Function 1 gives the share that match, so
			// cell 2 (b only) gives 0.5. A class-0 or -9999 cell on one layer counts as no match.
			// Function 1's values 0, 0.5 and 1 become classes 1, 2 and 3.
			DataLayerItem a = Layer(DataLayerType.DiskClassifiedData, 2, 3, 4, 1, 0, -9998, -9999, -9999);
			DataLayerItem b = Layer(DataLayerType.DiskClassifiedData, 1, 1, 1, 2, 1, 0, 1, -9998);
			Ui.Run(() =>
			{
				DataLayerItem multi = new DataLayerItem(s_Project, DataLayerType.MultiWayLayer);
				multi.MultiWayMap[a] = new MultiMapItem(a, 2, 4);
				multi.MultiWayMap[b] = new MultiMapItem(b, 1, 2);
				multi.MultiWayFunction = function;
				multi.MultiMatchAny = matchAny;
				Assert.Equal(values, Row(multi.NormalCompositeInput(a.GeoBounds(), 8, 1), 8));
				Assert.Equal(classes, Row(multi.ClassifiedData(a.GeoBounds(), 8, 1, null), 8));
			});
		}

		[Theory]
		[InlineData(true, "1 0 0 0 0 1", new float[] { 1, -9998, -9998, -9998, NaN, 6 })]
		[InlineData(false, "1 1 1 0 1 1", new float[] { 1, 2, 3, -9998, NaN, 6 })]
		public void MasksIntersectOrUniteAndMaskedDataBecomesMinus9998(bool intersect, string expectedMask, float[] expectedData)
		{
			// landuse keeps classes 1 and 2, giving 1 1 0 0 1 1, since its NaN cell matches
			// nothing. zones keeps 5, giving 1 0 1 0 0 1. The And provider needs both masks and
			// the Or provider either. Masked data becomes -9998, but the layer's own NaN at cell 4
			// stays NaN.
			string first = Data.Raster(Path.Combine(Ui.TempFolder(), "landuse.tif"), 6, 1, (x, y) => new[] { 1, 2, 3, NaN, 1, 2 }[x], NaN);
			string second = Data.Raster(Path.Combine(Ui.TempFolder(), "zones.tif"), 6, 1, (x, y) => new[] { 5, 4, 5, 4, NaN, 5 }[x], NaN);
			DataLayerItem layer = Layer(DataLayerType.ContinuousData, 1, 2, 3, 4, NaN, 6);
			Ui.Run(() =>
			{
				double[] bounds = layer.GeoBounds();
				ArrayList inputs = new ArrayList
				{
					new MaskProvider(new DirectFloatDataProvider(DataLayerItem.OpenDataLayer(first), bounds, 6, 1, null), 6, new ArrayList { 1, 2 }),
					new MaskProvider(new DirectFloatDataProvider(DataLayerItem.OpenDataLayer(second), bounds, 6, 1, null), 6, new ArrayList { 5 }),
				};
				ClassifiedDataProvider mask = intersect ? (ClassifiedDataProvider)new MaskCombineAndProvider(inputs, 6, 1) : new MaskCombineOrProvider(inputs, 6, 1);
				Assert.Equal(expectedMask, Row(mask, 6));
				Assert.Equal(Text(expectedData), Row(new ApplyMaskProvider(layer.RawCompositeInput(bounds, 6, 1), mask, 6, -9998f), 6));
			});
		}

		[Theory]
		[InlineData(10, "1 1 1 4 6 10 10 10 0 254 255")]
		[InlineData(100, "1 1 5 38 51 100 100 100 0 254 255")]
		[InlineData(2, "1 1 1 1 2 2 2 2 0 254 255")]
		public void NormalisedValuesFallIntoTenHundredOrTwoClasses(int classes, string expected)
		{
			// Ten classes are floor(v × 10) + 1, held within 1 to 10: 0.373 gives 4, 0.5 gives 6
			// and 1.5 is held at 10. The hundred and binary classifiers do the same at × 100 and ×
			// 2, so 0.373 gives 38 and 1 respectively.
			FloatDataProvider values = new Values(new float[] { -0.5f, 0, 0.043f, 0.373f, 0.5f, 0.999f, 1, 1.5f, NaN, -9998, -9999 });
			ClassifiedDataProvider classifier = classes == 10 ? new TenNormalizeClassifier(values, 11)
				: classes == 100 ? (ClassifiedDataProvider)new HundredNormalizeClassifier(values, 11) : new BinaryClassifier(values, 11);
			Assert.Equal(expected, Row(classifier, 11));
		}

		[Theory]
		[InlineData("[A] + {B}", false, new float[] { 2, 4.5f, 7, NaN })]
		[InlineData("[A] + {B}", true, new float[] { 2, 4.5f, 7, 8 })]
		[InlineData("{B} - [A] * 2", false, new float[] { 2, 3, 4, NaN })]
		[InlineData("({B} - [A]) * 2", false, new float[] { 4, 7, 10, NaN })]
		[InlineData("{B} / 2 + 1", false, new float[] { 2, 3, 4, 5 })]
		[InlineData("min([A], 0.7, {B})", false, new float[] { 0, 0.5f, 0.7f, NaN })]
		[InlineData("MAX({B}, 5) - -1", false, new float[] { 6, 6, 7, 9 })]
		public void FunctionIsEvaluatedCellByCell(string function, bool fillNoData, float[] expected)
		{
			// [A] reads A normalised over its range 0 to 100 (0, 0.5, 1, NaN), and {B} reads B's
			// raw 2, 4, 6, 8. With no-data filling the NaN cell of [A] + {B} becomes 8.
			// Multiplication binds before subtraction unless parenthesised, function names match
			// in any case, and "- -1" subtracts negative one.
			DataLayerItem a = Layer(DataLayerType.ContinuousData, 0, 50, 100, NaN);
			DataLayerItem b = Layer(DataLayerType.ContinuousData, 2, 4, 6, 8);
			Ui.Run(() =>
			{
				a.Caption = "A";
				b.Caption = "B";
				a.CustomMinimum = 0;
				a.CustomMaximum = 100;
				Parser parser = new Parser(false, fillNoData, new List<DataLayerItem> { a, b }, a.GeoBounds(), 4, 1, null, false);
				Assert.Equal(Text(expected), Row(parser.ParseFunction(function), 4));
			});
		}

		[Theory]
		[InlineData("[C] + 1")]
		[InlineData("{B} +")]
		[InlineData("max({B}")]
		[InlineData("sqrt({B})")]
		[InlineData("{B} 2")]
		public void FunctionThatCannotBeReadIsAnError(string function)
		{
			// Each text must throw FormatException: C is no layer's caption, + lacks a right side,
			// max is never closed, sqrt is not a known function, and 2 follows {B} with no
			// operator.
			DataLayerItem b = Layer(DataLayerType.ContinuousData, 2);
			Ui.Run(() =>
			{
				b.Caption = "B";
				Parser parser = new Parser(false, false, new List<DataLayerItem> { b }, b.GeoBounds(), 1, 1, null, false);
				Assert.Throws<FormatException>(() => parser.ParseFunction(function));
			});
		}

		[Fact]
		public void FunctionNamesEachLayerItReadsOnce()
		{
			DataLayerItem a = Layer(DataLayerType.ContinuousData, 1);
			DataLayerItem b = Layer(DataLayerType.ContinuousData, 2);
			DataLayerItem c = Layer(DataLayerType.ContinuousData, 3);
			Ui.Run(() =>
			{
				a.Caption = "A";
				b.Caption = "B";
				c.Caption = "C";
				ArrayList layers = new ArrayList();
				// Each layer the function reads is appended once, in the order first met, so B
				// comes before A and C is never listed.
				new Parser(false, false, new List<DataLayerItem> { a, b, c }, new double[6], 10, 10, null, false)
					.ParseFunction("[B] * {A} + max([B], 2) / 3").InfluencingLayers(layers);
				Assert.Equal(new object[] { b, a }, layers.ToArray());
			});
		}

		/// <summary>
		/// VALUE, LABEL and WEIGHT are the columns the tip files name; SCORE is a text column with
		/// n/a in one row.
		/// </summary>
		static readonly string[] SoilFields = { "VALUE:N:4", "LABEL:C:12", "WEIGHT:N:6", "SCORE:C:5" };
		static readonly string[][] SoilRows =
		{
			new[] { "1", "Sand", "0.5", "3" }, new[] { "2", "Clay", "1", "n/a" }, new[] { "3", "Silt", "0.75", "1" }, new[] { "4", "Loam", "0.25", "2" },
		};

		/// <summary>A categorical raster with its attribute table (row 3 deleted) and the .tip naming its fields.</summary>
		static string SoilRaster(string tip)
		{
			// Three cells of categories 1, 2 and 4. The table sits beside the raster as .vat.dbf,
			// the tip takes the raster's name with .tip, and | in the text stands for a line
			// break.
			string path = Data.Raster(Path.Combine(Ui.TempFolder(), "soil.tif"), 3, 1, (x, y) => new[] { 1, 2, 4 }[x], NaN);
			Data.Dbf(path + ".vat.dbf", SoilFields, SoilRows, 2);
			File.WriteAllText(Path.ChangeExtension(path, ".tip"), tip.Replace("|", "\n"));
			return path;
		}

		[Theory]
		[InlineData("Soil|ValueField: VALUE|TextField: LABEL|WeightField: WEIGHT", true, true)]
		[InlineData("Soil|valuefield : VALUE|TEXTFIELD: LABEL", true, false)]
		[InlineData("ValueField: VALUE|TextField: LABEL|WeightField: WEIGHT", false, false)]
		[InlineData("Soil|ValueField: VALUE|WeightField: WEIGHT", false, false)]
		public void TipFileNamesTheColumnsOfTheAttributeTable(string tip, bool labels, bool weights)
		{
			// A tip's first line is its title, and the rest are Key: Value lines whose keys match
			// in any case, even with a space before the colon. Labels need ValueField and
			// TextField, and weights need WeightField as well. Without the title line the
			// ValueField line is read as the title, so neither labels nor weights are found.
			string path = SoilRaster(tip);
			Ui.Run(() =>
			{
				Assert.Equal(labels, DataLayerItem.HasCategoricalLabelsTxt(path));
				Assert.Equal(weights, DataLayerItem.HasCategoricalLabelsWeight(path));
			});
		}

		[Fact]
		public void AttributeTableGivesCategoryLabelsAndWeights()
		{
			string path = SoilRaster("Soil|ValueField: value|TextField: LABEL|WeightField: WEIGHT");
			Ui.Run(() =>
			{
				// The tip's value matches the table's VALUE column. Only WEIGHT is offered as a
				// weight source, and no label or weight appears for the missing category 3.
				DataLayerItem layer = new DataLayerItem(s_Project, DataLayerItem.OpenDataLayer(path), path, DataLayerType.DiskNumericalCategorical);
				Assert.Equal(new Dictionary<int, string> { { 1, "Sand" }, { 2, "Clay" }, { 4, "Loam" } }, layer.LoadDefaultCategoricalLabels());
				Assert.Equal(new[] { "WEIGHT" }, layer.DefaultCategoryWeightSources);
				Assert.Equal(new Dictionary<int, float> { { 1, 0.5f }, { 2, 1 }, { 4, 0.25f } }, layer.DefaultCategoryWeights);
			});
		}

		[Fact]
		public void TipIsReadAgainWhenTheFileChanges()
		{
			string path = Data.Raster(Path.Combine(Ui.TempFolder(), "rain.tif"), 1, 1, (x, y) => 1);
			string tip = Path.ChangeExtension(path, ".tip");
			File.WriteAllText(tip, "Rainfall\nSource: Survey 1990\n");
			DataLayerItem layer = Ui.Run(() => new DataLayerItem(s_Project, DataLayerItem.OpenDataLayer(path), path, DataLayerType.ContinuousData));
			// GetTipValue matches the key in any case.
			Assert.Equal("Survey 1990", Ui.Run(() => layer.GetTipValue("SOURCE")));
			DateTime written = File.GetLastWriteTimeUtc(tip);
			File.WriteAllText(tip, "Rainfall\nSource: Survey 2001\n");
			// The rewritten tip carries a write time one minute later, and its new value must be
			// read.
			File.SetLastWriteTimeUtc(tip, written.AddMinutes(1));
			Assert.Equal("Survey 2001", Ui.Run(() => layer.GetTipValue("source")));
			File.WriteAllText(tip, "Rainfall\nSource: Survey 2001b\n");
			// This write keeps the same time stamp as the one before, yet the new value must still
			// be read.
			File.SetLastWriteTimeUtc(tip, written.AddMinutes(1));
			Assert.Equal("Survey 2001b", Ui.Run(() => layer.GetTipValue("source")));
		}

		[Theory]
		[InlineData("rain200703.tif rain200704.tif notes.txt", "2007-03-01 2007-04-01")]
		[InlineData("t20070315x.flt t20071231x.flt", "2007-03-15 2007-12-31")]
		[InlineData("zone12345_200703.tif zone12345_200704.tif", "2007-03-01 2007-04-01")]
		[InlineData("rain2007031.tif rain2007041.tif", null)]
		[InlineData("rain200713.tif rain200701.tif", null)]
		[InlineData("rain200703.tif", null)]
		public void DatedRastersMakeAFolderATemporalSeries(string names, string dates)
		{
			// A folder becomes one temporal item when every raster name in it carries a first run
			// of six digits (year and month, day one) or eight digits (full date). A
			// temporalData.xml listing each date is then written inside it. Seven digits, month 13
			// or a single dated file leave it a plain folder with no XML. The five-digit run in
			// zone12345 is passed over, and notes.txt is not a raster.
			string root = Ui.TempFolder();
			string folder = Path.Combine(root, "series");
			Directory.CreateDirectory(folder);
			foreach (string name in names.Split(' '))
				File.WriteAllText(Path.Combine(folder, name), "");
			object item = new DataSetScanner().ScanFolder(root)[0];
			Assert.Equal(dates == null, (bool)Ui.Get(item, "IsFolder"));
			string xml = Path.Combine(folder, "temporalData.xml");
			Assert.Equal(dates != null, File.Exists(xml));
			if (dates != null)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(xml);
				Assert.Equal(dates, string.Join(" ", doc.SelectNodes("//temporal-item").Cast<XmlElement>().Select(e => e.GetAttribute("date")).OrderBy(d => d)));
			}
		}

		[Fact]
		public void OverlayRangeIsTheDistanceToTheNearestPointOrLine()
		{
			string folder = Path.Combine(Ui.TempFolder(), "towns");
			// Twelve towns spread over an 800-unit square, since k × 173 and k × 311 are each
			// taken mod 800 before the offsets are added.
			double[][] points = Enumerable.Range(0, 12).Select(k => new[] { 500000.5 + k * 173 % 800, 5999200.25 + k * 311 % 800 }).ToArray();
			Data.Shapefile(Path.Combine(folder, "towns.shp"), 1, points);
			double[] line = { 500050, 5999300, 500750, 5999900 };
			Data.Shapefile(Path.Combine(folder, "road.shp"), 3, line);
			// An 8 × 8 domain of ones with no data at x 3, y 5; that cell must come out NaN.
			string domainPath = Data.Raster(Path.Combine(Ui.TempFolder(), "domain.tif"), 8, 8, (x, y) => x == 3 && y == 5 ? NaN : 1, NaN);
			float[][] rows = Ui.Run(() =>
			{
				DataLayerItem domain = new DataLayerItem(s_Project, DataLayerItem.OpenDataLayer(domainPath), domainPath, DataLayerType.ContinuousData);
				DataLayerItem range = new DataLayerItem(s_Project, DataLayerType.OverlayRange);
				range.OverlayRangeDomain = domain;
				// A folder that does not exist gives NaN across the row rather than an error.
				range.OverlayPath = Path.Combine(folder, "gone");
				float[] none = new float[8];
				range.RawCompositeInput(domain.GeoBounds(), 8, 8).GetRow(0, none);
				Assert.All(none, v => Assert.True(float.IsNaN(v)));
				range.OverlayPath = folder;
				FloatDataProvider provider = range.RawCompositeInput(domain.GeoBounds(), 8, 8);
				return Enumerable.Range(0, 8).Select(y => { float[] row = new float[8]; provider.GetRow(y, row); return row; }).ToArray();
			});
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
				{
					// Each cell is measured from (500000 + 100x, 6000000 - 100y), to the nearer of
					// the closest town and the road, within 0.01.
					double px = 500000 + 100 * x, py = 6000000 - 100 * y;
					double nearest = Math.Min(points.Min(p => Math.Sqrt((p[0] - px) * (p[0] - px) + (p[1] - py) * (p[1] - py))), SegmentDistance(line, px, py));
					Assert.Equal(x == 3 && y == 5 ? double.NaN : nearest, rows[y][x], 0.01);
				}
		}

		/// <summary>
		/// The point is projected onto the line through the segment, and t is held between 0 and 1
		/// so the foot stays on the segment. For segment (0, 0)-(10, 0) and point (15, 3), t = 150
		/// / 100 = 1.5 is held at 1, the foot is (10, 0), and the distance is √34 ≈ 5.83.
		/// </summary>
		static double SegmentDistance(double[] s, double px, double py)
		{
			double dx = s[2] - s[0], dy = s[3] - s[1];
			double t = Math.Max(0, Math.Min(1, ((px - s[0]) * dx + (py - s[1]) * dy) / (dx * dx + dy * dy)));
			double fx = s[0] + t * dx - px, fy = s[1] + t * dy - py;
			return Math.Sqrt(fx * fx + fy * fy);
		}

		[Theory]
		[InlineData("class 2", "class 10", -1)]
		[InlineData("Class 10", "class 9", 1)]
		[InlineData("zone 007", "Zone 7", 0)]
		[InlineData("a1b", "a1c", -1)]
		[InlineData("abc", "abcd", -1)]
		[InlineData("b", "A10", 1)]
		public void NamesCompareTheirNumbersAsNumbers(string x, string y, int sign)
		{
			// Digit runs compare by value, so 2 comes before 10 and 007 equals 7. Letters compare
			// without case, so b follows A10, and a prefix comes before the longer name. Only the
			// sign of the result is checked.
			Assert.Equal(sign, Math.Sign(new StringNumericComparer().Compare(x, y)));
		}
	}
}
