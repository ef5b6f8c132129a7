namespace PRITAVIO.Import
{
    public class ESRIAuxXml
    {
    }
}
