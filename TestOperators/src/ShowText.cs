/*
 * Draws the current value of the first input as a text label in one of four styles chosen by the
 * second input, and the third input turns the label on or off. Initialize reads the text and
 * background opacities once, and Calculate applies them on each call. The first input is always
 * copied to the output, whether or not a label is drawn.
 */
using System.Collections.Generic;
using CQG.Operators;
using CQG.Operators.Primitives;

namespace TestOperators
{
    /*
        Indicator Overview:
        1) Use this indicator for testing providing custom operator with Text on the chart.
        2) Price contain high and low price.
        3) Second parameter use for intType to select text style.
        4) Last two parameter "backOpacity" and "foreOpacity" used for setting opaque for back color and text color. Can be in 0...255 range.
    */

    /// <summary>Show's Text at the chart</summary>
    [CQGOperator("ShowText(@, @, @, backOpacity, foreOpacity)")]
    public class ShowText : IOperator
    {
        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            int opacity;
            // Masking with 255 keeps the low byte, so 300 becomes 44 and -1 becomes 255. Text that
            // fails to parse leaves the default of 255, which is fully opaque.
            if (int.TryParse(i_params["foreOpacity"], out opacity))
                _foreOpacity = opacity & 255;
            if (int.TryParse(i_params["backOpacity"], out opacity))
                _backOpacity = opacity & 255;
            return 1;
        }

        public void Calculate(IList<double>[] i_inputs, double[] io_outputs, ref IDeepCloneable io_state,
                              IList<object> io_primitives)
        {
            io_outputs[0] = i_inputs[0][0];
            // A zero third input skips the label for this bar.
            if (i_inputs[2][0] == 0)
                return;
            // The label text is the output value, formatted with the current culture.
            var textPrimitive = new TextPrimitive(io_outputs[0].ToString(), null);

            // The C# remainder keeps the sign, so a negative second input gives -1..-3. No case
            // matches those values, and the label is added with none of the style properties below
            // set.
            int intType = ((int) i_inputs[1][0] % 4);
            switch (intType)
            {
                case 0:
                    // FromArgb keeps the named colour's RGB and replaces its alpha, and the fore
                    // opacity also applies to the border.
                    textPrimitive.BorderColor = System.Drawing.Color.FromArgb(_foreOpacity, System.Drawing.Color.Red);
                    textPrimitive.BackgroundColor =
                        System.Drawing.Color.FromArgb(_backOpacity, System.Drawing.Color.LightBlue);
                    textPrimitive.TextColor = System.Drawing.Color.FromArgb(_foreOpacity, System.Drawing.Color.Blue);
                    break;
                case 1:
                    // Only this style sets Point, using a ChartTime of -1 and a NaN value.
                    textPrimitive.Point = new ChartPosition(new ChartTime(-1), double.NaN);
                    textPrimitive.BorderColor = System.Drawing.Color.FromArgb(_foreOpacity,
                                                                              System.Drawing.Color.LightBlue);
                    textPrimitive.BorderWidth = 3;
                    textPrimitive.BackgroundColor = System.Drawing.Color.FromArgb(_backOpacity,
                                                                                  System.Drawing.Color.Gray);
                    textPrimitive.TextColor = System.Drawing.Color.FromArgb(_foreOpacity, System.Drawing.Color.White);
                    textPrimitive.Padding = 3.1;
                    break;
                case 2:
                    textPrimitive.TextColor = System.Drawing.Color.FromArgb(_foreOpacity, System.Drawing.Color.Red);
                    textPrimitive.SizeFactorMultiplier = 2.0;
                    break;
                case 3:
                    textPrimitive.BorderColor = System.Drawing.Color.FromArgb(_foreOpacity,
                                                                              System.Drawing.Color.Purple);
                    textPrimitive.BorderWidth = 2;
                    textPrimitive.TextColor = System.Drawing.Color.FromArgb(_foreOpacity,
                                                                            System.Drawing.Color.PapayaWhip);
                    textPrimitive.SizeFactorMultiplier = 3.0;
                    break;
            }
            io_primitives.Add(textPrimitive);
        }

        private int _foreOpacity = 255;
        private int _backOpacity = 255;
    }
}
