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
