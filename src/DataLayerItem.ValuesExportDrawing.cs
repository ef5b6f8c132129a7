/*
 * Switches a layer's backing file and data type, samples single-point values, resolves category
 * weights and projection, exports the layer raster to disk, and paints the layer with its underlay
 * and overlay points. Point queries turn a fractional offset (0 to 1 across the render bounds)
 * into a geographic point and build a degenerate bounds box {x, y, x, y}. They check a mask
 * provider first, then read one row from a float or classified provider. Export walks the same
 * providers row by row over a snapped extent. DrawTo keeps its last bitmap, native handle, bounds
 * and size in the drawToCache_* fields and disposes only bitmaps that are not that cached one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

using PRITAVIO.Dialogs;
using PRITAVIO.Evaluate;
using PRITAVIO.Model;

namespace PRITAVIO
{
	public partial class DataLayerItem
	{
		/// <summary>
		/// Replaces the native data handle and re-derives the layer type from the new file. If the
		/// file reports classified/float metadata, bFloat picks continuous or classified. Otherwise
		/// only a layer that was already classified is re-tested. It stays classified when the
		/// loose categorical test is nonzero and becomes continuous otherwise. Any other type is
		/// left unchanged.
		/// </summary>
		public void ChangeSource(string path)
		{
			// dispose of old resources
			if (m_DataPtr != IntPtr.Zero)
				LayerDispose(m_DataPtr);

			// change the path
			m_Path = path;
			m_Source = new SourceLayer(path);

			// load the new data
			m_DataPtr = OpenDataLayer(path);
			bool bFloat;
			if (GetIsClassifiedFloatData(path, out bFloat)) {
				if (bFloat) {
					m_Type = DataLayerType.DiskContinuousData;
				}
				else {
					m_Type = DataLayerType.DiskClassifiedData;
					LayerMarkClassifiedData(m_DataPtr);
				}

				LoadClassifiedLogText();
			}
			else {
				// Without metadata, a previously classified layer keeps that type only if the new
				// data still looks categorical.
				if (m_Type == DataLayerType.DiskClassifiedData) {
					if (LayerIsCategoricalLoose(m_DataPtr) != 0) {
						LayerMarkClassifiedData(m_DataPtr);
						LoadClassifiedLogText();
					}
					else 
						m_Type = DataLayerType.DiskContinuousData;
				}
			}

			m_IsBroken = false;

			VisualModel.MainWnd.ClearContext();
			// The cached DrawTo bitmap belongs to the old source, so it is dropped before the
			// layer is redrawn.
			ClearBitmapCache();
			UpdateLayer();
			VisualModel.MainWnd.ctlVisualPane_SelectedLayerChanged();
		}

		/// <summary>
		/// Sets the native type, then builds CategoricalMap with every category value present in
		/// the data mapped to 1. Repeated values collapse to one key because the indexer
		/// overwrites.
		/// </summary>
		public void SwitchToCategorical()
		{
			m_Type = DataLayerType.DiskCategoricalData;
			LayerSetType(m_DataPtr, (int)m_Type);
			Dictionary<int, byte> map = new Dictionary<int, byte>();
			int[] vals = GetCategorySet(m_DataPtr);
			for (int j=0; j<vals.Length; j++)
				map[vals[j]] = 1;
			CategoricalMap = map;

			UpdateLayer();
		}

		public void SwitchToContinuous()
		{
			m_Type = DataLayerType.DiskContinuousData;
			LayerSetType(m_DataPtr, (int)m_Type);
			// DefaultValues runs after the native type change and before UpdateLayer redraws.
			DefaultValues();
			UpdateLayer();
		}

		
		/// <summary>
		/// Takes geographic coordinates directly rather than offsets and returns NaN when the point
		/// is masked or no provider is available. The mask is consulted only when HasDataMask is
		/// true.
		/// </summary>
		public float GetPointReport(double px, double py)
		{
			double[] b = new double[] { px, py, px, py };
			ClassifiedDataProvider mask = null;
			if (HasDataMask())
				mask = GetMaskProvider(b, 1, 1, null);

			float[] row = new float[1];
			byte[] maskrow = new byte[1];

			if (mask != null) {
				mask.GetRow(0, maskrow);
				if (maskrow[0] == 0)
					return float.NaN;
			}

			FloatDataProvider pro;
			// Categorical types read the stored code straight from the native data; other types go
			// through the composite input chain.
			if (m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.DiskNumericalCategorical)
				pro = new DirectFloatDataProvider(m_DataPtr, b, 1, 1, null);
			else
				pro = RawCompositeInput(b, 1, 1);

			if (pro == null) {
				return float.NaN;
			}

			pro.GetRow(0, row);
			return row[0];
		}

		/// <summary>
		/// Returns class 0 both for masked points and when no classified source exists. A null mask
		/// provider here means "no mask", so the point is read.
		/// </summary>
		public int GetPointMapClass(double px, double py)
		{
			double[] bounds = new double[4]{px, py, px, py};
			ClassifiedDataProvider maskProvider = GetMaskProvider(bounds, 1, 1, null);
			byte[] row = new byte[1];
			if (maskProvider != null) {
				maskProvider.GetRow(0, row);
				if (row[0] == 0)
					return 0;
			}

			ClassifiedDataProvider src = ClassifiedData(bounds, 1, 1, null);
			if (src == null)
				return 0;

			src.GetRow(0, row);
			
			return row[0];
		}

		internal OverlayPoint FindOverlayPoint(double dx, double dy)
		{
			double[] bounds = GetRenderBounds();
			if (bounds == null)
				return null;

			double minX = bounds[0];
			double maxX = bounds[2];
			double minY = bounds[1];
			double maxY = bounds[3];

			return null;
		}

		/// <summary>
		/// Shared by the float point queries: maps offsets to a geographic point and returns its
		/// 1x1 bounds, or null when the layer is broken, has no bounds, or gMask is set and the
		/// point is masked or no mask provider exists. Example: minX 100, maxX 200, dx 0.25 gives
		/// px = 100*0.75 + 0.25*200 = 125.
		/// </summary>
		private double[] OffsetToMaskedPointBounds(double dx, double dy)
		{
			if (IsBroken) return null;
			double[] bounds = GetRenderBounds();
			if (bounds == null)
				return null;

			double minX = bounds[0];
			double maxX = bounds[2];
			double minY = bounds[1];
			double maxY = bounds[3];

			double px = minX * (1.0 - dx) + dx * maxX;
			double py = minY * (1.0 - dy) + dy * maxY;
			double[] d2 = new double[] { px, py, px, py };

			if (gMask) {
				ClassifiedDataProvider maskSrc = GetMaskProvider(d2, 1, 1, null);
				if (maskSrc == null)
					return null;

				byte[] row = new byte[1];
				maskSrc.GetRow(0, row);
				if (row[0] == 0)
					return null;
			}

			return d2;
		}
	
		/// <summary>
		/// Tips come from a sidecar file with the layer's name and a .tip extension, fetched
		/// through tipLookupCache. The key is lowercased before lookup, so it only matches entries
		/// stored lowercase in the returned map.
		/// </summary>
		public string GetTipValue(string key)
		{
			if (m_Path == null) return null;

			string fname = Path.ChangeExtension(m_Path, ".tip");
			Dictionary<string, string> map = tipLookupCache.Lookup(fname);
			string res;

			if (map != null && map.TryGetValue(key.ToLowerInvariant(), out res))
				return res;
			return null;
		}
		/// <summary>
		/// Same offset-to-point and gMask handling as OffsetToMaskedPointBounds, but every reject
		/// path yields class 0 instead of null.
		/// </summary>
		public int GetPointClass(double dx, double dy)
		{
			if (IsBroken) return 0;
			double[] bounds = GetRenderBounds();
			if (bounds == null)
				return 0;

			double minX = bounds[0];
			double maxX = bounds[2];
			double minY = bounds[1];
			double maxY = bounds[3];

			double px = minX * (1.0 - dx) + dx * maxX;
			double py = minY * (1.0 - dy) + dy * maxY;
			double[] d2 = new double[] { px, py, px, py };

			if (gMask) {
				ClassifiedDataProvider maskSrc = GetMaskProvider(d2, 1, 1, null);
				if (maskSrc == null)
					return 0;

				byte[] row = new byte[1];
				maskSrc.GetRow(0, row);
				if (row[0] == 0)
					return 0;
			}

			ClassifiedDataProvider src = ClassifiedData(d2, 1, 1, null);
			if (src == null)
				return 0;

			byte[] one = new byte[1];
			src.GetRow(0, one);

			return one[0];
		}

		/// <summary>
		/// Returns 0 for masked or unreadable points, so a real zero value cannot be told apart
		/// from "no data" here. GetPointReport returns NaN instead.
		/// </summary>
		public float GetPointData(float dx, float dy)
		{
			double[] d2 = OffsetToMaskedPointBounds(dx, dy);
			if (d2 == null)
				return 0;

			FloatDataProvider src;
			if (m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.DiskNumericalCategorical) {
				src = new DirectFloatDataProvider(m_DataPtr, d2, 1, 1, null);
			}
			else {
				src = RawCompositeInput(d2, 1, 1);
			}

			if (src == null)
				return 0;

			float[] row = new float[1];
			src.GetRow(0, row);

			return row[0];
		}

		/// <summary>
		/// Reads the point through NormalCompositeInput, giving the normalized value rather than
		/// the raw one.
		/// </summary>
		public float GetNormalPointData(float dx, float dy)
		{
			double[] d2 = OffsetToMaskedPointBounds(dx, dy);
			if (d2 == null)
				return 0;

			FloatDataProvider src = NormalCompositeInput(d2, 1, 1);
			if (src == null)
				return 0;

			float[] row = new float[1];
			src.GetRow(0, row);

			return row[0];
		}

		#region Categorical Map
		/// <summary>
		/// Returns the current weighting map on the data layer, loading the 
		/// default weighting from the source layer if necessary. Will
		/// return null if the there is no weighting map.
		/// </summary>
		public Dictionary<int, float> DefaultCategoryWeights
		{
			get
			{
				// The loaded flag is set before loading, so a null result is cached and not
				// retried until SelectedCategoryWeightRAT resets it.
				if (!m_DefaultCategoryWeightsLoaded)
				{
					m_DefaultCategoryWeightsLoaded = true;
					m_DefaultCategoryWeights = LoadDefaultCategoricalWeighting();
				}
				return m_DefaultCategoryWeights;
			}
		}

		/// <summary>
		/// Returns a list of category weighting RATs associated with the underlying data layer.
		/// </summary>
		public List<string> DefaultCategoryWeightSources
		{
			get
			{
				// Returns a fresh empty list when no source or field list exists, so callers can
				// iterate without a null check.
				return m_Source == null || m_Source.WeightFields == null ?
					new List<string>() : m_Source.WeightFields;
			}
		}

		/// <summary>
		/// Gets or sets the name of the source RAT used for categorical weighting.
		/// </summary>
		public string SelectedCategoryWeightRAT
		{
			get
			{
				// Until a RAT is chosen explicitly, the source's own weight field is reported.
				return m_SelectedCategoryWeightRAT == null && m_Source != null ? m_Source.WeightField : m_SelectedCategoryWeightRAT;
			}
			set
			{
				m_SelectedCategoryWeightRAT = value;

				// Clearing both fields forces DefaultCategoryWeights to reload from the newly
				// selected RAT on next access.
				m_DefaultCategoryWeights = null;
				m_DefaultCategoryWeightsLoaded = false;
				
				UpdateLayer(false);
			}
		}

		/// <summary>
		/// Returns the merged category weighting map.
		/// </summary>
		public Dictionary<int, float> AppliedCategoryWeights
		{
			get
			{
				// With no defaults, this returns the layer's own dictionary instance rather than a
				// merged copy, so changes to the result reach the layer.
				if (DefaultCategoryWeights == null)
					return m_CategoryWeights;

				// Merges the keys of both maps; layer weights win over defaults. Example: layer
				// {1:5}, defaults {1:2, 3:7} gives {1:5, 3:7}.
				HashSet<int> categories = new HashSet<int>();

				categories.UnionWith(m_CategoryWeights.Keys);
				categories.UnionWith(DefaultCategoryWeights.Keys);

				Dictionary<int, float> result = new Dictionary<int, float>();

				foreach (int category in categories)
				{
					float weight;
					// Every key in the union exists in one of the two maps, so the lookup always
					// yields a weight.
					TryGetCategoryWeight(category, out weight);

					result[category] = weight;
				}

				return result;
			}
		}

		/// <summary>
		/// Attempts to return the weight for the given category, first checking the
		/// weightings specified on the layer, and then falling back to the default
		/// weightings for the layer.
		/// </summary>
		/// <param name="category">Category to lookup.</param>
		/// <param name="weight">Weight for the category.</param>
		/// <returns>True if the specified weight is found, false otherwise.</returns>
		public bool TryGetCategoryWeight(int category, out float weight)
		{
			// When neither map has the category, TryGetValue leaves weight at 0 and the method
			// returns false.
			if (m_CategoryWeights.TryGetValue(category, out weight))
				return true;

			if (DefaultCategoryWeights != null && DefaultCategoryWeights.TryGetValue(category, out weight))
				return true;

			return false;
		}

		/// <summary>
		/// Computes the min and max over the applied weights, skipping category -9999, then lets
		/// custom limits override either end. With no usable weights the range stays 0 to 100.
		/// Example: {1:3, 2:8, -9999:50} gives min 3, max 8.
		/// </summary>
		public void GetNumericalCategoricalRange(out float min, out float max)
		{
			bool bFirst = true;

			min = 0.0f;
			max = 100.0f;

			HashSet<int> categories = new HashSet<int>();
			categories.UnionWith(m_CategoryWeights.Keys);
			if (DefaultCategoryWeights != null)
				categories.UnionWith(DefaultCategoryWeights.Keys);
			
			foreach (KeyValuePair<int, float> pair in AppliedCategoryWeights)
			{
				if (pair.Key == -9999)
					continue;

				if (bFirst)
				{
					min = max = pair.Value;
					bFirst = false;
				}
				else
				{
					if (pair.Value < min)
						min = pair.Value;
					if (pair.Value > max)
						max = pair.Value;
				}
			}

			if (HasCustomMinimum)
				min = CustomMinimum;

			if (HasCustomMaximum)
				max = CustomMaximum;
		}
		#endregion

		/// <summary>
		/// Reads the same normalized composite input as GetNormalPointData.
		/// </summary>
		public float GetCompositeInputData(float dx, float dy)
		{
			double[] d2 = OffsetToMaskedPointBounds(dx, dy);
			if (d2 == null)
				return 0;

			FloatDataProvider src = NormalCompositeInput(d2, 1, 1);
			if (src == null)
				return 0;

			float[] row = new float[1];
			src.GetRow(0, row);

			return row[0];
		}

		/// <summary>
		/// Reads the continuous input without cropping, using the same masked-point bounds.
		/// </summary>
		public float GetUncroppedRawInputData(float dx, float dy)
		{
			double[] d2 = OffsetToMaskedPointBounds(dx, dy);
			if (d2 == null)
				return 0;

			FloatDataProvider src = UncroppedContinuousInput(d2, 1, 1);
			if (src == null)
				return 0;

			float[] row = new float[1];
			src.GetRow(0, row);

			return row[0];
		}

		public float GetRawInputData(float dx, float dy)
		{
			double[] d2 = OffsetToMaskedPointBounds(dx, dy);
			if (d2 == null)
				return 0;

			FloatDataProvider src = RawCompositeInput(d2, 1, 1);
			if (src == null)
				return 0;

			float[] row = new float[1];
			src.GetRow(0, row);

			return row[0];
		}

		/// <summary>
		/// Get the list of layers influenced by this layer.
		/// </summary>
		public List<DataLayerItem> InfluencedLayers
		{
			get {
				return m_InfluencedLayers;
			}
		}
		
		/// <summary>
		/// Wraps BuildContributingLayers into a fresh list; Projection uses it as its fallback
		/// search.
		/// </summary>
		private ArrayList DirectContributingLayers()
		{
			ArrayList res = new ArrayList();
			BuildContributingLayers(res);

			return res;
		}
		
		/// <summary>
		/// Get the name of the underlying projection.
		/// </summary>
		public string Projection
		{
			get
			{
				// Disk and user layers ask the native layer for its projection into a
				// 2048-capacity buffer. An empty answer falls through to the contributing layers,
				// as do other types. The search recurses through each contributor's own Projection
				// and returns the first non-empty result, or null.
				if (m_Type == DataLayerType.DiskCategoricalData || 
					m_Type == DataLayerType.DiskClassifiedData || m_Type == DataLayerType.DiskContinuousData || 
					m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.UserLayer)
				{
					StringBuilder outProj = new StringBuilder(2048);
					GetLayerProjection(m_DataPtr, outProj);
					if (outProj.Length > 0) {
						return outProj.ToString();
					}
				}
				else if (m_Type == DataLayerType.OverlayRange && m_OverlayRangeDomain != null)
					return m_OverlayRangeDomain.Projection;

				foreach (DataLayerItem layer in DirectContributingLayers()) {
					string projection = layer.Projection;
					if (projection != null && projection != "")
						return projection;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Removes the target from the influence list, the multi-way map and the weighting list,
		/// and reports whether any of them changed.
		/// </summary>
		public bool ClearLayer(DataLayerItem target)
		{
			bool changed = false;

			if (m_InfluencedLayers.Contains(target))
			{
				changed = true;
				m_InfluencedLayers.Remove(target);
			}

			if (m_MultiWayMap != null && m_MultiWayMap.ContainsKey(target))
			{
				changed = true;
				m_MultiWayMap.Remove(target);
			}

			if (m_Weighting != null)
			{
				foreach (LayerWeighting curWt in m_Weighting){
					if (curWt.Layer == target){
						changed = true;
						// Only the first weighting for the target is removed. The break right
						// after Remove stops the enumeration from continuing over the modified
						// collection.
						m_Weighting.Remove(curWt);
						break;
					}
				}
			}

			return changed;
		}

		/// <summary>
		/// Depth-first search through influenced layers; a layer counts as influencing itself.
		/// </summary>
		public bool InfluencesLayer(DataLayerItem targetLayer)
		{
			if (this == targetLayer)
				return true;

			foreach (DataLayerItem b in m_InfluencedLayers)
			{
				if (b.InfluencesLayer(targetLayer))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Writes an ASCII grid header next to the export. Example: transform[3] = 500,
		/// transform[5] = -100, height 4 gives yllcorner 500 + 4*(-100) = 100. Only the x pixel
		/// size is written as cellsize.
		/// </summary>
		private static void WriteHDRFile(string path, int width, int height, double[] transform)
		{
			StreamWriter writer = File.CreateText(Path.ChangeExtension(path, ".hdr"));
			writer.WriteLine("ncols " + width);
			writer.WriteLine("nrows " + height);
			writer.WriteLine("NODATA_value -999");
			writer.WriteLine("xllcorner " + transform[0]);
			writer.WriteLine("yllcorner " + (transform[3] + height * transform[5]));
			writer.WriteLine("cellsize " + transform[1]);
			writer.Close();
		}

		/// <summary>
		/// Six-element layout: origin x, pixel width, 0, origin y, 0, pixel height. Example: bounds
		/// {0, 100, 200, 0} at 4x2 gives {0, 50, 0, 100, 0, -50}.
		/// </summary>
		public static double[] BuildAffineTransform(double[] bounds, int width, int height)
		{
			double[] transform = new double[] {
				bounds[0], 0.0, 0.0,
				bounds[1], 0.0, 0.0
			};

			transform[1] = (bounds[2] - bounds[0]) / width;
			transform[5] = (bounds[3] - bounds[1]) / height;

			return transform;
		}

		/// <summary>
		/// Snaps an extent to whole pixels of resolutionLayer. Counts use absolute pixel sizes and
		/// Math.Round, but the far corner uses the layer's signed pixel sizes. Example: x from 0 to
		/// 104 with 10-unit pixels gives 10 columns and maxX 100.
		/// </summary>
		public static double[] AdjustBoundsForResolution(double[] bounds, out int[] size, DataLayerItem resolutionLayer)
		{
			double[] layerTransform = new double[6];
			DataLayerItem.GetLayerAffineTransform(resolutionLayer.m_DataPtr, layerTransform);

			size = new int[2];
			size[0] = (int) Math.Round(Math.Abs(bounds[2] - bounds[0]) / Math.Abs(layerTransform[1]));
			size[1] = (int) Math.Round(Math.Abs(bounds[3] - bounds[1]) / Math.Abs(layerTransform[5]));
			return new double[] { bounds[0], bounds[1], bounds[0] + size[0] * layerTransform[1], bounds[1] + size[1] * layerTransform[5] };
		}

		/// <summary>
		/// Exports the layer either as float values (optionally scaled to integers) or as class
		/// bytes. The extent is snapped to resolutionLayer's pixels and the file is written row by
		/// row between a start call and LayerSaveComplete. Returns false only when the native save
		/// cannot start.
		/// </summary>
		public bool Save(System.Windows.Forms.Form parent, int format, 
			string path, bool bUseFloat, bool bFloatAsInt, double dFloatIntScale, DataLayerItem resolutionLayer,
			bool excludeMasked, float maskValue)
		{
			double[] bounds = GeoBounds();

			int[] size;
			bounds = AdjustBoundsForResolution(bounds, out size, resolutionLayer);

			// force this save to respect the type of data it wants to save
			m_LastExportFloat = bUseFloat;

			int width = size[0];
			int height = size[1];
			// Same layout as BuildAffineTransform, built from the snapped bounds.
			double[] transform = new double[6];
			transform[0] = bounds[0];
			transform[3] = bounds[1];
			transform[1] = (bounds[2] - bounds[0]) / width;
			transform[5] = (bounds[3] - bounds[1]) / height;
				
			// The using block closes the progress dialog on both the normal path and the early
			// return false paths.
			using (ProgressDlg dlg = new ProgressDlg()) {
				if (parent != null)
					dlg.Owner = parent;
				dlg.Show();

				if (bUseFloat)
				{
					string projection = Projection;

					float[] row = new float[width];

					int[] saveRow = new int[width];
					// Float-as-int output goes through the classified writer with -999 as its
					// no-data value.
					if (bFloatAsInt) {
						if (!LayerStartClassifiedSave(format, path, projection, transform, width, height, -999))
							return false;
					}
					else {
						if (!LayerStartFloatSave(format, path, projection, transform, width, height, -999))
							return false;
					}

					// excludeMasked and maskValue are handed to the provider, so masking is
					// applied upstream in this branch.
					FloatDataProvider src = RawCompositeInput(bounds, width, height, null, excludeMasked, maskValue);
					for (int y = 0; y < height; y++) {
						dlg.SetProgress(y, height);
						
						src.GetRow(y, row);
						if (bFloatAsInt) {
							for (int x = 0; x < width; x++) {
								// NaN becomes -999 (the declared no-data), -9998 becomes -9999,
								// and other values are scaled and truncated toward zero. Example:
								// 2.37 with scale 100 gives 237.
								if (float.IsNaN(row[x]))
									saveRow[x] = -999;
								else if (row[x] == -9998)
									saveRow[x] = -9999;
								else
									saveRow[x] = (int) (row[x] * dFloatIntScale);
							}

							LayerSaveAddIntRow(y, width, saveRow);
						}
						else {
							for (int x = 0; x < width; x++) {
								if (float.IsNaN(row[x]))
									row[x] = -999;
								else if (row[x] == -9998)
									row[x] = -9999;
							}

							LayerSaveAddFloatRow(y, width, row);
						}
					}

					// The native file is completed before the .hdr sidecar is written, and only
					// format 1 gets that sidecar.
					LayerSaveComplete();
						
					if (format == 1)
						WriteHDRFile(path, width, height, transform);
				}
				else
				{
					ClassifiedDataProvider src = ClassifiedData(bounds, width, height, null);
					ClassifiedDataProvider maskProvider = null;
					// A mask is applied when the layer has a data mask, or when the caller asks to
					// exclude masked cells and a mask exists.
					if (HasDataMask() || (excludeMasked && HasMask()))
						maskProvider = GetMaskProvider(bounds, width, height, null);

					// Class count of this export is kept for later use by the layer.
					m_LastExportClassCount = src.ClassCount();

					byte[] rowbytes = new byte[width];
					byte[] maskbytes = new byte[width];
					int[] saveRow = new int[width];

					// Classified export uses 0 as its no-data value, matching the empty-class
					// code.
					if (!LayerStartClassifiedSave(format, path, Projection, transform, width, height, 0)) 
						return false;

					for (int y=0; y<height; y++) {
						dlg.SetProgress(y, height);

						src.GetRow(y, rowbytes);
						if (maskProvider != null)
							maskProvider.GetRow(y, maskbytes);

						// Class 0 stays 0 even under the mask. A masked cell becomes maskValue
						// truncated to int, so 3.7 becomes 3. Byte 255 becomes -9999, and other
						// bytes are written as their class number.
						for (int x = 0; x < width; x++) {
							if (rowbytes[x] == 0)
								saveRow[x] = 0;
							else if (maskProvider != null && maskbytes[x] == 0)
								saveRow[x] = (int)maskValue;
							else if (rowbytes[x] == 255)
								saveRow[x] = -9999;
							else
								saveRow[x] = rowbytes[x];
						}

						LayerSaveAddIntRow(y, width, saveRow);
					}

					LayerSaveComplete();
						
					if (format == 1)
						WriteHDRFile(path, width, height, transform);
				}
			}
			return true;
		}

		/// <summary>
		/// Converts an offset within the drawing box to an offset within the drawn map. When there
		/// are no bounds, it returns the input unchanged.
		/// </summary>
		public void OffsetToDelta(float dx, float dy, out float ddx, out float ddy)
		{
			double[] b = GetRenderBounds();
			if (b == null) {
				ddx = dx;
				ddy = dy;
				return;
			}

			// Offsets are relative to the box; DrawTo draws the map at the extent's shape, as
			// large as fits, centred in the box.
			double wid = Math.Abs(b[2] - b[0]), hei = Math.Abs(b[3] - b[1]);
			// Example: a 200x100 box showing a 1000x1000 extent gives rat 0.1, fx 0.5 and fy 1. A
			// box offset of 0.25 maps to map offset (0.25 - 0.25) / 0.5 = 0.
			double rat = Math.Min(Width / wid, Height / hei);
			double fx = rat * wid / Width, fy = rat * hei / Height;
			ddx = (float)((dx - (1 - fx) / 2) / fx);
			ddy = (float)((dy - (1 - fy) / 2) / fy);
		}
		/// <summary>
		/// Linear position of v between lb and ub. Example: 150 between 100 and 200 gives 0.5.
		/// </summary>
		private static float FindNormalizedPosition(double v, double lb, double ub) {
			return (float) ((v - lb) / (ub - lb));
		}
		/// <summary>
		/// Formats the specified limit value so as to be legible.
		/// </summary>
		/// <param name="dv">Limit to format.</param>
		/// <returns>Formatted limiter.</returns>
		public static string FormatLimit(double dv)
		{
			// Values below 1e-12 in magnitude print as "0". Below 1e7 they print grouped with up
			// to four decimals in the current culture, so 0.5 gives ".5". Larger values use
			// exponential form.
			if (Math.Abs(dv) < 0.000000000001)
				return "0";

			if (Math.Abs(dv) < 10000000)
				return string.Format("{0:#,#.####}", dv);

			return string.Format("{0:e}", dv);
		}
		/// <summary>
		/// Produces or reuses a layer bitmap, paints the underlay and the layer into the box, and
		/// returns in drawBounds the geographic extent the whole box covers. It then draws overlay
		/// points and labels over the image. A zero native handle draws a red cross instead and
		/// returns early.
		/// </summary>
		public void DrawTo(Graphics g, int x, int y, int width, int height, bool centered, bool cache, 
			out double[] drawBounds)
		{
			double[] bitmapBounds;
			Bitmap bitmap = null;
			IntPtr nativeHandle = IntPtr.Zero;
			IntPtr shadeHandle = IntPtr.Zero;
			
			drawBounds = new double[4];

			// If either side is under 4 pixels, both become 4, so 2x100 becomes 4x4.
			if (width < 4 || height < 4)
			{
				width = 4;
				height = 4;
			}

			if (cache)
			{
				// The cached image is reused for any size while live resizing, or when the size
				// matches the cached one.
				if (LiveResizing || (width == this.drawToCache_width && height == this.drawToCache_height))
				{
					if (drawToCache_image != null)
					{
						nativeHandle = IntPtr.Zero;
						bitmap = drawToCache_image;
						bitmapBounds = drawToCache_bitmapBounds;

						if (LiveResizing)
						{
							// Scales the cached image to fit, keeping its aspect. Example: a
							// 400x200 cache drawn into 200x200 gives frac 0.5 and a 200x100 image.
							float frac = Math.Min(((float)width) / bitmap.Width, ((float)height) / bitmap.Height);

							Bitmap tmpBitmap = new Bitmap((int)(frac * bitmap.Width), (int)(frac * bitmap.Height));
							Graphics tmpGraphics = Graphics.FromImage(tmpBitmap);
							tmpGraphics.DrawImage(drawToCache_image, 0, 0, tmpBitmap.Width, tmpBitmap.Height);
							tmpGraphics.Dispose();

							bitmap = tmpBitmap;
						}
					}
					else
					{
						nativeHandle = BuildBitmap(width, height, out bitmapBounds);
						if (nativeHandle == IntPtr.Zero)
						{
							g.DrawLine(Pens.Red, x, y, x + width, y + height);
							g.DrawLine(Pens.Red, x, y + height, x + width, y);
							return;
						}

						bitmap = Image.FromHbitmap(nativeHandle);

						if (cache)
						{
							// Both the managed copy and its native handle must be released when
							// the cache entry is replaced.
							if (drawToCache_image != null)
							{
								drawToCache_image.Dispose();
								DisposeLayerBitmap(this.drawToCache_hbmp);
							}

							this.drawToCache_bitmapBounds = bitmapBounds;
							this.drawToCache_image = bitmap;
							this.drawToCache_width = width;
							this.drawToCache_height = height;
							// The native handle is stored with the image so it can be freed
							// alongside it later.
							this.drawToCache_hbmp = nativeHandle;
						}
					}
				}
				else
				{
					nativeHandle = BuildBitmap(width, height, out bitmapBounds);
					if (nativeHandle == IntPtr.Zero)
					{
						g.DrawLine(Pens.Red, x, y, x + width, y + height);
						g.DrawLine(Pens.Red, x, y + height, x + width, y);
						return;
					}

					bitmap = Image.FromHbitmap(nativeHandle);

					if (cache)
					{
						if (drawToCache_image != null)
						{
							drawToCache_image.Dispose();
							DisposeLayerBitmap(this.drawToCache_hbmp);
						}

						this.drawToCache_bitmapBounds = bitmapBounds;
						this.drawToCache_image = bitmap;
						this.drawToCache_width = width;
						this.drawToCache_height = height;
						this.drawToCache_hbmp = nativeHandle;
					}
				}
			}
			else
			{
				nativeHandle = BuildBitmap(width, height, out bitmapBounds);
				if (nativeHandle == IntPtr.Zero)
				{
					g.DrawLine(Pens.Red, x, y, x + width, y + height);
					g.DrawLine(Pens.Red, x, y + height, x + width, y);
					return;
				}

				bitmap = Image.FromHbitmap(nativeHandle);
			}

			Font labelFont = new Font("Arial", 8.0f);
			Bitmap underlayBitmap = null;
			DataLayerItem underlayLayer = VisualModel.MainWnd.UnderlayLayer;
			if (underlayLayer != null)
			{
				// The underlay is rendered at the same size and bounds as the layer bitmap so
				// their pixels line up.
				shadeHandle = underlayLayer.BuildBitmap(width, height, bitmapBounds);
				underlayBitmap = Image.FromHbitmap(shadeHandle);
			}

			ImageAttributes attrs = null;			
			int outX, outY;
			if (centered)
			{
				// Centring extends drawBounds outward by the pixel offset times the pixel size.
				// Example: a 100-pixel bitmap in a 200-pixel box gives outX = x + 50, so the left
				// edge moves 50 pixels' worth of map units.
				outX = x + (width - bitmap.Width) / 2;
				outY = y + (height - bitmap.Height) / 2;

				drawBounds[0] = bitmapBounds[0] - ((bitmapBounds[2] - bitmapBounds[0]) / bitmap.Width) * (outX - (float)x);
				drawBounds[1] = bitmapBounds[1] - ((bitmapBounds[3] - bitmapBounds[1]) / bitmap.Height) * (outY - (float)y);
				drawBounds[2] = drawBounds[0] + ((bitmapBounds[2] - bitmapBounds[0]) / bitmap.Width) * width;
				drawBounds[3] = drawBounds[1] + ((bitmapBounds[3] - bitmapBounds[1]) / bitmap.Height) * height;
			}
			else
			{
				outX = x;
				outY = y;

				drawBounds[0] = bitmapBounds[0];
				drawBounds[1] = bitmapBounds[1];
				drawBounds[2] = bitmapBounds[0] + ((bitmapBounds[2] - bitmapBounds[0]) / bitmap.Width) * width;
				drawBounds[3] = bitmapBounds[1] + ((bitmapBounds[3] - bitmapBounds[1]) / bitmap.Height) * height;
			}

			if (underlayBitmap != null)
			{
				// The underlay is drawn at full opacity. Only the layer bitmap drawn after it gets
				// the alpha scale from UnderlayTransparency through Matrix33.
				g.DrawImage(underlayBitmap, new Rectangle(outX, outY, underlayBitmap.Width, underlayBitmap.Height), 0, 0, underlayBitmap.Width, underlayBitmap.Height, GraphicsUnit.Pixel, attrs);

				ColorMatrix matrix = new ColorMatrix();
				matrix.Matrix33 = VisualModel.MainWnd.UnderlayTransparency;

				attrs = new ImageAttributes();
				attrs.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			}
			if (LiveResizing)
			{
				g.DrawImage(bitmap, new Rectangle(outX, outY, bitmap.Width, bitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attrs);
			}
			else 	
			{
				g.DrawImage(bitmap, new Rectangle(outX, outY, bitmap.Width, bitmap.Height), 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attrs);
			}

			int imageWidth = bitmap.Width;
			int imageHeight = bitmap.Height;

			// Rebuilt on every draw, it records how many points of each overlay were allowed.
			overlayVisiblePointMap = new Dictionary<Overlay, int>();

			// Cache screen-filling values.
			double area = ((double)(imageWidth)) * imageHeight;

			ArrayList overlays = VisualModel.MainWnd.Overlays;
			if (overlays != null)
			{
				double minX = bitmapBounds[0];
				double minY = bitmapBounds[1];

				double rangeX = (bitmapBounds[2] - bitmapBounds[0]) / imageWidth;
				double rangeY = (bitmapBounds[3] - bitmapBounds[1]) / imageHeight;

				// Map units per pixel are kept for use outside this draw.
				visibleXStep = rangeX;
				visibleYStep = rangeY;

				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

				foreach (Overlay cur in overlays)
				{
					// Limits scale with the image area in units of 10,000 pixels. Example: 400x250
					// = 100,000 pixels with PointFilter 5 allows 50 points.
					int pointLimit = (int)((area / 10000.0) * cur.PointFilter);

					int nameLimit = (int)((area / 10000.0) * cur.NameFilter);

					int count = 0;
					List<OverlayPoint> namedPoints = new List<OverlayPoint> ();
					Brush currentBrush;

					Color pathCol = VisualModel.MainWnd.Pane.Overlays.GetPathColorCol(cur.path);
					if (pathCol == Color.Black)
					{
                        // The shared black brush must not be disposed; only brushes created here
                        // are disposed after the overlay.
                        currentBrush = Brushes.Black;
					}
					else
					{
                        currentBrush = new SolidBrush(pathCol);
					}
					

					// Extends the cutoff while the next point has the same data as the one at the
					// cutoff, so tied points are kept together. Example: limit 3 with points 3 to
					// 5 sharing data becomes 5.
					while (pointLimit + 1 < cur.Points.Count)
					{
						OverlayPoint pB = (OverlayPoint) cur.Points[pointLimit];
						OverlayPoint pC = (OverlayPoint) cur.Points[pointLimit+1];

						if (pB.data == pC.data)
							++pointLimit;
						else
							break;
					}
					while (nameLimit + 1 < cur.Points.Count)
					{
						OverlayPoint pB = (OverlayPoint) cur.Points[nameLimit];
						OverlayPoint pC = (OverlayPoint) cur.Points[nameLimit+1];

						if (pB.data == pC.data)
							++nameLimit;
						else
							break;
					}
					overlayVisiblePointMap[cur] = pointLimit;

					// Only points inside the image count toward the limit; the first nameLimit of
					// them are held back and drawn later with larger markers so they sit on top.
					for (int pi = 0;count < pointLimit && pi < cur.Points.Count;++pi)
					{
						OverlayPoint p = (OverlayPoint)cur.Points[pi];

						// Converts map coordinates to image pixels. Example: minX 0, 10 units per
						// pixel and p.x 55 give dx 5.5.
						double dx = (p.x - minX) / rangeX;
						double dy = (p.y - minY) / rangeY;

						if (dx >= 0 && dx < imageWidth && 
							dy >= 0 && dy <= imageHeight)
						{
							float wid = 4;
							if (count < nameLimit)
							{
								namedPoints.Add(p);
								wid = 4 * 2;
							}
							else
							{
								// Unnamed points are drawn at once after adding the draw offset;
								// named ones are collected and drawn afterwards.
								dx += outX;
								dy += outY;

								g.FillEllipse(currentBrush, (float)dx - wid / 2, (float)dy - wid / 2, wid, wid);
								g.FillEllipse(Brushes.White, (float)dx - wid / 4, (float)dy - wid / 4, wid / 2, wid / 2);
							}
							++count;
						}
					}

					// Named points are drawn in reverse, so the earliest points end up on top.
					for (int li = namedPoints.Count - 1;li >= 0;--li)
					{
						OverlayPoint p = namedPoints[li];
						float wid = 4 * 2;
						double dx = outX + (p.x - minX) / rangeX;
						double dy = outY + (p.y - minY) / rangeY;
						g.FillEllipse(currentBrush, (float)dx - wid / 2, (float)dy - wid / 2, wid, wid);
						g.FillEllipse(Brushes.White, (float)dx - wid / 4, (float)dy - wid / 4, wid / 2, wid / 2);
					}

					if (cur.ShowName)
					{
						for (int li = namedPoints.Count - 1;li >= 0;--li)
						{
							OverlayPoint p = namedPoints[li];
							double dx = outX + (p.x - minX) / rangeX;
							double dy = outY + (p.y - minY) / rangeY;

							SizeF size = g.MeasureString(p.name, labelFont);
							// Labels start 6 pixels right of the point centre, just past the
							// 8-pixel marker, and are centred vertically on it.
							float nx = (float)dx + (8 / 2 + 2);
							float ny = (float)dy - size.Height / 2;

							g.DrawString(p.name, labelFont, currentBrush, nx, ny);
						}
					}
					if (pathCol != Color.Black)
						currentBrush.Dispose();
				}
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			}

			// The cached bitmap and its handle stay alive for reuse, while any temporary or
			// uncached bitmap is freed here.
			if (!object.ReferenceEquals(bitmap, drawToCache_image))
			{
				bitmap.Dispose();
				DisposeLayerBitmap(nativeHandle);
			}

			if (underlayBitmap != null)
				underlayBitmap.Dispose();
			if (shadeHandle != IntPtr.Zero)
				DisposeLayerBitmap(shadeHandle);
			labelFont.Dispose();
		}

		/// <summary>
		/// Gets the data range from a given range of a floating point data layer.
		/// </summary>
		/// <param name="provider">Floating point layer to retrieve the min and max from.</param>
		/// <param name="width">Number of columns to sample.</param>
		/// <param name="height">Number of rows to sample.</param>
		/// <param name="outMinVal">Variable to receive the min value of the specified layer.</param>
		/// <param name="outMaxVal">Variable to receive the max value of the specified layer.</param>
		private void GetFloatProviderRange(FloatDataProvider provider, int width, int height, out float outMinVal, out float outMaxVal)
		{
			bool useFirst = true;
			float min, max;
			min = max = 0.0f;
			float[] row = new float[width];
			if (provider != null)
			{
				for (int y = 0; y < height; ++y)
				{
					provider.GetRow(y, row);

					foreach (float value in row)
					{
						// NaN, -9999 and -9998 are treated as no-data and ignored. If every value
						// is skipped, or there is no provider, the range falls back to 0 to 1.
						if (float.IsNaN(value) || value == -9999 || value == -9998)
							continue;

						if (useFirst)
						{
							min = max = value;
							useFirst = false;
						}
						else
						{
							if (value < min)
								min = value;
							if (value > max)
								max = value;
						}
					}
				}                
			}

			if (useFirst)
			{
				outMinVal = 0;
				outMaxVal = 1;
			}
			else
			{
				outMinVal = min;
				outMaxVal = max;
			}
		}
	}
}
