namespace PRITAVIO.Properties
{
    public class ThemeGroupBox : System.Windows.Forms.GroupBox
    {
    }
}
