/*
 * Wraps a native raster layer handle together with the managed display and analysis settings kept
 * for it, and declares the native engine entry points the layer code calls. A layer either creates
 * a fresh native combination or adopts a handle opened elsewhere, copies its type to the native
 * side, and releases the handle in Close. Type predicates decide which capabilities a layer
 * exposes, such as float data, class ranges and grayscale output, and the two Switch methods move
 * a layer between numeric and categorical forms. Static mask helpers read the main window's
 * current masks and group them by native mask handle. From those groups they build either a
 * combined mask provider or padded geographic bounds, which are kept in static fields shared by
 * every layer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using PRITAVIO.Model;
using System.Windows.Forms;
using PRITAVIO.Evaluate;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace PRITAVIO
{
    public partial class DataLayerItem
    {
        #region FENDABEXEngine

        /// <summary>
        /// Native entry points. String parameters are marshalled as ANSI, and imports below without
        /// an explicit CharSet behave the same, since ANSI is the DllImport default in C#. Returned
        /// IntPtr values are native handles that managed code stores; layer handles are released
        /// through LayerDispose, as Close does.
        /// </summary>
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr OpenDataLayer(string filename);

        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr LoadGDALImage(string filename);

        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern int GDALImageWidth(IntPtr image);
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern int GDALImageHeight(IntPtr image);
        /// <summary>
        /// The caller allocates the transform array and native code writes into it, so it must be
        /// long enough for the native layout; for layers, CheckMask allocates six doubles for the
        /// matching affine call.
        /// </summary>
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern void GDALImageTransform(IntPtr image, double[] transform);

        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr SampleGDALImage(IntPtr image, float left, float top, float right, float bottom, int width, int height);

        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr OpenClassifiedLayer(string filename);

        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr OpenOverlay(string filename);

        /// <summary>
        /// Overlay features are walked with handle cursors: First returns a point handle for the
        /// layer, Next moves on from a point handle, and the GetOverlayPoint calls read that
        /// point's coordinates, numeric value and name.
        /// </summary>
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr FirstOverlayPoint(IntPtr layer, string numericField, string nameField);

        [DllImport("FENDABEXEngine.dll")]
        public static extern IntPtr NextOverlayPoint(IntPtr pt);

        [DllImport("FENDABEXEngine.dll")]
        public static extern double GetOverlayPointX(IntPtr pt);

        [DllImport("FENDABEXEngine.dll")]
        public static extern double GetOverlayPointY(IntPtr pt);

        [DllImport("FENDABEXEngine.dll")]
        public static extern double GetOverlayPointData(IntPtr pt);

        /// <summary>
        /// StringBuilder marshalling hands native code a writable buffer sized by the builder's
        /// capacity, so callers must give the builder enough capacity before the call.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern void GetOverlayPointName(IntPtr pt, StringBuilder projection);

        /// <summary>
        /// Path cursors work like the point cursors; the path point getters take an index into the
        /// path whose point count GetOverlayPathCount reports.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern IntPtr FirstOverlayPath(IntPtr layer);

        [DllImport("FENDABEXEngine.dll")]
        public static extern IntPtr NextOverlayPath(IntPtr pt);

        [DllImport("FENDABEXEngine.dll")]
        public static extern int GetOverlayPathCount(IntPtr path);

        [DllImport("FENDABEXEngine.dll")]
        public static extern double GetOverlayPathPointX(IntPtr path, int idx);

        [DllImport("FENDABEXEngine.dll")]
        public static extern double GetOverlayPathPointY(IntPtr path, int idx);

        /// <summary>
        /// The bool result uses default marshalling, a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern bool SaveLayer(IntPtr layer, string filename, bool bUseFloatData);

        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        private static extern bool LayerGenerateReport(IntPtr layer, string filename, IntPtr reportLayer, string reportHeader, string rowHeadings, int columnCount, bool bCellCount);
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern void LayerRecreateBin(IntPtr layer, string projection, double[] geoTransform, int width, int height);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerFloatNormalize(IntPtr layer);

        /// <summary>
        /// The first constructor stores the handle returned here as this item's data, so the item
        /// owns it from then on.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        private static extern IntPtr LayerCreateCombination();

        /// <summary>
        /// After disposal the handle must not be used again, which is why Close zeroes m_DataPtr
        /// right after this call.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerDispose(IntPtr layer);

        /// <summary>
        /// Both categorical tests return an int that CanSwitchToCategorical and
        /// CanSwitchToCategoricalLoose compare against zero.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern int LayerIsCategorical(IntPtr layer);
        [DllImport("FENDABEXEngine.dll")]
        public static extern int LayerIsCategoricalLoose(IntPtr layer);
        [DllImport("FENDABEXEngine.dll")]
        private static extern void LayerMarkClassifiedData(IntPtr layer);

        [DllImport("FENDABEXEngine.dll")]
        private static extern void GetLayerDistribution(IntPtr layer, IntPtr buffer);
        [DllImport("FENDABEXEngine.dll")]
        private static extern void LayerSetType(IntPtr layer, int type);
        [DllImport("FENDABEXEngine.dll")]
        private static extern void DisposeLayerBitmap(IntPtr bmp);

        [DllImport("FENDABEXEngine.dll")]
        private static extern void LayerSetColors(IntPtr layer, int nColorCount, IntPtr newColors);

        [DllImport("FENDABEXEngine.dll")]
        public static extern int LayerGetPointClass(IntPtr layer, float dx, float dy);

        [DllImport("FENDABEXEngine.dll")]
        public static extern int LayerGetPointClassXY(IntPtr layer, int ix, int iy);

        [DllImport("FENDABEXEngine.dll")]
        public static extern int LayerGetPointClassD(IntPtr layer, int dx, int dy);

        [DllImport("FENDABEXEngine.dll")]
        public static extern float LayerGetPointData(IntPtr layer, float dx, float dy);

        [DllImport("FENDABEXEngine.dll")]
        public static extern float LayerGetPointDataXY(IntPtr layer, int ix, int iy);

        /// <summary>
        /// Overlay, mask and mask-mode calls carry no layer handle, so the state they set lives
        /// inside the native library and is shared by all layers.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern void ClearOverlays();

        [DllImport("FENDABEXEngine.dll")]
        public static extern void AddOverlay(IntPtr overlay, int col);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void SetCurrentMask(IntPtr mask, int maskIndex);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void UnionMask(IntPtr mask, int maskIndex);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void SetCurrentMaskMode(int maskMode);
        /// <summary>
        /// CheckMask stores the result in gMask and the four outputs in the static gMask rectangle
        /// fields.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern bool GetCurrentMaskBounds(out int maskLeft, out int maskTop,
            out int maskWidth, out int maskHeight);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void GetLayerSize(IntPtr layer, out int width, out int height);

        [DllImport("FENDABEXEngine.dll")]
        private static extern void LayerReadRow(IntPtr layer, int row, IntPtr rowbuffer);
        [DllImport("FENDABEXEngine.dll")]
        public static extern float LayerGetNoData(IntPtr layer);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerSetNoData(IntPtr layer, float fNoData);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void ExportOverlayXML(IntPtr overlay, string filename, IntPtr coordLayer);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerExportToKML(string filename);
        /// <summary>
        /// Row readers fill caller-allocated managed arrays, which must hold at least the row width
        /// that GetLayerSize reports.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerGetFloatRow(IntPtr layer, int row, float[] rowbuffer);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerGetScaledFloatRow(IntPtr layer, int row, float[] rowbuffer, int[] selector, int count);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerGetByteRow(IntPtr layer, int row, byte[] rowbuffer);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void GetLayerAffineTransform(IntPtr layer, double[] matrix);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void SetLayerAffineTransform(IntPtr layer, double[] matrix);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void GetLayerProjection(IntPtr layer, StringBuilder projection);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerSaveFast(IntPtr layer, string filename);

        /// <summary>
        /// geoTransform is a double array of the same kind that GetLayerAffineTransform fills.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerStartBuild(IntPtr layer, string projection, double[] geoTransform, int width, int height);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerSetRow(IntPtr layer, int row, float[] data);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerSetBinRow(IntPtr layer, int row, byte[] data);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerCompleteAndNormalize(IntPtr layer, int actuallyNormalize);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void ClearMask();
        [DllImport("FENDABEXEngine.dll")]
        public static extern void SetMask(byte[] data, int width, int height, int stride);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerLiveReportAddItem(float category);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerLiveClassRange(int mode, int startClass, int endClass);
        [DllImport("FENDABEXEngine.dll")]
        public static extern int IsMasked(int x, int y);
        /// <summary>
        /// No handle is passed, so the projection given here is held in native state; the two
        /// coordinate calls then rewrite x and y in place through ref.
        /// </summary>
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern void EstablishTransformProjection(string projection);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void TransformCoords(ref double x, ref double y);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void ReverseTransformCoords(ref double x, ref double y);

        /// <summary>
        /// After a Start call, the row and complete calls take no path or handle, so only one save
        /// can be in progress inside the native library at a time; each row carries its index y and
        /// width xsize.
        /// </summary>
        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern bool LayerStartFloatSave(int format, string szPath, string projection, double[] geoTransform, int xsize, int ysize, float noData);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerSaveAddFloatRow(int y, int xsize, float[] data);

        [DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
        public static extern bool LayerStartClassifiedSave(int format, string szPath, string projection, double[] geoTransform, int xsize, int ysize, int noData);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerSaveAddIntRow(int y, int xsize, int[] data);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerSaveComplete();

        /// <summary>
        /// Bitmap building follows the same handle-less pattern: rows are appended to a single
        /// native build, and CompleteBuildBitmap returns the finished bitmap handle.
        /// </summary>
        [DllImport("FENDABEXEngine.dll")]
        public static extern void StartBuildClassifiedBitmap(int nWidth, int nHeight);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void AddClassifiedBitmapRow(byte[] data, int[] colors, byte[] maskData, float[] liveReport, byte[] liveClasses);
        [DllImport("FENDABEXEngine.dll")]
        public static extern void AddGrayBitmapRow(float[] data, byte[] maskData, float[] liveReport, byte[] liveClasses);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void SetGrayScaleColors(int[] data);

        [DllImport("FENDABEXEngine.dll")]
        public static extern IntPtr CompleteBuildBitmap(double left, double top, double stepX, double stepY);

        [DllImport("FENDABEXEngine.dll")]
        public static extern void LayerFillRectClass(IntPtr layer, int x, int y, int w, int h, int v, int clipNoData);
        #endregion

        /// <summary>
        /// The constructors and both Switch methods copy this to the native handle with
        /// LayerSetType, except the reclass type changes, which stay on the managed side.
        /// </summary>
        private DataLayerType m_Type;

        private PRITAVIO.Model.Project m_Project;
        public PRITAVIO.Model.Project Project { get { return m_Project; } }

        private bool m_Expanded = false;
        private string m_Caption = "Untitled";

        /// <summary>
        /// Native data handle owned by this item: created or adopted in the constructors, replaced
        /// in RevertUserPaint and released in Close. The field is public, so other code can replace
        /// it as well.
        /// </summary>
        public IntPtr m_DataPtr;
        public IntPtr DataPtr { get { return m_DataPtr; } }

        private CropMode m_CropMode = CropMode.TruncateData;

        private List<Color> m_Colors;

        private bool m_CropLower;
        private bool m_CropUpper;
        private float m_CropLowerValue;
        private float m_CropUpperValue;

        private bool m_IsBroken = false;

        /// <summary>
        /// Nullable, so that an unset import class count stays distinct from a count of zero.
        /// </summary>
        private int? m_ImportClassCount;

        private DistributionMode m_DistributionMode = DistributionMode.Linear;
        private CompositeMethod m_CompositeMethod = CompositeMethod.Average;

        private Dictionary<int, string> m_BinNames = new Dictionary<int, string>();
        private Dictionary<int, string> m_CategoryNames = new Dictionary<int, string>();
        private Dictionary<int, float> m_CategoryWeights = new Dictionary<int, float>();

        private string m_Path;

        private PRITAVIO.Model.SourceLayer m_Source;
        
        private string m_SelectedCategoryWeightRAT;
        private bool m_DefaultCategoryWeightsLoaded;
        private Dictionary<int, float> m_DefaultCategoryWeights;

        private DataLayerItem m_XAxis;
        private DataLayerItem m_YAxis;
        private DataLayerItem m_OverlayRangeDomain;
        private List<LayerWeighting> m_Weighting;

        private List<DataLayerItem> m_InfluencedLayers = new List<DataLayerItem>();
        private Dictionary<DataLayerItem, MultiMapItem> m_MultiWayMap = new Dictionary<DataLayerItem, MultiMapItem>();

        private List<AHPItem> m_AHPMap = new List<AHPItem>();
        private List<DataLayerItem> m_AHPLayers = new List<DataLayerItem>();

        private int[,] m_Map;

        private string m_LayerID;

        private string m_FunctionText = "";
        private bool m_Reverse;
        private float m_X;
        private float m_Y;
        private float m_Width;
        private float m_Height;

        private string m_ColorScheme = "Color";
        private Dictionary<int, Byte> m_CategoricalMap;
        private bool m_GrayscaleClassified = false;

        /// <summary>
        /// Primary layers count as having resolution, along with the disk and user layer types.
        /// </summary>
        public bool HasResolution
        {
            get { return (Type == DataLayerType.PrimaryLayer || Type == DataLayerType.DiskClassifiedData || 
                Type == DataLayerType.DiskCategoricalData || Type == DataLayerType.DiskNumericalCategorical || 
                Type ==DataLayerType.UserLayer); }
        }


        /// <summary>
        /// Per-item overlay drawing state: visible point counts per overlay and the x and y steps
        /// that go with them.
        /// </summary>
        Dictionary<Overlay, int> overlayVisiblePointMap;
        double visibleXStep;
        double visibleYStep;
        string internalOverlayPath;

        private int m_MultiWayFunction;

        /// <summary>
        /// Reads a key/value index in which each line is split at its first colon and lines without
        /// a colon are ignored. Keys are lowercased with the invariant culture and both sides are
        /// trimmed, so a later duplicate key overwrites an earlier one. Example: "Slope : rise over
        /// run" gives key "slope" and value "rise over run", and "a:b:c" gives key "a" and value
        /// "b:c".
        /// </summary>
        static Dictionary<string, string> ScanTipIndex(string path)
        {
            Dictionary<string, string> rv = new Dictionary<string, string>();
            using (StreamReader input = File.OpenText(path))
            {
                // The first line is discarded. On an empty file this ReadLine returns null and the
                // loop never runs, so an empty dictionary comes back.
                input.ReadLine();
                while (!input.EndOfStream)
                {
                    string line = input.ReadLine().Trim();
                    int pos = line.IndexOf(":");
                    if (pos >= 0)
                    {
                        string key = line.Substring(0, pos).Trim();
                        string val = line.Substring(pos + 1).Trim();
                        rv[key.ToLowerInvariant()] = val;
                    }
                }
            }
            return rv;
        }

        internal static bool FolderIsActualDataset(string path)
        {
            // is the folder actually a dataset?
            return File.Exists(Path.Combine(path, "hdr.adf"));
        }
        /// <summary>
        /// Static mask state shared by all layers: CheckMask rebuilds maskGeoBounds from the
        /// current masks and sets gMask and the gMask rectangle from the native mask bounds.
        /// </summary>
        static bool gMask;
        static double[] maskGeoBounds = null;

        static int gMaskLeft, gMaskTop, gMaskWidth, gMaskHeight;

        private string m_LogText;

        /// <summary>
        /// Finds the bounding rectangle of nonzero cells in a provider grid, with left and top
        /// inclusive and right and bottom exclusive. Example: hits at (5,2), (3,4) and (9,4) give
        /// left 3, top 2, right 10 and bottom 5.
        /// </summary>
        private static void ScanMask(ClassifiedDataProvider provider, int width, int height,
            out int maskLeft, out int maskTop, out int maskRight, out int maskBottom)
        {
            maskLeft = 0;
            maskTop = 0;
            maskRight = 0;
            maskBottom = 0;
            // first records whether any nonzero cell has been seen; if none is found, all four
            // outputs stay zero, an empty rectangle.
            bool first = true;
            // One row buffer is reused for every row, so each provider.GetRow call must fill all
            // width bytes.
            byte[] row = new byte[width];
            for (int y = 0; y < height; y++)
            {
                provider.GetRow(y, row);
                for (int x = 0; x < width; x++)
                {
                    if (row[x] != 0)
                    {
                        // Rows are scanned top to bottom, so the first hit fixes maskTop for good
                        // and each later hit only pushes maskBottom down.
                        if (first)
                        {
                            maskLeft = x;
                            maskTop = y;
                            maskRight = x + 1;
                            maskBottom = y + 1;
                            first = false;
                        }
                        else
                        {
                            if (x < maskLeft)
                                maskLeft = x;
                            // A hit at column x sets right to x+1, which keeps right exclusive.
                            if (x >= maskRight)
                                maskRight = x + 1;
                            maskBottom = y + 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns false when no main window exists, so masks can be queried before the UI is
        /// created.
        /// </summary>
        public static bool HasMask()
        {
            if (VisualModel.MainWnd == null)
                return false;
            return VisualModel.MainWnd.CurrentMasks.Count > 0;
        }

        /// <summary>
        /// A data mask needs at least one mask and a nonzero mask mode.
        /// </summary>
        public static bool HasDataMask()
        {
            if (!HasMask())
                return false;
            return VisualModel.MainWnd.CurrentMaskMode != 0;
        }

        /// <summary>
        /// Requires VisualModel.MainWnd to be set, since it is dereferenced without the check
        /// HasMask makes. Builds one MaskProvider for each distinct native mask handle, all on the
        /// same bounds, size and projection, so that their cells line up and can be combined.
        /// </summary>
        public static ClassifiedDataProvider GetMaskProvider(double[] bounds, int width, int height, string projection)
        {
            ArrayList inputs = new ArrayList();
            ArrayList masks = new ArrayList();
            // ArrayList.Contains compares boxed IntPtr values by value, so mask items that share a
            // handle collapse to one entry.
            foreach (PRITAVIO.Popups.MaskItem item in VisualModel.MainWnd.CurrentMasks)
            {
                if (!masks.Contains(item.MaskData))
                    masks.Add(item.MaskData);
            }
            foreach (IntPtr maskData in masks)
            {
                // Gathers every mask index that uses this handle, so a single provider tests all
                // of them against the same data.
                ArrayList tempList = new ArrayList();
                foreach (PRITAVIO.Popups.MaskItem item in VisualModel.MainWnd.CurrentMasks)
                {
                    if (item.MaskData == maskData)
                        tempList.Add(item.MaskIndex);
                }
                MaskProvider newProvider = new MaskProvider(new DirectFloatDataProvider(maskData,
                    bounds, width, height, projection), width,
                    tempList);
                inputs.Add(newProvider);
            }
            // With no masks, callers receive null and must handle it.
            if (inputs.Count == 0)
                return null;
            // A single mask is returned directly; two or more are combined with the And provider
            // when MaskIntersect is set and with the Or provider otherwise.
            if (inputs.Count == 1)
                return ((ClassifiedDataProvider)inputs[0]);
            else
            {
                if (VisualModel.MainWnd.MaskIntersect)
                    return new MaskCombineAndProvider(inputs, width, height);
                else
                    return new MaskCombineOrProvider(inputs, width, height);
            }
        }

        /// <summary>
        /// Rebuilds the static mask bounds from the main window's masks, so VisualModel.MainWnd
        /// must be set. Each distinct mask handle is scanned at low resolution, converted to
        /// geographic bounds, padded, and merged into maskGeoBounds.
        /// </summary>
        public static void CheckMask()
        {
            // Reset first, so that maskGeoBounds stays null when there are no masks.
            maskGeoBounds = null;

            ArrayList masks = new ArrayList();
            foreach (PRITAVIO.Popups.MaskItem item in VisualModel.MainWnd.CurrentMasks)
            {
                if (!masks.Contains(item.MaskData))
                    masks.Add(item.MaskData);
            }
            foreach (IntPtr pointer in masks)
            {
                ArrayList tempList = new ArrayList();
                foreach (PRITAVIO.Popups.MaskItem item in VisualModel.MainWnd.CurrentMasks)
                {
                    if (item.MaskData == pointer)
                        tempList.Add(item.MaskIndex);
                }
                double[] gt = new double[6];
                GetLayerAffineTransform(pointer, gt);
                int width, height;
                GetLayerSize(pointer, out width, out height);
                double[] bounds = CalcDataGeoBounds(pointer);
                int left, top, right, bottom;
                // The mask is sampled on a fixed 256 by 256 grid so that its extent can be found
                // cheaply; the resulting cell coordinates are scaled back to full layer pixels
                // below.
                ScanMask(new MaskProvider(new DirectFloatDataProvider(pointer, bounds, 256, 256, null), 256, tempList),
                    256, 256, out left, out top, out right, out bottom);
                // Cell to geo: for a layer 1024 pixels wide, left cell 32 maps to pixel
                // 32/256*1024 = 128, so bounds[0] = gt[0] + gt[1]*128; gt[0] and gt[3] act as the
                // origin and gt[1] and gt[5] as per-pixel steps.
                bounds[0] = gt[0] + gt[1] * left / 256.0 * width;
                bounds[1] = gt[3] + gt[5] * top / 256.0 * height;
                bounds[2] = gt[0] + gt[1] * right / 256.0 * width;
                bounds[3] = gt[3] + gt[5] * bottom / 256.0 * height;
                // Pads each side by one fifteenth of the extent. For an extent 1500 units wide,
                // stepX is 100, so left moves out by 100 and right by 100. If gt[5] is negative,
                // stepY is negative too, and the padding still pushes top and bottom outward.
                double stepX = (bounds[2] - bounds[0]) / 15.0;
                double stepY = (bounds[3] - bounds[1]) / 15.0;
                bounds[0] -= stepX;
                bounds[1] -= stepY;
                bounds[2] += stepX;
                bounds[3] += stepY;
                // The first mask sets the bounds, and each later mask is intersected with them or
                // unioned into them according to MaskIntersect.
                if (maskGeoBounds == null)
                    maskGeoBounds = bounds;
                else
                {
                    if (VisualModel.MainWnd.MaskIntersect)
                        maskGeoBounds = IntersectBounds(maskGeoBounds, bounds);
                    else
                        maskGeoBounds = UnionBounds(maskGeoBounds, bounds);
                }
            }
            // The native mask rectangle is read after the geographic bounds and is kept separately
            // in the gMask fields.
            gMask = GetCurrentMaskBounds(out gMaskLeft, out gMaskTop, out gMaskWidth, out gMaskHeight);
        }

        private float m_MinValue;
        private float m_MaxValue;

        private float[] m_Distribution;
        private int[] m_DistributionCount;
        private double[] m_DistributionSum;
        private double[] m_DistributionSumSqr;
        private double m_DistributionMean;
        private double m_DistributionVariance;
        private float[] m_ClassSplits;

        public bool hasClassifiedClassSplits;

        public bool m_MultiMatchAny;

        private bool m_FillNoData;
        private bool m_Fill9999;

        private bool repairFunctionCustomDistribution;

        private CompositeFunction m_ManualCompositeFunction;

        private bool m_LastExportFloat;
        private int m_LastExportClassCount;

        private Dictionary<string, string> m_TipDictionary;

        public DataLayerChanged Changed;

        public LinkingChangedEvent LinkingChanged;

        /// <summary>
        /// Creates a layer with its own new native combination handle.
        /// </summary>
        public DataLayerItem(PRITAVIO.Model.Project project, DataLayerType type)
        {
            m_Project = project;
            m_MinValue = 0;
            m_MaxValue = 1;
            m_DataPtr = LayerCreateCombination();
            // DefaultValues runs before m_Type is assigned, so during that call the field still
            // holds the enum's default value, not the requested type.
            DefaultValues();
            m_Type = type;
            LayerSetType(m_DataPtr, (int)m_Type);
        }

        /// <summary>
        /// Adopts a handle that was opened elsewhere; from here on this item owns it and Close
        /// disposes it. path becomes both the source layer and m_Path, and m_Path is the file
        /// RevertUserPaint reopens.
        /// </summary>
        public DataLayerItem(PRITAVIO.Model.Project project, IntPtr dataPtr, string path, DataLayerType layerType)
        {
            m_Project = project;
            m_MinValue = 0;
            m_MaxValue = 1;
            m_DataPtr = dataPtr;
            DefaultValues();
            m_Source = new PRITAVIO.Model.SourceLayer(path);
            m_Path = path;
            m_Type = layerType;
            LayerSetType(m_DataPtr, (int)m_Type);
            // These calls run after the type has been set on both the managed and native sides.
            LoadClassifiedLogText();
            UpdateColors();
        }
        /// <summary>
        /// Zeroing the handle after disposal makes a second Close skip LayerDispose; the bitmap
        /// cache is cleared in either case.
        /// </summary>
        public void Close()
        {
            if (m_DataPtr != IntPtr.Zero)
            {
                LayerDispose(m_DataPtr);
                m_DataPtr = IntPtr.Zero;
            }
            ClearBitmapCache();
        }

        public bool CanSwitchToCategorical()
        {
            return LayerIsCategorical(m_DataPtr) != 0;
        }

        public bool CanSwitchToCategoricalLoose()
        {
            return LayerIsCategoricalLoose(m_DataPtr) != 0;
        }

        /// <summary>
        /// Reopens m_Path as a classified layer. The old handle is disposed only after the new one
        /// opens, so if the reopen fails, the current data is kept.
        /// </summary>
        public void RevertUserPaint()
        {
            IntPtr newPtr = OpenClassifiedLayer(m_Path);
            if (newPtr != IntPtr.Zero)
            {
                LayerDispose(m_DataPtr);
                m_DataPtr = newPtr;
            }
        }

        public bool HasFloat()
        {
            if (m_Type == DataLayerType.CompositeLayer || m_Type == DataLayerType.PrimaryLayer)
                return true;
            return false;
        }
        /// <summary>
        /// Extends HasFloat with DiskCategoricalData.
        /// </summary>
        public bool HasUnderlyingFloat()
        {
            if (m_Type == DataLayerType.CompositeLayer || m_Type == DataLayerType.PrimaryLayer || m_Type == DataLayerType.DiskCategoricalData)
                return true;
            return false;
        }

        public bool HasClasses()
        {
            return true; // all things have categories because they can be classified
        }

        public bool IsGrayscaleClassified()
        {
            return m_GrayscaleClassified;
        }

        /// <summary>
        /// Reclass-numerical and disk numerical-categorical layers always give gray output;
        /// disk-classified layers do so only when m_GrayscaleClassified is set.
        /// </summary>
        public bool IsGrayOutput
        {
            get
            {
                if (m_Type == DataLayerType.ReclassNumericalLayer)
                    return true;
                if (m_Type == DataLayerType.DiskClassifiedData && m_GrayscaleClassified)
                    return true;
                if (m_Type == DataLayerType.DiskNumericalCategorical)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Unlike IsGrayOutput, this includes MultiWayLayer and leaves out grayscale
        /// disk-classified layers.
        /// </summary>
        public bool IsGrayData()
        {
            return m_Type == DataLayerType.DiskNumericalCategorical ||
                m_Type == DataLayerType.MultiWayLayer ||
                m_Type == DataLayerType.ReclassNumericalLayer;
        }

        /// <summary>
        /// Disk-classified and user layers report class ranges only once hasClassifiedClassSplits
        /// is set; any type not listed returns false.
        /// </summary>
        public bool HasClassRange
        {
            get
            {
                if (m_Type == DataLayerType.PrimaryLayer)
                    return true; // has class ranges
                if (m_Type == DataLayerType.CompositeLayer)
                    return true; // is class ranges
                if (m_Type == DataLayerType.OverlayRange)
                    return true;
                if (m_Type == DataLayerType.DiskClassifiedData || m_Type == DataLayerType.UserLayer)
                    if (hasClassifiedClassSplits)
                        return true;
                return false;
            }
        }

        public bool HasClassified()
        {
            if (m_Type == DataLayerType.PrimaryLayer || m_Type == DataLayerType.CompositeLayer)
                return true;// can also be classified
            return false;
        }

        /// <summary>
        /// Disk categorical, primary and disk-classified layers become DiskNumericalCategorical,
        /// and the native type is updated. A ReclassLayer becomes ReclassNumericalLayer on the
        /// managed side only. Any other type is left unchanged, but UpdateLayer still runs.
        /// </summary>
        public void SwitchNumericalCategorical()
        {
            if (m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.PrimaryLayer ||
                m_Type == DataLayerType.DiskClassifiedData)
            {
                m_Type = DataLayerType.DiskNumericalCategorical;
                LayerSetType(m_DataPtr, (int)m_Type);
            }
            else if (m_Type == DataLayerType.ReclassLayer)
                m_Type = DataLayerType.ReclassNumericalLayer;
            UpdateLayer();
        }
        /// <summary>
        /// The mirror of SwitchNumericalCategorical: disk types move to DiskCategoricalData with
        /// the native type updated, and ReclassNumericalLayer moves back to ReclassLayer on the
        /// managed side only.
        /// </summary>
        public void SwitchClassifiedCategorical()
        {
            if (m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.PrimaryLayer ||
                m_Type == DataLayerType.DiskClassifiedData)
            {
                m_Type = DataLayerType.DiskCategoricalData;
                LayerSetType(m_DataPtr, (int)m_Type);
            }
            else if (m_Type == DataLayerType.ReclassNumericalLayer)
                m_Type = DataLayerType.ReclassLayer;

            // Unlike the numerical switch, defaults are reapplied before the refresh.
            DefaultValues();
            UpdateLayer();
        }

        public string SourcePath
        {
            get
            {
                return m_Path;
            }
            set
            {
                m_Path = value;
            }
        }
        #region drawToCache & livereport

        private int drawToCache_width;
        private int drawToCache_height;
        private double[] drawToCache_bitmapBounds;
        private Bitmap drawToCache_image;
        private IntPtr drawToCache_hbmp;
        public bool LiveResizing;
        private Bitmap m_CachedBitmap;
        private int m_CachedBitmapWidth;
        private int m_CachedBitmapHeight;

        #endregion

        bool m_HasCustomMinimum;
        bool m_HasCustomMaximum;
        float m_CustomMinimum;
        float m_CustomMaximum;

        /// <summary>
        /// Live report state is static, so only one live report layer, gray flag and class range
        /// exist at a time across all layer items.
        /// </summary>
        private static IntPtr currentLiveRegionLayer;
        private static ArrayList currentLiveRegions;
        private static DataLayerItem currentLiveReportLayer;
        private static bool currentLiveReportGray;
        private static int currentLiveReportStartClass;
        private static int currentLiveReportEndClass;
    }
}
