namespace PRITAVIO.Import
{
    public class FileInfoCache<T>
    {
    }
}
