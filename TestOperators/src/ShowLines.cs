using System;
using System.Collections.Generic;
using CQG.Operators;
using CQG.Operators.Primitives;

namespace TestOperators
{
    /*
        1) Use this indicator for testing providing custom operator with Line.
        2) Price contain high and low price.
        3) Second input use for type line and line style. Type line equal mod 5, 0 mean stop draw.
        4) Third input use for rightX, fourth is added to price, fifth define color line.
        5) Parameter "width" used for setting line width.
    */
    
    /// <summary>Show's Line at the chart</summary>
    [CQGOperator("ShowLine(@, @, @, @, @, width)")]
    public class ShowLines : IOperator
    {
        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            double width;
            // The width is parsed with the invariant culture, so "1.5" reads the same under any
            // locale. A value that fails to parse keeps the default of 1.0.
            if (double.TryParse(i_params["width"], System.Globalization.NumberStyles.Float,
                                                System.Globalization.CultureInfo.InvariantCulture, out width))
                _width = width;
            return 1;
        }

        public void Calculate(IList<double>[] i_inputs, double[] io_outputs, ref IDeepCloneable io_state,
            IList<object> io_primitives) 
        {
            io_outputs[0] = i_inputs[0][0];
                
            var line = new LinePrimitive();
            var rightX = (int)i_inputs[2][0];
            var price = i_inputs[0][0] + i_inputs[3][0];
            line.Point1 = new ChartPosition(null, double.NaN);
            line.Point2 = new ChartPosition(new ChartTime(rightX), price);

            // Line type is the second input modulo 5. Type 0 draws nothing, and a negative input
            // also gives a type that matches no branch.
            int intLineType = (int) i_inputs[1][0] % 5;
            if (intLineType == 0)
                return;
            // Types 2 and 3 end the line at Point1. Types 3 and 4 end it at Point2, so type 3 is
            // capped at both points.
            if (intLineType == 2 || intLineType == 3)
                line.EndsInPoint1 = true;
            if (intLineType == 3 || intLineType == 4)
                line.EndsInPoint2 = true;

            // push line style in 0..5 range
            int lineStyle = ((int) i_inputs[1][0] % 6);
            if (lineStyle >= 4) lineStyle = 5;

            // The fifth input is read as a COLORREF number and cast straight to uint.
            var lineColor = colorFromCOLORREF((uint) i_inputs[4][0]);
            line.Pen = new PrimitivePen(lineColor, lineStyle, _width);
            line.Tooltip = string.Format("Line type = {0}\nColor = {1}",
                (intLineType == 1) ? "Line" 
                                    : (intLineType == 2) ? "Ray" 
                                    : (intLineType == 3) ? "Segment" 
                                    : (intLineType == 4) ? "ReverseRay" 
                                    : "Unknown",
                lineColor);
            io_primitives.Add(line);
        }

        /// <summary>
        /// Turns a COLORREF into an ARGB colour. The red and blue bytes swap places, and the top
        /// byte is inverted into alpha, so 0 gives an opaque colour. For example, 0x000000FF
        /// becomes 0xFFFF0000, which is opaque red.
        /// </summary>
        private System.Drawing.Color colorFromCOLORREF(uint color)
        {
            // parse R G B A components 
            uint alpha = ((0xFF000000 - (color & 0xFF000000)));
            uint red = (color & 0x000000FF) << 16;
            uint green = (color & 0x0000FF00);
            uint blue = (color & 0x00FF0000) >> 16;
            return System.Drawing.Color.FromArgb((int) (alpha | red | green | blue));
        }

        // By default line should have 1.0 width.
        private double _width = 1.0;
    }
}
