namespace PRITAVIO.Function.Parser
{
    public class Parser
    {
    }
}
