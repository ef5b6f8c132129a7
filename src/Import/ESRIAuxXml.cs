using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PRITAVIO.Import
{
    /// <summary>
    /// A raster attribute table as ESRI keeps it beside a raster, in raster.vat.dbf (a dBase
    /// table). rat_fields gives each column's index in a row, ignoring case; rat_rows holds each
    /// record not marked deleted, as trimmed text. Load returns null when the file is missing.
    /// </summary>
    public class ESRIAuxXml
    {
        public Dictionary<string, int> rat_fields = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public List<List<string>> rat_rows = new List<List<string>>();

        public bool HasRAT
        {
            get { return rat_fields.Count > 0; }
        }

        public static ESRIAuxXml Load(string path)
        {
            if (!File.Exists(path))
                return null;
            byte[] b = File.ReadAllBytes(path);
            ESRIAuxXml table = new ESRIAuxXml();
            int recordCount = BitConverter.ToInt32(b, 4);
            int headerLength = BitConverter.ToUInt16(b, 8);
            int recordLength = BitConverter.ToUInt16(b, 10);

            // Field descriptors are 32 bytes each from offset 32, ended by 0x0D: the name is
            // null-padded in the first 11 bytes and the width is byte 16.
            List<int> widths = new List<int>();
            for (int p = 32; b[p] != 0x0D; p += 32)
            {
                string name = Encoding.ASCII.GetString(b, p, 11);
                int end = name.IndexOf('\0');
                table.rat_fields[end >= 0 ? name.Substring(0, end) : name] = widths.Count;
                widths.Add(b[p + 16]);
            }

            // Each record starts with a flag byte, '*' when deleted, then the fields in order.
            for (int r = 0; r < recordCount; r++)
            {
                int p = headerLength + r * recordLength;
                if (b[p] == '*')
                    continue;
                p++;
                List<string> row = new List<string>();
                foreach (int width in widths)
                {
                    row.Add(Encoding.UTF8.GetString(b, p, width).Trim());
                    p += width;
                }
                table.rat_rows.Add(row);
            }
            return table;
        }
    }
}
