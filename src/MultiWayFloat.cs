namespace PRITAVIO
{
    public class MultiWayFloat : System.Windows.Forms.Form
    {
    }
}
