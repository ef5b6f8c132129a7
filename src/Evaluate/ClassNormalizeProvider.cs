namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Spreads classes 1..binCount evenly over 0..1, so class 1 gives 0 and class binCount gives
    /// 1. Nodata classes follow ClassFloatProvider.
    /// </summary>
    public class ClassNormalizeProvider : FloatDataProvider
    {
        FloatDataProvider provider;

        public ClassNormalizeProvider(int binCount, int width, ClassifiedDataProvider provider)
        {
            this.provider = new EvenNormalizeProvider(new ClassFloatProvider(binCount, width, provider), 1, binCount, false);
        }

        public override void GetRow(int row, float[] data)
        {
            provider.GetRow(row, data);
        }
    }
}
