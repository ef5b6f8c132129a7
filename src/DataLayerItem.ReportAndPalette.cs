/*
 * Describes a layer in two ways: as a text report of how it was built, and as the palette panel
 * drawn for one point under the pointer. The dx and dy arguments are fractions of the render
 * bounds. Both paths walk the layers a layer is built from. The report recurses through
 * GenerateReport with a visited list. The palette expands BuildContributingLayers until no new
 * layer appears and then draws one legend row per layer with DrawLayerPoint. The file also seeds a
 * new two-way map, saves and restores per-file default settings, and exposes the broken flag that
 * makes the palette skip a layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PRITAVIO.Evaluate;
using PRITAVIO.Model;
using System.IO;
using PRITAVIO.Function.Parser;
using System.Xml;

namespace PRITAVIO
{
  public partial class DataLayerItem
  {
    /// <summary>
    /// Writes this layer's description and then reports its source layers. The visited list means
    /// each layer appears once and a loop of layers cannot recurse forever. Source layers are
    /// reported only for two-way and multi-way layers.
    /// </summary>
    private void GenerateReport(TextWriter output, ArrayList layersIncluded)
    {
      if (layersIncluded.Contains(this))
        return;
      layersIncluded.Add(this);
      int i;
      if (m_Type == DataLayerType.DiskData)
      {
        output.WriteLine("Layer '{0}' is generated from primary data '{1}'", m_Caption, Path.GetFileName(m_Path));
        output.WriteLine("Split into {0} classes", BinCount);
        // Reversed classes count down from the top. For example, with 3 classes and splits 10 and
        // 20 this gives "3 - from min", "2 - from 10" and "1 - from 20". Without reversal it gives
        // 1, 2 and 3 from the same bounds.
        if (m_Reverse)
        {
          output.WriteLine("{0} - from {1}", BinCount, EffectiveMinimum);
          for (i = 0; i < m_ClassSplits.Length; i++)
            output.WriteLine("{0} - from {1}", BinCount - i - 1, m_ClassSplits[i]);
        }
        else
        {
          output.WriteLine("{0} - from {1}", 1, EffectiveMinimum);
          for (i = 0; i < m_ClassSplits.Length; i++)
            output.WriteLine("{0} - from {1}", i + 2, m_ClassSplits[i]);
        }
        output.WriteLine();
      }
      else if (m_Type == DataLayerType.TwoWayLayer)
      {
        int j;
        int x;
        int y;
        output.WriteLine("Layer '{0}' is generated with a Two Way from '{1}' and '{2}'", m_Caption, m_XAxis.Caption, m_YAxis.Caption);
        output.WriteLine("producing {0} classes", BinCount);
        x = m_XAxis.BinCount;
        y = m_YAxis.BinCount;
        // The map is printed as a grid with one line per Y class. Each line lists Map[0..x-1, j]
        // separated by spaces.
        for (j = 0; j < y; j++)
        {
          string s = "";
          for (i = 0; i < x; i++)
            s += Map[i, j].ToString() + " ";
          output.WriteLine(s);
        }
        output.WriteLine("X-Axis: " + m_XAxis.Caption);
        output.WriteLine("Y-Axis: " + m_YAxis.Caption);
        output.WriteLine();
        // The axis layers are reported after this layer's table, so the report reads from the
        // result back to its sources.
        m_XAxis.GenerateReport(output, layersIncluded);
        m_YAxis.GenerateReport(output, layersIncluded);
      }
      else if (m_Type == DataLayerType.UserLayer)
      {
        output.WriteLine("Layer '{0}' is a user defined layer", m_Caption);
      }
      else if (m_Type == DataLayerType.CompositeLayer)
      {
        output.WriteLine("Layer '{0}' is a composite layer producing {1} classes", m_Caption, BinCount);
        if (m_CompositeMethod == CompositeMethod.Function)
        {
          output.WriteLine("The composite function is generated from: " + m_FunctionText);
        }
        else
        {
          string s;
          // Any function not named here is reported as a sum.
          if (m_ManualCompositeFunction == CompositeFunction.Multiplication)
            s = "product";
          else if (m_ManualCompositeFunction == CompositeFunction.Minimum)
            s = "minimum";
          else if (m_ManualCompositeFunction == CompositeFunction.Maximum)
            s = "maximum";
          else
            s = "sum";

          output.WriteLine("The composite function is generated from the " + s + " of:");

          // Layers with a zero weight are left out, in the same way BuildContributingLayers skips
          // them.
          foreach (LayerWeighting lw in Weighting)
            if (lw.Weight != 0)
              output.WriteLine("{0} x '{1}'", lw.Weight, lw.Layer.Caption);
        }
        output.WriteLine("The result is classed according to this table:");

        // Composite splits are upper bounds. For splits 5 and 10 this prints "1 - up to 5", "2 -
        // up to 10" and then "3 - above 10". After the loop, i equals the split count, so i + 1 is
        // the last class and i - 1 is the last split.
        for (i = 0; i < m_ClassSplits.Length; i++)
          output.WriteLine("{0} - up to {1}", i + 1, m_ClassSplits[i]);
        output.WriteLine("{0} - above {1}", i + 1, m_ClassSplits[i - 1]);
        output.WriteLine();
      }
      else if (m_Type == DataLayerType.DiskClassifiedData)
      {
        output.WriteLine("Layer '{0}' comes from previously classified data '{1}'", m_Caption, Path.GetFileName(m_Path));
        output.WriteLine();
      }
      else if (m_Type == DataLayerType.DiskCategoricalData)
      {
        Dictionary<int, string> dcs = LoadDefaultCategoricalLabels();
        output.WriteLine("Layer '{0}' is a categorical layer built from '{1}'", m_Caption, Path.GetFileName(m_Path));
        output.WriteLine();
        // The keys are sorted so the report lists categories in numeric order, whatever order the
        // dictionary holds them in.
        List<int> keys = new List<int>(m_CategoricalMap.Keys);
        keys.Sort();
        foreach (int cat in keys)
        {
          string caption;
          // A caption comes first from the layer's own names, then from the default labels, and
          // last from "category" plus the key plus one. So category 0 prints as "category 1".
          m_CategoryNames.TryGetValue(cat, out caption);
          int cls = m_CategoricalMap[cat];
          if (caption == null && dcs != null && dcs.ContainsKey(cat))
            caption = dcs[cat];
          if (caption == null)
            caption = "category " + (cat + 1);
          output.WriteLine("{0} for {1}", ClassName(cls), caption);
        }
      }
      else if (m_Type == DataLayerType.DiskNumericalCategorical)
      {
        Dictionary<int, string> dcs = LoadDefaultCategoricalLabels();
        output.WriteLine("Layer '{0}' is a numerical categorical layer built from '{1}'", m_Caption, Path.GetFileName(m_Path));
        output.WriteLine();
        foreach (KeyValuePair<int, float> kvp in AppliedCategoryWeights)
        {
          int cat = kvp.Key;
          float weight = kvp.Value;
          string caption;
          m_CategoryNames.TryGetValue(cat, out caption);
          if (caption == null && dcs != null && dcs.ContainsKey(cat))
            caption = dcs[cat];
          if (caption == null)
            caption = "category " + (cat + 1);
          output.WriteLine("{0} for {1}", weight, caption);
        }
      }
      else if (m_Type == DataLayerType.MultiWayLayer)
      {
        // Function values 0 and 1 print their mask criteria. Every other value prints only the
        // list of layers.
        if (MultiWayFunction == 0 || MultiWayFunction == 1)
        {
          if (MultiWayFunction == 0)
            output.WriteLine("Layer '{0}' is generated with a multi-way mask function", m_Caption);
          else
            output.WriteLine("Layer '{0}' is generated with a multi-way grayscale mask function", m_Caption);
          output.WriteLine("The mask is generated with the following criteria:");

          foreach (MultiMapItem mi in MultiWayMap.Values)
          {
            // MaxValue is exclusive. For example, Min 2 and Max 3 print "a classified value of 2",
            // while Min 2 and Max 5 print "between 2 and 4".
            if (mi.MinValue == mi.MaxValue - 1)
              output.WriteLine("Layer '{0}' having a classified value of {1}", mi.Layer.Caption, mi.MinValue);
            else
              output.WriteLine("Layer '{0}' having a classified value between {1} and {2}", mi.Layer.Caption, mi.MinValue, mi.MaxValue - 1);
          }
          output.WriteLine();
        }
        else
        {
          output.WriteLine("Layer '{0}' is generated with a multi-way composite function", m_Caption);
          output.WriteLine("The composite is generated with the following layers:");
          foreach (MultiMapItem mi in MultiWayMap.Values)
            output.WriteLine("Layer '{0}'", mi.Layer.Caption);
          output.WriteLine();

        }
        // The source layers are reported for both forms, after this layer's text.
        foreach (MultiMapItem mi in MultiWayMap.Values)
          mi.Layer.GenerateReport(output, layersIncluded);
      }
      else if (m_Type == DataLayerType.OverlayRange)
      {
        output.WriteLine("Layer '{0}' is a distance layer built from '{1}'", m_Caption, Path.GetFileNameWithoutExtension(OverlayPath));
        output.WriteLine();
      }
      else
      {
        output.WriteLine("Layer '{0}' comes from an unknown source", m_Caption);
      }
    }

    /// <summary>
    /// Entry point: starts the recursion with an empty visited list.
    /// </summary>
    public void GenerateReport(TextWriter output)
    {
      GenerateReport(output, new ArrayList());
    }

    #region Two-Way-Classified Layers

    /// <summary>
    /// Adds this layer's direct source layers to the list and skips any already present, so
    /// repeated calls on one list build a set without duplicates. Layer types not handled here add
    /// nothing.
    /// </summary>
    void BuildContributingLayers(ArrayList contributingLayers)
    {
      if (m_Type == DataLayerType.TwoWayLayer)
      {
        if (XAxis != null && !contributingLayers.Contains(XAxis))
          contributingLayers.Add(XAxis);
        if (YAxis != null && !contributingLayers.Contains(YAxis))
          contributingLayers.Add(YAxis);
      }
      else if (m_Type == DataLayerType.MultiWayLayer)
      {
        // The sources of a multi-way layer are the keys of its map.
        foreach (DataLayerItem l in m_MultiWayMap.Keys)
          if (!contributingLayers.Contains(l))
            contributingLayers.Add(l);
      }
      else if (m_Type == DataLayerType.ReclassLayer || m_Type == DataLayerType.ReclassNumericalLayer)
      {
        if (XAxis != null && !contributingLayers.Contains(XAxis))
          contributingLayers.Add(XAxis);
      }
      else if (m_Type == DataLayerType.CompositeLayer)
      {
        if (m_CompositeMethod == CompositeMethod.AHP)
        {
          foreach (DataLayerItem l in m_AHPLayers)
            if (!contributingLayers.Contains(l))
              contributingLayers.Add(l);
        }
        else if (m_CompositeMethod == CompositeMethod.Manual)
        {
          // A manual composite counts only layers with a non-zero weight.
          if (Weighting != null)
            foreach (LayerWeighting lw in Weighting)
              if (lw.Weight != 0 && !contributingLayers.Contains(lw.Layer))
                contributingLayers.Add(lw.Layer);
        }
        else if (m_CompositeMethod == CompositeMethod.Function)
        {
          try
          {
            ArrayList layers = new ArrayList();
            // The parser is built only to ask which layers the function text names, and its result
            // is never evaluated. Any parse failure is swallowed, so a function that cannot be
            // parsed adds no layers.
            Parser p = new Parser(Fill9999, FillNoData, VisualModel.MainWnd.Project.Layers, new double[6], 10, 10, null, false);
            p.ParseFunction(m_FunctionText).InfluencingLayers(layers);
            foreach (DataLayerItem l in layers)
              if (!contributingLayers.Contains(l))
                contributingLayers.Add(l);
          }
          catch
          {
          }
        }
      }
    }
    /// <summary>
    /// Acts only for a two-way layer given exactly two layers; the first becomes X and the second
    /// Y. Each cell of Map gets the colour count minus its Manhattan distance from the cell at the
    /// last X class and first Y class, but never less than 1. For example, with 5 colours and 3
    /// classes per axis, cell (2,0) gets 5, cell (1,0) gets 4 and cell (0,2) gets 1. The layer is
    /// then rebuilt with UpdateLayer.
    /// </summary>
    public void InitialDefault(List<DataLayerItem> existingLayers)
    {
      if (m_Type == DataLayerType.TwoWayLayer)
      {
        if (existingLayers.Count == 2)
        {
          XAxis = existingLayers[0];
          YAxis = existingLayers[1];

          int x, y;
          int xa = XAxis.BinCount - 1, ya = 0;
          for (x = 0; x < XAxis.BinCount; x++)
            for (y = 0; y < YAxis.BinCount; y++)
            {
              int v = m_Colors.Count - Math.Abs(x - xa) - Math.Abs(y - ya);
              if (v < 1) v = 1;
              Map[x, y] = v;
            }
          UpdateLayer();
        }
      }
    }

    /// <summary>
    /// Class numbers are 1-based keys in m_BinNames; a missing name falls back to "Class n".
    /// </summary>
    private string ClassName(int nClass)
    {
      string s;
      if (!m_BinNames.TryGetValue(nClass, out s))
        s = "Class " + nClass;
      return s;
    }
    #endregion

    /// <summary>
    /// Draws one palette row at (x, y): a 12-pixel swatch, the bold caption, then text that depends
    /// on the layer type. It returns false without drawing anything when the point's class is 0,
    /// 254 or 255, or when the layer is a multi-way layer whose function is not 1. Callers move to
    /// the next row only on true.
    /// </summary>
    private bool DrawLayerPoint(Graphics g, int x, int y, float dx, float dy)
    {
      using Font fontTitle = new Font("Arial", 8, FontStyle.Bold);
      using Font fontTail = new Font("Arial", 8);
      int nClass = GetPointClass(dx, dy);
      if (nClass == 0 || nClass == 255 || nClass == 254)
        return false;
      if (m_Type == DataLayerType.MultiWayLayer && m_MultiWayFunction != 1)
        return false;

      Brush classBrush;

      // Numeric layers use a grey whose level is 100 + 140 * (1 - pv), clamped to 100..240. So pv
      // 1 gives 100 (dark), 0.5 gives 170 and 0 gives 240.
      if ((m_Type == DataLayerType.DiskNumericalCategorical) || (m_Type == DataLayerType.ReclassNumericalLayer))
      {
        float pv = GetNormalPointData(dx, dy);
        int pi = (int)(100.0 + 140.0 * (1.0 - pv));
        if (pi < 100)
          pi = 100;
        if (pi > 240)
          pi = 240;
        classBrush = new SolidBrush(Color.FromArgb(pi, pi, pi));
      }
      else if (nClass - 1 < Colors.Count)
        classBrush = new SolidBrush(Colors[nClass - 1]);
      else
        classBrush = Brushes.Black;
      
      g.FillRectangle(classBrush, x + 2, y, 12, 12);
      // Brushes.Black is a shared system brush and must not be disposed; only brushes made here
      // are released.
      if (classBrush != Brushes.Black)
        classBrush.Dispose();
      g.DrawRectangle(Pens.Black, x + 2, y, 12, 12);

      g.DrawString(Caption, fontTitle, Brushes.Black, x + 16, y);

      // The value text starts 4 pixels after the measured width of the bold caption, so it never
      // overlaps a long caption.
      float xOfs = 16 + g.MeasureString(Caption, fontTitle).Width;
      if (m_Type == DataLayerType.DiskData)
      {
        float fpv = GetUncroppedRawInputData(dx, dy);
        float atValue = GetPointData(dx, dy);
        string s = " Category " + ClassName(nClass);
        // When the value used for classing differs from the uncropped raw input, both are shown,
        // for example "100 (was 130) Category High".
        if (fpv != atValue)
          g.DrawString(atValue.ToString() + " (was " + fpv.ToString() + ")" + s, fontTail, Brushes.Black, x + xOfs + 4, y);
        else
          g.DrawString(atValue.ToString() + s, fontTail, Brushes.Black, x + xOfs + 4, y);
      }
      else if (m_Type == DataLayerType.ReclassNumericalLayer)
      {
        if (m_XAxis == null)
          return false;
        // The row is labelled with the source layer's class and that layer's class name, not this
        // layer's.
        nClass = m_XAxis.GetPointClass(dx, dy);
        if (nClass == 0 || nClass == 255 || nClass == 254)
          return false;
        if (nClass >= 1 && nClass <= m_XAxis.BinCount)
        {
          float v = GetPointData(dx, dy);
          g.DrawString(v + " Category " + m_XAxis.ClassName(nClass), fontTail, Brushes.Black, x + xOfs + 4, y);
        }
      }
      else if (m_Type == DataLayerType.DiskNumericalCategorical)
      {
        int intPointValue;
        if (m_Type == DataLayerType.DiskNumericalCategorical)
          intPointValue = (int)GetPointData(dx, dy);
        else
          intPointValue = nClass;

        float v = 0;

        TryGetCategoryWeight(intPointValue, out v);

        // A weight stored in m_CategoryWeights replaces the value returned by
        // TryGetCategoryWeight.
        if (m_CategoryWeights.ContainsKey(intPointValue))
          v = m_CategoryWeights[intPointValue];
        string s = v.ToString();
        string cat = "Category " + intPointValue;
        // The label comes from the layer's own category names first, then from the default labels,
        // and otherwise stays "Category n".
        if (CategoryNames.ContainsKey(intPointValue))
        {
          cat = CategoryNames[intPointValue];
        }
        else
        {
          Dictionary<int, string> dcs = LoadDefaultCategoricalLabels();
          if (dcs != null && dcs.ContainsKey(intPointValue))
            cat = dcs[intPointValue];
        }
        s = s + " " + cat;
        g.DrawString(s, fontTail, Brushes.Black, x + xOfs + 4, y);
      }
      else if (m_Type == DataLayerType.DiskClassifiedData && !m_GrayscaleClassified)
      {
        if (nClass >= 1 && nClass <= BinCount)
          g.DrawString(ClassName(nClass), fontTail, Brushes.Black, x + xOfs + 4, y);
      }
      else if (m_Type == DataLayerType.MultiWayLayer)
      {
        float pointValue;
        pointValue = GetPointData(dx, dy);
        g.DrawString(pointValue.ToString(), fontTail, Brushes.Black, x + xOfs + 4, y);
      }
      else if (m_Type == DataLayerType.CompositeLayer)
      {
        float v = GetPointData(dx, dy);
        g.DrawString(v.ToString() + " " + ClassName(nClass), fontTail, Brushes.Black, x + xOfs + 4, y);
      }
      else if (m_Type == DataLayerType.DiskCategoricalData || m_Type == DataLayerType.ReclassLayer)
      {
        int intPointData;
        // A categorical file layer labels by its raw category value, and a reclass layer by its
        // source layer's class. A stored category name is shown on its own; otherwise the class
        // name is followed by "(was ...)" with the default label or the category number.
        if (m_Type == DataLayerType.DiskCategoricalData)
          intPointData = (int)GetPointData(dx, dy);
        else
          intPointData = m_XAxis.GetPointClass(dx, dy);
        string name = ClassName(nClass);
        if (CategoryNames.ContainsKey(intPointData))
        {
          string orgName = CategoryNames[intPointData];
          g.DrawString(orgName, fontTail, Brushes.Black, x + xOfs + 4, y);
        }
        else
        {
          Dictionary<int, string> dcs = LoadDefaultCategoricalLabels();
          if (dcs != null && dcs.ContainsKey(intPointData))
          {
            string orgName = dcs[intPointData];
            g.DrawString(name + " (was " + orgName + ")", fontTail, Brushes.Black, x + xOfs + 4, y);
          }
          else
          {
            g.DrawString(name + " (was Category " + intPointData + ")", fontTail, Brushes.Black, x + xOfs + 4, y);
          }
        }
      }
      else if (m_Type == DataLayerType.TwoWayLayer)
      {
        g.DrawString(ClassName(nClass), fontTail, Brushes.Black, x + xOfs + 4, y);
      }
      return true;
    }

    /// <summary>
    /// Returns the name of the overlay point nearest the hovered spot, or null. The fractions dx
    /// and dy are turned into world coordinates by interpolating between the render bounds. Only
    /// points inside the bounds count, and for each overlay only the first
    /// overlayVisiblePointMap[o] of those are considered. Overlays missing from the map are
    /// skipped. The nearest point wins only when its squared distance is below 25 times the sum of
    /// the squared visible steps. For example, steps of 2 allow a squared distance under 200.
    /// </summary>
    private string GetHoverOverlayPointName(float dx, float dy)
    {
      ArrayList ovs = VisualModel.MainWnd.Overlays;
      if (ovs == null || ovs.Count == 0) return null;
      double[] bounds = GetRenderBounds();
      double x = bounds[0] * (1 - dx) + dx * bounds[2];
      double y = bounds[1] * (1 - dy) + dy * bounds[3];
      double bestDistance = 0;
      OverlayPoint bestPoint = null;
      foreach (Overlay o in ovs)
      {
        int maximum;
        if (overlayVisiblePointMap == null || !overlayVisiblePointMap.ContainsKey(o)) continue;
        maximum = overlayVisiblePointMap[o];
        // n counts only points inside the bounds, and i counts every point, so the loop stops
        // after the permitted number of in-view points.
        for (int n = 0, i = 0;
        i < o.Points.Count && n < maximum;
        i++)
        {

          OverlayPoint p = o.Points[i] as OverlayPoint;
          double dx2 = (p.x - bounds[0]) / (bounds[2] - bounds[0]);
          double dy2 = (p.y - bounds[1]) / (bounds[3] - bounds[1]);


          if (dx2 >= 0 && dx2 < 1 && dy2 >= 0 && dy2 < 1)
          {
            double dist = (x - p.x) * (x - p.x) + (y - p.y) * (y - p.y);
            if (bestPoint == null || dist < bestDistance)
            {
              bestPoint = p;
              bestDistance = dist;
            }
            n++;
          }
        }
      }
      if (bestPoint != null && bestDistance < visibleXStep * visibleXStep * 25 + visibleYStep * visibleYStep * 25)
      {
        return bestPoint.name;
      }

      return null;
    }

    /// <summary>
    /// Expands the direct sources into every layer reached through any chain of sources. Each pass
    /// asks every listed layer for its sources until a pass adds nothing. Because duplicates are
    /// skipped, the list only grows and the loop ends. Nearer sources come before further ones.
    /// </summary>
    public ArrayList AllContributingLayers()
    {
      ArrayList contributingLayers = new ArrayList();
      BuildContributingLayers(contributingLayers);
      int L;
      do
      {
        L = contributingLayers.Count;
        for (int i = 0; i < L; i++)
        {
          (contributingLayers[i] as DataLayerItem).BuildContributingLayers(contributingLayers);
        }
      } while (contributingLayers.Count != L);
      return contributingLayers;
    }

    /// <summary>
    /// Draws the hover panel from top to bottom: the overlay point name, then this layer's row or
    /// multi-way diagram, then a composite breakdown or two-way matrix, then a separator and one
    /// row per contributing layer. Width and height are the panel size, y is the starting line, and
    /// dx and dy locate the point. A broken layer draws nothing.
    /// </summary>
    public void DrawToPalette(Graphics g, float width, float height, int y, float dx, float dy)
    {
      using Font fontTitle = new Font("Arial", 8, FontStyle.Bold);
      using Font fontTail = new Font("Arial", 8);
      if (IsBroken) return;
      string overlayLayerPointName = GetHoverOverlayPointName(dx, dy);
      if (overlayLayerPointName != null)
      {
        g.DrawString(overlayLayerPointName, fontTitle, Brushes.Black, 2, 0);
        y += 16;
      }

      ArrayList contributingLayers = new ArrayList();
      // This is the same expansion as AllContributingLayers. Its count reserves space at the
      // bottom of the panel.
      BuildContributingLayers(contributingLayers);
      int L;
      do
      {
        L = contributingLayers.Count;
        for (int i = 0; i < L; i++)
        {
          (contributingLayers[i] as DataLayerItem).BuildContributingLayers(contributingLayers);
        }
      } while (contributingLayers.Count != L);


      // Each contributing row takes 16 pixels plus 4 for the separator; for example, 3 layers need
      // 52. The diagram takes whichever is smaller of the width and the remaining height, but
      // never less than 40 pixels.
      int classHeight = 0;
      if (contributingLayers.Count > 0)
        classHeight = 4 + 16 * contributingLayers.Count;

      float drawingSize = Math.Min(width, height - classHeight);
      if (drawingSize < 40) drawingSize = 40;

      if (m_Type == DataLayerType.MultiWayLayer && m_MultiWayFunction != 1)
      {
        // When the point has no class, the whole panel is abandoned, including the contributing
        // rows.
        if (GetPointClass(dx, dy) == 0)
          return;

        Hashtable parameters = new Hashtable();
        foreach (MultiMapItem mmi in MultiWayMap.Values)
        {
          parameters.Add(mmi.Layer, mmi.Layer.GetPointClass(dx, dy));
        }


        // DrawMultiWay works in a 256-unit square, so this scale fits it into drawingSize; for
        // example, 200 pixels gives 0.78125.
        float scale = drawingSize / 256;
        
        System.Drawing.Drawing2D.GraphicsState gs = g.Save();
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        // Both transforms are prepended, so points are scaled first and then moved down y pixels.
        // The saved state undoes both after drawing.
        g.TranslateTransform(0, y, System.Drawing.Drawing2D.MatrixOrder.Prepend);
        g.ScaleTransform(scale, scale, System.Drawing.Drawing2D.MatrixOrder.Prepend);
        DrawMultiWay(g, parameters);
        g.Restore(gs);
        y += 3 + (int)drawingSize;
      }
      else
      {

        // When this layer's own row is not drawn, nothing below it is drawn either.
        if (!DrawLayerPoint(g, 0, y, dx, dy))
          return;

        float xofs = 2;
        y += 16;

        // For a weighted composite, each input with a non-zero weight that is not broken gets a
        // "weight x value" row, followed by that input's own legend row. The value is raw or
        // composite input according to UseRaw. NaN values skip the row.
        if (m_Type == DataLayerType.CompositeLayer &&
          m_CompositeMethod != CompositeMethod.Function)
        {
          if (Weighting != null)
          {
            foreach (LayerWeighting lw in Weighting)
            {

              if (lw.Weight != 0 && !lw.Layer.IsBroken)
              {
                float v;
                if (lw.UseRaw)
                  v = lw.Layer.GetRawInputData(dx, dy);
                else
                  v = lw.Layer.GetCompositeInputData(dx, dy);
                if (float.IsNaN(v)) continue;

                string s =
                  lw.Weight.ToString() + " x " + v.ToString();
                float xofsStep = g.MeasureString(s, fontTail).Width;
                g.DrawString(s, fontTail, Brushes.Black, 2, y);

                lw.Layer.DrawLayerPoint(g, 8 + (int)xofsStep, y, dx, dy);
                y += 14;
              }
            }
          }
        }
        else if (m_Type == DataLayerType.TwoWayLayer && GetPointClass(dx, dy) > 0 && XAxis != null && YAxis != null)
        {
          int nx = XAxis.BinCount;
          int ny = YAxis.BinCount;

          float bin = 10;
          // Cell size fits an (nx + 1) by (ny + 1) grid, where the extra row and column hold the
          // axis colour keys. It is capped at 20. For example, a width of 200 with nx 4 gives 36,
          // which is then capped to 20.
          bin = Math.Min((width - 20) / (nx + 1), (height - 60 - classHeight) / (ny + 1));
          if (bin > 20) bin = 20;
          int i;
          int j;

          for (i = 0; i < nx; i++)
            for (j = 0; j < ny; j++)
            {
              int nClass = Map[i, j];
              // Cells whose class is 0 are left unfilled and show only the grid lines.
              if (nClass > 0)
              {
                SolidBrush brush = new SolidBrush(m_Colors[nClass - 1]);
                g.FillRectangle(brush, xofs + 4 + bin + i * bin, y + j * bin, bin, bin);
                brush.Dispose();
              }
            }
          for (i = 0; i <= nx; i++)
            g.DrawLine(Pens.Black, xofs + 4 + bin + i * bin, y, xofs + 4 + bin + i * bin, y + ny * bin);

          for (j = 0; j <= ny; j++)
            g.DrawLine(Pens.Black, 4 + bin + xofs, y + j * bin, xofs + 4 + bin + nx * bin, y + j * bin);


          for (i = 0; i < nx; i++)
          {
            SolidBrush brush = new SolidBrush(XAxis.Colors[i]);
            g.FillRectangle(brush, xofs + 4 + bin + i * bin, y + ny * bin + 4, bin, bin);
            brush.Dispose();
            g.DrawRectangle(Pens.Black, xofs + 4 + bin + i * bin, y + ny * bin + 4, bin, bin);
          }

          // Y key colours are reversed so that row j shows Y class ny - j, with the highest class
          // at the top.
          for (j = 0; j < ny; j++)
          {
            SolidBrush brush = new SolidBrush(YAxis.Colors[ny - 1 - j]);
            g.FillRectangle(brush, xofs, y + j * bin, bin, bin);
            brush.Dispose();
            g.DrawRectangle(Pens.Black, xofs, y + j * bin, bin, bin);
          }

          // The highlight picks column X class - 1 and row ny - Y class to match the reversed Y
          // key; for example, with ny 3, Y class 1 lands on row 2. A black outline and then a
          // white one keep it visible on any cell colour.
          int cx = XAxis.GetPointClass(dx, dy) - 1;
          int cy = ny - YAxis.GetPointClass(dx, dy);
          g.DrawRectangle(Pens.Black, 4 + bin + xofs + cx * bin - 2, y + cy * bin - 2, bin + 4, bin + 4);
          g.DrawRectangle(Pens.White, 4 + bin + xofs + cx * bin - 1, y + cy * bin - 1, bin + 2, bin + 2);
          y += (int)(ny * bin + bin + 10);

          g.DrawString("X: ", fontTitle, Brushes.Black, xofs, y);
          g.DrawString(XAxis.Caption, fontTail, Brushes.Black, xofs + 20, y);
          y += 14;
          g.DrawString("Y: ", fontTitle, Brushes.Black, xofs, y);
          g.DrawString(YAxis.Caption, fontTail, Brushes.Black, xofs + 20, y);
          y += 14;
        }
      }
      // The separator is drawn below whatever came before. A contributing layer takes up a row
      // only when its DrawLayerPoint returns true.
      if (contributingLayers.Count > 0)
      {
        g.DrawLine(Pens.Black, 0, y, width, y);
        y += 4;

        foreach (DataLayerItem l in contributingLayers)
          if (l.DrawLayerPoint(g, 2, y, dx, dy))
            y += 16;
      }
    }

    /// <summary>
    /// Draws a radial diagram around the centre (128,128). Each layer gets a spoke of length 128 at
    /// an equal angle. Each spoke is split into BinCount + 1 slots; the first slot stays empty and
    /// the rest carry the class colours. The point's class for each layer is read from pointClasses
    /// and marked at the centre of its slot. For example, with BinCount 3 the slots are 32 wide and
    /// class 2 is marked 80 units out.
    /// </summary>
    private void DrawMultiWay(Graphics g, Hashtable pointClasses)
    {
      ArrayList layers = new ArrayList();

      foreach (MultiMapItem mmi in MultiWayMap.Values)
        layers.Add(mmi.Layer);

      int layerCount = layers.Count;
      int e = 128;
      Font f = new Font("Arial", 10);

      PointF[] corners = new PointF[layerCount];
      for (int i = 0; i < layerCount; i++)
      {
        float angle = (float)(2 * Math.PI / layerCount * i);
        DataLayerItem l = layers[i] as DataLayerItem;

        int binCount = l.BinCount;
        float binWidth = (float)e / (float)(binCount + 1);
        float xofs = binWidth + 0;

        int classPosition = (int)pointClasses[l];
        float p = xofs + (classPosition - 1) * binWidth + binWidth/2;
        
        float x = (float)(Math.Cos(angle) * p);
        float y = (float)(Math.Sin(angle) * p);
        corners[i] = new PointF(x+e, y+e);
      }

      // The outline joining the markers is drawn only for three or more layers, since fewer points
      // make no polygon.
      if (layerCount > 2)
        g.DrawPolygon(Pens.Black, corners);

      for (int i = 0; i < layerCount; i++)
      {
        float angle = (float)(2 * Math.PI / layerCount * i);
        DataLayerItem l = layers[i] as DataLayerItem;

        int binCount = l.BinCount;
        float binWidth = (float)e / (float)(binCount + 1);
        float xofs = binWidth + 0;

        System.Drawing.Drawing2D.GraphicsState state = g.Save();
        g.TranslateTransform(e, e, System.Drawing.Drawing2D.MatrixOrder.Prepend);
        // The spoke angle is converted from radians to the degrees RotateTransform expects.
        g.RotateTransform((float)(360f * angle / 2.0 / Math.PI), System.Drawing.Drawing2D.MatrixOrder.Prepend);

        for (int ic = 0; ic < binCount; ic++)
        {
          float xo = ic * binWidth;

          if (l != null)
          {
            using (SolidBrush brush = new SolidBrush(l.Colors[ic]))
              g.FillRectangle(brush, xofs + xo, -3, binWidth, 6);
          }
          else
            g.FillRectangle(Brushes.Blue, xofs + xo, -3, binWidth, 6);
        }

        g.DrawLine(Pens.Black, 0, 0, e, 0);
        for (int ic = 0; ic <= binCount; ic++)
        {
          float xo = ic * binWidth;
          g.DrawLine(Pens.Black, xofs + xo, -5, xofs + xo, 5);
        }
        
        int classPosition = (int)pointClasses[l];
        float cofs = xofs + (classPosition - 1) * binWidth;
        float cw = 12;
        g.FillEllipse(Brushes.White, cofs + binWidth / 2 - cw / 2, -cw / 2, cw, cw);
        g.DrawEllipse(Pens.Black, cofs + binWidth / 2 - cw / 2, -cw / 2, cw, cw);
        
        // Labels on spokes pointing left, between 90 and 270 degrees, would be upside down. They
        // are turned 180 degrees about their own box so they read upright in the same place.
        if(angle > Math.PI/2 && angle < 3*Math.PI/2)
        {
          System.Drawing.Drawing2D.GraphicsState titleState = g.Save();
          SizeF size = g.MeasureString(l.Caption, f);
        
          g.TranslateTransform(20, 4, System.Drawing.Drawing2D.MatrixOrder.Prepend);
          g.TranslateTransform(size.Width, size.Height, System.Drawing.Drawing2D.MatrixOrder.Prepend);
          g.RotateTransform(180, System.Drawing.Drawing2D.MatrixOrder.Prepend);

          g.DrawString(l.Caption, f, Brushes.Black, 0, 0);

          g.Restore(titleState);
        } else
          g.DrawString(l.Caption, f, Brushes.Black, 20, 4);

        g.Restore(state);
      }
      f.Dispose();
    }

    /// <summary>
    /// Writes this layer's settings to a file beside its data file, named with ".default" appended.
    /// LoadDefault reads that file back.
    /// </summary>
    public  void SaveDefault()
    {
      XmlTextWriter xw = new XmlTextWriter(m_Path + ".default", System.Text.Encoding.UTF8);
      SaveTo(VisualModel.MainWnd.ProjectFolder, xw);
      xw.Close();
    }

    public static bool LayerHasDefault(string path)
    {
      return File.Exists(path + ".default");
    }

    /// <summary>
    /// A broken layer is skipped by DrawToPalette and left out of a composite's breakdown rows.
    /// </summary>
    public bool IsBroken
    {
      get
      {
        return m_IsBroken;
      }
      set
      {
        m_IsBroken = value;
      }
    }

    /// <summary>
    /// Acts only for disk data and disk categorical layers. A "type" attribute of "categorical"
    /// switches the layer to categorical before LoadSettings runs. If the file is missing, nothing
    /// changes.
    /// </summary>
    public void LoadDefault()
    {
      string path = m_Path + ".default";
      if (File.Exists(path))
      {
        if (m_Type == DataLayerType.DiskData || m_Type == DataLayerType.DiskCategoricalData)
        {
          XmlDocument doc = new XmlDocument();
          doc.Load(path);
          XmlElement el = doc.DocumentElement;
          if (el.GetAttribute("type") == "categorical")
            m_Type = DataLayerType.DiskCategoricalData;
          LoadSettings(el);
        }
      }
    }
  }
}
