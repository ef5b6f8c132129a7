using System;
using System.Collections.Generic;
using System.Globalization;

using PRITAVIO.Evaluate;

namespace PRITAVIO.Function.Parser
{
    /// <summary>
    /// Reads a composite function, such as "0.6 * [Slope] + 0.4 * max({Rainfall}, 10)", into a
    /// tree of ParserNodes that evaluates it cell by cell over the bounds and size given here.
    /// [Caption] stands for that layer's normalised input and {Caption} for its raw input (masked
    /// as RawCompositeInput masks it, the display mask too when applyMask is set). The grammar:
    ///   expression = term { ("+" | "-") term }
    ///   term       = factor { ("*" | "/") factor }
    ///   factor     = ("-" | "+") factor | number | "[" caption "]" | "{" caption "}"
    ///              | "(" expression ")" | ("min" | "max") "(" expression { "," expression } ")"
    /// Numbers use '.' for the decimal point. Nodata follows CompositeDataProvider, with the fill
    /// flags given here. An unknown caption or any other text throws.
    /// </summary>
    public class Parser
    {
        internal bool fill9999;
        internal bool fillNoData;
        internal double[] bounds;
        internal int width;
        internal int height;
        internal string projection;
        internal bool applyMask;
        List<DataLayerItem> layers;

        string text;
        int pos;

        public Parser(bool fill9999, bool fillNoData, List<DataLayerItem> layers, double[] bounds,
            int width, int height, string projection, bool applyMask)
        {
            this.fill9999 = fill9999;
            this.fillNoData = fillNoData;
            this.layers = layers;
            this.bounds = bounds;
            this.width = width;
            this.height = height;
            this.projection = projection;
            this.applyMask = applyMask;
        }

        public ParserNode ParseFunction(string text)
        {
            this.text = text;
            pos = 0;
            ParserNode node = Expression();
            if (Peek() != '\0')
                throw Error();
            return node;
        }

        ParserNode Expression()
        {
            ParserNode node = Term();
            while (Peek() == '+' || Peek() == '-')
            {
                char op = text[pos++];
                node = new OperatorNode(this, op, node, Term());
            }
            return node;
        }

        ParserNode Term()
        {
            ParserNode node = Factor();
            while (Peek() == '*' || Peek() == '/')
            {
                char op = text[pos++];
                node = new OperatorNode(this, op, node, Factor());
            }
            return node;
        }

        ParserNode Factor()
        {
            char c = Peek();
            if (c == '-')
            {
                pos++;
                return new OperatorNode(this, '-', new ConstantNode(this, 0), Factor());
            }
            if (c == '+')
            {
                pos++;
                return Factor();
            }
            if (c == '[' || c == '{')
            {
                int end = text.IndexOf(c == '[' ? ']' : '}', pos + 1);
                if (end < 0)
                    throw Error();
                string caption = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                DataLayerItem layer = layers.Find(delegate(DataLayerItem l) { return l.Caption == caption; });
                if (layer == null)
                    throw new FormatException("No layer is called '" + caption + "'");
                return new LayerNode(this, layer, c == '{');
            }
            if (c == '(')
            {
                pos++;
                ParserNode node = Expression();
                Expect(')');
                return node;
            }
            if (char.IsDigit(c) || c == '.')
            {
                int start = pos;
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
                {
                    pos++;
                    if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                        pos++;
                    while (pos < text.Length && char.IsDigit(text[pos]))
                        pos++;
                }
                return new ConstantNode(this, float.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture));
            }
            if (char.IsLetter(c))
            {
                int start = pos;
                while (pos < text.Length && char.IsLetter(text[pos]))
                    pos++;
                string name = text.Substring(start, pos - start).ToLowerInvariant();
                if (name != "min" && name != "max")
                    throw Error();
                Expect('(');
                List<ParserNode> args = new List<ParserNode>();
                args.Add(Expression());
                while (Peek() == ',')
                {
                    pos++;
                    args.Add(Expression());
                }
                Expect(')');
                return new OperatorNode(this, name == "min" ? '<' : '>', args.ToArray());
            }
            throw Error();
        }

        /// <summary>
        /// Skips white space and returns the next character, or '\0' at the end.
        /// </summary>
        char Peek()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
            return pos < text.Length ? text[pos] : '\0';
        }

        void Expect(char c)
        {
            if (Peek() != c)
                throw Error();
            pos++;
        }

        Exception Error()
        {
            return new FormatException("The function cannot be read at character " + (pos + 1) + ": " + text);
        }
    }
}
