/*
 * Walks a directory tree to find raster datasets and returns them as a flat, indented list of
 * DataSetItem entries in depth-first order. FillDirectoryList recurses through ordinary folders,
 * and FolderIsDataset decides whether a folder is itself a dataset that must not be entered. A
 * folder counts as a dataset in three cases: it holds hdr.adf, DataLayerItem.IsTemporalDataset
 * accepts it, or every dataset file and grid subfolder in it has a date in its name and there are
 * at least two of them. In that last case the scan also writes a temporalData.xml index into the
 * folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Text;



namespace PRITAVIO.Model
{
    public class DataSetScanner
    {
        public DataSetScanner()
        {
        }
        
        /// <summary>
        /// Returns the items in display order: each folder entry is followed directly by its
        /// contents at indent + 1.
        /// </summary>
        public ArrayList ScanFolder(string path)
        {
            ArrayList result = new ArrayList();
            this.FillDirectoryList(result, path, 0);
            return result;
        }
        
        /// <summary>
        /// Finds the first run of exactly 6 or 8 digits in the name without its extension and reads
        /// it as yyyyMM (day 1) or as yyyyMMdd. For "elev_20050314.tif" the 8-digit run at index 5
        /// gives 2005-03-14, and for "rain200506" the trailing 6-digit run gives 2005-06-01. Runs
        /// of other lengths are skipped. An impossible month or day makes the DateTime constructor
        /// throw, and the catch turns that into false.
        /// </summary>
        internal bool IsApparentTemporalMember(out DateTime dt, string path)
        {
            dt = default(DateTime);
            try
            {
                string pathWithoutExtension = Path.GetFileNameWithoutExtension(path);
                bool inDigits = false;
                int runLength = 0;
                int runStart = 0;
                
                for (int i = 0; i < pathWithoutExtension.Length; i++)
                {
                    if (char.IsDigit(pathWithoutExtension[i]))
                    {
                        if (!inDigits)
                        {
                            runLength = 0;
                            runStart = i;
                        }
                        runLength++;
                        inDigits = true;
                    }
                    else if (inDigits)
                    {
                        if (runLength == 6 || runLength == 8)
                        {
                            break;
                        }
                        inDigits = false;
                    }
                }

                // Reached only when the name ends in digits or the loop broke on a 6- or 8-digit
                // run; otherwise inDigits is false and the result is false.
                if (inDigits)
                {
                    if (runLength == 6)
                    {
                        dt = new DateTime(int.Parse(pathWithoutExtension.Substring(runStart, 4)), int.Parse(pathWithoutExtension.Substring(runStart + 4, 2)), 1);
                        return true;
                    }
                    if (runLength == 8)
                    {
                        dt = new DateTime(int.Parse(pathWithoutExtension.Substring(runStart, 4)), int.Parse(pathWithoutExtension.Substring(runStart + 4, 2)), int.Parse(pathWithoutExtension.Substring(runStart + 6, 2)));
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        
        internal void AutogenTemporalXML(string path, ArrayList datasetNames)
        {
            // Creates or overwrites temporalData.xml in the folder. Each dated name gets one
            // temporal-item holding its file name and its date as yyyy-MM-dd, and undated names
            // are left out.
            XmlTextWriter xmlTextWriter = new XmlTextWriter(System.IO.Path.Combine(path, "temporalData.xml"), System.Text.Encoding.UTF8);
            xmlTextWriter.Formatting = Formatting.Indented;
            xmlTextWriter.WriteStartDocument();
            xmlTextWriter.WriteStartElement("temporal-data");

            foreach (string name in datasetNames)
            {
                DateTime date;
                if (this.IsApparentTemporalMember(out date, name))
                {
                    xmlTextWriter.WriteStartElement("temporal-item");
                    xmlTextWriter.WriteAttributeString("path", Path.GetFileName(name));
                    xmlTextWriter.WriteAttributeString("date", date.ToString("yyyy-MM-dd"));
                    xmlTextWriter.WriteEndElement();
                }
            }
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndDocument();
            xmlTextWriter.Close();
        }
        
        private bool FolderIsDataset(string path)
        {
            if (DataSetScanner.FolderIsActualDataset(path))
            {
                return true;
            }
            if (DataLayerItem.IsTemporalDataset(path))
            {
                return true;
            }
            // A single undated dataset file or grid subfolder rules the folder out; files and
            // subfolders that are not datasets are ignored.
            ArrayList datedItems = new ArrayList();
            foreach (string file in Directory.GetFiles(path))
            {
                if (!this.FileIsDataset(file))
                {
                    continue;
                }
                DateTime date;
                if (this.IsApparentTemporalMember(out date, file))
                {
                    datedItems.Add(file);
                    continue;
                }
                return false;
            }
            foreach (string folder in Directory.GetDirectories(path))
            {
                if (!DataSetScanner.FolderIsActualDataset(folder))
                {
                    continue;
                }
                DateTime date;
                if (this.IsApparentTemporalMember(out date, folder))
                {
                    datedItems.Add(folder);
                    continue;
                }
                return false;
            }
            // One dated member is not enough; there must be at least two before the folder is
            // treated as a series.
            if (datedItems.Count > 1)
            {
                this.AutogenTemporalXML(path, datedItems);
                return true;
            }
            return false;
        }
        
        private void FillDirectoryList(ArrayList list, string path, int indent)
        {
            foreach (string file in Directory.GetFiles(path))
            {
                FileInfo fileInfo = new FileInfo(file);
                // Hidden files are skipped, but folders are not checked for the hidden attribute.
                if ((fileInfo.Attributes & FileAttributes.Hidden) == 0 && FileIsDataset(file))
                {
                    list.Add(new DataSetItem(false, file, indent));
                }
            }
            foreach (string folder in Directory.GetDirectories(path))
            {
                if (FolderIsDataset(folder))
                {
                    // Dataset folders are listed like files, with IsFolder false, and are not
                    // descended into. FolderIsDataset runs first, so any temporalData.xml it
                    // writes already exists when IsTemporalDataset is asked.
                    DataSetItem dataSetItem = new DataSetItem(false, folder, indent);
                    dataSetItem.IsTemporal = DataLayerItem.IsTemporalDataset(folder);
                    list.Add(dataSetItem);
                }
                else
                {
                    list.Add(new DataSetItem(true, folder, indent));
                    FillDirectoryList(list, folder, indent + 1);
                }
            }
        }
        
        private bool FileIsDataset(string path)
        {
            // The match ignores case through ToLower, so "A.TIF" matches but ".tiff" does not.
            string extension = System.IO.Path.GetExtension(path).ToLower();
            return extension == ".flt" || extension == ".bil" || extension == ".tif";
        }
        
        /// <summary>
        /// A folder is a grid dataset when it directly contains hdr.adf.
        /// </summary>
        public static bool FolderIsActualDataset(string path)
        {
            return System.IO.File.Exists(Path.Combine(path, "hdr.adf"));
        }
    }
}
