namespace PRITAVIO.Popups
{
	/// <summary>
	/// A primary data set dragged from the Primary popup; VisualPane recognises it by type name.
	/// </summary>
	public class PrimaryItem
	{
		private string m_Name;

		public PrimaryItem(string name)
		{
			m_Name = name;
		}

		/// <summary>
		/// Full path of the raster file, grid folder or temporal set folder.
		/// </summary>
		public string Name
		{
			get { return m_Name; }
		}
	}
}
