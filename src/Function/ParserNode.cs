using System.Collections;

using PRITAVIO.Evaluate;

namespace PRITAVIO.Function.Parser
{
    /// <summary>
    /// A part of a parsed function; GetRow evaluates it over the parser's grid.
    /// </summary>
    public abstract class ParserNode : FloatDataProvider
    {
        /// <summary>
        /// Adds each layer the function reads to layers, once.
        /// </summary>
        public abstract void InfluencingLayers(ArrayList layers);

        /// <summary>
        /// False for a part made only of numbers.
        /// </summary>
        internal abstract bool HasData { get; }
    }

    class ConstantNode : ParserNode
    {
        Parser parser;
        float value;

        public ConstantNode(Parser parser, float value)
        {
            this.parser = parser;
            this.value = value;
        }

        public override void GetRow(int row, float[] data)
        {
            for (int i = 0; i < parser.width; i++)
                data[i] = value;
        }

        public override void InfluencingLayers(ArrayList layers)
        {
        }

        internal override bool HasData
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A layer's input. It is built at the first GetRow, so parsing alone (to list the layers)
    /// reads no data.
    /// </summary>
    class LayerNode : ParserNode
    {
        Parser parser;
        DataLayerItem layer;
        bool raw;
        FloatDataProvider provider;

        public LayerNode(Parser parser, DataLayerItem layer, bool raw)
        {
            this.parser = parser;
            this.layer = layer;
            this.raw = raw;
        }

        public override void GetRow(int row, float[] data)
        {
            if (provider == null)
            {
                if (raw)
                    provider = layer.RawCompositeInput(parser.bounds, parser.width, parser.height, parser.projection, parser.applyMask, -9998f);
                else
                    provider = layer.NormalCompositeInput(parser.bounds, parser.width, parser.height, parser.projection);
                if (provider == null)
                    provider = new FloatNullProvider();
            }
            provider.GetRow(row, data);
        }

        public override void InfluencingLayers(ArrayList layers)
        {
            if (!layers.Contains(layer))
                layers.Add(layer);
        }

        internal override bool HasData
        {
            get { return true; }
        }
    }

    /// <summary>
    /// + - * / on two operands, or minimum ('&lt;') and maximum ('&gt;') over one or more, folded
    /// by CompositeDataProvider.Fold.
    /// </summary>
    class OperatorNode : ParserNode
    {
        Parser parser;
        char op;
        ParserNode[] args;
        bool[] constant;
        float[][] rows;

        public OperatorNode(Parser parser, char op, params ParserNode[] args)
        {
            this.parser = parser;
            this.op = op;
            this.args = args;
            constant = new bool[args.Length];
            rows = new float[args.Length][];
            for (int k = 0; k < args.Length; k++)
            {
                constant[k] = !args[k].HasData;
                rows[k] = new float[parser.width];
            }
        }

        public override void GetRow(int row, float[] data)
        {
            for (int k = 0; k < args.Length; k++)
                args[k].GetRow(row, rows[k]);
            for (int i = 0; i < parser.width; i++)
                data[i] = CompositeDataProvider.Fold(op, rows, null, constant, i, parser.fill9999, parser.fillNoData);
        }

        public override void InfluencingLayers(ArrayList layers)
        {
            foreach (ParserNode arg in args)
                arg.InfluencingLayers(layers);
        }

        internal override bool HasData
        {
            get { return System.Array.IndexOf(constant, false) >= 0; }
        }
    }
}
