using System;
using System.Collections.Generic;
using CQG;
using CQG.Operators;

/**
 * "SimpleMaOp2" is an implementation of the Simple Moving Average as a "simple" operator;
 * it's a SeriesOperator and doesn't take bars as a input, therefore it's supposed
 * to be used along with Convert operators that are bar-specific (CutRows, Interval, MakeBreakAs)
 * 
 */

namespace SimpleMA
{
    // This example demonstrates the usage of the io_state parameter that allows to calculate complex stuff faster.
    // In the demonstrated calculation (second iteration of the simple MA operator)
    // the State contains only one aggregating value that is the sum, while the input is an array of price values.
    // The methond immediately checks if the state is null, and if so, creates it and fills with initial values 
    // (this is required for the new study flush operation or when changing the period)
    // Then it calculates the data (that is, the sum of P values in the set of input values).

    [CQGOperator("SimpleMaOp2(@, period)")]
    public class SimpleMaOp2 : IOperator
    {
        public int Initialize(IDictionary<string, string> i_params, IBarsRebuilder i_barsRebuilder)
        {
            string periodStr = i_params["period"];
            if (!String.IsNullOrEmpty(periodStr))
            {
                _period = Convert.ToInt32(periodStr);
            }
            return _period;
        }

        public void Calculate(IList<double>[] i_inputs, double[] io_outputs,
                              ref IDeepCloneable io_state, IList<object> io_primitives)
        {
            // A null state means a fresh start, such as a new study flush or a period change, and
            // forces a full rebuild of the sum.
            State state = (State) io_state;
            IList<double> data = i_inputs[0];
            
            if (state == null)
            {
                state = new State();
                
                // calculate the sum of P values from the first data frame 
                for(int t=0; t<data.Count; ++t)
                {
                    state.Sum += data[t]; 
                }
                io_state = state;
            }
            else
            {
                // calculate the sum of P values using the state variable from the previous frame.
                state.Sum += data[data.Count - 1];
            }

            // calculate the SMA value using the pre-calculated sum
            io_outputs[0] = state.Sum / _period;

            // update the sum by deducting the extraneous value that is stored in the [0] element.
            state.Sum -= data[0];

        }

        private int _period = 21;
        
        private class State : IDeepCloneable
        {
            public double Sum;

            public object DeepClone()
            {
                State result = new State();
                // Copying the sum into a new object keeps a cloned state unaffected when this one
                // changes.
                result.Sum = Sum;
                return result;
            }
        }
    }
}
