using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PRITAVIO.Model;

namespace PRITAVIO.Colours
{
    /// <summary>
    /// The named colour schemes a layer's classes are drawn with, and the colour pickers that edit
    /// single class colours. "Color" is a hue ramp from blue to red; every other scheme runs
    /// through its stops from the first to the last.
    /// </summary>
    public static class ColourManager
    {
        private static readonly string[] s_SchemeNames = {
            "Color", "Greys", "Oranges", "Blues", "Brown to green", "Pink to green",
            "Purple to green", "Purple to orange", "Red to blue" };

        private static readonly Dictionary<string, int[]> s_Schemes = new Dictionary<string, int[]>
        {
            { "Greys", new int[] { 0xF0F0F0, 0xBDBDBD, 0x737373, 0x000000 } },
            { "Oranges", new int[] { 0xFFFFB2, 0xFECC5C, 0xFD8D3C, 0xE31A1C } },
            { "Blues", new int[] { 0xFFFFCC, 0xA1DAB4, 0x41B6C4, 0x225EA8 } },
            { "Brown to green", new int[] { 0x8C510A, 0xD8B365, 0xF5F5F5, 0x5AB4AC, 0x01665E } },
            { "Pink to green", new int[] { 0xD01C8B, 0xF1B6DA, 0xF7F7F7, 0xB8E186, 0x4DAC26 } },
            { "Purple to green", new int[] { 0x7B3294, 0xC2A5CF, 0xF7F7F7, 0xA6DBA0, 0x008837 } },
            { "Purple to orange", new int[] { 0x5E3C99, 0xB2ABD2, 0xF7F7F7, 0xFDB863, 0xE66101 } },
            { "Red to blue", new int[] { 0xCA0020, 0xF4A582, 0xF7F7F7, 0x92C5DE, 0x0571B0 } },
        };

        // Kept for the session, so every picker offers the custom colours chosen in the last one.
        private static int[] s_CustomColors;

        /// <summary>
        /// The colour at position f (0 to 1) along a scheme. Unknown names give the "Color" ramp.
        /// A NaN position, as from a one-colour ramp, is taken as 0.
        /// </summary>
        public static Color FromRamp(Project project, float f, string scheme)
        {
            f = (f > 0) ? Math.Min(f, 1f) : 0f;

            int[] stops;
            if (scheme == null || !s_Schemes.TryGetValue(scheme, out stops))
            {
                return DataLayerItem.HSV_to_Color((1f - f) * 2f / 3f, 1f, 1f);
            }

            float pos = f * (stops.Length - 1);
            int i = Math.Min((int)pos, stops.Length - 2);
            Color a = Color.FromArgb(stops[i]);
            Color b = Color.FromArgb(stops[i + 1]);
            float t = pos - i;
            return Color.FromArgb((int)(a.R + (b.R - a.R) * t + 0.5f),
                (int)(a.G + (b.G - a.G) * t + 0.5f),
                (int)(a.B + (b.B - a.B) * t + 0.5f));
        }

        /// <summary>
        /// Fills the combo box with the scheme names and selects the layer's scheme (none for a
        /// null layer).
        /// </summary>
        public static void InitialiseComboBox(ComboBox combo, DataLayerItem layer)
        {
            combo.Items.Clear();
            combo.Items.AddRange(s_SchemeNames);
            if (layer != null)
            {
                combo.SelectedItem = layer.ColorScheme;
            }
        }

        /// <summary>
        /// Gives the layer the chosen scheme. Selecting the scheme it already has, as
        /// InitialiseComboBox does, leaves its colours alone.
        /// </summary>
        public static void ChangedComboBox(ComboBox combo, DataLayerItem layer)
        {
            string scheme = combo.SelectedItem as string;
            if (layer != null && scheme != null && scheme != layer.ColorScheme)
            {
                layer.ColorScheme = scheme;
            }
        }

        public static void InitColorPicker(ColorDialog dlg)
        {
            dlg.FullOpen = true;
            if (s_CustomColors != null)
            {
                dlg.CustomColors = s_CustomColors;
            }
        }

        public static void CommitColorPicker(ColorDialog dlg)
        {
            s_CustomColors = dlg.CustomColors;
        }

        /// <summary>
        /// Lets the user pick colour idx of the list and, on OK, redraws the layer with it.
        /// </summary>
        public static bool EditBinColor(DataLayerItem layer, List<Color> colors, int idx)
        {
            ColorDialog dlg = new ColorDialog();
            dlg.Color = colors[idx];
            InitColorPicker(dlg);

            if (DialogResult.OK != dlg.ShowDialog())
            {
                return false;
            }

            CommitColorPicker(dlg);
            colors[idx] = dlg.Color;
            layer.UpdateLayer();
            return true;
        }
    }
}
