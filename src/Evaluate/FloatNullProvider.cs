namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Every cell is NaN: the input of a layer that has nothing to give.
    /// </summary>
    public class FloatNullProvider : FloatDataProvider
    {
        public override void GetRow(int row, float[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = float.NaN;
            }
        }
    }
}
