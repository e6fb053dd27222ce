using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CQG.Operators;

namespace StudyLibraries.Tests
{
    /// <summary>Calls an operator the way the host does.</summary>
    internal class OperatorCalls
    {
        private readonly IOperator _operator;
        private readonly int _windowLength;
        private IDeepCloneable _state;

        public OperatorCalls(IOperator op, IBarsRebuilder rebuilder, params string[] given)
        {
            _operator = op;
            _windowLength = op.Initialize(parameters(op.GetType(), given), rebuilder);
        }

        public double Output { get; private set; }

        /// <summary>
        /// Every parameter name of the signature, "" where not given, and every "-name=value"
        /// chart setting given.
        /// </summary>
        private static Dictionary<string, string> parameters(Type operatorType, params string[] given)
        {
            var signature = operatorType.GetCustomAttribute<CQGOperatorAttribute>().Signature;
            var names = signature.Substring(signature.IndexOf('(') + 1).TrimEnd(')').Split(',')
                .Select(x => x.Trim()).Where(x => x != "@");
            var result = names.ToDictionary(x => x, x => "");
            foreach (var pair in given.Select(x => x.Split('=', 2)))
            {
                result[pair[0]] = pair[1];
            }
            return result;
        }

        /// <summary>Calculates one bar: each input's newest values, oldest first, padded with NaN.</summary>
        public List<object> Calculate(params double[][] inputs)
        {
            var windows = inputs.Select(values => (IList<double>)Enumerable.Repeat(double.NaN,
                _windowLength - values.Length).Concat(values).ToList()).ToArray();
            var outputs = new double[1];
            var primitives = new List<object>();
            // Each bar starts from a copy of the state the previous bar left.
            _state = (IDeepCloneable)_state?.DeepClone();
            _operator.Calculate(windows, outputs, ref _state, primitives);
            Output = outputs[0];
            return primitives;
        }
    }
}
