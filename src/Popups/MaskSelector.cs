/*
 * Models the entries of a mask selection list as a tree: folders hold child items, headings are
 * folders tied to a data layer and a path, and mask items point at an index within a data layer. A
 * data layer is opened only when MaskData is first read, through DataLayerItem.OpenDataLayer, and
 * its handle is cached in MaskDataLayer, so any items given the same MaskDataLayer share one open
 * handle until Close releases it. Folders keep children in insertion order in Items, while
 * OrderedItems returns a sorted copy when Sorted is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PRITAVIO.Popups
{
	#region Class MaskDataLayer
	internal class MaskDataLayer
	{
		internal string m_Name;
		private IntPtr m_MaskData;
		
		internal MaskDataLayer(string name)
		{
			m_Name = name;
			m_MaskData = IntPtr.Zero;
		}
		
		/// <summary>
		/// Opens the layer only when no handle is cached, showing a wait cursor during the open;
		/// later calls return the cached handle. If the open returns IntPtr.Zero, the next call
		/// tries again.
		/// </summary>
		internal IntPtr LoadMaskData()
		{
			if (m_MaskData == IntPtr.Zero)
			{
				Cursor.Current = Cursors.WaitCursor;
				m_MaskData = DataLayerItem.OpenDataLayer(m_Name);
			}
			
			return m_MaskData;
		}
		
		/// <summary>
		/// Resetting the handle to zero makes a second Close do nothing and lets a later
		/// LoadMaskData reopen the layer.
		/// </summary>
		internal void Close()
		{
			if (m_MaskData != IntPtr.Zero)
			{
				DataLayerItem.LayerDispose(m_MaskData);
				m_MaskData = IntPtr.Zero;
			}
		}
	}
	#endregion
	
	#region Class MaskListItemComparer
	public class MaskListItemComparer : IComparer<MaskListItem>
	{
		/// <summary>
		/// Passes true to ignore case, unlike the comparisons in MaskFolder, which pass no case
		/// flag.
		/// </summary>
		public int Compare(MaskListItem a, MaskListItem b)
		{
			return String.Compare(a.Caption, b.Caption, true);
		}
	}
	#endregion
	
	#region Class MaskListItem
	public class MaskListItem
	{
		internal string m_Caption;
		internal int m_Indent;
		
		internal MaskListItem(string caption, int indent)
		{
			m_Caption = caption;
			m_Indent = indent;
		}
		
		public string Caption
		{
			get { return m_Caption; }
		}
		
		public int Indent
		{
			get { return m_Indent; }
		}
	}
	#endregion
	
	#region Class MaskFolder
	public class MaskFolder : MaskListItem
	{
		private List<MaskListItem> m_Items = new List<MaskListItem>();
		private bool m_Collapsed;
		public bool Sorted = true;
		public bool CanSort = true;
		
		public MaskFolder(string caption, int indent) : base(caption, indent)
		{
			m_Collapsed = false;
		}
		
		public bool Collapsed
		{
			get { return m_Collapsed; }
			set { m_Collapsed = value; }
		}
		
		/// <summary>
		/// Sets CanSort only when some adjacent pair is out of order: captions "B","A" give true,
		/// while "A","B" or a folder with zero or one item give false, because the loop runs
		/// Count-1 times.
		/// </summary>
		public void UpdateCanSort()
		{
			CanSort = false;
			for (int i = 0; i < m_Items.Count - 1; i++)
			{
				MaskListItem itemA = m_Items[i];
				MaskListItem itemB = m_Items[i + 1];
				
				if (String.Compare(itemA.Caption, itemB.Caption) > 0)
				{
					CanSort = true;
					break;
				}
			}
		}
		
		public List<MaskListItem> OrderedItems
		{
			get
			{
				// Sorts a copy so that m_Items always keeps insertion order.
				List<MaskListItem> list = new List<MaskListItem>(m_Items);
				
				if (Sorted)
				{
					list.Sort(delegate(MaskListItem x, MaskListItem y)
					{
						return String.Compare(x.Caption, y.Caption);
					});
				}
				
				return list;	
			}
		}
		
		public void AddItem(MaskListItem item)
		{
			m_Items.Add(item);
		}
		
		public List<MaskListItem> Items
		{
			get { return m_Items; }
		}
	}
	#endregion
	
	#region Class MaskHeading
	public class MaskHeading : MaskFolder
	{
		private string m_Path;
		MaskDataLayer m_MaskData;
		
		internal MaskHeading(MaskDataLayer maskData, string caption, string path, int indent) : base(caption, indent)
		{
			m_Path = path;
			m_MaskData = maskData;
		}
		
		public IntPtr MaskData
		{
			get
			{
				return m_MaskData.LoadMaskData();
			}
		}
		
		public string Path
		{
			get { return m_Path; }
		}
	}
	#endregion
	
	#region Class MaskItem
	public class MaskItem : MaskListItem
	{
		private bool m_Value;
		private MaskDataLayer m_MaskData;
		private int m_MaskIndex;
		private string m_Path;
		
		internal MaskItem(string caption, MaskDataLayer maskData, int maskIndex, string sourcePath, int indent) : base (caption, indent)
		{
			m_Value = false;
			m_MaskData = maskData;
			m_MaskIndex = maskIndex;
			m_Path = sourcePath;
		}
		
		public bool Value
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
		
		public string Path
		{
			get	{ return m_Path; }
		}
		
		public IntPtr MaskData
		{
			get { return m_MaskData.LoadMaskData(); }
		}
		
		public int MaskIndex
		{
			get { return m_MaskIndex; }
		}
		
		/// <summary>
		/// Closes the layer object, which any other item holding the same MaskDataLayer also uses;
		/// their next MaskData read reopens it.
		/// </summary>
		public void Close()
		{
			m_MaskData.Close();
		}
	}
	#endregion
}
