namespace PRITAVIO.Controls
{
    public class Splash : System.Windows.Forms.UserControl
    {
    }
}
