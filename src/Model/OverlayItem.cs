/*
 * Describes one directory found by OverlayScanner: its full path, whether it is only a grouping
 * folder or an overlay, and its depth below the scanned root.
 */
namespace PRITAVIO.Model
{
    public class OverlayItem
    {
        internal OverlayItem(string path, int indent, bool isFolder)
        {
            this.m_Path = path;
            this.m_Indent = indent;
            this.m_Folder = isFolder;
        }
        
        internal string Path
        {
            get
            {
                return this.m_Path;
            }
        }
        
        internal bool IsFolder
        {
            get
            {
                return this.m_Folder;
            }
        }
        

        private bool m_Folder;

        private string m_Path;

        private int m_Indent;
    }
}
