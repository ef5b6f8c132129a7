/*
 * Persists a layer into a project XML element and writes or reads the XML and TXT sidecar files
 * kept beside layer rasters. It also produces region reports and a raw binary export, and
 * recomputes class split thresholds for each distribution mode. SaveTo writes into a caller-owned
 * XmlTextWriter, putting every attribute before the first child element as that writer requires.
 * LoadClassifiedLogText reads the classified-data format that WriteUserLayerLog and WriteExportLog
 * produce. ApplyDistributionMode dispatches to the _Apply methods, which overwrite m_ClassSplits
 * in place and keep its length, so the class count stays Length + 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using PRITAVIO.Data;
using PRITAVIO.Controls;
using PRITAVIO.Evaluate;
using PRITAVIO.Import;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Xml;

namespace PRITAVIO {
	public partial class DataLayerItem {

		/// <summary>
		/// Emits one "layer" element and closes it again; the caller owns the writer and any
		/// enclosing element. All attributes (type, caption, path, geometry, range, distribution,
		/// fill flags) must come before the first child element, because XmlTextWriter allows no
		/// attributes once content has started. The chain below writes a type only for the listed
		/// layer types, so any other type gets no type attribute.
		/// </summary>
		public void SaveTo(string projectFolder, XmlTextWriter writer) {
			writer.WriteStartElement("layer");
			writer.WriteAttributeString("layer-id", LayerID);

			// Supported Layer Types
			if (m_Type == DataLayerType.DiskNumericalData) writer.WriteAttributeString("type", "continuous");
			else if (m_Type == DataLayerType.DiskCategoricalData) writer.WriteAttributeString("type", "categorical");
			else if (m_Type == DataLayerType.DiskClassifiedData) writer.WriteAttributeString("type", "classified");
			else if (m_Type == DataLayerType.CompositeLayer) {
				// Composite layers also record the method as its enum name, and Standard
				// composites add the manual function.
				writer.WriteAttributeString("type", "multi-criteria");
				writer.WriteAttributeString("method", m_CompositeMethod.ToString());
				if (m_CompositeMethod == CompositeMethod.Standard) {
					writer.WriteAttributeString("manual-function", m_ManualCompositeFunction.ToString());
				}
			} else if (m_Type == DataLayerType.TwoWayLayer) writer.WriteAttributeString("type", "combination");
			else if (m_Type == DataLayerType.MultiWayLayer) writer.WriteAttributeString("type", "multi-way");
			else if (m_Type == DataLayerType.DiskNumericalCategorical) writer.WriteAttributeString("type", "numericCategorical");
			else if (m_Type == DataLayerType.ReclassLayer) writer.WriteAttributeString("type", "reclass");
			else if (m_Type == DataLayerType.ReclassNumericalLayer) writer.WriteAttributeString("type", "numericReclass");
			else if (m_Type == DataLayerType.UserLayer) writer.WriteAttributeString("type", "user");
			else if (m_Type == DataLayerType.OverlayRange) writer.WriteAttributeString("type", "overlayRange");

			writer.WriteAttributeString("caption", m_Caption);
			if (m_Type == DataLayerType.DiskNumericalData || m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.DiskClassifiedData ||
											m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.UserLayer) {
				// A path inside the project folder is stored relative to it. For example, project
				// "C:\proj" and layer "C:\proj\data\a.tif" give "data\a.tif". The appended
				// separator stops "C:\proj2\a.tif" from matching, and the comparison ignores case.
				string path;
				// Save the path to be relative to the current project
				if (m_Path.StartsWith(projectFolder + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
					path = m_Path.Substring(projectFolder.Length + 1);		// Remove the project folder path
				else path = m_Path;
				writer.WriteAttributeString("path", path);
			}

			// Reclass layers point back to their source layer by ID, and only when one is set.
			if (m_Type == DataLayerType.ReclassLayer || m_Type == DataLayerType.ReclassNumericalLayer) {
				if (m_XAxis != null) {
					writer.WriteAttributeString("source-layer", m_XAxis.LayerID);
				}
			}

			if (m_Type == DataLayerType.OverlayRange) {
				// Save the path to be relative to the current project
				string path;
				// This relative-path check uses the default StartsWith, which is culture-sensitive
				// and case-sensitive, so a differently cased folder keeps the full path.
				if (internalOverlayPath.StartsWith(projectFolder + Path.DirectorySeparatorChar))
					path = internalOverlayPath.Substring(projectFolder.Length + 1);		// Remove the project folder path
				else path = internalOverlayPath;
				writer.WriteAttributeString("path", path);
				if (m_OverlayRangeDomain != null) {
					writer.WriteAttributeString("domain", m_OverlayRangeDomain.LayerID);
				}
			}

			// Numbers are written with the current culture's ToString, so whatever reads them must
			// parse with a matching culture.
			writer.WriteAttributeString("X", m_X.ToString());
			writer.WriteAttributeString("Y", m_Y.ToString());
			writer.WriteAttributeString("Width", m_Width.ToString());
			writer.WriteAttributeString("Height", m_Height.ToString());
			// The reverse flag and the custom bounds are written only when set, so a missing
			// attribute stands for the unset state.
			if (m_Reverse) writer.WriteAttributeString("Reverse", m_Reverse.ToString());
			if (m_HasCustomMinimum) writer.WriteAttributeString("Custom-Minimum", m_CustomMinimum.ToString());
			if (m_HasCustomMaximum) writer.WriteAttributeString("Custom-Maximum", m_CustomMaximum.ToString());

			if (m_Type == DataLayerType.DiskNumericalData || m_Type == DataLayerType.CompositeLayer || m_Type == DataLayerType.OverlayRange) {
				writer.WriteAttributeString("Distribution", m_DistributionMode.ToString());
			}
			
			if (m_Type == DataLayerType.CompositeLayer) {
                if (Fill9999) writer.WriteAttributeString("Fill9999", "true");
                if (FillNoData) writer.WriteAttributeString("FillNoData", "true");
			}

			// Numeric-categorical and numeric reclass layers skip the colour scheme and store
			// category weights further down instead. Each colour keeps only R, G and B, so alpha
			// is not saved.
			if (m_Type != DataLayerType.DiskNumericalCategorical && m_Type != DataLayerType.ReclassNumericalLayer) {
				// Save color scheme
				writer.WriteStartElement("colors");
				writer.WriteAttributeString("scheme", m_ColorScheme);
				foreach (System.Drawing.Color color in m_Colors) {
					writer.WriteStartElement("color");
					writer.WriteAttributeString("red", color.R.ToString());
					writer.WriteAttributeString("green", color.G.ToString());
					writer.WriteAttributeString("blue", color.B.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			// Save cropping mode
			if (m_CropLower || m_CropUpper) {
				// Written only when at least one crop side is active, and then both thresholds are
				// written whatever their use.
				writer.WriteStartElement("cropping");
				writer.WriteAttributeString("crop-mode", m_CropMode.ToString());
				writer.WriteAttributeString("crop-lower", m_CropLower.ToString());
				writer.WriteAttributeString("crop-upper", m_CropUpper.ToString());
				writer.WriteAttributeString("crop-lower-threshold", m_CropLowerValue.ToString());
				writer.WriteAttributeString("crop-upper-threshold", m_CropUpperValue.ToString());
				writer.WriteEndElement();
			}

			// Save manual class splits, if they exist
			if (m_Type != DataLayerType.DiskNumericalCategorical && m_Type != DataLayerType.ReclassNumericalLayer && m_ClassSplits != null) {
				writer.WriteStartElement("splits");
				foreach (float value in m_ClassSplits) {
					writer.WriteStartElement("threshold");
					writer.WriteAttributeString("value", value.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			// Save the bin names, if they exist
			if (m_BinNames.Count > 0) {
				writer.WriteStartElement("class-names");
				foreach (int index in m_BinNames.Keys) {
					writer.WriteStartElement("class-item");
					writer.WriteAttributeString("index", index.ToString());
					writer.WriteAttributeString("name", m_BinNames[index]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			if (m_CategoryNames.Count > 0) {
				writer.WriteStartElement("category-names");
				foreach (int index in m_CategoryNames.Keys) {
					writer.WriteStartElement("category-item");
					writer.WriteAttributeString("index", index.ToString());
					writer.WriteAttributeString("name", m_CategoryNames[index]);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			// The category-weights element is always written for these two types, even when it
			// ends up empty. It holds only overrides: weights missing from DefaultCategoryWeights
			// or different from them. For example, defaults {1:1.0, 2:0.5} and weights {1:1.0,
			// 2:0.8, 3:0.2} write items 2 and 3 only.
			if (m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.ReclassNumericalLayer) {
				writer.WriteStartElement("category-weights");
				// The default weight table name is recorded only for disk numeric-categorical
				// layers.
				if (m_Type == DataLayerType.DiskNumericalCategorical && m_SelectedCategoryWeightRAT != null) {
					writer.WriteAttributeString("default-weight-table", m_SelectedCategoryWeightRAT);
				}
				foreach (int index in m_CategoryWeights.Keys) {
					float value = m_CategoryWeights[index];
					float defaultValue;
					if (!DefaultCategoryWeights.TryGetValue(index, out defaultValue) ||
						defaultValue != value)
					{
						writer.WriteStartElement("category-item");
						writer.WriteAttributeString("index", index.ToString());
						writer.WriteAttributeString("weight", m_CategoryWeights[index].ToString());
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
			// The map keys come from the field and the values from the CategoricalMap property,
			// one map-item per key.
			if (m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.ReclassLayer) {
				if (m_CategoricalMap != null) {
					writer.WriteStartElement("category-map");
					foreach (int index in m_CategoricalMap.Keys) {
						int value = CategoricalMap[index];
						writer.WriteStartElement("map-item");
						writer.WriteAttributeString("index", index.ToString());
						writer.WriteAttributeString("value", value.ToString());
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
			}

			// Save the weighting
			if (m_Weighting != null) {
				writer.WriteStartElement("weighting");
				foreach (LayerWeighting lw in m_Weighting) {
					writer.WriteStartElement("layer");
					writer.WriteAttributeString("layer-id", lw.Layer.LayerID);
					writer.WriteAttributeString("weight", lw.Weight.ToString());
                    if (lw.UseRaw) writer.WriteAttributeString("raw", "true");
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			// Save the decision matrix
			{
				if (m_Map != null) {
					writer.WriteStartElement("map");
					if (m_XAxis != null) writer.WriteAttributeString("xaxis", m_XAxis.LayerID);
					if (m_YAxis != null) writer.WriteAttributeString("yaxis", m_YAxis.LayerID);
					// Dimension 0 of m_Map is x (columns) and dimension 1 is y (rows). A [3,4] map
					// writes columns=3, rows=4 and 12 cell elements, with x in the outer loop.
					writer.WriteAttributeString("rows", (m_Map.GetUpperBound(1) + 1).ToString());
					writer.WriteAttributeString("columns", (m_Map.GetUpperBound(0) + 1).ToString());
					for (int i = 0; i <= m_Map.GetUpperBound(0); i++) {
						for (int j = 0; j <= m_Map.GetUpperBound(1); j++) {
							writer.WriteStartElement("cell");
							writer.WriteAttributeString("x", i.ToString());
							writer.WriteAttributeString("y", j.ToString());
							writer.WriteAttributeString("v", m_Map[i, j].ToString());
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
				}
				if (m_Type == DataLayerType.MultiWayLayer) {
					writer.WriteStartElement("multi-way-map");
					// Function codes 0, 1 and 2 map to mask, continuous and composite; any other
					// code writes no function attribute. matchAny belongs to mask only.
					if (m_MultiWayFunction == 0) {	// mask
						writer.WriteAttributeString("function", "mask");
						if (m_MultiMatchAny) writer.WriteAttributeString("matchAny", "true");
					} else if (m_MultiWayFunction == 1) {	// continuous
						writer.WriteAttributeString("function", "continuous");
					} else if (m_MultiWayFunction == 2) {	// composite
						writer.WriteAttributeString("function", "composite");
					}
					// Each mask layer keeps its value range as lower-bound and upper-bound.
					foreach (MultiMapItem item in m_MultiWayMap.Values) {
						writer.WriteStartElement("mask-layer");
						writer.WriteAttributeString("layer-id", item.Layer.LayerID);
						writer.WriteAttributeString("lower-bound", item.MinValue.ToString());
						writer.WriteAttributeString("upper-bound", item.MaxValue.ToString());
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				// Save AHP data (if any)
				if (m_Type == DataLayerType.CompositeLayer && m_CompositeMethod == CompositeMethod.AHP) {
					writer.WriteStartElement("ahp-layers");
					foreach (DataLayerItem ahpLayer in m_AHPLayers) {
						writer.WriteStartElement("ahp-layer");
						writer.WriteAttributeString("layer-id", ahpLayer.LayerID);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteStartElement("ahp-map");
					foreach (AHPItem item in m_AHPMap) {
						writer.WriteStartElement("ahp-choice");
						writer.WriteAttributeString("a", item.Source.LayerID);
						writer.WriteAttributeString("b", item.Target.LayerID);
						writer.WriteAttributeString("w", item.Weight.ToString());
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				// Store function text (if any)
				if (m_Type == DataLayerType.CompositeLayer && m_CompositeMethod == CompositeMethod.Function) {
					// WriteString escapes markup characters, so the expression text round-trips as
					// element text.
					writer.WriteStartElement("function");
					writer.WriteString(m_FunctionText);
					writer.WriteEndElement();
				}


			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// The layer's classes as the map draws them, over its bounds on the cells of
		/// resolutionLayer, as a new engine layer that the caller disposes.
		/// </summary>
		private IntPtr ClassesOnGrid(DataLayerItem resolutionLayer) {
			int[] size;
			// The bounds are snapped to the resolution layer's cells, and size receives the width
			// and height in cells.
			double[] bounds = AdjustBoundsForResolution(GeoBounds(), out size, resolutionLayer);
			IntPtr classes = LayerCreateCombination();
			LayerRecreateBin(classes, Projection, BuildAffineTransform(bounds, size[0], size[1]), size[0], size[1]);
			ClassifiedDataProvider src = ClassifiedData(bounds, size[0], size[1], null);
			byte[] row = new byte[size[0]];
			// When ClassifiedData returns null the loop never runs and the new raster keeps
			// whatever LayerRecreateBin gave it. Each row holds one byte per cell.
			for (int y = 0; src != null && y < size[1]; y++) {
				src.GetRow(y, row);
				LayerSetBinRow(classes, y, row);
			}
			return classes;
		}

		/// <summary>
		/// Writes a per-region report of the layer's classes on the cells of resolutionLayer.
		/// Multi-way mask layers are counted in managed code; every other layer is passed to the
		/// native LayerGenerateReport.
		/// </summary>
		public bool RegionReport(string reportPath, IntPtr regionData, Hashtable regionNames, bool bCellCount, DataLayerItem resolutionLayer) {
			// Special handling for multiway binary evaluation
			if (m_Type == DataLayerType.MultiWayLayer && m_MultiWayFunction == 0) {
				return GenerateMultiWayBinaryReport(reportPath, regionData, regionNames, bCellCount, resolutionLayer);
			}

			// The CSV header has one column per class, 1..BinCount, and uses a bin name when there
			// is one. For example, BinCount 3 with bin 2 named "High" gives "Region,Class
			// 1,High,Class 3", plus ",Mask" after Region when gMask is set.
			string header = "Region";
			string regions = "";
			if (gMask) header += ",Mask";
			for (int i = 1; i <= BinCount; i++) {
				if (BinNames.ContainsKey(i)) header += "," + BinNames[i];
				else header = header + ",Class " + i.ToString();
			}
			// Region names are packed into 200 fixed slots for IDs 1..200, each followed by '\x1'.
			// Names {1:"North", 3:"South"} start "North\x1\x1South\x1", and unnamed IDs leave
			// empty slots. IDs above 200 are not carried.
			for (int i = 1; i <= 200; i++) {
				if (regionNames.ContainsKey(i)) regions += (string)regionNames[i];
				regions += '\x1';
			}
			// The class raster exists only for the report call and is disposed right after it; the
			// call's result is returned.
			IntPtr classes = ClassesOnGrid(resolutionLayer);
			bool done = LayerGenerateReport(classes, reportPath, regionData, header, regions, BinCount, bCellCount);
			LayerDispose(classes);
			return done;
		}

		/// <summary>
		/// Counts, for each region value, how many mask cells are "in" (class 2) and how many are
		/// "in" or "out" (class 2 or 1). Other classes are ignored. Only the overlap of the two
		/// rasters is scanned when their sizes differ.
		/// </summary>
		private bool GenerateMultiWayBinaryReport(string reportPath, IntPtr regionData, Hashtable regionNames, bool bCellCount, DataLayerItem resolutionLayer) {
			// The report file is created or truncated before any scanning begins.
			StreamWriter writer = File.CreateText(reportPath);
			int w, h, rw, rh;
			Hashtable results = new Hashtable();
			// Cells equal to the region layer's no-data value are left out of every count.
			float noData = LayerGetNoData(regionData);
			IntPtr classes = ClassesOnGrid(resolutionLayer);
			GetLayerSize(classes, out w, out h);
			GetLayerSize(regionData, out rw, out rh);
			byte[] buffer = new byte[w];
			float[] regions = new float[rw];
			for (int y = 0; y < h && y < rh; y++) {
				LayerGetByteRow(classes, y, buffer);
				LayerGetFloatRow(regionData, y, regions);
				for (int x = 0; x < w && x < rw; x++) {
					float region = regions[x];
					byte value = buffer[x];
					if (region != noData) {
						// Results are keyed by the boxed float region value, and an entry is
						// created on first sight.
						Data.ReportRegion current = (Data.ReportRegion)results[region];
						if (current == null) {
							current = new Data.ReportRegion();
							results[region] = current;
						}
						if (value == 2) {
							current.OnCount++;
							current.TotalCount++;
						} else if (value == 1) {
							current.TotalCount++;
						}
					}
				}
			}
			LayerDispose(classes);

			writer.WriteLine("Region,In,Out");
			// We need to sort the list first
			ArrayList regionList = new ArrayList();
			// Keys are copied to a list and sorted so the rows come out in ascending region order.
			foreach (float index in results.Keys) {
				regionList.Add(index);
			}
			regionList.Sort();
			foreach (float index in regionList) {
				Data.ReportRegion current = (Data.ReportRegion)results[index];
				if (bCellCount) {
					// A region with no cells of class 1 or 2 is left out of the output. In
					// fraction mode this also prevents a division by zero.
					if (current.TotalCount > 0) {
						// The name is found by truncating the region to int, and a missing name
						// concatenates as an empty field. With On 30 and Total 40, this writes
						// "North,30,10"; fraction mode writes "North,0.75,0.25".
						writer.WriteLine(regionNames[(int)index] + "," + current.OnCount + "," + (current.TotalCount - current.OnCount));
					}
				} else {
					if (current.TotalCount > 0) {
						writer.WriteLine(regionNames[(int)index] + "," + (((double)current.OnCount) / current.TotalCount) + "," + (((double)current.TotalCount - current.OnCount) / current.TotalCount));
					}
				}
			}
			writer.Close();
			// The method returns true whenever it gets this far.
			return true;
		}

		/// <summary>
		/// Gathers the distinct integer values of a raster, sorted ascending. No-data, NaN, -9999
		/// and -9998 are skipped. The first non-integer value makes the whole result null. For
		/// example, cells 3, 1, 3 and 2.0 give [1,2,3], while any cell holding 2.5 gives null.
		/// Negative integers are kept.
		/// </summary>
		public static int[] GetCategorySet(IntPtr dataPtr) {
			int w, h;
			float noData = LayerGetNoData(dataPtr);
			Dictionary<int, bool> categories = new Dictionary<int, bool>();
			int maxValue = 0;
			GetLayerSize(dataPtr, out w, out h);
			float[] data = new float[w];
			for (int y = 0; y < h; y++) {
				LayerGetFloatRow(dataPtr, y, data);
				for (int x = 0; x < w; x++) {
					float value = data[x];
					if (value != noData && !Single.IsNaN(value) && value != -9999 && value != -9998) {
						if (value == Math.Floor(value)) {
							if ((int)value > maxValue) maxValue = (int)value;
							if (!categories.ContainsKey((int)value)) {
								categories.Add((int)value, true);
							}
						} else {
							// non-integer value found
							return null;
						}
					}
				}
			}
			int[] categoryList = new int[categories.Count];
			int n = 0;
			foreach (int category in categories.Keys) {
				categoryList[n++] = category;
			}
			Array.Sort(categoryList);
			return categoryList;
		}

		/// <summary>
		/// Categorical disk layers scan their own raster. Reclass layers return 1..ClassCount from
		/// the source layer's classified provider, where a 10 by 10 grid is requested and only the
		/// count is used. Every other case returns an empty array, never null.
		/// </summary>
		public int[] GetCategorySet() {
			if (m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.DiskNumericalCategorical) {
				return GetCategorySet(m_DataPtr);
			} else if (m_Type == DataLayerType.ReclassLayer || m_Type == DataLayerType.ReclassNumericalLayer) {
				if (m_XAxis != null) {
					ClassifiedDataProvider provider = m_XAxis.FullClassifiedData(m_XAxis.GeoBounds(), 10, 10, null);
					if (provider != null) {
						int count = provider.ClassCount();
						int[] result = new int[count];
						for (int i = 0; i < count; i++) result[i] = i + 1;
						return result;
					}
				}
			}
			return new int[0];
		}

		public static Dictionary<int, string> ReportingCategoryNames(IntPtr data, string path) {
			// Load category names from file, if available
			Dictionary<int, string> result = new Dictionary<int, string>();
			Dictionary<int, string> names = LoadReportingLayerNames(path);
			// GetCategorySet returns null for non-integer data; the regions named in the file then stand alone.
			foreach (int category in GetCategorySet(data) ?? new List<int>(names.Keys).ToArray()) {
				string name;
				if (!names.TryGetValue(category, out name)) {
					name = "Region " + category.ToString();
				}
				result.Add(category, name);
			}
			return result;
		}

		/// <summary>
		/// Reads names from the raster path with a .txt extension, one "index=name" per line,
		/// trimming both sides. For example, "3 = Forest" gives 3:"Forest". Lines with no '=' or a
		/// leading '=' are skipped. A bad index or a duplicate ends reading through the empty
		/// catch, and the entries read so far are kept. When no .txt exists, a non-null attribute
		/// table is used; otherwise the result is empty.
		/// </summary>
		public static Dictionary<int, string> LoadReportingLayerNames(string reportingLayerPath) {
			// Look for a TXT file
			string nameFilePath = Path.ChangeExtension(reportingLayerPath, ".txt");
			Dictionary<int, string> result = new Dictionary<int, string>();
			if (File.Exists(nameFilePath)) {
				// Use the name file if available
				try {
					using StreamReader reader = File.OpenText(nameFilePath);
					string line;
					while ((line = reader.ReadLine()) != null) {
						int pos = line.IndexOf("=");
						if (pos > 0) {
							int index = int.Parse(line.Substring(0, pos).Trim());
							string name = line.Substring(pos + 1).Trim();
							result.Add(index, name);
						}
					}
				} catch {}
			} else {
				// Try to load an RAT
				Dictionary<int, string> rat = LoadRasterAttributeTable(reportingLayerPath);
				if (rat != null) return rat;
			}
			return result;
		}


		public string LogText {
			// The getter trims, while the setter stores the text as given.
			get { return m_LogText.Trim(); }
			set { m_LogText = value; }
		}

		/// <summary>
		/// Returns true only when the .xml sidecar exists and holds a parseable float-data
		/// attribute; isFloat then carries that value. A missing attribute reads as "" from
		/// GetAttribute and yields false, and any load or parse error also yields false with
		/// isFloat false.
		/// </summary>
		public static bool GetIsClassifiedFloatData(string path, out bool isFloat) {
			isFloat = false;
			string xmlPath = Path.ChangeExtension(path, ".xml");
			if (!File.Exists(xmlPath)) return false;
			try {
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(xmlPath);
				string s = xmlDoc.DocumentElement.GetAttribute("float-data");
				if (s == null || s == "") return false;
				isFloat = bool.Parse(s);
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// The .xml sidecar takes precedence, and the .txt file is read only when no .xml exists.
		/// The log text is reset to "" first, so it stays empty when neither file exists. Load and
		/// parse errors in the XML branch are not caught here and reach the caller.
		/// </summary>
		public void LoadClassifiedLogText() {
			// Load from XML file
			string xmlPath = Path.ChangeExtension(m_Path, ".xml");
			// Load from TXT file
			string textPath = Path.ChangeExtension(m_Path, ".txt");
			string result = null;

			m_LogText = "";
			if (File.Exists(xmlPath)) {
				int count = 0;
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(xmlPath);
				XmlElement root = xmlDoc.DocumentElement;
				// Attempt to load minimum/maximum from XML
				string minimumValue = root.GetAttribute("min-value");
				string maximumValue = root.GetAttribute("max-value");
				// The stored range changes only for attributes that are present and non-empty.
				if (minimumValue.Length > 0) m_MinValue = float.Parse(minimumValue);
				if (maximumValue.Length > 0) m_MaxValue = float.Parse(maximumValue);

				// Attempt to load reverse setting
				if (xmlDoc.DocumentElement.HasAttribute("reverse")) {
					m_Reverse = bool.Parse(xmlDoc.DocumentElement.GetAttribute("reverse"));
				}

				// Attempt to load log-text from XML
				XmlElement logEntry = xmlDoc.SelectSingleNode("classified-data/log-text") as XmlElement;
				if (logEntry != null) m_LogText = logEntry.InnerText;
				if (root.HasAttribute("export-class-count")) {
					m_ImportClassCount = int.Parse(root.GetAttribute("export-class-count"));
				}

				// A greyscale sidecar sets the flag and skips class counting and splits, so
				// BinCount is left unchanged; class names and colours are still read below.
				if (xmlDoc.DocumentElement.GetAttribute("layer-type") == "greyscale") {
					// Greyscale (no classes, all smooth)
					m_GrayscaleClassified = true;
				} else {
					foreach (XmlElement entry in xmlDoc.SelectNodes("classified-data/class")) {
						count++;
					}
					BinCount = count;

					// Load splits; abort if the correct number of splits is not available
					ArrayList splitValues = new ArrayList();
					foreach (XmlElement entry in xmlDoc.SelectNodes("classified-data/splits/threshold")) {
						splitValues.Add(float.Parse(entry.GetAttribute("value")));
					}

					// Splits are accepted only as exactly BinCount - 1 thresholds; for example, 5
					// classes need 4. Otherwise hasClassifiedClassSplits and m_ClassSplits keep
					// their earlier values.
					if (splitValues.Count == (BinCount - 1)) {
						hasClassifiedClassSplits = true;
						m_ClassSplits = new float[BinCount - 1];
						for (int i = 0; i < m_ClassSplits.Length; i++) {
							m_ClassSplits[i] = (float)splitValues[i];
						}
					}
				}

				// Load classes
				int k = 1;
				foreach (XmlElement entry in xmlDoc.SelectNodes("classified-data/class")) {
					string name = entry.GetAttribute("name");
					if (name != null && name != "") m_BinNames[k] = name;
					string colorValue = entry.GetAttribute("color");
					if (colorValue != null && colorValue != "") {
						string[] colorStringArray = colorValue.Split(new char[] { ',' });
						// A colour such as "255,128,0" becomes RGB (255,128,0) with full alpha.
						m_Colors[k - 1] = Color.FromArgb(int.Parse(colorStringArray[0]), int.Parse(colorStringArray[1]), int.Parse(colorStringArray[2]));
					}
					k++;
				}
			} else if (File.Exists(textPath)) {
				// Attempt to load from legacy text file
				StreamReader reader = File.OpenText(textPath);
				if (reader != null) {
					result = reader.ReadToEnd();
					reader.Close();
				}
				m_LogText = result;
			}
		}

		/// <summary>
		/// Any mode not listed leaves the splits untouched.
		/// </summary>
		private void ApplyDistributionMode() {
			if (m_DistributionMode == DistributionMode.EvenSpacing) {
				_ApplyEvenSpacing();
			} else if (m_DistributionMode == DistributionMode.EqualArea) {
				_ApplyEvenWeighting();
			} else if (m_DistributionMode == DistributionMode.Log) {
				_ApplyLogWeighting();
			} else if (m_DistributionMode == DistributionMode.StandardDeviation) {
				_ApplyStandardDeviation();
			} else if (m_DistributionMode == DistributionMode.NaturalBreaks) {
				_ApplyNaturalBreaks();
			}
		}

		/// <summary>
		/// With minimum 0, maximum 100 and 4 classes, the splits are 25, 50 and 75; custom bounds
		/// replace the data bounds when set.
		/// </summary>
		private void _ApplyEvenSpacing() {
			// Adjust the splits to provide an even distribution
			int classes = m_ClassSplits.Length + 1;
			int i;
			float minimum = m_MinValue;
			float maximum = m_MaxValue;
			if (m_HasCustomMinimum) minimum = m_CustomMinimum;
			if (m_HasCustomMaximum) maximum = m_CustomMaximum;
			for (i = 1; i < classes; i++) {
				float split = minimum + (maximum - minimum) * i / classes;
				m_ClassSplits[i - 1] = split;
			}
			ClearBitmapCache();
		}

		/// <summary>
		/// The splits sit at powers of ten above the minimum. For example, minimum 0, maximum 1000
		/// and 4 classes give log range 3 and splits of about 5.62, 31.6 and 177.8. When maximum is
		/// not above minimum, nothing changes and the bitmap cache is kept.
		/// </summary>
		private void _ApplyLogWeighting() {
			int classes = m_ClassSplits.Length + 1;
			int i;
			float minimum = m_MinValue;
			float maximum = m_MaxValue;
			if (m_HasCustomMinimum) minimum = m_CustomMinimum;
			if (m_HasCustomMaximum) maximum = m_CustomMaximum;
			if (maximum > minimum) {
				double mRange = Math.Log10(maximum - minimum);
				for (i = 1; i < classes; i++) {
					float split = minimum + (float)Math.Pow(10, mRange * i / classes);
					m_ClassSplits[i - 1] = split;
				}
				ClearBitmapCache();
			}
		}

		public double DistributionMean {
			get { return m_DistributionMean; }
		}

		private void _ApplyStandardDeviation() {
			int classes = m_ClassSplits.Length + 1;
			double stdDev = Math.Sqrt(m_DistributionVariance);
			for (int i = 1; i < classes; i++) {
				// With mean 50 and variance 100 (SD 10), an offset of -1 puts the split at 40.
				m_ClassSplits[i - 1] = (float)(this.DeviationOffset(i) * stdDev + m_DistributionMean);
			}
			ClearBitmapCache();
		}

		/// <summary>
		/// Adds the histogram buckets [lower, upper) and returns the sum of squared deviations
		/// divided by (n - 1) and then multiplied by n. For example, the values 1 and 3 give sum 4,
		/// square sum 10 and mean 2, so (10 - 8) / 1 * 2 = 4. Fewer than two values score 0.
		/// </summary>
		private double _EvalSDBC(int lower, int upper) {
			double tSum = 0;
			double tSumSqr = 0;
			int tCount = 0;
			double tMean;
			for (int i = lower; i < upper; i++) {
				tCount += m_DistributionCount[i];
				tSum += m_DistributionSum[i];
				tSumSqr += m_DistributionSumSqr[i];
			}
			if (tCount < 2) return 0;
			if (tCount > 0) {
				tMean = tSum / tCount;
			} else {
				tMean = 0;
			}
			return (tSumSqr - tSum * tMean) / (tCount - 1) * tCount;
		}

		/// <summary>
		/// Splits are ascending bucket indices with at least one entry, and they cut the histogram
		/// into [0,s0), [s0,s1) … [s_last, Length). For example, [40,80] over 128 buckets gives
		/// [0,40), [40,80) and [80,128).
		/// </summary>
		private double _TotalSDBC(int[] splits) {
			int c = splits.Length;
			double[] scores = new double[c + 1];
			scores[0] = _EvalSDBC(0, splits[0]);
			for (int i = 0; i < c - 1; i++) {
				scores[i + 1] = _EvalSDBC(splits[i], splits[i + 1]);
			}
			scores[c] = _EvalSDBC(splits[c - 1], m_Distribution.Length);
			double total = 0;
			for (int i = 0; i < scores.Length; i++) {
				total += scores[i];
			}
			return total;
		}

		/// <summary>
		/// Starts from evenly spaced buckets, such as 32, 64 and 96 for 3 splits over 128 buckets.
		/// It then hill-climbs: each split is tried one bucket lower, then one higher, and a move
		/// is kept only if it lowers the total score. Passes repeat until one makes no improvement.
		/// </summary>
		private void _ApplyNaturalBreaks() {
			int c = m_ClassSplits.Length;
			int[] bestSplits = new int[c];
			for (int i = 0; i < c; i++) {
				bestSplits[i] = m_Distribution.Length * (i + 1) / (c + 1);
			}
			double bestTotal = _TotalSDBC(bestSplits);
			bool bDone;
			double nTotal;
			do {
				bDone = false;
				for (int i = 0; i < bestSplits.Length; i++) {
					if (bestSplits[i] > 0) {
						// The neighbour checks keep the splits strictly increasing. After a kept
						// downward move, continue skips the upward trial for that split in this
						// pass.
						if (i == 0 || (bestSplits[i] - 1 > bestSplits[i - 1])) {
							bestSplits[i]--;
							nTotal = _TotalSDBC(bestSplits);
							if (nTotal < bestTotal) {
								bestTotal = nTotal;
								bDone = true;
								continue;
							} else {
								bestSplits[i]++;
							}
						}
					}
					if (bestSplits[i] < m_DistributionCount.Length - 1) {
						if (i == bestSplits.Length - 1 || (bestSplits[i] + 1 < bestSplits[i + 1])) {
							bestSplits[i]++;
							nTotal = _TotalSDBC(bestSplits);
							if (nTotal < bestTotal) {
								bestTotal = nTotal;
								bDone = true;
							} else {
								bestSplits[i]--;
							}
						}
					}
				}
			} while (bDone);
			for (int i = 0; i < c; i++) {
				// A bucket index over 128 gives a normalized fraction, so bucket 64 becomes 0.5
				// before denormalizing into data units.
				m_ClassSplits[i] = this.DenormalizeValue(bestSplits[i] / 128.0f);
			}
		}
		/// <summary>
		/// Places splits so that each class holds about equal histogram mass. With 4 classes and a
		/// total of 400, a split goes at the start of the first bucket where the mass before it
		/// reaches 100, then 200, then 300. At most one split is placed per bucket, and any split
		/// never reached keeps its old value.
		/// </summary>
		private void _ApplyEvenWeighting() {
			int classes = m_ClassSplits.Length + 1;
			float[] distribution = Distribution();
			int i;
			float total = 0;
			float count = 0;
			for (i = 0; i < 128; i++) total += distribution[i];
			float split = total / classes;
			int n = 1;
			for (i = 0; i < 128; i++) {
				if (count >= split && n < classes) {
					m_ClassSplits[n - 1] = DenormalizeValue(i / 128.0f);
					n++;
					split = total * n / classes;
				}
				count += distribution[i];
			}
			ClearBitmapCache();
		}

		/// <summary>
		/// Writes the sidecar (SourcePath with .xml) in the format LoadClassifiedLogText reads,
		/// replacing any existing file. float-data is always false, and each bin becomes a class
		/// element with its name and an "R,G,B" colour.
		/// </summary>
		public void WriteUserLayerLog() {
			using XmlTextWriter logWriter = new XmlTextWriter(Path.ChangeExtension(SourcePath, ".xml"), Encoding.UTF8);
			logWriter.WriteStartElement("classified-data");
			logWriter.WriteAttributeString("reverse", m_Reverse.ToString());
			logWriter.WriteAttributeString("min-value", EffectiveMinimum.ToString());
			logWriter.WriteAttributeString("max-value", EffectiveMaximum.ToString());
			logWriter.WriteAttributeString("float-data", "false");
			for (int i = 0; i < BinCount; i++) {
				logWriter.WriteStartElement("class");
				logWriter.WriteAttributeString("name", ClassName(i + 1));
				Color cl = Colors[i];
				logWriter.WriteAttributeString("color", string.Format("{0},{1},{2}", cl.R, cl.G, cl.B));
				logWriter.WriteEndElement();
			}

			// Save splits to make LogText arbitrary
			if (hasClassifiedClassSplits && ClassSplits != null) {
				logWriter.WriteStartElement("splits");
				foreach (float value in ClassSplits) {
					logWriter.WriteStartElement("threshold");
					logWriter.WriteAttributeString("value", value.ToString());
					logWriter.WriteEndElement();
				}
				logWriter.WriteEndElement();
			}

			logWriter.WriteEndElement();
			logWriter.Close();
		}

		/// <summary>
		/// The report text is built in memory first. An exception while generating it leaves
		/// whatever text was written up to that point in the log.
		/// </summary>
		public void WriteExportLog(string reportPath, string description, bool isFloat) {
			StringWriter tLogWriter = new StringWriter();

			try {
				tLogWriter.WriteLine(description);
				tLogWriter.WriteLine();
				this.GenerateReport(tLogWriter);
			} catch { }

			XmlTextWriter logWriter = new XmlTextWriter(reportPath, Encoding.UTF8);
			logWriter.WriteStartElement("classified-data");
			logWriter.WriteAttributeString("reverse", m_Reverse.ToString());
			logWriter.WriteAttributeString("min-value", EffectiveMinimum.ToString());
			logWriter.WriteAttributeString("max-value", EffectiveMaximum.ToString());
			// The class count from the last export is recorded only when that export was not float
			// data.
			if (!m_LastExportFloat) {
				logWriter.WriteAttributeString("export-class-count", m_LastExportClassCount.ToString());
			}
			logWriter.WriteAttributeString("float-data", isFloat.ToString());
			// Multi-way and numeric-categorical layers are marked greyscale instead of listing
			// classes, which LoadClassifiedLogText reads back as greyscale.
			if (Type == DataLayerType.MultiWayLayer || Type == DataLayerType.DiskNumericalCategorical) {
				logWriter.WriteAttributeString("layer-type", "greyscale");
			} else {
				for (int i = 0; i < BinCount; i++) {
					logWriter.WriteStartElement("class");
					logWriter.WriteAttributeString("name", ClassName(i + 1));
					Color cl = Colors[i];
					logWriter.WriteAttributeString("color", String.Format("{0},{1},{2}", cl.R, cl.G, cl.B));
					logWriter.WriteEndElement();
				}
			}
			logWriter.WriteStartElement("log-text");
			logWriter.WriteString(tLogWriter.ToString());
			logWriter.WriteEndElement();

			// Save any class-breaks so that they can be restored
			if (ClassSplits != null) {
				logWriter.WriteStartElement("splits");
				foreach (float value in ClassSplits) {
					logWriter.WriteStartElement("threshold");
					logWriter.WriteAttributeString("value", value.ToString());
					logWriter.WriteEndElement();
				}
				logWriter.WriteEndElement();
			}

			logWriter.WriteEndElement();
			logWriter.Close();
		}

		/// <summary>
		/// The layout is width and height as Int32, the no-data value, then h rows of w*4 bytes
		/// each, little-endian from BinaryWriter. For example, 100 by 50 cells give 12 + 20000 =
		/// 20012 bytes.
		/// </summary>
		public void WriteAsExportBinary(string path) {
			int w, h;
			FileStream f = File.Create(path);
			BinaryWriter writer = new BinaryWriter(f);
			LayerSize(out w, out h);
			writer.Write(w);
			writer.Write(h);
			writer.Write(LayerGetNoData(m_DataPtr));
			// One unmanaged row buffer is reused for every row and copied into a managed array
			// before each write, then freed after the loop.
			IntPtr buffer = Marshal.AllocCoTaskMem(w * 4);
			byte[] arrayBuffer = new byte[w * 4];
			for (int y = 0; y < h; y++) {
				LayerReadRow(m_DataPtr, y, buffer);
				Marshal.Copy(buffer, arrayBuffer, 0, w * 4);
				writer.Write(arrayBuffer);
			}
			Marshal.FreeCoTaskMem(buffer);
			writer.Close();
			f.Close();
		}

		/// <summary>
		/// Returns the stored path as is, not the project-relative form SaveTo writes.
		/// </summary>
		public string LayerPath {
			get { return m_Path; }
		}
	};
}
