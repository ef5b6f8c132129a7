namespace PRITAVIO.Controls
{
    public class SimpleClassEditor : System.Windows.Forms.UserControl
    {
    }
}
