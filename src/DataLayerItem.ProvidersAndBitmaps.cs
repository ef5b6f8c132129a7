/*
 * Builds chains of data providers for a map layer and renders them into a cached bitmap.
 * NormalCompositeInput, FullRawCompositeInput and FullClassifiedData choose a provider by m_Type,
 * and layers that refer to other layers (axes, multi-way keys, weightings, an overlay domain) call
 * those layers' same methods, so one call builds a whole tree of providers. RawCompositeInput adds
 * masking on top of FullRawCompositeInput. For display, GetBitmap calls BuildBitmap, which fits
 * the layer's bounds into the requested size, reads providers row by row through GetRow and feeds
 * each row to the native bitmap builder. The result is cached until the size changes or
 * ClearBitmapCache runs. Static and instance loaders read category labels and weights from side
 * files or the layer's source.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PRITAVIO.Colours;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Evaluate;

namespace PRITAVIO
{
    public partial class DataLayerItem
    {
        /// <summary>
        /// A new layer starts with a 0 to 1 value range; every other setting keeps its default
        /// until it is set elsewhere.
        /// </summary>
        public DataLayerItem(Model.Project project)
        {
            m_Project = project;
            m_MinValue = 0;
            m_MaxValue = 1;
        }
        
        /// <summary>
        /// Returns the layer as a provider scaled for use as composite input. Continuous and
        /// composite layers are rescaled between EffectiveMinimum and EffectiveMaximum, either
        /// evenly or through ClassifySplits. Class-based layers go through ClassNormalizeProvider
        /// with BinCount. Returns null when a two-way or reclass layer lacks its axis layers, and
        /// throws for any type not listed.
        /// </summary>
        public FloatDataProvider NormalCompositeInput(double[] bounds, int width, int height, string projection = null)
        {
            if (m_Type == DataLayerType.ContinuousData || m_Type == DataLayerType.OverlayRange)
            {
                if (m_DistributionMode == DistributionMode.Even)
                {
                    return new EvenNormalizeProvider(RawCompositeInput(bounds, width, height, projection), EffectiveMinimum, EffectiveMaximum, Reverse);
                }
                else
                {
                    return new UnevenNormalizeProvider(RawCompositeInput(bounds, width, height, projection), EffectiveMinimum, EffectiveMaximum, ClassifySplits, Reverse); 
                }
            }
            else if (m_Type == DataLayerType.CompositeLayer) 
            {
                FloatDataProvider raw = RawCompositeInput(bounds, width, height, projection);
                if (m_DistributionMode == DistributionMode.Even)
                {
                    return new EvenNormalizeProvider(raw, EffectiveMinimum, EffectiveMaximum, Reverse);
                }
                else
                {
                    return new UnevenNormalizeProvider(RawCompositeInput(bounds, width, height, projection), EffectiveMinimum, EffectiveMaximum, ClassifySplits, Reverse);
                }
            }
            else if (m_Type == DataLayerType.TwoWayLayer)
            {
                // A two-way layer needs both axes; without them there is no provider to wrap.
                if (m_XAxis == null || m_YAxis == null)
                    return null;
                return new ClassNormalizeProvider(BinCount, width, ClassifiedData(bounds, width, height, projection));
            }
            else if (m_Type == DataLayerType.ReclassLayer)
            {
                if (m_XAxis == null)
                    return null;
                return new ClassNormalizeProvider(BinCount, width, ClassifiedData(bounds, width, height, projection));
            }
            else if (m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.UserLayer || m_Type == DataLayerType.DiskClassifiedData)
            {
                return new ClassNormalizeProvider(BinCount, width, ClassifiedData(bounds, width, height, projection));
            }
            else if (m_Type == DataLayerType.MultiWayLayer)
            {
                // Each key of m_MultiWayMap is a source layer paired with its MultiMapItem. The
                // keys are enumerated so that data[i] and mapping[i] describe the same layer.
                int count = m_MultiWayMap.Keys.Count;
                int index = 0;
                // Function 0 combines the source layers' classes into one mask, and
                // m_MultiMatchAny is passed to decide how the per-layer matches combine.
                if (m_MultiWayFunction == 0)
                {
                    ClassifiedDataProvider[] data = new ClassifiedDataProvider[count];
                    MultiMapItem[] mapping = new MultiMapItem[count];
                    foreach(DataLayerItem item in m_MultiWayMap.Keys)
                    {
                        data[index] = item.ClassifiedData(bounds, width, height, projection);
                        mapping[index] = m_MultiWayMap[item];
                        ++index;
                    }
                    return new MultiwayMaskProvider(data, mapping, m_MultiMatchAny, width);
                }
                else if (m_MultiWayFunction == 1)
                {
                    ClassifiedDataProvider[] data = new ClassifiedDataProvider[count];
                    MultiMapItem[] mapping = new MultiMapItem[count];
                    foreach (DataLayerItem item in m_MultiWayMap.Keys)
                    {
                        data[index] = item.ClassifiedData(bounds, width, height, projection);
                        mapping[index] = m_MultiWayMap[item];
                        ++index;
                    }
                    // The continuous mask is scaled evenly over 0 to the number of source layers,
                    // so with 4 layers a raw value of 2 maps to the middle of the range.
                    return new EvenNormalizeProvider(new MultiwayContinuousMaskProvider(data, mapping, width), 0, mapping.Length, false);

                }
                else
                {
                    // The remaining functions scale the raw multi-way output between m_MinValue
                    // and m_MaxValue, which the constructor sets to 0 and 1.
                    return new EvenNormalizeProvider(RawCompositeInput(bounds, width, height, projection), m_MinValue, m_MaxValue, false);
                }
            }
            else if (m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.ReclassNumericalLayer)
            {
                float minimum = 0;
                float maximum = 100;
                // The out parameters overwrite both starting values, so the range always comes
                // from GetNumericalCategoricalRange.
                GetNumericalCategoricalRange(out minimum, out maximum);
                return new EvenNormalizeProvider(RawCompositeInput(bounds, width, height, projection), minimum, maximum, false);
            }
            else
            {
                throw new Exception("Exception");
            }
        }

        /// <summary>
        /// Applies the layer's own data mask, if there is one, on top of the unmasked full input.
        /// Masked-out cells get the value -9998.
        /// </summary>
        public FloatDataProvider RawCompositeInput(double[] bounds, int width, int height, string projection = null)
        {
            FloatDataProvider rtn = FullRawCompositeInput(bounds, width, height, projection);
            if (HasDataMask())
            {
                PRITAVIO.Evaluate.ClassifiedDataProvider mask = GetMaskProvider(bounds, width, height, projection);
                rtn = new ApplyMaskProvider(rtn, mask, width, -9998f);
            }
            return rtn;
        }
        /// <summary>
        /// Unlike the overload above, the caller picks the fill value and can ask for the layer's
        /// general mask (HasMask) as well as its data mask.
        /// </summary>
        public FloatDataProvider RawCompositeInput(double[] bounds, int width, int height, string projection, bool applyMask, float maskValue)
        {
            FloatDataProvider rtn = FullRawCompositeInput(bounds, width, height, projection);
            if (HasDataMask() || (applyMask && HasMask()))
            {
                PRITAVIO.Evaluate.ClassifiedDataProvider mask = GetMaskProvider(bounds, width, height, projection);
                rtn = new ApplyMaskProvider(rtn, mask, width, maskValue);
            }
            return rtn;
        }
        /// <summary>
        /// Gives continuous data read straight from m_DataPtr with no cropping applied. For every
        /// other type it returns null.
        /// </summary>
        private FloatDataProvider UncroppedContinuousInput(double[] bounds, int width, int height, string projection = null)
        {
            if (m_Type == DataLayerType.ContinuousData)
            {
                return new DirectFloatDataProvider(m_DataPtr, bounds, width, height, projection);
            }
            return null;
        }
        /// <summary>
        /// Returns the layer's values before normalization and without the layer mask. Cases that
        /// cannot be built return a FloatNullProvider, not null, so callers can always read rows
        /// from the result.
        /// </summary>
        public FloatDataProvider FullRawCompositeInput(double[] bounds, int width, int height, string projection)
        {
            if (m_Type == DataLayerType.ContinuousData)
            {
                FloatDataProvider raw = new DirectFloatDataProvider(m_DataPtr, bounds, width, height, projection);
                // Lower cropping wraps the direct data first and upper cropping wraps that, so
                // when both are on, rows pass through the lower crop before the upper crop.
                if (m_CropLower)
                {
                    raw = new CropLowerProvider(raw, m_CropLowerValue, m_CropMode);
                }
                if (m_CropUpper)
                {
                    raw = new CropUpperProvider(raw, m_CropUpperValue, m_CropMode);
                }
                return raw;
            }
            else if (m_Type == DataLayerType.DiskCategoricalData)
            {
                PRITAVIO.Evaluate.ClassifiedDataProvider cdata = ClassifiedData(bounds, width, height, projection);
                if (cdata != null)
                    return new ClassFloatProvider(BinCount, width, cdata);
                else return new FloatNullProvider();
            }
            else if (m_Type == DataLayerType.DiskNumericalCategorical)
            {
                DirectFloatDataProvider raw = new DirectFloatDataProvider(m_DataPtr, bounds, width, height, projection);

                 return new NumericalCategoricalProvider(this,
                        raw, width);
            }
            else if (m_Type == DataLayerType.ReclassNumericalLayer)
            {
                // A reclass numerical layer takes its classes from its X axis layer, and those
                // classes are then mapped to numbers by ReclassNumericalProvider.
                if (m_XAxis == null)
                    return new FloatNullProvider();
                PRITAVIO.Evaluate.ClassifiedDataProvider cdata = m_XAxis.ClassifiedData(bounds, width, height, projection);

                return new ReclassNumericalProvider(this, cdata, width); 
            }
            else if (m_Type == DataLayerType.TwoWayLayer || m_Type == DataLayerType.UserLayer
                || m_Type == DataLayerType.DiskClassifiedData || m_Type == DataLayerType.ReclassLayer)
            {
                PRITAVIO.Evaluate.ClassifiedDataProvider cdata = ClassifiedData(bounds, width, height, projection);
                if (cdata != null)
                    return new ClassFloatProvider(BinCount, width, cdata);
                else return new FloatNullProvider();
            }
            else if (m_Type == DataLayerType.MultiWayLayer)
            {
                int count = m_MultiWayMap.Keys.Count;
                int index = 0;
                // Function 1 returns the continuous mask without the even scaling that
                // NormalCompositeInput adds to it.
                if (m_MultiWayFunction == 1)
                {
                    PRITAVIO.Evaluate.ClassifiedDataProvider[] data = new ClassifiedDataProvider[count];
                    MultiMapItem[] mapping = new MultiMapItem[count];
                    foreach (DataLayerItem item in m_MultiWayMap.Keys)
                    {
                        data[index] = item.ClassifiedData(bounds, width, height, projection);
                        mapping[index] = m_MultiWayMap[item];
                        ++index;
                    }
                    return new MultiwayContinuousMaskProvider(data, mapping, width);
                }
                else if(m_MultiWayFunction == 2)
                {
                    // Function 2 combines the normalized inputs of every source layer with equal
                    // weight 1 through the manual composite function. The two flags passed are
                    // fixed here, not taken from Fill9999 and FillNoData.
                    FloatDataProvider[] data = new FloatDataProvider[count];
                    float[] weights = new float[count];
                    foreach(DataLayerItem item in m_MultiWayMap.Keys)
                    {
                        data[index] = item.NormalCompositeInput(bounds, width, height, projection);
                        weights[index] = 1;
                        ++index;
                    }
                    return new CompositeDataProvider(data, weights, m_ManualCompositeFunction, width, true, false);
                }
                else
                {
                    return NormalCompositeInput(bounds, width, height, projection);
                }
            }
            else if (m_Type == DataLayerType.CompositeLayer)
            {
                // Weighted sum and AHP use the same path. The method is recorded in
                // m_CompositeMethod, but here it does not change how the providers are combined.
                if (m_CompositeMethod == CompositeMethod.WeightedSum || m_CompositeMethod == CompositeMethod.AHP)
                {
                    // A composite with no weightings has nothing to combine, so it yields the null
                    // provider and not an exception.
                    if (Weighting == null || Weighting.Count == 0)
                        return new FloatNullProvider();
                    PRITAVIO.Evaluate.FloatDataProvider[] data = new FloatDataProvider[Weighting.Count];
                    float[] weights = new float[Weighting.Count];
                    int index = 0;
                    foreach (LayerWeighting weight in Weighting)
                    {
                        // Each weighting chooses whether its layer contributes raw values or
                        // values scaled by that layer's NormalCompositeInput.
                        if (weight.UseRaw)
                            data[index] = weight.Layer.RawCompositeInput(bounds, width, height,projection);
                        else
                            data[index] = weight.Layer.NormalCompositeInput(bounds, width, height,projection);
                        weights[index] = weight.Weight;
                        ++index;
                    }
                    return new CompositeDataProvider(data, weights, m_ManualCompositeFunction, width, Fill9999, FillNoData);
                }
            }
            // Function composites are parsed against the layers of VisualModel.MainWnd.Project,
            // not m_Project. Any exception from parsing m_FunctionText gives an empty provider in
            // its place.
            if (m_Type == DataLayerType.CompositeLayer && m_CompositeMethod == PRITAVIO.CompositeMethod.Function)
            {
                PRITAVIO.Function.Parser.Parser parser = new PRITAVIO.Function.Parser.Parser(Fill9999, FillNoData, VisualModel.MainWnd.Project.Layers, bounds, width, height,projection, false);
                try
                {
                    return parser.ParseFunction(m_FunctionText);
                }
                catch
                {
                    return new FloatNullProvider();
                }
            }
            else if (m_Type == DataLayerType.OverlayRange && m_OverlayRangeDomain != null && OverlayPath != null)
            {
                // An overlay range takes the domain layer's unmasked full input and limits it with
                // the overlay at OverlayPath. If the domain gives null, control falls through to
                // the null provider.
                FloatDataProvider full = m_OverlayRangeDomain.FullRawCompositeInput(bounds, width, height, projection);
                if (full!=null)
                return new OverlayRangeDataProvider(full, bounds, width, height,this.OverlayPath, projection);
            }
            return new FloatNullProvider();
        }

        /// <summary>
        /// Only the three layer types drawn in grey get a classifier here, built on their
        /// normalized input. HundredNormalizeClassifier takes that input directly, and all other
        /// types return null.
        /// </summary>
        public ClassifiedDataProvider GrayClassifiedData(double[] bounds, int width, int height, string projection)
        {
            if (m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.MultiWayLayer || m_Type == DataLayerType.ReclassNumericalLayer)
            {
                return new HundredNormalizeClassifier(NormalCompositeInput(bounds, width, height, projection), width);
            }
            return null;
        }
        /// <summary>
        /// The public entry point for class data. It always gives the same result as
        /// FullClassifiedData.
        /// </summary>
        public ClassifiedDataProvider ClassifiedData(double[] bounds, int width, int height, string projection)
        {
            return FullClassifiedData(bounds, width, height, projection);
        }
        /// <summary>
        /// Returns one class value per cell for each layer type, building providers of any axis or
        /// source layers through their own ClassifiedData. It returns null for a two-way or reclass
        /// layer with missing axes, and throws for types it does not handle.
        /// </summary>
        private ClassifiedDataProvider FullClassifiedData(double[] bounds, int width, int height, string projection)
        {
            if (m_Type == DataLayerType.ContinuousData)
            {
                // Continuous data is classified from the unmasked full input, while composite and
                // overlay layers below use RawCompositeInput, which applies the data mask.
                FloatDataProvider raw = FullRawCompositeInput(bounds, width, height, projection);
                return new ClassificationProvider(this,
                    raw, width, Reverse);
            }
            else if (m_Type == DataLayerType.DiskCategoricalData)
            {
                DirectFloatDataProvider raw = new DirectFloatDataProvider(m_DataPtr, bounds, width, height, projection);
                return new CategoricalProvider(this, raw, width);
            }
            else if (m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.MultiWayLayer
                || m_Type == DataLayerType.ReclassNumericalLayer)
            {
                // The normalized input is built first, but it is only used by the function 0 and
                // default branches.
                FloatDataProvider raw = NormalCompositeInput(bounds, width, height, projection);
                if (m_Type == DataLayerType.MultiWayLayer && m_MultiWayFunction == 0)
                {
                    return new PRITAVIO.Evaluate.BinaryClassifier(raw, width);
                }
                else if (m_Type == DataLayerType.MultiWayLayer && m_MultiWayFunction == 1)
                {
                    // Function 1 counts, for each cell, how the classes of the source layers
                    // coincide, using the same key order for providers and mapping items.
                    int count = m_MultiWayMap.Count;
                    ClassifiedDataProvider[] providers = new ClassifiedDataProvider[count];
                    MultiMapItem[] items = new MultiMapItem[count];
                    int index = 0;
                    foreach (DataLayerItem item in m_MultiWayMap.Keys)
                    {
                        providers[index] = item.ClassifiedData(bounds, width, height, projection);
                        items[index] = m_MultiWayMap[item];
                        ++index;
                    }
                    return new PRITAVIO.Evaluate.MultiwayCoincidenceCountProvider(providers, items, width);
                }
                else
                {
                    return new TenNormalizeClassifier(raw, width);
                }
            }
            else if (m_Type == DataLayerType.TwoWayLayer)
            {
                if (m_XAxis == null || m_YAxis == null) 
                return null;
                ClassifiedDataProvider x = m_XAxis.ClassifiedData(bounds, width, height, projection);
                ClassifiedDataProvider y = m_YAxis.ClassifiedData(bounds, width, height, projection);
                // Map is passed with both axis providers and BinCount to TwoWayProvider, which
                // forms the two-way class for each cell.
                return new TwoWayProvider(BinCount, x, y, Map, width, height);
            }
            else if (m_Type == DataLayerType.CompositeLayer)
            {
                FloatDataProvider raw = RawCompositeInput(bounds, width, height, projection);
                return new ClassificationProvider(this, raw, width, Reverse);
            }
            else if (m_Type == DataLayerType.OverlayRange)
            {
                FloatDataProvider raw = RawCompositeInput(bounds, width, height, projection);
                return new ClassificationProvider(this, raw, width, Reverse);
            }
            else if (m_Type == DataLayerType.UserLayer || m_Type == DataLayerType.DiskClassifiedData)
            {
                // User and classified disk layers already store class values, so they are read
                // directly from m_DataPtr with BinCount classes.
                return new DirectClassifiedDataProvider(m_DataPtr, BinCount, bounds, width, height, projection);
            }
            else if (m_Type == DataLayerType.ReclassLayer)
            {
                if (m_XAxis == null)
                    return null;
                ClassifiedDataProvider x = m_XAxis.ClassifiedData(bounds, width, height, projection);
                return new ReclassProvider(this, x, width);
            }
            throw new Exception("Unsupported classified");
        }

        /// <summary>
        /// Checks for labels in two places. First it looks for a sibling text file named after the
        /// raster, so data/soil.tif looks for data/soil.txt. Otherwise it needs both
        /// data/soil.tif.vat.dbf and data/soil.tip to load and report a raster attribute table.
        /// </summary>
        public static bool HasCategoricalLabelsTxt(string path)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), name + ".txt")))
            {
                return true;
            }
            else
            {
                // The attribute table name is appended to the full file name, extension included,
                // while the .tip file replaces the extension.
                Import.ESRIAuxXml aux = Import.ESRIAuxXml.Load(path + ".vat.dbf");
                PRITAVIO.Import.ESRIAuxXmlTip tip = PRITAVIO.Import.ESRIAuxXmlTip.Load(System.IO.Path.ChangeExtension(path, ".tip"));
                if (aux != null && aux.HasRAT && tip != null && tip.HasRAT)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same lookup as HasCategoricalLabelsTxt, but the sibling file is .val. The attribute
        /// table route also needs the .tip file to name a weight field.
        /// </summary>
        public static bool HasCategoricalLabelsWeight(string path)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), name + ".val")))
            {
                return true;
            }
            else
            {
                Import.ESRIAuxXml aux = Import.ESRIAuxXml.Load(path + ".vat.dbf");
                PRITAVIO.Import.ESRIAuxXmlTip tip = PRITAVIO.Import.ESRIAuxXmlTip.Load(System.IO.Path.ChangeExtension(path, ".tip"));
                if (aux != null && aux.HasRAT && tip != null && tip.HasRAT && tip.WeightField != null)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Reads "key=label" lines from the sibling .txt file. For example "3=Forest" gives key 3
        /// with label "Forest", and a line "4=a=b" keeps "a=b" as the label. Without that file it
        /// falls back to the attribute table, which may return null.
        /// </summary>
        internal Dictionary<int, string> LoadSuppliedCategoricalLabelsTxt()
        {
            if (m_Path == null)
                return null;
            string name = System.IO.Path.GetFileNameWithoutExtension(m_Path);
            string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(m_Path), name + ".txt");
            if (System.IO.File.Exists(path))
            {
                using System.IO.StreamReader r = System.IO.File.OpenText(path);
                string line;
                Dictionary<int, string> rtn = new Dictionary<int, string>();
                while ((line = r.ReadLine()) != null)
                {
                    // Lines without '=' or starting with '=' are skipped. A key that is not an
                    // integer makes int.Parse throw. Later lines overwrite earlier ones with the
                    // same key.
                    int index = line.IndexOf("=");
                    if (index > 0)
                    {
                        int value = int.Parse(line.Substring(0, index));
                        string label = line.Substring(index + 1);
                        rtn[value] = label;
                    }
                }
                r.Close();
                return rtn;
            }
            else
            {
                return LoadRasterAttributeTable(m_Path);
            }
        }
        /// <summary>
        /// Builds a map from category value to weight out of the attribute table's rows. Any
        /// failure, including a missing field or a value that is not an integer, gives an empty
        /// dictionary, and rows already read are discarded.
        /// </summary>
        private static Dictionary<int, float> LoadRasterAttributeTableWeights(string path)
        {
            Import.ESRIAuxXml aux = Import.ESRIAuxXml.Load(path + ".vat.dbf");
            PRITAVIO.Import.ESRIAuxXmlTip tip = PRITAVIO.Import.ESRIAuxXmlTip.Load(System.IO.Path.ChangeExtension(path, ".tip"));
            if (aux != null && aux.HasRAT && tip != null && tip.HasRAT && tip.WeightField != null)
            {
                try
                {
                    string valueField;
                    int valueIndex = -1;
                    int weightIndex = -1;
                    valueField = tip.ValueField;
                    string weightField;
                    weightField = tip.WeightField;
                    if (aux.rat_fields.TryGetValue(weightField, out weightIndex) && aux.rat_fields.TryGetValue(valueField, out valueIndex))
                    {
                        Dictionary<int, float> weights = new Dictionary<int, float>();
                        foreach (System.Collections.Generic.List<string> row in aux.rat_rows)
                        {
                            float w;
                            // A weight that fails to parse is stored as 0 because TryParse sets
                            // the out value to 0 on failure.
                            float.TryParse(row[weightIndex], out w);
                            weights[int.Parse(row[valueIndex])] = w;
                        }
                        return weights;
                    }
                }
                catch (Exception)
                {
                }
            }
            return new Dictionary<int, float>();
        }
        /// <summary>
        /// Builds a map from category value to label out of the attribute table named by the .tip
        /// file's value and text fields. Unlike the weights loader, it returns null on any failure.
        /// </summary>
        private static Dictionary<int, string> LoadRasterAttributeTable(string path)
        {
            Import.ESRIAuxXml aux = Import.ESRIAuxXml.Load(path + ".vat.dbf");
            PRITAVIO.Import.ESRIAuxXmlTip tip = PRITAVIO.Import.ESRIAuxXmlTip.Load(System.IO.Path.ChangeExtension(path, ".tip"));
            if (aux != null && aux.HasRAT && tip != null && tip.HasRAT)
            {
                try
                {
                    string valueField;
                    int valueIndex = -1;
                    int textIndex = -1;
                    valueField = tip.ValueField;
                    string textField;
                    textField = tip.TextField;
                    if (aux.rat_fields.TryGetValue(textField, out textIndex) && aux.rat_fields.TryGetValue(valueField, out valueIndex))
                    {
                        Dictionary<int, string> labels = new Dictionary<int, string>();
                        foreach (System.Collections.Generic.List<string> row in aux.rat_rows)
                        {
                            labels[int.Parse(row[valueIndex])] = row[textIndex];
                        }
                        return labels;
                    }
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the layer's source table when SelectedCategoryWeightRAT names one of its weight
        /// fields. Values and weights are paired by row index, so row t of the value field gets row
        /// t of the weight field.
        /// </summary>
        public Dictionary<int, float> LoadDefaultCategoricalWeighting()
        {
            string selected = SelectedCategoryWeightRAT;
            if (selected != null && this.m_Source != null && m_Source.WeightFields.Contains(selected))
            {
                System.Collections.Generic.List<double> values = m_Source.ValueRows(m_Source.ValueField);
                System.Collections.Generic.List<double> weights = m_Source.ValueRows(selected);
                Dictionary<int, float> categoryWeights = new Dictionary<int,float>();
                for (int t=0;t<values.Count;t++)
                {
                    // Values are rounded to the nearest integer key with Math.Round's default
                    // banker's rounding, so 2.6 gives 3 and 2.5 gives 2. Rows that round to the
                    // same key overwrite earlier ones.
                    categoryWeights[(int)Math.Round(values[t])] = (float)weights[t];
                }
                return categoryWeights;
            }
            return new Dictionary<int, float>();
        }
        /// <summary>
        /// Reclass layers show their X axis layer's bin names. Other layers read labels from a
        /// grid's vat.adf when present, and otherwise from the .txt file or attribute table.
        /// </summary>
        public Dictionary<int, string> LoadDefaultCategoricalLabels()
        {
            if (m_Type == DataLayerType.ReclassLayer || m_Type == DataLayerType.ReclassNumericalLayer)
            {
                if (m_XAxis == null)
                    return null;
                return m_XAxis.BinNames;
            }
            if (m_Path == null)
                return null;
            // A vat.adf file in the grid folder takes priority over the .txt labels and the
            // attribute table. The file is looked up by fixed name, not from the layer's own file
            // name.
            string path = System.IO.Path.Combine(m_Path, "vat.adf");
            if (!System.IO.File.Exists(path))
            {
                return LoadSuppliedCategoricalLabelsTxt();
            }
            System.IO.FileStream stream = System.IO.File.OpenRead(path);
            if (stream == null)
                return null;
            byte[] fields = new byte[48];
            int recordsRead = 0;
            Dictionary<int, string> rtn = new Dictionary<int, string>();
            // Each record is 48 bytes. Bytes 0 to 3 hold the value as a big-endian integer, bytes
            // 4 to 7 are skipped, and bytes 8 to 47 hold the label.
            while (48 == stream.Read(fields, 0, 48))
            {
                // Bytes 00 00 01 02 give 258. In the default unchecked context, a first byte of
                // 128 or more overflows into a negative value, so FF FF FF FF gives -1.
                int v = fields[0] * 256 * 256 * 256 +
                    fields[1] * 256 * 256 + fields[2] * 256 + fields[3];
                // The 40 label bytes are decoded as UTF-8 and stripped of surrounding whitespace.
                // A repeated value keeps the last label read.
                string s = System.Text.Encoding.UTF8.GetString(fields, 8, 40).Trim();
                rtn[v] = s;
                ++recordsRead;
                // The loop stops at the first short read, including a truncated final record.
                stream.Position = recordsRead * 48;
            }
            stream.Close();
            
            return rtn;
        }
        public DataLayerType Type
        {
            get
            {
                return m_Type;
            }
        }
        /// <summary>
        /// Setting the mode calls UpdateLayer afterwards, so the update already sees whether even
        /// or uneven scaling is in use.
        /// </summary>
        public DistributionMode DistributionMode
        {
            get
            {
                return m_DistributionMode;
            }
            set
            {
                m_DistributionMode = value;
                UpdateLayer();
            }
        }

        #region rendering
        /// <summary>
        /// Frees both cached images. The drawToCache image also owns a native bitmap handle, which
        /// is released and reset to IntPtr.Zero so a later call does not free it twice.
        /// </summary>
        public void ClearBitmapCache()
        {
            if (m_CachedBitmap != null)
            {
                m_CachedBitmap.Dispose();
                m_CachedBitmap = null;
            }
            if (drawToCache_image != null)
            {
                drawToCache_image.Dispose();
                DisposeLayerBitmap(drawToCache_hbmp);
                drawToCache_image = null;
                drawToCache_hbmp = IntPtr.Zero;
            }
        }
        #endregion

        #region Load a GDAL source layer


        /// <summary>
        /// Bounds are laid out with indexes 0 and 2 for the x extent and 1 and 3 for the y extent.
        /// When a mask has bounds, only the overlap with the layer is rendered.
        /// </summary>
        private double[] GetRenderBounds()
        {

            double[] geo = GeoBounds();
            if (geo == null)
            {
                return null;
            }
            double[] mask = maskGeoBounds;
            if (mask != null)
            {
                return IntersectBounds(geo, mask);
            }
            else
            {
                return geo;
            }
        }
        /// <summary>
        /// Fits the bounds' aspect ratio inside the requested size, each side raised to at least 16
        /// pixels. For 200 by 100 pixels and bounds 1000 units wide and 1000 high, the ratio is
        /// min(0.2, 0.1) = 0.1, giving 100 by 100. Returns false when either extent is zero; the
        /// out values then keep the size as requested.
        /// </summary>
        private bool CalcBitmapSize(out int renderWidth, out int renderHeight, int width, int height, double[] bounds)
        {
            renderWidth = width;
            renderHeight = height;
            if (width < 16)
            {
                width = 16;
            }
            if (height < 16)
            {
                height = 16;
            }
            double geoWidth = Math.Abs(bounds[2] - bounds[0]);
            double geoHeight = Math.Abs(bounds[3] - bounds[1]);
            if (geoWidth == 0 || geoHeight == 0)
                return false;
            double rat = Math.Min(width / geoWidth, height / geoHeight);
            renderWidth = (int)(rat * geoWidth);
            renderHeight = (int)(rat * geoHeight);
            return true;
        }
        /// <summary>
        /// Builds a native bitmap over the given bounds. Grey types are drawn from normalized
        /// values, and all others from class indexes mapped through Colors. Rows are added top to
        /// bottom between StartBuildClassifiedBitmap and CompleteBuildBitmap. IntPtr.Zero means
        /// nothing could be built.
        /// </summary>
        private IntPtr BuildBitmap(int width, int height, double[] bounds)
        {
            if (width < 16)
            {
                width = 16;
            }
            if (height < 16)
            {
                height = 16;
            }
            int renderWidth;
            int renderHeight;
            if (!CalcBitmapSize(out renderWidth, out renderHeight, width, height, bounds))
                return IntPtr.Zero;
          
            if (m_Type == DataLayerType.DiskNumericalCategorical || m_Type == DataLayerType.MultiWayLayer || m_Type == DataLayerType.ReclassNumericalLayer)
            {
                float[] grayScanline = new float[renderWidth];
                StartBuildClassifiedBitmap(renderWidth, renderHeight);
                // Multi-way functions other than 0 get a 256-entry palette from the layer's colour
                // ramp, sampled at t/256, so entry 255 uses 255/256 rather than the ramp's end.
                if (m_Type == DataLayerType.MultiWayLayer && m_MultiWayFunction != 0)
                {
                   int[] palette = new int[256];
                    for (int t = 0; t < 256; t++)
                    {
                        palette[t] = ColourManager.FromRamp(m_Project, t / 256f, m_ColorScheme).ToArgb();
                    }
                    SetGrayScaleColors(palette);
                }
                PRITAVIO.Evaluate.FloatDataProvider grayData = NormalCompositeInput(bounds, renderWidth, renderHeight, null);
                if (grayData != null)
                {
                    // Cells outside the mask get -9998 before each row is drawn.
                    PRITAVIO.Evaluate.ClassifiedDataProvider grayMask = GetMaskProvider(bounds, renderWidth, renderHeight, null);
                    if (grayMask != null)
                    {
                        grayData = new ApplyMaskProvider(grayData, grayMask, renderWidth, -9998f);
                    }
                    for (int t = 0; t < renderHeight; t++)
                    {
                        grayData.GetRow(t, grayScanline);
                        AddGrayBitmapRow(grayScanline, null, null, null);
                    }
                }
                // The builder gets the top-left corner and the size of one pixel in map units. For
                // 1000 units over 100 pixels that is 10 units per pixel.
                return CompleteBuildBitmap(bounds[0], bounds[1],
                    (bounds[2] - bounds[0]) / renderWidth,
                    (bounds[3] - bounds[1]) / renderHeight);
            }

            PRITAVIO.Evaluate.ClassifiedDataProvider data = ClassifiedData(bounds, renderWidth, renderHeight, null);
            if (data == null)
            {
                return IntPtr.Zero;
            }
            // Class k is drawn with Colors[k-1]. Class 0 uses 0x00FFFFFF, white with zero alpha,
            // so cells without a class are transparent.
            List<Color> classColors = Colors;
            byte[] scanline = new byte[renderWidth];
            byte[] masked = new byte[renderWidth];
            int[] colors = new int[classColors.Count + 1];
            for (int t = 0; t < classColors.Count; t++)
            {
                colors[t + 1] = classColors[t].ToArgb();
            }
            colors[0] = 0x00FFFFFF;
            StartBuildClassifiedBitmap(renderWidth, renderHeight);
            PRITAVIO.Evaluate.ClassifiedDataProvider maskProvider = GetMaskProvider(bounds, renderWidth, renderHeight, null);
            float[] regionRow = null;
            byte[] reportRow = null;
            PRITAVIO.Evaluate.FloatDataProvider regionData = null;
            PRITAVIO.Evaluate.ClassifiedDataProvider reportData = null;
            // With a live region layer set, its values and the report layer's classes are read for
            // the same rows. Their buffers use the requested width, which is never smaller than
            // renderWidth because the fitting ratio cannot exceed width over the geographic width.
            if (currentLiveRegionLayer != IntPtr.Zero)
            {
                regionData = new DirectFloatDataProvider(currentLiveRegionLayer, bounds, renderWidth, renderHeight, null);
                reportData = currentLiveReportLayer.ClassifiedData(bounds, renderWidth, renderHeight, null);
                regionRow = new float[width];
                reportRow = new byte[width];
            }
            if (data != null)
            {
                for (int t = 0; t < renderHeight; t++)
                {
                    data.GetRow(t, scanline);
                    if (maskProvider != null)
                    {
                        maskProvider.GetRow(t, masked);
                        for (int u = 0; u < renderWidth; u++)
                        {
                            // Masked-out cells that have a class are replaced by 254 before the
                            // row is drawn. Class 0 cells stay 0 and remain transparent.
                            if (masked[u] == 0 &&
                                scanline[u] != 0)
                                scanline[u] = 254;
                        }
                    }
                    if (regionData != null)
                    {
                        regionData.GetRow(t, regionRow);
                        reportData.GetRow(t, reportRow);
                    }
                    AddClassifiedBitmapRow(scanline, colors, null, regionRow, reportRow);
                }
            }
            return CompleteBuildBitmap(bounds[0], bounds[1],
                (bounds[2] - bounds[0]) / renderWidth,
                (bounds[3] - bounds[1]) / renderHeight);

        }

        
        /// <summary>
        /// Works out the render bounds the same way GetRenderBounds does and returns them through
        /// renderBounds. renderBounds is null, and no bitmap is built, when the layer has no
        /// bounds.
        /// </summary>
        private IntPtr BuildBitmap(int width, int height, out double[] renderBounds)
        {
            if (width < 16)
            {
                width = 16;
            }
            if (height < 16)
            {
                height = 16;
            }
            double[] geo = GeoBounds();
            renderBounds = geo;
            if (geo == null)
            {
                return IntPtr.Zero;
            }
            double[] mask = maskGeoBounds;
            if (mask != null)
            {
                geo = IntersectBounds(geo, mask);
                renderBounds = geo;
            }

            return BuildBitmap(width, height, renderBounds);

        }
        #endregion

        #region public api

        /// <summary>
        /// Reads the size in cells of the native layer behind m_DataPtr.
        /// </summary>
        public void LayerSize(out int width, out int height)
        {
            GetLayerSize(m_DataPtr, out width, out height);
        }

        /// <summary>
        /// Returns a bitmap representation of this layer for rendering on screen.
        /// </summary>
        /// <param name="width">The maximum width of the bitmap.</param>
        /// <param name="height">The maximum height of the bitmap.</param>
        /// <returns>A bitmap representing the data layer.</returns>
        public Bitmap GetBitmap(int width, int height)
        {
            // The cache is keyed only on the requested size. A hit returns the same Bitmap
            // instance, which ClearBitmapCache later disposes, so callers must not dispose it
            // themselves.
            if (width == m_CachedBitmapWidth && height == m_CachedBitmapHeight && m_CachedBitmap != null)
                return m_CachedBitmap;
            ClearBitmapCache();
            double[] geobounds;
            IntPtr hbmp = BuildBitmap(width, height, out geobounds);
            if (hbmp != IntPtr.Zero)
            {
                // Image.FromHbitmap copies the native bitmap into a GDI+ bitmap, so the handle is
                // freed right after. If the build fails, the cache stays cleared and its size
                // fields keep their old values.
                m_CachedBitmap = Image.FromHbitmap(hbmp);
                DisposeLayerBitmap(hbmp);
                m_CachedBitmapWidth = width;
                m_CachedBitmapHeight = height;
                return m_CachedBitmap;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Linear search that returns the first layer whose LayerID matches by case-sensitive
        /// string equality, or null if none does.
        /// </summary>
        private DataLayerItem FindLayerById(List<DataLayerItem> layers, string findLayerID)
        {
            foreach (DataLayerItem layer in layers)
            {
                if (layer.LayerID == findLayerID)
                    return layer;
            }
            return null;
        }
    }
}
