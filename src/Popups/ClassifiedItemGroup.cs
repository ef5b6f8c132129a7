/*
 * Holds a list of ClassifiedItem objects, created empty and handed out by reference for callers to
 * fill.
 */
using System.Collections.Generic;

namespace PRITAVIO.Popups
{
	public class ClassifiedItemGroup
	{
		private List<ClassifiedItem> m_Items = new List<ClassifiedItem>();

		public List<ClassifiedItem> Items
		{
			get { return m_Items; }
		}
	}
}
