using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;



namespace PRITAVIO.Model
{
    /// <summary>
    /// An overlay loaded through a native handle, plus its display settings taken from an optional
    /// .txt file next to it. Instances are cached per path for the life of the process.
    /// </summary>
    public class Overlay
    {
        internal List<OverlayPoint> Points
        {
            get
            {
                return this.points;
            }
        }
        
        public ArrayList LinePaths
        {
            get
            {
                return this.linepaths;
            }
        }
        
        private Overlay()
        {
        }
        
        /// <summary>
        /// Accepts only six hex digits in RRGGBB order, for example "FF8000" gives 255,128,0. Any
        /// other length falls back to black, and bad hex digits throw FormatException.
        /// </summary>
        private static Color ParseColor(string v)
        {
            if (v.Length == 6)
            {
                int red = int.Parse(v.Substring(0, 2), NumberStyles.HexNumber);
                int green = int.Parse(v.Substring(2, 2), NumberStyles.HexNumber);
                int blue = int.Parse(v.Substring(4, 2), NumberStyles.HexNumber);
                return Color.FromArgb(red, green, blue);
            }
            return Color.Black;
        }

        /// <summary>
        /// Only successful loads are cached, so a path that fails is tried again on the next call.
        /// The cache key is the exact path string.
        /// </summary>
        public static Overlay GetOverlay(string path)
        {
            if (Overlay.cachedOverlays.ContainsKey(path))
            {
                return Overlay.cachedOverlays[path] as Overlay;
            }
            Overlay overlay = Overlay.LoadOverlay(path);
            if (overlay != null)
            {
                Overlay.cachedOverlays.Add(path, overlay);
            }
            return overlay;
        }
        
        /// <summary>
        /// Returns null when the native open fails. The .txt file uses key=value lines; unknown
        /// keys and lines without '=' are ignored.
        /// </summary>
        private static Overlay LoadOverlay(string path)
        {
            IntPtr dl = DataLayerItem.OpenOverlay(path);
            if (dl == IntPtr.Zero)
            {
                return null;
            }
            Overlay overlay = new Overlay();
            overlay.data = dl;
            overlay.path = path;
            overlay.PointColor = Color.Black;
            // These defaults name the attribute fields used for point data and point labels unless
            // the .txt file gives "data" and "name".
            string text = "POP2006";
            string text2 = "UCL_NAME";
            string path2 = System.IO.Path.ChangeExtension(path, ".txt");
            if (File.Exists(path2))
            {
                using StreamReader streamReader = File.OpenText(path2);
                string text3;
                while ((text3 = streamReader.ReadLine()) != null)
                {
                    int num = text3.IndexOf("=");
                    if (num >= 0)
                    {
                        string text4 = text3.Substring(0, num).Trim();
                        // Only the first '=' splits the line, so a value may itself contain '='.
                        string text5 = text3.Substring(num + 1).Trim();
                        if (text4 == "data")
                        {
                            text = text5;
                        }
                        else if (text4 == "name")
                        {
                            text2 = text5;
                        }
                        else if (text4 == "color" || text4 == "colour")
                        {
                            overlay.PointColor = Overlay.ParseColor(text5);
                        }
                        else if (text4 == "pointFilter")
                        {
                            // double.Parse and bool.Parse use the current culture and throw on bad
                            // text, which aborts the whole load.
                            overlay.PointFilter = double.Parse(text5);
                        }
                        else if (text4 == "nameFilter")
                        {
                            overlay.NameFilter = double.Parse(text5);
                        }
                        else if (text4 == "showName")
                        {
                            overlay.ShowName = bool.Parse(text5);
                        }
                    }
                }
                streamReader.Close();
            }
            IntPtr intPtr = DataLayerItem.FirstOverlayPoint(dl, text, text2);
            while (intPtr != IntPtr.Zero)
            {
                double overlayPointX = DataLayerItem.GetOverlayPointX(intPtr);
                double overlayPointY = DataLayerItem.GetOverlayPointY(intPtr);
                OverlayPoint overlayPoint = new OverlayPoint();
                overlayPoint.x = overlayPointX;
                overlayPoint.y = overlayPointY;
                overlayPoint.data = DataLayerItem.GetOverlayPointData(intPtr);
                // The native call writes the name into this buffer, which is given 512 characters
                // of capacity.
                StringBuilder stringBuilder = new StringBuilder(512);
                DataLayerItem.GetOverlayPointName(intPtr, stringBuilder);
                overlayPoint.name = stringBuilder.ToString();
                overlay.points.Add(overlayPoint);
                intPtr = DataLayerItem.NextOverlayPoint(intPtr);
            }
            // Sorts by data in descending order (see OverlayPoint.CompareTo), so the largest
            // values come first.
            overlay.Points.Sort();
            int num2 = 0;
            for (intPtr = DataLayerItem.FirstOverlayPath(dl); intPtr != IntPtr.Zero; intPtr = DataLayerItem.NextOverlayPath(intPtr))
            {
                int overlayPathCount = DataLayerItem.GetOverlayPathCount(intPtr);
                OverlayLinePath overlayLinePath = new OverlayLinePath();
                overlayLinePath.count = overlayPathCount;
                // Coordinates are stored interleaved as x0,y0,x1,y1,...; count is the number of
                // vertices.
                overlayLinePath.points = new double[overlayPathCount * 2];
                for (int i = 0; i < overlayPathCount; i++)
                {
                    overlayLinePath.points[i * 2] = DataLayerItem.GetOverlayPathPointX(intPtr, i);
                    overlayLinePath.points[i * 2 + 1] = DataLayerItem.GetOverlayPathPointY(intPtr, i);
                }
                num2 += overlayPathCount - 1;
                overlay.linepaths.Add(overlayLinePath);
            }
            return overlay;
        }
        
        public IntPtr data;
        
        public string path;
        
        public Color PointColor;
        
        /// <summary>
        /// These are the defaults used when the .txt file does not set them.
        /// </summary>
        public double PointFilter = 20.0;
        
        public double NameFilter = 1.0;
        
        public bool ShowName = true;
        
        private List<OverlayPoint> points = new List<OverlayPoint>();
        
        private ArrayList linepaths = new ArrayList();
        
        private static Hashtable cachedOverlays = new Hashtable();
    }
}
