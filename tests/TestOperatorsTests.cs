/*
 * Calls the four drawing test operators through OperatorCalls and checks the single primitive each
 * returns: its kind, position as bar offset and value, colors, pen and tooltip. It also checks
 * that certain inputs yield no primitive at all.
 */
using System;
using System.Drawing;
using CQG.Operators.Primitives;
using TestOperators;
using Xunit;

namespace StudyLibraries.Tests
{
    public class TestOperatorsTests
    {
        [Fact]
        public void ShowBorderDrawsTheSelectedBorder()
        {
            var op = new OperatorCalls(new ShowBorder(), null, "borderType=1");

            var border = (BorderPrimitive)Assert.Single(op.Calculate(new[] { 100.0 }, new[] { 175.0 }, new[] { 5.0 }));

            // The output repeats the first input, 100.
            Assert.Equal(100.0, op.Output);
            Assert.Equal(BorderPrimitiveType.Outside, border.BorderType);
            Assert.Equal((24, 105.0), (border.Point2.Time.BarOffset, border.Point2.Value));
        }

        [Fact]
        public void ShowLineDrawsTheSelectedLineAndNothingForTypeZero()
        {
            var op = new OperatorCalls(new ShowLines(), null, "width=2.5");

            var line = (LinePrimitive)Assert.Single(op.Calculate(new[] { 100.0 }, new[] { 3.0 }, new[] { 7.0 },
                new[] { 2.0 }, new[] { (double)0x0000FF }));

            Assert.True(line.EndsInPoint1 && line.EndsInPoint2);
            Assert.Equal((7, 102.0), (line.Point2.Time.BarOffset, line.Point2.Value));
            // The color input 0x0000FF is expected to come out red, so its low byte is read as the
            // red component; the width comes from the width parameter.
            Assert.Equal((Color.Red.ToArgb(), 3, 2.5), (line.Pen.Color.ToArgb(), line.Pen.Style, line.Pen.Width));
            Assert.StartsWith("Line type = Segment", line.Tooltip);
            // With the second input 5 and the color input 0, the operator draws nothing.
            Assert.Empty(op.Calculate(new[] { 100.0 }, new[] { 5.0 }, new[] { 7.0 }, new[] { 2.0 }, new[] { 0.0 }));
        }

        [Fact]
        public void ShowSymbolDrawsTheSelectedSymbol()
        {
            var op = new OperatorCalls(new ShowSymbol(), null);
            var types = Enum.GetValues<SymbolType>();

            var symbol = (SymbolPrimitive)Assert.Single(op.Calculate(new[] { 100.0 }, new[] { types.Length + 2.0 },
                new[] { -1.5 }, new[] { (double)0xFF0000 }));

            // The type input types.Length + 2 is expected to wrap around to types[2]. The color
            // input 0xFF0000 is expected to come out blue.
            Assert.Equal(types[2], symbol.Type);
            // The value 98.5 equals the first input 100 plus the third input -1.5, on the current
            // bar.
            Assert.Equal((0, 98.5), (symbol.Point.Time.BarOffset, symbol.Point.Value));
            Assert.Equal(Color.Blue.ToArgb(), symbol.Color.ToArgb());
            Assert.Equal($"Symbol type = {types[2]}\nColor = {symbol.Color}", symbol.Tooltip);
        }

        [Fact]
        public void ShowTextDrawsTheSelectedStyleAndNothingForAZeroThirdInput()
        {
            var op = new OperatorCalls(new ShowText(), null, "backOpacity=128", "foreOpacity=300");

            var text = (TextPrimitive)Assert.Single(op.Calculate(new[] { 100.0 }, new[] { 5.0 }, new[] { 1.0 }));

            Assert.Equal((-1, 3), (text.Point.Time.BarOffset, text.BorderWidth));
            Assert.Equal(Color.FromArgb(128, Color.Gray), text.BackgroundColor);
            // foreOpacity 300 is expected as alpha 44, which is 300 - 256, while backOpacity 128
            // is used as given.
            Assert.Equal(Color.FromArgb(44, Color.White), text.TextColor);
            Assert.Empty(op.Calculate(new[] { 100.0 }, new[] { 5.0 }, new[] { 0.0 }));
        }
    }
}
