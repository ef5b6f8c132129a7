/*
 * Loads vector overlays through DataLayerItem and keeps each loaded overlay in a static cache
 * keyed by path. GetOverlay is the entry point. LoadOverlay opens the handle, reads optional
 * display settings from a sidecar text file, and then copies every point feature and every line
 * path into managed lists. Points are sorted so the largest data value comes first, and line paths
 * are flattened into interleaved x,y arrays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;



namespace PRITAVIO.Model
{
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
        /// Reads six hex digits as RRGGBB, so "FF8000" gives (255, 128, 0). Any other length gives
        /// black, and non-hex characters throw FormatException.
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

        public static Overlay GetOverlay(string path)
        {
            // The key is the path string exactly as passed, so two spellings of the same location
            // are loaded twice. A null result is not cached, so a failed open is tried again on
            // the next call.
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
            // These are the default attribute names for each point's value and label; the sidecar
            // file can replace them before the first point is read.
            string dataField = "POP2006";
            string nameField = "UCL_NAME";
            // The settings file has the overlay path with a .txt extension, so a path ending in
            // cities becomes cities.txt. Each line is split at its first '=' and both sides are
            // trimmed. Lines without '=' and unknown keys are ignored.
            string settingsPath = System.IO.Path.ChangeExtension(path, ".txt");
            if (File.Exists(settingsPath))
            {
                using StreamReader streamReader = File.OpenText(settingsPath);
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    int split = line.IndexOf("=");
                    if (split >= 0)
                    {
                        string key = line.Substring(0, split).Trim();
                        string value = line.Substring(split + 1).Trim();
                        if (key == "data")
                        {
                            dataField = value;
                        }
                        else if (key == "name")
                        {
                            nameField = value;
                        }
                        else if (key == "color" || key == "colour")
                        {
                            overlay.PointColor = Overlay.ParseColor(value);
                        }
                        else if (key == "pointFilter")
                        {
                            // double.Parse follows the current culture. A malformed number or
                            // boolean throws out of LoadOverlay, so nothing is cached for that
                            // path.
                            overlay.PointFilter = double.Parse(value);
                        }
                        else if (key == "nameFilter")
                        {
                            overlay.NameFilter = double.Parse(value);
                        }
                        else if (key == "showName")
                        {
                            overlay.ShowName = bool.Parse(value);
                        }
                    }
                }
                streamReader.Close();
            }
            IntPtr feature = DataLayerItem.FirstOverlayPoint(dl, dataField, nameField);
            while (feature != IntPtr.Zero)
            {
                double overlayPointX = DataLayerItem.GetOverlayPointX(feature);
                double overlayPointY = DataLayerItem.GetOverlayPointY(feature);
                OverlayPoint overlayPoint = new OverlayPoint();
                overlayPoint.x = overlayPointX;
                overlayPoint.y = overlayPointY;
                overlayPoint.data = DataLayerItem.GetOverlayPointData(feature);
                // The feature's name is read into a StringBuilder with a capacity of 512.
                StringBuilder stringBuilder = new StringBuilder(512);
                DataLayerItem.GetOverlayPointName(feature, stringBuilder);
                overlayPoint.name = stringBuilder.ToString();
                overlay.points.Add(overlayPoint);
                feature = DataLayerItem.NextOverlayPoint(feature);
            }
            // Sorting uses OverlayPoint.CompareTo, which orders by data in descending order.
            overlay.Points.Sort();
            int segmentCount = 0;
            for (feature = DataLayerItem.FirstOverlayPath(dl); feature != IntPtr.Zero; feature = DataLayerItem.NextOverlayPath(feature))
            {
                int overlayPathCount = DataLayerItem.GetOverlayPathCount(feature);
                OverlayLinePath overlayLinePath = new OverlayLinePath();
                overlayLinePath.count = overlayPathCount;
                // The layout is interleaved: vertex i sits at [2i] for x and [2i+1] for y, so
                // three vertices take six doubles.
                overlayLinePath.points = new double[overlayPathCount * 2];
                for (int i = 0; i < overlayPathCount; i++)
                {
                    overlayLinePath.points[i * 2] = DataLayerItem.GetOverlayPathPointX(feature, i);
                    overlayLinePath.points[i * 2 + 1] = DataLayerItem.GetOverlayPathPointY(feature, i);
                }
                segmentCount += overlayPathCount - 1;
                overlay.linepaths.Add(overlayLinePath);
            }
            return overlay;
        }
        
        /// <summary>
        /// Handle from DataLayerItem.OpenOverlay; it is non-zero for every constructed overlay.
        /// </summary>
        public IntPtr data;
        
        public string path;
        
        public Color PointColor;
        
        public double PointFilter = 20.0;
        
        public double NameFilter = 1.0;
        
        public bool ShowName = true;
        
        private List<OverlayPoint> points = new List<OverlayPoint>();
        
        private ArrayList linepaths = new ArrayList();
        
        /// <summary>
        /// Shared by all callers; nothing in this class removes entries.
        /// </summary>
        private static Hashtable cachedOverlays = new Hashtable();
    }
}
