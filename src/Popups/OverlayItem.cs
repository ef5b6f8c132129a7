namespace PRITAVIO.Popups
{
	/// <summary>
	/// An overlay dragged from the Overlay popup; dropping it makes an overlay range layer.
	/// </summary>
	public class OverlayItem
	{
		private string m_Caption;
		private string m_Path;

		public OverlayItem(string caption, string path)
		{
			m_Caption = caption;
			m_Path = path;
		}

		public string Caption
		{
			get { return m_Caption; }
		}

		/// <summary>
		/// The overlay folder, as OverlayScanner lists it.
		/// </summary>
		public string Path
		{
			get { return m_Path; }
		}
	}
}
