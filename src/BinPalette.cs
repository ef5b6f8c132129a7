namespace PRITAVIO
{
    public class BinPalette : System.Windows.Forms.UserControl
    {
    }
}
