using System.Collections.Generic;

namespace PRITAVIO.Popups
{
	/// <summary>
	/// Several primary data sets dragged together; VisualPane lays them out in a grid.
	/// </summary>
	public class PrimaryItemGroup
	{
		private List<PrimaryItem> m_Items = new List<PrimaryItem>();

		public List<PrimaryItem> Items
		{
			get { return m_Items; }
		}
	}
}
