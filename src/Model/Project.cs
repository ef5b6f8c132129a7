using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PRITAVIO.Dialogs;
using PRITAVIO.Popups;

namespace PRITAVIO.Model
{
    /// <summary>
    /// An .mcas project: an XML file beside a Data folder (Data\Primary, Data\Classified,
    /// Data\Mask, Data\Overlay). It holds the layers in drawing order, the chosen masks, the
    /// overlays shown and their colours, and the zoom and pan of the view. Paths in the file are
    /// relative to the project folder when they lie under it, so a copied project refers to its
    /// own data.
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Written into every saved file. Files without a version predate 3.2.0 and get the
        /// repairs of DataLayerItem.CompleteLoad; files from a later version are not opened.
        /// </summary>
        private const string FileVersion = "3.2.0";

        private string m_Path;
        private string m_Folder;
        private List<DataLayerItem> m_Layers = new List<DataLayerItem>();
        private List<MaskItem> m_CurrentMasks = new List<MaskItem>();
        private bool m_CurrentMaskIntersect = true;
        private int m_CurrentMaskMode = 0;
        private List<string> m_OverlaySet = new List<string>();
        private Dictionary<string, Color> m_OverlayColors = new Dictionary<string, Color>();
        private Dictionary<string, string> m_Tips = new Dictionary<string, string>();
        private float m_ZoomFactor = 1f;
        private float m_PanLeft = 0f;
        private float m_PanTop = 0f;

        /// <summary>
        /// Nothing is read until Load.
        /// </summary>
        public Project(string path)
        {
            m_Path = path;
            m_Folder = Path.GetDirectoryName(path);
        }

        public static bool IsCompatibleProjectFile(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(path);
            string version = doc.DocumentElement.GetAttribute("version");
            return version == "" || new Version(version) <= new Version(FileVersion);
        }

        /// <summary>
        /// All layers are created with their saved ids first, so that LoadFromXML can resolve
        /// references to layers later in the file; CompleteLoad then runs once every layer is
        /// read. A layer that fails to load is left out and named to the user.
        /// </summary>
        public void Load(ProjectLoading progress)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(m_Path);
            XmlElement root = doc.DocumentElement;
            string version = root.GetAttribute("version");

            List<XmlElement> elements = new List<XmlElement>();
            foreach (XmlElement element in root.SelectNodes("layers/layer"))
            {
                DataLayerItem layer = new DataLayerItem(this);
                layer.LayerID = element.GetAttribute("layer-id");
                if (element.HasAttribute("path"))
                {
                    element.SetAttribute("path", LocalPath(element.GetAttribute("path")));
                }
                elements.Add(element);
                m_Layers.Add(layer);
            }

            List<DataLayerItem> failed = new List<DataLayerItem>();
            string failedNames = "";
            for (int i = 0; i < elements.Count; i++)
            {
                progress.UpdateDisplay(I18n.Text("Loading '{0}'", elements[i].GetAttribute("caption")));
                try
                {
                    m_Layers[i].LoadFromXML(m_Folder, elements[i], m_Layers);
                }
                catch (LayerLoadException e)
                {
                    failed.Add(m_Layers[i]);
                    failedNames += "\r\n" + e.Message;
                }
            }

            foreach (DataLayerItem layer in failed)
            {
                m_Layers.Remove(layer);
                layer.Close();
                foreach (DataLayerItem other in m_Layers)
                {
                    other.InfluencedLayers.Remove(layer);
                }
            }

            foreach (DataLayerItem layer in m_Layers)
            {
                layer.CompleteLoad(m_Layers, version);
            }

