/*
 * Runs the SampleMPVA operator through OperatorCalls with six inputs per bar. It checks the
 * borders and the single line returned on the first bar of a new day, and checks that a day with
 * no valid low or high yields nothing. It also checks that a MinimumValueChange of zero or of
 * non-numeric text is refused while the operator initializes.
 */
using System;
using System.Drawing;
using System.Linq;
using CQG.Operators.Primitives;
using Xunit;

namespace StudyLibraries.Tests
{
    public class SampleMpvaTests
    {
        [Fact]
        public void TheFirstBarOfADayDrawsTheFinishedDaysProfileBySessionAndItsPoc()
        {
            var op = new OperatorCalls(new SampleMPVA.SampleMPVA(), null, "-MinimumValueChange=1");

            // Two sessions of two bars, then the next day's first bar.
            var primitives = op.Calculate(
                new[] { 100.0, 101, 101, 100, 105 },
                new[] { 102.0, 102, 101, 101, 106 },
                new[] { 0.0, 1, 2, 3, 0 },
                new[] { 0.0, 1, 0, 1, 0 },
                new[] { 0.0, 0, 0, 0, 0 },
                new[] { 0.0, 1, 2, 3, 4 });

            // Each border becomes a tuple of its first point's value less 0.5, its starting bar
            // offset, and its width in bars; offsets run from -4 for the oldest of the five bars
            // to 0 for the current one.
            var levels = primitives.OfType<BorderPrimitive>().Select(x => (x.Point1.Value - 0.5,
                x.Point1.Time.BarOffset, x.Point2.Time.BarOffset - x.Point1.Time.BarOffset)).ToArray();
            // Assert.Equal compares the arrays element by element, so the order in which the
            // operator emits its borders is part of what is checked.
            Assert.Equal(new[] { (100.0, -4, 1), (100.0, -3, 1), (101.0, -4, 2), (101.0, -2, 2), (102.0, -4, 2) },
                levels);
            Assert.Equal(Color.Blue, primitives.OfType<BorderPrimitive>().ElementAt(1).BackgroundColor);
            // Exactly one line is expected, running from the first bar of the finished day at
            // offset -4 to the current bar at 101.
            var poc = Assert.Single(primitives.OfType<LinePrimitive>());
            Assert.Equal((-4, 101.0, 0, 101.0),
                (poc.Point1.Time.BarOffset, poc.Point1.Value, poc.Point2.Time.BarOffset, poc.Point2.Value));
        }

        [Fact]
        public void ADayWithNoValidPriceDrawsNothing()
        {
            var op = new OperatorCalls(new SampleMPVA.SampleMPVA(), null, "-MinimumValueChange=0.25");

            // The current day's only bar so far has no low or high.
            var primitives = op.Calculate(new[] { double.NaN }, new[] { double.NaN }, new[] { 0.0 }, new[] { 0.0 },
                new[] { 1.0 }, new[] { 0.0 });

            Assert.Empty(primitives);
        }

        [Theory]
        [InlineData("0")]
        [InlineData("abc")]
        public void ATickSizeThatIsNotAPositiveNumberIsRefused(string tickSize)
        {
            // OperatorCalls calls Initialize from its constructor, so the exception has to come
            // from constructing it, before any bar is calculated.
            Assert.Throws<ArgumentException>(() =>
                new OperatorCalls(new SampleMPVA.SampleMPVA(), null, "-MinimumValueChange=" + tickSize));
        }
    }
}
