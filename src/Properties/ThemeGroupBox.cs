using System.Windows.Forms;

namespace PRITAVIO.Properties
{
	/// <summary>
	/// The group box of the property editors, drawn by the system theme.
	/// </summary>
	public class ThemeGroupBox : System.Windows.Forms.GroupBox
	{
		public ThemeGroupBox()
		{
			this.FlatStyle = FlatStyle.System;
		}
	}
}
