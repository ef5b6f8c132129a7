namespace PRITAVIO.Popups
{
	/// <summary>
	/// A classified data set dragged from the Classified popup.
	/// </summary>
	public class ClassifiedItem
	{
		private string m_Name;

		public ClassifiedItem(string name)
		{
			m_Name = name;
		}

		public string Name
		{
			get { return m_Name; }
		}
	}
}
