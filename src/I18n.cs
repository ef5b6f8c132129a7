/*
 * Localisation helpers in which a key's lookup currently returns the key itself, so formatting and
 * control localisation run on the original text. Localise walks a control tree recursively. It
 * rewrites the Text of buttons, labels and group boxes and the string items of combo boxes.
 */
using System;
using System.Windows.Forms;

namespace PRITAVIO
{
    class I18n
    {
        internal static void Initialise(string language, string region)
        {
        }

        internal static string Lookup(string key)
        {
            // return the same string by default
            return key;
        }

        internal static string Text(string key, params object[] args)
        {
            string msg = Lookup(key);
            // Formats the looked-up string with args, using the usual placeholders such as {0}.
            return String.Format(msg, args);
        }

        internal static void Localise(Control ctl)
        {
            // ButtonBase covers buttons, check boxes and radio buttons.
            if (ctl is ButtonBase || ctl is Label || ctl is GroupBox)
            {
                string msg = Lookup(ctl.Text);
                ctl.Text = msg;
            }
            else if (ctl is ComboBox)
            {
                ComboBox combo = ctl as ComboBox;
                for (int i = 0; i < combo.Items.Count; ++i)
                {
                    string item = combo.Items[i] as string;
                    // Items that are not strings are left as they are.
                    if (item != null)
                    {
                        combo.Items[i] = Lookup(item);
                    }
                }
            }
            // Children are visited for every control type, so controls nested in panels or group
            // boxes are reached.
            if (ctl.HasChildren)
            {
                foreach (Control child in ctl.Controls)
                {
                    Localise(child);
                }
            }
        }
    }
}
