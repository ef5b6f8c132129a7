namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// A source of float rows over the requested bounds and width. NaN, -9998 and -9999 mark
    /// cells without data.
    /// </summary>
    public abstract class FloatDataProvider
    {
        public abstract void GetRow(int row, float[] data);
    }
}
