using System;

namespace PRITAVIO.Evaluate
{
    /// <summary>
    /// Combines weighted inputs cell by cell: each input times its weight is a term, and the
    /// terms are added, multiplied, or give their minimum or maximum. Inputs of weight 0 take no
    /// part. A term that is -9999 with fill9999, or NaN with fillNoData, is filled: it drops out
    /// (as 0 in a sum, 1 in a product, skipped by minimum and maximum). Any other nodata term,
    /// and -9998 always, makes the cell nodata: -9999 before -9998 before NaN. A cell whose terms
    /// all drop out keeps the worst of their nodata values. A null input is all NaN.
    /// </summary>
    public class CompositeDataProvider : FloatDataProvider
    {
        FloatDataProvider[] inputs;
        float[] weights;
        char op;
        int width;
        bool fill9999;
        bool fillNoData;
        float[][] rows;

        public CompositeDataProvider(FloatDataProvider[] inputs, float[] weights,
            CompositeFunction function, int width, bool fill9999, bool fillNoData)
        {
            this.inputs = inputs;
            this.weights = weights;
            this.width = width;
            this.fill9999 = fill9999;
            this.fillNoData = fillNoData;
            op = function == CompositeFunction.Multiplication ? '*'
                : function == CompositeFunction.Minimum ? '<'
                : function == CompositeFunction.Maximum ? '>' : '+';
            rows = new float[inputs.Length][];
            for (int k = 0; k < inputs.Length; k++)
            {
                if (inputs[k] == null)
                    inputs[k] = new FloatNullProvider();
                rows[k] = new float[width];
            }
        }

        public override void GetRow(int row, float[] data)
        {
            for (int k = 0; k < inputs.Length; k++)
            {
                if (weights[k] != 0f)
                    inputs[k].GetRow(row, rows[k]);
            }
            for (int i = 0; i < width; i++)
            {
                data[i] = Fold(op, rows, weights, null, i, fill9999, fillNoData);
            }
        }

        /// <summary>
        /// Folds cell i of rows with op: '+', '-', '*', '/', '&lt;' (minimum) or '&gt;' (maximum),
        /// by the rules above. The first term starts the fold. Weights and constant may be null.
        /// A constant row (a plain number in a function) takes part in the fold but is no data of
        /// its own: when every other term drops out, the cell is filled nodata too.
        /// </summary>
        internal static float Fold(char op, float[][] rows, float[] weights, bool[] constant, int i,
            bool fill9999, bool fillNoData)
        {
            float acc = (op == '*' || op == '/') ? 1f : 0f;
            float block = 0f;
            float gap = 0f;
            bool started = false;
            bool hasData = false;
            bool dataValue = false;
            for (int k = 0; k < rows.Length; k++)
            {
                if (weights != null && weights[k] == 0f)
                    continue;
                bool isData = constant == null || !constant[k];
                hasData |= isData;
                float v = rows[k][i];
                if (float.IsNaN(v) || v == -9998f || v == -9999f)
                {
                    if ((float.IsNaN(v) && fillNoData) || (v == -9999f && fill9999))
                        gap = Worse(gap, v);
                    else
                        block = Worse(block, v);
                    continue;
                }
                if (weights != null)
                    v *= weights[k];
                // A dropped first operand leaves the identity in acc, so "a - b" without a is -b.
                if (k == 0 || (!started && (op == '<' || op == '>')))
                    acc = v;
                else if (op == '+') acc += v;
                else if (op == '-') acc -= v;
                else if (op == '*') acc *= v;
                else if (op == '/') acc /= v;
                else if (op == '<') acc = Math.Min(acc, v);
                else acc = Math.Max(acc, v);
                started = true;
                dataValue |= isData;
            }
            if (block != 0f)
                return block;
            if (dataValue || (!hasData && started))
                return acc;
            return gap != 0f ? gap : float.NaN;
        }

        // 0 stands for no nodata yet.
        static float Worse(float a, float b)
        {
            return Rank(b) > Rank(a) ? b : a;
        }

        static int Rank(float v)
        {
            if (v == -9999f) return 3;
            if (v == -9998f) return 2;
            if (float.IsNaN(v)) return 1;
            return 0;
        }
    }
}
