namespace PRITAVIO.Popups
{
    public class PrimaryIndicatorPopup : System.Windows.Forms.UserControl
    {
    }
}
