namespace PRITAVIO.Popups
{
    public class OverlayPopup : System.Windows.Forms.UserControl
    {
    }
}
