/*
 * Drives the running application through the Ui helpers to export a project's data and checks the
 * files written. The data set test exports everything from the File menu and reads each .mcb back
 * through Mcb, cell by cell against the formulas its rasters were generated from. The layer test
 * goes through Export, which answers the layer's export dialog, checks the log beside the output
 * and reads the written raster back through DataLayerItem's handle calls.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using PRITAVIO.Dialogs;
using PRITAVIO.Popups;
using Xunit;

namespace PRITAVIO.Tests
{
	/// <summary>Job 16: Export... on a layer (ExportLayer) and File > Export... of the project's data set (ExportDataSetDlg).</summary>
	public class ExportJobsTests
	{
		[Fact]
		public void DataSetExportWritesPrimariesMasksAndOverlaysIntoTheirFolders()
		{
			string mcas = Data.ProjectFolder();
			string data = Path.Combine(Path.GetDirectoryName(mcas), "Data");
			Data.Raster(Path.Combine(data, "Primary", "east.tif"), 4, 3, (x, y) => x + 10 * y + 0.5f);
			Data.Raster(Path.Combine(data, "Primary", "2020", "rain.tif"), 2, 2, (x, y) => 7);
			Data.Classes(Path.Combine(data, "Mask", "zones.tif"), 4, 3, (x, y) => x < 2 ? 1 : 2);
			File.WriteAllText(Path.Combine(data, "Mask", "zones.txt"), "1=West\n2=East\n");
			Data.Shapefile(Path.Combine(data, "Overlay", "roads", "roads"), 3, new double[] { 500050, 5999950, 500350, 5999750 });
			Ui.Open(Data.Project(mcas));
			string export = Ui.TempFolder();

			// The menu click is posted with BeginInvoke so Ui.Run returns before the dialog's
			// modal loop blocks it; the wait that follows then finds the dialog once it shows.
			Ui.Run(() => Ui.Window.BeginInvoke((MethodInvoker)(() => Ui.Menu(Ui.Window, "File", "Export..."))));
			Ui.WaitFor(() => Application.OpenForms.OfType<ExportDataSetDlg>().Any(d => d.Visible));
			ExportDataSetDlg dlg = Ui.Run(() => Application.OpenForms.OfType<ExportDataSetDlg>().Single());
			// OK with no folder says why and leaves the dialog open.
			string said = null;
			// The message box answer is registered before the click that raises it, since the box
			// blocks until answered.
			Ui.AnswerMessage(DialogResult.OK, s => said = s);
			Ui.Run(() => Ui.Click(dlg, "btnOK"));
			Assert.NotNull(said);
			Ui.Run(() => { Ui.Find(dlg, "txtFolder").Text = export; Ui.Click(dlg, "btnOK"); });

			// The 4 x 3 cells follow x + 10y + 0.5 by row: row 0 gives 0.5 to 3.5, row 1 gives
			// 10.5 to 13.5 and row 2 gives 20.5 to 23.5.
			Assert.Equal(new float[] { 0.5f, 1.5f, 2.5f, 3.5f, 10.5f, 11.5f, 12.5f, 13.5f, 20.5f, 21.5f, 22.5f, 23.5f },
				Mcb(Path.Combine(export, "Primary", "east.mcb"), 4, 3));
			// Subfolders under Primary keep their path in the export.
			Assert.Equal(new float[] { 7, 7, 7, 7 }, Mcb(Path.Combine(export, "Primary", "2020", "rain.mcb"), 2, 2));
			Assert.Equal(new float[] { 1, 1, 2, 2, 1, 1, 2, 2, 1, 1, 2, 2 }, Mcb(Path.Combine(export, "Mask", "zones.mcb"), 4, 3));
			Assert.Equal("1=West\n2=East\n", File.ReadAllText(Path.Combine(export, "Mask", "zones.txt")));
			// The expected points are the shapefile's coordinates in 100 m cells from 500000,
			// 6000000: (500050 − 500000) / 100 = 0.5 and (6000000 − 5999950) / 100 = 0.5, then 3.5
			// and 2.5 for the second point.
			Assert.Contains("<path points=\"0.5,0.5 3.5,2.5\"/>", File.ReadAllText(Path.Combine(export, "Overlay", "roads.ovl")));
			Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(export, "export.log")));
		}

		[Fact]
		public void LayerExportWritesItsClassesOrValuesOnItsGridWithItsLog()
		{
			string mcas = Data.ProjectFolder();
			string east = Data.Raster(Path.Combine(Path.GetDirectoryName(mcas), "Data", "Primary", "east.tif"), 10, 10, (x, y) => x + 0.5f);
			Ui.Open(Data.Project(mcas));
			Ui.Drop(new PrimaryItem(east), new Point(120, 120));
			string folder = Ui.TempFolder();

			// Five classes over x + 0.5 for x from 0 to 9 give each class two columns, so row 0
			// reads 1, 1, 2, 2 up to 5, 5.
			float[] classes = Export(Path.Combine(folder, "classes.tif"), "radClasses", "export-class-count", "5");
			Assert.Equal(new float[] { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5 }, classes.Take(10));
			float[] values = Export(Path.Combine(folder, "values.tif"), "radValues", "float-data", "True");
			// The last row, cells 90 to 99, keeps the raw values 0.5 to 9.5.
			Assert.Equal(Enumerable.Range(0, 10).Select(x => x + 0.5f), values.Skip(90));
		}

		/// <summary>
		/// Exports the selected layer through its context menu's Export... with the choice ticked; returns the
		/// cells of the file written, after checking its grid and the attribute of its log.
		/// </summary>
		static float[] Export(string path, string choice, string attribute, string value)
		{
			// The answer is registered before the menu item that opens the dialog modally.
			Ui.Answer<ExportLayer>(d =>
			{
				Ui.Find(d, "txtPath").Text = path;
				((RadioButton)Ui.Find(d, choice)).Checked = true;
				Ui.Click(d, "btnOK");
			});
			Ui.LayerMenu("Export...");

			XmlDocument log = new XmlDocument();
			// The log sits beside the exported file with the extension .xml, e.g. classes.xml for
			// classes.tif.
			log.Load(Path.ChangeExtension(path, ".xml"));
			Assert.Equal(value, log.DocumentElement.GetAttribute(attribute));
			Assert.StartsWith("east", log.DocumentElement["log-text"].InnerText);

			// A zero handle means the file was not opened, so the grid checks below would be
			// meaningless.
			IntPtr file = DataLayerItem.OpenDataLayer(path);
			Assert.NotEqual(IntPtr.Zero, file);
			int width, height;
			DataLayerItem.GetLayerSize(file, out width, out height);
			double[] transform = new double[6];
			DataLayerItem.GetLayerAffineTransform(file, transform);
			Assert.Equal(new[] { 10, 10 }, new[] { width, height });
			Assert.Equal(Data.Transform(), transform);
			// Rows are read one at a time into a reused buffer and copied to offset 10 × y, giving
			// one flat array by row.
			float[] cells = new float[100], row = new float[10];
			for (int y = 0; y < 10; y++)
			{
				DataLayerItem.LayerGetFloatRow(file, y, row);
				row.CopyTo(cells, 10 * y);
			}
			DataLayerItem.LayerDispose(file);
			return cells;
		}

		/// <summary>The cells of an .mcb file as the engine's LayerSaveFast writes it, after its width and height.</summary>
		static float[] Mcb(string path, int width, int height)
		{
			using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
			{
				// The file starts with width and height as 32-bit integers, then one float that is
				// read and left unchecked, then width × height floats by row.
				Assert.Equal(new[] { width, height }, new[] { r.ReadInt32(), r.ReadInt32() });
				r.ReadSingle();
				float[] cells = Enumerable.Range(0, width * height).Select(i => r.ReadSingle()).ToArray();
				// Position equal to Length shows that nothing follows the cells.
				Assert.Equal(r.BaseStream.Length, r.BaseStream.Position);
				return cells;
			}
		}
	}
}
