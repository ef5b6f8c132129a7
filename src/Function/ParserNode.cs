namespace PRITAVIO.Function.Parser
{
    public abstract class ParserNode : PRITAVIO.Evaluate.FloatDataProvider
    {
    }
}
