/*
 * A ListBox whose OnMouseDown override skips the base call, so MouseDown subscribers are not
 * raised.
 */
using System.Windows.Forms;

namespace PRITAVIO.Controls
{
    public class MultiSelListBox : ListBox
    {
        protected override void OnMouseDown(MouseEventArgs e)
        {
        }
    }
}
