namespace PRITAVIO.Popups
{
    public class ClassifiedPopup : System.Windows.Forms.UserControl
    {
    }
}
