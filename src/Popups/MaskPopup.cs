namespace PRITAVIO.Popups
{
    public class MaskPopup : System.Windows.Forms.UserControl
    {
    }
}
