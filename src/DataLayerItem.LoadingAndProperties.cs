/*
 * Loads one map layer from its XML project element and exposes the display, classification and
 * linking properties that drive its recomputation. LoadFromXML maps the type attribute to a layer
 * kind and opens native data for disk layers or creates a combination handle for derived ones. It
 * then applies defaults, overlays the saved settings, and resolves references to other layers by
 * id, adding this layer to their InfluencedLayers. CompleteLoad runs once every layer has been
 * loaded. UpdateLayer recomputes the value range and a 128-bin histogram and cascades to
 * influenced layers; many property setters call it, so a single assignment can recompute a whole
 * chain of layers.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using Microsoft.Win32;

using PRITAVIO;
using PRITAVIO.Model;
using PRITAVIO.Data;
using PRITAVIO.Evaluate;

namespace PRITAVIO
{
  public partial class DataLayerItem
  {
    /// <summary>
    /// Reads colours, colour scheme, cropping, distribution, no-data handling, class splits, names,
    /// category weights and the category map from item. Each section that is absent leaves its
    /// field as it was, except m_Colors, which is cleared unconditionally: with no colors/color
    /// elements the layer ends with an empty colour list. Parse failures throw, and LoadFromXML
    /// turns them into LayerLoadException.
    /// </summary>
    private void LoadSettings(XmlElement item)
    {
      m_Colors.Clear();

      foreach (XmlElement color in item.SelectNodes("colors/color"))
      {
        // Color.FromArgb with three arguments gives an opaque colour and throws for any component
        // outside 0-255; a missing attribute reaches Int32.Parse as an empty string and throws.
        m_Colors.Add(Color.FromArgb(Int32.Parse(color.GetAttribute("red")),
                Int32.Parse(color.GetAttribute("green")),
                Int32.Parse(color.GetAttribute("blue"))));
      }
      
      XmlElement colorsItem = (XmlElement) item.SelectSingleNode("colors");

      if (colorsItem != null)
      {
        string scheme = colorsItem.GetAttribute("scheme");

        // A colors element whose scheme is empty or absent falls back to "Color"; if there is no
        // colors element at all, m_ColorScheme keeps its current value.
        if (scheme != null && scheme != "")
        {
          if (scheme == "YlOrRd") // Upgrades old color schemes to new ones
          {
            scheme = "Oranges";
          }
          else if (scheme == "YlGnBl")
          {
            scheme = "Blues";
          }
          else if (scheme == "BrBG")
          {
            scheme = "Brown to green";
          }
          else if (scheme == "PiYG")
          {
            scheme = "Pink to green";
          }
          else if (scheme == "PRGn")
          {
            scheme = "Purple to green";
          }
          else if (scheme == "PuOr")
          {
            scheme = "Purple to orange";
          }
          else if (scheme == "RdBu")
          {
            scheme = "Red to blue";
          }

          // Names not listed above are stored exactly as written.
          m_ColorScheme = scheme;
        }
        else
        {
          m_ColorScheme = "Color";
        }
      }

      XmlElement croppingItem = item.SelectSingleNode("cropping") as XmlElement;

      if (croppingItem != null)
      {
        // Once a cropping element exists, all four of these attributes are required, because
        // GetAttribute returns an empty string for an absent attribute and the Parse calls reject
        // it. Single.Parse uses the current culture, so the expected decimal separator depends on
        // the machine's settings.
        m_CropLower = Boolean.Parse(croppingItem.GetAttribute("crop-lower"));
        m_CropUpper = Boolean.Parse(croppingItem.GetAttribute("crop-upper"));
        m_CropLowerValue = Single.Parse(croppingItem.GetAttribute("crop-lower-threshold"));
        m_CropUpperValue = Single.Parse(croppingItem.GetAttribute("crop-upper-threshold"));
        string cropMode = croppingItem.GetAttribute("crop-mode");
        // GetAttribute gives an empty string rather than null, so a missing crop-mode also ends up
        // in TruncateData; only the exact text "DiscardData" selects discarding.
        if (cropMode != null)
        {
          if (cropMode == "DiscardData")
          {
            m_CropMode = CropMode.DiscardData;
          }
          else
          {
            m_CropMode = CropMode.TruncateData;
          }
        }
      }

      string reverseString = item.GetAttribute("Reverse");
      
      // An absent Reverse attribute keeps the current value rather than resetting it to false.
      if(reverseString.Length > 0) 
      {
        m_Reverse = Boolean.Parse(reverseString);
      }

      string distribString = item.GetAttribute("Distribution");

      if (distribString.Length > 0)
      {
        // Enum.Parse needs a member name or a numeric string; any other text throws.
        m_DistributionMode = (DistributionMode) Enum.Parse(typeof (DistributionMode), distribString);
      }

      string ign9999String = item.GetAttribute("IgnoreNoData");

      // IgnoreNoData takes precedence over the boolean Ignore9999. Ignore9999 turns on m_Fill9999
      // only, IgnoreNoData turns on both flags, and any other enum value changes neither.
      if (!String.IsNullOrEmpty(ign9999String))
      {
        NoDataTreatment t = (NoDataTreatment)Enum.Parse(typeof(NoDataTreatment), ign9999String);
        if (t == NoDataTreatment.Ignore9999)
        {
          m_Fill9999 = true;
        }
        else if (t == NoDataTreatment.IgnoreNoData)
        {
          m_Fill9999 = true;
          m_FillNoData = true;
        }
      }
      else
      {
        string ignString = item.GetAttribute("Ignore9999");

        if (ignString.Length > 0)
        {
          m_Fill9999 = Boolean.Parse(ignString);
        }
      }

      // These two attributes can only switch the flags on, and they are checked last, so
      // Ignore9999="false" together with Fill9999="true" ends with m_Fill9999 true.
      if (item.GetAttribute("Fill9999") == "true")
      {
        m_Fill9999 = true;
      }
      if (item.GetAttribute("FillNoData") == "true")
      {
        m_FillNoData = true;
      }
   
      XmlElement splitsItem = (XmlElement)item.SelectSingleNode("splits");
      if (splitsItem != null)
      {
        // Thresholds are copied in document order without sorting. An empty splits element gives a
        // zero-length array, and with no splits element the splits built by the BinCount setter in
        // DefaultValues remain.
        ArrayList floatList = new ArrayList();
        
        foreach (XmlElement threshold in splitsItem.SelectNodes("threshold"))
        {
          float splitValue = float.Parse(threshold.GetAttribute("value"));
          floatList.Add(splitValue);
        }

        m_ClassSplits = new float[floatList.Count];

        for (int i = 0; i < floatList.Count; ++i)
        {
          m_ClassSplits[i] = (float)floatList[i];
        }
      }

      XmlElement namesItem = (XmlElement)item.SelectSingleNode("class-names");

      if (namesItem != null)
      {
        foreach (XmlElement itemNode in namesItem.SelectNodes("class-item"))
        {
          int index = Int32.Parse(itemNode.GetAttribute("index"));
          string name = itemNode.GetAttribute("name");

          // The dictionary is not created here, so it must already exist. A repeated index
          // overwrites the earlier name, and names under indexes that are not in the XML stay in
          // place.
          m_BinNames[index] = name;
        }
      }

      namesItem = (XmlElement) item.SelectSingleNode("category-names");

      if (namesItem != null)
      {
        foreach (XmlElement itemNode in namesItem.SelectNodes("category-item"))
        {
          int index = Int32.Parse(itemNode.GetAttribute("index"));
          string name = itemNode.GetAttribute("name");

          m_CategoryNames[index] = name;
        }
      }

      XmlElement catTable = (XmlElement)item.SelectSingleNode("category-weights");

      if (catTable != null)
      {
        // m_Type has to be set before this runs, which LoadFromXML does; the default-weight-table
        // attribute is ignored for every other layer type.
        if (m_Type == DataLayerType.DiskNumericalCategorical && catTable.HasAttribute("default-weight-table"))
        {
          m_SelectedCategoryWeightRAT = catTable.GetAttribute("default-weight-table");
        }

        foreach (XmlElement itemNode in catTable.SelectNodes("category-item"))
        {
          int index = Int32.Parse(itemNode.GetAttribute("index"));
          float weight = Single.Parse(itemNode.GetAttribute("weight"));

          m_CategoryWeights[index] = weight;
        }
      }

      XmlElement catMap = (XmlElement) item.SelectSingleNode("category-map");

      if (catMap != null)
      {
        // A category-map element replaces any existing map with a fresh one. Each value is
        // narrowed to a byte by the cast, so in the default unchecked context 300 becomes 44.
        m_CategoricalMap = new Dictionary<int, byte>();
        foreach (XmlElement mapping in catMap.SelectNodes("map-item"))
        {
          int index = Int32.Parse(mapping.GetAttribute("index"));
          int mval = Int32.Parse(mapping.GetAttribute("value"));

          m_CategoricalMap[index] = (byte) mval;
        }
      }
    }

    /// <summary>
    /// Rebuilds this layer from a project element. projectFolder anchors relative paths, and layers
    /// is searched by id for every layer this one refers to, so those layers must already be in the
    /// list, even if their own loading has not run yet. Any exception in the body, whether a parse
    /// error or a failed lookup, is replaced by a LayerLoadException that carries only the caption.
    /// </summary>
    public void LoadFromXML(string projectFolder, XmlElement item, List<DataLayerItem> layers)
    {
      // This is preset so that a failure before the caption attribute is read still produces an
      // exception with a caption.
      string caption = "<unknown>";

      try
      {
        caption = item.GetAttribute("caption");

        // Load Source Layers

        string type = item.GetAttribute("type");

        // Each known type string selects a layer kind. Anything unrecognised becomes Unknown and
        // is handled below like a derived layer.
        if (type == "continuous")
        {
          m_Type = DataLayerType.DiskContinuousData;
        }
        else if (type == "categorical")
        {
          m_Type = DataLayerType.DiskCategoricalData;
        }
        else if (type == "classified")
        {
          m_Type = DataLayerType.DiskClassifiedData;
        }
        else if (type == "numericCategorical")
        {
          m_Type = DataLayerType.DiskNumericalCategorical;
        }
        else if (type == "reclass")
        {
          m_Type = DataLayerType.ReclassLayer;
        }
        else if (type == "numericReclass")
        {
          m_Type = DataLayerType.ReclassNumericalLayer;
        }
        else if (type == "user")
        {
          m_Type = DataLayerType.UserLayer;
        }
        else if (type == "multi-criteria")
        {
          m_Type = DataLayerType.CompositeLayer;
          string methodString = item.GetAttribute("method"); ;

          // A composite with no method attribute is treated as Standard.
          if (methodString != null && methodString.Length > 0)
          {
            m_CompositeMethod = (CompositeMethod)Enum.Parse(typeof(CompositeMethod), methodString);
          }
          else
          {
            m_CompositeMethod = CompositeMethod.Standard;
          }

          if (m_CompositeMethod == CompositeMethod.Standard)
          {
            string funcString = item.GetAttribute("manual-function");

            if (funcString != null && funcString.Length > 0)
            {
              // backwards compat
              int numValue;
              // manual-function may hold either a number or a member name, and the number is tried
              // first. The cast accepts any integer, whether or not CompositeFunction has a member
              // with that value.
              if (Int32.TryParse(funcString, out numValue))
              {
                m_ManualCompositeFunction = (CompositeFunction)numValue;
              }
              else
              {
                m_ManualCompositeFunction = (CompositeFunction)Enum.Parse(typeof(CompositeFunction), funcString);
              }
            }
          }
        }
        else if (type == "combination")
        {
          m_Type = DataLayerType.TwoWayLayer;
        }
        else if (type == "multi-way")
        {
          m_Type = DataLayerType.MultiWayLayer;
        }
        else if (type == "overlayRange")
        {
          m_Type = DataLayerType.OverlayRange;
        }
        else
        {
          m_Type = DataLayerType.Unknown;
        }

        // All four disk kinds store a path relative to projectFolder. Path.Combine returns the
        // second argument unchanged when it is rooted, so absolute paths also work. The
        // SourceLayer is created whether or not the file exists.
        if ((m_Type == DataLayerType.DiskContinuousData) || (m_Type == DataLayerType.DiskClassifiedData) || (m_Type == DataLayerType.DiskCategoricalData) || m_Type == DataLayerType.DiskNumericalCategorical)
        {
          m_Path = item.GetAttribute("path");
          m_Path = Path.Combine(projectFolder, m_Path);

          m_Source = new SourceLayer(m_Path);

          if (System.IO.File.Exists(m_Path) || System.IO.Directory.Exists(m_Path))
          {
            if (m_Type == DataLayerType.DiskClassifiedData)
            {
              // Classified data is opened through the classified loader and the other disk kinds
              // through the general one; either way the handle ends up in m_DataPtr.
              m_DataPtr = OpenClassifiedLayer(m_Path);
            }
            else
            {
              m_DataPtr = OpenDataLayer(m_Path);
            }
          }
          else
          {
            // When the data is missing, the layer is marked broken and no handle is opened;
            // UpdateColors and UpdateLayer then return immediately for this layer.
            m_IsBroken = true;
          }
        }
        else if (m_Type == DataLayerType.UserLayer)
        {
          m_Path = item.GetAttribute("path");
          m_Path = Path.Combine(projectFolder, m_Path);

          if (System.IO.File.Exists(m_Path) || System.IO.Directory.Exists(m_Path))
          {
            // User layers open through the same classified loader but get no SourceLayer.
            m_DataPtr = OpenClassifiedLayer(m_Path);
          }
          else
          {
            m_IsBroken = true;
          }
        }
        else // It's a derived layer
        {        
          // This covers reclass, composite, combination, multi-way, overlay range and Unknown
          // layers; each of them gets a combination handle.
          m_DataPtr = LayerCreateCombination();
        }

        // Having a path is not required for overlay range, there is choice of domain and then set the range by raster
        // or a manual failsafe.
        if (m_Type == DataLayerType.OverlayRange)
        {
          // An empty path attribute yields projectFolder itself, because Path.Combine returns the
          // first part when the second is empty.
          internalOverlayPath = Path.Combine(projectFolder, item.GetAttribute("path"));

          string dlid = item.GetAttribute("domain");

          if (dlid != null && dlid != "")
          {
            m_OverlayRangeDomain = FindLayerById(layers, dlid);
          }
        }

        // Load Common Attributes (caption, color scheme, cutoffs)

        LayerSetType(m_DataPtr, (int)m_Type);

        // The classified log text is read only when a native handle was actually opened.
        if (m_Type == DataLayerType.DiskClassifiedData || m_Type == DataLayerType.DiskContinuousData || m_Type == DataLayerType.UserLayer)
        {
          if (m_DataPtr != IntPtr.Zero)
          {
            LoadClassifiedLogText();
          }
        }

        // Defaults are applied before LoadSettings so that saved crop values, splits and colours
        // override them. Setting BinCount to 5 builds default colours and evenly spaced splits
        // from the current m_MinValue and m_MaxValue.
        DefaultValues();
        m_Caption = item.GetAttribute("caption");

        LoadSettings(item);

        // load our position

        m_X = Single.Parse(item.GetAttribute("X"));
        // Position and size attributes are required; an empty attribute makes Single.Parse throw.
        m_Y = Single.Parse(item.GetAttribute("Y"));
        m_Width = Single.Parse(item.GetAttribute("Width"));
        m_Height = Single.Parse(item.GetAttribute("Height"));

        // A zero width or height resets both dimensions, so a saved 150 x 0 becomes 200 x 200.
        if (m_Width == 0 || m_Height == 0)
        {
          m_Width = m_Height = 200;
        }

        if (item.HasAttribute("Custom-Minimum"))
        {
          // These lines only switch the custom flags on; DefaultValues does not clear them.
          m_HasCustomMinimum = true;
          m_CustomMinimum = Single.Parse(item.GetAttribute("Custom-Minimum"));
        }

        if (item.HasAttribute("Custom-Maximum"))
        {
          m_HasCustomMaximum = true;
          m_CustomMaximum = Single.Parse(item.GetAttribute("Custom-Maximum"));
        }

        // Settings only used by some layer types

        XmlElement weightingItem = (XmlElement)item.SelectSingleNode("weighting");
        if (weightingItem != null)
        {
          // A weighting element replaces the list. raw is true only for the exact text "true".
          // Only layers with a non-zero weight get this layer added to their InfluencedLayers, so
          // a zero-weighted input does not cascade updates here.
          m_Weighting = new List<LayerWeighting>();

          foreach (XmlElement layer in weightingItem.SelectNodes("layer"))
          {
            DataLayerItem dataLayer = FindLayerById(layers, layer.GetAttribute("layer-id"));
            float weight = Single.Parse(layer.GetAttribute("weight"));

            m_Weighting.Add(new LayerWeighting(dataLayer, weight, layer.GetAttribute("raw") == "true"));

            if (weight != 0) dataLayer.InfluencedLayers.Add(this);
          }
        }

        XmlElement mapItem = (XmlElement)item.SelectSingleNode("map");
        if (mapItem != null)
        {
          // The grid is columns by rows, and cells not listed stay 0. A cell outside those bounds
          // throws and surfaces as LayerLoadException.
          int cols = int.Parse(mapItem.GetAttribute("columns"));
          int rows = int.Parse(mapItem.GetAttribute("rows"));

          string xax = mapItem.GetAttribute("xaxis");
          string yax = mapItem.GetAttribute("yaxis");

          m_Map = new int[cols, rows];

          foreach (XmlElement cell in mapItem.SelectNodes("cell"))
          {
            int x = int.Parse(cell.GetAttribute("x"));
            int y = int.Parse(cell.GetAttribute("y"));
            int val = int.Parse(cell.GetAttribute("v"));

            m_Map[x, y] = val;
          }

          // GetAttribute never returns null, so these lookups run even when the attribute is
          // absent, passing an empty id. Assigning through the XAxis and YAxis setters links this
          // layer to the axes and calls UpdateLayer while loading is still in progress.
          if (xax != null) XAxis = FindLayerById(layers, xax);
          if (yax != null) YAxis = FindLayerById(layers, yax);
        }

        if (m_Type == DataLayerType.ReclassLayer || m_Type == DataLayerType.ReclassNumericalLayer)
        {
          String id = item.GetAttribute("source-layer");

          if (id != null)
          {
            // The reclass source is stored as XAxis through its setter, so it is linked as an
            // influencing layer in the same way.
            XAxis = FindLayerById(layers, id);
          }
        }

        if ((m_Type == DataLayerType.CompositeLayer) && (m_CompositeMethod == CompositeMethod.AHP))
        {
          // For AHP composites, the layer list keeps document order, and each ahp-choice becomes a
          // pairwise entry of two layers and an integer w.
          m_AHPLayers = new List<DataLayerItem>();

          foreach (XmlElement element in item.SelectNodes("ahp-layers/ahp-layer"))
          {
            DataLayerItem layer = FindLayerById(layers, element.GetAttribute("layer-id"));
            m_AHPLayers.Add(layer);
          }

          m_AHPMap = new List<AHPItem>();
          foreach (XmlElement choice in item.SelectNodes("ahp-map/ahp-choice"))
          {
            DataLayerItem a = FindLayerById(layers, choice.GetAttribute("a"));
            DataLayerItem b = FindLayerById(layers, choice.GetAttribute("b"));
            int w = int.Parse(choice.GetAttribute("w"));

            m_AHPMap.Add(new AHPItem(a, b, w));
          }
        }

        // An important note for the future:
        // When complete load runs through influenced layers, it expects all XMLs used to calculate composites of those layers to be loaded. 
        // However, setting the influenced layers only relies on the layers being discovered (actually loading is not required). 
        // The separation of strategies is currently convenient for composite 'function' layer handling. 

        // METHOD DEPENDENT ELEMENTS
        if ((m_Type == DataLayerType.CompositeLayer) && (m_CompositeMethod == CompositeMethod.Function))
        {
          XmlElement functionItem = (XmlElement)item.SelectSingleNode("function");

          if (functionItem != null)
          {
            // Only the function text is stored here; the influenced layers of function composites
            // are built later in CompleteLoad.
            m_FunctionText = functionItem.InnerText;
          }
        }

        XmlElement multiWayItem = item.SelectSingleNode("multi-way-map") as XmlElement;

        if (multiWayItem != null)
        {
          // predates both the MultiWay type and requirement for function element.
          if (multiWayItem.GetAttribute("function") == "composite") m_MultiWayFunction = 2;
          else if (multiWayItem.GetAttribute("function") == "continuous") m_MultiWayFunction = 1;
          else m_MultiWayFunction = 0;

          if ("true" == multiWayItem.GetAttribute("matchAny")) m_MultiMatchAny = true;

          foreach (XmlElement prop in multiWayItem.SelectNodes("mask-layer"))
          {
            // first, find the datalayeritem for the layer-id
            DataLayerItem maskLayer = FindLayerById(layers, prop.GetAttribute("layer-id"));

            int lower = int.Parse(prop.GetAttribute("lower-bound"));
            int upper = int.Parse(prop.GetAttribute("upper-bound"));

            // Dictionary.Add throws when the same mask layer appears twice, and the load then
            // fails. The map must already exist, because it is not created here. Every mask layer
            // is registered as influencing this one, whatever its bounds.
            m_MultiWayMap.Add(maskLayer, new PRITAVIO.MultiMapItem(maskLayer, lower, upper));
            maskLayer.InfluencedLayers.Add(this);
          }
        }
      }
      catch (Exception)
      {
        throw new LayerLoadException(caption);
      }
    }

    /// <summary>
    /// Must run after LoadFromXML has been called for every layer, because building a function
    /// composite's influences needs the other layers fully loaded. An empty projectVersion selects
    /// the custom-split repair below.
    /// </summary>
    public void CompleteLoad(List<DataLayerItem> layers, string projectVersion)
    {
      // builds a function layer's influenced layers
      // these layers must be fully loaded and any versions fixes run
      if (m_Type == DataLayerType.CompositeLayer && m_CompositeMethod == CompositeMethod.Function)
      {
        RebuildCompositeInfluencedLayers(layers);
      }

      // version specific version patch 3.1 -> 3.2.0
      if (projectVersion == "" && m_Type == DataLayerType.CompositeLayer && m_CompositeMethod == CompositeMethod.Function 
        && m_DistributionMode == DistributionMode.Custom)
      {
        repairFunctionCustomDistribution = true;

        // The repair flag stays set only when no split exceeds 3: splits 0.2, 0.5, 0.8 keep it,
        // while 0.5, 4 clear it. The rescaling itself happens in UpdateLayer, once the value range
        // is known.
        for (int i = 0; i < m_ClassSplits.Length; i++)
        {
          if (m_ClassSplits[i] > 3)
          {
            repairFunctionCustomDistribution = false;
            break;
          }
        }
      }
    }

    /// <summary>
    /// Handlers receive this layer as their argument; with no subscribers nothing happens.
    /// </summary>
    public void FireChanged()
    {
      if (Changed != null) Changed(this);
    }

    public void FireLinkingChanged()
    {
      if (LinkingChanged != null) LinkingChanged(this);
    }

    /// <summary>
    /// Resets the crop settings and bin count. The colour scheme, custom range and splits are not
    /// reset here apart from what the BinCount setter rebuilds.
    /// </summary>
    private void DefaultValues()
    {
      m_CropLower = false;
      m_CropUpper = false;
      m_CropLowerValue = 0.1f;
      m_CropUpperValue = 0.5f;

      BinCount = 5;
      UpdateColors();
    }

    /// <summary>
    /// Packs each colour's ARGB value as a 4-byte integer into an unmanaged buffer and passes the
    /// count and buffer to the native layer. The buffer is freed right after the call, so
    /// LayerSetColors must be finished with it by the time it returns.
    /// </summary>
    private void UpdateColors()
    {
      if (m_IsBroken)
      {
        return;
      }

      IntPtr colorMapPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(m_Colors.Count * 4);

      for (int i = 0; i < m_Colors.Count; ++i)
      {
        System.Runtime.InteropServices.Marshal.WriteInt32(colorMapPtr, (i * 4), m_Colors[i].ToArgb());
      }

      LayerSetColors(m_DataPtr, m_Colors.Count, colorMapPtr);

      System.Runtime.InteropServices.Marshal.FreeCoTaskMem(colorMapPtr);
    }

    public void UpdateLayer()
    {
      UpdateLayer(false);
    }

    /// <summary>
    /// isLoading suppresses the cascade to influenced layers and the Changed event; UpdateLayer()
    /// passes false. Broken layers are skipped entirely.
    /// </summary>
    public void UpdateLayer(bool isLoading)
    {
      if (m_IsBroken)
      {
        return;
      }

      int[] colors = new int[m_Colors.Count];

      for (int i = 0; i < m_Colors.Count; ++i)
      {
        colors[i] = m_Colors[i].ToArgb();
      }

      // The bitmap cache is cleared first so that no stale image survives a change to colours,
      // range or splits.
      ClearBitmapCache();

      if (m_Type == DataLayerType.DiskClassifiedData)
      {
        UpdateColors();
      }
      else if (m_Type == DataLayerType.DiskContinuousData
        || m_Type == DataLayerType.CompositeLayer
        || m_Type == DataLayerType.OverlayRange
        || m_Type == DataLayerType.MultiWayLayer && m_MultiWayFunction == 2)
      {
        // Composite-style layers are sampled on a 256 x 256 grid over GeoBounds; only continuous
        // disk data uses its real size to find the true minimum and maximum.
        int cols = 256;
        int rows = 256;

        if (m_Type == DataLayerType.DiskContinuousData) LayerSize(out cols, out rows);

        float minValue = 0;
        float maxValue = 0;

        Evaluate.FloatDataProvider outputData = RawCompositeInput(GeoBounds(), cols, rows, null);

        GetFloatProviderRange(outputData, cols, rows, out minValue, out maxValue);

        m_MinValue = minValue;
        m_MaxValue = maxValue;

        // The flag is cleared before rescaling, so this happens once. Each split s becomes min +
        // (max - min) * s; with min 10 and max 30, a split of 0.25 becomes 15.
        if (repairFunctionCustomDistribution)
        {
          repairFunctionCustomDistribution = false;
          for (int i = 0; i < m_ClassSplits.Length; i++)
          {
            m_ClassSplits[i] = m_MinValue + (m_MaxValue - m_MinValue) * m_ClassSplits[i];
          }
        }
      }
      else if (m_Type == DataLayerType.MultiWayLayer)
      {
        // Multi-way layers reload default colours on every update: 2 for binary output, one per
        // mask layer plus one for function 1, and 10 otherwise.
        if (m_MultiWayFunction == 0)
        {
          LoadDefaultColors(2);
        }
        else if (m_MultiWayFunction == 1)
        {
          LoadDefaultColors(m_MultiWayMap.Count + 1);
        }
        else
        {
          LoadDefaultColors(10); // standard model
        }
      }

      // The histogram always uses a 256 x 256 sample and the effective range, so a custom minimum
      // or maximum moves the bin edges. A range of zero or less is replaced by 1 to avoid dividing
      // by zero.
      if (m_Type == DataLayerType.DiskContinuousData || m_Type == DataLayerType.CompositeLayer || m_Type == DataLayerType.OverlayRange)
      {
        int cols = 256;
        int rows = 256;

        Evaluate.FloatDataProvider outputData = RawCompositeInput(GeoBounds(), cols, rows, null);

        float[] rowData = new float[256];

        float min = EffectiveMinimum;
        float max = EffectiveMaximum;
        float span = max - min;
        if (span <= 0) span = 1; // avoid divide by 0
        float spanRecip = 1 / span;

        double sum = 0, sqrSum = 0;
        int count = 0;

        m_Distribution = new float[128];
        m_DistributionCount = new int[128];
        m_DistributionSum = new double[128];
        m_DistributionSumSqr = new double[128];

        // Generate our PDF
        if (outputData != null)
        {
          for (int Y = 0; Y < 256; Y++)
          {
            outputData.GetRow(Y, rowData);

            for (int X = 0; X < 256; X++)
            {
              float rawVal = rowData[X];
              // NaN, -9999 and -9998 are left out of the statistics and the histogram.
              if (!Single.IsNaN(rawVal) && rawVal != -9999 && rawVal != -9998)
              {
                count++;
                sum += rawVal;
                sqrSum += rawVal * rawVal;

                // With min 0 and max 10, a value of 2.5 goes to bin floor(128 * 0.25) = 32. The
                // value 10 gives 128 and is clamped to 127, and values below min clamp to 0.
                int sample = (int)Math.Floor(128.0f * (rowData[X] - min) * spanRecip);
                if (sample <= 0)
                {
                  sample = 0;
                }
                else if (sample >= 128)
                {
                  sample = 127;
                }

                m_DistributionCount[sample] += 1;
                m_DistributionSum[sample] += rawVal;
                m_DistributionSumSqr[sample] += rawVal * rawVal;
              }
            }
          }
        }

        // Counts are scaled so that the tallest bin is 1.0; when there are no samples the scale
        // stays 1 and every bin is 0.
        int maxValue = 0;

        for (int i = 0; i < 128; i++)
        {
          if (m_DistributionCount[i] > maxValue)
          {
            maxValue = m_DistributionCount[i];
          }
        }

        float scale;

        if (maxValue == 0)
        {
          scale = 1;
        }
        else
        {
          scale = 1.0f / maxValue;
        }

        for (int i = 0; i < 128; i++)
        {
          m_Distribution[i] = m_DistributionCount[i] * scale;
        }

        // This is the sample variance with an n - 1 denominator, since sqrSum - sum * mean equals
        // the sum of squares minus n * mean squared. For the values 1, 2, 3 this gives (14 - 12) /
        // 2 = 1.
        m_DistributionMean = sum / count;
        m_DistributionVariance = (sqrSum - sum * m_DistributionMean) / (count - 1);

        ApplyDistributionMode();
      }

      if (!isLoading)
      {
        // Influenced layers are updated depth first before this layer raises Changed, so handlers
        // see every downstream layer already recomputed.
        foreach (DataLayerItem layer in m_InfluencedLayers)
        {
          layer.UpdateLayer();
        }

        FireChanged();
      }
    }

    /// <summary>
    /// Resizes the combination grid to XAxis.BinCount by YAxis.BinCount, keeping overlapping cells
    /// and filling new cells with 1. For example, a 3 x 2 map grown to 4 x 2 keeps its six cells
    /// and gains a column of 1s. Nothing happens unless both axes are set.
    /// </summary>
    private void MakeMapValid()
    {
      if (m_XAxis != null && m_YAxis != null)
      {
        int mapHeight = 0;
        int mapWidth = 0;

        if (m_Map != null)
        {
          mapHeight = m_Map.GetUpperBound(1) + 1;
          mapWidth = m_Map.GetUpperBound(0) + 1;
        }

        if ((mapHeight != m_YAxis.BinCount) || (mapWidth != m_XAxis.BinCount))
        {
          int[,] newMap = new int[m_XAxis.BinCount, m_YAxis.BinCount];

          for (int x = 0; x < m_XAxis.BinCount; x++)
          {
            for (int y = 0; y < m_YAxis.BinCount; y++)
            {
              if (x < mapWidth && y < mapHeight)
              {
                newMap[x, y] = m_Map[x, y];
              }
              else
              {
                newMap[x, y] = 1;
              }
            }
          }

          m_Map = newMap;
        }
      }
    }

    public bool Expanded
    {
      get { return m_Expanded; }
      set { m_Expanded = value; }
    }

    public string Caption
    {
      get { return m_Caption; }
      set
      {
        // LinkingChanged is raised only when the text actually differs.
        bool isChange = m_Caption != value;

        m_Caption = value;

        if (isChange) FireLinkingChanged();
      }
    }

    public float EffectiveMinimum
    {
      // A custom bound, when its flag is set, overrides the computed range used for the histogram,
      // normalisation and denormalisation.
      get { return HasCustomMinimum ? CustomMinimum : m_MinValue; }
    }

    public float EffectiveMaximum
    {
      get { return HasCustomMaximum ? CustomMaximum : m_MaxValue; }
    }

    /// <summary>
    /// Converts 'normalized' to a raw 'denormalized' value.
    /// This takes the EffectiveMaximum and EffectiveMinimum into account
    /// </summary>
    /// <param name="v">Value in range 0-1</param>
    /// <returns>Value between EffectiveMinimum and EffectiveMaximum </returns>
    public float DenormalizeValue(float v)
    {
      // The result is not clamped: with a range of 10 to 20, an input of 1.5 gives 25.
      return EffectiveMinimum + (EffectiveMaximum - EffectiveMinimum) * v;
    }

    /// <summary>
    /// Converts 'denormalized' to raw 'normalized' value
    /// </summary>
    /// <param name="v">Value/Score raw/Denormalized</param>
    /// <returns>Value in range 0-1</returns>
    public float NormalizeValue(float v)
    {
      // An empty or inverted range gives 0 for every input; otherwise a range of 10 to 20 maps 15
      // to 0.5.
      if (EffectiveMinimum >= EffectiveMaximum)
      {
        return 0;
      }
      return (v - EffectiveMinimum) / (EffectiveMaximum - EffectiveMinimum);
    }

    public bool HasCustomMinimum
    {
      get { return m_HasCustomMinimum; }
      // Clearing the flag makes the computed value apply again without erasing the stored custom
      // value.
      set { m_HasCustomMinimum = value; }
    }

    public float CustomMinimum
    {
      get { return m_CustomMinimum; }
      // Assigning a custom value also switches its flag on.
      set { m_HasCustomMinimum = true; m_CustomMinimum = value; }
    }

    public bool HasCustomMaximum
    {
      get { return m_HasCustomMaximum; }
      set { m_HasCustomMaximum = value; }
    }

    public float CustomMaximum
    {
      get { return m_CustomMaximum; }
      set { m_HasCustomMaximum = true; m_CustomMaximum = value; }
    }

    public float[] Distribution()
    {
      // Returns the internal array, normalised so its peak is 1; it is null until UpdateLayer has
      // run the histogram for this layer type.
      return m_Distribution;
    }

    /// <summary>
    /// Each of the three setters calls UpdateLayer, and so does the final line, so the layer is
    /// recomputed four times here.
    /// </summary>
    public void ResetCombination(DataLayerItem x, DataLayerItem y, int[,] map)
    {
      XAxis = x;
      YAxis = y;
      Map = map;
      UpdateLayer();
    }

    public float[] ClassSplits
    {
      get { return m_ClassSplits; }
      set
      {
        // The setter copies the incoming array, so later changes to the caller's array have no
        // effect, whereas the getter hands out the internal array itself. Assigning null throws.
        m_ClassSplits = new float[value.Length];

        for (int i = 0; i < value.Length; ++i)
        {
          m_ClassSplits[i] = value[i];
        }

        UpdateLayer();
      }
    }

    public List<Color> Colors
    {
      get
      {
        // Grey output and multi-way layers get a freshly generated list on every read, so edits to
        // it are lost; only other layer types return m_Colors itself. The setter stores the list
        // without pushing it to the native layer or updating.
        if (IsGrayOutput)
        {
          return GetDefaultColors(m_Project, BinCount, "Greys");
        }
        else if (m_Type == DataLayerType.MultiWayLayer)
        {
          if (m_MultiWayFunction == 0)
          {
            return GetDefaultColors(m_Project, 2, "Greys"); // binary output
          }
          else
          {
            return GetDefaultColors(m_Project, BinCount, m_ColorScheme);
          }
        }
        return m_Colors;
      }
      set { m_Colors = value; }
    }

    public bool CropLower
    {
      get
      {
        return m_CropLower;
      }

      set
      {
        // Each crop setter recomputes the layer only when the value actually changes.
        if (value != m_CropLower)
        {
          m_CropLower = value;

          UpdateLayer();
        }
      }
    }

    public float CropLowerValue
    {
      get
      {
        return m_CropLowerValue;
      }

      set
      {
        if (value != m_CropLowerValue)
        {
          m_CropLowerValue = value;

          UpdateLayer();
        }
      }
    }

    public bool CropUpper
    {
      get
      {
        return m_CropUpper;
      }

      set
      {
        if (m_CropUpper != value)
        {
          m_CropUpper = value;

          UpdateLayer();
        }
      }
    }

    public float CropUpperValue
    {
      get
      {
        return m_CropUpperValue;
      }

      set
      {
        if (m_CropUpperValue != value)
        {
          m_CropUpperValue = value;

          UpdateLayer();
        }
      }
    }

    public CropMode CroppingMode
    {
      get { return m_CropMode; }
      set
      {
        if (m_CropMode != value)
        {
          m_CropMode = value;
          UpdateLayer();
        }
      }
    }

    public bool Reverse
    {
      get { return m_Reverse; }
      set
      {
        if (m_Reverse != value)
        {
          // Bin names are renumbered so that key becomes binCount - key + 1; with 5 bins, name 1
          // moves to 5 and name 5 moves to 1. UpdateLayer runs even when the value is unchanged.
          if (m_BinNames != null)
          {
            int binCount = BinCount;
            Dictionary<int, string> newNames = new Dictionary<int, string>();

            foreach (int key in m_BinNames.Keys)
            {
              newNames[binCount - key + 1] = m_BinNames[key];
            }

            m_BinNames = newNames;
          }
        }

        m_Reverse = value;
        UpdateLayer();
      }
    }

    /// <summary>
    /// H, S and V are expected in 0-1. H * 6 picks one of six hue sectors and the fractional part
    /// interpolates within it. For example, H 0.5, S 1, V 1 gives sector 3, so r = 0, g = 1 and b =
    /// 1, which is (0, 255, 255). H = 1 gives sector 6 and falls to the last branch. Channels are
    /// truncated, not rounded.
    /// </summary>
    public static Color HSV_to_Color(float H, float S, float V)
    {
      float R, G, B;

      if (S == 0.0f)
      {
        R = V; G = V; B = V;
      }
      else
      {
        float hTemp = H * 6;

        float i = (int)Math.Floor(hTemp);

        float f = V * (1 - S);
        float p = V * (1 - S * (hTemp - i));
        float q = V * (1 - S * (1 - (hTemp - i)));

        float r, g, b;

        if (i == 0) { r = V; g = q; b = f; }
        else if (i == 1) { r = p; g = V; b = f; }
        else if (i == 2) { r = f; g = V; b = q; }
        else if (i == 3) { r = f; g = p; b = V; }
        else if (i == 4) { r = q; g = f; b = V; }
        else { r = V; g = f; b = p; }

        R = r; G = g; B = b;
      }

      int rVal = (int)(R * 255);
      int gVal = (int)(G * 255);
      int bVal = (int)(B * 255);

      return Color.FromArgb(rVal, gVal, bVal);
    }

    public int BinCount
    {
      get
      {
        // Grey output uses the imported class count, or 10 when there is none. Multi-way layers
        // derive the count from their function code, and every other layer uses the number of
        // colours, so changing Colors changes BinCount.
        if (IsGrayOutput)
        {
          if (m_ImportClassCount.HasValue)
          {
            return m_ImportClassCount.Value;
          }
          return 10;
        }
        else if (m_Type == DataLayerType.MultiWayLayer)
        {
          if (m_MultiWayFunction == 0)
          {
            return 2;
          }
          else if (m_MultiWayFunction == 1)
          {
            return m_MultiWayMap.Keys.Count + 1;
          }
          else
          {
            return 10;
          }
          
        }
        return Colors.Count;
      }

      // Setting BinCount resets the colours and spreads the splits evenly from m_MinValue up to
      // m_MaxValue. Example: value 4, min 0 and max 8 give splits 2, 4, 6. A value of 0 throws,
      // because the array length would be -1.
      set
      {
        // The native colour table is refreshed last, once the new colours exist; UpdateColors does
        // nothing for a broken layer.
        LoadDefaultColors(value);

        m_ClassSplits = new float[value - 1];

        for (int i = 1; i < value; ++i)
        {
          m_ClassSplits[i - 1] = m_MinValue + (m_MaxValue - m_MinValue) * i / value;
        }

        UpdateColors();
      }
    }

    public Dictionary<int, string> BinNames
    {
      get { return m_BinNames; }
      set { m_BinNames = value; }
    }

    public Dictionary<int, string> CategoryNames
    {
      get { return m_CategoryNames; }
    }

    public Dictionary<int, float> OverridenCategoryWeights
    {
      get { return m_CategoryWeights; }
    }

    public Dictionary<int, byte> CategoricalMap
    {
      get {
        // The getter creates an empty map when none exists, so it never returns null; assigning a
        // new map recomputes the layer.
        if (m_CategoricalMap == null) m_CategoricalMap = new Dictionary<int, byte>();
        return m_CategoricalMap;
      }

      set {
        m_CategoricalMap = value;
        UpdateLayer();
      }
    }

    #region Combination

    public DataLayerItem XAxis
    {
      get
      {
        return m_XAxis;
      }

      set
      {
        // Unlinks the previous axis before linking the new one, so reassigning the same layer
        // removes and re-adds it, and null simply unlinks. LinkingChanged fires before the
        // recomputation.
        if (m_XAxis != null)
        {
          m_XAxis.InfluencedLayers.Remove(this);
        }

        m_XAxis = value;

        if (m_XAxis != null)
        {
          m_XAxis.InfluencedLayers.Add(this);
        }

        FireLinkingChanged();
        UpdateLayer();
      }
    }

    public DataLayerItem YAxis
    {
      get
      {
        return m_YAxis;
      }

      set
      {
        // This mirrors XAxis: the old Y axis is unlinked, the new one linked, then LinkingChanged
        // and UpdateLayer follow.
        if (m_YAxis != null)
        {
          m_YAxis.InfluencedLayers.Remove(this);
        }

        m_YAxis = value;

        if (m_YAxis != null)
        {
          m_YAxis.InfluencedLayers.Add(this);
        }

        FireLinkingChanged();
        UpdateLayer();
      }
    }

    public DataLayerItem OverlayRangeDomain
    {
      get { return m_OverlayRangeDomain; }
      // This setter only stores the domain; it does not link layers or update.
      set { m_OverlayRangeDomain = value; }
    }

    public int[,] Map
    {
      get
      {
        // Reading the map can replace the array with a resized copy, so a reference held from
        // before an axis changes its bin count may be stale.
        MakeMapValid();
        return m_Map;
      }
      set
      {
        m_Map = value;
        UpdateLayer();
      }
    }

    public void ResetMap()
    {
      // No update is triggered; the next read of Map rebuilds a full grid filled with 1s.
      m_Map = null;
    }

    #endregion

    #region Composite Layers

    public List<LayerWeighting> Weighting
    {
      get
      {
        return m_Weighting;
      }

      set
      {
        // Assigning a new list neither changes InfluencedLayers nor recomputes the layer.
        m_Weighting = value;
      }
    }

    #endregion

    #region General

    public string LayerID
    {
      get { return m_LayerID; }
      set { m_LayerID = value; }
    }

    #endregion

    #region Display Position

    public float X
    {
      get { return m_X; }
      set { m_X = value; }
    }

    public float Y
    {
      get { return m_Y; }
      set { m_Y = value; }
    }

    public float Width
    {
      get { return m_Width; }
      set { m_Width = value; }
    }

    public float Height
    {
      get { return m_Height; }
      set { m_Height = value; }
    }

    public float XMid
    {
      get
      {
        // These give the centre of the layer's display rectangle; for example, X 100 with Width
        // 200 gives XMid 200.
        return m_X + m_Width / 2;
      }
    }

    public float YMid
    {
      get
      {
        return m_Y + m_Height / 2;
      }
    }

    #endregion

    #region Multi-Way Layer

    /// <summary>
    /// Returns a map of Datalayers to the low and high ranges to include given layer in range analysis
    /// </summary>
    public Dictionary<DataLayerItem, MultiMapItem> MultiWayMap
    {
      // The dictionary is keyed by mask layer; LoadFromXML fills it and links each key as an
      // influencing layer.
      get { return m_MultiWayMap; }
    }

    /// <summary>
    /// Composite: Multi-Way Way Map option to sum or count binary matches
    /// </summary>
    public int MultiWayFunction
    {
      get { return m_MultiWayFunction; }
      // Changing the code alters BinCount and the colour set (0 gives 2 bins, 1 gives one per mask
      // plus one, others give 10), and the layer is recomputed immediately.
      set { m_MultiWayFunction = value; UpdateLayer();  }
    }

    #endregion
  }
}
