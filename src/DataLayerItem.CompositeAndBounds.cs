/*
 * Holds the composite, AHP, raster access, bounds, colour-ramp and tip-file parts of
 * DataLayerItem. Most setters store the new value and then call UpdateLayer; the CompositeMethod
 * and FunctionText setters also rebuild the reverse InfluencedLayers links on every project layer.
 * Pairwise AHP judgements in m_AHPMap are turned into normalised LayerWeighting entries by
 * RecalcAHP. Geographic bounds are four-element arrays built from each raster's native affine
 * transform, and derived layers intersect the bounds of the layers they read. The live report
 * helper stores its arguments in static fields before driving the native report entry points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using PRITAVIO.Colours;
using PRITAVIO.Function;
using PRITAVIO.Import;
using PRITAVIO.Model;
using PRITAVIO;
using PRITAVIO.Evaluate;

using System.Resources;
using System.Runtime.InteropServices;

namespace PRITAVIO
{
	public partial class DataLayerItem
	{
		public bool MultiMatchAny
		{
			get {
				return m_MultiMatchAny;
			}
			set {
				m_MultiMatchAny = value;
				UpdateLayer();
			}
		}

		public PRITAVIO.Evaluate.CompositeFunction ManualCompositeFunction
		{
			get {
				return m_ManualCompositeFunction;
			}
			set {
				m_ManualCompositeFunction = value;
				UpdateLayer();
			}
		}

		/// <summary>
		/// Native entry point that starts a live report for a layer handle and a category. The
		/// managed LayerLiveReport overload below calls it.
		/// </summary>
		[ DllImport("FENDABEXEngine.dll" ,EntryPoint="LayerLiveReport" )]  public static extern void LayerLiveReport(nint  layer, float  category);

		/* ===========Properties used by dialog boxes =========== */
		public void RebuildInfluencedLayers(PRITAVIO.Model.Project proj)
		{
			// Only composite layers have their influence links rebuilt here; for other types this
			// does nothing.
			if (m_Type == DataLayerType.CompositeLayer)
			{
				RebuildCompositeInfluencedLayers(proj.Layers);
			}
		}
		/// <summary>
		/// Collects the layers this composite reads, then walks every given layer. It adds this
		/// composite to the InfluencedLayers of each contributor and removes it from every other
		/// layer, so each list holds this composite at most once.
		/// </summary>
		private void RebuildCompositeInfluencedLayers(List<DataLayerItem> layers)
		{
			ArrayList influencingLayers = new ArrayList();
			if (m_CompositeMethod == CompositeMethod.Function)
			{
				// Exceptions are swallowed. An unparsable FunctionText leaves only what was
				// gathered before the throw, and the loop below then unlinks this composite from
				// every layer not in that list.
				try
				{
					// Only the parse tree's layer references are used here, so the parser gets a
					// zeroed six-element array and fixed size arguments instead of a real layer
					// geometry.
					PRITAVIO.Function.Parser.Parser parser = new PRITAVIO.Function.Parser.Parser(Fill9999, FillNoData, layers, new double[6], 10, 10, null,false);
					PRITAVIO.Function.Parser.ParserNode parserNode = parser.ParseFunction(m_FunctionText);
					parserNode.InfluencingLayers(influencingLayers);
				}
				catch (Exception)
				{
				}
			}
			else
			{
				influencingLayers = new ArrayList();
				foreach (LayerWeighting weighting in Weighting)
				{
					// A layer whose weight is exactly zero does not count as influencing the
					// composite.
					if (weighting.Weight != 0f)
					{
						influencingLayers.Add(weighting.Layer);
					}
				}
			}
			foreach (DataLayerItem l in layers)
			{
				if (influencingLayers.Contains(l))
				{
					if (!l.InfluencedLayers.Contains(this))
					{
						l.InfluencedLayers.Add(this);
					}
				}
				else
				{
					if (l.InfluencedLayers.Contains(this))
					{
						l.InfluencedLayers.Remove(this);
					}
				}
			}
		}


		public CompositeMethod CompositeMethod
		{
			get {
				return m_CompositeMethod;
			}
			// AHP and ExpertChoice need a weighting list, so one is created if missing. The links
			// are then rebuilt from the main window's project, so that project must exist when
			// this setter runs.
			set {
				m_CompositeMethod = value;
				if (m_CompositeMethod == CompositeMethod.AHP ||
				    m_CompositeMethod == CompositeMethod.ExpertChoice)
				{
					if (m_Weighting == null)
					{
						m_Weighting = new List<LayerWeighting>();
					}
				}
				RebuildCompositeInfluencedLayers(VisualModel.MainWnd.Project.Layers);
				FireLinkingChanged();
				UpdateLayer();
			}
		}

		public bool UseAHP
		{
			get {
				// ExpertChoice also uses weightings, but it reports false here.
				return m_CompositeMethod == CompositeMethod.AHP;
			}
		}

		/*
		 * Used by UseAHP Properties dialogs to transmit ahp layers across to
		 * the AHPWeighting dialog.
		 */
		public List<DataLayerItem> AHPLayers
		{
			get {
				return m_AHPLayers;
			}
			set
			{
				m_AHPLayers = value;
				UpdateLayer();
			}
		}

		public string FunctionText
		{
			get {
				return  m_FunctionText;
			}
			// The links are rebuilt before UpdateLayer so that the layer is redrawn with the new
			// dependencies already in place.
			set {
				m_FunctionText = value;
				RebuildCompositeInfluencedLayers(VisualModel.MainWnd.Project.Layers);
				UpdateLayer();
				FireLinkingChanged();
			}
		}

		/// <summary>
		/// Looks up one cell of the Saaty pairwise matrix. The diagonal is 1. A stored (l1,l2)
		/// entry gives its weight and a stored (l2,l1) entry gives its reciprocal, so an item
		/// (A,B,3) yields 3 for A against B and about 0.333 for B against A. The first matching
		/// item wins, and unmatched pairs count as 1. A reversed weight of zero gives positive
		/// infinity, because 1.0 makes the division floating-point.
		/// </summary>
		private double GetAHPWeight(DataLayerItem l1, DataLayerItem l2)
		{
			if (l1 == l2)
			{
				return 1.0;
			}
			foreach (AHPItem item in m_AHPMap)
			{
				if (item.Source == l1 && item.Target == l2)
				{
					return item.Weight;
				}
				if (item.Source == l2 && item.Target == l1)
				{
					return 1.0 / item.Weight;
				}
			}
			return 1.0;
		}

		/// <summary>
		/// Each layer's weight is its matrix row sum divided by the grand total, so the weights add
		/// up to 1. With A rated 3 against B, the matrix is [[1,3],[1/3,1]] and the total is 5.333.
		/// A's row sum of 4 gives 0.75 and B's 1.333 gives 0.25. With no AHP layers the result is
		/// an empty list.
		/// </summary>
		public void RecalcAHP()
		{
			{
				double sum = 0;
				
				for (int i=0; i<m_AHPLayers.Count; i++)
				{
					DataLayerItem l1 = m_AHPLayers[i];
					for (int j=0; j<m_AHPLayers.Count; j++)
					{
						DataLayerItem l2 = m_AHPLayers[j];
						sum += GetAHPWeight(l1, l2);
					}
				}
				
				// A new list replaces the old one, so any earlier manual weights are discarded and
				// holders of the old list do not see the update.
				m_Weighting = new List<LayerWeighting>();
				
				for (int i=0; i<m_AHPLayers.Count; i++)
				{
					DataLayerItem l1 = m_AHPLayers[i];
					
					double lSum = 0;
					for (int j=0; j<m_AHPLayers.Count; j++)
					{
						DataLayerItem l2 = m_AHPLayers[j];
						lSum += GetAHPWeight(l1, l2);
					}
					
					m_Weighting.Add(new LayerWeighting(l1, (float)(lSum / sum),false));
				}
			}
			
			// Listeners are notified before the layer is updated.
			if (Changed != null)
			{
				Changed(this);
			}
			
			UpdateLayer();
		}
		
		internal List<AHPItem> AHPMap
		{
			get {
				return m_AHPMap;
			}
			// Setting the map recomputes the weights at once, so AHPLayers should already be set.
			set {
				m_AHPMap = value;
				RecalcAHP();
			}
		}

		/* ========== Path Management Tools ========== */
		public static bool IsTemporalDataset(string path)
		{
			// A temporal dataset is recognised as a directory that contains temporalData.xml.
			return File.Exists(System.IO.Path.Combine(path, "temporalData.xml"));
		}

		/* ========== Ramp Handling and Pixelification ========= */
		public static System.Drawing.Color[] BuildColorRamp(Project proj, string colorScheme, int colorCount)
		{
			// Samples the ramp evenly from 0 to 1 inclusive; five colours use positions 0, 0.25,
			// 0.5, 0.75 and 1. A count of 1 divides 0 by 0 and passes NaN to FromRamp. A count of
			// 0 gives an empty array.
			System.Drawing.Color[] colors = new System.Drawing.Color[colorCount];
			for (int i = 0; i < colorCount; i++)
			{
				float f = (float)i / (float)(colorCount - 1);
				colors[i] = PRITAVIO.Colours.ColourManager.FromRamp(proj, f, colorScheme);
			}

			return colors;
		}

		public static List<System.Drawing.Color> GetDefaultColors(Project proj, int colorCount, string colorScheme)
		{
			// Uses the same even sampling as BuildColorRamp but returns a list.
			List<System.Drawing.Color> colors = new List<System.Drawing.Color>();
			for (int i = 0; i < colorCount; i++)
			{
				float f = (float)i / (float)(colorCount - 1);
				colors.Add(PRITAVIO.Colours.ColourManager.FromRamp(proj, f, colorScheme));
			}

			return colors;
		}

		private void LoadDefaultColors(int colorCount)
		{
			m_Colors = GetDefaultColors(m_Project, colorCount, m_ColorScheme);
		}

		/* ========== Data Access	=========== */
		public float[] GetFloatRow(int row)
		{
			// Allocates one full row. Cells equal to the layer's no-data value become NaN so
			// callers can test them with float.IsNaN.
			int xsize, ysize;
			LayerSize(out xsize, out ysize);
			float[] tmp = new float[xsize];
			LayerGetFloatRow(m_DataPtr, row, tmp);
			float NoDataVal = LayerGetNoData(m_DataPtr);
			for (int i = 0; i < xsize; i++)
			{
				if (tmp[i] == NoDataVal)
				{
					tmp[i] = float.NaN;
				}
			}
			return tmp;
		}
		
		public void GetFloatRow(float[] data, int row, int xsize)
		{
			// Fills a buffer supplied by the caller, which must hold a whole row. xsize limits
			// only the NaN replacement pass.
			LayerGetFloatRow(m_DataPtr, row, data);
			float NoDataVal = LayerGetNoData(m_DataPtr);
			for (int i = 0; i < xsize; i++)
			{
				if (data[i] == NoDataVal)
				{
					data[i] = float.NaN;
				}
			}
		}
		
		public byte[] GetByteRow(int row)
		{
			int xsize, ysize;
			LayerSize(out xsize, out ysize);
			byte[] tmp = new byte[xsize];
			// Byte rows are returned raw, with no no-data conversion.
			LayerGetByteRow(m_DataPtr, row, tmp);
			return tmp;
		}

		/* ========== COLOUR MANAGEMENT ========== */
		public string ColorScheme
		{
			get {
				return m_ColorScheme;
			}
			set {
				m_ColorScheme = value;
				// Colours are regenerated only when a palette already exists, and the current
				// colour count is kept; otherwise the scheme is only stored for later.
				if (m_Colors != null)
				{
					LoadDefaultColors(m_Colors.Count);
					UpdateLayer();
				}
			}
		}

		public bool Fill9999
		{
			get {
				return m_Fill9999;
			}
			set {
				// This flag is also passed to the parser when composite links are rebuilt.
				m_Fill9999 = value;
				UpdateLayer();
				if (Changed != null)
				{ Changed(this); }
			}
		}


		public bool FillNoData
		{
			get {
				return m_FillNoData;
			}
			set {
				m_FillNoData = value;
				UpdateLayer();
				if (Changed != null)
				{ Changed(this); }
			}
		}

		/* ========== Geo Referencing ========== */
		public int RasterWidth
		{
			get {
				int width, height;
				// Width and height are read from the native layer on every access and are not
				// cached.
				GetLayerSize(m_DataPtr, out width, out height);
				return width;
			}
		}

		public int RasterHeight
		{
			get {
				int width, height;
				GetLayerSize(m_DataPtr, out width, out height);
				return height;
			}
		}

		/// <summary>
		/// Intersects two rectangles laid out as [x0, y0, x1, y1]; both arguments are whole
		/// rectangles. The axis direction is taken from the first argument, so a descending y axis
		/// uses min and max the other way round. For example, x 0..10 and 5..20 give 5..10, and y
		/// 100..50 and 80..0 give 80..50. When there is no overlap, such as 0..10 against 20..30,
		/// the result is all zeros.
		/// </summary>
		static double[] IntersectBounds(double[] xbounds, double[] ybounds)
		{
			double[] bounds = new double[4];
			if (xbounds[0] < xbounds[2])
			{
				bounds[0] = Math.Max(xbounds[0], ybounds[0]);
				bounds[2] = Math.Min(xbounds[2], ybounds[2]);
				if (bounds[2] < bounds[0])
				{
					return new double[4];
				}
			}
			else
			{
				bounds[0] = Math.Min(xbounds[0], ybounds[0]);
				bounds[2] = Math.Max(xbounds[2], ybounds[2]);
				if (bounds[0] < bounds[2])
				{
					return new double[4];
				}
			}
			
			
			if (xbounds[1] < xbounds[3])
			{
				bounds[1] = Math.Max(xbounds[1], ybounds[1]);
				bounds[3] = Math.Min(xbounds[3], ybounds[3]);
				if (bounds[3] < bounds[1])
				{
					return new double[4];
				}
			}
			else
			{
				bounds[1] = Math.Min(xbounds[1], ybounds[1]);
				bounds[3] = Math.Max(xbounds[3], ybounds[3]);
				if (bounds[1] < bounds[3])
				{
					return new double[4];
				}
			}
			
			return bounds;
		}
		
		/// <summary>
		/// Uses the same layout and orientation handling as IntersectBounds but keeps the widest
		/// extent, so 0..10 and 20..30 give 0..30.
		/// </summary>
		static double[] UnionBounds(double[] xbounds, double[] ybounds)
		{
			double[] bounds = new double[4];
			if (xbounds[0] < xbounds[2])
			{
				bounds[0] = Math.Min(xbounds[0], ybounds[0]);
				bounds[2] = Math.Max(xbounds[2], ybounds[2]);
				if (bounds[2] < bounds[0])
				{
					return new double[4];
				}
			}
			else
			{
				bounds[0] = Math.Max(xbounds[0], ybounds[0]);
				bounds[2] = Math.Min(xbounds[2], ybounds[2]);
				if (bounds[0] < bounds[2])
				{
					return new double[4];
				}
			}
			
			if (xbounds[1] < xbounds[3])
			{
				bounds[1] = Math.Min(xbounds[1], ybounds[1]);
				bounds[3] = Math.Max(xbounds[3], ybounds[3]);
				if (bounds[3] < bounds[1])
				{
					return new double[4];
				}
			}
			else
			{
				bounds[1] = Math.Max(xbounds[1], ybounds[1]);
				bounds[3] = Math.Min(xbounds[3], ybounds[3]);
				if (bounds[1] < bounds[3])
				{
					return new double[4];
				}
			}
			
			return bounds;
		}

		/// <summary>
		/// Reads the transform as origin x at index 0, cell width at 1, origin y at 3 and cell
		/// height at 5; indices 2 and 4 are ignored. Origin (100, 500) with cells of 10 and -10
		/// over 300x200 gives [100, 500, 3100, -1500]. A null handle gives zeros.
		/// </summary>
		public static double[] CalcDataGeoBounds(nint data)
		{
			double[] matrix = new double[6];
			double[] bounds = new double[4];
			if (data == IntPtr.Zero)
			{
				return bounds;
			}
			GetLayerAffineTransform(data, matrix);
			
			int width;
			int height;
			GetLayerSize(data, out width, out height);
			
			bounds[0] = matrix[0];
			bounds[1] = matrix[3];
			bounds[2] = matrix[0] + matrix[1] * width;
			bounds[3] = matrix[3] + matrix[5] * height;
			
			return bounds;
		}
		
		public int[] MaxSamplesForBounds(double[] bounds)
		{
			int[] maxSamples = new int[2];
			// A zero-width or zero-height area gives [0, 0].
			if ((bounds[0] == bounds[2]) || (bounds[1] == bounds[3]))
			{
				return maxSamples;
			}

			// Disk and user layers report their full raster size whatever the requested bounds.
			if ((m_Type == DataLayerType.DiskData) ||
			    (m_Type == DataLayerType.DiskClassifiedData) ||
			    (m_Type == DataLayerType.DiskCategoricalData) ||
			    (m_Type == DataLayerType.DiskNumericalCategorical) ||
			    (m_Type == DataLayerType.UserLayer))
			{
				int width;
				int height;
				GetLayerSize(m_DataPtr, out width, out height);
				maxSamples[0] = width;
				maxSamples[1] = height;
			}
			else
			{
				// Derived layers take, for width and height separately, the largest value over
				// their contributing layers, found by recursion. With no contributors the result
				// stays [0, 0].
				ArrayList contrib = new ArrayList();
				BuildContributingLayers(contrib);
				for (int  i = 0; i < contrib.Count; i ++)
				{
					DataLayerItem l = contrib[i] as DataLayerItem;
					if (i == 0)
					{
						maxSamples = l.MaxSamplesForBounds(bounds);
					}
					else
					{
						int [] tmp = l.MaxSamplesForBounds(bounds);
						maxSamples[0] = Math.Max(maxSamples[0], tmp[0]);
						maxSamples[1] = Math.Max(maxSamples[1], tmp[1]);
					}
				}
			}
			return maxSamples;
		}
		
		public double[] GeoBounds()
		{
			double[] bounds = new double[4];

			// Disk layers and user layers read their own raster. Two-way, composite and multi-way
			// layers intersect the bounds of their inputs, and reclass and overlay-range layers
			// follow their single source. A missing source gives zeros, and any other type throws.
			if ((m_Type == DataLayerType.DiskData) ||
			    (m_Type == DataLayerType.DiskCategoricalData) ||
			    (m_Type == DataLayerType.DiskNumericalCategorical) ||
			    (m_Type == DataLayerType.DiskClassifiedData))
			{
				return CalcDataGeoBounds(m_DataPtr);
			}
			if (m_Type == DataLayerType.TwoWayLayer)
			{
				if ((m_XAxis != null) && (m_YAxis != null))
				{
					double[] xbounds = m_XAxis.GeoBounds();
					double[] ybounds = m_YAxis.GeoBounds();
					return IntersectBounds(xbounds, ybounds);
				}
				return bounds;
			}
			if (m_Type == DataLayerType.CompositeLayer)
			{
				ArrayList info = new ArrayList();
				BuildContributingLayers(info);
				for (int  i = 0; i < info.Count; i ++)
				{
					DataLayerItem li = (DataLayerItem)info[i];
					if (i == 0)
					{
						bounds = li.GeoBounds();
					}
					else
					{
						bounds = IntersectBounds(bounds, li.GeoBounds());
					}
				}
				return bounds;
			}
			if (m_Type == DataLayerType.MultiWayLayer)
			{
				if (m_MultiWayMap != null)
				{
					bool first = true;
					// The orientation of the result follows whichever key is enumerated first.
					foreach (DataLayerItem l in m_MultiWayMap.Keys)
					{
						if (first)
						{
							bounds = l.GeoBounds();
							first = false;
						}
						else
						{
							bounds = IntersectBounds(bounds, l.GeoBounds());
						}
					}
				}
				return bounds;
			}
			if (m_Type == DataLayerType.UserLayer)
			{
				return CalcDataGeoBounds(m_DataPtr);
			}
			if (m_Type == DataLayerType.OverlayRange)
			{
				if (m_OverlayRangeDomain != null)
				{
					return m_OverlayRangeDomain.GeoBounds();
				}
				else
				{
					return bounds;
				}
			}
			if ((m_Type == DataLayerType.ReclassLayer) ||
			    (m_Type == DataLayerType.ReclassNumericalLayer))
			{
				if (m_XAxis != null)
				{
					return m_XAxis.GeoBounds();
				}
				else
				{
					return bounds;
				}
			}
			
			throw new Exception("Unimplemented bounds");
		}

		public float[] NormalSplits
		{
			get {
				if (m_ClassSplits == null)
					return null;
				// Builds a new array of values passed through NormalizeValue and leaves the stored
				// splits unchanged; it returns null when no splits exist.
				float[] normSplits = new float[m_ClassSplits.Length];
				for (int i=0; i<normSplits.Length; i++)
					normSplits[i] = NormalizeValue(m_ClassSplits[i]);
				return normSplits;
			}
		}

		public float[] ClassifySplits
		{
			get {
				// Returns the stored array itself, so a caller that changes its elements changes
				// this layer's splits.
				return m_ClassSplits;
			}
		}

		public bool HasInfo
		{
			get {
				return (m_Source != null) && m_Source.HasTip;
			}
		}

		public bool HasLog
		{
			get {
				return (m_LogText != null) && (m_LogText.Length > 0);
			}
		}

		public static  void LayerLiveReport(nint regionLayer, ArrayList regions, DataLayerItem reportLayer, bool reportGray, int startReportClass, int endReportClass)
		{
			// These static fields are shared by all instances and are set even when the handle is
			// null.
			currentLiveRegionLayer = regionLayer;
			currentLiveRegions = regions;
			currentLiveReportLayer = reportLayer;
			currentLiveReportGray = reportGray;
			currentLiveReportStartClass = startReportClass;
			currentLiveReportEndClass = endReportClass;

			// With a null handle only a category of 0 is sent, and no regions or class range are
			// passed on.
			if (regionLayer == IntPtr.Zero)
			{
				LayerLiveReport(regionLayer, 0.0f);
				return;
			}

			// regions must be non-empty and hold boxed ints, or the unboxing or indexing throws.
			// The first region starts the report and the rest are added one by one.
			LayerLiveReport(regionLayer, (int)regions[0]);
			for (int i = 1; i < regions.Count; i++)
			{
				LayerLiveReportAddItem((int)regions[i]);
			}
			LayerLiveClassRange(reportGray ? 1 : 0, startReportClass, endReportClass);
		}

		/* ========================= Paths ======================== */
		public static bool PathHasInfo(String path)
		{
			// A tip file sits beside the data file with its extension replaced by .tip.
			return File.Exists(Path.ChangeExtension(path, ".tip"));
		}

		public static string PathReadInfo(String path)
		{
			// The first line of the tip file is read and discarded, and the rest is returned as
			// one string. A missing file gives an empty string.
			String tipPath = Path.ChangeExtension(path, ".tip");
			if (File.Exists(tipPath))
			{
				StreamReader textIn = File.OpenText(tipPath);
				string line1 = textIn.ReadLine();
				string result = textIn.ReadToEnd();
				textIn.Close();
				return result;
			}
			else
			{
				return "";
			}
		}

		public string Info
		{
			get {
				// A layer without a path has no info.
				if (m_Path == null)
				{
					return "";
				}
				String tipPath = Path.ChangeExtension(m_Path, ".tip");
				if (File.Exists(tipPath))
				{
					StreamReader textIn = File.OpenText(tipPath);
					string line1 = textIn.ReadLine();
					string result = textIn.ReadToEnd();
					textIn.Close();
					return result;
				}
				else
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Like PathReadInfo, this skips the first line, but it returns the remaining lines one by
		/// one. A null path gives an empty list.
		/// </summary>
		public static List<string> InfoLines(String path)
		{
			List<string> lines = new List<string>();
			if (path == null)
			{
				return lines;
			}
			String tipPath = Path.ChangeExtension(path, ".tip");
			if (File.Exists(tipPath))
			{
				using (StreamReader textIn = File.OpenText(tipPath))
				{
					string line = textIn.ReadLine();
					while (!textIn.EndOfStream)
					{
						lines.Add( textIn.ReadLine());
					}
				}
			}
			return lines;
		}

		public override String ToString()
		{
			return m_Caption;
		}
		
		public String ResolutionCellSize
		{
			get {
				if (HasInfo)
				{
					// Splitting on both \r and \n leaves empty entries for CRLF text, but these
					// never match the prefix.
					String[] lines = Info.Split( new char[2]{ '\r', '\n'} );
					foreach (String line in lines) {
						if (line.StartsWith("Resolution:")) {
							// Drops the 11-character "Resolution:" prefix and trims the rest, so
							// "Resolution: 30 m" gives "30 m".
							return line.Substring(11).Trim();
						}
					}
				}
				return "";			
			}
		}

		/// <summary>
		/// Index 0 is a fixed zero. Other indexes are measured from BinCount/2, halved when there
		/// are more than 7 bins and doubled when there are fewer than 4. With 8 bins, index 6 gives
		/// (6-4)*0.5 = 1. With 3 bins, index 1 gives (1-1.5)*2 = -1. With 5 bins, index 3 gives 0.5
		/// unchanged.
		/// </summary>
		public float DeviationOffset(int idx)
		{
			if (idx == 0)
			{
				return 0.0f;
			}
			float BinMid = BinCount / 2.0f;
			float unscaled = idx - BinMid;
			if (BinCount > 7)
			{
				unscaled *= 0.5f;
			}
			if (BinCount < 4)
			{
				unscaled *= 2;
			}
			return unscaled;
		}

		public string DeviationLabel(int idx)
		{
			if (idx == 0)
			{
				return "";
			}
			float val = DeviationOffset(idx);
			// Offsets within 0.001 of zero are labelled with the mean symbol. Others print as the
			// number followed by "s", for example "-1s", using the current culture's number
			// format.
			if (Math.Abs(val) <= 0.001f )
			{
				return "µ";
			}
			return val + "s";
		}
		public string OverlayPath
		{
			get {
				return  internalOverlayPath;
			}
			set {
				internalOverlayPath = value;
			}
		}
		/// <summary>
		/// Being static, this cache is shared by every DataLayerItem.
		/// </summary>
		private static PRITAVIO.Import.FileInfoCache<Dictionary<string, string> > tipLookupCache=new PRITAVIO.Import.FileInfoCache<Dictionary<string, string> >(ScanTipIndex);
	}
	
	/*
 * Internal structure used to capture the saaty weights between layers.
 */
	internal class AHPItem
	{
		/// <summary>
		/// One pairwise judgement. Weight is an integer, so only whole-number ratios are stored,
		/// and fractions arise only from the reverse lookup in GetAHPWeight.
		/// </summary>
		internal DataLayerItem Source;
		internal DataLayerItem Target;
		internal int Weight;
		internal AHPItem(DataLayerItem s, DataLayerItem t, int w)
		{
			Source = s;
			Target = t;
			Weight = w;
		}
	}

	/**
	 * Simple class to hold temporal dataset items in a listbox.
	 */	
	internal class TemporalLayerInstance
	{
		internal string Path;
		internal System.DateTime Date;
		internal bool showDay;
		
		internal TemporalLayerInstance(string p, System.DateTime d)
		{
			Path = p;
			Date = d;
			showDay = true;
		}
		
		/// <summary>
		/// The text shown in the list box is a day number, the full month name and a four-digit
		/// year. When showDay is false the day is left out.
		/// </summary>
		public override string ToString()
		{
			if (showDay)
			{
				return Date.ToString("d MMMM yyyy");
			}
			else
			{
				return Date.ToString("MMMM yyyy");
			}
		}
	}
}
