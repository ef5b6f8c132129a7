namespace PRITAVIO.Dialogs
{
    public class LiveReport : System.Windows.Forms.Form
    {
    }
}
