/*
 * Draws one green border per bar, with its corner shifted by the second input and raised by the
 * third, and passes the first input through unchanged as the output. Initialize sets the border
 * type once from the "borderType" parameter, and Calculate reuses that field on every call.
 */
using System.Collections.Generic;
using CQG.Operators;
using CQG.Operators.Primitives;

namespace TestOperators
{
    /*
        Indicator Overview:
        1) Use this indicator for testing providing custom operator with Border.
        2) Price contain high and low price.
        3) It parameter use for border type;
    */
    
    /// <summary>Show's Border at the chart</summary>
    [CQGOperator("ShowBorder(@, @, @, borderType)")]
    public class ShowBorder : IOperator
    {
        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            string borderTypeStr = i_params["borderType"];
            // An empty value leaves _borderType at the enum's default, and text that is not an
            // integer makes int.Parse throw. Any positive number picks Outside, while zero or a
            // negative number picks Inside.
            if (!string.IsNullOrEmpty(borderTypeStr))
                _borderType = int.Parse(borderTypeStr) > 0 ? BorderPrimitiveType.Outside : BorderPrimitiveType.Inside;
            return 1;
        }
        public void Calculate(IList<double>[] i_inputs, double[] io_outputs, ref IDeepCloneable io_state,
            IList<object> io_primitives)
        {
            io_outputs[0] = i_inputs[0][0];

            // For non-negative input this folds into -50..50: 130 % 101 = 29, and 29 minus 50
            // gives -21. The C# remainder keeps the sign, so -10 gives -60.
            var rightX = (int)i_inputs[1][0] % 101 - 50;
            var border = new BorderPrimitive
                             {
                                 BorderType = _borderType,
                                 Pen = new PrimitivePen(System.Drawing.Color.Green, 0, 1.0),
                                 BackgroundColor = System.Drawing.Color.LightGreen,
                                 Point1 = new ChartPosition(null, double.NaN),
                                 Point2 = new ChartPosition(new ChartTime(rightX), i_inputs[0][0] + i_inputs[2][0])
                             };
            // A null Time is shown in the tooltip as offset 0.
            border.Tooltip = string.Format("point1 = ({0}, {1})\npoint2 = ({2}, {3})\nbackcolor = {4}\nforecolor = {5}",
                                (border.Point1.Time == null) ? 0 : border.Point1.Time.BarOffset,
                                border.Point1.Value,
                                (border.Point2.Time == null) ? 0 : border.Point2.Time.BarOffset,
                                border.Point2.Value,
                                border.BackgroundColor,
                                border.Pen.Color);
            io_primitives.Add(border);
        }

        private BorderPrimitiveType _borderType;
    }
}
