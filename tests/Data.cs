using System;
using System.IO;

namespace PRITAVIO.Tests
{
	/// <summary>Small rasters and projects for the tests, written with the engine's own save functions.</summary>
	public static class Data
	{
		public const string Projection = "EPSG:28355";

		/// <summary>Cells of 100 map units; the top left corner is at (500000, 6000000).</summary>
		public static double[] Transform(double cell = 100)
		{
			return new double[] { 500000, cell, 0, 6000000, 0, -cell };
		}

		/// <summary>Writes a GeoTIFF of floats, value(x, y) a cell.</summary>
		public static string Raster(string path, int width, int height, Func<int, int, float> value, float noData = -9999)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			if (!DataLayerItem.LayerStartFloatSave(0, path, Projection, Transform(), width, height, noData))
				throw new IOException("The engine could not start " + path);
			float[] row = new float[width];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
					row[x] = value(x, y);
				DataLayerItem.LayerSaveAddFloatRow(y, width, row);
			}
			DataLayerItem.LayerSaveComplete();
			return path;
		}

		/// <summary>Writes a GeoTIFF of whole class numbers, value(x, y) a cell; 0 is no data.</summary>
		public static string Classes(string path, int width, int height, Func<int, int, int> value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			if (!DataLayerItem.LayerStartClassifiedSave(0, path, Projection, Transform(), width, height, 0))
				throw new IOException("The engine could not start " + path);
			int[] row = new int[width];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
					row[x] = value(x, y);
				DataLayerItem.LayerSaveAddIntRow(y, width, row);
			}
			DataLayerItem.LayerSaveComplete();
			return path;
		}

		/// <summary>A project folder with its Data sub-folders; returns the path of its .mcas file, not yet written.</summary>
		public static string ProjectFolder(string name = "test")
		{
			string folder = Ui.TempFolder();
			foreach (string sub in new[] { "Primary", "Classified", "Mask", "Overlay" })
				Directory.CreateDirectory(Path.Combine(folder, "Data", sub));
			return Path.Combine(folder, name + ".mcas");
		}
	}
}
