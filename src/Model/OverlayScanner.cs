/*
 * Recursively lists the subdirectories of a folder as OverlayItem entries in depth-first order. A
 * directory that directly holds any .dbf or .adf file is an overlay and is not entered. Any other
 * directory becomes a folder item, followed by its own children at indent + 1. Files are never
 * listed as items themselves.
 */
using System.Collections;
using System.IO;



namespace PRITAVIO.Model
{
    public class OverlayScanner
    {
        public OverlayScanner()
        {
        }
        
        public ArrayList ScanFolder(string path)
        {
            ArrayList result = new ArrayList();
            this.LoadFolder(result, path, 0);
            return result;
        }
        
        private bool IsOverlay(DirectoryInfo path)
        {
            if (path.GetFiles("*.dbf").Length != 0)
            {
                return true;
            }
            if (path.GetFiles("*.adf").Length != 0)
            {
                return true;
            }
            return false;
        }
        
        private void LoadFolder(ArrayList list, string folderPath, int indent)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
            DirectoryInfo[] directories = directoryInfo.GetDirectories();

            foreach (DirectoryInfo child in directories)
            {
                // Directories named exactly "info" are skipped, along with everything under them.
                if (child.Name != "info")
                {
                    if (this.IsOverlay(child))
                    {
                        list.Add(new OverlayItem(child.FullName, indent, false));
                    }
                    else
                    {
                        list.Add(new OverlayItem(child.FullName, indent, true));
                        this.LoadFolder(list, child.FullName, indent + 1);
                    }
                }
            }
        }
    }
}
