using System.Collections.Generic;
using System.Globalization;
using System.IO;

using PRITAVIO.Import;

namespace PRITAVIO.Model
{
    /// <summary>
    /// What a source raster brings beside its data: its .tip file and, when the .tip names a
    /// ValueField and TextField, the attribute table in path.vat.dbf. WeightFields are the
    /// table's other columns in which every row is a number; WeightField is the one the .tip
    /// names as the default, or null.
    /// </summary>
    public class SourceLayer
    {
        ESRIAuxXml table;
        bool hasTip;
        string valueField;
        string weightField;
        List<string> weightFields = new List<string>();

        public SourceLayer(string path)
        {
            string tipPath = Path.ChangeExtension(path, ".tip");
            hasTip = File.Exists(tipPath);
            ESRIAuxXmlTip tip = ESRIAuxXmlTip.Load(tipPath);
            ESRIAuxXml aux = ESRIAuxXml.Load(path + ".vat.dbf");
            if (tip == null || !tip.HasRAT || aux == null || !aux.rat_fields.ContainsKey(tip.ValueField))
                return;
            table = aux;
            valueField = tip.ValueField;
            weightField = tip.WeightField;
            foreach (KeyValuePair<string, int> field in aux.rat_fields)
            {
                if (string.Compare(field.Key, valueField, true) == 0 || string.Compare(field.Key, tip.TextField, true) == 0)
                    continue;
                bool numeric = true;
                double v;
                foreach (List<string> row in aux.rat_rows)
                    numeric &= double.TryParse(row[field.Value], NumberStyles.Float, CultureInfo.InvariantCulture, out v);
                if (numeric)
                    weightFields.Add(field.Key);
            }
        }

        public bool HasTip
        {
            get { return hasTip; }
        }

        public string ValueField
        {
            get { return valueField; }
        }

        public string WeightField
        {
            get { return weightField; }
        }

        public List<string> WeightFields
        {
            get { return weightFields; }
        }

        /// <summary>
        /// The column's rows as numbers, in table order.
        /// </summary>
        public List<double> ValueRows(string field)
        {
            int index = table.rat_fields[field];
            List<double> values = new List<double>();
            foreach (List<string> row in table.rat_rows)
                values.Add(double.Parse(row[index], CultureInfo.InvariantCulture));
            return values;
        }
    }
}
