namespace PRITAVIO.Controls
{
    public class TransparencySlider : System.Windows.Forms.Form
    {
    }
}
