using System.Collections.Generic;
using System.IO;

namespace PRITAVIO.Popups
{
	/// <summary>
	/// The Classified Data popup: the data sets under the Classified folder of the data folder.
	/// </summary>
	public class ClassifiedPopup : DataSetPopup
	{
		public void Reload(string dataFolder)
		{
			LoadFolder(Path.Combine(dataFolder, "Classified"), false);
		}

		protected override object MakeDragData(List<string> names)
		{
			if (names.Count == 1)
			{
				return new ClassifiedItem(names[0]);
			}

			ClassifiedItemGroup group = new ClassifiedItemGroup();
			foreach (string name in names)
			{
				group.Items.Add(new ClassifiedItem(name));
			}
			return group;
		}
	}
}
