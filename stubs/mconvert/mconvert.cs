// Stand-in for mconvert.exe, the outside converter that File > Export... (ExportDataSetDlg) runs from the program's
// folder: converts the raster named by its first argument into the .mcb file named by its second, through the
// engine's LayerSaveFast, as the export does for its masks. Exits 0 on success, 1 on failure.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace PRITAVIO
{
	static class MConvert
	{
		[DllImport("FENDABEXEngine.dll", CharSet = CharSet.Ansi)]
		static extern IntPtr OpenDataLayer(string filename);

		[DllImport("FENDABEXEngine.dll")]
		static extern void LayerSaveFast(IntPtr layer, string filename);

		[DllImport("FENDABEXEngine.dll")]
		static extern void LayerDispose(IntPtr layer);

		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: mconvert source-raster destination.mcb");
				return 1;
			}
			IntPtr layer = OpenDataLayer(args[0]);
			if (layer == IntPtr.Zero)
			{
				Console.Error.WriteLine("mconvert: cannot open " + args[0]);
				return 1;
			}
			// LayerSaveFast reports nothing: a file that is there afterwards was written by it.
			File.Delete(args[1]);
			LayerSaveFast(layer, args[1]);
			LayerDispose(layer);
			if (!File.Exists(args[1]))
			{
				Console.Error.WriteLine("mconvert: cannot write " + args[1]);
				return 1;
			}
			return 0;
		}
	}
}
