using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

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

		/// <summary>Writes the project file with the layers (by default none); returns its path.</summary>
		public static string Project(string mcas, string layers = "<layers />")
		{
			File.WriteAllText(mcas, "<?xml version=\"1.0\" encoding=\"utf-8\"?><project version=\"3.2.0\">" + layers + "</project>");
			return mcas;
		}

		/// <summary>
		/// Writes a dBase III table. A field is "NAME:C:width" (text) or "NAME:N:width" (number); the rows
		/// listed in deleted are marked deleted.
		/// </summary>
		public static void Dbf(string path, string[] fields, string[][] rows, params int[] deleted)
		{
			int[] widths = Array.ConvertAll(fields, f => int.Parse(f.Split(':')[2]));
			int recordLength = 1;
			foreach (int w in widths)
				recordLength += w;
			using (BinaryWriter b = new BinaryWriter(File.Create(path), Encoding.ASCII))
			{
				b.Write(new byte[] { 3, 124, 1, 1 });
				b.Write(rows.Length);
				b.Write((ushort)(33 + 32 * fields.Length));
				b.Write((ushort)recordLength);
				b.Write(new byte[20]);
				foreach (string field in fields)
				{
					string[] f = field.Split(':');
					b.Write(Encoding.ASCII.GetBytes(f[0].PadRight(11, '\0')));
					b.Write((byte)f[1][0]);
					b.Write(new byte[4]);
					b.Write((byte)int.Parse(f[2]));
					b.Write(new byte[15]);
				}
				b.Write((byte)0x0D);
				for (int r = 0; r < rows.Length; r++)
				{
					b.Write((byte)(Array.IndexOf(deleted, r) >= 0 ? '*' : ' '));
					for (int k = 0; k < fields.Length; k++)
					{
						string v = fields[k].Split(':')[1] == "N" ? rows[r][k].PadLeft(widths[k]) : rows[r][k].PadRight(widths[k]);
						b.Write(Encoding.ASCII.GetBytes(v.Substring(0, widths[k])));
					}
				}
				b.Write((byte)0x1A);
			}
		}

		/// <summary>
		/// Writes a shapefile (.shp, .shx and a .dbf with an ID field): shape type 1 takes each shape as
		/// one point {x, y}, type 3 as one line {x0, y0, x1, y1, ...}.
		/// </summary>
		public static void Shapefile(string path, int type, params double[][] shapes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			List<byte[]> records = new List<byte[]>();
			double[] box = { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
			foreach (double[] s in shapes)
			{
				MemoryStream m = new MemoryStream();
				BinaryWriter w = new BinaryWriter(m);
				w.Write(type);
				double[] own = { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
				for (int i = 0; i < s.Length; i += 2)
				{
					own[0] = Math.Min(own[0], s[i]); own[1] = Math.Min(own[1], s[i + 1]);
					own[2] = Math.Max(own[2], s[i]); own[3] = Math.Max(own[3], s[i + 1]);
				}
				for (int k = 0; k < 4; k++)
					box[k] = k < 2 ? Math.Min(box[k], own[k]) : Math.Max(box[k], own[k]);
				if (type == 3)
				{
					foreach (double v in own)
						w.Write(v);
					w.Write(1);
					w.Write(s.Length / 2);
					w.Write(0);
				}
				foreach (double v in s)
					w.Write(v);
				records.Add(m.ToArray());
			}
			int shpLength = 100, offset = 100;
			foreach (byte[] r in records)
				shpLength += 8 + r.Length;
			using (BinaryWriter shp = new BinaryWriter(File.Create(Path.ChangeExtension(path, ".shp"))))
			using (BinaryWriter shx = new BinaryWriter(File.Create(Path.ChangeExtension(path, ".shx"))))
			{
				ShapeHeader(shp, shpLength, type, box);
				ShapeHeader(shx, 100 + 8 * records.Count, type, box);
				for (int i = 0; i < records.Count; i++)
				{
					shp.Write(BigEndian(i + 1));
					shp.Write(BigEndian(records[i].Length / 2));
					shp.Write(records[i]);
					shx.Write(BigEndian(offset / 2));
					shx.Write(BigEndian(records[i].Length / 2));
					offset += 8 + records[i].Length;
				}
			}
			string[][] ids = new string[shapes.Length][];
			for (int i = 0; i < ids.Length; i++)
				ids[i] = new[] { (i + 1).ToString() };
			Dbf(Path.ChangeExtension(path, ".dbf"), new[] { "ID:N:6" }, ids);
		}

		static void ShapeHeader(BinaryWriter w, int length, int type, double[] box)
		{
			w.Write(BigEndian(9994));
			w.Write(new byte[20]);
			w.Write(BigEndian(length / 2));
			w.Write(1000);
			w.Write(type);
			foreach (double v in box)
				w.Write(v);
			w.Write(new byte[32]);
		}

		/// <summary>The bytes of v, most significant first.</summary>
		public static byte[] BigEndian(int v)
		{
			return Enumerable.Reverse(BitConverter.GetBytes(v)).ToArray();
		}

		public static byte[] BigEndian(double v)
		{
			return Enumerable.Reverse(BitConverter.GetBytes(v)).ToArray();
		}

		/// <summary>A copy of the sample project beside the program, in a new folder; returns the path of its .mcas file.</summary>
		public static string SampleProject()
		{
			string from = Path.Combine(Path.GetDirectoryName(typeof(VisualModel).Assembly.Location), "Sample");
			string to = Ui.TempFolder();
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(to, file.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			return Path.Combine(to, "soils_at_risk.mcas");
		}
	}
}
