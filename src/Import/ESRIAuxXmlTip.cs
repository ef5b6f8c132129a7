namespace PRITAVIO.Import
{
    public class ESRIAuxXmlTip
    {
    }
}
