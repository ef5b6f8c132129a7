/*
 * Holds one entry of the flat list that DataSetScanner builds from a directory tree: a path,
 * whether it is a plain folder or a dataset, and its nesting depth in Indent, plus view state that
 * callers change later.
 */
using System.Collections;

namespace PRITAVIO.Model
{
    internal class DataSetItem
    {
        public DataSetItem(bool bIsFolder, string name, int indent)
        {
            this.m_IsFolder = bIsFolder;
            this.m_Name = name;
            this.m_Indent = indent;
            // New items start expanded; IsTemporal stays false and CollapseItems stays null until
            // a caller sets them.
            this.m_IsExpanded = true;
        }
        
        public bool IsFolder
        {
            get
            {
                return this.m_IsFolder;
            }
        }
        
        public bool IsTemporal
        {
            get
            {
                return this.m_IsTemporal;
            }
            set
            {
                this.m_IsTemporal = value;
            }
        }
        
        public bool IsExpanded
        {
            get
            {
                return this.m_IsExpanded;
            }
            set
            {
                this.m_IsExpanded = value;
            }
        }
        
        public string Name
        {
            get
            {
                return this.m_Name;
            }
        }
        
        public ArrayList CollapseItems
        {
            get
            {
                return this.m_CollapseItems;
            }
            set
            {
                this.m_CollapseItems = value;
            }
        }
        
        public int Indent
        {
            get
            {
                return this.m_Indent;
            }
        }
        

        private bool m_IsFolder;
        
        private bool m_IsExpanded;
        
        private bool m_IsTemporal;

        private string m_Name;
        
        /// <summary>
        /// Depth below the scanned root: 0 for direct children, one more for each enclosing folder.
        /// </summary>
        private int m_Indent;
        
        /// <summary>
        /// Null until assigned through CollapseItems.
        /// </summary>
        private ArrayList m_CollapseItems;
    }
}