            if (failed.Count > 0)
            {
                MessageBox.Show(I18n.Text("These layers could not be loaded and were left out:{0}", failedNames),
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            XmlElement masks = root["masks"];
            if (masks != null)
            {
                m_CurrentMaskIntersect = masks.GetAttribute("intersect") != "false";
                m_CurrentMaskMode = Int32.Parse(masks.GetAttribute("mode"));

                // Masks on one raster share one MaskDataLayer, so the raster is opened once.
                Dictionary<string, MaskDataLayer> maskData = new Dictionary<string, MaskDataLayer>();
                foreach (XmlElement mask in masks.SelectNodes("mask"))
                {
                    string path = Path.Combine(m_Folder, LocalPath(mask.GetAttribute("path")));
                    if (!File.Exists(path) && !Directory.Exists(path))
                    {
                        continue;
                    }
                    if (!maskData.ContainsKey(path))
                    {
                        maskData[path] = new MaskDataLayer(path);
                    }
                    m_CurrentMasks.Add(new MaskItem(mask.GetAttribute("caption"), maskData[path],
                        Int32.Parse(mask.GetAttribute("index")), path, 1));
                }
            }

            foreach (XmlElement overlay in root.SelectNodes("overlays/overlay"))
            {
                string relative = LocalPath(overlay.GetAttribute("path"));
                if (overlay.HasAttribute("red"))
                {
                    m_OverlayColors[relative] = Color.FromArgb(Int32.Parse(overlay.GetAttribute("red")),
                        Int32.Parse(overlay.GetAttribute("green")), Int32.Parse(overlay.GetAttribute("blue")));
                }
                if (overlay.GetAttribute("visible") == "true")
                {
                    m_OverlaySet.Add(Path.Combine(m_Folder, relative));
                }
            }

            XmlElement view = root["view"];
            if (view != null)
            {
                m_ZoomFactor = Single.Parse(view.GetAttribute("zoom"));
                m_PanLeft = Single.Parse(view.GetAttribute("left"));
                m_PanTop = Single.Parse(view.GetAttribute("top"));
            }
        }

        /// <summary>
        /// Writes the project to path, with data paths relative to this project's own folder, so
        /// that a Save As after copying the Data folder refers to the copies. The overlay set
        /// (full paths of the overlays shown) replaces the one held, unless it is null. Returns
        /// false, after telling the user, when the file cannot be written.
        /// </summary>
        public bool SaveAs(string path, List<string> overlaySet)
        {
            if (overlaySet != null)
            {
                m_OverlaySet = new List<string>(overlaySet);
            }

            // Ids are given afresh, so layers added since the last load have one to be referred by.
            for (int i = 0; i < m_Layers.Count; i++)
            {
                m_Layers[i].LayerID = (i + 1).ToString();
            }

            try
            {
                MemoryStream stream = new MemoryStream();
                XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding(false));
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("project");
                writer.WriteAttributeString("version", FileVersion);

                writer.WriteStartElement("view");
                writer.WriteAttributeString("zoom", m_ZoomFactor.ToString());
                writer.WriteAttributeString("left", m_PanLeft.ToString());
                writer.WriteAttributeString("top", m_PanTop.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("layers");
                foreach (DataLayerItem layer in m_Layers)
                {
                    layer.SaveTo(m_Folder, writer);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("masks");
                writer.WriteAttributeString("intersect", m_CurrentMaskIntersect ? "true" : "false");
                writer.WriteAttributeString("mode", m_CurrentMaskMode.ToString());
                foreach (MaskItem mask in m_CurrentMasks)
                {
                    writer.WriteStartElement("mask");
                    writer.WriteAttributeString("path", RelativeDataPath(mask.Path));
                    writer.WriteAttributeString("index", mask.MaskIndex.ToString());
                    writer.WriteAttributeString("caption", mask.Caption);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                List<string> shown = new List<string>();
                foreach (string overlay in m_OverlaySet)
                {
                    shown.Add(RelativeDataPath(overlay));
                }
                List<string> overlays = new List<string>(shown);
                foreach (string overlay in m_OverlayColors.Keys)
                {
                    if (!overlays.Contains(overlay))
                    {
                        overlays.Add(overlay);
                    }
                }
                writer.WriteStartElement("overlays");
                foreach (string overlay in overlays)
                {
                    writer.WriteStartElement("overlay");
                    writer.WriteAttributeString("path", overlay);
                    if (shown.Contains(overlay))
                    {
                        writer.WriteAttributeString("visible", "true");
                    }
                    Color color;
                    if (m_OverlayColors.TryGetValue(overlay, out color))
                    {
                        writer.WriteAttributeString("red", color.R.ToString());
                        writer.WriteAttributeString("green", color.G.ToString());
                        writer.WriteAttributeString("blue", color.B.ToString());
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                File.WriteAllBytes(path, stream.ToArray());
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(I18n.Text("Unable to save the project to {0}\r\n\r\n{1}", path, e.Message),
                    Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        public void Close()
        {
            foreach (DataLayerItem layer in m_Layers)
            {
                layer.Close();
            }
            foreach (MaskItem mask in m_CurrentMasks)
            {
                mask.Close();
            }
        }

        public void AddLayer(DataLayerItem layer)
        {
            m_Layers.Add(layer);
            layer.RebuildInfluencedLayers(this);
        }

        /// <summary>
        /// The path relative to the project folder (e.g. Data\Overlay\roads) when it lies under
        /// it, else the path unchanged. Overlay colours are keyed by it.
        /// </summary>
        public string RelativeDataPath(string path)
        {
            if (path.StartsWith(m_Folder + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
            {
                return path.Substring(m_Folder.Length + 1);
            }
            return path;
        }

        /// <summary>
        /// Saved paths may use either separator (projects are shared between Windows and other
        /// systems); they are read with this system's.
        /// </summary>
        private static string LocalPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The first line of the .tip file beside the layer's data, or "" without one. Read once
        /// per path, as it is asked for on every mouse move.
        /// </summary>
        public string GetLayerTip(string layerPath)
        {
            if (layerPath == null)
            {
                return "";
            }

            string tip;
            if (!m_Tips.TryGetValue(layerPath, out tip))
            {
                tip = "";
                string tipPath = Path.ChangeExtension(layerPath, ".tip");
                if (File.Exists(tipPath))
                {
                    using (StreamReader reader = File.OpenText(tipPath))
                    {
                        tip = reader.ReadLine() ?? "";
                    }
                }
                m_Tips[layerPath] = tip;
            }
            return tip;
        }

        /// <summary>
        /// Full paths of every file the layers, chosen masks and shown overlays read: a raster
        /// with its side files (same name, any extension, and its .default settings), or all files
        /// of a folder dataset (grid, temporal series, overlay).
        /// </summary>
        public List<string> RequiredDataFiles
        {
            get
            {
                List<string> files = new List<string>();
                foreach (DataLayerItem layer in m_Layers)
                {
                    AddDataFiles(files, layer.LayerPath);
                    if (layer.Type == DataLayerType.OverlayRange)
                    {
                        AddDataFiles(files, layer.OverlayPath);
                    }
                }
                foreach (MaskItem mask in m_CurrentMasks)
                {
                    AddDataFiles(files, mask.Path);
                }
                foreach (string overlay in m_OverlaySet)
                {
                    AddDataFiles(files, overlay);
                }
                return files;
            }
        }

        private static void AddDataFiles(List<string> files, string path)
        {
            string[] found;
            if (path != null && Directory.Exists(path))
            {
                found = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            }
            else if (path != null && File.Exists(path))
            {
                found = Directory.GetFiles(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".*");
            }
            else
            {
                return;
            }

            foreach (string file in found)
            {
                if (!files.Contains(file))
                {
                    files.Add(file);
                }
            }
        }

        public List<DataLayerItem> Layers
        {
            get { return m_Layers; }
        }

        public List<MaskItem> CurrentMasks
        {
            get { return m_CurrentMasks; }
            set { m_CurrentMasks = value; }
        }

        public bool CurrentMaskIntersect
        {
            get { return m_CurrentMaskIntersect; }
            set { m_CurrentMaskIntersect = value; }
        }

        public int CurrentMaskMode
        {
            get { return m_CurrentMaskMode; }
            set { m_CurrentMaskMode = value; }
        }

        /// <summary>
        /// Full paths of the overlays shown when the project was loaded or last saved.
        /// </summary>
        public List<string> OverlaySet
        {
            get { return m_OverlaySet; }
        }

        /// <summary>
        /// Overlay colours keyed by RelativeDataPath.
        /// </summary>
        public Dictionary<string, Color> OverlayColors
        {
            get { return m_OverlayColors; }
        }

        public float ZoomFactor
        {
            get { return m_ZoomFactor; }
            set { m_ZoomFactor = value; }
        }

        public float PanLeft
        {
            get { return m_PanLeft; }
            set { m_PanLeft = value; }
        }

        public float PanTop
        {
            get { return m_PanTop; }
            set { m_PanTop = value; }
        }

        public string DataFolder
        {
            get { return Path.Combine(m_Folder, "Data"); }
        }

        public string PrimaryFolder
        {
            get { return Path.Combine(DataFolder, "Primary"); }
        }

        public string ClassifiedFolder
        {
            get { return Path.Combine(DataFolder, "Classified"); }
        }

        public string MaskFolder
        {
            get { return Path.Combine(DataFolder, "Mask"); }
        }

        public string OverlayFolder
        {
            get { return Path.Combine(DataFolder, "Overlay"); }
        }

        /// <summary>
        /// Where Show in Google Earth writes its image and KML, beside the Data folder.
        /// </summary>
        public string KMLFolder
        {
            get { return Path.Combine(m_Folder, "KML"); }
        }
    }
}
