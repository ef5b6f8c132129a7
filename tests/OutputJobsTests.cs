using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using PRITAVIO.Dialogs;
using Xunit;

namespace PRITAVIO.Tests
{
	/// <summary>
	/// What the program hands to the desktop's opener (jobs 17, 18 and the user guide of 24), and Copy
	/// Log As Text. The opener is a recording xdg-open that each test puts first on the PATH.
	/// </summary>
	public class OutputJobsTests : IDisposable
	{
		readonly string m_Path = Environment.GetEnvironmentVariable("PATH");
		readonly string m_Opened;
		string m_Folder;

		public OutputJobsTests()
		{
			string bin = Ui.TempFolder();
			m_Opened = Path.Combine(bin, "opened.txt");
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + m_Opened + "'\n");
			Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
			Environment.SetEnvironmentVariable("PATH", bin + ":" + m_Path);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("PATH", m_Path);
		}

		[Fact]
		public void UserGuideHandsTheHelpPageToTheOpener()
		{
			VisualModel window = Ui.Window;
			Ui.Run(() => window.BeginInvoke((MethodInvoker)(() => Ui.Menu(window, "Help", "User Guide"))));
			// Under the test host the program's folder is the host's, which has no Help folder.
			Assert.Equal(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Help", "index.html"), Opened(1)[0]);
		}

		[Fact]
		public void SaveImageWritesTheMapAndTheLegendAndHandsThemToTheOpener()
		{
			DataLayerItem east = Project();
			string map = Path.Combine(m_Folder, "my map.png"), legend = Path.Combine(m_Folder, "legend.emf");
			SaveImage(east, "radMap", map);
			Assert.Equal(map, Opened(1)[0]);
			using (Bitmap png = new Bitmap(map))
				Assert.Equal(Ui.Run(() => east.Colors[0].ToArgb()), png.GetPixel(0, 0).ToArgb());

			SaveImage(east, "radLegend", legend);
			Assert.Equal(legend, Opened(2)[1]);
			Assert.True(File.Exists(legend));
		}

		[Fact]
		public void CopyLogAsTextPutsTheLayersLogOnTheClipboard()
		{
			DataLayerItem east = Project();
			Ui.Run(() => Clipboard.Clear());
			Ui.Select(east);
			Ui.LayerMenu("Copy Log As Text", true);
			Ui.WaitFor(() => Clipboard.ContainsText());
			Assert.Equal("Layer 'East' is generated from primary data 'east.tif'\nSplit into 5 classes\n1 - from 0.5\n2 - from 2.3\n" +
				"3 - from 4.1\n4 - from 5.9\n5 - from 7.7\n\n", Ui.Run(() => Clipboard.GetText()).Replace("\r", ""));
		}

		[Fact]
		public void ShowInGoogleEarthWritesTheLayerInLongitudeAndLatitudeAndHandsTheKmlOn()
		{
			DataLayerItem east = Project();
			string kml = Path.Combine(m_Folder, "KML", "image.kml");
			Ui.Select(east);
			Ui.LayerMenu("Show in Google Earth", true);
			Assert.Equal(kml, Opened(1)[0]);
			XmlDocument doc = new XmlDocument();
			doc.Load(kml);
			Func<string, double> side = s => double.Parse(doc.GetElementsByTagName(s)[0].InnerText, CultureInfo.InvariantCulture);
			Assert.Equal(new[] { 147.0, -36.14472, 147.01112, -36.15373 }, new[] { side("west"), side("north"), side("east"), side("south") }.Select(v => Math.Round(v, 5)));
			using (Bitmap png = new Bitmap(Path.Combine(m_Folder, "KML", "image.png")))
				Assert.Equal(Ui.Run(() => east.Colors[0].ToArgb()), png.GetPixel(0, png.Height / 2).ToArgb());

			string message = null;
			File.Delete(kml);
			Ui.AnswerMessage(DialogResult.OK, m => message = m);
			Ui.Select(Ui.Run(() => Ui.Window.Project.Layers.First(l => l.Caption == "Bare")));
			Ui.LayerMenu("Show in Google Earth", true);
			Ui.WaitFor(() => message != null);
			Assert.StartsWith("Unable to export to Google Earth as layer is missing projection information", message);
			Assert.False(File.Exists(kml));
		}

		/// <summary>
		/// Opens a new project of two layers of 10 x 10 cells of x + 0.5 (five classes, no names): East
		/// from a GeoTIFF in EPSG:28355 with its top left corner at (500000, 6000000), Bare from an .flt
		/// without projection. Returns East.
		/// </summary>
		DataLayerItem Project()
		{
			string mcas = Data.ProjectFolder();
			m_Folder = Path.GetDirectoryName(mcas);
			string primary = Path.Combine(m_Folder, "Data", "Primary");
			Data.Raster(Path.Combine(primary, "east.tif"), 10, 10, (x, y) => x + 0.5f);
			File.WriteAllBytes(Path.Combine(primary, "bare.flt"), Enumerable.Range(0, 100).SelectMany(i => BitConverter.GetBytes(i % 10 + 0.5f)).ToArray());
			File.WriteAllText(Path.Combine(primary, "bare.hdr"), "ncols 10\nnrows 10\nxllcorner 500000\nyllcorner 5999000\ncellsize 100\nnodata_value -9999\nbyteorder LSBFIRST\n");
			string colors = "<colors>" + string.Concat(Enumerable.Range(1, 5).Select(i => "<color red=\"" + 50 * i + "\" green=\"0\" blue=\"0\" />")) + "</colors>";
			Ui.Open(Data.Project(mcas, "<layers>" +
				"<layer layer-id=\"1\" type=\"continuous\" caption=\"East\" path=\"Data\\Primary\\east.tif\" X=\"0\" Y=\"0\" Width=\"200\" Height=\"200\">" + colors + "</layer>" +
				"<layer layer-id=\"2\" type=\"continuous\" caption=\"Bare\" path=\"Data\\Primary\\bare.flt\" X=\"220\" Y=\"0\" Width=\"200\" Height=\"200\">" + colors + "</layer>" +
				"</layers>"));
			return Ui.Run(() => Ui.Window.Project.Layers.First(l => l.Caption == "East"));
		}

		/// <summary>Save Image... with the dialog's choice ticked, saved under path in the file dialog that follows.</summary>
		static void SaveImage(DataLayerItem layer, string choice, string path)
		{
			Ui.Answer<SaveImageDlg>(d => { ((RadioButton)Ui.Find(d, choice)).Checked = true; Ui.Click(d, "btnOK"); });
			Ui.AnswerFileDialog(path);
			Ui.Select(layer);
			Ui.LayerMenu("Save Image...", true);
		}

		/// <summary>What the opener was handed so far, one a line, once it holds count lines.</summary>
		string[] Opened(int count)
		{
			Ui.WaitFor(() => File.Exists(m_Opened) && File.ReadAllLines(m_Opened).Length >= count);
			return File.ReadAllLines(m_Opened);
		}
	}
}
