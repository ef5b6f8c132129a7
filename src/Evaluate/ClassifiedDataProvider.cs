namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// A source of class rows: classes run from 1 to ClassCount(); 0, 254 and 255 mark cells
    /// without a class.
    /// </summary>
    public abstract class ClassifiedDataProvider
    {
        public abstract int ClassCount();

        public abstract void GetRow(int row, byte[] data);
    }
}
