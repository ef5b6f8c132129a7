namespace PRITAVIO.Model
{
    public class Project
    {
    }
}
