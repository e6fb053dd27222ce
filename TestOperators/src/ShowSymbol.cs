using System;
using System.Collections.Generic;
using CQG.Operators;
using CQG.Operators.Primitives;

namespace TestOperators
{
    /*
        Use this indicator for testing providing custom operator with Symbols.
    */
    
    /// <summary>Show's Symbols at the chart</summary>
    [CQGOperator("ShowSymbol(@, @, @, @)")]
    public class ShowSymbol : IOperator
    {
        /// <summary>
        /// There are no settings to read here, so this only returns 1.
        /// </summary>
        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            return 1;
        }

        public void Calculate(IList<double>[] i_inputs, double[] io_outputs, ref IDeepCloneable io_state,
            IList<object> io_primitives)
        {
            io_outputs[0] = i_inputs[0][0];

            // The second input, modulo the number of symbol types, picks the symbol; the third is
            // added to the price and the fourth is the symbol's COLORREF.
            var symbolType = (SymbolType)_symbolTypes[(int)i_inputs[1][0] % _symbolTypes.Length];
            var price = i_inputs[0][0] + i_inputs[2][0];
            var symbolColor = colorFromCOLORREF((uint)i_inputs[3][0]);
            var symbol = new SymbolPrimitive(symbolType, new ChartPosition(new ChartTime(), price));
            symbol.Color = symbolColor;
            symbol.Tooltip = string.Format("Symbol type = {0}\nColor = {1}", symbolType, symbolColor);
            io_primitives.Add(symbol);
        }

        /// <summary>
        /// The conversion is the same as in ShowLine. The red and blue bytes swap, and the high
        /// byte is inverted into alpha, so 0 means opaque.
        /// </summary>
        private System.Drawing.Color colorFromCOLORREF(uint color)
        {
            // parse R G B A components 
            uint alpha = ((0xFF000000 - (color & 0xFF000000)));
            uint red = (color & 0x000000FF) << 16;
            uint green = (color & 0x0000FF00);
            uint blue = (color & 0x00FF0000) >> 16;
            return System.Drawing.Color.FromArgb((int)(alpha | red | green | blue));
        }

        /// <summary>
        /// Holds the underlying values of every SymbolType member, in the order Enum.GetValues
        /// returns them.
        /// </summary>
        private int[] _symbolTypes = (int[])Enum.GetValues(typeof(SymbolType));
    }
}
