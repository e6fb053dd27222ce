/*
 * Checks both simple moving-average operators with period=3, passing three-value windows and
 * reading the first output after each bar.
 */
using SimpleMA;
using Xunit;

namespace StudyLibraries.Tests
{
    public class SimpleMaTests
    {
        [Fact]
        public void SimpleMaOpAveragesTheWindowAndGivesNaNForAMissingValue()
        {
            var op = new OperatorCalls(new SimpleMaOp(), null, "period=3");

            op.Calculate(new[] { 10.0, 20.0, 30.0 });
            Assert.Equal(20.0, op.Output);
            // A NaN anywhere in the window turns the average into NaN.
            op.Calculate(new[] { 20.0, double.NaN, 40.0 });
            Assert.True(double.IsNaN(op.Output));
        }

        [Fact]
        public void SimpleMaOp2KeepsTheAverageFromItsRunningSum()
        {
            var op = new OperatorCalls(new SimpleMaOp2(), null, "period=3");

            op.Calculate(new[] { 1.0, 2.0, 3.0 });
            Assert.Equal(2.0, op.Output);
            // Worked: 2+3+7 = 12 and 12/3 = 4; next bar 3+7+11 = 21 and 21/3 = 7. OperatorCalls
            // carries the operator's state from one bar to the next.
            op.Calculate(new[] { 2.0, 3.0, 7.0 });
            Assert.Equal(4.0, op.Output);
            op.Calculate(new[] { 3.0, 7.0, 11.0 });
            Assert.Equal(7.0, op.Output);
        }
    }
}
