using System;
using System.Collections.Generic;
using CQG;
using CQG.Operators;

/**
 * "SimpleMaOp" is an implementation of the Simple Moving Average
 * as a "simple" operator; it's a SeriesOperator and doesn't take bars as a input, 
 * therefore it's supposed to be used along with Convert operators that are 
 * bar-specific (CutRows, Interval, MakeBreakAs)
 * 
 * The main advantage of "SimpleMaOp()" is in that it's simpler and more readable, therefore it
 * can be used to do quicker prototyping; the disavantage is in that it will consume 1*N memory
 * and take N*p fetches per update to calculate an avarage price over p bars in an N-bar sample
 * (therefore linear time).
 * Another disadvantage is that it cannot be aggregated by N >= 2 bars per second
 * (like 1-second bars for R-East datafeed) which is critical for high-frequency sampling.
 * 
 */

namespace SimpleMA
{
    // This example demonstrates a simple MA calculation where the complexity is about O(P) 
    // for each input parameter, where P is the period.
    // In 1-minute long charts that's OK, however, using it for 1-6 second appliances 
    // may turn out to be too slow because 1-minute long protoypes use 4-minute charts (240 1-second bars)
    // that update as frequently as every 4 seconds; however, if you do it right (using SimpleMaOp2)
    // then you'll only be doing O(1) calculations for every update which uses minimum time regardless of
    // how short the updates are.

    [CQGOperator("SimpleMaOp(@, period)", FillInvalids=false)]
    public class SimpleMaOp : IOperator
    {
        /// <summary>
        /// Returns the period, which the host presumably uses as the input window length; with no
        /// "period" value the default of 21 is kept.
        /// </summary>
        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            string periodStr = i_params["period"];
            if (!String.IsNullOrEmpty(periodStr))
            {
                // A non-numeric or overflowing string makes Convert.ToInt32 throw; zero or a
                // negative value is accepted as is.
                _period = Convert.ToInt32(periodStr);
            }
            return _period;
        }

        public void Calculate(IList<double>[] i_inputs, double[] io_outputs,
                              ref IDeepCloneable io_state, IList<object> io_primitives)
        {
            // Sums every value in the window on each call, so each update costs O(P).
            double sum = 0;
            foreach (double val in i_inputs[0])
            {
                // A single NaN anywhere in the window makes the output NaN instead of a partial
                // average.
                if (double.IsNaN(val))
                {
                    io_outputs[0] = double.NaN;
                    return;
                }
                sum += val;
            }
            // Divides by the period, not by the number of values seen, so a shorter window gives a
            // smaller result; for example 10, 20, 30 with period 3 gives 20.
            io_outputs[0] = sum / _period;
        }
        
        private int _period = 21;

    }
}
