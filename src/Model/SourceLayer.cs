namespace PRITAVIO.Model
{
    public class SourceLayer
    {
    }
}
