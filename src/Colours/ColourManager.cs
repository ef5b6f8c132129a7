namespace PRITAVIO.Colours
{
    public static class ColourManager
    {
    }
}
