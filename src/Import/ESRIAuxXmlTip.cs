using System;
using System.IO;

namespace PRITAVIO.Import
{
    /// <summary>
    /// What a raster's .tip file says of its attribute table. The .tip file is a title line and
    /// then "Key: value" lines (DataLayerItem.ScanTipIndex); the keys read here, in any case, are
    /// ValueField (the column of class values), TextField (the column of class labels) and
    /// WeightField (the column of default category weights). HasRAT needs the first two. Load
    /// returns null when the file is missing.
    /// </summary>
    public class ESRIAuxXmlTip
    {
        public string ValueField;
        public string TextField;
        public string WeightField;

        public bool HasRAT
        {
            get { return ValueField != null && TextField != null; }
        }

        public static ESRIAuxXmlTip Load(string path)
        {
            if (!File.Exists(path))
                return null;
            ESRIAuxXmlTip tip = new ESRIAuxXmlTip();
            string[] lines = File.ReadAllLines(path);
            for (int i = 1; i < lines.Length; i++)
            {
                int pos = lines[i].IndexOf(":");
                if (pos < 0)
                    continue;
                string key = lines[i].Substring(0, pos).Trim();
                string value = lines[i].Substring(pos + 1).Trim();
                if (key.Equals("ValueField", StringComparison.OrdinalIgnoreCase))
                    tip.ValueField = value;
                else if (key.Equals("TextField", StringComparison.OrdinalIgnoreCase))
                    tip.TextField = value;
                else if (key.Equals("WeightField", StringComparison.OrdinalIgnoreCase))
                    tip.WeightField = value;
            }
            return tip;
        }
    }
}
