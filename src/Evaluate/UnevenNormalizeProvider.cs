/*
 * Maps floats onto 0–1 piecewise linearly. The splits cut the range minVal–maxVal into
 * splits.Length + 1 bands, and each band gets an equal share of 0–1 whatever its width. reverse
 * flips the result to 1 − value. NaN, -9998 and -9999 pass through unchanged.
 */
namespace PRITAVIO.Evaluate
{
    public class UnevenNormalizeProvider : FloatDataProvider
    {
        FloatDataProvider provider;

        float minVal;
        float maxVal;
        float[] splits;

        int bandCount;
        float[] bandLower;
        float[] bandUpper;
        float[] bandScale;
        float[] bandFloor;
        float[] bandCeil;

        bool reverse;

        public UnevenNormalizeProvider(FloatDataProvider provider,
            float minVal, float maxVal, float[] splits, bool reverse)
        {
            this.provider = provider;
            this.minVal = minVal;
            this.maxVal = maxVal;
            this.splits = splits;
            this.reverse = reverse;
            bandCount = splits.Length + 1;

            bandLower = new float[bandCount];
            bandUpper = new float[bandCount];
            bandScale = new float[bandCount];
            bandFloor = new float[bandCount];
            bandCeil = new float[bandCount];
            bandLower[0] = minVal;
            bandUpper[bandCount - 1] = maxVal;
            for (int i = 0; i < splits.Length; i++)
            {
                bandLower[i + 1] = splits[i];
                bandUpper[i] = splits[i];
            }
            // Band i covers i/n to (i+1)/n of the output, where n is bandCount. Example: min 0,
            // max 100 and splits [10] give band 0 (0–10 onto 0–0.5, scale 0.05) and band 1 (10–100
            // onto 0.5–1, scale 0.5/90). A band of zero width gets scale 0.
            for (int i = 0; i < bandCount; i++)
            {
                bandFloor[i] = 1f * i / bandCount;
                bandCeil[i] = (1f) * (i + 1) / bandCount;
                if (bandUpper[i] > bandLower[i])
                {
                    bandScale[i] = 1f / bandCount / (bandUpper[i] - bandLower[i]);
                }
                else
                {
                    bandScale[i] = 0;
                }
            }
        }

        public override void GetRow(int row, float[] data)
        {
            // The whole data array is processed, so its length sets the row width here.
            int width = data.Length;
            int s = splits.Length;

            provider.GetRow(row, data);
            for (int i = 0; i < width; i++)
            {
                float fv = data[i];
                if (!float.IsNaN(fv) && fv != -9998f && fv != -9999f)
                {
                    int bandIndex = 0; ;
                    // Picks the first split above fv, so a value equal to a split falls in the
                    // upper band. The search expects splits in ascending order. Values above every
                    // split land in the last band.
                    for (bandIndex = 0; bandIndex < s; bandIndex++)
                    {
                        if (fv < splits[bandIndex])
                            break;
                    }

                    // Values below minVal clamp to 0 and values at or above maxVal clamp to 1.
                    // Example, using the bands above: 5 gives 0.25 and 55 gives 0.5 + 45 × 0.5/90
                    // = 0.75.
                    if (fv < bandLower[bandIndex])
                    { fv = bandFloor[bandIndex]; }
                    else if (fv >= bandUpper[bandIndex])
                    { fv = bandCeil[bandIndex]; }
                    else
                    { fv = bandFloor[bandIndex] + (fv - bandLower[bandIndex]) * bandScale[bandIndex]; }

                    if (reverse) data[i] = 1f - fv;
                    else data[i] = fv;
                }
            }
            
        }
    }
}
